/*
 * Moves the squadron to a fixed destination between startTime and endTime, and interrupts at once
 * if the squadron refuses the move.
 */
using UnityEngine;

public class SquadronMotionBehaviour_GoToPosition : SquadronMotionBehaviour
{
	private Vector3 destination;

	public SquadronMotionBehaviour_GoToPosition(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime, Vector3 destination) : base(squadron, startTime, endTime)
	{
		this.destination = destination;
	}

	public override void Start()
	{
		base.Start();
		if (!this.squadron.GoToPosition(this.destination, this.startTime, this.endTime))
		{
			this.Interrupt();
		}
	}

	protected override void End()
	{
		base.End();
	}
}
