/*
 * Resizes one frame between a collapsed size, read from the frame in Awake, and an expanded size
 * that multiplies it by WidthMultiplier and HeightMultiplier. Both sizes are scaled by the current
 * upscale factor each time they are read. ToggleExpansion animates through an AgeModifierPosition
 * on the frame when there is one and otherwise resizes at once. ForceExpansion always resizes at
 * once, and both keep the expanded flag matching the size they asked for.
 */
using UnityEngine;

public class GuiFrameExpander : GuiBehaviour
{
	public AgeTransform ExpandableFrame;

	public float HeightMultiplier = 1f;

	public float WidthMultiplier = 1f;

	private AgeModifierPosition ageModifierPosition;

	private bool expanded;

	private float privateMinimumWidth;

	private float privateMinimumHeight;

	/// <summary>
	/// The stored base size is multiplied by the upscale factor at read time, so a later change of
	/// factor shows up on the next resize.
	/// </summary>
	private float MinimumWidth
	{
		get
		{
			return this.privateMinimumWidth * AgeUtils.CurrentUpscaleFactor();
		}
		set
		{
			this.privateMinimumWidth = value;
		}
	}

	/// <summary>
	/// For a base width of 200, WidthMultiplier 1.5 and an upscale factor of 1, this gives 300.
	/// </summary>
	private float MaximumWidth
	{
		get
		{
			return this.privateMinimumWidth * this.WidthMultiplier * AgeUtils.CurrentUpscaleFactor();
		}
	}

	private float MinimumHeight
	{
		get
		{
			return this.privateMinimumHeight * AgeUtils.CurrentUpscaleFactor();
		}
		set
		{
			this.privateMinimumHeight = value;
		}
	}

	private float MaximumHeight
	{
		get
		{
			return this.privateMinimumHeight * this.HeightMultiplier * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public void ForceExpansion(bool expand)
	{
		this.expanded = expand;
		if (this.expanded)
		{
			this.ExpandableFrame.Width = this.MaximumWidth;
			this.ExpandableFrame.Height = this.MaximumHeight;
		}
		else
		{
			this.ExpandableFrame.Width = this.MinimumWidth;
			this.ExpandableFrame.Height = this.MinimumHeight;
		}
	}

	public void ToggleExpansion()
	{
		// Start and end values are rewritten on every toggle, so the animation uses the upscale
		// factor of this moment.
		if (this.ageModifierPosition != null)
		{
			this.ageModifierPosition.StartWidth = this.MinimumWidth;
			this.ageModifierPosition.EndWidth = this.MaximumWidth;
			this.ageModifierPosition.StartHeight = this.MinimumHeight;
			this.ageModifierPosition.EndHeight = this.MaximumHeight;
			// A running animation is turned around mid-way; otherwise it runs forward to expand or
			// in reverse to collapse.
			if (this.ageModifierPosition.IsRunning)
			{
				this.ageModifierPosition.ReverseAnimation();
			}
			else if (!this.expanded)
			{
				this.ageModifierPosition.StartAnimation();
			}
			else
			{
				this.ageModifierPosition.StartAnimationReverse();
			}
		}
		else if (!this.expanded)
		{
			this.ExpandableFrame.Width = this.MaximumWidth;
			this.ExpandableFrame.Height = this.MaximumHeight;
		}
		else
		{
			this.ExpandableFrame.Width = this.MinimumWidth;
			this.ExpandableFrame.Height = this.MinimumHeight;
		}
		// The flag flips on every path, including a reversal mid-animation.
		this.expanded = !this.expanded;
	}

	protected override void Awake()
	{
		base.Awake();
		Gui.AssertNotNull(this.ExpandableFrame);
		// Whatever size the frame has here becomes the collapsed size for all later resizes.
		this.privateMinimumWidth = this.ExpandableFrame.Width;
		this.privateMinimumHeight = this.ExpandableFrame.Height;
		this.ageModifierPosition = this.ExpandableFrame.GetComponent<AgeModifierPosition>();
	}
}
