/// <summary>
/// One time-sync measurement holding half the round-trip latency and the clock offset; the
/// constructor's offset parameter fills DeltaTime.
/// </summary>
internal struct TimeSynchronizationSample
{

	public double Latency;

	public double DeltaTime;

	public TimeSynchronizationSample(double latency, double offset)
		: this()
	{
		this.Latency = latency;
		this.DeltaTime = offset;
	}

}
