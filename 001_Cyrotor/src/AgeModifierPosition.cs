/*
 * Animates the chosen parts of the AgeTransform's Position rect between their start and end values
 * on each update and leaves parts that are not flagged unchanged. When the upscale factor is not
 * 1, the endpoints are rescaled at startup.
 */
using UnityEngine;

public class AgeModifierPosition : AgeModifier 
{
	public bool AnimateX = false;
	public float StartX = 0.0f;
	public float EndX = 0.0f;
	public bool AnimateY = false;
	public float StartY = 0.0f;
	public float EndY = 0.0f;
	public bool AnimateWidth = false;
	public float StartWidth = 0.0f;
	public float EndWidth = 0.0f;
	public bool AnimateHeight = false;
	public float StartHeight = 0.0f;
	public float EndHeight = 0.0f;

	protected override void Awake()
	{
		base.Awake();
		if (AgeUtils.CurrentUpscaleFactor() != 1.0f) {
			OnApplyHighDefinition(AgeUtils.CurrentUpscaleFactor());
		}
	}

	protected override void SpecificUpdate()
	{
		if (AgeTransform != null)	// Check in case object was destroyed without stopping first
		{
			Rect rect = AgeTransform.Position;

			if (AnimateX == true) {
				// The cast truncates toward zero, so 12.7 becomes 12 and -3.6 becomes -3.
				rect.x = (int) EvaluateValue(StartX, EndX);
			}

			if (AnimateY == true) {
				rect.y = (int) EvaluateValue(StartY, EndY);
			}

			if (AnimateWidth == true) {
				rect.width = (int) EvaluateValue(StartWidth, EndWidth);
			}

			if (AnimateHeight == true) {
				rect.height = (int) EvaluateValue(StartHeight, EndHeight);
			}

			// Rect is a struct copy, so the edited rect must be written back before the transform
			// sees any change.
			AgeTransform.Position = rect;
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Fixed-size transforms keep their authored values. Otherwise each endpoint is scaled and
		// then rounded, so a scale of 2 turns a StartX of 10.3 into 21.
		if (AgeTransform.FixedSize == false) {
			StartX = Mathf.Round(scale * StartX);
			EndX = Mathf.Round(scale * EndX);
			StartY = Mathf.Round(scale * StartY);
			EndY = Mathf.Round(scale * EndY);
			StartWidth = Mathf.Round(scale * StartWidth);
			EndWidth = Mathf.Round(scale * EndWidth);
			StartHeight = Mathf.Round(scale * StartHeight);
			EndHeight = Mathf.Round(scale * EndHeight);
		}
	}
}
