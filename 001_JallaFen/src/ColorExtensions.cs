/*
 * Formats a Color32 as lowercase hex, two digits per channel in r, g, b order, with alpha appended
 * or dropped. Example: (255, 128, 0, 255) gives "ff8000ff", or "ff8000" without alpha.
 */
using System;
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
    public static class ColorExtensions {
        public static string ColorToRGBAHex(this Color32 color) {
            return color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2") + color.a.ToString("x2");
        }

        public static string ColorToRGBHex(this Color32 color) {
            return color.r.ToString("x2") + color.g.ToString("x2") + color.b.ToString("x2");
        }
    }
}
