/// <summary>
/// Dragged UI item exposing its AgeTransform, with start, cancel and update callbacks.
/// </summary>
public interface IDraggedItem
{
	AgeTransform AgeTransform { get; }
	void OnDragStarted();
	void OnDragCancelled();
	void OnDragUpdated();
}
