/*
 * On each update, evaluates the flagged sector angles and radii between their start and end
 * values. Each result goes out as a message to components on this game object, and no receiver is
 * required.
 */
using UnityEngine;

public class AgeModifierSector : AgeModifier
{
	public bool AnimateMinAngle = false;
	public float StartMinAngle = 0.0f;
	public float EndMinAngle = 0.0f;
	public bool AnimateMaxAngle = false;
	public float StartMaxAngle = 0.0f;
	public float EndMaxAngle = 0.0f;

	public bool AnimateMinRadius = false;
	public float StartMinRadius = 0.0f;
	public float EndMinRadius = 0.0f;
	public bool AnimateMaxRadius = false;
	public float StartMaxRadius = 0.0f;
	public float EndMaxRadius = 0.0f;

	protected override void SpecificUpdate()
	{
		// Each flag is checked on its own, so any mix of the four values can animate together.
		if (AnimateMinAngle) {
			// Angles are rounded to whole values before sending, so 44.6 becomes 45. The radii
			// below are sent unrounded.
			SendMessage("OnApplyMinAngle", Mathf.Round(EvaluateValue(StartMinAngle, EndMinAngle)), SendMessageOptions.DontRequireReceiver); // When present, this will call AgePrimitiveSector.OnApplyMinAngle
		}

		if (AnimateMaxAngle) {
			SendMessage("OnApplyMaxAngle", Mathf.Round(EvaluateValue(StartMaxAngle, EndMaxAngle)), SendMessageOptions.DontRequireReceiver); // When present, this will call AgePrimitiveSector.OnApplyMaxAngle
		}

		if (AnimateMinRadius) {
			SendMessage("OnApplyMinRadius", EvaluateValue(StartMinRadius, EndMinRadius), SendMessageOptions.DontRequireReceiver); // When present, this will call AgePrimitiveSector.OnApplyMinRadius
		}

		if (AnimateMaxRadius) {
			SendMessage("OnApplyMaxRadius", EvaluateValue(StartMaxRadius, EndMaxRadius), SendMessageOptions.DontRequireReceiver); // When present, this will call AgePrimitiveSector.OnApplyMaxRadius
		}
	}
}
