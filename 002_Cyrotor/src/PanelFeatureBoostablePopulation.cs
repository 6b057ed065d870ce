/*
 * Lists the symbols of the player's populations that the target's luxury booster can boost. The
 * panel hides when the target has no booster name, when the population service is missing, or when
 * the player's empire does not yet know the luxury. Otherwise the service supplies the population
 * affinities linked to the luxury, and a symbol is appended for each one the empire has and can
 * boost.
 */
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PanelFeatureBoostablePopulation : GuiPanelFeature
{
	public AgePrimitiveLabel PopulationListLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IBoosterProvider boosterProvider = target as IBoosterProvider;
		if (boosterProvider == null || StaticString.IsNullOrEmpty(boosterProvider.BoosterName))
		{
			base.AgeTransform.Visible = false;
			return;
		}
		IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
		if (populationsManagementService == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.PopulationListLabel.Text = string.Empty;
		MajorEmpire majorEmpire = Gui.PlayerEmpire as MajorEmpire;
		// The interior department maps each affinity to the empire's own Population object in the
		// loop below.
		DepartmentOfTheInterior departmentOfTheInterior = majorEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull<DepartmentOfTheInterior>(departmentOfTheInterior);
		// Luxuries below the Known state list no populations.
		if (majorEmpire.GetLuxuryState(boosterProvider.BoosterName) < LuxuryState.Known)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		StaticString[] populationAffinities = populationsManagementService.FindPopulationFromLuxury(boosterProvider.BoosterName).ToArray();
		for (int i = 0; i < populationAffinities.Length; i++)
		{
			StaticString populationAffinity = populationAffinities[i];
			Population populationByAffinity = departmentOfTheInterior.GetPopulationByAffinity(populationAffinity);
			// Affinities the empire has no population for, or whose population cannot be boosted,
			// add nothing.
			if (populationByAffinity != null && populationByAffinity.CanBeBoosted)
			{
				GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(populationAffinity);
				AgePrimitiveLabel populationListLabel = this.PopulationListLabel;
				// Each symbol is prefixed with a space, so two matches give " X Y" with a leading
				// space.
				populationListLabel.Text = populationListLabel.Text + " " + guiPopulationDefinition.SymbolString;
			}
		}
		// Visible only if at least one symbol was appended.
		base.AgeTransform.Visible = !string.IsNullOrEmpty(this.PopulationListLabel.Text);
	}
}
