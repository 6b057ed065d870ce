/*
 * Once the base color handling has run, this sends OnText while the state is On and NormalText
 * otherwise, in edit mode as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeModifierLabelSwitch : AgeModifierColor
{
	public string NormalText = string.Empty;
	public string OnText = string.Empty;

	public override void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
	{
		base.OnUpdateInteraction(state);
		var newText = state.On ? OnText : NormalText;
		SendMessage("OnApplyText", newText, SendMessageOptions.DontRequireReceiver);	// When present, this will call AgePrimitiveLabelSwitch.OnApplyText
	}
}
