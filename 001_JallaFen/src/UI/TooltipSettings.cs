/*
 * Holds a message, a preferred width and an image as public fields.
 */
using UnityEngine;

namespace JallaFen.UI
{
	public class TooltipSettings
	{
		// User API
		
		// -----------------------------------------------------
		public string message;
		public int preferredWidth;
		public Texture2D image;
	}
}
