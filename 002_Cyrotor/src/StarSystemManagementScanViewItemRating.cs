/*
 * Draws a circular rating gauge. Thresholds split the circle into equal slices marked by radial
 * lines. Refresh fills an efficiency sector from 0 degrees, a potential sector after it, and an
 * empty sector for the rest. Refresh reads thresholds and thresholdsLines, so Bind must run first.
 */
using UnityEngine;

public class StarSystemManagementScanViewItemRating : GuiBehaviour
{
    public void Bind(float[] thresholds)
    {
        this.thresholds = thresholds;
        this.thresholdsLines = new AgePrimitiveLineRadial[thresholds.Length];
        this.ThresholdsGroup.ReserveChildren(this.thresholds.Length, this.ThesholdModel, "Threshold");
        this.ThresholdsGroup.RefreshChildrenArray<float>(this.thresholds, new AgeTransform.RefreshTableItem<float>(this.RefreshThresholds));
    }

    public void Unbind()
    {
        this.thresholds = null;
    }

    /// <summary>
    /// With the default potential of float.MaxValue, every threshold below it is passed, so
    /// potential reaches 360 and the empty sector has zero width.
    /// </summary>
    public void Refresh(float efficiency, float potential = float.MaxValue)
    {
        float efficiencyMaxAngle = 0f;
        float potentialMaxAngle = 0f;
        for (int i = 0; i < this.thresholds.Length; i++)
        {
            // Slice i ends at the angle of line i+1, and the last slice ends at 360. A value
            // strictly above threshold i fills through that end, and later passes overwrite
            // earlier ones. With four lines at 0, 90, 180 and 270, passing only the first two
            // thresholds gives 180.
            float segmentEndAngle = (i >= this.thresholds.Length - 1) ? 360f : this.thresholdsLines[i + 1].Angle;
            if (efficiency > this.thresholds[i])
            {
                efficiencyMaxAngle = segmentEndAngle;
            }
            if (potential > this.thresholds[i])
            {
                potentialMaxAngle = segmentEndAngle;
            }
        }
        this.EfficiencySector.MinAngle = 0f;
        this.EfficiencySector.MaxAngle = efficiencyMaxAngle;
        this.PotentialSector.MinAngle = efficiencyMaxAngle;
        this.PotentialSector.MaxAngle = potentialMaxAngle;
        this.EmptySector.MinAngle = potentialMaxAngle;
        this.EmptySector.MaxAngle = 360f;
    }

    private void RefreshThresholds(AgeTransform child, float value, int index)
    {
        this.thresholdsLines[index] = child.GetComponent<AgePrimitiveLineRadial>();
        // Lines are spaced evenly by index. Four thresholds put the lines at 0, 90, 180 and 270
        // degrees.
        this.thresholdsLines[index].Angle = index / (float)this.thresholds.Length * 360f;
    }

    public AgePrimitiveSector EmptySector;

    public AgePrimitiveSector PotentialSector;

    public AgePrimitiveSector EfficiencySector;

    public AgeTransform ThresholdsGroup;

    public Transform ThesholdModel;

    public AgePrimitiveImage Icon;

    private float[] thresholds;

    private AgePrimitiveLineRadial[] thresholdsLines;
}
