/*
 * Outlines the target's global rectangle with a closed four-point line. The corners go (xMin,
 * yMin), (xMax, yMin), (xMax, yMax), (xMin, yMax), each passed through ScreenToCameraPoint.
 */
using UnityEngine;


public class GuiHighlightProjectedStandardTarget : GuiHighlightProjectedBaseTarget
{
	protected override void InitializeCurve(AgePrimitiveCurve highlightCurve)
	{
		highlightCurve.Loop = true;
		highlightCurve.Type = AgePrimitiveCurve.CurveType.Line;
		highlightCurve.Thickness = Thickness;
		for (int i = 0; i < 4; i++)
		{
			highlightCurve.AddPoint(default(AgePrimitiveCurve.CurvePoint));
		}
		// float.MinValue never equals a real projected corner, so the first UpdateCurve writes all
		// four points.
		lastScreenSpacePosition = new Vector2(float.MinValue, float.MinValue);
	}

	protected override void UpdateCurve(AgePrimitiveCurve highlightCurve)
	{
		Rect rect = AgeTransform.GetGlobalPosition();
		Vector2 topLeftCorner = ScreenToCameraPoint(new Vector2(rect.xMin, rect.yMin));
		if (lastScreenSpacePosition != topLeftCorner)
		{
			int pointIndex = 0;
			highlightCurve.SetPointPositionAt(pointIndex++, ScreenToCameraPoint(new Vector2(rect.xMin, rect.yMin)));
			highlightCurve.SetPointPositionAt(pointIndex++, ScreenToCameraPoint(new Vector2(rect.xMax, rect.yMin)));
			highlightCurve.SetPointPositionAt(pointIndex++, ScreenToCameraPoint(new Vector2(rect.xMax, rect.yMax)));
			highlightCurve.SetPointPositionAt(pointIndex++, ScreenToCameraPoint(new Vector2(rect.xMin, rect.yMax)));
		}
	}

	/// <summary>
	/// Applied once in InitializeCurve; later changes do not reach a highlight that already exists.
	/// </summary>
	public float Thickness = 2f;

	private Vector2 lastScreenSpacePosition;
}
