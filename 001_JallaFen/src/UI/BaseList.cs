using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JallaFen.UI
{
	/// <summary>
	/// One element per item, instantiated from the element prefab under the container (this transform when none
	/// is set); an element's click is raised again as the list's OnElementClicked.
	/// </summary>
	public abstract class BaseList<T> : UIBehaviour
	{
		[SerializeField] private BaseListElement<T> _elementPrefab;
		[SerializeField] private Transform _container;

		private List<BaseListElement<T>> _elements = new List<BaseListElement<T>>();

		public event Action<BaseListElement<T>> OnElementClicked;

		public void Add(T item)
		{
			Component container = _container != null ? _container : transform;
			var element = container.InstantiateChild(_elementPrefab.gameObject).GetComponent<BaseListElement<T>>();
			element.OnElementClicked += ElementClicked;
			_elements.Add(element);
			InitializeElement(element);
			element.Data = item;
		}

		public void Clear()
		{
			foreach (var element in _elements)
			{
				if (element != null)
				{
					Destroy(element.gameObject);
				}
			}
			_elements.Clear();
		}

		/// <summary>
		/// Lets derived lists set up a new element before its Data is set.
		/// </summary>
		protected virtual void InitializeElement(BaseListElement<T> element)
		{
		}

		private void ElementClicked(BaseListElement<T> element)
		{
			if (OnElementClicked != null)
			{
				OnElementClicked(element);
			}
		}
	}
}
