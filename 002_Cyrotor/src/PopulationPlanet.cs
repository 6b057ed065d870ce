/*
 * Planet-level population that names its simulation object after its Affinity and refreshes active
 * aspirations after the base build. Its count lives in the PopulationCount base value.
 * AddPopulation and RemovePopulation rewrite that value from the current Count and then refresh.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class PopulationPlanet : Population
{
	public static readonly StaticString SimulationClass = new StaticString("ClassPopulationPlanet");

	public PopulationPlanet(ColonizedPlanet colonizedPlanet, PopulationDefinition populationDefinition, bool doBind = true):base(colonizedPlanet, populationDefinition, doBind)
	{
	}

	/// <summary>
	/// Only the source's PopulationDefinition is reused; the new population is built and bound for
	/// the given planet.
	/// </summary>
	public PopulationPlanet(ColonizedPlanet colonizedPlanet, IPopulation source):this(colonizedPlanet, source.PopulationDefinition, true)
	{
	}

	protected PopulationPlanet()
	{
    }


    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

	public override StaticString DefaultSimulationClass
	{
		get
		{
			return PopulationPlanet.SimulationClass;
		}
	}

	public void AddPopulation(int populationToAddCount)
	{
		// A zero change returns early and skips both the property write and the refresh.
		if (populationToAddCount == 0)
		{
			return;
		}
		// The new base value is Count plus the delta, so a Count of 5 with 3 added becomes 8.0.
		this.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, (float)(this.Count + populationToAddCount));
		this.Refresh(false);
	}

	public void RemovePopulation(int populationToRemoveCount)
	{
		if (populationToRemoveCount == 0)
		{
			return;
		}
		// Subtracts the delta from the current Count, so 8 with 3 removed gives 5.0.
		this.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, (float)(this.Count - populationToRemoveCount));
		this.Refresh(false);
	}

	protected override void Dispose(bool disposing)
	{
		if (!this.disposed && disposing) {
		}
		base.Dispose(disposing);
	}

	protected override void CreateSimulationObject()
	{
        this.SimulationObject = new SimulationObject("PopulationPlanet" + this.Affinity);
    }

	protected override void BuildSimulationObject(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
	{
        base.BuildSimulationObject(parentObject, populationDefinition, doBind);
        this.RefreshActiveAspirations();
    }

}
