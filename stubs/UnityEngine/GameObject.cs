// Stand-in for the Unity engine (not Unity itself): GameObject, Component, Behaviour, MonoBehaviour and Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components in a list, with a Transform attached first and the parent
    /// links held on Transform, and runs the lifecycle calls through Engine when components are
    /// added, enabled or reparented. Transforms in this stub carry only position and rotation, with
    /// no scale, unlike Unity's.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool constructing;
        internal readonly bool isAsset;
        internal Scene sceneField;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool constructing)
        {
            Engine.EnsureContext();
            this.name = name;
            this.constructing = constructing;
            isAsset = Engine.buildingPrefab > 0;
            sceneField = Engine.SceneForNewObjects;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy { get { return !destroyed && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Scene scene { get { return transform.root.gameObject.sceneField; } }
        internal bool live { get { return !destroyed && !constructing && !isAsset; } }

        public void SetActive(bool value)
        {
            if (value != activeSelfField)
                Engine.ChangeActivation(this, () => activeSelfField = value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in require.types)
                    if (GetComponent(required) == null)
                        AddComponent(required);
            if (typeof(Transform).IsAssignableFrom(componentType))
                return ReplaceTransform(componentType);
            var component = Attach((Component)Activator.CreateInstance(componentType, true));
            if (component is Behaviour behaviour && live && activeInHierarchy)
                Engine.Activate(behaviour);
            return component;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is Transform t)
                transform = t;
            foreach (var f in SerializedFields(component.GetType()))
                if (f.GetValue(component) == null)
                {
                    if (f.FieldType == typeof(string)) f.SetValue(component, "");
                    else if (f.FieldType.IsArray) f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(component, Activator.CreateInstance(f.FieldType));
                }
            return component;
        }

        /// <summary>A RectTransform takes the Transform's place, keeping its parent, children and pose.</summary>
        internal Transform ReplaceTransform(Type transformType)
        {
            var old = transform;
            if (old.GetType() == transformType)
                return old;
            var t = (Transform)Activator.CreateInstance(transformType, true);
            t.gameObject = this;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.parentField = old.parentField;
            if (old.parentField != null)
                old.parentField.children[old.parentField.children.IndexOf(old)] = t;
            t.children.AddRange(old.children);
            foreach (var child in t.children) child.parentField = t;
            components[components.IndexOf(old)] = t;
            old.destroyed = true;
            transform = t;
            return t;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return new T[0];
            return GetComponents<T>().Concat(transform.children.ToList().SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        /// <summary>
        /// This stub also returns a match found on an inactive parent, while Unity's
        /// GetComponentInParent without an includeInactive argument returns components only from
        /// active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        /// <summary>Calls every method of that name, found by reflection, on the MonoBehaviours of this object.</summary>
        public void SendMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (var behaviour in GetComponents<MonoBehaviour>())
            {
                var method = Engine.FindMethod(behaviour.GetType(), methodName);
                if (method != null)
                {
                    received = true;
                    Engine.Invoke(behaviour, method);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken, started;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                if (gameObject.live && gameObject.activeInHierarchy)
                {
                    if (value) Engine.Activate(this);
                    else Engine.Call(this, "OnDisable");
                }
            }
        }

        internal bool isActiveAndEnabled { get { return enabledField && gameObject.live && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield at once; the frames resume it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;

        internal Transform() { }

        public Transform parent { get { return parentField; } set { SetParent(value); } }
        public Transform root { get { return parentField == null ? this : parentField.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        /// <summary>
        /// Only position and rotation are kept when worldPositionStays is true; Unity also adjusts
        /// the scale, which this stub does not have.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            var scene = gameObject.scene;
            Engine.ChangeActivation(gameObject, () =>
            {
                parentField?.children.Remove(this);
                parentField = parent;
                parent?.children.Add(this);
                if (parent == null) gameObject.sceneField = scene;
            });
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            foreach (var behaviour in gameObject.GetComponentsInChildren<Behaviour>(true))
                if (behaviour.gameObject.live && behaviour.awoken)
                    Engine.Call(behaviour, "OnTransformParentChanged");
        }

        public void SetAsLastSibling()
        {
            if (parentField != null)
            {
                parentField.children.Remove(this);
                parentField.children.Add(this);
            }
        }

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }

        public Vector3 position
        {
            // World position here ignores scale. For example, a child at local (1, 0, 0) under a
            // parent at (5, 0, 0) with scale 2 is at (6, 0, 0) in this stub but at (7, 0, 0) in
            // Unity.
            get { return parentField == null ? _localPosition : parentField.position + parentField.rotation * _localPosition; }
            set { _localPosition = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * (value - parentField.position); }
        }

        public Quaternion rotation
        {
            get { return parentField == null ? _localRotation : parentField.rotation * _localRotation; }
            set { _localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
        }
    }
}
