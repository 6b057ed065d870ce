/*
 * Fills the winner and loser panels of a force-truce notification. SetParticipantLabel names one
 * side and tints its background, then calls SetFontColor, which swaps the title and label tints
 * when that side's color is bright against BackgroundColorThreshold. Subclasses call
 * SetParticipantLabel once per side, passing that side's widgets and empire list.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForceTruceBaseNotificationWindow : SimpleDescriptionNotificationWindow
{
    public AgePrimitiveLabel WinnerTitle;
    public AgePrimitiveLabel WinnerLabel;
    public AgePrimitiveImage WinnerGradientBackground;

    public AgePrimitiveLabel LooserTitle;
    public AgePrimitiveLabel LooserLabel;
    public AgePrimitiveImage LooserGradientBackground;

    public BattlePowerGauge WarScoreGauge;
    public AgePrimitiveLabel WarScoreLabel;

    public Color BackgroundColorThreshold = Color.black;
    public Color TitleColorOverride = Color.black;
    public Color LabelColorOverride = Color.black;

    /// <summary>
    /// An empty list leaves all three widgets as they were. With one empire, the label shows that
    /// leader's name and the tooltip is cleared. With several, the label shows the alliance of the
    /// first empire, and the tooltip lists every leader of that alliance, separated by commas.
    /// </summary>
    protected void SetParticipantLabel(AgePrimitiveLabel title, AgePrimitiveLabel label, AgePrimitiveImage background, List<Empire> empires)
    {
        if (empires.Count > 0)
        {
            var guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empires[0]);
            if (empires.Count > 1)
            {
                label.Text = guiEmpire.Alliance.LocalizedName;
                var leaderNames = new List<string>();
                var isPlayer = false;
                foreach (var allianceEmpire in guiEmpire.Alliance)
                {
                    leaderNames.Add(Gui.GuiWrapperProviderService.GetGuiEmpire(allianceEmpire.Empire).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle"));
                    if (allianceEmpire.Empire.Index == Gui.PlayerEmpire.Index)
                    {
                        isPlayer = true;
                    }
                }

                label.AgeTransform.AgeTooltip.Content = string.Join(", ", leaderNames.ToArray());
                // If the player belongs to the alliance, the player's color replaces the first
                // empire's color for both the tint and the font test.
                background.TintColor = isPlayer ? Gui.PlayerEmpire.Color : guiEmpire.Color;

                SetFontColor(title, label, isPlayer ? Gui.PlayerEmpire.Color : guiEmpire.Color);
            }
            else
            {
                label.Text = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, true, false, "%EmpireYouTitle");
                label.AgeTransform.AgeTooltip.Content = string.Empty;
                background.TintColor = guiEmpire.Color;

                SetFontColor(title, label, guiEmpire.Color);
            }
        }
    }

	/// <summary>
	/// Counts how many of the red, green and blue channels exceed the matching channel of
	/// BackgroundColorThreshold. At two or more, the override colors are applied; otherwise the
	/// tints are left untouched. With the default black threshold, (0.9, 0.8, 0.0) has two channels
	/// above zero and gets the overrides, while (0.9, 0.0, 0.0) has only one and does not.
	/// </summary>
	protected void SetFontColor(AgePrimitiveLabel title, AgePrimitiveLabel label, Color colorToTest)
	{
		var tintTreshold = 0;
		for (var colorIndex = 0; colorIndex < 3; colorIndex++)
		{
			if (colorToTest[colorIndex] > BackgroundColorThreshold[colorIndex])
			{
				tintTreshold++;
			}
		}

		if (tintTreshold >= 2)
		{
            title.TintColor = TitleColorOverride;
            label.TintColor = LabelColorOverride;
        }
	}
}
