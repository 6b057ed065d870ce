/*
 * Builds the marks of a graph axis. From a data range or an array of values, it picks a round step
 * size and lists the multiples of that step that cover the range. It can add the exact data bounds
 * as extra marks, then places one child of StepsGroup at each value's percentage along the axis.
 * MinValue and MaxValue report either the data bounds or the outermost marks, depending on
 * MinValueIsMinStep and MaxValueIsMaxStep, and RefreshMark positions marks against them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiGraphAxis : GuiBehaviour
{
	public enum Axis
	{
		X,
		Y
	}

	public AgeTransform StepsGroup;

	public Transform StepPrefab;

	public GuiGraphAxis.Axis Orientation;

	public bool Reverse;

	public bool ForceMinValueStep;

	public bool ForceMaxValueStep;

	public bool MinValueIsMinStep;

	public bool MaxValueIsMaxStep;

	public bool LimitMarksPositions;

	private List<float> values = new List<float>();

	/// <summary>
	/// The float.MaxValue and float.MinValue pair means no range; both Setup overloads start from
	/// it and are left in it when they reject their input.
	/// </summary>
	private float dataMinValue = float.MaxValue;

	private float dataMaxValue = float.MinValue;

	private float stepMinValue = float.MaxValue;

	private float stepMaxValue = float.MinValue;

	public float MinValue
	{
		get
		{
			return (!this.MinValueIsMinStep) ? this.dataMinValue : this.stepMinValue;
		}
	}

	public float MaxValue
	{
		get
		{
			return (!this.MaxValueIsMaxStep) ? this.dataMaxValue : this.stepMaxValue;
		}
	}

	/// <summary>
	/// Returns the span between MaxValue and MinValue, so it follows the same step flags.
	/// </summary>
	public float Cyrotor
	{
		get
		{
			return this.MaxValue - this.MinValue;
		}
	}

	public bool Setup(float[] values)
	{
		this.dataMinValue = float.MaxValue;
		this.dataMaxValue = float.MinValue;
		// At least two values are needed and the array must not be null; a set whose values are
		// all equal fails the strict min < max check and is rejected.
		if (values.Length > 1)
		{
			for (int i = 0; i < values.Length; i++)
			{
				if (this.dataMinValue > values[i])
				{
					this.dataMinValue = values[i];
				}
				if (this.dataMaxValue < values[i])
				{
					this.dataMaxValue = values[i];
				}
			}
			if (this.dataMinValue < this.dataMaxValue)
			{
				return this.SetupMarks();
			}
		}
		Gui.LogWarning("Invalid values (Min,Max={0},{1}/Count={2})", new object[]
		{
			this.dataMinValue,
			this.dataMaxValue,
			values.Length
		});
		this.dataMinValue = float.MaxValue;
		this.dataMaxValue = float.MinValue;
		return false;
	}

	public bool Setup(float minValue, float maxValue)
	{
		this.dataMinValue = float.MaxValue;
		this.dataMaxValue = float.MinValue;
		// Equal or inverted bounds are rejected; the marks already shown stay as they are.
		if (minValue < maxValue)
		{
			this.dataMinValue = minValue;
			this.dataMaxValue = maxValue;
			return this.SetupMarks();
		}
		Gui.LogWarning("Invalid (Min, Max) couple ({0}, {1}). Aborting.", new object[]
		{
			minValue,
			maxValue
		});
		return false;
	}

	public void Reset()
	{
		for (int i = 0; i < this.StepsGroup.Children.Count; i++)
		{
			this.StepsGroup.Children[i].Visible = false;
		}
		this.dataMinValue = float.MaxValue;
		this.dataMaxValue = float.MinValue;
		this.values.Clear();
	}

	private bool SetupMarks()
	{
		Gui.Assert(this.dataMinValue < this.dataMaxValue);
		float increment = this.ComputeIncrement();
		// For data 3..47, ComputeIncrement gives 5, so firstStep starts at 0 and lastStep at 10.
		int firstStep = Mathf.FloorToInt(this.dataMinValue / increment);
		int lastStep = Mathf.CeilToInt(this.dataMaxValue / increment);
		// When the range follows the data, the outermost multiple on each side is dropped if it lies
		// outside the data. In the example the marks become 5..45, so none fall outside 3..47.
		if (!this.MinValueIsMinStep && firstStep * increment < this.dataMinValue)
		{
			firstStep++;
		}
		if (!this.MaxValueIsMaxStep && lastStep * increment > this.dataMaxValue)
		{
			lastStep--;
		}
		this.values.Clear();
		for (int i = firstStep; i <= lastStep; i++)
		{
			float markValue = i * increment;
			// With ForceMinValueStep, the exact data minimum is inserted once, just before the
			// first mark above it; for 3..47 the list starts 3, 5, 10.
			if (this.ForceMinValueStep)
			{
				if (this.values.Count == 0 || this.values[this.values.Count - 1] < this.dataMinValue)
				{
					if (this.dataMinValue < markValue)
					{
						this.values.Add(this.dataMinValue);
					}
				}
			}
			this.values.Add(markValue);
			// With ForceMaxValueStep, the exact data maximum follows the last mark below it when
			// the next multiple would pass it: after 45, 47 is added since 47 < 50.
			if (this.ForceMaxValueStep && this.values[this.values.Count - 1] < this.dataMaxValue && this.dataMaxValue < (i + 1) * increment)
			{
				this.values.Add(this.dataMaxValue);
			}
		}
		// Fewer than two values give no usable axis, so the marks are reset and false is returned.
		if (this.values.Count > 1)
		{
			this.stepMinValue = this.values[0];
			this.stepMaxValue = this.values[this.values.Count - 1];
			// stepMinValue and stepMaxValue are set before the children are refreshed, because
			// RefreshMark reads MinValue and MaxValue, which may return them.
			this.StepsGroup.ReserveChildren(this.values.Count, this.StepPrefab, string.Format("{0}_AxisMark", base.gameObject.name));
			this.StepsGroup.RefreshChildrenIList<float>(this.values, new AgeTransform.RefreshTableItem<float>(this.RefreshMark));
			return true;
		}
		Gui.LogWarning("GuiGraphAxis could not figure a progression between {0} and {1}", new object[]
		{
			this.dataMinValue,
			this.dataMaxValue
		});
		this.Reset();
		return false;
	}

	private float ComputeIncrement()
	{
		// The step is the power of ten at or below the range. It is halved when the fractional
		// part of the log is under 0.7 and the exponent is positive, so ranges below 10 are never
		// halved. Range 44 has log 1.64, so 10 becomes 5; range 80 has log 1.90, so 10 stays.
		float logRange = Mathf.Log10(this.dataMaxValue - this.dataMinValue);
		float exponent = Mathf.Floor(logRange);
		float increment = Mathf.Pow(10f, exponent);
		// When the power of ten comes out as zero, the whole range becomes the step.
		if (increment == 0f)
		{
			increment = this.dataMaxValue - this.dataMinValue;
		}
		if (logRange - exponent < 0.7f && exponent > 0f)
		{
			increment *= 0.5f;
		}
		return increment;
	}

	private void RefreshMark(AgeTransform child, float value, int index)
	{
		IGraphAxisMark component = child.GetComponent<IGraphAxisMark>();
		Gui.AssertNotNull(component);
		float range = this.MaxValue - this.MinValue;
		// With MinValue 3 and MaxValue 47, a mark at 25 sits at 100 * 22 / 44 = 50 percent.
		float percent = 100f * (value - this.MinValue) / range;
		float start = float.MinValue;
		float end = float.MaxValue;
		child.Visible = true;
		// Both attachments on this axis are cleared first, so only the one chosen below is active;
		// Reverse measures from the opposite edge with 100 minus the percentage.
		if (this.Orientation == GuiGraphAxis.Axis.X)
		{
			child.AttachLeft = false;
			child.AttachRight = false;
			if (!this.Reverse)
			{
				child.AttachLeft = true;
				child.PercentLeft = percent;
			}
			else
			{
				child.AttachRight = true;
				child.PercentRight = 100f - percent;
			}
			// With LimitMarksPositions, Bind receives the axis transform's own width as the
			// allowed span; otherwise the span is unbounded.
			if (this.LimitMarksPositions)
			{
				start = 0f;
				end = base.AgeTransform.Width;
			}
		}
		else if (this.Orientation == GuiGraphAxis.Axis.Y)
		{
			child.AttachTop = false;
			child.AttachBottom = false;
			if (!this.Reverse)
			{
				child.AttachBottom = true;
				child.PercentBottom = 100f - percent;
			}
			else
			{
				child.AttachTop = true;
				child.PercentTop = percent;
			}
			if (this.LimitMarksPositions)
			{
				start = 0f;
				end = base.AgeTransform.Height;
			}
		}
		// The axis hierarchy is updated against a screen-sized rect after the attachment changes
		// and before Bind is called.
		base.AgeTransform.UpdateHierarchy(new Rect(0f, 0f, Screen.width, Screen.height), false);
		component.Bind(value, this.MinValue, this.MaxValue, start, end);
	}
}
