/*
 * Shows a summary line for the garrisons past the first five that a target provides. The line
 * gives how many there are, a singular or plural label, the empire's color, and the total command
 * points of those extra garrisons.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public class PanelFeatureAdditionalGarrisons : GuiPanelFeature
{
    public PanelFeatureAdditionalGarrisons() : base()
	{
	}

    public  AgePrimitiveImage TitleBackground;

    public AgePrimitiveLabel TitleLabel;

    public AgePrimitiveLabel CommandValue;

    public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			// If the target is missing or of the wrong type, the message is written into the title
			// label by FailAndHide before the panel is hidden.
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IGarrisonsListProvider garrisonsListProvider = target as IGarrisonsListProvider;
		if (garrisonsListProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGarrisonsListProvider.", new object[]
			{
				this.target
			});
			return;
		}

        // With five or fewer garrisons there are no extra ones, so the panel is just made
        // invisible.
        if(garrisonsListProvider.Garrisons.Count <= 5)
        {
            AgeTransform.Visible = false;
            return;
        }
        // For example, 8 garrisons give 3 extra, which uses the plural key; 6 give 1, which uses
        // the singular key.
        int AdditionalGarrisonsCount = garrisonsListProvider.Garrisons.Count - 5;
        if(AdditionalGarrisonsCount > 1)
        {
             TitleLabel.Text = Gui.Localize("%PanelFeatureFleetAdditionalGarrisonsPlural", AdditionalGarrisonsCount.ToString());
        }
        else
        {
            TitleLabel.Text = Gui.Localize("%PanelFeatureFleetAdditionalGarrisonsSingle", AdditionalGarrisonsCount.ToString());
        }

        // The tint comes from the first garrison's empire, and the background copies it.
        TitleLabel.TintColor = garrisonsListProvider.Garrisons[0].Empire.Color;
        TitleBackground.TintColor = TitleLabel.TintColor;

        float commandPoints = 0f;
        // Only indices 5 and up are summed. These are the same garrisons that were counted above.
        for (int i = 5; i < garrisonsListProvider.Garrisons.Count; i++)
        {
            commandPoints += garrisonsListProvider.Garrisons[i].CommandPoints;
        }
        this.CommandValue.Text = commandPoints.ToString(0, false, false);


    }

	public override void Unbind()
	{
		base.Unbind();
	}

	/// <summary>
	/// Only args[0] is passed to the format string, so any later arguments are ignored in the label
	/// text.
	/// </summary>
	protected override void FailAndHide(string format, params object[] args)
	{
		if (args != null && args.Length > 0)
		{
			this.TitleLabel.Text = string.Format(format, args[0]);
		}
		else
		{
			this.TitleLabel.Text = format;
		}
		base.FailAndHide(format, args);
	}
}
