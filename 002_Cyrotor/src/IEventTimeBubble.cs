/// <summary>
/// Exposes a TimeBubble together with its TimeBubbleDefinition through two read-only properties.
/// </summary>
public interface IEventTimeBubble
{
    TimeBubble TimeBubble { get; }

    TimeBubbleDefinition TimeBubbleDefinition { get; }
}
