/// <summary>
/// Reports the probe stock, its maximum, and the turns before the next probe.
/// </summary>
public interface IProbeFleetActionInfoProvider
{
	int ProbeStock { get; }

	int MaxProbeStock { get; }

	int TurnsBeforeNextProbe { get; }
}
