/// <summary>
/// Counts a salvo as attacked between StartTime and endTime. A step crossing StartTime increments
/// BeenAttacked and, for a positive flak index, sets FlakFxIndex; a step crossing endTime after the
/// start decrements it. A step jumping from before StartTime to past endTime fires neither event.
/// The alteration stays useful until currentTime reaches endTime.
/// </summary>
public class GalaxyEncounterSalvoAlteration_Attacked : GalaxyEncounterSalvoAlteration
{
	private readonly double endTime;
	private readonly int    flakFxIndex;
	
	public GalaxyEncounterSalvoAlteration_Attacked(int salvoId, int flakFxIndex, double attackStartTime, double attackEndTime, int attackerId)
	:base(salvoId, attackStartTime)
	{
		endTime          = attackEndTime;
		this.flakFxIndex = flakFxIndex;
	}
	
	override public void Apply(double previousTime, double currentTime, ref GalaxyEncounterSalvoGPUData salvoGpuData, ref bool hasChangedSomething, ref bool isStillUsefull)
	{
		if (previousTime < StartTime && currentTime >= StartTime && currentTime < endTime)
		{
			// StartTime Event
			salvoGpuData.BeenAttacked ++;
			if (flakFxIndex > 0)
			{
				salvoGpuData.FlakFxIndex = flakFxIndex;
			}
			hasChangedSomething = true;
		}
		if (previousTime >= StartTime && previousTime < endTime && currentTime >= endTime)
		{
			// EndTime Event
			salvoGpuData.BeenAttacked --;
			hasChangedSomething = true;
		}
		// else no event

		isStillUsefull = (currentTime < endTime);
	}
}
