/*
 * Shows a modal window with a title, a message, an optional image and a row of buttons, filled
 * from a ModalWindowSettings on each OpenModalWindow call. Buttons are pooled: AddButton reuses a
 * queued button or instantiates the prefab, and OnDisable returns every button in use to the
 * queue. _currentButtons maps each shown button to its action. Clicking a button runs that action
 * and closes the window without the close handler, while a direct CloseModalWindow call runs the
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace JallaFen.UI
{
	public class ModalWindow : UIBehaviour
	{
		// Public fields and properties

		// -----------------------------------------------------
		[SerializeField] private GameObject _buttonPrefab;
		[SerializeField] private RectTransform _buttonsParentRect;
		[SerializeField] private Text _titleText;
		[SerializeField] private Text _messageText;
		[SerializeField] private Image _imageComponent;
		
		protected Canvas parentCanvas;


		// Private and protected fields
		
		// -----------------------------------------------------
		private Queue<Button> _buttonsPool;
		/// <summary>
		/// The keys are exactly the buttons that OnDisable hides and returns to the pool.
		/// </summary>
		private Dictionary<Button, System.Action> _currentButtons;
		private System.Action _currentOnCloseHandler;


		// Unity methods
		
		// -----------------------------------------------------
		protected override void Awake()
		{
			base.Awake();
			_buttonsPool = new Queue<Button>();
			_currentButtons = new Dictionary<Button, System.Action>();
			parentCanvas = GetComponentInParent<Canvas>();
		}


		// User API

		// -----------------------------------------------------
		public void OpenModalWindow(ModalWindowSettings settings)
		{
			// Null settings leave the window untouched. An open window is deactivated first, so its
			// buttons go back to the pool before the new ones are added.
			if (settings != null)
			{
				gameObject.SetActive(false);
				// The previous onCloseHandler is not run here; InitModalWindow overwrites it.
				gameObject.SetActive(true);
				InitModalWindow(settings);
			}
		}

		// -----------------------------------------------------
		public void CloseModalWindow()
		{
			// Deactivating first runs OnDisable, so the buttons are pooled before the handler
			// runs. Clearing the handler afterwards means repeated calls run it at most once.
			gameObject.SetActive(false);

			// Trigger Close Handler
			if (_currentOnCloseHandler != null)
			{
				_currentOnCloseHandler();
			}
			_currentOnCloseHandler = null;
		}


		// Protected API

		// -----------------------------------------------------
		protected virtual void InitModalWindow(ModalWindowSettings settings)
		{
			// Text Components
			if (_titleText != null)
			{
				_titleText.text = settings.title;
			}
			
			if (_messageText != null)
			{
				_messageText.text = settings.message;
			}
			
			// Image Component
			if (_imageComponent != null)
			{
				_imageComponent.gameObject.SetActive(true);
				
				if (settings.image == null)
				{
					_imageComponent.sprite = null;
					_imageComponent.gameObject.SetActive(false);
				}
				else
				{
					// The sprite spans the whole texture, for example Rect(0,0,256,128) for a
					// 256x128 image, with its pivot at the centre.
					_imageComponent.sprite = Sprite.Create(
						settings.image, 
						new Rect(0f, 0f, settings.image.width, settings.image.height), 
						new Vector2(0.5f, 0.5f));

					LayoutElement layoutElement = _imageComponent.gameObject.GetComponent<LayoutElement>();
					if (layoutElement != null)
					{
						// For example, 0 or -5 gives 100 and 240 gives 240.
						layoutElement.preferredHeight = (settings.imagePreferredHeight > 0 ? settings.imagePreferredHeight : 100);
					}

					_imageComponent.gameObject.SetActive(true);
				}
			}
			
			// Buttons
			if (settings.buttons != null && settings.buttons.Length > 0)
			{
				foreach (ModalWindowButton modalWindowBtn in settings.buttons)
				{
					Button btn = AddButton();
					if (btn != null)
					{
						// Requires a Text component on the button or one of its children.
						btn.GetComponentInChildren<Text>().text = modalWindowBtn.text;
						// A null onClickHandler is allowed; clicking then only closes the window.
						_currentButtons[btn] = modalWindowBtn.onClickHandler;
					}
				}
			}
			else
			{
				// Create a "Close" button
				Button btn = AddButton();
				if (btn != null)
				{
					btn.GetComponentInChildren<Text>().text = "Close";
					// Clicking this button runs CloseModalWindow from ButtonClickHandler before
					// the handler is cleared, so onCloseHandler still runs, unlike with custom
					// buttons.
					_currentButtons[btn] = CloseModalWindow;
				}
			}

			_currentOnCloseHandler = settings.onCloseHandler;
		}

		// -----------------------------------------------------
		protected override void OnDisable()
		{
			base.OnDisable();
			// Return all buttons to the pool
			foreach (KeyValuePair<Button, System.Action> btnEntry in _currentButtons)
			{
				// Pooled buttons stay under _buttonsParentRect, only hidden; AddButton moves them
				// to the end again on reuse.
				btnEntry.Key.gameObject.SetActive(false);
				_buttonsPool.Enqueue(btnEntry.Key);
			}
			_currentButtons.Clear();
		}

		// -----------------------------------------------------
		protected Button AddButton()
		{
			if (_buttonsParentRect == null)
			{
				// With null returned, InitModalWindow adds no entry to _currentButtons.
				return null; // Silently quit
			}

			Button btnComponent = null;
			if (_buttonsPool.Count > 0)
			{
				btnComponent = _buttonsPool.Dequeue();
				btnComponent.gameObject.SetActive(true);
			}
			else if (_buttonPrefab != null)
			{
				GameObject btnObject = GameObject.Instantiate(_buttonPrefab) as GameObject;
				btnComponent = btnObject.GetComponent<Button>();
				// The listener is added only once, at creation; it captures the button itself, so
				// it still works each time the button comes back from the pool.
				btnComponent.onClick.AddListener(() =>
				{
					ButtonClickHandler(btnComponent);
				});
			}

			if (btnComponent != null)
			{
				btnComponent.transform.SetParent(_buttonsParentRect, false);
				btnComponent.transform.SetAsLastSibling(); // So "Ok" buttons are put before "Cancel" buttons by default
			}

			return btnComponent;
		}

		// -----------------------------------------------------
		private void ButtonClickHandler(Button btn)
		{
			// ContainsKey skips buttons not in the current set.
			if (_currentButtons.ContainsKey(btn) && _currentButtons[btn] != null)
			{
				_currentButtons[btn]();
			}

			// Cleared before closing, so onCloseHandler does not run after a custom button's
			// action.
			_currentOnCloseHandler = null; // Skip Close Handler
			
			CloseModalWindow();
		}
	}
}
