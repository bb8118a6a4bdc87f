using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JallaFen.UI
{
	[AddComponentMenu("JallaFen/UI/String List")]
	public class StringList : BaseList<string>
	{
		[Tooltip("Force the alignment of string elements that are added to this list.")]
		[SerializeField]
		private TextAnchor _textAlignment = TextAnchor.MiddleCenter;

		/// <summary>
		/// Allows derived types to account for any extra setup required when instantiating new elements.
		/// Called before the element values are set.
		/// </summary>
		/// <param name="element">The element this BSC has generated.</param>
		protected override void InitializeElement(BaseListElement<string> element)
		{
			// Elements without a Text component are left unchanged.
			var text = element.GetComponent<Text>();
			if (text != null)
			{
				text.alignment = _textAlignment; //Force alignment
				// A font size of zero or less leaves the element's own font size.
				if(fontSize>0) //Force FontSize
				{
					text.fontSize = fontSize;
				}
			}
		}

        [SerializeField]
        int fontSize = 20;
	}
}
