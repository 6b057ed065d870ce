/*
 * Base for highlights drawn as a curve. DoCreateHighlight instantiates CurveHighlightPrefab under
 * the frame, keeps a weak reference to its GuiCurveHighlight, and hands that curve to
 * InitializeCurve. Each update hands the same curve to UpdateCurve, and OnResetHighlight drops the
 * reference.
 */
using Cyrotor;
using UnityEngine;


public abstract class GuiHighlightProjectedBaseTarget : GuiHighlightBaseTarget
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

	protected abstract void InitializeCurve(AgePrimitiveCurve highlightCurve);

	protected abstract void UpdateCurve(AgePrimitiveCurve highlightCurve);

	protected override AgeTransform DoCreateHighlight(AgeTransform frame)
	{
		AgeTransform ageTransform = frame.InstantiateChild(CurveHighlightPrefab, ((IGuiHighlightTarget)this).TargetKey);
		Gui.AssertNotNull(ageTransform);
		highlightCurve = new Cyrotor.WeakReference<GuiCurveHighlight>(ageTransform.GetComponent<GuiCurveHighlight>());
		Gui.AssertNotNull(highlightCurve);
		InitializeCurve(CurveHighlight.Curve);
		return ageTransform;
	}

	protected override void UpdateHighlight(AgeTransform highlight)
	{
		Gui.AssertNotNull(CurveHighlight);
		UpdateCurve(CurveHighlight.Curve);
	}

	protected override void OnResetHighlight()
	{
		highlightCurve = null;
	}

	/// <summary>
	/// Maps a point through ProjectionScreen when one is assigned; otherwise the point comes back
	/// unchanged.
	/// </summary>
	protected Vector2 ScreenToCameraPoint(Vector2 projectedScreenCoordinates)
	{
		if (ProjectionScreen != null)
		{
			return ProjectionScreen.LocalToCameraPoint(projectedScreenCoordinates);
		}
		return projectedScreenCoordinates;
	}

	public AgeScreen ProjectionScreen;

	public GameObject CurveHighlightPrefab;

	private Cyrotor.WeakReference<GuiCurveHighlight> highlightCurve;
}
