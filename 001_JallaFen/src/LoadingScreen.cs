using UnityEngine;
using UnityEngine.UI;

namespace JallaFen
{
	/// <summary>
	/// The component on a loading-screen prefab: the message goes in a Text and the progress in a filled Image,
	/// each optional.
	/// </summary>
	public class LoadingScreen : MonoBehaviour
	{
		[SerializeField] Text _messageText;
		[SerializeField] Image _progressImage;

		public virtual void SetCurrentProgress(float progress, string message)
		{
			if (_messageText != null)
			{
				_messageText.text = message;
			}
			if (_progressImage != null)
			{
				_progressImage.fillAmount = progress;
			}
		}
	}
}
