/*
 * Runtime alteration for Display Panel definitions. Its Start and End only run the base behaviour,
 * which sets and clears IsActive.
 */
using System;

public class TrajectoryMotionControllerAlteration_DisplayPanel : TrajectoryMotionControllerAlteration
{
	private TrajectoryMotionControllerAlterationDefinition_DisplayPanel definitionReal;

	public TrajectoryMotionControllerAlteration_DisplayPanel(TrajectoryMotionControllerAlterationDefinition definition) : base(definition)
	{
		// Refuses, with a Cyrotor diagnostics exception, any definition that is not a Display
		// Panel definition.
		this.definitionReal = (definition as TrajectoryMotionControllerAlterationDefinition_DisplayPanel);
		if (this.definitionReal == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The definition must be of type TrajectoryMotionControllerAlterationDefinition_DisplayPanel");
		}
	}

	public override void Start(TrajectoryMotionController trajectoryMotionController)
	{
		base.Start(trajectoryMotionController);
	}

	public override void End(TrajectoryMotionController trajectoryMotionController)
	{
		base.End(trajectoryMotionController);
	}
}
