/*
 * Defines a stackable star system improvement that names a population source and a population
 * destination in XML attributes, each with a heuristic, plus a count and flags. GetPopulations
 * resolves a population name to affinities of a population owner and yields the matching
 * populations. It can also create missing populations through the empire's
 * DepartmentOfTheInterior. ChoosePopulation then picks one population from such a sequence using
 * the heuristic. Fast forwarding is always disallowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;

public class StarSystemPopulationTransformImprovementDefinition : StarSystemImprovementDefinition
{
	public StarSystemPopulationTransformImprovementDefinition()
	{
		base.Category = StarSystemPopulationTransformImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = StarSystemPopulationTransformImprovementDefinition.ReadOnlyDefaultClass;
		this.Stackable = true;
		// XmlSerializer uses DefaultValue only to skip writing values and does not apply it on
		// reading. Setting the count to 1 here is what gives a missing attribute the value 1.
		this.PopulationToTransformCount = 1;
	}
	public override bool CanBeFastForwarded
	{
		get
		{
			return false;
		}
	}
	[DefaultValue(null)]
	[XmlAttribute("PopulationSource")]
	public string PopulationSource { get; set; }
	[DefaultValue(StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic.LowestCount)]
	[XmlAttribute("PopulationSourceHeuristic")]
	public StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic PopulationSourceHeuristic { get; set; }
	[DefaultValue(null)]
	[XmlAttribute("PopulationDestination")]
	public string PopulationDestination { get; set; }
	[DefaultValue(StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic.LowestCount)]
	[XmlAttribute("PopulationDestinationHeuristic")]
	public StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic PopulationDestinationHeuristic { get; set; }
	[DefaultValue(1)]
	[XmlAttribute("PopulationToTransformCount")]
	public int PopulationToTransformCount { get; set; }
	[DefaultValue(false)]
	[XmlAttribute("CreateIfNotAvailable")]
	public bool CreateIfNotAvailable { get; set; }
	[DefaultValue(false)]
	[XmlAttribute("IgnoreInvinciblePopulation")]
	public bool IgnoreInvinciblePopulation { get; set; }
	/// <summary>
	/// Empty or null names yield nothing. Major maps to the faction's major affinity, and Minor
	/// maps to every owned affinity except that one. A name starting with Affinity is taken as an
	/// affinity itself. Any other name matches owned populations whose tags contain it. As an
	/// iterator, this runs, including any creation, only when enumerated.
	/// </summary>
	public static IEnumerable<Population> GetPopulations(StaticString populationName, IPopulationOwner<Population> populationOwner, Empire empire, bool ignoreEmptyPopulation = true, bool createIfNotAvailable = false, bool ignoreInvinciblePopulation = false)
	{
		List<StaticString> populationAffinities = new List<StaticString>();
		if (populationName == StaticString.Empty || populationName == null)
		{
			yield break;
		}
		if (populationName == StarSystemPopulationTransformImprovementDefinition.PopulationMajor)
		{
			populationAffinities.Add(empire.Faction.MajorPopulationAffinity.Affinity);
		}
		else if (populationName == StarSystemPopulationTransformImprovementDefinition.PopulationMinor)
		{
			foreach (KeyValuePair<StaticString, Population> pair in populationOwner.PopulationsByAffinity)
			{
				if (pair.Key != empire.Faction.MajorPopulationAffinity.Affinity)
				{
					populationAffinities.Add(pair.Key);
				}
			}
		}
		else if (populationName.ToString().StartsWith("Affinity"))
		{
			populationAffinities.Add(populationName);
		}
		else
		{
			foreach (KeyValuePair<StaticString, Population> affinityPopulation in populationOwner.PopulationsByAffinity)
			{
				if (affinityPopulation.Value.GetTags().Contains(populationName))
				{
					populationAffinities.Add(affinityPopulation.Key);
				}
			}
		}
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		for (int i = 0; i < populationAffinities.Count; i++)
		{
			Population population = populationOwner.GetPopulationByAffinity(populationAffinities[i]);
			// Invincible populations are skipped unless ignoreInvinciblePopulation is set. A null
			// population passes this check so that it can still be created.
			if (ignoreInvinciblePopulation || population == null || !population.PopulationDefinition.IsInvincible)
			{
				// A created population still goes through the Count check below. It is yielded
				// only if its Count is nonzero or ignoreEmptyPopulation is false.
				if (population == null && createIfNotAvailable)
				{
					population = departmentOfTheInterior.CreatePopulation(populationAffinities[i]);
				}
				if (population != null)
				{
					if (population.Count != 0 || !ignoreEmptyPopulation)
					{
						yield return population;
					}
				}
			}
		}
		yield break;
	}
	public static Population ChoosePopulation(IEnumerable<Population> populations, StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic heuristic)
	{
		// Returns null for a null or empty sequence. Any heuristic other than LowestCount throws
		// NotImplementedException before enumeration starts.
		if (populations == null)
		{
			return null;
		}
		if (heuristic != StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic.LowestCount)
		{
			throw new NotImplementedException(string.Format("Heuristic '{0}' is not implemented", heuristic.ToString()));
		}
		Population population = null;
		foreach (Population candidate in populations)
		{
			// The lowest Count wins, and a tie goes to the lower PopulationScoreStock. When both
			// are equal, the earlier population stays. Example: counts 3, 1, 1 with scores 5, 4, 2
			// pick the third population.
			if (population == null || candidate.Count < population.Count)
			{
				population = candidate;
			}
			else if (candidate.Count == population.Count && candidate.SimulationObject.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock) < population.SimulationObject.GetPropertyValue(SimulationProperties.Population.PopulationScoreStock))
			{
				population = candidate;
			}
		}
		return population;
	}
	public static readonly string ReadOnlyCategory = "CategoryStarSystemPopulationTransformImprovement";
	public static readonly string ReadOnlyDefaultClass = "ClassPlanet";
	internal static readonly StaticString PopulationMajor = "Major";
	internal static readonly StaticString PopulationMinor = "Minor";
	public enum PopulationChangeHeuristic
	{
		LowestCount
	}
}
