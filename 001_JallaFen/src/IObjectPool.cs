/*
 * Exposes a pool's prefab, its current count and its maximum count, all read-only.
 */
using UnityEngine;

namespace JallaFen
{
    public interface IObjectPool
    {
        GameObject prefab { get; }
        int count { get; }
        int maxCount { get; }
    }
}
