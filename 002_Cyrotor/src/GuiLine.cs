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

	/// <summary>
	/// Stretches this element between the anchor points of two transforms, pulled in by each end's
	/// offset. Example: anchors (0,0) and (100,0) with offsets 10 and 20 give a span from 10 to 80,
	/// width 70, centre 45 and angle 0.
	/// </summary>
	public void Refresh()
	{
		if (this.OriginAgeTransform == null || this.DestinationAgeTransform == null)
		{
			return;
		}
		Rect localPositionInParentSpace = base.AgeTransform.GetLocalPositionInParentSpace(this.OriginAgeTransform);
		Rect localPositionInParentSpace2 = base.AgeTransform.GetLocalPositionInParentSpace(this.DestinationAgeTransform);
		Vector2 anchorPositionInRect = AgeUtils.GetAnchorPositionInRect(localPositionInParentSpace, this.OriginAnchor);
		Vector2 anchorPositionInRect2 = AgeUtils.GetAnchorPositionInRect(localPositionInParentSpace2, this.DestinationAnchor);
		Vector2 a = anchorPositionInRect2 - anchorPositionInRect;
		Vector2 b = anchorPositionInRect + a / a.magnitude * this.OriginOffset;
		Vector2 vector = anchorPositionInRect2 - a / a.magnitude * this.DestinationOffset;
		Vector2 vector2 = vector - b;
		base.AgeTransform.Width = vector2.magnitude;
		base.AgeTransform.CenterX = (b.x + vector.x) * 0.5f;
		base.AgeTransform.CenterY = (b.y + vector.y) * 0.5f;
		// Atan2 gives radians; the factor converts to degrees for TiltAngle.
		base.AgeTransform.TiltAngle = Mathf.Atan2(vector2.y, vector2.x) * 57.29578f;
	}

	protected override IEnumerator Start()
	{
		yield return base.Start();
		// The centre pivot makes CenterX, CenterY and the tilt turn about the line's midpoint.
		base.AgeTransform.LocalMatrix = true;
		base.AgeTransform.PivotMode = AgePivotMode.Center;
		yield break;
	}

	/// <summary>
	/// The offsets are multiplied on every call, so repeated calls compound the scale.
	/// </summary>
	private void OnApplyHighDefinition(float scale)
	{
		this.OriginOffset *= scale;
		this.DestinationOffset *= scale;
	}
}
