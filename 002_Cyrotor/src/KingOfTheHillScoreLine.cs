/*
 * Shows one team's progress in a king-of-the-hill minigame: a team icon with tooltip, a gauge with
 * one part per turn scaled by game speed, and a tooltip giving the score, the gain per turn and
 * the turns left. The score and net gain are treated as values out of 100. Refresh gathers these
 * values and hands them to the gauge and tooltip helpers.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;

using UnityEngine;

public class KingOfTheHillScoreLine : GuiBehaviour
{
	public AgePrimitiveImage TeamIcon;
	public AgeTransform GaugePartsTable;
	public Transform GaugePartPrefab;

	public void Refresh(KingOfTheHillMinigameObjective objective, StaticString team)
	{
		this.TeamIcon.Image = Gui.GetTexture(team, Gui.ImageSize.Small, null);
		GuiMinigameTeam guiMinigameTeam = Gui.GuiWrapperProviderService.GetGuiMinigameTeam(team);
		this.TeamIcon.AgeTransform.AgeTooltip.Class = guiMinigameTeam.TooltipClass;
		this.TeamIcon.AgeTransform.AgeTooltip.Content = guiMinigameTeam.Title;
		this.TeamIcon.AgeTransform.AgeTooltip.Target = guiMinigameTeam;
		this.TeamIcon.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
		// The team must be present in ScoreByTeam before it is indexed.
		Gui.Assert(objective.ScoreByTeam.ContainsKey(team));
		float score = (float)objective.ScoreByTeam[team];
		float netScore;
		bool frozen;
		objective.GetNetScore(team, out netScore, out frozen);
		// The net gain is capped at what remains to reach 100: a score of 90 with a gain of 25
		// becomes 10.
		netScore = Math.Min(netScore, 100f - score);
		float numberOfTurns;
		// If GuiNumberOfTurns does not parse as a float, the gauge is hidden, but the tooltip is
		// still refreshed.
		if (float.TryParse(objective.KingOfTheHillMinigameDefinition.GuiNumberOfTurns, out numberOfTurns))
		{
			// The turn count is scaled by the game speed, then rounded: 10 turns at a multiplier
			// of 1.5 gives 15 parts.
			numberOfTurns *= Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
			this.RefreshDiscreetGauge(objective, team, score, netScore, frozen, numberOfTurns.Round().ToInt());
		}
		else
		{
			this.GaugePartsTable.Visible = false;
		}
		this.RefreshTooltip(objective, team, score, netScore, frozen);
	}

	private void RefreshDiscreetGauge(KingOfTheHillMinigameObjective objective, StaticString team, float score, float netScore, bool isFrozen, int numberOfTurns)
	{
		this.GaugePartsTable.Visible = true;
		this.GaugePartsTable.ReserveChildren(numberOfTurns, this.GaugePartPrefab, "GaugePart");
		// Part counts are fractions of the turn count: a score of 40 and a gain of 20 over 15
		// turns give 6 filled parts and 3 animated parts.
		int filledParts = (score / 100f * numberOfTurns).ToInt();
		int animatedParts = (netScore / 100f * numberOfTurns).ToInt();
		for (int i = 0; i < numberOfTurns; i++)
		{
			this.GaugePartsTable.Children[i].Visible = true;
			// Each part gets the table width split evenly and floored: 300 over 15 parts gives 20.
			this.GaugePartsTable.Children[i].Width = Mathf.Floor(this.GaugePartsTable.Width / numberOfTurns);
			// Filled parts come first, then the animated parts unless the score is frozen; every
			// remaining part is reset with a different first flag.
			if (i < filledParts)
			{
				this.GaugePartsTable.Children[i].ResetAllModifiers(false, false, true);
			}
			else if (!isFrozen && i < filledParts + animatedParts)
			{
				this.GaugePartsTable.Children[i].StartAllModifiers(true, false);
			}
			else
			{
				this.GaugePartsTable.Children[i].ResetAllModifiers(true, false, true);
			}
		}
		// Extra children left over from a larger earlier reservation are hidden, not destroyed.
		for (int j = numberOfTurns; j < this.GaugePartsTable.Children.Count; j++)
		{
			this.GaugePartsTable.Children[j].Visible = false;
		}
	}

	private void RefreshTooltip(KingOfTheHillMinigameObjective objective, StaticString team, float score, float netScore, bool isFrozen)
	{
		// The turns left at the current rate are rounded up: (100 - 40) / 25 = 2.4 gives 3.
		string arg = Math.Ceiling((double)((100f - score) / netScore)).ToString();
		string text = (score / 100f).ToString(0, true, false);
		if (netScore > 0f)
		{
			text += string.Format(" ({0}[blue-gray]/[turn])", (netScore / 100f).ToString(0, true, true));
		}
		string key;
		// The description key is chosen in this order: this team won, another team won, frozen,
		// progressing, no progress. The team name is placed inside the key.
		if (objective.Winner == team)
		{
			key = string.Format("%{0}GaugeWinnerDescription", team);
		}
		else if (!StaticString.IsNullOrEmpty(objective.Winner))
		{
			key = string.Format("%{0}GaugeLoserDescription", team);
		}
		else if (isFrozen)
		{
			key = string.Format("%{0}GaugeFrozenDescription", team);
		}
		else if (netScore > 0f)
		{
			key = string.Format("%{0}GaugeWithProgressDescription", team);
		}
		else
		{
			key = string.Format("%{0}GaugeWithoutProgressDescription", team);
		}
		base.AgeTransform.AgeTooltip.Content = Gui.Localize(key, new object[]
		{
			text,
			arg
		});
	}
}
