/*
 * Picks one of four colors from the interaction state, with hover and on together taking
 * precedence over either alone. In play mode it animates to that color from the current tint over
 * AgeUtils.ColorSwitchStandardDuration. In edit mode it applies the color at once by message.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeModifierColorSwitch : AgeModifierColor
{
	public const float SwitchDuration = 0.1f;

	public Color NormalColor = Color.white;

	public Color HoverColor = Color.white;

	public Color OnColor = Color.white;

	public Color HoverOnColor = Color.white;

	/// <summary>
	/// The duration, repeat flag and normal start/end colors are set only on the first call, so any
	/// update before an interaction keeps the normal color.
	/// </summary>
	public override void Init()
	{
		if (!this.initialized)
		{
			base.Init();
			this.Duration = AgeUtils.ColorSwitchStandardDuration;
			this.Repeating = false;
			this.StartColor = this.NormalColor;
			this.EndColor = this.NormalColor;
		}
	}

	public override void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
	{
		base.OnUpdateInteraction(state);
		Color obj = this.NormalColor;
		if (state.Hover && state.On)
		{
			obj = this.HoverOnColor;
		}
		else if (state.Hover)
		{
			obj = this.HoverColor;
		}
		else if (state.On)
		{
			obj = this.OnColor;
		}
		if (Application.isPlaying)
		{
			this.AnimateToColor(obj);
		}
		else
		{
			base.SendMessage("OnApplyColor", obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Replaces only the RGB of all four colors and keeps each color's own alpha. Nothing is
	/// applied until the next interaction update.
	/// </summary>
	public void OverrideRGB(Color color)
	{
		this.NormalColor = new Color(color.r, color.g, color.b, this.NormalColor.a);
		this.OnColor = new Color(color.r, color.g, color.b, this.OnColor.a);
		this.HoverColor = new Color(color.r, color.g, color.b, this.HoverColor.a);
		this.HoverOnColor = new Color(color.r, color.g, color.b, this.HoverOnColor.a);
	}
}
