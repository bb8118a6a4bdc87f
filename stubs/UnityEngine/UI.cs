// Stand-in for the Unity engine (not Unity itself): UI components, canvases, rect transforms and the camera.
// There is no rendering. The camera's plain projection: an orthographic view whose height is
// 2 * orthographicSize world units over Screen.height pixels, centred on the camera and looking along its
// forward axis; a screen-space overlay canvas's world units are the screen's pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Minimal canvases, cameras, UI widgets and pointer-event plumbing with no rendering: an
    /// overlay canvas sizes itself to the screen, cameras map points through a flat orthographic
    /// projection, and ExecuteEvents hands events to the handlers on an object and then up its
    /// parents. Camera.main here takes the first enabled camera whatever its tag, while Unity
    /// requires the MainCamera tag.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(.5f, .5f);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] bool m_PixelPerfect;
        [SerializeField] int m_SortingOrder;
        [SerializeField] Camera m_Camera;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; Fit(); } }
        public bool pixelPerfect { get { return m_PixelPerfect; } set { m_PixelPerfect = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }

        void OnEnable() { Fit(); }
        void OnTransformParentChanged() { Fit(); }

        /// <summary>A screen-space overlay canvas covers the screen.</summary>
        void Fit()
        {
            if (m_RenderMode != RenderMode.ScreenSpaceOverlay) return;
            var rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(Screen.width, Screen.height);
            rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            rect.rotation = Quaternion.identity;
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] bool m_BlocksRaycasts = true;
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5f;

        /// <summary>The first active and enabled camera.</summary>
        public static Camera main { get { return Engine.LiveBehaviours().OfType<Camera>().FirstOrDefault(c => c.enabled); } }

        float pixelsPerUnit { get { return Screen.height / (2f * m_OrthographicSize); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x * pixelsPerUnit + Screen.width / 2f, local.y * pixelsPerUnit + Screen.height / 2f, local.z);
        }

        internal Vector3 ScreenPointToWorldOrigin(Vector2 screen)
        {
            var local = new Vector3((screen.x - Screen.width / 2f) / pixelsPerUnit, (screen.y - Screen.height / 2f) / pixelsPerUnit, 0);
            return transform.position + transform.rotation * local;
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            var origin = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0) : cam.ScreenPointToWorldOrigin(screenPoint);
            var direction = cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward;
            var normal = rect.rotation * Vector3.forward;
            float denominator = Vector3.Dot(direction, normal);
            worldPoint = Vector3.zero;
            if (Math.Abs(denominator) < 1e-6f) return false;
            worldPoint = origin + direction * (Vector3.Dot(rect.position - origin, normal) / denominator);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            localPoint = Quaternion.Inverse(rect.rotation) * (world - rect.position);
            return true;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    /// <summary>Animation states without clips: the current state is the one last given to Play.</summary>
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        int _state;

        /// <summary>
        /// Uses string.GetHashCode, which .NET may randomize per process, so these ids differ from
        /// the fixed values Unity's StringToHash gives and must not be saved across runs.
        /// </summary>
        public static int StringToHash(string name) { return name.GetHashCode(); }
        public bool GetBool(int id) { return _bools.TryGetValue(id, out var value) && value; }
        public void SetBool(int id, bool value) { _bools[id] = value; }
        /// <summary>
        /// Always false in this stub, while Unity reports true while a layer is blending between
        /// states.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(_state); }
        public void Play(string stateName) { _state = StringToHash(stateName); }
    }

    public struct AnimatorStateInfo
    {
        readonly int _hash;
        internal AnimatorStateInfo(int hash) { _hash = hash; }
        public bool IsName(string name) { return Animator.StringToHash(name) == _hash; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { _listeners.Add(call); }
        /// <summary>
        /// Calls only listeners added in code, while Unity's UnityEvent also invokes persistent
        /// listeners set up in the Inspector.
        /// </summary>
        public void Invoke() { _listeners.ToList().ForEach(l => l()); }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] int m_FontSize = 14;
        public string text { get { return m_Text; } set { m_Text = value; } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Type type { get { return m_Type; } set { m_Type = value; } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp(value, 0f, 1f); } }
    }

    /// <summary>A click that reaches an interactable button invokes onClick.</summary>
    public class Button : UIBehaviour, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        [SerializeField] bool m_Interactable = true;
        public ButtonClickedEvent onClick { get { return m_OnClick; } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button triggers onClick here and no CanvasGroup is consulted, while
            // Unity's Button reacts only to the left button and also requires its parent
            // CanvasGroups to allow interaction.
            if (isActiveAndEnabled && m_Interactable) m_OnClick.Invoke();
        }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredWidth = -1;
        [SerializeField] float m_PreferredHeight = -1;
        public float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        [SerializeField] ScaleMode m_UiScaleMode;
        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
    }

    /// <summary>There is no raycasting here: the host delivers pointer events through ExecuteEvents.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnTransformParentChanged() { }
    }

    public class EventSystem : UIBehaviour { }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, while Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerEnter { get; set; }
        /// <summary>The camera of the canvas that was pressed: none for a screen-space overlay canvas.</summary>
        public Camera pressEventCamera { get { return null; } }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

    /// <summary>Delivers an event to the active and enabled handlers of an object, as Unity's event system does.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return (h, d) => h.OnPointerClick((PointerEventData)d); } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return (h, d) => h.OnBeginDrag((PointerEventData)d); } }
        public static EventFunction<IDragHandler> dragHandler { get { return (h, d) => h.OnDrag((PointerEventData)d); } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return (h, d) => h.OnEndDrag((PointerEventData)d); } }
        public static EventFunction<IDropHandler> dropHandler { get { return (h, d) => h.OnDrop((PointerEventData)d); } }
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return (h, d) => h.OnPointerEnter((PointerEventData)d); } }
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return (h, d) => h.OnPointerExit((PointerEventData)d); } }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            // A handler's exception propagates out of Execute here, while Unity catches and logs
            // each handler's exception and goes on to the remaining handlers.
            var handlers = target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            handlers.ForEach(h => functor(h, eventData));
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction))
                    return t.gameObject;
            return null;
        }
    }
}
