/*
 * Renders one battle phase of an advanced report: a Roman-numeral title, morale bonus markers for
 * both sides, and up to three flotilla stat rows placed to match the 3D encounter layout. Each row
 * receives the same client object for hover messages. A null phase report disables the item and
 * hides its contents.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class AdvancedReportPhaseItem : GuiBehaviour
{
	public EncounterPhaseReport PhaseReport { get; set; }

	public EncounterGroup PlayerEncounterGroup { get; set; }

	public EncounterGroup EnemyEncounterGroup { get; set; }

	public int ItemIndex { get; private set; }

	public void Refresh(GameObject client, EncounterPhaseReport phaseReport, EncounterGroup playerEncounterGroup, EncounterGroup enemyEncounterGroup, int index)
	{
		this.PhaseReport = phaseReport;
		this.PlayerEncounterGroup = playerEncounterGroup;
		this.EnemyEncounterGroup = enemyEncounterGroup;
		this.ItemIndex = index;
		this.client = client;
		// Filtering runs before the null check, so both encounter groups must be set even when the
		// phase report is null.
		this.FilterFlotillas();
		// The title uses the one-based index in Roman numerals; index 1 becomes II.
		this.PhaseNameLabel.Text = Gui.Localize("%AdvancedReportModalWindowPhaseTitle", new object[]
		{
			AgeUtils.ToRoman(this.ItemIndex + 1)
		});
		if (this.PhaseReport != null)
		{
			base.AgeTransform.Enable = true;
			string text = string.Empty;
			float playerMoraleBonus = this.PlayerEncounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.MoraleBonus);
			// Each side with a positive morale bonus adds one happiness symbol in its empire
			// color. When neither side has one, the label is hidden.
			if (playerMoraleBonus > 0f)
			{
				text += Gui.ColorizeText("[happiness]", this.PlayerEncounterGroup.Leader.Empire.Color);
			}
			float enemyMoraleBonus = this.EnemyEncounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.MoraleBonus);
			if (enemyMoraleBonus > 0f)
			{
				text += Gui.ColorizeText("[happiness]", this.EnemyEncounterGroup.Leader.Empire.Color);
			}
			if (string.IsNullOrEmpty(text))
			{
				this.MoraleBonusLabel.Visible = false;
			}
			else
			{
				this.MoraleBonusLabel.Visible = true;
				this.MoraleBonusLabel.Text = text;
				this.MoraleBonusLabel.AgeTransform.CenterOnParentHorizontally();
			}
			this.FlotillaStatItemContainer.Visible = true;
			// Rows are reserved for each filtered flotilla, then refreshed in list order through
			// RefreshFlotillaStatItem.
			this.FlotillaStatItemContainer.ReserveChildren(this.filteredPlayerFlotillas.Count, this.FlotillaStatItemPrefab, "FlotillaStatItem");
			this.FlotillaStatItemContainer.RefreshChildrenIList<EncounterFlotilla>(this.filteredPlayerFlotillas, new AgeTransform.RefreshTableItem<EncounterFlotilla>(this.RefreshFlotillaStatItem));
		}
		else
		{
			base.AgeTransform.Enable = false;
			this.MoraleBonusLabel.Visible = false;
			this.FlotillaStatItemContainer.Visible = false;
		}
	}

	private void RefreshFlotillaStatItem(AgeTransform tableItem, EncounterFlotilla encounterFlotilla, int index)
	{
		AdvancedReportPhaseFlotillaStatItem component = tableItem.GetComponent<AdvancedReportPhaseFlotillaStatItem>();
		if (component != null && this.PhaseReport != null)
		{
			component.Refresh(this.client, this.PhaseReport.PhaseIndex, encounterFlotilla, this.filteredEnemyFlotillas[index], this.ItemIndex);
			// FlotillaPositions gives a fraction of the container height for each row, and the row
			// is centered on that point. For example, 0.5 in a 200-high container with a 40-high
			// row gives Y = 100 - 20 = 80.
			float flotillaPosition = EncounterPlayScreen3D.FlotillaPositions[index];
			component.AgeTransform.Y = flotillaPosition * this.FlotillaStatItemContainer.Height - component.AgeTransform.Height * 0.5f;
		}
	}

	private void FilterFlotillas()
	{
		// Keeps the two lists aligned: a player flotilla and the enemy flotilla at the same array
		// index are added together. Reinforcements are skipped, and filtering stops at three.
		this.filteredPlayerFlotillas.Clear();
		this.filteredEnemyFlotillas.Clear();
		for (int i = 0; i < this.PlayerEncounterGroup.Flotillas.Length; i++)
		{
			if (!this.PlayerEncounterGroup.Flotillas[i].Reinforcement)
			{
				this.filteredPlayerFlotillas.Add(this.PlayerEncounterGroup.Flotillas[i]);
				this.filteredEnemyFlotillas.Add(this.EnemyEncounterGroup.Flotillas[i]);
			}
			if (this.filteredPlayerFlotillas.Count >= 3)
			{
				break;
			}
		}
	}

	public Transform FlotillaStatItemPrefab;

	public AgeTransform PhaseNameGroup;

	public AgePrimitiveLabel PhaseNameLabel;

	public AgeTransform FlotillaStatItemContainer;

	public AgePrimitiveLabel MoraleBonusLabel;

	private GameObject client;

	private List<EncounterFlotilla> filteredPlayerFlotillas = new List<EncounterFlotilla>();

	private List<EncounterFlotilla> filteredEnemyFlotillas = new List<EncounterFlotilla>();
}
