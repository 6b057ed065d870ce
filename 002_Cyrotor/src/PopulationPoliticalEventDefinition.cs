/*
 * Political population event. For each targeted population it yields one
 * PopulationPoliticalScoreEventModifier per politics definition whose multiplier from the chosen
 * politics is positive, with a power of Power times that multiplier. The context overload finds
 * population owners from the raising context according to Scale and walks each owner's populations
 * by affinity; the other overload processes one population directly. All work runs inside
 * iterators, so nothing, including the uniqueness check and the write to the shared context's
 * Population, happens until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class PopulationPoliticalEventDefinition : PopulationEventDefinition
{
    /// <summary>
    /// Created on first read, so the Tags getter never returns null.
    /// </summary>
    private Tags tags;

    /// <summary>
    /// Cache filled by XmlNamedReference.GetInstanceFromXmlReference the first time
    /// PoliticsDefinition is read.
    /// </summary>
    private PoliticsDefinition politicsDefinition;

    [XmlAttribute("Power")]
    public float Power { get; set; }

    /// <summary>
    /// When set, a population that already has an active modifier from a definition with this name
    /// gets no new modifiers.
    /// </summary>
    [DefaultValue(false), XmlAttribute("IsUnique")]
    public bool IsUnique { get; set; }

    [XmlElement("Tags")]
    public Tags Tags
    {
        get
        {
            if (this.tags == null)
            {
                this.tags = new Tags();
            }
            return this.tags;
        }
        set
        {
            this.tags = value;
        }
    }

    /// <summary>
    /// Uses the current empire's senate main politics, but only when no Politics element is given;
    /// an explicit reference always wins.
    /// </summary>
    [XmlAttribute("UseMainPoliticsDefinition"), DefaultValue(false)]
    public bool UseMainPoliticsDefinition { get; set; }

    [XmlElement("Politics"), DefaultValue(null)]
    public XmlNamedReference XmlSerializablePoliticsDefinition { get; set; }

    [XmlIgnore]
    public PoliticsDefinition PoliticsDefinition
    {
        get
        {
            return XmlNamedReference.GetInstanceFromXmlReference<PoliticsDefinition>(this.XmlSerializablePoliticsDefinition, ref this.politicsDefinition);
        }
    }

    public override IEnumerable<PopulationEventModifier> CreatePopulationEventModifiers(PopulationEventRaisingContext populationEventRaisingContext)
    {
        // A null owner, which EnumeratePopulationOwners yields for an unsupported System-scale
        // context, is logged and skipped.
        foreach (IPopulationOwner<Population> populationOwner in EnumeratePopulationOwners(populationEventRaisingContext.Context))
        {
            if (populationOwner == null)
            {
                Game.LogError("IPopulationOwner is null");
            }
            else
            {
                foreach (KeyValuePair<StaticString, Population> pair in populationOwner.PopulationsByAffinity)
                {
                    Population population = pair.Value;
                    foreach (PopulationEventModifier modifier in ProcessPopulation(population, populationEventRaisingContext))
                    {
                        yield return modifier;
                    }
                }
            }
        }
    }

    public override IEnumerable<PopulationEventModifier> CreatePopulationEventModifiers(Population population, PopulationEventRaisingContext populationEventRaisingContext)
    {
        return ProcessPopulation(population, populationEventRaisingContext);
    }

    public override string ToString()
    {
        return string.Concat(new object[]
        {
            this.Name, 
            ": ", 
            this.Power.ToString(0, false, true), 
            " ", 
            this.PoliticsDefinition, 
            " on ", 
            this.Scale.ToString(), 
            " for ", 
            Duration, 
            " turns"
        });
    }

    /// <summary>
    /// Yields nothing when Power is zero or less, or when the population is empty.
    /// </summary>
    private IEnumerable<PopulationEventModifier> ProcessPopulation(Population population, PopulationEventRaisingContext populationEventRaisingContext)
    {
        if (this.Power <= 0f)
        {
            yield break;
        }

        if (population.Count <= 0)
        {
            yield break;
        }

        var departmentOfDomesticAffairs = populationEventRaisingContext.CurrentEmpire.GetAgency<DepartmentOfDomesticAffairs>();
        Game.AssertNotNull(departmentOfDomesticAffairs);

        // Determines the politics definition.
        PoliticsDefinition politicsDefinition;
        if (UseMainPoliticsDefinition && StaticString.IsNullOrEmpty((StaticString)XmlSerializablePoliticsDefinition))
        {
            politicsDefinition = departmentOfDomesticAffairs.Senate.MainPolitics;
        }
        else
        {
            politicsDefinition = PoliticsDefinition;
        }

        // The shared context records the population being processed, and each modifier below gets
        // its own clone of it.
        populationEventRaisingContext.Population = population;

        // The match is on definition name, so any active modifier created from this definition
        // blocks the event, whatever its category.
        if (this.IsUnique)
        {
            for (var i = 0; i < population.ActivePopulationEventModifiers.Count; i++)
            {
                var activePopulationEventModifier = population.ActivePopulationEventModifiers[i];
                if (Name == activePopulationEventModifier.Definition.Name)
                {
                    Game.LogWarning("[PopulationEvent] Population event '{0}' is unique.", Name);
                    yield break;
                }
            }
        }

        var departmentOfTheInterior = populationEventRaisingContext.CurrentEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        // Multipliers are read from the empire-wide population of the same affinity, which is
        // refreshed first so its property values are current.
        var empirePopulation = departmentOfTheInterior.GetPopulationByAffinity(population.Affinity);
        if (empirePopulation == null)
        {
            Game.LogWarning("Population '{0}' does not exist on Empire#{1}", population.Affinity, populationEventRaisingContext.CurrentEmpire.Index);
            yield break;
        }

        var politicsDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
        Game.AssertNotNull(politicsDatabase);

        empirePopulation.Refresh(false);

        // For each politics in the database, reads the multiplier from the chosen politics to it.
        // For example, Power 2 and a multiplier of 0.5 give a modifier with power 1; a multiplier
        // of 0 or less gives none.
        foreach (var otherPoliticsDefinition in politicsDatabase)
        {
            var propertyName = departmentOfDomesticAffairs.GetPoliticsMultiplierPropertyName(politicsDefinition.Name, otherPoliticsDefinition.Name);
            var multiplier = empirePopulation.GetPropertyValue(propertyName);
            if (multiplier > 0)
            {
                // SubCategory is set to this definition's name, and the score modifier passes it
                // to IncrementScoreModifier both when it starts and when it ends.
                yield return new PopulationPoliticalScoreEventModifier(this, population, (PopulationEventRaisingContext)populationEventRaisingContext.Clone(), otherPoliticsDefinition, Duration, Power * multiplier)
                {
                    Category = Category,
                    SubCategory = Name
                };
            }
        }
    }

    /// <summary>
    /// System scale yields one owner. That is an exploited system's mothership (nothing if it has
    /// none), a colonized system itself, the star system of a planet or expedition context, or a
    /// mothership itself; any other context logs an error and yields null.
    /// </summary>
    private IEnumerable<IPopulationOwner<Population>> EnumeratePopulationOwners(IGameEntity context)
    {
        if (this.Scale == PopulationEventScale.System)
        {
            IPopulationOwner<Population> populationOwner = null;
            if (context is ExploitedStarSystem)
            {
                populationOwner = ((context as ExploitedStarSystem)).Mothership;
                if (populationOwner == null)
                {
                    yield break;
                }
            }
            else if (context is ColonizedStarSystem)
            {
                populationOwner = (context as ColonizedStarSystem);
            }
            else if (context is ColonizedPlanet)
            {
                populationOwner = (context as ColonizedPlanet).ColonizedStarSystem;
            }
            else if (context is Mothership)
            {
                populationOwner = (context as Mothership);
            }
            else if (context is PlanetCuriosityExpeditionContext)
            {
                populationOwner = (context as PlanetCuriosityExpeditionContext).ColonizedStarSystem;
            }
            else
            {
                Game.LogError("Passed '{0}' as context for '{1}', whose scale is System", context, this.Name);
            }

            Game.AssertNotNull(populationOwner);
            yield return populationOwner;
        }
        else if (this.Scale == PopulationEventScale.Empire)
        {
            // Empire scale finds the owning empire from a system, a mothership, a fleet or the
            // empire itself, then yields every council owner of its domestic affairs department.
            // An empire without that department yields nothing.
            Empire empire = null;
            if (context is ColonizedStarSystem)
            {
                empire = (context as ColonizedStarSystem).Empire;
            }
            else if (context is Mothership)
            {
                empire = (context as Mothership).Empire;
            }
            else if (context is Empire)
            {
                empire = (context as Empire);
            }
            else if (context is Fleet)
            {
                empire = (context as Fleet).Empire;
            }
            else
            {
                Game.LogError("Passed '{0}' as context for '{1}', whose scale is Empire", context, this.Name);
            }

            if (empire == null)
            {
                Game.LogWarning("Could not retrieve {0} #{1}'s empire", context.GetType(), context.GUID);
                yield break;
            }

            var departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
            if (departmentOfDomesticAffairs != null)
            {
                foreach (var councilOwner in departmentOfDomesticAffairs.CouncilOwners)
                {
                    yield return councilOwner;
                }
            }
        }
    }
}
