/// <summary>
/// A cost with a location, a float value and a set of StaticString flags.
/// </summary>
public interface IActionExtraCost : ICost
{
	ExtraCostLocation Location { get; }

	float Value { get; }

	global::Cyrotor.StaticString[] Flags { get; }
}
