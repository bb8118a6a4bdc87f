/*
 * Command data for ApplicationController.Execute. useLoadingScreen defaults to true; the other
 * flags default to false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JallaFen {
	public class SceneTransition : ICommand {

        public string[] scenes;
        public bool additive;
        public bool forceReload;
        public bool useLoadingScreen = true;
        public bool useAsync;
        public string loadingScreenName;
        public object parameter;

        /// <summary>
        /// Scene names load in the given order; the first decides the mode unless additive is set.
        /// </summary>
        public SceneTransition(params string[] scenes) {
            this.scenes = scenes;
        }

        public SceneTransition(bool forceReload, params string[] scenes) {
            this.forceReload = forceReload;
            this.scenes = scenes;
        }
    }
}
