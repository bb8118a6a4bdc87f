/*
 * Supplies a cursor position as a read-only Unity Vector3 property.
 */
using UnityEngine;

namespace JallaFen
{
    public interface ICursorPositionProvider
    {
        Vector3 cursorPosition { get; }
    }
}
