/*
 * Mirrors the model Curve onto a curve highlight instantiated from CurveHighlightPrefab.
 * DoCreateHighlight copies loop, type, thickness and point count. While the highlight curve
 * reports DirtyPoints, UpdateHighlight rewrites every point as the model point, offset by the
 * model's global top-left and mapped through ProjectionScreen. OnResetHighlight drops the weak
 * reference, so CurveHighlight is null afterwards.
 */
using Cyrotor;
using UnityEngine;


public class GuiHighlightProjectedTarget : GuiHighlightBaseTarget
{
	private GuiCurveHighlight CurveHighlight
	{
		get
		{
			if (highlightCurve != null && null != highlightCurve.Target)
			{
				return highlightCurve.Target;
			}
			return null;
		}
	}

	protected override AgeTransform DoCreateHighlight(AgeTransform frame)
	{
		AgeTransform ageTransform = frame.InstantiateChild(CurveHighlightPrefab, ((IGuiHighlightTarget)this).TargetKey);
		Gui.AssertNotNull(ageTransform);
		highlightCurve = new Cyrotor.WeakReference<GuiCurveHighlight>(ageTransform.GetComponent<GuiCurveHighlight>());
		Gui.AssertNotNull(highlightCurve);
		AgePrimitiveCurve curve = CurveHighlight.Curve;
		curve.Loop = Curve.Loop;
		curve.Type = Curve.Type;
		curve.Thickness = Curve.Thickness;
		HarmonizePointsNumber(Curve, curve);
		return ageTransform;
	}

	protected override void UpdateHighlight(AgeTransform highlight)
	{
		Gui.AssertNotNull(CurveHighlight);
		AgePrimitiveCurve curve = CurveHighlight.Curve;
		// Points are rewritten only while the highlight curve reports DirtyPoints; otherwise the
		// previous positions stay.
		if (curve.DirtyPoints)
		{
			HarmonizePointsNumber(Curve, curve);
			Rect rect = Curve.AgeTransform.GetGlobalPosition();
			Vector2 topLeft = new Vector2(rect.xMin, rect.yMin);
			for (int i = 0; i < Curve.PointCount; i++)
			{
				Vector2 point = topLeft + Curve.GetPointAt(i).Position;
				// ProjectionScreen is used without a null check here, so it must be assigned
				// before any dirty update.
				point = ProjectionScreen.LocalToCameraPoint(point);
				curve.SetPointPositionAt(i, point);
			}
		}
	}

	protected override void OnResetHighlight()
	{
		highlightCurve = null;
	}

	/// <summary>
	/// Pads the copy with default points at the end, or trims it from index 0, until the counts
	/// match. A model of 2 points and a fresh copy of 0 adds two points.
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

	public AgeScreen ProjectionScreen;

	public AgePrimitiveCurve Curve;

	public GameObject CurveHighlightPrefab;

	private Cyrotor.WeakReference<GuiCurveHighlight> highlightCurve;
}
