/*
 * Focusable entity with a position and a focused flag, start and end callbacks, and a check
 * against an Empire.
 */
using UnityEngine;

public interface IGalaxyEntityWithFocus
{
    Vector3 Position { get; }
    bool IsFocused { get; }
    void OnFocusStart();
    void OnFocusEnd();
    bool CanBeFocused(Empire empire);
}
