/*
 * Callbacks for a dragged object when its drop is applied, with a success flag, or cancelled.
 */
using UnityEngine;

public interface IDragDropItem
{
    void OnApplyDrop(GameObject obj, DraggableItem.DragDropItemStatus status, bool success);
    void OnCancelDrop(GameObject obj, DraggableItem.DragDropItemStatus status);
}
