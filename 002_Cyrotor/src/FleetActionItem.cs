/*
 * Holds one fleet action entry: a toggle, a button, an icon and labels for duration and execution
 * stock. Callers resize it, fill its labels, switch it on or off, and start or stop its button
 * blink. The label setters widen their group to fit the text. SetEnable keeps IsEnabled in step
 * with the enable state of its controls.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class FleetActionItem : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgeControlButton Button;

	public AgePrimitiveLabel CostLabel;

	public AgePrimitiveImage IconImage;

	public AgeTransform OnGoingGroup;

	public AgeTransform ActionPointGroup;

	public AgeTransform ExecutionStockGroup;

	public AgePrimitiveLabel ExecutionStockLabel;

	public AgeTransform DurationGroup;

	public AgePrimitiveLabel DurationLabel;

	public AgeModifierSet ButtonBlink;

	public bool IsEnabled
	{
		get;
		private set;
	}

	public FleetActionItem()
	{
	}

	public void Resize(float width, float height, float iconSpacing)
	{
		base.AgeTransform.Width = width;
		base.AgeTransform.Height = height;
		// The icon is twice as wide as it is tall, and the negative half-size offsets center it.
		// For example, a height of 40 with spacing 8 gives an icon 32 tall and 64 wide, offset -16
		// from the top and -32 from the left.
		this.IconImage.AgeTransform.Height = height - iconSpacing;
		this.IconImage.AgeTransform.PixelOffsetTop = -0.5f * this.IconImage.AgeTransform.Height;
		this.IconImage.AgeTransform.Width = 2f * this.IconImage.AgeTransform.Height;
		this.IconImage.AgeTransform.PixelOffsetLeft = -0.5f * this.IconImage.AgeTransform.Width;
	}

	public void SetDurationLabel(string text, string tooltipContent)
	{
		float textWidth = this.DurationLabel.Font.ComputeTextWidth(text, this.DurationLabel.UsedSize, this.DurationLabel.ForceCaps, false);
		// The group is sized to the measured text width plus the label's left and right margins.
		this.DurationGroup.Width = textWidth + this.DurationLabel.AgeTransform.PixelMarginLeft + this.DurationLabel.AgeTransform.PixelMarginRight;
		this.DurationLabel.Text = text;
		this.DurationLabel.AgeTransform.AgeTooltip.Content = tooltipContent;
	}

	public void SetEnable(bool enable)
	{
		this.IsEnabled = enable;
		this.Button.Enable = enable;
		this.Toggle.Enable = enable;
		this.IconImage.AgeTransform.Enable = enable;
		this.DurationGroup.Enable = enable;
	}

	public void SetExecutionLabel(string text)
	{
		float textWidth = this.ExecutionStockLabel.Font.ComputeTextWidth(text, this.ExecutionStockLabel.UsedSize, this.ExecutionStockLabel.ForceCaps, false);
		this.ExecutionStockGroup.Width = textWidth + this.ExecutionStockLabel.AgeTransform.PixelMarginLeft + this.ExecutionStockLabel.AgeTransform.PixelMarginRight;
		this.ExecutionStockLabel.Text = text;
	}

	public void ToggleButtonBlink(bool toggle)
	{
		// Does nothing when no blink set is assigned or it has no items.
		if (this.ButtonBlink != null && this.ButtonBlink.ModifierItems.Length > 0)
		{
			// Switching off always clears AutoTrigger. Switching on sets it only while the
			// modifiers are not already running.
			if (!toggle || toggle && !this.ButtonBlink.ModifiersRunning)
			{
				for (int i = 0; i < this.ButtonBlink.ModifierItems.Length; i++)
				{
					this.ButtonBlink.ModifierItems[i].AutoTrigger = toggle;
				}
			}
			if (!toggle)
			{
				// Turning the blink off restores full opacity, in case the blink stopped mid-fade.
				this.ButtonBlink.AgeTransform.Alpha = 1f;
			}
		}
	}
}
