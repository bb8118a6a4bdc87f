using UnityEngine;
using UnityEngine.EventSystems;

namespace JallaFen.UI
{
	/// <summary>
	/// An object that always follows the position of another transform.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	[AddComponentMenu("JallaFen/UI/Follow Transform")]
	public class FollowTransformUIObject : UIBehaviour
	{
		/// <summary>
		/// The world camera used to render the target transform. If null, will use the main camera.
		/// </summary>
		[Tooltip("The world camera used to render the target transform. If null, will use the main camera.")]
		public Camera worldCamera;

		/// <summary>
		/// The transform this UI object should follow.
		/// </summary>
		[Tooltip("The transform this UI object should follow.")]
		public Transform targetTransform;

		/// <summary>
		/// Offset to apply on the target transform's world position when positioning this Ui object.
		/// </summary>
		[Tooltip("Offset to apply on the target transform's world position when positioning this Ui object.")]
		public Vector3 offset;

		private Canvas _parentCanvas;
		private RectTransform _parentCanvasRect;
		private RectTransform _thisRect;

		protected override void Start()
		{
			base.Start();

			_thisRect = transform as RectTransform;
			_parentCanvas = GetComponentInParent<Canvas>();

			if (_parentCanvas != null)
			{
				_parentCanvasRect = _parentCanvas.transform as RectTransform;
			}

			// Camera.main is read once here; a camera that becomes main later is not picked up.
			if (worldCamera == null) worldCamera = Camera.main;
		}

		/// <summary>
		/// LateUpdate runs after this frame's movement of the target has been applied.
		/// </summary>
		protected virtual void LateUpdate()
		{
			if (worldCamera == null) return;
			if (_parentCanvas == null) return;
			if (targetTransform == null) return;

			// This is a screen position in pixels, despite the variable name.
			Vector2 targetViewportPosition = RectTransformUtility.WorldToScreenPoint(worldCamera, targetTransform.position + offset);

			Vector2 targetUiPosition;
			// For a Screen Space Overlay canvas worldCamera is null, which the conversion treats
			// as overlay.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentCanvasRect, targetViewportPosition, _parentCanvas.worldCamera, out targetUiPosition);

			_thisRect.localPosition = new Vector3(targetUiPosition.x, targetUiPosition.y, 0);
		}
	}
}
