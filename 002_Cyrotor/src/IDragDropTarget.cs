/*
 * Target hooks for drag start, cancel and update; the update reports hover through an out bool.
 */
using UnityEngine;

public interface IDragDropTarget
{
    void OnDragDropStarted();
    void OnDragDropCancelled();
    void OnDragDropUpdated(out bool isHovered);
}
