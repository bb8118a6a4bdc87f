/*
 * When destroyed, it reports itself to its pooler, if one was assigned.
 */
using UnityEngine;

namespace JallaFen
{
  class Poolable : MonoBehaviour
  {
    internal Pooler pooler;
    internal int prefabId;
    void OnDestroy ()
    {
      if(pooler != null)
      {
        pooler.Remove (this);
      }
    }
  }
}
