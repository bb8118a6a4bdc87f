/*
 * Base for a clickable list element that holds one data item of type T. Assigning Data stores the
 * item and calls the subclass's UpdateElement to refresh the view. A pointer click raises
 * OnElementClicked with this element while Interactable is true; otherwise the click is passed up
 * the parent hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace JallaFen.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class BaseListElement<T> : UIBehaviour, IPointerClickHandler
	{
		// Events
		private List<System.Action<BaseListElement<T>>> handlers_OnElementClicked = 
			new List<System.Action<BaseListElement<T>>>();		
		public event System.Action<BaseListElement<T>> OnElementClicked
		{
			add { handlers_OnElementClicked.Add(value); }
			remove { handlers_OnElementClicked.Remove(value); }
		}
		
		// IPointerClickHandler
		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			if (Interactable)
			{
				handlers_OnElementClicked.DoOnAllElements((handler) =>
				{
					handler(this);
				});
			}
			else
			{
				if (transform.parent != null)
				{
					// Starting at the parent, the first ancestor with a click handler gets the
					// event, so a disabled element does not swallow the click.
					ExecuteEvents.ExecuteHierarchy(
						transform.parent.gameObject, 
						eventData, 
						ExecuteEvents.pointerClickHandler);
				}
			}
		}
		
		// User API

		// -----------------------------------------------------
		private T _elementData;
		public T Data
		{
			get { return _elementData; }
			set
			{
				_elementData = value;
				UpdateElement();
			}
		}
		
		private bool _interactable = true;
		public bool Interactable
		{
			get { return _interactable; }
			protected set { _interactable = value; }
		}
		
		// Methods to be implemented
		public abstract void UpdateElement();
	}
}
