/*
 * Extension helpers for GameObjects: fetch-or-add a component, a depth-first component search over
 * a hierarchy, and lookups of components by an interface type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace JallaFen {
    public static class GameObjectExtensions {
        /// <summary>
        /// Adds a new T only when GetComponent finds none, so repeated calls return the same
        /// component.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject go) where T : Component {
            T component = go.GetComponent<T>();
            if (component == null) {
                component = go.AddComponent<T>();
            }

            return component;
        }

        /// <summary>
        /// Checks the root first, then recurses into each child in index order, returning the first
        /// component found. Returns null when no object in the subtree has one.
        /// </summary>
        public static T GetComponentInChildren<T>(this GameObject root, bool searchInactive) where T : Component {
            T cmpt = root.GetComponent<T>();
            if (null == cmpt) {
                // recursive check up
                Transform child = root.transform;
                int count = child.childCount;
                for (int i = 0; i < count; ++i) {
                    Transform node = child.GetChild(i);
                    cmpt = node.gameObject.GetComponentInChildren<T>(searchInactive);
                    if (null != cmpt) {
                        break;
                    }
                }
            }

            return cmpt;
        }

        public static T GetInterface<T>(this GameObject inObj) where T : class {
            // T must be an interface type; any other T logs an error and returns null.
            if (!typeof(T).IsInterface) {
                Debug.LogError(typeof(T).ToString() + " is not an interface!");
                return default(T);
            }

            // Scans every component on this GameObject only, not its children, and returns the
            // first that implements T, or null.
            return inObj.GetComponents<Component>().OfType<T>().FirstOrDefault();
        }

        public static IEnumerable<T> GetInterfaces<T>(this GameObject inObj) where T : class {
            if (!typeof(T).IsInterface) {
                Debug.LogError(typeof(T).ToString() + " is not an interface!");
                // A non-interface T logs an error and yields an empty sequence.
                return Enumerable.Empty<T>();
            }

            // The filtering is deferred, so components are checked each time the sequence is
            // enumerated.
            return inObj.GetComponents<Component>().OfType<T>();
        }
    }
}
