/*
 * Holds XML-bound data that pairs a target filter with a local offset vector. GetTargetAtTime and
 * GetOffsetAtTime recompute the target choice and the rotated offset for a given time on each call
 * and cache nothing. Clone deep-copies the filter so that copies can be changed independently.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Cinematic;

public class CameraTargetOffsetDefinition : ICloneable
{
	[XmlElement(Type = typeof(CameraTargetFilterDefinition), ElementName = "TargetFilter")]
	public CameraTargetFilterDefinition TargetFilter { get; set; }

	[XmlElement(Type = typeof(SerializableVector3), ElementName = "TargetOffset")]
	public SerializableVector3 TargetOffset { get; set; }

	public object Clone()
	{
		CameraTargetOffsetDefinition cameraTargetOffsetDefinition = (CameraTargetOffsetDefinition)base.MemberwiseClone();
		if (this.TargetFilter != null)
		{
			// The filter is cloned separately so the copy does not share its filter instance.
			// Because the cast uses `as`, a Clone that returns another type leaves the copy's
			// filter null.
			cameraTargetOffsetDefinition.TargetFilter = (this.TargetFilter.Clone() as CameraTargetFilterDefinition);
		}
		return cameraTargetOffsetDefinition;
	}

	public UnityEngine.Vector3 GetOffsetAtTime(double time, ICameraTarget target, out UnityEngine.Vector3 targetPosition, params object[] parameters)
	{
		// Zeroed first, so a null target yields zero for both the position and the offset.
		targetPosition = UnityEngine.Vector3.zero;
		if (target == null)
		{
			return UnityEngine.Vector3.zero;
		}
		// The action id is taken from the first parameter only when that parameter is an
		// EncounterRealizationEvent.
		uint actionId = BattleSimulation.ActionIdInvalid;
		if (parameters != null && parameters.Length > 0 && parameters[0] is EncounterRealizationEvent)
		{
			EncounterRealizationEvent encounterRealizationEvent = (EncounterRealizationEvent)parameters[0];
			actionId = encounterRealizationEvent.AssociatedActionId;
		}
		UnityEngine.Quaternion quaternion;
        // False is always passed here, whereas CameraTargetOffset derives this argument from the
        // filter.
        target.GetPositionAndRotationAtTime(time, out targetPosition, out quaternion, false, actionId);
		return quaternion * (UnityEngine.Vector3)this.TargetOffset;
	}

	public ICameraTarget GetTargetAtTime(double time, List<ICameraTarget> availableTargets, params object[] parameters)
	{
		ICameraTarget result = null;
		if (this.TargetFilter != null)
		{
			// Without a filter the result stays null.
			result = this.TargetFilter.GetCameraTarget(time, availableTargets, parameters);
		}
		return result;
	}
}
