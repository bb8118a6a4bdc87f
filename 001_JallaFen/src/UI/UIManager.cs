using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JallaFen.UI
{
	public class UIManager : MonoBehaviour
	{
		public static UIManager Current {get;set;}
		
		/// <summary>
		/// All panels registered in the list are useable from all scripts.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		protected List<Panel> panels = new List<Panel>();

		/// <summary>
		/// This adds a panel to the list.
		/// </summary>
		public void RegisterPanel(Panel panel)
		{
			// Duplicates are ignored, so registering the same panel twice leaves one entry.
			if(!panels.Contains(panel))
			{
				panels.Add(panel);
			}
		}

		/// <summary>
		/// This removes a panel from the list
		/// </summary>
		public void UnregisterPanel(Panel panel)
		{
			panels.Remove(panel);
		}

		/// <summary>
		/// This scans for panels in the scene.  Use this method carefully, it does not
		/// insantiate panels and will fail if you try and use a prefab
		/// </summary>
		public void ScanForPanels()
		{
			// Replaces the registry entirely, which drops any panels registered manually before
			// the scan.
			panels.Clear();
			
			foreach (Transform rootObj in UnityEngine.Object.FindObjectsOfType(typeof(Transform))) 
			{
				// Only root transforms are walked, with inactive children included. Each panel is
				// therefore added once, even though FindObjectsOfType also returns nested
				// transforms.
				if(rootObj.parent == null)
				{
					foreach (Panel panel in rootObj.GetComponentsInChildren<Panel>(true))
					{
						panels.Add(panel);
					}
				}
			}
		}
		
		
		///Opens the panel of the given type as soon as it is available
		public void OpenPanel<T>(OnPanelOpenDelegated callback = null) where T : Panel { StartCoroutine(OpenPanelCoroutine<T>(callback)); }

		IEnumerator OpenPanelCoroutine<T>(OnPanelOpenDelegated callback = null) where T : Panel
		{
			// Polls once per frame until a panel of exactly this type is registered. Every failed
			// poll goes through GetPanel<T>, so OnOpenPanelNotFound is published on each frame
			// spent waiting.
			while(GetPanel<T>() == null)
			{
				yield return null;
			}
			
			T panel = GetPanel<T>();
			// The callback runs before Open, so it can configure the panel before it is shown.
			if(callback != null) callback(panel);
			panel.Open();
		}

		///The same as OpenPanel<T>() but takes a string name rather than a type
		public void OpenPanel(string panelname, OnPanelOpenDelegated callback = null) { StartCoroutine(OpenPanelCoroutinePanelName(panelname, callback));}

		IEnumerator OpenPanelCoroutinePanelName(string panelname, OnPanelOpenDelegated callback = null)
		{
			// Same per-frame wait, publishing OnOpenPanelNotFoundByName on each failed lookup.
			while(GetPanel(panelname) == null)
			{
				yield return null;
			}
			
			Panel panel = GetPanel(panelname);
			if(callback != null) callback(panel);
			panel.Open();
		}

		/// <summary>
		/// Find a panel by name and returns the panel.
		/// </summary>
		public Panel GetPanel(string name)
		{
			// Destroyed panels compare equal to null in Unity and are skipped rather than removed
			// from the list.
			Panel panel = panels.FirstOrDefault(p => p != null && p.name == name);
			if(panel == null)
			{
				this.Publish(new OnOpenPanelNotFoundByName(name, this));
			}
			return panel;
		}

		/// <summary>
		/// Finds the first panel matching the given predicate and returns it.
		/// </summary>
		public Panel GetPanel(Func<Panel, bool> predicate)
		{
			// Null or destroyed entries are filtered out before the predicate runs, so the
			// predicate never sees them.
			Panel panel = panels.FirstOrDefault(p => p != null  && predicate(p));
			if(panel == null)
			{
				Debug.LogError("The panel you are trying to get is not in the lists of the scan");
			}
			return panel;
		}

		/// <summary>
		/// Retrieves a panel by type.
		/// </summary>
		public T GetPanel<T>() where T : Panel
		{
			
			Type type = typeof(T);
			// Matches the exact runtime type only, so a subclass of T is never returned here.
			T panel = panels.FirstOrDefault(p => p != null && p.GetType() == type) as T;
			if(panel == null)
			{
				this.Publish(new OnOpenPanelNotFound(type, this));
			}
			return panel;
		}

		/// <summary>
		/// This returns all the panels found in the panels list.
		/// </summary>
		public IEnumerable<Panel> GetPanels()
		{
			// Returns a copy, so callers cannot add or remove entries in the registry.
			return new List<Panel>(panels);
		}
		
		[SerializeField]
		private List<GameObject> _tooltipPrefabs = new List<GameObject>(); 
		[SerializeField]
		private List<GameObject> _modalWindowPrefabs = new List<GameObject>(); 

		/// <summary>
		/// The API to show a tooltip with default settings.
		/// Prefab name is optional
		/// </summary>
		public void ShowTooltip(TooltipSettings settings, string prefabName = null)
		{
			// A null or empty name picks the first tooltip. An unknown name yields null, which
			// ShowTooltip(Tooltip, ...) ignores.
			Tooltip tooltip = string.IsNullOrEmpty(prefabName) ? _tooltips.FirstOrDefault() : _tooltips.FirstOrDefault(t => t.name == prefabName);
			ShowTooltip(tooltip, settings);
		}

		/// <summary>
		/// Hides any tooltip that's currently shown
		/// </summary>
		public void HideTooltip()
		{
			if(_currentTooltip != null)
			{
				_currentTooltip.HideTooltip();
			}
		}
			
		/// <summary>
		/// The API to show a modal window with default settings
		/// </summary>
		public void ShowModalWindow(ModalWindowSettings settings, string prefabName = null)
		{
			// A new window replaces the current one only if none is shown or
			// overrideActiveModalWindow is set. Otherwise the request is dropped.
			if(_currentModalWindow == null || !_currentModalWindow.gameObject.activeInHierarchy || settings.overrideActiveModalWindow)
			{
				ModalWindow window = string.IsNullOrEmpty(prefabName) ? _modalWindows.FirstOrDefault() : _modalWindows.FirstOrDefault(x => x.name == prefabName);
				ShowModalWindow(window, settings);
			}
		}

		/// <summary>
		/// The API to close an active modal window
		/// </summary>
		public void CloseModalWindow()
		{
			CloseActiveModalWindow();
		}

		/// <summary>
		/// The API to show a contextual menu
		/// </summary>
		public void ShowContextualMenu(ContextualMenuItem[] menuItems)
		{
			if(menuItems == null || menuItems.Length == 0)
			{
				//Don't show empty contextual menus
				return;
			}
			
			if(_contextualMenu != null)
			{
					// Deactivating and then reactivating makes the menu receive OnDisable and
					// OnEnable again, even if it is already open.
					_contextualMenu.gameObject.SetActive(false);
					_contextualMenu.gameObject.SetActive(true);
					_contextualMenu.Clear();
					
					foreach(ContextualMenuItem item in menuItems)
					{
						_contextualMenu.Add(item);
					}
			}
		}


		[SerializeField]
		protected bool _AutoCreateToolTipCanvas;
		[SerializeField]
		private GameObject _contextualMenuPrefab;
		[SerializeField]
		private Canvas _modalWindowCanvas;
		private ModalWindow _currentModalWindow;

		private List<ModalWindow> _modalWindows = new List<ModalWindow>();
		
		
		private Canvas _tooltipCanvas;
		private Tooltip _currentTooltip;
		
		private List<Tooltip> _tooltips = new List<Tooltip>();

		[SerializeField]
		private Canvas _contextualMenuCanvas;

		private ContextualMenuList _contextualMenu;


		/// <summary>
		/// If no modal window canvas is provided, we will automatically create it
		/// </summary>
		protected virtual Canvas CreateModalWindowCanvas()
		{
			GameObject uiCanvas = new GameObject("CANVAS:ModalWindow");
			uiCanvas.transform.SetParent(transform, false);
			Canvas canvas = uiCanvas.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			canvas.pixelPerfect = false;
			// Sorting orders 97, 98 and 99 stack modal windows under contextual menus, and
			// contextual menus under tooltips.
			canvas.sortingOrder = 97;
			CanvasScaler scaler = uiCanvas.AddComponent<CanvasScaler>();
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			uiCanvas.AddComponent<GraphicRaycaster>();
			return canvas;
		}

		/// <summary>
		/// If no contextual menu canvas is provided, we will automatically create it
		/// </summary>
		/// <returns>The contextual menu canvas.</returns>
		protected virtual Canvas CreateContextualMenuCanvas()
		{
			GameObject uiCanvas = new GameObject("CANVAS:ContextualMenu");
			uiCanvas.transform.SetParent(transform, false);
			Canvas canvas = uiCanvas.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			canvas.pixelPerfect = false;
			canvas.sortingOrder = 98;
			CanvasScaler scaler = uiCanvas.AddComponent<CanvasScaler>();
			scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			uiCanvas.AddComponent<GraphicRaycaster>();
			return canvas;
		}

		/// <summary>
		/// If no tooltip canvas is provided, we will automatically create it
		/// </summary>
		protected virtual Canvas CreateTooltipCanvas()
		{
			//Setup the canvas in code automatically.
			GameObject uiCanvas = new GameObject("CANVAS:Tooltip");
			uiCanvas.transform.SetParent(transform, false);
			Canvas canvas = uiCanvas.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			canvas.pixelPerfect = false;
			canvas.sortingOrder = 99;
			CanvasScaler scaler = uiCanvas.AddComponent<CanvasScaler>();
			return canvas;
		}

		protected virtual void Awake()
		{
			// Setup modal windows
			if (_modalWindowCanvas == null)
			{
				_modalWindowCanvas = CreateModalWindowCanvas();
			}

			if (_contextualMenuCanvas == null)
			{
				_contextualMenuCanvas = CreateContextualMenuCanvas();
			}

			if(_modalWindowCanvas != null)
			{
				foreach (GameObject window in _modalWindowPrefabs)
				{
					// Prefabs that are missing or lack a ModalWindow component are skipped, so
					// _modalWindows never holds null.
					if(window == null || window.GetComponent<ModalWindow>() == null)
					{
						continue;
					}
					GameObject theWindow = _modalWindowCanvas.InstantiateChild(window, false);
					theWindow.SetActive(false);
					// Keeps the prefab name instead of the "(Clone)" suffix, so lookups by
					// prefabName match.
					theWindow.name = window.name;
					_modalWindows.Add(theWindow.GetComponent<ModalWindow>()); 
				}
			}

			if(_contextualMenuPrefab != null)
			{
				GameObject newMenu = _contextualMenuCanvas.InstantiateChild(_contextualMenuPrefab, false);
				if(newMenu != null)
				{
					ContextualMenuList menu = newMenu.GetComponent<ContextualMenuList>();
					if(menu != null)
					{
						_contextualMenu = menu;
					}
				}
				newMenu.gameObject.SetActive(false);
				newMenu.gameObject.name = _contextualMenuPrefab.name;
			}
			
			// Generate tooltips
			if (_AutoCreateToolTipCanvas)
			{
				// The tooltip list is filled only here. With the flag off, _tooltips stays empty
				// and ShowTooltip does nothing.
				_tooltipCanvas = CreateTooltipCanvas();
				
				if (_tooltipCanvas != null)
				{
					foreach (GameObject tooltip in _tooltipPrefabs)
					{
						// Same filtering for tooltips, so _tooltips holds no null entries.
						if(tooltip == null || tooltip.GetComponent<Tooltip>() == null)
						{
							continue;
						}
						
						GameObject thetooltip = _tooltipCanvas.InstantiateChild(tooltip, false);
						thetooltip.SetActive(false);
						thetooltip.name = tooltip.name;
						_tooltips.Add(thetooltip.GetComponent<Tooltip>());
					}
				}
			}
			// Current is assigned only after all canvases and instances exist. Another Awake that
			// runs earlier still sees the previous value.
			Current = this;
		}

		protected virtual void OnDestroy()
		{
		}


		private void ShowTooltip(Tooltip tooltip, TooltipSettings settings)
		{
			if (tooltip != null)
			{
				// The previous tooltip is hidden before the reference is replaced; otherwise it
				// would stay visible with nothing tracking it.
				HideTooltip();
				_currentTooltip = tooltip;


				_currentTooltip.ShowTooltip(settings);
			}
		}

		private void ShowModalWindow(ModalWindow window, ModalWindowSettings settings)
		{
			if (window != null)
			{
				//Close active modal window
				CloseActiveModalWindow();
				
				//Show modal window
				_currentModalWindow = window;
				window.OpenModalWindow(settings);
				
				//Hide tooltip
				HideTooltip();
			}
		}
		
		private void CloseActiveModalWindow()
		{
			// Only an active window is closed. An inactive one is treated as already closed.
			if (_currentModalWindow != null && _currentModalWindow.gameObject.activeInHierarchy)
			{
				_currentModalWindow.CloseModalWindow();
			}		
		}
	}
}
