using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JallaFen.UI
{
	/// <summary>
	/// Simple class to load an image with <see cref="WWW"/> class.
	/// </summary>
	[RequireComponent(typeof(Image))]
	[AddComponentMenu("JallaFen/UI/Image WWW")]
	public class ImageWWW : MonoBehaviour
	{
		#region - Static publics -
		/// <summary>
		/// Erases the sprites cache.
		/// </summary>
		public static void ClearSpritesCache() { _spritesCache.Clear(); }
		#endregion

		/// <summary>
		/// Image component.
		/// </summary>
		public Image Image { get { return _imageComponent; } set { _imageComponent = value; } }

		/// <summary>
		/// Image component.
		/// </summary>
		private Image _imageComponent;

		/// <summary>
		/// URL of the texture.
		/// </summary>
		private string _imageUrl;

		/// <summary>
		/// URL of the texture.
		/// </summary>
		public string imageURL
		{
			get { return _imageUrl; }
			set
			{
				// A download still pending for the previous URL ends here as a failed one does: its
				// spinner stops and the image gets back its own type and fill method before they are
				// saved again.
				if (_isLoading)
					ErrorHandler(_imageUrl, null);
				_imageUrl = value;

				// Cleared first, so an empty URL or a pending download never shows the previous
				// picture.
				_imageComponent.sprite = null;
				if (string.IsNullOrEmpty(value))
					return;

				// A cache hit is applied at once, with no spinner and no download.
				if (_spritesCache.ContainsKey(value))
				{
					_imageComponent.sprite = _spritesCache[value];
					return;
				}

				// The spinner switches the image to a radial fill; the original type and fill
				// method are saved here and restored once the download ends, loaded or failed.
				_tempImageType = _imageComponent.type;
				_tempFillMethod = _imageComponent.fillMethod;

				//Try loading texture from web
				if (gameObject.activeInHierarchy && enabled)
					StartCoroutine(LoadingCoroutine());
				// The download starts even on an inactive object; only the spinner needs an active
				// object to run its coroutine.
				ResourcesCache.LoadWWW(_imageUrl, LoadTexture, ErrorHandler, false);
			}
		}

		/// <summary>
		/// Is the texture loading currently ?
		/// </summary>
		private bool _isLoading;

		/// <summary>
		/// Loading animation.
		/// </summary>
		private float _loopTime = 0.9f;

		/// <summary>
		/// Fill animation.
		/// </summary>
		private float _fillTime = 0.35F;

		/// <summary>
		/// Temp imageType.
		/// </summary>
		private Image.Type _tempImageType;

		private Image.FillMethod _tempFillMethod;

		/// <summary>
		/// List of downloaded sprites.
		/// </summary>
		private static Dictionary<string, Sprite> _spritesCache = new Dictionary<string, Sprite>();

		private void Awake()
		{
			_imageComponent = GetComponent<Image>();
		}

		/// <summary>
		/// Loading animation. Rotate on the SourceImage circular fill image.
		/// </summary>
		private IEnumerator LoadingCoroutine()
		{
			_imageComponent.type = Image.Type.Filled;
			_imageComponent.fillMethod = Image.FillMethod.Radial360;
			_imageComponent.sprite = Resources.Load<Sprite>("LoadingIcon");

			_isLoading = true;

			float timeElapsed = 0f;
			// Runs until a load or error callback clears _isLoading.
			while (_isLoading)
			{
				timeElapsed += Time.deltaTime;
				// Each 0.9 s cycle fills the circle in the first 0.35 s and then holds it full; at
				// 0.2 s the fill is about 0.57.
				if (timeElapsed >= _loopTime)
					timeElapsed -= _loopTime;

				_imageComponent.fillAmount = Mathf.Min(timeElapsed / _fillTime, 1.0f);
				yield return null;
			}
		}

		/// <summary>
		/// Applies the texture when it's loaded.
		/// </summary>
		private void LoadTexture(WWW www)
		{
			// Replies for an earlier URL are ignored if imageURL changed meanwhile.
			if (www.url == _imageUrl)
			{
				_isLoading = false;

				_imageComponent.fillMethod = _tempFillMethod;
				_imageComponent.type = _tempImageType;
				_imageComponent.fillAmount = 1.0f;

				if (www.error != null)
				{
					_imageComponent.sprite = null;
					return;
				}

				// Another instance may have cached this URL first; reuse that sprite instead of
				// creating a second one.
				if (_spritesCache.ContainsKey(www.url))
				{
					_imageComponent.sprite = _spritesCache[www.url];
					return;
				}

				// Centre pivot, 128 pixels per unit.
				_imageComponent.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f), 128f);
				_spritesCache[www.url] = _imageComponent.sprite;
			}
		}

		/// <summary>
		/// Applies the texture when it failed to download.
		/// </summary>
		private void ErrorHandler(string url, string error)
		{
			if (url == _imageUrl)
			{
				_isLoading = false;
				_imageComponent.fillMethod = _tempFillMethod;
				_imageComponent.type = _tempImageType;
				_imageComponent.fillAmount = 1.0f;
				_imageComponent.sprite = null;
			}
		}

		private void OnDestroy()
		{
			// Unregister the pending callbacks so the download does not call back into a destroyed
			// component; a URL not yet in the cache may still be downloading, even with no spinner.
			if (!string.IsNullOrEmpty(_imageUrl) && !_spritesCache.ContainsKey(_imageUrl))
			{
				_imageComponent.sprite = null;
				ResourcesCache.RemoveCallback(_imageUrl, LoadTexture, ErrorHandler);
			}
		}
	}
}
