using UnityEngine;

namespace JallaFen.UI
{
	/// <summary>
	/// The cursor position that the UI places itself at: the game's provider when one is set, else the mouse.
	/// </summary>
	public static class CursorUtility
	{
		public static ICursorPositionProvider cursorPositionProvider { get; set; }

		public static Vector3 cursorPosition
		{
			get { return cursorPositionProvider != null ? cursorPositionProvider.cursorPosition : Input.mousePosition; }
		}
	}
}
