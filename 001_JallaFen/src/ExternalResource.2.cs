/*
 * Declares callback signatures for a finished WWW load, a loaded ExternalResource, and a load
 * error given as URL and message.
 */
using UnityEngine;

namespace JallaFen
{
    public delegate void LoadWWWCallback(WWW www);
    public delegate void LoadBundleCallback(ExternalResource resource);
    public delegate void ErrorCallback(string url, string error);
}
