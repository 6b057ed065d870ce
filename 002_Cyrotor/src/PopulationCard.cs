/*
 * Fills a population card with its title, a table of parsed bonus effects and a table of its
 * wills. Each table's group height is clamped to at least 20, and then the card re-lays out its
 * children.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;


public class PopulationCard : GuiBehaviour
{
	public Transform WillPrefab;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform BonusesGroup;

	public AgeTransform BonusesTable;

	public GuiEffectMapper BonusesEffectMapper;

	public AgeTransform WillsGroup;

	public AgeTransform WillsTable;

	public GuiPopulation GuiPopulation
	{
		get;
		private set;
	}

	public void Bind(GuiPopulation guiPopulation)
	{
		this.GuiPopulation = guiPopulation;
		this.TitleLabel.Text = this.GuiPopulation.Title;
		List<EffectDescription> effectDescriptions = new List<EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// Parses the population's descriptor effects into effectDescriptions, and the mapper then
		// renders them into BonusesTable.
		simulationEffectParser.ParseDescriptorEffectProvider(this.GuiPopulation, ref effectDescriptions, null, true, false);
		this.BonusesEffectMapper.LoadEffects(effectDescriptions, true, false, true);
		// The group height is read after the mapper fills the table, so an empty table still gives
		// a 20-unit group.
		this.BonusesGroup.Height = Mathf.Max(this.BonusesTable.Height, 20f);
		// One row per will of the population definition is reserved from WillPrefab before the
		// rows are filled, each one by BindWill.
		this.WillsTable.ReserveChildren(this.GuiPopulation.GuiDefinition.Wills.Length, this.WillPrefab, "Will");
		this.WillsTable.RefreshChildrenArray<PopulationAspirationDefinition>(this.GuiPopulation.GuiDefinition.Wills, new AgeTransform.RefreshTableItem<PopulationAspirationDefinition>(this.BindWill));
		this.WillsGroup.Height = Mathf.Max(this.WillsTable.Height, 20f);
		// The arrangement runs last so that it uses the group heights set just above.
		base.AgeTransform.ArrangeChildren(false);
	}

	public void Unbind()
	{
		this.GuiPopulation = null;
	}

	private void BindWill(AgeTransform tableItem, PopulationAspirationDefinition populationAspirationDefinition, int index)
	{
		AgePrimitiveLabel component = tableItem.GetComponent<AgePrimitiveLabel>();
		// Each will row shows only the localized title of the will's name.
		component.Text = Gui.GetTitle(populationAspirationDefinition.Name);
	}
}
