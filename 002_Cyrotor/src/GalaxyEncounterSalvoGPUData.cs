/// <summary>
/// Three-field value record; DefaultValue returns health proportion 1 with attack count and flak
/// index zero.
/// </summary>
public struct GalaxyEncounterSalvoGPUData
{
	public float HealthProportion;
	public int   BeenAttacked;
	public int   FlakFxIndex;
	
	public static GalaxyEncounterSalvoGPUData DefaultValue()
	{
		GalaxyEncounterSalvoGPUData data;
		data.HealthProportion = 1.0f;
		data.BeenAttacked = 0;
		data.FlakFxIndex = 0;

		return data;
	}
}
