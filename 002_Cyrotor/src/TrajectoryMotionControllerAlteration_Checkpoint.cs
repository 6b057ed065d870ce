/*
 * Runtime checkpoint alteration that, when it starts, sets the controller's time scale to the
 * value from its definition.
 */
using System;

public class TrajectoryMotionControllerAlteration_Checkpoint : TrajectoryMotionControllerAlteration
{
	private TrajectoryMotionControllerAlterationDefinition_Checkpoint definitionReal;

	public TrajectoryMotionControllerAlteration_Checkpoint(TrajectoryMotionControllerAlterationDefinition definition) : base(definition)
	{
		this.definitionReal = (definition as TrajectoryMotionControllerAlterationDefinition_Checkpoint);
		// Any other definition type is refused here; the base constructor has already rejected
		// null.
		if (this.definitionReal == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The definition must be of type TrajectoryMotionControllerAlterationDefinition_Checkpoint");
		}
	}

	public override void Start(TrajectoryMotionController trajectoryMotionController)
	{
		base.Start(trajectoryMotionController);
		// End is not overridden, so this factor stays in place after the alteration ends.
		trajectoryMotionController.DeltaTimeFactor = this.definitionReal.DeltaTimeFactor;
	}
}
