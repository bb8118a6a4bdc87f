/*
 * Caches Resources.Load results by path in a static dictionary, so repeat loads reuse the stored
 * object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

namespace vNET
{
    internal class ResourcesCache
    {

        private static Dictionary<string, UnityEngine.Object> _localResources;
        
        static ResourcesCache()
        {
            // Init
            _localResources = new Dictionary<string, UnityEngine.Object>();
        }

        internal static UnityEngine.Object Load(string path)
        {
            // A missing or null entry, including a destroyed Unity object, falls through to a
            // fresh load that overwrites it.
            if (_localResources.ContainsKey(path) && _localResources[path] != null)
                return _localResources[path];

            _localResources[path] = UnityEngine.Resources.Load(path);
            return _localResources[path];
        }


    }
}
