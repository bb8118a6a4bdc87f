using System.Collections;
using UnityEngine;

namespace JallaFen
{
	/// <summary>
	/// Per-scene manager that ApplicationController unloads, loads and asks for progress. A game subclasses it
	/// and overrides LoadScene for its own loading work, reporting LoadingProgress and LoadingMessage.
	/// </summary>
	public class SceneManager : MonoBehaviour
	{
		/// <summary>
		/// The scene this manager's GameObject was built in; ApplicationController finds it by this name.
		/// </summary>
		public string SceneName { get { return gameObject.scene.name; } }

		public bool IsLoading { get; private set; }
		public float LoadingProgress { get; protected set; }
		public string LoadingMessage { get; protected set; }

		protected virtual void Awake()
		{
			ApplicationController.RegisterSceneManager(this);
		}

		protected virtual void OnDestroy()
		{
			ApplicationController.UnregisterSceneManager(this);
		}

		/// <summary>
		/// Called on every registered manager before a non-additive transition loads its scenes.
		/// </summary>
		public virtual void StartSceneUnload()
		{
		}

		public virtual void StartSceneLoad()
		{
			LoadingProgress = 0f;
			LoadingMessage = "";
		}

		/// <summary>
		/// Runs the subclass's LoadScene; IsLoading stays true until it ends, by an exception too.
		/// </summary>
		public IEnumerator LoadCoroutine()
		{
			IsLoading = true;
			try
			{
				var work = LoadScene();
				while (work.MoveNext())
				{
					yield return work.Current;
				}
				LoadingProgress = 1f;
			}
			finally
			{
				IsLoading = false;
			}
		}

		/// <summary>
		/// The scene's own loading work, run over frames by LoadCoroutine.
		/// </summary>
		protected virtual IEnumerator LoadScene()
		{
			yield break;
		}

		/// <summary>
		/// Called once LoadCoroutine has ended.
		/// </summary>
		public virtual void CompleteSceneLoad()
		{
		}
	}
}
