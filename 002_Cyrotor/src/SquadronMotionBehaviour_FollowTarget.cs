/*
 * Makes the squadron follow the target's motion controller holder, but only once it joins its
 * current meta formation; End points it back at itself whether or not Start switched it.
 */
using UnityEngine;

public class SquadronMotionBehaviour_FollowTarget : SquadronMotionBehaviour
{
	private ISquadronMotionTarget target;

	public SquadronMotionBehaviour_FollowTarget(GalaxyEncounterModule_Squadron squadron, double startTime, double endTime, ISquadronMotionTarget target) : base(squadron, startTime, endTime)
	{
		this.target = target;
	}

	public override void Start()
	{
		base.Start();
		if (this.squadron.JoinCurrentMetaFormation())
		{
			this.squadron.FollowMotionControllerHolder(this.target);
		}
	}

	protected override void End()
	{
		this.squadron.FollowMotionControllerHolder(this.squadron);
		base.End();
	}
}
