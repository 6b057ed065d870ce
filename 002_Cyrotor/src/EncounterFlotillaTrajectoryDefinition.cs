/*
 * Holds a trajectory definition loaded from XML. Its Bezier path is initialised and built as soon
 * as deserialization finishes, and the definition can be cloned for each use.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Xml;

public class EncounterFlotillaTrajectoryDefinition : DatatableElement, ICloneable
{
    [XmlElement(Type = typeof(BezierPathDetailedInterpolation), ElementName = "BezierPath")]
    public BezierPathDetailedInterpolation BezierPath { get; set; }

    public object Clone()
    {
        // MemberwiseClone shares the path reference, so the path is cloned separately and assigned
        // to the copy.
        EncounterFlotillaTrajectoryDefinition clonedInstance = (EncounterFlotillaTrajectoryDefinition)this.MemberwiseClone();
        clonedInstance.BezierPath = (BezierPathDetailedInterpolation)BezierPath.Clone();

        return clonedInstance;
    }

    public void BuildBezierPath()
    {
        if (BezierPath == null)
            throw new Cyrotor.Diagnostics.Exception("The trajectory {0} does not define a bezier path.", XmlSerializableName);

        BezierPath.InitCurve();
        BezierPath.BuildCurve();
    }

    public override void PostDeserialization()
    {
        BuildBezierPath();
    }
}
