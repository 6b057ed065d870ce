/*
 * Holds the widgets of one advanced settings group; RealMaxHeight scales MaxHeight (default 500)
 * by the current upscale factor.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AdvancedSettingsGroupItem : GuiBehaviour
{
	public float RealMaxHeight
	{
		get
		{
			return this.MaxHeight * AgeUtils.CurrentUpscaleFactor();
		}
	}

	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Banner;

	public AgeTransform SettingsScrollView;

	public AgeTransform SettingsTable;

	public float MaxHeight = 500f;
}
