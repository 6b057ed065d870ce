using UnityEngine;

public class AgeModifierScale : AgeModifier
{
	// Custom properties
	public float StartScale = 0.0f;
	public float EndScale = 1.0f;

	/// <summary>
	/// Starts an animation that grows or shrinks the prmitive to the specified scale.
	/// </summary>
	/// <param name="destination">New scale.</param>
	public void AnimateToScale(float destination)
	{
		// The guard tests AgePrimitive, yet AgeTransform is the member that gets read next.
		if (AgePrimitive != null) {
			StartScale = AgeTransform.UniformScale;
			EndScale = destination;
			StartAnimation();
		}
	}

	protected override void SpecificUpdate()
	{
		if (AgeTransform != null)	// Check in case object was destroyed without stopping first
		{
			AgeTransform.UniformScale = EvaluateValue(StartScale, EndScale);
		}
	}
}
