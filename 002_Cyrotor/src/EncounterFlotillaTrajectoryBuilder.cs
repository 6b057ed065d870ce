/*
 * Places a trajectory in the scene at the centre of its bounds and lets a BezierPathBuilder
 * component edit its Bezier path. BindFlotillaTrajectory must run first: it stores the trajectory,
 * moves the transform, and adds or rebinds the builder. While a control point is selected, Update
 * passes each movement of that point to the builder and refreshes the trajectory bounds.
 */
using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class EncounterFlotillaTrajectoryBuilder : MonoBehaviour
{
    public EncounterFlotillaTrajectory FlotillaTrajectory { get; private set; }

    public BezierPathDetailedInterpolation BezierPath
    {
        get
        {
            if (FlotillaTrajectory != null)
                return FlotillaTrajectory.BezierPath;

            return null;
        }
    }

    public StaticString Name
    {
        get
        {
            if (FlotillaTrajectory != null)
                return FlotillaTrajectory.Definition.Name;

            return null;
        }
    }

    private BezierPathBuilder bezierPathBuilder;

    private Transform selectedControlPoint;
    private Vector3 selectedControlPointLastPosition;
    private Vector3 previousLocalPosition;

    public void BindFlotillaTrajectory(EncounterFlotillaTrajectory flotillaTrajectory)
    {
        FlotillaTrajectory = flotillaTrajectory;
        if (FlotillaTrajectory == null)
            return;

        // Puts the object on the bounds centre and records the local position that Update and
        // Translate keep in step.
        transform.position = FlotillaTrajectory.Bounds.center;
        this.previousLocalPosition = transform.localPosition;

        if (FlotillaTrajectory.BezierPath != null)
        {
            // The builder is added only once and is reused when another trajectory is bound.
            if (this.bezierPathBuilder == null)
            {
                this.bezierPathBuilder = this.gameObject.AddComponent<BezierPathBuilder>();
                this.bezierPathBuilder.DisplayColoredSections = true;
            }

            this.bezierPathBuilder.BindBezierPath(FlotillaTrajectory.BezierPath);
        }
    }

    public void Translate(Vector3 translationOffset)
    {
        transform.localPosition += translationOffset;
        // Both values move by the same offset, so the difference between them stays the same.
        previousLocalPosition += translationOffset;
    }

    public void ForceRefreshTrajectory()
    {
        if (bezierPathBuilder != null)
        {
            bezierPathBuilder.ForceRefreshTrajectory();
            if (FlotillaTrajectory != null)
                FlotillaTrajectory.RefreshBounds();
        }
    }

    private void Update()
    {
        if (this.bezierPathBuilder != null && this.selectedControlPoint != null)
        {
            Vector3 position = this.selectedControlPoint.position;
            Vector3 positionShift = position - this.selectedControlPointLastPosition;
            // Movements no larger than float.Epsilon are ignored, so the builder and the bounds
            // are updated only when the point has really moved.
            if (positionShift.magnitude > float.Epsilon)
            {
                this.bezierPathBuilder.OnTransformUpdate(this.selectedControlPoint, positionShift);
                FlotillaTrajectory.RefreshBounds();
                this.selectedControlPointLastPosition = position;
            }
        }

        previousLocalPosition = transform.localPosition;
    }

    private void RecenterTransformAccordingToTrajectoryBounds()
    {
        // Shifts the path by -delta and the transform by +delta, so the object moves onto the
        // centre of the trajectory bounds.
        var delta = FlotillaTrajectory.Position - transform.position;
        if (delta.magnitude > float.Epsilon)
        {
            bezierPathBuilder.Translate(-delta);
            transform.localPosition += delta;
        }
    }
}
