/*
 * Turns its own transform into a straight line between anchor points of two other transforms.
 * Refresh sets width, center and tilt angle from the two anchors, each pulled inward by its
 * offset. Link only stores the ends; Refresh must run to move the line.
 */
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class GuiLine : GuiBehaviour
{
	public AgeTransform OriginAgeTransform;

	public AgeTransform DestinationAgeTransform;

	public float OriginOffset;

	public float DestinationOffset;

	public AgePivotMode OriginAnchor = AgePivotMode.Center;

	public AgePivotMode DestinationAnchor = AgePivotMode.Center;

	public void Link(AgeTransform originAgeTransform, AgeTransform destinationAgeTransform, float originOffset = 0f, float destinationOffset = 0f)
	{
		this.OriginAgeTransform = originAgeTransform;
		this.DestinationAgeTransform = destinationAgeTransform;
		this.OriginOffset = originOffset;
		this.DestinationOffset = destinationOffset;
	}

	public void Refresh()
	{
		// Without both ends, the line keeps its last layout.
		if (this.OriginAgeTransform == null || this.DestinationAgeTransform == null)
		{
			return;
		}
		Rect originRect = base.AgeTransform.GetLocalPositionInParentSpace(this.OriginAgeTransform);
		Rect destinationRect = base.AgeTransform.GetLocalPositionInParentSpace(this.DestinationAgeTransform);
		Vector2 originAnchorPoint = AgeUtils.GetAnchorPositionInRect(originRect, this.OriginAnchor);
		Vector2 destinationAnchorPoint = AgeUtils.GetAnchorPositionInRect(destinationRect, this.DestinationAnchor);
		Vector2 originToDestination = destinationAnchorPoint - originAnchorPoint;
		// Both ends move along the unit direction, so the anchors must not coincide. Anchors (0,0)
		// and (100,0) with offsets 10 and 20 give ends (10,0) and (80,0): width 70, center (45,0),
		// angle 0.
		Vector2 lineStart = originAnchorPoint + originToDestination / originToDestination.magnitude * this.OriginOffset;
		Vector2 lineEnd = destinationAnchorPoint - originToDestination / originToDestination.magnitude * this.DestinationOffset;
		Vector2 line = lineEnd - lineStart;
		base.AgeTransform.Width = line.magnitude;
		base.AgeTransform.CenterX = (lineStart.x + lineEnd.x) * 0.5f;
		base.AgeTransform.CenterY = (lineStart.y + lineEnd.y) * 0.5f;
		base.AgeTransform.TiltAngle = Mathf.Atan2(line.y, line.x) * Mathf.Rad2Deg;
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();
		// The local matrix and center pivot let CenterX, CenterY and TiltAngle place and rotate
		// the line about its midpoint.
		base.AgeTransform.LocalMatrix = true;
		base.AgeTransform.PivotMode = AgePivotMode.Center;
		yield break;
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Offsets are multiplied by the given scale, so repeated calls compound.
		this.OriginOffset *= scale;
		this.DestinationOffset *= scale;
	}
}
