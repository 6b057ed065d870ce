using Cyrotor.Unity.Options;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Edits a float option with a slider whose range, step and decimal display come from the option's
/// slider attribute. Refresh sets the slider from the option. Both dragging and release write the
/// slider value back and notify the parent window, so the option updates during the drag.
/// </summary>
public class OptionSliderItem : OptionItem
{
	public AgeControlDalnoLixArea SliderContainer;

	public AgeControlSlider Slider;

	private OptionTypeSliderAttribute optionTypeSliderAttribute;

	private bool IsPercentage
	{
		get
		{
			// Percentage is used only for the range 0 to 1 with a step of at most 0.01, e.g. 0.35
			// shows as "35%".
			if (Slider.MinValue != 0f || Slider.MaxValue != 1f)
			{
				return false;
			}
			return Slider.Increment <= 0.01f;
		}
	}

	public override void Load(Option option, OptionsModalWindow parent, OptionsTabPanel tab)
	{
		base.Load(option, parent, tab);
		optionTypeSliderAttribute = (base.Option.OptionTypeAttribute as OptionTypeSliderAttribute);
		Gui.AssertNotNull(optionTypeSliderAttribute);
		Slider.MinValue = optionTypeSliderAttribute.MinValue;
		Slider.MaxValue = optionTypeSliderAttribute.MaxValue;
		Slider.Increment = optionTypeSliderAttribute.Increment;
		Slider.HideDecimals = optionTypeSliderAttribute.HideDecimals;
		if (IsPercentage)
		{
			Slider.ValueFormat = "#####0%";
		}
		else if (Slider.MaxValue < 100f && !Slider.HideDecimals)
		{
			if (Slider.MaxValue < 10f)
			{
				Slider.ValueFormat = "#####0.00";
			}
			else
			{
				Slider.ValueFormat = "#####0.0";
			}
		}
		else
		{
			Slider.ValueFormat = "#####0";
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		Slider.CurrentValue = Option.GetValue<float>();
	}

	private void OnMouseDownCb(GameObject obj = null)
	{
		Rect renderedPosition = SliderContainer.AgeTransform.GetRenderedPosition();
		// A click on the track jumps to the cursor position, e.g. a click at 30% of the width with
		// range 0 to 50 gives 15; the slider then receives a mouse enter and a left-button mouse
		// down.
		float ratio = (AgeManager.Instance.Cursor.x - renderedPosition.x) / renderedPosition.width;
		Slider.CurrentValue = Slider.MinValue + ratio * (Slider.MaxValue - Slider.MinValue);
		AgeMouseEventData ageMouseEventData = new AgeMouseEventData();
		Slider.MouseEnter(AgeManager.Instance.Cursor);
		ageMouseEventData.Cursor = AgeManager.Instance.Cursor;
		ageMouseEventData.MouseButtonIndex = 0;
		Slider.MouseDown(ageMouseEventData);
	}

	private void OnSliderReleasedCb(GameObject obj = null)
	{
		Option.Value = Slider.CurrentValue;
		parent.OnOptionChanged(Option);
	}

	private void OnSliderDraggedCb(Vector2 offset)
	{
		Option.Value = Slider.CurrentValue;
		parent.OnOptionChanged(Option);
	}
}
