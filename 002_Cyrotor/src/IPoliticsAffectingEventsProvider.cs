/// <summary>
/// Exposes one read-only string, PoliticsAffectingEvents.
/// </summary>
public interface IPoliticsAffectingEventsProvider
{
	string PoliticsAffectingEvents { get; }
}
