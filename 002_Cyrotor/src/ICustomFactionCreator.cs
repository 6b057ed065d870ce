/*
 * Custom faction editor that tracks faction and population point pools with their spent amounts,
 * plus remaining and maximum trait counts. It raises events when the name, affinity, visual
 * affinity or traits change, and when faction or population points are spent. The Notify methods
 * take each kind of edit; the custom population, initial government and initial planet
 * notifications have no same-named event here.
 */
using System;
using System.Collections.Generic;

public interface ICustomFactionCreator
{
	event Action<string> LocalizedNameChanged;
	event Action<FactionAffinity> AffinityChanged;
	event Action<PopulationDefinition, FactionAffinityMapping> VisualAffinityChanged;
	event Action<List<FactionTrait>> TraitsChanged;
	event Action<int> FactionPointsSpent;
	event Action<int> PopulationPointsSpent;
	int SpentFactionPoints { get; }
	int TotalFactionPointsPool { get; }
	int RemainingFactionTraitsCount { get; }
	int MaxFactionTraitsCount { get; }
	int SpentPopulationPoints { get; }
	int TotalPopulationPointsPool { get; }
	/// <summary>
	/// Both name validators return a bool, and the ref error string lets them hand back a message
	/// alongside it; the caller supplies the separator char.
	/// </summary>
	bool IsValidFactionLocalizedName(string name, ref string error, char separator);
	bool IsValidPopulationLocalizedName(string name, ref string error, char separator);
	void NotifyLocalizedNameChanged(string newName);
	void NotifyAffinityChanged(FactionAffinity newAffinity);
	void NotifyVisualAffinityChanged(PopulationDefinition populationModel, FactionAffinityMapping affinityMapping);
	void NotifyCustomPopulationChanged();
	void NotifyInitialGovernmentChanged(GovernmentDefinition government);
	void NotifyInitialPlanetChanged();
	void NotifyTraitsChanged(List<FactionTrait> traits);
}
