/*
 * Keeps pools of inactive GameObject instances, keyed by the prefab's instance ID, plus a cache of
 * prefabs loaded from Resources by path. Get takes the oldest idle instance, or instantiates a new
 * one when the pool is empty. Add returns an instance to its pool while the pool is under its cap,
 * where a cap of 0 means no limit, and destroys it otherwise. The Poolable component that
 * CreateInstance attaches records the prefab ID that Add uses to find the pool. Idle instances are
 * hidden, deactivated and parented under parent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JallaFen {

	public class Pooler : IPooler, IPoolerStatsProvider {

		/// <summary>
		/// Key is the prefab's GetInstanceID(), not any instance's ID.
		/// </summary>
		Dictionary<int, Pool> _pools = new Dictionary<int, Pool>();
		/// <summary>
		/// Resources path to loaded asset; a destroyed or null entry is reloaded on the next
		/// lookup.
		/// </summary>
		Dictionary<string, Object> _resources = new Dictionary<string, Object>();

		/// <summary>
		/// Set by ApplicationController.Awake; deactivated instances are reparented here.
		/// </summary>
		internal Transform parent;

		class Pool : List<Poolable>, IObjectPool {
			/// <summary>
			/// Cap on idle instances; 0 means unlimited in both CreatePool and Add.
			/// </summary>
			public int maxAmount;

			public Pool(GameObject prefab) {
				this.prefab = prefab;
			}

			public GameObject prefab { get; private set; }

			int IObjectPool.count {
				get {
					return Count;
				}
			}

			int IObjectPool.maxCount {
				get {
					return maxAmount;
				}
			}
		}


		#region Create/Destroy Pool
		public void CreatePool(GameObject prefab, int preload, int maxAmount) {
			// Does nothing for a null prefab or one that already has a pool; an existing pool
			// keeps its earlier settings.
			if (prefab != null && !_pools.ContainsKey(prefab.GetInstanceID())) {
				var pool = new Pool(prefab);
				pool.maxAmount = maxAmount;
				_pools[prefab.GetInstanceID()] = pool;
				if (maxAmount > 0) {
					// Preload is clamped only when capped. Example: preload 10 with max 4 creates
					// 4 instances, and with max 0 it creates 10.
					preload = Mathf.Min(preload, maxAmount);
				}
			
				for (int i = 0; i < preload; i++) {
					var instance = CreateInstance(pool.prefab);
					DeactivateInstance(instance);

					var poolable = instance.GetComponent<Poolable>();
					if (poolable == null)
						poolable = instance.AddComponent<Poolable>();
					pool.Add(poolable);
				}
			}
		}

		public void CreatePool(string resourcesPath, int preload, int maxAmount) {
			Object prefab;
			// The cached asset is reused; otherwise it is loaded once and cached. A missing
			// resource or a non-GameObject asset creates no pool.
			if (_resources.TryGetValue(resourcesPath, out prefab) && prefab != null) {
				CreatePool(prefab as GameObject, preload, maxAmount);
				return;
			}

			prefab = Resources.Load(resourcesPath);
			if (prefab != null) {
				_resources[resourcesPath] = prefab;
				CreatePool(prefab as GameObject, preload, maxAmount);
			}
		}

		public void DestroyPool(GameObject prefab) {
			if (prefab != null) {
				var prefabId = prefab.GetInstanceID();
				Pool pool;
				if (_pools.TryGetValue(prefabId, out pool)) {
					// Destroys only idle instances; instances already handed out are not tracked
					// here and stay alive.
					foreach (var poolable in pool) {
						if (poolable != null) {
							poolable.pooler = null;
							Object.Destroy(poolable.gameObject);
						}
					}
					_pools.Remove(prefabId);
				}
			}
		}
		#endregion



		#region Pooling
	    public GameObject Get(int prefabId) {
	    	return GetAndParent(prefabId, null);
	    }

		/// <summary>
		/// Returns null when no pool exists for the ID or its prefab has been destroyed.
		/// </summary>
		public GameObject GetAndParent(int prefabId, Transform parent) {
			Pool pool;
			if (_pools.TryGetValue(prefabId, out pool)) {
				if (pool.prefab != null) {
				// Drops entries at the front that Unity reports as destroyed before taking one.
				while (pool.Count > 0 && pool[0] == null) {
					pool.RemoveAt(0);
				}
				if (pool.Count > 0) {
					var obj = pool[0];
					pool.RemoveAt(0);
					ActivateInstance(obj.gameObject, parent);
					// obj is the Poolable component, so this hides the component itself; clearing
					// pooler marks it as checked out.
					obj.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
					obj.pooler = null;
					return obj.gameObject;
				} else {
					// A new instance is created when the pool is empty; the cap limits only how
					// many idle instances are kept.
					var instance = CreateInstance(pool.prefab);
					ActivateInstance(instance, parent);
					return instance;
				}
				}
			}
			return null;
		}


		public GameObject Get(string resourcesPath) {
			return GetAndParent(resourcesPath, null, false);
		}

		public GameObject Get(string resourcesPath, bool createPoolIfMissing) {
			return GetAndParent(resourcesPath, null, createPoolIfMissing);
		}

		public GameObject GetAndParent(string resourcesPath, Transform parent) {
			return GetAndParent(resourcesPath, parent, false);
		}

		public GameObject GetAndParent(string resourcesPath, Transform parent, bool createPoolIfMissing ) {
			Object prefab;
			if (_resources.TryGetValue(resourcesPath, out prefab)) {
				if (prefab != null) {
					// With createPoolIfMissing, a pool is made with one preloaded instance and no
					// cap, and the call below hands out that instance. Without it, a path with no
					// pool yields null.
					if (!_pools.ContainsKey(prefab.GetInstanceID()) && createPoolIfMissing) {
						CreatePool(prefab as GameObject, 1, 0);
					}

					return GetAndParent(prefab.GetInstanceID(), parent);
				}
			}
			prefab = Resources.Load(resourcesPath);
			if (prefab != null) {
				_resources[resourcesPath] = prefab;
				if (!_pools.ContainsKey(prefab.GetInstanceID()) && createPoolIfMissing) {
					CreatePool(prefab as GameObject, 1, 0);
				}

				return GetAndParent(prefab.GetInstanceID(), parent);
			}

			Debug.Log("Pooler - Resources does not exist: " + resourcesPath + " ");
			return null;
		}


		public void Add(GameObject instance) {
			if (instance != null) {
				var poolable = instance.GetComponent<Poolable>();
				// An instance without a Poolable, or whose prefab has no pool, is destroyed.
				if (poolable != null && _pools.ContainsKey(poolable.prefabId)) {
					// Example: with maxAmount 3 and 3 idle instances, a fourth instance returned
					// here is destroyed.
					if (_pools[poolable.prefabId].maxAmount == 0 || 
						_pools[poolable.prefabId].maxAmount > _pools[poolable.prefabId].Count) {
					DeactivateInstance(instance);
					_pools[poolable.prefabId].Add(poolable);
					poolable.pooler = this;
					return;
				}
				}
				Object.Destroy(instance);
			}
		}


		public bool Contains(int prefabId) {
			return _pools.ContainsKey(prefabId);
		}

		/// <summary>
		/// May load and cache the resource as a side effect even when no pool exists.
		/// </summary>
		public bool Contains(string resourcesPath) {
			Object prefab;
			if (_resources.TryGetValue(resourcesPath, out prefab)) {
				if (prefab != null) {
					return Contains(prefab.GetInstanceID());
				} 
			}
			prefab = Resources.Load(resourcesPath);
			if (prefab != null) {
				_resources[resourcesPath] = prefab;
				return Contains(prefab.GetInstanceID());
			}

			return false;
		}
		#endregion



		#region Pooling Internals
		/// <summary>
		/// Destroys all idle instances and empties both the pool and resource caches.
		/// </summary>
		public void Clear() {
			foreach (var kvPair in _pools) {
				foreach (var poolable in kvPair.Value) {
					if (poolable != null) {
						poolable.pooler = null;
						Object.Destroy(poolable.gameObject);
					}
				}
				kvPair.Value.Clear();
			}
			_pools.Clear();
			_resources.Clear();
		}

		internal void Remove(Poolable poolable) {
			if (poolable != null) {
				Pool pool;
				if (_pools.TryGetValue(poolable.prefabId, out pool)) {
					pool.Remove(poolable);
				}
			}
		}

		/// <summary>
		/// The attached Poolable stores the prefab ID that Add later uses to find this pool.
		/// </summary>
		GameObject CreateInstance(GameObject prefab) {
			var instance = Object.Instantiate(prefab);

			var poolable = instance.AddComponent<Poolable>();
			poolable.prefabId = prefab.GetInstanceID();

			// hide the poolable component
			poolable.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
			return instance;
		}

		void ActivateInstance(GameObject instance, Transform parent = null) {
			instance.hideFlags = HideFlags.None;
			// A null parent moves the instance to the scene root.
			instance.transform.SetParent(parent);
			instance.SetActive(true);
		}

		void DeactivateInstance(GameObject instance) {
			instance.hideFlags = HideFlags.HideInHierarchy;
			// Deactivated before being reparented under parent.
			instance.SetActive(false);
			instance.transform.SetParent(parent);
		}
		#endregion



		#region IPoolerStatsProvider
		IEnumerable<IObjectPool> IPoolerStatsProvider.GetPoolerContent() {
			return _pools.Select(p => p.Value).Cast<IObjectPool>();
		}
		#endregion
	}
}
