/*
 * Maps the hover and on flags to one of four scales. In play mode it animates from the current
 * uniform scale to that value, and in the editor it applies the scale at once by message.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeModifierScaleSwitch : AgeModifierScale
{
	public const float SwitchDuration = 0.1f;
	public float NormalScale = 1.0f;
	public float HoverScale = 1.0f;
	public float OnScale = 1.0f;
	public float HoverOnScale = 1.0f;

	public override void Init()
	{
		// This guard keeps later Init calls from resetting Duration and snapping the scale back to
		// NormalScale.
		if (!initialized)
		{
			base.Init();

			// Specific initialisations
			Duration = AgeUtils.ScaleSwitchStandardDuration; 
			Repeating = false;

			// Initialize scale to normal one
			StartScale = NormalScale;
			EndScale = NormalScale;
		}
	}

	public override void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
	{
		base.OnUpdateInteraction(state);

		// Init scale according to interaction state
		float scale = NormalScale;
		// When both flags are set, HoverOnScale wins over HoverScale and OnScale.
		if (state.Hover && state.On)
		{
			scale = HoverOnScale;
		}
		else if (state.Hover)
		{
			scale = HoverScale;
		}
		else if (state.On)
		{
			scale = OnScale;
		}

		if (Application.isPlaying)
		{
			AnimateToScale(scale);
		}
		else
		{
			SendMessage("OnApplyScale", scale, SendMessageOptions.DontRequireReceiver);	// When present, this will call AgePrimitive.Scale = (float)obj
		}
	}
}
