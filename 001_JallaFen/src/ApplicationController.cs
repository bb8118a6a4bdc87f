/*
 * Drives the application's scene changes and owns the static core services (event dispatcher,
 * command dispatcher, pooler, registry) that other code reaches through static properties. The
 * first instance becomes Instance in Awake, registers as the handler for SceneTransition commands,
 * and drains the event queue each LateUpdate within a time budget. Execute runs one transition
 * coroutine at a time and keeps one waiting transition. Load unloads registered scene managers,
 * loads each scene, and drives the matching SceneManager while a loading screen shows progress,
 * then starts the waiting transition when it ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JallaFen {

	public sealed class ApplicationController : MonoBehaviour, ICommandHandler<SceneTransition> {
        [SerializeField] bool _processEventQueue = true;
        /// <summary>
        /// Millisecond budget handed to ProcessQueue once per frame from LateUpdate.
        /// </summary>
        [SerializeField] uint _maxEventProcessTime = 4; // ms

		/// <summary>
		/// When true, loads use the Application.LoadLevel* calls; when false, they use
		/// UnityEngine.SceneManagement.SceneManager.LoadScene*, for both sync and async loads.
		/// </summary>
		public bool useDeprecatedApplicationLoad = true;


        #region Core Services
        /// <summary>
        /// Created by the static initialiser, so these services exist before any Awake runs and
        /// stay the same objects across scene loads.
        /// </summary>
        private static IEventDispatcher _events = new EventDispatcher();
        public static IEventDispatcher Events {
        	get { return _events; }
        }

        private static ICommandDispatcher _commands = new CommandDispatcher();
        public static ICommandDispatcher Commands {
	        get { return _commands; }
        }

        private static IPooler _pooler = new Pooler();
        public static IPooler Pooler {
        	get { return _pooler; }
        }

        private static IRegistry _registry = new Registry();
        public static IRegistry Registry {
		    get { return _registry; }
	    }
        #endregion



		#region Scene Managers
        /// <summary>
        /// JallaFen's own SceneManager for the first scene of the last non-additive transition, or
        /// null when that scene had none registered.
        /// </summary>
        SceneManager _currentSceneManager;

        public static SceneManager CurrentSceneManager {
            // Both static accessors return null until an instance has run Awake.
            get { return Instance == null ? null : Instance._currentSceneManager; }
        }
        
        public static SceneTransition CurrentTransition {
            get { return Instance == null ? null : Instance._currentSceneTransition; }
        }
		
		List<SceneManager> _sceneManagers = new List<SceneManager>();
	    /// <summary>
	    /// Calls made while Instance is still null are dropped, so a manager that registers before
	    /// the controller's Awake is never found by Load.
	    /// </summary>
	    internal static void RegisterSceneManager(SceneManager sceneMgr) {
            if (Instance != null)
			    Instance._sceneManagers.Add(sceneMgr);
	    }
        internal static void UnregisterSceneManager(SceneManager sceneMgr) {
            if (Instance != null)
			    Instance._sceneManagers.Remove(sceneMgr);
		}
		#endregion



        #region Singleton
        /// <summary>
        /// Set once by the first instance's Awake; any later component sees it non-null and removes
        /// itself.
        /// </summary>
        private static ApplicationController Instance { get; set; }
        #endregion



        #region UI state
        [SerializeField] List<GameObject> _loadingScreenPrefabs;
		#endregion



        #region Life Cycle
        void Awake() {
        	if (Instance != null) {
				Debug.Log("<color=red>ApplicationController is a singleton. Cannot instantiate two ApplicationController components.</color>");
				// Destroy(this) removes only this component; its GameObject stays.
				Destroy(this);
				return;
			}
			Instance = this;
			DontDestroyOnLoad(gameObject);
			// Registering here routes SceneTransition commands to Execute. The pooler parent is
			// then set so deactivated pooled instances sit under this object, which survives scene
			// loads.
			Commands.RegisterHandler(this);
			(Pooler as Pooler).parent = transform;

			// InitApplication reaches only components on this same GameObject, and none has to
			// exist.
			gameObject.SendMessage("InitApplication", SendMessageOptions.DontRequireReceiver);
        }

        void LateUpdate() {
            if (_processEventQueue) {
                Events.ProcessQueue(_maxEventProcessTime);
            }
        }
        #endregion



        #region Scene Loading
		/// <summary>
		/// With no transition running, Load starts at once; otherwise the command waits. Only one
		/// waits at a time: a second call during a load replaces the earlier waiting transition.
		/// </summary>
		public void Execute(SceneTransition transition) {
            if (_currentSceneTransition == null) {
                StartCoroutine(Load(transition));
            } else {
                _queuedSceneTransition = transition;
            }
		}

        SceneTransition _queuedSceneTransition;
		SceneTransition _currentSceneTransition;

        /// <summary>
        /// A null transition, no scenes, or an empty first scene name ends the coroutine before any
        /// state changes or events are published.
        /// </summary>
        IEnumerator Load(SceneTransition transition) {
			Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - Start load</color>");
            if (transition == null) 
                yield break;
            if (transition.scenes == null || transition.scenes.Length < 1)
                yield break;
            if (String.IsNullOrEmpty(transition.scenes[0]))
                yield break;

			Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - begin transition</color>");

			// CurrentTransition exposes this new object with the same field values; it shares the
			// caller's scenes array rather than copying it.
			_currentSceneTransition = new SceneTransition() {
				scenes = transition.scenes, 
				additive = transition.additive,
				forceReload = transition.forceReload,
				useAsync = transition.useAsync,
				useLoadingScreen = transition.useLoadingScreen, 
				loadingScreenName = transition.loadingScreenName,
				parameter = transition.parameter
			};
			this.Publish(new OnSceneLoadStarted());


            // get the loadingscreen
            LoadingScreen loadingScreen = null;

            // A transition that throws ends all the same: the finally block removes its loading screen and
            // starts the queued transition, though OnSceneLoadCompleted is not published.
            try {
                if (transition.useLoadingScreen) {
                	// An empty loadingScreenName picks the first prefab; a name picks the first
                	// prefab with exactly that name. No match leaves loadingScreen null, and the
                	// load runs without one.
                	GameObject loadingScreenGo = String.IsNullOrEmpty(transition.loadingScreenName) ? 
		                _loadingScreenPrefabs.FirstOrDefault() : 
		                _loadingScreenPrefabs.FirstOrDefault(p => p.name == transition.loadingScreenName);

					if (loadingScreenGo != null) {
						var ls = Instantiate(loadingScreenGo, Vector3.zero, Quaternion.identity) as GameObject;
						// Kept across loads so it stays visible while Single-mode loads replace
						// the open scenes.
						DontDestroyOnLoad(ls);

						loadingScreen = ls.GetComponent<LoadingScreen>();
						// A prefab without a LoadingScreen component is destroyed right away and
						// treated as no loading screen.
						if (loadingScreen == null) {
							Destroy(ls);
						}
					}
				}


				Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - load screen added</color>");
			

				// unload scenes & collect garbage
                if (!transition.additive) {
                    // Lets one frame pass, with the loading screen already spawned, before the
                    // scene managers start unloading.
                    yield return null;

					Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - GC start scene unload</color>");
                    // Every registered manager is told to unload, not only those of the scenes
                    // being replaced.
                    foreach (SceneManager s in _sceneManagers) {
                        s.StartSceneUnload();
                    }

					Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - scene unload end and GC collect start</color>");
                    System.GC.Collect();

					Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - GC collect end</color>");
                }

				Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - unload and gc collected</color>");


                for (int i = 0; i < transition.scenes.Length; i++) {
                	var currentScene = transition.scenes[i];
                	// Skips a scene whose name matches the active scene unless forceReload is set.
                	// Example: active "Menu", scenes {"Menu","HUD"}, no force: "Menu" is skipped,
                	// and "HUD", at i = 1, still loads additively.
                	if (!transition.forceReload && 
                		(currentScene == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name)) {
                		continue;
                	}

                	if (transition.useAsync) {
						Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - start load async/color>");
		                // The first scene of a non-additive transition loads in Single mode,
		                // replacing the loaded scenes. Every later scene, and every scene of an
		                // additive transition, loads additively.
		                var asyncLoading = 
			                i > 0 || transition.additive ?
			                useDeprecatedApplicationLoad ? 
				                Application.LoadLevelAdditiveAsync(currentScene) :
				                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(currentScene, LoadSceneMode.Additive) :
							useDeprecatedApplicationLoad ? 
				                Application.LoadLevelAsync(currentScene) :
				                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(currentScene, LoadSceneMode.Single);
			            // Polls once per frame until the async operation reports done.
			            while (!asyncLoading.isDone) {
			                yield return null;
			            }

						Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - load async completed</color>");
					} else {
						Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - load no async loading</color>");

                        if (i > 0 || transition.additive) {
                            if (useDeprecatedApplicationLoad) {
                                Application.LoadLevelAdditive(currentScene);
                            } else {
                                UnityEngine.SceneManagement.SceneManager.LoadScene(currentScene, LoadSceneMode.Additive);
                            }
                        } else if (useDeprecatedApplicationLoad) {
                            Application.LoadLevel(currentScene);
                        } else {
                            UnityEngine.SceneManagement.SceneManager.LoadScene(currentScene, LoadSceneMode.Single);
                        }

						Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - no async load completed</color>");
                        // A synchronous scene load completes in the next frame, so one frame is
                        // yielded before looking up the scene's manager.
                        yield return null;
						Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - no async wait completed</color>");
					}

					Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - load scene completed</color>");

					// Finds the manager registered under the loaded scene's name; the first match
					// wins.
					var sceneManager = _sceneManagers.FirstOrDefault(x => x.SceneName == currentScene);
					if (sceneManager != null) {
                        if (i == 0 && !transition.additive) {
                            _currentSceneManager = sceneManager;
                        }
                        sceneManager.StartSceneLoad();

						// The steps run in this order: StartSceneLoad, then LoadCoroutine as its
						// own coroutine, then a wait for it, then CompleteSceneLoad.
						var sceneLoadCoroutine = StartCoroutine(sceneManager.LoadCoroutine());

						// support override of visual update if there's a loading screen
						if (loadingScreen != null) {
							// With a loading screen, progress and message are pushed once, then
							// again each frame until IsLoading turns false. Without one, the
							// coroutine is awaited directly.
							loadingScreen.SetCurrentProgress(sceneManager.LoadingProgress, sceneManager.LoadingMessage);

		                    while (sceneManager.IsLoading) {
		                        yield return null;
		                        loadingScreen.SetCurrentProgress(sceneManager.LoadingProgress, sceneManager.LoadingMessage);
		                    }
						} else {
							yield return sceneLoadCoroutine;
						}

		                sceneManager.CompleteSceneLoad();
					} else if (i == 0 && !transition.additive) {
						_currentSceneManager = null;
					}
				}


				Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - end transition</color>");

				this.Publish(new OnSceneLoadCompleted());
            } finally {
                if (loadingScreen != null) {
                    Destroy(loadingScreen.gameObject);
                }

				Debug.Log("<color=green>" + Time.realtimeSinceStartup + " - AC - remove load screen</color>");

				// Cleared before the waiting transition starts, so that transition's Load begins
				// with no current transition.
				_currentSceneTransition = null;

				if (_queuedSceneTransition != null) {
                    var queuedTransition = _queuedSceneTransition;
                    _queuedSceneTransition = null;

                    // Runs as a new coroutine, which in turn picks up any transition queued while
                    // it runs.
                    StartCoroutine(Load(queuedTransition));
				}
            }
        }
		#endregion
	}
}
