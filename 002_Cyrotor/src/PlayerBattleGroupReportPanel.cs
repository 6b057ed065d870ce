/*
 * Fills the player's side of a battle report after the base refresh. The flotillas panel is
 * rebound with the group's non-reinforcement flotillas, and each flotilla is flagged for
 * destruction or a failed escape, with its buttons disabled if either side retreated. If the group
 * did not retreat, resource rewards are summed per display symbol into one line, and the total
 * experience is shown, with hero experience appended when there is any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using UnityEngine;

public class PlayerBattleGroupReportPanel : BattleGroupReportPanel
{
	protected override void Refresh()
	{
		base.Refresh();
		// The panel is unbound and hidden before rebinding, so it never shows flotillas from the
		// previous refresh.
		this.BattleFlotillasPanel.Unbind();
		this.BattleFlotillasPanel.Hide(true);
		bool hasRetreated = this.EncounterGroup.HasRetreated();
		bool enemyHasRetreated = false;
		if (this.EncounterGroup.Encounter != null && this.EncounterGroup.Encounter.GetEnemyGroup(this.EncounterGroup.Index) != null)
		{
			enemyHasRetreated = this.EncounterGroup.Encounter.GetEnemyGroup(this.EncounterGroup.Index).HasRetreated();
		}
		bool buttonsDisabled = enemyHasRetreated || hasRetreated;
		List<GuiFlotilla> guiFlotillas = new List<GuiFlotilla>();
		for (int i = 0; i < this.EncounterGroup.Flotillas.Length; i++)
		{
			if (!this.EncounterGroup.Flotillas[i].Reinforcement)
			{
				// The index i counts positions in the full Flotillas array, including
				// reinforcements, while the count passed counts only non-reinforcements. With
				// flotillas [A, R, B], B gets index 2 and count 2. The fourth argument is true
				// when the group is destroyed, or when it retreated and its main garrison has no
				// estimated escape node.
				guiFlotillas.Add(new GuiFlotilla(this.EncounterGroup.Flotillas[i], i, this.EncounterGroup.Flotillas.Count((EncounterFlotilla flotilla) => !flotilla.Reinforcement), this.EncounterGroup.Status == EncounterEntityStatus.Destroyed || (this.EncounterGroup.HasRetreated() && this.EncounterGroup.GetMainGarrison().EstimatedEscapeNode == null), buttonsDisabled));
			}
		}
		this.BattleFlotillasPanel.Bind(this.mainGuiBattleGarrisons, guiFlotillas, base.gameObject, this.OtherEmpire);
		this.BattleFlotillasPanel.Show(true);
		// On retreat the rewards table is hidden, and its labels keep their earlier text.
		this.RewardsTable.Visible = !this.EncounterGroup.HasRetreated();
		if (!this.EncounterGroup.HasRetreated())
		{
			// The dictionary is a reused field, so it is emptied before each new sum.
			this.resourcesEarned.Clear();
			for (int j = 0; j < this.EncounterGroup.EmpireRewards.Count; j++)
			{
				EncounterEmpireReward_Resource encounterEmpireReward_Resource = this.EncounterGroup.EmpireRewards[j] as EncounterEmpireReward_Resource;
				// Non-resource rewards, zero or negative amounts, and the battle-won resource are
				// left out.
				if (encounterEmpireReward_Resource != null && encounterEmpireReward_Resource.Amount > 0f && encounterEmpireReward_Resource.ResourceName != SimulationProperties.Empire.EmpireBattleWon)
				{
					// Rewards are grouped by display symbol, and any reward without a symbol is
					// dropped. For example, 12.5 and 3 under one symbol give 15.5, which is shown
					// as 16 after Mathf.Ceil.
					string symbolString = Gui.GetSymbolString(encounterEmpireReward_Resource.ResourceName, true, false);
					if (!string.IsNullOrEmpty(symbolString))
					{
						if (this.resourcesEarned.ContainsKey(symbolString))
						{
							this.resourcesEarned[symbolString] += encounterEmpireReward_Resource.Amount;
						}
						else
						{
							this.resourcesEarned.Add(symbolString, encounterEmpireReward_Resource.Amount);
						}
					}
				}
			}
			if (this.resourcesEarned.Count > 0)
			{
				this.ResourcesEarnedTitleLabel.Visible = true;
				string newValue = string.Empty;
				foreach (KeyValuePair<string, float> earnedResource in this.resourcesEarned)
				{
					// Each entry is the highlighted, rounded-up amount, then the symbol, then
					// three spaces.
					newValue += string.Format("{0} {1}   ", Gui.HighlightText(Mathf.Ceil(earnedResource.Value).ToString()), earnedResource.Key);
				}
				this.ResourcesEarnedTitleLabel.Text = Gui.Localize("%NotificationBattleReportResourcesEarnedTitle", new object[]
				{
					newValue
				});
			}
			else
			{
				this.ResourcesEarnedTitleLabel.Visible = false;
			}
			this.TotalExperienceTitleLabel.Text = Gui.Localize("%NotificationBattleReportTotalExperienceTitle", new object[]
			{
				this.EncounterGroup.GetPropertyValue("EarnedExperience")
			});
			// Hero experience is appended in highlighted brackets only when it is above zero.
			float earnedExperience = this.EncounterGroup.GetPropertyValue("EarnedExperienceForHero");
			if (earnedExperience > 0f)
			{
				AgePrimitiveLabel totalExperienceTitleLabel = this.TotalExperienceTitleLabel;
				totalExperienceTitleLabel.Text += Gui.HighlightText(string.Format(" ([hero]{0})", earnedExperience.ToString(0, false, false)));
			}
		}
	}

	public AgeTransform RewardsTable;

	public AgePrimitiveLabel ResourcesEarnedTitleLabel;

	public AgePrimitiveLabel TotalExperienceTitleLabel;

	public BattleFlotillasPanel BattleFlotillasPanel;

	private Dictionary<string, float> resourcesEarned = new Dictionary<string, float>();
}
