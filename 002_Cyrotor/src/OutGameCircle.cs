/*
 * Sizes and places a circle using only the screen height. The radius is RadiusPercentage of the
 * height. Center X scales the height by 16/9; for example, a height of 1080 with 0.5 gives 960.
 */
using UnityEngine;

public class OutGameCircle : GuiBehaviour
{

	public float GetCenterX()
	{
		return Screen.height * this.CenterXPercentage * 16f / 9f;
	}

	public float GetCenterY()
	{
		return Screen.height * 0.5f;
	}

	public float GetRadius()
	{
		return Screen.height * this.RadiusPercentage;
	}

	public void Draw()
	{
		base.AgeTransform.Width = this.GetRadius() * 2f;
		base.AgeTransform.Height = this.GetRadius() * 2f;
		base.AgeTransform.CenterX = this.GetCenterX();
		base.AgeTransform.CenterOnParentVertically();
		base.AgeTransform.ComputeExtents(0f, 0f);
	}

	public float CenterXPercentage;

	public float RadiusPercentage;
}
