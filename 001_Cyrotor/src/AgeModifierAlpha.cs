/*
 * Animates the AgeTransform's Alpha between StartAlpha and EndAlpha. AnimateToAlpha starts the
 * animation from the current alpha.
 */
using UnityEngine;

public class AgeModifierAlpha : AgeModifier
{
	public float StartAlpha;

	public float EndAlpha = 1f;

	public void AnimateToAlpha(float destination)
	{
		if (this.AgeTransform != null)
		{
			this.StartAlpha = this.AgeTransform.Alpha;
			this.EndAlpha = destination;
			base.StartAnimation();
		}
	}

	protected override void SpecificUpdate()
	{
		if (this.AgeTransform != null)
		{
			this.AgeTransform.Alpha = base.EvaluateValue(this.StartAlpha, this.EndAlpha);
		}
	}
}
