using UnityEngine;

public class AgeModifierRotation : AgeModifier
{
	public float StartTiltAngle = 0.0f;
	public float EndTiltAngle = 0.0f;

	protected override void SpecificUpdate()
	{
		// Tilt is written only when the transform uses a local matrix; otherwise the animation
		// runs without visible effect.
		if (AgeTransform != null && AgeTransform.LocalMatrix)	// Check in case object was destroyed without stopping first
		{
			AgeTransform.TiltAngle = EvaluateValue(StartTiltAngle, EndTiltAngle);
		}
	}
}
