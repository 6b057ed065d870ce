/*
 * Sizes a scroll bar and places its thumb, a child transform, at a position proportional to a
 * scrolled offset. In play mode, Awake checks that the thumb is bound and is a direct child of the
 * bar.
 */
using Cyrotor.Extensions;
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlScrollBar : AgeControl
{
	protected override void Awake()
	{
		base.Awake();
		if (Application.isPlaying)
		{
			if (this.thumb == null)
			{
				Age.LogError("The AgeControlScrollBar '{0}' doesn't have any thumb bound.", new object[]
				{
					base.gameObject.GetPath(string.Empty)
				});
			}
			else if (this.thumb.transform.parent != base.transform)
			{
				Age.LogError("The AgeControlScrollBar '{0}' has a thumb bound, but it is not its child.", new object[]
				{
					base.gameObject.GetPath(string.Empty)
				});
			}
		}
	}

	public AgeTransform Thumb
	{
		get
		{
			return this.thumb;
		}
		set
		{
			this.thumb = value;
		}
	}

	public void ConfigureWidth(float width, float thumbWidth)
	{
		this.AgeTransform.Width = width;
		if (this.Thumb != null)
		{
			this.thumb.Width = thumbWidth;
		}
	}

	public void ConfigureHeight(float height, float thumbHeight)
	{
		this.AgeTransform.Height = height;
		if (this.Thumb != null)
		{
			this.thumb.Height = thumbHeight;
		}
	}

	public void SetXPosition(float globalX, float globalDimension)
	{
		if (this.Thumb != null)
		{
			// The thumb offset is the bar width scaled by the fraction globalX / globalDimension,
			// rounded to a whole unit. For example, a 200-wide bar with globalX 150 out of 600
			// puts the thumb at 50. globalDimension must be nonzero.
			this.thumb.X = Mathf.Round(this.AgeTransform.Width * (globalX / globalDimension));
		}
	}

	public void SetYPosition(float globalY, float globalDimension)
	{
		if (this.Thumb != null)
		{
			// Same rule on the vertical axis, using the bar height.
			this.thumb.Y = Mathf.Round(this.AgeTransform.Height * (globalY / globalDimension));
		}
	}

	[SerializeField]
	private AgeTransform thumb;
}
