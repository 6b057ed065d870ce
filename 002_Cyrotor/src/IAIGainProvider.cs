/// <summary>
/// Exposes a set of AI gains as an array.
/// </summary>
public interface IAIGainProvider
{
	AIGain[] AIGains { get; }
}
