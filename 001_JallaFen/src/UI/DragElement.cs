using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JallaFen.UI
{
	/// <summary>
	/// Allows to create draggable <see cref="Image"/> to be dropped in a <see cref="IDropContainer"/>.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	[AddComponentMenu("JallaFen/UI/Drag Element")]
	public class DragElement : UnityEngine.EventSystems.UIBehaviour, IDragElement, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		/// <summary>
		/// Whether this element can currently be dragged or not.
		/// </summary>
		public bool CanBeDragged
		{
			// Inverse of the serialized _disableDrag flag, so the inspector checkbox and this
			// property control the same value.
			get { return !_disableDrag; }
			protected set { _disableDrag = !value; }
		}

		/// <summary>
		/// Whether the icon should be projected to the surface under the cursor.
		/// </summary>
		public bool DragOnSurfaces
		{
			get { return _dragOnSurfaces; }
			protected set { _dragOnSurfaces = value; }
		}

		#region - Editor values -
		/// <summary>
		/// The size of the icon to display while dragging this element.
		/// </summary>
		[Tooltip("The size of the icon to display while dragging this element.")]
		[SerializeField]
		private Vector2 _iconDimensions = new Vector2(100, 100);

		/// <summary>
		/// Check to disable completely the drag behaviour if this component.
		/// </summary>
		[Tooltip("Check to disable completely the drag behaviour if this component.")]
		[SerializeField]
		private bool _disableDrag;

		/// <summary>
		/// Whether the icon should be projected to the surface under the cursor.
		/// </summary>
		[Tooltip("Whether the icon should be projected to the surface under the cursor.")]
		[SerializeField]
		private bool _dragOnSurfaces;

		/// <summary>
		/// The component from which the drag icon will be cloned.
		/// </summary>
		[Tooltip("The component from which the drag icon will be cloned.")]
		[SerializeField]
		private Image _iconSourceImage;

		/// <summary>
		/// An Image component that should be enabled when dragging and disabled when not dragging.
		/// </summary>
		[Tooltip("An Image component that should be enabled when dragging and disabled when not dragging.")]
		[SerializeField]
		private Image _dragHighlightImage;
		#endregion

		/// <summary>
		/// The size of the drag Image.
		/// </summary>
		protected Vector2 IconDimensions
		{
			get { return _iconDimensions; }
			set { _iconDimensions = value; }
		}

		/// <summary>
		/// The object currently being dragged.
		/// </summary>
		private GameObject _activeIcon;

		/// <summary>
		/// The plane to use as reference when dragging the icon.
		/// </summary>
		private RectTransform _activePlane;

		protected override void Awake()
		{
			base.Awake();

			// The highlight starts hidden and is shown only while a drag that created an icon is
			// in progress.
			if (_dragHighlightImage != null) _dragHighlightImage.enabled = false;
		}

		/// <summary>
		/// Called when the pointer drags this element.
		/// </summary>
		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			// When dragging is disabled, clearing pointerDrag cancels the drag, so no drag,
			// end-drag or drop events follow for this press.
			if (CanBeDragged)
			{
				Canvas rootCanvas = gameObject.GetComponentInParent<Canvas>();
				// Without a parent canvas there is nowhere to put the icon, so the drag goes on
				// with no icon or highlight.
				if (rootCanvas == null) return;

				//Create the icon
				_activeIcon = CreateDragIcon(_iconSourceImage);
				if (_activeIcon != null)
				{
					var iconTransform = _activeIcon.transform as RectTransform;
					iconTransform.SetParent(rootCanvas.transform, false); //Defines the icon's origin as Screen center
					iconTransform.SetAsLastSibling(); //Put it at the front

					//Set the dimensions of the icon
					iconTransform.sizeDelta = _iconDimensions;

					//Avoid raycasts blocking
					var canvasGroup = _activeIcon.AddComponent<CanvasGroup>();
					// The icon sits under the pointer, so it must let raycasts through; otherwise
					// drop containers beneath it would never get pointer-enter or drop events.
					canvasGroup.blocksRaycasts = false;

					if (_dragHighlightImage != null) _dragHighlightImage.enabled = true;

					//The plane to use as reference when dragging this item
					if (_dragOnSurfaces) _activePlane = transform as RectTransform;
					else _activePlane = rootCanvas.transform as RectTransform;

					// Position the icon now so it doesn't show at the canvas centre for the first
					// frame.
					SetDraggedPosition(eventData);
				}
			}
			else eventData.pointerDrag = null;
		}

		/// <summary>
		/// Called when this element is being dragged.
		/// </summary>
		public void OnDrag(PointerEventData eventData)
		{
			if (CanBeDragged) SetDraggedPosition(eventData);
		}

		/// <summary>
		/// Called when the pointer stops dragging this element.
		/// </summary>
		public virtual void OnEndDrag(PointerEventData eventData)
		{
			if (_disableDrag) return;

			if (_activeIcon != null) Destroy(_activeIcon);
			if (_dragHighlightImage != null) _dragHighlightImage.enabled = false;
		}

		/// <summary>
		/// Creates an icon atop the pointer, which will be dragged.
		/// </summary>
		protected virtual GameObject CreateDragIcon(Image sourceImage)
		{
			// Overrides must return an object with a RectTransform, or null to skip the icon and
			// highlight; adding an Image gives this object a RectTransform.
			var dragIcon = new GameObject("icon");
			var dragImage = dragIcon.AddComponent<Image>();
			dragImage.type = Image.Type.Simple;

			if (sourceImage != null)
			{
				dragImage.sprite = _iconSourceImage.sprite;
			}

			return dragIcon;
		}

		/// <summary>
		/// Sets the Ui element being dragged on top of the surface under the cursor.
		/// </summary>
		private void SetDraggedPosition(PointerEventData data)
		{
			// With surface dragging, the reference plane follows the UI element under the pointer,
			// so the icon takes on that element's rotation.
			if (_activeIcon != null)
			{
				//Update the plane to use as reference in the drag operation
				if (_dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
					_activePlane = data.pointerEnter.transform as RectTransform;

				var draggedRect = _activeIcon.GetComponent<RectTransform>();
				Vector3 globalPosition;
				// Returns false when the screen ray misses the plane; the icon then keeps its last
				// position.
				bool pointerTargetValid = RectTransformUtility.ScreenPointToWorldPointInRectangle(_activePlane, data.position, data.pressEventCamera, out globalPosition);
				if (pointerTargetValid)
				{
					draggedRect.position = globalPosition;
					draggedRect.rotation = _activePlane.rotation;
				}
			}
		}
	}
}
