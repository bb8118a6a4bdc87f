using UnityEngine;

namespace JallaFen.UI
{
	/// <summary>
	/// Options for ModalWindow.OpenModalWindow.
	/// </summary>
	public class ModalWindowSettings
	{
		// User API

		// -----------------------------------------------------
		public bool overrideActiveModalWindow = false;
		public string title = null;
		public string message = null;
		public Texture2D image = null;
		public int imagePreferredHeight = 0; // Preferred height in pixels. If <= 0, 100 is used
		public ModalWindowButton[] buttons = null; // If NULL or empty, it will display a "Close" button by default
		public System.Action onCloseHandler = null; // Skipped when one of the custom Buttons is clicked
		public object parameter = null;
	}

	/// <summary>
	/// Buttons are added in array order, each after the previous one.
	/// </summary>
	public class ModalWindowButton
	{
		public string text = null;
		/// <summary>
		/// If null, the button only closes the window.
		/// </summary>
		public System.Action onClickHandler = null;
	}
}
