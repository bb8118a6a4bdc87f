/*
 * Searches a transform hierarchy by exact, case-sensitive name, returning the first match or all
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Policy;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using System.Runtime;
using System.Runtime.CompilerServices;


namespace JallaFen {
    public static class TransformExtensions {
        /// <summary>
        /// Visits parent before its children in a depth-first, index-ordered walk; returns null
        /// when nothing matches.
        /// </summary>
        public static Transform FindTransformByName(this Transform parent, string name) {
            if (parent.name.Equals(name)) {
                return parent;
            }

            foreach (var child in parent) {
                Transform found = FindTransformByName((Transform) child, name);
                if (found != null) {
                    return found;
                }
            }

            return null;
        }


        /// <summary>
        /// Collects matches in the same depth-first order as FindTransformByName.
        /// </summary>
        public static List<Transform> FindTransformsByName(this Transform parent, string name) {
            List<Transform> list = new List<Transform>();
            if (parent.name.Equals(name)) {
                list.Add(parent);
            }

            foreach (var child in parent) {
                var found = FindTransformsByName((Transform) child, name);
                // Recursive calls return null for subtrees with no match, hence the check.
                if (found != null) {
                    foreach (Transform trans in found) {
                        list.Add(trans);
                    }
                }
            }

            // Returns null, not an empty list, when nothing matches.
            return list.Count == 0 ? null : list;
        }
    }
}
