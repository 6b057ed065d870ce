/*
 * Alteration definition that reads a target position and a damping duration from XML and builds a
 * TrajectoryMotionControllerAlteration_RotationTarget from itself. How the values are applied is
 * left to that alteration.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System.Xml.Serialization;
using UnityEngine;

public class TrajectoryMotionControllerAlterationDefinition_RotationTarget : TrajectoryMotionControllerAlterationDefinition
{
	public override string Name
	{
		get
		{
			return "Set Rotation Target";
		}
	}

	[XmlElement(Type = typeof(SerializableVector3), ElementName = "PositionToTarget")]
	public SerializableVector3 PositionToTarget
	{
		get;
		set;
	}

	[XmlAttribute("DampingDuration")]
	public float DampingDuration
	{
		get;
		set;
	}

	public override TrajectoryMotionControllerAlteration BuildAlteration()
	{
		return new TrajectoryMotionControllerAlteration_RotationTarget(this);
	}
}
