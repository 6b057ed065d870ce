/*
 * Draws a ring sector from a filled sector, two radial edge lines and inner and outer arcs,
 * keeping every part on the same angles. The MinRadius and Color setters spread one value across
 * the parts. OuterArc takes colour but not radius. Refresh sets the angles and shows the sector
 * only when its span is positive.
 */
using UnityEngine;

public class StarSystemManagementScanViewFidsiSector : GuiBehaviour
{
    public float MinRadius
    {
        set
        {
            this.FillingSector.MinRadius = value;
            this.StartLine.MinRadius = value;
            this.StopLine.MinRadius = value;
            this.InnerArc.Radius = value;
        }
    }

    public Color Color
    {
        set
        {
            this.FillingSector.TintColor = value;
            this.StartLine.TintColor = value;
            this.StopLine.TintColor = value;
            this.InnerArc.TintColor = value;
            this.OuterArc.TintColor = value;
        }
    }

    public void Refresh(float minAngle, float maxAngle)
    {
        this.FillingSector.MinAngle = minAngle;
        this.FillingSector.MaxAngle = maxAngle;
        this.StartLine.Angle = minAngle;
        this.StopLine.Angle = maxAngle;
        this.InnerArc.MinAngle = minAngle;
        this.InnerArc.MaxAngle = maxAngle;
        this.OuterArc.MinAngle = minAngle;
        this.OuterArc.MaxAngle = maxAngle;
        // Equal angles, such as 90 and 90, hide the sector, and so does a maxAngle below minAngle.
        base.AgeTransform.Visible = (maxAngle - minAngle > float.Epsilon);
    }

    public AgePrimitiveSector FillingSector;

    public AgePrimitiveLineRadial StartLine;

    public AgePrimitiveLineRadial StopLine;

    public AgePrimitiveArc InnerArc;

    public AgePrimitiveArc OuterArc;
}
