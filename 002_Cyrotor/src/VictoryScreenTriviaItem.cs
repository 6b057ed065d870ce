/*
 * Fills one trivia card with a title, tooltip, formatted value and unit icon, and shows either an
 * animated model or a still image.
 */
using Cyrotor.Extensions;
using UnityEngine;

public class VictoryScreenTriviaItem : GuiBehaviour
{
	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveImage StillImage;

	public AnimatedPortraitDisplay AnimatedImage;

	public AgePrimitiveLabel DescriptionLabel;

	public AgePrimitiveImage DescriptionUnit;

	public void Bind(OfflineEmpire.Trivia trivia)
	{
		this.AgeTransform.AgeTooltip.Content = Gui.Localize(trivia.Description);
		this.TitleLabel.Text = Gui.Localize(trivia.Title);
		this.DescriptionLabel.Text = trivia.Value.ToString(0, false, false);
		this.DescriptionUnit.Image = trivia.Unit;
		// The description label's parent re-arranges its children after the value and unit change.
		this.DescriptionLabel.AgeTransform.Parent.ArrangeChildren(false);
		if (trivia.IsAnimated)
		{
			this.StillImage.AgeTransform.Visible = false;
			this.AnimatedImage.Bind(trivia.Model, null, true, true, null, null, null);
		}
		else
		{
			this.AnimatedImage.AgeTransform.Visible = false;
			// With no still image, the image from an earlier Bind stays.
			if (null != trivia.Image)
			{
				this.StillImage.Image = trivia.Image;
			}
		}
	}

	/// <summary>
	/// Only the animated portrait is released; texts and images stay until the next Bind.
	/// </summary>
	public void Unbind()
	{
		this.AnimatedImage.Unbind();
	}
}
