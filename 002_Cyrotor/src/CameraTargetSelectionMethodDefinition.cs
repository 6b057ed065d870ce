/*
 * Abstract rule for picking one camera target from the candidates and extra parameters. Clone is a
 * shallow memberwise copy.
 */
using System;
using System.Collections.Generic;
using Cyrotor;

public abstract class CameraTargetSelectionMethodDefinition : ICloneable
{
	public abstract ICameraTarget GetCameraTarget(List<ICameraTarget> availabletargets, params object[] additionalParameters);

	public virtual object Clone()
	{
		return base.MemberwiseClone();
	}
}
