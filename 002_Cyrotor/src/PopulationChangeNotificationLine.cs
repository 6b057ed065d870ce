/*
 * Shows one population change notification row for a star system. Bind only stores the system, the
 * population definition and the client, and RefreshContent renders them. The row stays hidden
 * while either the system or the population is null. ShowTooltipReason sets the reason tooltip
 * from the modifier with the largest value on the system's growth upkeep property.
 */
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class PopulationChangeNotificationLine : GuiBehaviour
{
	public AgePrimitiveLabel SystemName;

	public AgePrimitiveLabel PopulationName;

	public AgePrimitiveLabel PopulationNb;

	public AgeTooltip TooltipReason;

	private ColonizedStarSystem colonizedStarSystem;

	private GuiPopulationDefinition guiPopulation;

	private bool isNotifPopLost;

	private GameObject Client
	{
		get;
		set;
	}

	public void RefreshContent()
	{
		// Unbind clears these fields, so a refresh after Unbind hides the row.
		if (this.colonizedStarSystem == null || this.guiPopulation == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		base.AgeTransform.Visible = true;
		this.SystemName.Text = this.colonizedStarSystem.LocalizedName;
		this.PopulationName.Text = this.guiPopulation.GetFullTitle(true, true);
		// The text shows the current count over the maximum, for example "3 / 8".
		this.PopulationNb.Text = this.colonizedStarSystem.PopulationCount + " / " + this.colonizedStarSystem.MaximumPopulationCount;
	}

	public void Bind(ColonizedStarSystem colonizedStarSystem, string populationAffinity, GameObject client, bool isPopLost)
	{
		this.colonizedStarSystem = colonizedStarSystem;
		this.guiPopulation = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationAffinity);
		this.Client = client;
		this.isNotifPopLost = isPopLost;
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
		this.colonizedStarSystem = null;
		this.guiPopulation = null;
		this.Client = null;
	}

	private void OnSelectSystemCb()
	{
		this.Client.SendMessage("OnSelectSystemCb", this.colonizedStarSystem);
	}

	private void ShowTooltipReason()
	{
		SimulationProperty property = this.colonizedStarSystem.SimulationObject.GetProperty(SimulationProperties.StarSystem.SystemGrowthUpkeep);
		SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(-1);
		SimulationModifierDescriptor simulationModifierDescriptor = null;
		// This keeps the descriptor with the highest computed value. The first provider is the
		// starting point, and a later one replaces it only when strictly greater, so ties keep the
		// earlier provider.
		for (int i = 0; i < property.ModifierProviders.Count; i++)
		{
			if (simulationModifierDescriptor == null)
			{
				simulationModifierDescriptor = property.ModifierProviders.Data[0].ModifierDescriptor;
			}
			if (property.ModifierProviders.Data[i].ModifierDescriptor.ComputeValue(this.colonizedStarSystem, this.colonizedStarSystem, context) > simulationModifierDescriptor.ComputeValue(this.colonizedStarSystem, this.colonizedStarSystem, context))
			{
				simulationModifierDescriptor = property.ModifierProviders.Data[i].ModifierDescriptor;
			}
		}
		// The chosen descriptor's TooltipOverride is used as the localization key, with no
		// arguments.
		this.TooltipReason.Content = Gui.Localize(simulationModifierDescriptor.TooltipOverride, new object[0]);
	}
}
