/// <summary>
/// Base for a timed change to one salvo's GPU data: the salvo id and start time are fixed at
/// construction, and subclasses implement Apply for the span from previousTime to currentTime.
/// Apply edits the data by reference and reports through ref flags whether anything changed and
/// whether the alteration is still needed.
/// </summary>
public abstract class GalaxyEncounterSalvoAlteration
{
    public bool Usefull;

    private readonly int salvoId;

    private readonly double startTime;

    public GalaxyEncounterSalvoAlteration(int salvoId, double startTime)
    {
        this.salvoId = salvoId;
        this.startTime = startTime;
    }

    public int SalvoId
    {
        get
        {
            return this.salvoId;
        }
    }

    public double StartTime
    {
        get
        {
            return this.startTime;
        }
    }

    public abstract void Apply(double previousTime, double currentTime, ref GalaxyEncounterSalvoGPUData salvoGpuData, ref bool hasChangedSomething, ref bool isStillUsefull);
}
