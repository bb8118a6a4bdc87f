/*
 * Declares a callback signature that takes a single Panel argument.
 */
using UnityEngine;

namespace JallaFen.UI
{
    public delegate void OnPanelOpenDelegated(Panel panel);
}
