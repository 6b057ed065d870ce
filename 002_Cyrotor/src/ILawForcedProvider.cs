/// <summary>
/// Exposes one read-only boolean, IsForced, which implementers report and nothing here sets.
/// </summary>
public interface ILawForcedProvider
{
	bool IsForced { get; }
}
