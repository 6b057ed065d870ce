/*
 * Outlines an AgePrimitiveSector as a closed line loop. An inner arc of InnerPointsCount + 1
 * points runs from MinAngle to MaxAngle, then an outer arc of OuterPointsCount + 1 points runs
 * back from MaxAngle to MinAngle. Points are rebuilt only when the target's projected top-left
 * moves.
 */
using System;
using UnityEngine;


public class GuiHighlightProjectedSectorTarget : GuiHighlightProjectedBaseTarget
{
	protected override void InitializeCurve(AgePrimitiveCurve highlightCurve)
	{
		highlightCurve.Loop = true;
		highlightCurve.Type = AgePrimitiveCurve.CurveType.Line;
		highlightCurve.Thickness = 2f;
		// 3 + 9 + 2 = 14 points, exactly as many as the two arcs write, since each arc includes
		// both of its ends.
		for (int i = 0; i < InnerPointsCount + OuterPointsCount + 2; i++)
		{
			highlightCurve.AddPoint(default(AgePrimitiveCurve.CurvePoint));
		}
		// float.MinValue never matches a real projected origin, so the first UpdateCurve builds
		// the points.
		screenSpaceOrigin = new Vector2(float.MinValue, float.MinValue);
	}

	protected override void UpdateCurve(AgePrimitiveCurve highlightCurve)
	{
		Rect rect = AgeTransform.GetGlobalPosition();
		Vector2 projectedOrigin = ScreenToCameraPoint(new Vector2(rect.xMin, rect.yMin));
		if (screenSpaceOrigin != projectedOrigin)
		{
			screenSpaceOrigin = projectedOrigin;
			float halfWidth = AgeTransform.Width * 0.5f;
			float halfHeight = AgeTransform.Height * 0.5f;
			// Both radii scale half the width, not the height: a width of 200 with MinRadius 0.5
			// gives an inner radius of 50.
			float innerRadius = AgeTransform.Width * 0.5f * Sector.MinRadius;
			float outerRadius = AgeTransform.Width * 0.5f * Sector.MaxRadius;
			// Angles are shifted by -90 degrees. After the sign flip and the y subtraction in
			// CreateGlobalPoint, an angle of 0 lands at (cx, cy - r).
			float minAngleRad = (Sector.MinAngle - 90f) * ((float)Math.PI / 180f);
			float maxAngleRad = (Sector.MaxAngle - 90f) * ((float)Math.PI / 180f);
			Vector2 globalOrigin = new Vector2(rect.xMin + halfWidth, rect.yMin + halfHeight);
			int pointIndex = 0;
			for (int i = 0; i <= InnerPointsCount; i++)
			{
				float angleRad = ((InnerPointsCount - i) * minAngleRad + i * maxAngleRad) / InnerPointsCount;
				highlightCurve.SetPointPositionAt(pointIndex++, CreateGlobalPoint(ref globalOrigin, innerRadius, 0f - angleRad));
			}
			for (int j = 0; j <= OuterPointsCount; j++)
			{
				// j = 0 gives MaxAngle and j = OuterPointsCount gives MinAngle, so the outer arc
				// runs backwards and closes the loop.
				float angleRad = (j * minAngleRad + (OuterPointsCount - j) * maxAngleRad) / OuterPointsCount;
				highlightCurve.SetPointPositionAt(pointIndex++, CreateGlobalPoint(ref globalOrigin, outerRadius, 0f - angleRad));
			}
		}
	}

	private Vector2 CreateGlobalPoint(ref Vector2 globalOrigin, float radius, float angleRad)
	{
		return ScreenToCameraPoint(new Vector2(globalOrigin.x + radius * Mathf.Cos(angleRad), globalOrigin.y - radius * Mathf.Sin(angleRad)));
	}

	public AgePrimitiveSector Sector;

	public readonly int InnerPointsCount = 3;

	public readonly int OuterPointsCount = 9;

	private Vector2 screenSpaceOrigin;
}
