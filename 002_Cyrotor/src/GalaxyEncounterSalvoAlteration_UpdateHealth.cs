/// <summary>
/// Adds healthDelta to HealthProportion once. When StartTime is zero or less this happens at once
/// and the alteration is dropped; otherwise it happens on the step first crossing StartTime, and
/// the alteration stays useful until then.
/// </summary>
public class GalaxyEncounterSalvoAlteration_UpdateHealth : GalaxyEncounterSalvoAlteration
{
	private readonly float healthDelta;

	public GalaxyEncounterSalvoAlteration_UpdateHealth(
			int salvoId, double startTime,
			float healthProportion, float healthDelta)
	:base(salvoId, startTime)
	{
		this.healthDelta      = healthDelta;
	}

	override public void Apply(double previousTime, double currentTime, ref GalaxyEncounterSalvoGPUData salvoGpuData, ref bool hasChangedSomething, ref bool isStillUsefull)
	{
		if (StartTime <= 0.0) // Immediate
		{
			salvoGpuData.HealthProportion += healthDelta;
			hasChangedSomething = true;
			
			isStillUsefull = false;
		}
		else
		{
			if (previousTime < StartTime && currentTime >= StartTime)
			{
				salvoGpuData.HealthProportion += healthDelta;
				hasChangedSomething = true;
			}
				
			isStillUsefull = currentTime < StartTime;
		}
	}
}
