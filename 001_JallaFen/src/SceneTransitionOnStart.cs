/*
 * On Start, issues a scene transition command for the configured next scene plus any additive
 * scenes. It passes the Inspector's loading-screen and async choices and a parameter that
 * subclasses may set. Nothing happens when the next scene is empty.
 */
using UnityEngine;
using System.Linq;

namespace JallaFen
{
	public class SceneTransitionOnStart : MonoBehaviour {

		[SerializeField]
		private string _nextScene = "";
		[SerializeField]
		private string[] _additiveScenes = new string[]{};
		[SerializeField]
		private bool _useLoadingScreen = true;
		[SerializeField]
		private bool useAsyncLoading  = false;
		protected object parameter{get;set;}
		
		private string[] scenes
		{
			// Union keeps the next scene first and drops repeated names.
			get{return new string[]{_nextScene}.Union(_additiveScenes).ToArray();}
		}
		
		// Use this for initialization
		void Start () {
			if (!string.IsNullOrEmpty (_nextScene)) {
				var transition = new SceneTransition (scenes)
				{
					parameter = parameter,
					useLoadingScreen = _useLoadingScreen,
					useAsync = useAsyncLoading
				};
				ApplicationController.Commands.Execute(transition);
			}
	
		}	

	}
}
