/*
 * Mirrors the model Curve onto the highlight curve. InitializeCurve copies loop, type, thickness
 * and point count. While the highlight curve reports DirtyPoints, UpdateCurve rewrites each point
 * as the model point, offset by the model's global top-left and passed through
 * ScreenToCameraPoint.
 */
using Cyrotor;
using UnityEngine;


public class GuiHighlightProjectedCurveTarget : GuiHighlightProjectedBaseTarget
{
	protected override void InitializeCurve(AgePrimitiveCurve highlightCurve)
	{
		highlightCurve.Loop = Curve.Loop;
		highlightCurve.Type = Curve.Type;
		highlightCurve.Thickness = Curve.Thickness;
		HarmonizePointsNumber(Curve, highlightCurve);
	}

	protected override void UpdateCurve(AgePrimitiveCurve highlightCurve)
	{
		if (highlightCurve.DirtyPoints)
		{
			HarmonizePointsNumber(Curve, highlightCurve);
			Rect rect = Curve.AgeTransform.GetGlobalPosition();
			Vector2 curveOrigin = new Vector2(rect.xMin, rect.yMin);
			for (int i = 0; i < Curve.PointCount; i++)
			{
				Vector2 point = curveOrigin + Curve.GetPointAt(i).Position;
				point = ScreenToCameraPoint(point);
				highlightCurve.SetPointPositionAt(i, point);
			}
		}
	}

	/// <summary>
	/// Adds default points at the end, or removes points from the front, until the counts match. A
	/// model of 5 points and a copy of 8 removes indices 0 to 2.
	/// </summary>
	private void HarmonizePointsNumber(AgePrimitiveCurve modelCurve, AgePrimitiveCurve copycat)
	{
		int pointCountDifference = modelCurve.PointCount - copycat.PointCount;
		if (pointCountDifference != 0)
		{
			if (pointCountDifference > 0)
			{
				for (int i = 0; i < pointCountDifference; i++)
				{
					copycat.AddPoint(default(AgePrimitiveCurve.CurvePoint));
				}
			}
			else
			{
				pointCountDifference *= -1;
				copycat.RemovePointRange(0, pointCountDifference);
			}
			Gui.Assert(modelCurve.PointCount == copycat.PointCount);
		}
	}

	public AgePrimitiveCurve Curve;
}
