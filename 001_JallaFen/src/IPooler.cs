using UnityEngine;

namespace JallaFen
{
    /// <summary>
    /// Pools are keyed either by prefab id or by resources path, so both overload families exist.
    /// </summary>
    public interface IPooler
    {
        /// <summary>
        /// Creates the pool.
        /// </summary>
        /// <param name="prefab">Prefab.</param>
        /// <param name="preload">Preload.</param>
        /// <param name="maxAmount">Max amount.</param>
        void CreatePool(GameObject prefab, int preload, int maxAmount);

        /// <summary>
        /// Creates the pool.
        /// </summary>
        /// <param name="resourcesPath">Resources path.</param>
        /// <param name="preload">Preload.</param>
        /// <param name="maxAmount">Max amount.</param>
        void CreatePool(string resourcesPath, int preload, int maxAmount);

        /// <summary>
        /// Destroies the pool.
        /// </summary>
        /// <param name="prefab">Prefab.</param>
        void DestroyPool(GameObject prefab);

        /// <summary>
        /// Adds the object to the pool.
        /// </summary>
        /// <param name="instance">Gameobject instance.</param>
        void Add(GameObject instance);

        /// <summary>
        /// Get the instance with specified prefab id.
        /// </summary>
        /// <param name="prefabId">Prefab id.</param>
        GameObject Get(int prefabId);

        /// <summary>
        /// Get the instance and parent after get it with specified resourcesPath.
        /// </summary>
        /// <param name="prefabId">Prefab id.</param>
        /// <param name="parent">Parent.</param>
        GameObject GetAndParent(int prefabId, Transform parent);

        /// <summary>
        /// Get the instance with specified resourcesPath.
        /// </summary>
        /// <param name="resourcesPath">Resources path.</param>
        GameObject Get(string resourcesPath);

        /// <summary>
        /// Gets the instance with specified resourcesPath, if no pool create a new one.
        /// </summary>
        /// <returns>The get.</returns>
        /// <param name="resourcesPath">Resources path.</param>
        /// <param name="createPoolIfMissing">If set to <c>true</c> create pool if missing.</param>
        GameObject Get(string resourcesPath, bool createPoolIfMissing);

        /// <summary>
        /// Gets the and parent.
        /// </summary>
        /// <returns>The and parent.</returns>
        /// <param name="resourcesPath">Resources path.</param>
        /// <param name="parent">Parent.</param>
        GameObject GetAndParent(string resourcesPath, Transform parent);

        /// <summary>
        /// Gets the and parent.
        /// </summary>
        /// <returns>The and parent.</returns>
        /// <param name="resourcesPath">Resources path.</param>
        /// <param name="parent">Parent.</param>
        /// <param name="createPoolIfMissing">If set to <c>true</c> create pool if missing.</param>
        GameObject GetAndParent(string resourcesPath, Transform parent, bool createPoolIfMissing);

        /// <summary>
        /// Determines whether this pooler contains pool with the specified prefabId.
        /// </summary>
        /// <returns><c>true</c> if this instance contains the specified prefabId; otherwise, <c>false</c>.</returns>
        /// <param name="prefabId">Prefab identifier.</param>
        bool Contains(int prefabId);

        /// <summary>
        /// Determines whether this pooler contains pool with the specified resourcesPath.
        /// </summary>
        /// <returns><c>true</c> if this instance contains the specified resourcesPath; otherwise, <c>false</c>.</returns>
        /// <param name="resourcesPath">Resources path.</param>
        bool Contains(string resourcesPath);

        /// <summary>
        /// Clear this pooler instance.
        /// </summary>
        void Clear();
    }
}
