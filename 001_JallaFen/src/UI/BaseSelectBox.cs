using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JallaFen.UI
{
	/// <summary>
	/// A click opens the list filled with the options; a click on one of its elements selects that element's Data,
	/// shows it, closes the list and raises OnValueChanged.
	/// </summary>
	public abstract class BaseSelectBox<T, TList> : UIBehaviour, IPointerClickHandler where TList : BaseList<T>
	{
		[SerializeField] private TList _list;
		[SerializeField] private Text _selectedText;
		[SerializeField] private List<T> _options = new List<T>();

		public List<T> Options { get { return _options; } }
		public T SelectedValue { get; private set; }

		public event Action<T> OnValueChanged;

		protected override void Awake()
		{
			base.Awake();
			_list.OnElementClicked += ElementClicked;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// The list is opened first, so its elements wake before their Data is set.
			_list.gameObject.SetActive(true);
			_list.Clear();
			foreach (var option in _options)
			{
				_list.Add(option);
			}
		}

		private void ElementClicked(BaseListElement<T> element)
		{
			SelectedValue = element.Data;
			if (_selectedText != null)
			{
				_selectedText.text = Convert.ToString(element.Data);
			}
			_list.gameObject.SetActive(false);
			if (OnValueChanged != null)
			{
				OnValueChanged(SelectedValue);
			}
		}
	}
}
