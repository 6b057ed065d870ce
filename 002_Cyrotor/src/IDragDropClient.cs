/// <summary>
/// Receives a drop, with a target that defaults to null, or its cancellation.
/// </summary>
public interface IDragDropClient
{
    void ApplyDrop(IDragDropTarget dragDropTarget = null);
    void OnDragDropCancelled();
}
