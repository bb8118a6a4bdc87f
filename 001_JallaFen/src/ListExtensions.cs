/*
 * Runs an action on each element of a snapshot copy of the list, so the action can add to or
 * remove from the list without breaking the iteration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
    public static class ListExtensions {
        public static void DoOnAllElements<T>(this List<T> list, Action<T> function) {
            foreach (T element in list.ToList()) {
                function(element);
            }
        }
    }
}
