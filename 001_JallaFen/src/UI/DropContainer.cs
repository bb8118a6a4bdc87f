using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JallaFen.UI
{
	/// <summary>
	/// Possible drop container that is able to accept <see cref="IDragElement"/>s.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	[AddComponentMenu("JallaFen/UI/Drop Container")]
	public class DropContainer : UnityEngine.EventSystems.UIBehaviour, IDropContainer, IDropHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// The Image component for this container's borders.
		/// </summary>
		[Tooltip("The Image component for this container's borders.")]
		[SerializeField]
		private Image _bordersImage;

		/// <summary>
		/// The color to apply on the borders image when dragging an object over this container.
		/// </summary>
		[Tooltip("The color to apply on the borders image when dragging an object over this container.")]
		[SerializeField]
		private Color _highlightColor = new Color32((byte)216, (byte)216, (byte)216, byte.MaxValue);

		/// <summary>
		/// The default color of this container.
		/// </summary>
		private Color _defaultContainerColor = Color.white;

		/// <summary>
		/// The color applied on this container's border when dragging an element on it.
		/// </summary>
		public Color BordersHighlightColor { get { return _highlightColor; } }

		/// <summary>
		/// The default color of this container.
		/// </summary>
		public Color BordersDefaultColor { get { return _defaultContainerColor; } }

		/// <summary>
		/// The Image component for the borders of this container.
		/// </summary>
		public Image BordersImage { get { return _bordersImage; } }

		/// <summary>
		/// Called when an Ui element is dropped on this container.
		/// </summary>
		public event Action<DropContainer, GameObject> OnReceiveDrop;

		/// <summary>
		/// The border colour set in the inspector becomes the default that HighlightContainer
		/// restores; white is kept only when there is no borders image.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (_bordersImage != null)
				_defaultContainerColor = _bordersImage.color;
		}

		/// <summary>
		/// Changes the color of this container.
		/// </summary>
		/// <param name="highlight">Whether the color should be highlighted or not.</param>
		protected virtual void HighlightContainer(bool highlight)
		{
			if (_bordersImage != null)
				_bordersImage.color = (highlight ? _highlightColor : _defaultContainerColor);
		}

		/// <summary>
		/// Called when an UI element is dropped on this container.
		/// </summary>
		public virtual void OnDrop(PointerEventData eventData)
		{
			// Clear the highlight before notifying listeners, so they see the default border
			// colour.
			HighlightContainer(false);

			if (OnReceiveDrop != null)
			{
				// pointerDrag is the object that handled the begin-drag, not the icon clone.
				OnReceiveDrop(this, eventData.pointerDrag);
			}
		}

		/// <summary>
		/// Called when the pointer enters the drop container area.
		/// </summary>
		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			// Highlight only while something is being dragged; a plain hover leaves the border
			// unchanged.
			if (eventData.pointerDrag != null)
			{
				HighlightContainer(true);
			}
		}

		/// <summary>
		/// Called when the pointer exits the drop container area.
		/// </summary>
		public virtual void OnPointerExit(PointerEventData eventData)
		{
			// Always reset, which does nothing visible when the border was not highlighted.
			HighlightContainer(false);
		}
	}
}
