/*
 * Draws a four-point connector line between two UI rectangles inside this element's parent space.
 * Link stores the two ends and the run lengths, and Refresh turns them into points on the curve.
 * The line leaves the origin horizontally, then steps across to the destination's height while
 * still moving horizontally, then runs straight into the destination. OnApplyHighDefinition
 * rescales every length in place.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class Horizontal4MultiLine : GuiBehaviour
{
	public float MiddleLength;
	public float OriginOffset;
	public float DestinationOffset;
	public float StartLength;
	public AgePrimitiveCurve Curve;
	public AgeTransform OriginAgeTransform;
	public AgeTransform DestinationAgeTransform;
	public AgePivotMode OriginAnchor = AgePivotMode.MiddleRight;
	public AgePivotMode DestinationAnchor = AgePivotMode.MiddleRight;

	/// <summary>
	/// Only stores values; the curve keeps its old points until Refresh is called.
	/// </summary>
	public void Link(AgeTransform originAgeTransform, AgeTransform destinationAgeTransform, float startLength, float middleLength)
	{
		this.OriginAgeTransform = originAgeTransform;
		this.DestinationAgeTransform = destinationAgeTransform;
		this.StartLength = startLength;
		this.MiddleLength = middleLength;
	}

	public virtual void Refresh()
	{
		// With either end unset, the method returns before clearing the curve, so the previously
		// drawn points stay visible.
		if (this.OriginAgeTransform == null || this.DestinationAgeTransform == null)
		{
			return;
		}

		Rect localPositionInParentSpace = base.AgeTransform.GetLocalPositionInParentSpace(this.OriginAgeTransform);
		Rect destinationLocalRect = base.AgeTransform.GetLocalPositionInParentSpace(this.DestinationAgeTransform);
		Vector2 anchorPositionInRect = AgeUtils.GetAnchorPositionInRect(localPositionInParentSpace, this.OriginAnchor);
		Vector2 destinationAnchorPosition = AgeUtils.GetAnchorPositionInRect(destinationLocalRect, this.DestinationAnchor);
		// v points from the origin anchor to the destination anchor; dividing by its magnitude
		// gives a unit direction, so both offsets pull the ends toward each other along the
		// straight line, not horizontally.
		Vector2 v = destinationAnchorPosition - anchorPositionInRect;
		Vector2 P = anchorPositionInRect + v / v.magnitude * this.OriginOffset;
		Vector2 endPoint = destinationAnchorPosition - v / v.magnitude * this.DestinationOffset;
		// Runs go left when the start point is right of or level with the end point, otherwise
		// right: P=(0,0), end=(100,50), StartLength 20, MiddleLength 30 gives (20,0), then
		// (50,50), then (100,50).
		Vector2 position = (P.x >= endPoint.x) ? new Vector2(P.x - this.StartLength, P.y) : new Vector2(P.x + this.StartLength, P.y);
		Vector2 middleRunEnd = (P.x >= endPoint.x) ? new Vector2(position.x - this.MiddleLength, endPoint.y) : new Vector2(position.x + this.MiddleLength, endPoint.y);
		// Clearing first makes each Refresh replace the four points instead of appending to them.
		this.Curve.ClearPoints();
		this.Curve.AddPoint(new AgePrimitiveCurve.CurvePoint
		{
			Position = P
		});
		this.Curve.AddPoint(new AgePrimitiveCurve.CurvePoint
		{
			Position = position
		});
		this.Curve.AddPoint(new AgePrimitiveCurve.CurvePoint
		{
			Position = middleRunEnd
		});
		this.Curve.AddPoint(new AgePrimitiveCurve.CurvePoint
		{
			Position = endPoint
		});
	}

	/// <summary>
	/// Multiplies in place, so every call compounds: a scale of 2 applied twice turns StartLength
	/// 10 into 40.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.OriginOffset *= scale;
		this.DestinationOffset *= scale;
		this.StartLength *= scale;
		this.MiddleLength *= scale;
	}
}
