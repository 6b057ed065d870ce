/*
 * XML-loaded description of a trajectory: a Bezier path plus a list of alteration definitions.
 * Each definition's concrete type is chosen by its element name; for example, an
 * Alteration_SetSpeedMax element becomes a SetSpeed definition. After loading, PostDeserialization
 * must be called to build the curve.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Math;

public class TrajectoryMotionControllerDefinition
{
	[XmlElement(Type = typeof(BezierPathDetailedInterpolation), ElementName = "BezierPath")]
	public BezierPathDetailedInterpolation BezierPath { get; set; }

	[XmlElement(Type = typeof(TrajectoryMotionControllerAlterationDefinition_SetSpeed), ElementName = "Alteration_SetSpeedMax")]
	[XmlElement(Type = typeof(TrajectoryMotionControllerAlterationDefinition_RotationTarget), ElementName = "Alteration_RotationTarget")]
	[XmlElement(Type = typeof(TrajectoryMotionControllerAlterationDefinition_Checkpoint), ElementName = "Alteration_Checkpoint")]
	public List<TrajectoryMotionControllerAlterationDefinition> AlterationDefinitions { get; private set; }

	public TrajectoryMotionControllerDefinition()
	{
		this.AlterationDefinitions = new List<TrajectoryMotionControllerAlterationDefinition>();
	}

	/// <summary>
	/// The list is created by the constructor, so the XML serializer can fill AlterationDefinitions.
	/// </summary>
	public void AddAlterationDefinition(TrajectoryMotionControllerAlterationDefinition alterationDefinition)
	{
		// Recreates the list if it is null, so adding never fails for lack of a list.
		if (this.AlterationDefinitions == null)
		{
			this.AlterationDefinitions = new List<TrajectoryMotionControllerAlterationDefinition>();
		}
		this.AlterationDefinitions.Add(alterationDefinition);
	}

	public void BuildBezierPath()
	{
		// A definition loaded without a BezierPath element fails here with an exception.
		if (this.BezierPath == null)
		{
			throw new global::Cyrotor.Diagnostics.Exception("The motion controller does not define a bezier path.");
		}
		this.BezierPath.InitCurve();
		this.BezierPath.BuildCurve();
	}

	public void PostDeserialization()
	{
		// Only builds the path; the alteration definitions are left as loaded.
		this.BuildBezierPath();
	}
}
