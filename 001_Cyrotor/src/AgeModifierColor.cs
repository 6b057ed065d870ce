/*
 * Interpolates each RGBA channel separately between StartColor and EndColor, then sends the result
 * as an OnApplyColor message to the GameObject's components without requiring a receiver.
 * AnimateToColor starts the animation from the primitive's current tint.
 */
using UnityEngine;

public class AgeModifierColor : AgeModifier
{
	public Color StartColor = Color.black;

	public Color EndColor = Color.white;

	public void AnimateToColor(UnityEngine.Color destination)
	{
		if (this.AgePrimitive != null)
		{
			this.StartColor = this.AgePrimitive.TintColor;
			this.EndColor = destination;
			base.StartAnimation();
		}
	}

	protected override void SpecificUpdate()
	{
		UnityEngine.Color obj = new UnityEngine.Color(base.EvaluateValue(this.StartColor.r, this.EndColor.r), base.EvaluateValue(this.StartColor.g, this.EndColor.g), base.EvaluateValue(this.StartColor.b, this.EndColor.b), base.EvaluateValue(this.StartColor.a, this.EndColor.a));
		base.SendMessage("OnApplyColor", obj, SendMessageOptions.DontRequireReceiver);
	}
}
