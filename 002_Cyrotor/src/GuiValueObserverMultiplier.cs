/*
 * Multiplies chosen fields of a target transform by the last observed value: alpha, X, Y, width
 * and height, each enabled by its own flag. Positions and sizes are stored in normalized units and
 * are scaled by the current upscale factor when applied, while alpha is not. ApplyValue runs
 * whenever the value changes or one of the five base numbers is set through its property.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiValueObserverMultiplier : GuiValueObserver
{
		[SerializeField]
	private bool multiplyAlpha;

		[SerializeField]
	private bool multiplyX;

		[SerializeField]
	private bool multiplyY;

		[SerializeField]
	private bool multiplyWidth;

		[SerializeField]
	private bool multiplyHeight;

			[SerializeField]
	private float normalizedX;

			[SerializeField]
	private float normalizedY;

			[SerializeField]
	private float normalizedWidth;

			[SerializeField]
	private float normalizedHeight;

			[SerializeField]
	private float alpha = 1f;

		/// <summary>
		/// Starts at 1, so before any value arrives, applying writes the base values unchanged
		/// apart from upscaling.
		/// </summary>
		private float lastValue = 1f;

	
	/// <summary>
	/// The flag setters do not call ApplyValue, so toggling a flag takes effect only on the next
	/// value change or base-number set.
	/// </summary>
	[AgeModifierTarget]
	public bool MultiplyAlpha
	{
		get
		{
			return this.multiplyAlpha;
		}
		set
		{
			this.multiplyAlpha = value;
		}
	}

	
	[AgeModifierTarget]
	public bool MultiplyX
	{
		get
		{
			return this.multiplyX;
		}
		set
		{
			this.multiplyX = value;
		}
	}

	
	[AgeModifierTarget]
	public bool MultiplyY
	{
		get
		{
			return this.multiplyY;
		}
		set
		{
			this.multiplyY = value;
		}
	}

	
	[AgeModifierTarget]
	public bool MultiplyWidth
	{
		get
		{
			return this.multiplyWidth;
		}
		set
		{
			this.multiplyWidth = value;
		}
	}

	
	[AgeModifierTarget]
	public bool MultiplyHeight
	{
		get
		{
			return this.multiplyHeight;
		}
		set
		{
			this.multiplyHeight = value;
		}
	}

	
	[AgeModifierTarget]
	public float Alpha
	{
		get
		{
			return this.alpha;
		}
		set
		{
			this.alpha = value;
			this.ApplyValue();
		}
	}

	
	[AgeModifierTarget]
	public float NormalizedX
	{
		get
		{
			return this.normalizedX;
		}
		set
		{
			this.normalizedX = value;
			this.ApplyValue();
		}
	}

	
	[AgeModifierTarget]
	public float NormalizedY
	{
		get
		{
			return this.normalizedY;
		}
		set
		{
			this.normalizedY = value;
			this.ApplyValue();
		}
	}

	
	[AgeModifierTarget]
	public float NormalizedWidth
	{
		get
		{
			return this.normalizedWidth;
		}
		set
		{
			this.normalizedWidth = value;
			this.ApplyValue();
		}
	}

	
	[AgeModifierTarget]
	public float NormalizedHeight
	{
		get
		{
			return this.normalizedHeight;
		}
		set
		{
			this.normalizedHeight = value;
			this.ApplyValue();
		}
	}

	
	/// <summary>
	/// Keeps the value so later changes to a base number can be applied again without a new
	/// observation.
	/// </summary>
	protected override void OnValueChanged(float value)
	{
		this.lastValue = value;
		this.ApplyValue();
	}

		/// <summary>
		/// Does nothing without a target transform. For example, a normalized width of 100, a value
		/// of 0.5 and an upscale factor of 2 set Width to 100.
		/// </summary>
		private void ApplyValue()
	{
		if (this.TargetAgeTransform != null)
		{
			if (this.MultiplyAlpha)
			{
				this.TargetAgeTransform.Alpha = this.Alpha * this.lastValue;
			}
			if (this.MultiplyX)
			{
				this.TargetAgeTransform.X = this.NormalizedX * this.lastValue * AgeUtils.CurrentUpscaleFactor();
			}
			if (this.MultiplyY)
			{
				this.TargetAgeTransform.Y = this.NormalizedY * this.lastValue * AgeUtils.CurrentUpscaleFactor();
			}
			if (this.MultiplyWidth)
			{
				this.TargetAgeTransform.Width = this.NormalizedWidth * this.lastValue * AgeUtils.CurrentUpscaleFactor();
			}
			if (this.MultiplyHeight)
			{
				this.TargetAgeTransform.Height = this.NormalizedHeight * this.lastValue * AgeUtils.CurrentUpscaleFactor();
			}
		}
	}
}
