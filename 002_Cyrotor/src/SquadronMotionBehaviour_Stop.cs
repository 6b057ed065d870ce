/// <summary>
/// Registers null motion data on the squadron's motion controller for its time span and sets
/// running directly rather than through base Start.
/// </summary>
public class SquadronMotionBehaviour_Stop : SquadronMotionBehaviour
{
	public SquadronMotionBehaviour_Stop(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime) : base(squadron, startTime, endTime)
	{
	}

	public override void Start()
	{
		this.squadron.MotionController.RegisterMotionData(null, this.startTime + this.elapsedTime, this.endTime);
		this.isRunning = true;
	}

	protected override void End()
	{
		base.End();
	}
}
