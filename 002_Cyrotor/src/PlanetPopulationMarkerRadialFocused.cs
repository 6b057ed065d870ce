/*
 * Radial marker that also rotates RotatingContainer to its median angle. It uses the radial drag
 * area among its children as its hover and drag area.
 */
using UnityEngine;

public class PlanetPopulationMarkerRadialFocused : PlanetPopulationMarkerRadial
{
    public AgeTransform RotatingContainer;

    protected override void Awake()
    {
        base.Awake();
        this.hoverDragArea = base.GetComponentInChildren<AgeControlDragAreaRadial>();
    }

    public override float MedianAngle
    {
        get
        {
            return base.MedianAngle;
        }
        set
        {
            // The sector is set by the base setter first, then the container is tilted to the same
            // angle.
            base.MedianAngle = value;
            this.RotatingContainer.TiltAngle = value;
        }
    }
}
