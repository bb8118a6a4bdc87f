/*
 * Wraps a loaded Unity AssetBundle with a cache of its assets keyed by name. Names are stored
 * without folder or extension, taken from the bundle's asset paths at construction. Single lookups
 * load synchronously and cache the result, even when it is null. DecompressAllAssets loads the
 * uncached ones asynchronously from a coroutine, while GetAllAssets loads the missing or null ones
 * synchronously. The helper loaders fall back to a new empty GameObject or a Diffuse material when
 * an asset is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JallaFen
{
	
	
	
	public partial class ExternalResource
	{
		private Dictionary<string, Object> _assets = new Dictionary<string, Object> ();
		private string _url;
		private AssetBundle _bundle;
		private HashSet<string> _allAssetsNames;
		private Object _mainAsset;
		
		public string Url
		{
			get{
				return _url;
			}
		}

		/// <summary>
		/// Must be run as a coroutine, since each missing asset is loaded one at a time and its
		/// request is awaited before the next.
		/// </summary>
		public IEnumerator DecompressAllAssets()
		{
			foreach (string name in _allAssetsNames) 
			{
				if(!_assets.ContainsKey (name))
				{
					var req = _bundle.LoadAssetAsync (name);
					yield return req;
					_assets[name] = req.asset;
				}
			}
		}
		
		public Object mainAsset 
		{
			get 
			{
				if (_mainAsset == null)
				{
					_mainAsset = _bundle.mainAsset;
				}
				return _mainAsset;
			}
		}

		
		public ExternalResource(string url, AssetBundle bundle)
		{
			_url = url;
			_bundle = bundle;
			
			// Two paths with the same file name in different folders collapse into a single entry
			// of the set.
			var namesPath = _bundle.GetAllAssetNames()
				.Select(path => System.IO.Path.GetFileNameWithoutExtension(path));
			_allAssetsNames = new HashSet<string>(namesPath);
		}
		
		public 	Object GetAsset(string name)
		{
			return GetAsset<Object>(name);
		}

		/// <summary>
		/// Loads the named asset from the bundle once; a name that is not in the bundle gives null.
		/// </summary>
		public T GetAsset<T>(string name) where T : Object
		{
			Object asset;
			if (!_assets.TryGetValue(name, out asset))
			{
				asset = _bundle.LoadAsset(name);
				_assets[name] = asset;
			}
			return asset as T;
		}
		
		public IEnumerable<Object> GetAllAssets()
		{
			// Loads every name of the bundle not loaded yet, and retries those whose earlier load
			// gave null.
			foreach(var n in _allAssetsNames.Where (x => !_assets.ContainsKey (x) || _assets[x] == null).ToList ())
			{
				_assets[n] = _bundle.LoadAsset (n);
			}
			return _allAssetsNames.Select (n => _assets[n]);
		}
		
		
		public IEnumerable<T> GetAllAssets<T>() where T : Object
		{
			return GetAllAssets().OfType<T>();
		}

		public GameObject LoadPrefabOrCreateEmptyGameObject(string assetname)
		{
			var prefab = GetAsset<GameObject>(assetname);
			if(prefab == null)
			{
				// The new object is not cached, so each miss creates another one.
				prefab = new GameObject();
				
			}
			return prefab;
		}

		public Material LoadMaterialSafely(string assetname)
		{
			var material = GetAsset<Material>(assetname);
			if(material == null)
			{
				Debug.LogWarning("Material "+assetname + " but cannot be found in bundle");
				material = new Material(Shader.Find("Diffuse"));
			}
			return material;
		}

	}
	
	
	
}
