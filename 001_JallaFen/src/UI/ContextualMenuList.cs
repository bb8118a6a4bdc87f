using UnityEngine;
using UnityEngine.EventSystems;

namespace JallaFen.UI
{
	public class ContextualMenuItem
	{
		public string text;
		public System.Action<ContextualMenuItem> onClick; // Selected MenuItem as param
		public bool interactable = true;
	}
	
	/// <summary>
	/// Opens at the cursor when enabled, and hides on a mouse release or single touch that did not
	/// click the menu.
	/// </summary>
	[AddComponentMenu("JallaFen/UI/Contextual Menu")]
	[RequireComponent(typeof(RectTransform))]
	public class ContextualMenuList : BaseList<ContextualMenuItem>, IPointerClickHandler
	{
		private RectTransform _rect;

		private Canvas _parentCanvas;
		private RectTransform _parentCanvasRectTransform;
		
		/// <summary>
		/// Frame the menu opened in, so the click that opened it cannot close it.
		/// </summary>
		private int _frameOpened;
		private bool _receivedClickThisFrame;
		
		// Unity methods

		// -----------------------------------------------------
		protected override void Awake()
		{
			base.Awake();
            
			_rect = GetComponent<RectTransform>();

			// Register OnElementClicked to trigger the respective ContextualMenuItem.onClick handler,
			// instead of exposing ContextualMenuListElement.OnElementClicked directly
			OnElementClicked += ContextualMenuElementClicked;
		}

		// -----------------------------------------------------
		private void FindParentCanvas()
		{
			if (_parentCanvas == null)
			{
				_parentCanvas = GetComponentInParent<Canvas>();
				if (_parentCanvas != null)
				{
					// Looked up only while no canvas is cached.
					_parentCanvasRectTransform = _parentCanvas.transform as RectTransform;
				}
			}
		}

		// -----------------------------------------------------
		private void ContextualMenuElementClicked(BaseListElement<ContextualMenuItem> listeElement)
		{
			if (listeElement != null && listeElement.Data != null && listeElement.Data.onClick != null)
			{
				listeElement.Data.onClick(listeElement.Data);
			}
		}

		// -----------------------------------------------------
		protected override void OnEnable()
		{
			base.OnEnable();

			FindParentCanvas();

			_frameOpened = Time.frameCount;
			_receivedClickThisFrame = false;

			if (_parentCanvas != null)
			{
				Vector2 menuPosition = Vector2.zero;
				Vector2 menuPivot = Vector2.zero;

				// On a world-space canvas the position stays at (0, 0).
				switch (_parentCanvas.renderMode)
				{
					case RenderMode.ScreenSpaceCamera:
						RectTransformUtility.ScreenPointToLocalPointInRectangle(
							_parentCanvasRectTransform,
							CursorUtility.cursorPosition,
							_parentCanvas.worldCamera,
							out menuPosition);
						break;

					case RenderMode.ScreenSpaceOverlay:
						RectTransformUtility.ScreenPointToLocalPointInRectangle(
							_parentCanvasRectTransform,
							CursorUtility.cursorPosition,
							null,
							out menuPosition);
						break;
						
					case RenderMode.WorldSpace:
						break;
				}

				// Evaluate whether it should flip the menu pivot, based on cursor position and viewport size
				if (menuPosition.x + _rect.sizeDelta.x > _parentCanvasRectTransform.sizeDelta.x / 2f)
				{
					menuPivot.x = 1f;
				}

				if (menuPosition.y + _rect.sizeDelta.y > _parentCanvasRectTransform.sizeDelta.y / 2f)
				{
					menuPivot.y = 1f;
				}

				_rect.pivot = menuPivot;
				_rect.localPosition = menuPosition;
			}
		}

		// -----------------------------------------------------
		private void LateUpdate()
		{
			// When the Menu is enabled with a native left click, its possible to immediately
			// close the menu if OnPointerClick is then triggered, so this cases are treated first.
			if (!_receivedClickThisFrame)
			{
				// A single touch counts once it is lifted, as a button does on its release.
				if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Ended))
				{
					if (_frameOpened < Time.frameCount)
					{
						HideContextualMenu();
					}
				}
			}
			
			// The EventSystem runs in Update, before LateUpdate, so clicks on the menu have
			// already set this flag by the time it is checked.
			_receivedClickThisFrame = false;
		}

		// -----------------------------------------------------
		private void HideContextualMenu()
		{
			Clear();
			gameObject.SetActive(false);
		}
		
		// IPointerClickHandler Interface implementation
		
		// -----------------------------------------------------
		public void OnPointerClick(PointerEventData eventData)
		{
			// Also reached by clicks forwarded from non-interactable elements, so those keep the
			// menu open.
			_receivedClickThisFrame = true;
		}
	}
}
