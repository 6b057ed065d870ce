/*
 * Base for effects applied to a TrajectoryMotionController. An alteration is active while its
 * definition's trigger accepts the controller's current distance. The controller starts it and
 * updates it each frame, and an update ends it once the trigger rejects the distance.
 */
using System;

public abstract class TrajectoryMotionControllerAlteration
{
	public TrajectoryMotionControllerAlterationDefinition Definition
	{
		get;
		set;
	}

	public bool IsActive
	{
		get;
		private set;
	}

	/// <summary>
	/// A null definition throws here, before any subclass checks the definition's type.
	/// </summary>
	public TrajectoryMotionControllerAlteration(TrajectoryMotionControllerAlterationDefinition definition)
	{
		if (definition == null)
		{
			throw new System.ArgumentNullException("definition");
		}
		this.Definition = definition;
	}

	public virtual bool CanBeActivated(TrajectoryMotionController trajectoryMotionController)
	{
		return this.Definition.CanBeActivated(trajectoryMotionController.DistanceCurrent);
	}

	public virtual void Start(TrajectoryMotionController trajectoryMotionController)
	{
		this.IsActive = true;
	}

	public virtual void Update(TrajectoryMotionController trajectoryMotionController)
	{
		if (!this.IsActive)
		{
			return;
		}
		if (!this.CanBeActivated(trajectoryMotionController))
		{
			this.End(trajectoryMotionController);
		}
	}

	public virtual void End(TrajectoryMotionController trajectoryMotionController)
	{
		this.IsActive = false;
	}
}
