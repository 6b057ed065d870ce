namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// The values are bits to combine with |. Bit 8 is unused, so KPower is 16.
	/// </summary>
	public enum AkMeteringFlags : int
	{
		AK_NoMetering = 0,
		AK_EnableBusMeter_Peak = 1,
		AK_EnableBusMeter_TruePeak = 2,
		AK_EnableBusMeter_RMS = 4,
		AK_EnableBusMeter_KPower = 16,
	}
}
