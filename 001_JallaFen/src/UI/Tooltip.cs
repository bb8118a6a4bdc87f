using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JallaFen.UI
{
	/// <summary>
	/// The component on a tooltip prefab: shows the settings' message, width and image at the cursor.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class Tooltip : UIBehaviour
	{
		[SerializeField] private Text _text;
		[SerializeField] private LayoutElement _layoutElement;
		[SerializeField] private Image _image;

		public void ShowTooltip(TooltipSettings settings)
		{
			if (_text != null)
			{
				_text.text = settings.message;
			}
			if (_layoutElement != null)
			{
				_layoutElement.preferredWidth = settings.preferredWidth;
			}
			if (_image != null)
			{
				// The Image is hidden when the settings hold no picture.
				_image.sprite = settings.image == null ? null : Sprite.Create(
					settings.image,
					new Rect(0f, 0f, settings.image.width, settings.image.height),
					new Vector2(0.5f, 0.5f));
				_image.enabled = settings.image != null;
			}
			transform.position = CursorUtility.cursorPosition;
			gameObject.SetActive(true);
		}

		public void HideTooltip()
		{
			gameObject.SetActive(false);
		}
	}
}
