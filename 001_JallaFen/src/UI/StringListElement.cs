using UnityEngine;
using UnityEngine.UI;

namespace JallaFen.UI
{
	[AddComponentMenu("JallaFen/UI/String List Element")]
	[RequireComponent(typeof(Text))]
	public class StringListElement : BaseListElement<string>
	{
		private Text _text;

		/// <summary>
		/// The Text reference is set here, so UpdateElement must not run before Awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			//Get the text component reference
			_text = GetComponent<Text>();
		}
		
		/// <summary>
		/// Refreshes the text element.
		/// </summary>
		public override void UpdateElement()
		{
			//Update the text component
			_text.text = Data;
		}
	}
}
