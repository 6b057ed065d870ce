/*
 * Describes one camera phase as XML-serializable data: a field of view (50 by default), start and
 * end offsets, a Bezier path and field-of-view modifiers. Each offset is stored as three float
 * attributes. The Vector3 StartOffset and EndOffset properties pack and unpack them and are marked
 * XmlIgnore, so they are not written twice. BuildBezierPath throws when no path was loaded, and
 * otherwise calls InitCurve and then BuildCurve on the path.
 */
using System.Xml.Serialization;
using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Math;

public class CameraPhaseTrajectoryDefinition : ICloneable
{
    public CameraPhaseTrajectoryDefinition()
    {
        this.FieldOfView = 50f;
    }

    #region Confidential Properties, Do not serialize

    /// <summary>
    /// This property carries XmlAttribute, so it is serialized like the properties in the next
    /// region.
    /// </summary>
    [XmlAttribute("PhaseIndex")]
    public int PhaseIndex { get; set; }

    [XmlIgnore]
    public Vector3 StartOffset
    {
        get { return new Vector3(this.StartOffsetX, this.StartOffsetY, this.StartOffsetZ); }
        set
        {
            this.StartOffsetX = value.x;
            this.StartOffsetY = value.y;
            this.StartOffsetZ = value.z;
        }
    }

    #endregion

    #region Properties to serialize

    [XmlAttribute("FieldOfView")]
    public float FieldOfView { get; set; }

    [XmlAttribute("StartOffsetX")]
    public float StartOffsetX { get; set; }

    [XmlAttribute("StartOffsetY")]
    public float StartOffsetY { get; set; }

    [XmlAttribute("StartOffsetZ")]
    public float StartOffsetZ { get; set; }

    [XmlIgnore]
    public Vector3 EndOffset
    {
        get { return new Vector3(this.EndOffsetX, this.EndOffsetY, this.EndOffsetZ); }
        set
        {
            this.EndOffsetX = value.x;
            this.EndOffsetY = value.y;
            this.EndOffsetZ = value.z;
        }
    }

    [XmlAttribute("EndOffsetX")]
    public float EndOffsetX { get; set; }

    [XmlAttribute("EndOffsetY")]
    public float EndOffsetY { get; set; }

    [XmlAttribute("EndOffsetZ")]
    public float EndOffsetZ { get; set; }

    [XmlElement(Type = typeof(BezierPathDetailedInterpolation), ElementName = "BezierPath")]
    public BezierPathDetailedInterpolation BezierPath { get; set; }

    /// <summary>
    /// XmlElement on an array writes each modifier as a repeated CameraModifier element directly
    /// under the trajectory, without a wrapper element.
    /// </summary>
    [XmlElement(Type = typeof(CameraModifierDefinition), ElementName = "CameraModifier")]
    public CameraModifierDefinition[] CameraModifiers { get; set; }

    #endregion

    #region Implementation of ICloneable

    public object Clone()
    {
        // MemberwiseClone copies the value properties but shares the CameraModifiers array with
        // the source. Only BezierPath gets its own copy, so Clone requires BezierPath to be set.
        var trajectory = (CameraPhaseTrajectoryDefinition)this.MemberwiseClone();
        trajectory.BezierPath = (BezierPathDetailedInterpolation)this.BezierPath.Clone();
        return trajectory;
    }

    #endregion

    #region Methods

    public void BuildBezierPath()
    {
        if (this.BezierPath == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The trajectory does not define a bezier path.");
        }

        this.BezierPath.InitCurve();
        this.BezierPath.BuildCurve();
    }

    #endregion

    /// <summary>
    /// Three float settings read from XML attributes; any attribute that is absent stays 0.
    /// </summary>
    public class CameraModifierDefinition
    {
        public CameraModifierDefinition()
        {
        }

        #region Properties to serialize

        [XmlAttribute("FieldOfViewTargetValue")]
        public float FieldOfViewTargetValue { get; set; }

        [XmlAttribute("StartDistanceRatio")]
        public float StartDistanceRatio { get; set; }

        [XmlAttribute("Duration")]
        public float Duration { get; set; }

        #endregion
    }
}
