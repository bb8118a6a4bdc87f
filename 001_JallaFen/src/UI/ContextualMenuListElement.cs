/*
 * Shows a ContextualMenuItem as a text label with an optional Button. UpdateElement runs whenever
 * Data is set and copies the item's text. It greys the text for items that are not interactable
 * and sets Interactable, so the base class passes clicks on those items to the parent instead of
 * raising OnElementClicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JallaFen.UI
{
	[AddComponentMenu("JallaFen/UI/Contextual Menu Element")]
	[RequireComponent(typeof(RectTransform))]
	public class ContextualMenuListElement : BaseListElement<ContextualMenuItem>
	{
		private Text _textComponent;
		private Button _buttonComponent;
		
		// Unity methods

		// -----------------------------------------------------
		protected override void Awake()
		{
			base.Awake();
			_textComponent = GetComponentInChildren<Text>();
			_buttonComponent = GetComponent<Button>();
		}

		// BaseListElement<T> implementation

		// -----------------------------------------------------
		public override void UpdateElement()
		{
			// Null Data counts as not interactable.
			Interactable = Data != null && Data.interactable;
			
			if (_textComponent != null)
			{
				if (Data == null)
				{
					// For null Data the text colour keeps its last value.
					_textComponent.text = "";
				}
				else
				{
					_textComponent.text = Data.text;
					_textComponent.color = Data.interactable ? Color.white : Color.gray;
				}
			}
			
			if (_buttonComponent != null)
			{
				// The Button only mirrors the item's state; the ContextualMenuItem.onClick handler
				// is triggered through OnElementClicked instead.
				_buttonComponent.interactable = Data != null && Data.interactable;
			}
		}
	}
}
