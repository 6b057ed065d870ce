/*
 * Concrete modifier that adds Power to one politics' score on a star-system population while it is
 * active and subtracts the same amount when it ends. OnStart creates the active politics entry if
 * the population lacks one; OnEnd subtracts only if the entry still exists. Power and the politics
 * definition are saved with the base state, the definition by database name.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class PopulationPoliticalScoreEventModifier : PopulationEventModifier
{
    public PopulationPoliticalScoreEventModifier()
    {
    }

    public PopulationPoliticalScoreEventModifier(PopulationPoliticalEventDefinition definition, Population population, PopulationEventRaisingContext raisingContext, PoliticsDefinition politicsDefinition, int duration, float power)
        : base(definition, population, raisingContext, duration)
    {
        this.Power = power;
        this.PoliticsDefinition = politicsDefinition;
    }

    public float Power { get; private set; }

    /// <summary>
    /// Power scaled by population size: for example, 1.5 with a Count of 4 gives 6. It returns 0
    /// with a warning when Population is null, as it is after Release.
    /// </summary>
    public float PowerAccordingToPopulation
    {
        get
        {
            if (Population == null)
            {
                Game.LogWarning("PopulationPoliticalScoreEventModifier as a null population.");
                return 0f;
            }

            return this.Power * this.Population.Count;
        }
    }
    
    public PoliticsDefinition PoliticsDefinition { get; private set; }

    /// <summary>
    /// Requires a PopulationStarSystem population. base.OnStart runs first, so the modifier is
    /// registered before the score changes.
    /// </summary>
    public override void OnStart()
    {
        base.OnStart();

        var populationStarSystem = this.Population as PopulationStarSystem;
        Game.AssertNotNull(populationStarSystem);

        PopulationActivePolitics activePolitics;
        if (populationStarSystem.TryGetActivePolitics(PoliticsDefinition.Name, out activePolitics) == false)
        {
            activePolitics = populationStarSystem.AddActivePolitics(PoliticsDefinition);
        }

        Game.AssertNotNull(activePolitics);
        // Adds this modifier's power under its SubCategory and Category, with true as the last
        // argument on start.
        activePolitics.IncrementScoreModifier(SubCategory, Category, Power, true);
    }

    /// <summary>
    /// Must subtract before calling base.OnEnd, because Release clears Population and the
    /// star-system lookup would then fail. noDecay is forwarded to both the score change and the
    /// base.
    /// </summary>
    public override void OnEnd(bool noDecay = false)
    {
        var populationStarSystem = this.Population as PopulationStarSystem;
        Game.AssertNotNull(populationStarSystem);

        PopulationActivePolitics activePolitics;
        if (populationStarSystem.TryGetActivePolitics(PoliticsDefinition.Name, out activePolitics))
        {
            activePolitics.IncrementScoreModifier(SubCategory, Category, -Power, noDecay);
        }

        base.OnEnd(noDecay);
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.Power = serializer.SerializeAttribute<float>("Power", this.Power);
    }

    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        
        this.PoliticsDefinition = (PoliticsDefinition)serializer.SerializeElement<DatabaseElementSerializer<PoliticsDefinition>>("PoliticsDefinition", new Cyrotor.Serialization.DatabaseElementSerializer<PoliticsDefinition>(this.PoliticsDefinition, Databases.GetDatabase<PoliticsDefinition>(false)));
    }

    /// <summary>
    /// Ties on every base key are broken by Power and then by population-scaled power, both in
    /// descending order. Against a modifier of another type, this one sorts after.
    /// </summary>
    public override int CompareTo(PopulationEventModifier other)
    {
        int delta = base.CompareTo(other);
        if (delta != 0)
        {
            return delta;
        }

        var populationPoliticalScoreEventModifier = other as PopulationPoliticalScoreEventModifier;
        if (populationPoliticalScoreEventModifier == null)
        {
            return 1;
        }

        delta = populationPoliticalScoreEventModifier.Power.CompareTo(Power);
        if (delta != 0)
        {
            return delta;
        }

        delta = populationPoliticalScoreEventModifier.PowerAccordingToPopulation.CompareTo(PowerAccordingToPopulation);
        if (delta != 0)
        {
            return delta;
        }

        return 0;
    }
}
