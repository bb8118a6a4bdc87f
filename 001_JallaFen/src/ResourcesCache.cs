/*
 * Fetches url content as WWW results or asset bundles and hands each to callbacks. A load first
 * looks in the finished-result dictionaries; otherwise Enqueue adds the callback pair to the url's
 * pending list, and only the first request for that url starts a download coroutine on the shared
 * runner. When the download ends, Complete empties the pending list and calls either each success
 * callback or each error callback. A url marked in _keepInCache by any of its requests is stored
 * when its download succeeds and is answered from memory afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JallaFen
{
	/// <summary>
	/// Downloads by url with WWW, in coroutines on a hidden runner kept across scene loads. Requests for a url
	/// already in flight share its download; keepInCache answers later requests from the finished result.
	/// </summary>
	public static class ResourcesCache
	{
		class Runner : MonoBehaviour
		{
		}

		/// <summary>
		/// Created lazily by the runner property; Unity's == treats a destroyed runner as null, so
		/// a new one is made after it is destroyed.
		/// </summary>
		static Runner _runner;
		/// <summary>
		/// Keyed by url; a key exists exactly while that url's download is running, since Enqueue
		/// creates it and Complete removes it.
		/// </summary>
		static Dictionary<string, List<KeyValuePair<LoadWWWCallback, ErrorCallback>>> _pendingWWW = new Dictionary<string, List<KeyValuePair<LoadWWWCallback, ErrorCallback>>>();
		static Dictionary<string, List<KeyValuePair<LoadBundleCallback, ErrorCallback>>> _pendingBundles = new Dictionary<string, List<KeyValuePair<LoadBundleCallback, ErrorCallback>>>();
		/// <summary>
		/// Urls whose next successful result is kept; the mark is removed when the result is stored
		/// or the download fails, so it applies to one download.
		/// </summary>
		static HashSet<string> _keepInCache = new HashSet<string>();
		static Dictionary<string, WWW> _cachedWWW = new Dictionary<string, WWW>();
		static Dictionary<string, ExternalResource> _cachedBundles = new Dictionary<string, ExternalResource>();

		static Runner runner
		{
			get
			{
				if (_runner == null)
				{
					var go = new GameObject("ResourcesCache");
					go.hideFlags = HideFlags.HideInHierarchy;
					Object.DontDestroyOnLoad(go);
					_runner = go.AddComponent<Runner>();
				}
				return _runner;
			}
		}

		public static void LoadWWW(string url, LoadWWWCallback onLoaded, ErrorCallback onError, bool keepInCache)
		{
			WWW cached;
			if (_cachedWWW.TryGetValue(url, out cached))
			{
				if (onLoaded != null) onLoaded(cached);
				return;
			}
			// Marked even when this request joins a download already in flight, so one request
			// asking to keep the result is enough.
			if (keepInCache) _keepInCache.Add(url);
			if (Enqueue(_pendingWWW, url, onLoaded, onError))
			{
				runner.StartCoroutine(DownloadWWW(url));
			}
		}

		public static void LoadBundle(string url, LoadBundleCallback onLoaded, int version, bool decompressAllAssets, bool useCache, bool keepInCache, ErrorCallback onError)
		{
			ExternalResource cached;
			if (_cachedBundles.TryGetValue(url, out cached))
			{
				if (onLoaded != null) onLoaded(cached);
				return;
			}
			if (keepInCache) _keepInCache.Add(url);
			if (Enqueue(_pendingBundles, url, onLoaded, onError))
			{
				runner.StartCoroutine(DownloadBundle(url, version, decompressAllAssets, useCache));
			}
		}

		/// <summary>
		/// The pair is removed from the url's pending download and is never called.
		/// </summary>
		public static void RemoveCallback(string url, LoadWWWCallback onLoaded, ErrorCallback onError)
		{
			List<KeyValuePair<LoadWWWCallback, ErrorCallback>> pending;
			if (_pendingWWW.TryGetValue(url, out pending))
			{
				// List.Remove drops only the first pair whose two delegates equal these; an
				// emptied list stays pending and the download still completes with no one to call.
				pending.Remove(new KeyValuePair<LoadWWWCallback, ErrorCallback>(onLoaded, onError));
			}
		}

		/// <summary>
		/// Returns true when this request is the first for the url, so it starts the download.
		/// </summary>
		static bool Enqueue<T>(Dictionary<string, List<KeyValuePair<T, ErrorCallback>>> pending, string url, T onLoaded, ErrorCallback onError)
		{
			var pair = new KeyValuePair<T, ErrorCallback>(onLoaded, onError);
			if (pending.ContainsKey(url))
			{
				pending[url].Add(pair);
				return false;
			}
			pending[url] = new List<KeyValuePair<T, ErrorCallback>> { pair };
			return true;
		}

		static IEnumerator DownloadWWW(string url)
		{
			var www = new WWW(url);
			yield return www;

			// && short-circuits, so on failure the mark is left for Complete to clear; Remove
			// returns true only when the url was marked.
			if (www.error == null && _keepInCache.Remove(url))
			{
				_cachedWWW[url] = www;
			}
			Complete(_pendingWWW, url, www.error, callback => callback(www));
		}

		static IEnumerator DownloadBundle(string url, int version, bool decompressAllAssets, bool useCache)
		{
			// LoadFromCacheOrDownload goes through Unity's disk cache keyed by url and version;
			// otherwise a plain WWW request is made.
			var www = useCache ? WWW.LoadFromCacheOrDownload(url, version) : new WWW(url);
			yield return www;

			ExternalResource resource = null;
			var error = www.error;
			if (error == null)
			{
				if (www.assetBundle == null)
				{
					error = "The data downloaded from " + url + " is not an asset bundle";
				}
				else
				{
					resource = new ExternalResource(url, www.assetBundle);
					if (decompressAllAssets)
					{
						// Waits for the nested coroutine, so the cache and the callbacks only see
						// the resource after it ends.
						yield return runner.StartCoroutine(resource.DecompressAllAssets());
					}
					if (_keepInCache.Remove(url))
					{
						_cachedBundles[url] = resource;
					}
				}
			}
			Complete(_pendingBundles, url, error, callback => callback(resource));
		}

		/// <summary>
		/// The url's pending pairs are taken out first, so a callback may request the same url again.
		/// </summary>
		static void Complete<T>(Dictionary<string, List<KeyValuePair<T, ErrorCallback>>> pending, string url, string error, System.Action<T> onLoaded) where T : class
		{
			// The entry always exists here, since only Complete removes it and each download
			// coroutine is started right after Enqueue created it.
			var callbacks = pending[url];
			pending.Remove(url);
			if (error != null) _keepInCache.Remove(url);
			foreach (var callback in callbacks)
			{
				if (error == null && callback.Key != null)
				{
					onLoaded(callback.Key);
				}
				else if (error != null && callback.Value != null)
				{
					callback.Value(url, error);
				}
			}
		}
	}
}
