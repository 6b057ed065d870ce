/*
 * Pairs a target politics with a selected one and reads per-population scores from simulation
 * properties named after the pair.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class GuiPoliticsInfoByPopulation : GuiWrapper
{
	public GuiPoliticsInfoByPopulation(GuiPolitics targetGuiPolitics, GuiPolitics selectedGuiPolitics, List<PopulationStarSystem> systemPopulations, float support) : base(targetGuiPolitics.Name)
	{
		this.TargetGuiPolitics = targetGuiPolitics;
		this.SelectedGuiPolitics = selectedGuiPolitics;
		this.SystemPopulations = systemPopulations;
		this.Support = support;
		// Taken from the player's empire at construction and reused by every score lookup.
		this.DepartmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
	}

	public DepartmentOfTheInterior DepartmentOfTheInterior { get; set; }

	public GuiPolitics SelectedGuiPolitics { get; set; }

	public GuiPolitics TargetGuiPolitics { get; set; }

	public List<PopulationStarSystem> SystemPopulations { get; set; }

	public float Support { get; private set; }

	public override string Title
	{
		get { return TargetGuiPolitics.Title; }
	}

	public float GetScoreForPopulation(string affinity)
	{
		var population = DepartmentOfTheInterior.GetPopulationByAffinity(affinity);
		if (population != null)
		{
			// The property key is the target name, then "To", then the selected name; e.g. "A" and
			// "B" give "AToB". The method returns 0 when no population has that affinity.
			return population.GetPropertyValue(this.TargetGuiPolitics.Name + "To" + this.SelectedGuiPolitics.Name);
		}
		return 0f;
	}
}
