/*
 * Creates pools in the application-wide Pooler for the prefabs listed in the Inspector when the
 * component wakes. It skips null entries and prefabs the Pooler already holds. When destroyed, it
 * destroys only the pools it created.
 */
using System.Collections.Generic;
using JallaFen;
using UnityEngine;
using System.Linq;

namespace JallaFen
{
  [AddComponentMenu ("JallaFen/Pooling/Scene Pool")]
  public class ScenePool : MonoBehaviour
  {
    [System.Serializable]
    public class SerializedPool
    {
      public GameObject prefab;
      public int amountToPreload;
      public int maxAmount;
    }

    public List<SerializedPool> pools = new List<SerializedPool> ();

    List<GameObject> _registeredPrefabs = new List<GameObject> ();

    void Awake ()
    {
      // The Pooler is checked by the prefab's instance id.
      foreach(var pool in pools.Where (p => p != null && p.prefab != null
                                       && !ApplicationController.Pooler.Contains(p.prefab.GetInstanceID())))
      {
        _registeredPrefabs.Add (pool.prefab);
        ApplicationController.Pooler.CreatePool(pool.prefab, pool.amountToPreload, pool.maxAmount);
      }
    }

    void OnDestroy()
    {
      foreach(var prefab in _registeredPrefabs)
      {
        ApplicationController.Pooler.DestroyPool(prefab);
      }
    }
  }
}
