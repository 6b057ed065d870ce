/*
 * Total and remaining turn counts, with a localization key for each.
 */
using Cyrotor;

public interface IDurationProvider
{
	int DurationTurns { get; }
	int RemainingTurns { get; }
	StaticString DurationLocalizationKey { get; }
	StaticString RemainingTurnsLocalizationKey { get; }
}
