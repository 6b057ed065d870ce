/*
 * Represents a boost on one empire's population of a given affinity, stored as empire index,
 * population name and remaining turns so it can be serialized. Constructing it with values applies
 * the boost at once by adding the PopulationGrowthScoreBoosted descriptor to that population.
 * RemoveEffects takes that descriptor off by name. Both methods find the empire through the game
 * service and refresh it after the change. Nothing here counts down RemainingTurns.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;

public class PopulationBoost : ISerializable
{
	public PopulationBoost(int empireIndex, StaticString populationName, int turns)
	{
		this.EmpireIndex = empireIndex;
		this.PopulationName = populationName;
		this.RemainingTurns = turns;
		this.ApplyEffects();
	}

	/// <summary>
	/// Leaves all properties at defaults and applies nothing; after SerializeAttributes fills them,
	/// ApplyEffects has to be called for the boost to take hold.
	/// </summary>
	protected PopulationBoost()
	{
	}

	/// <summary>
	/// Each property is assigned whatever the serializer returns for its attribute name, given the
	/// current value.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
		this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
		this.PopulationName = serializer.SerializeAttribute<StaticString>("PopulationName", this.PopulationName);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public int RemainingTurns { get; set; }

	public int EmpireIndex { get; private set; }

	public StaticString PopulationName { get; private set; }

	public void ApplyEffects()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		Game.Assert(this.EmpireIndex < game.Empires.Length);
		Empire empire = game.Empires[this.EmpireIndex];
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		// A missing interior department, population or descriptor is logged and leaves the empire
		// unchanged.
		if (departmentOfTheInterior == null)
		{
			Game.LogError("Tried to apply a PopulationBoost on an empire without a DepartmentOfTheInterior. This should not happen.", new object[0]);
			return;
		}
		Population population;
		if (!departmentOfTheInterior.PopulationsByAffinity.TryGetValue(this.PopulationName, out population))
		{
			Game.LogError("{0} does not have a population '{1}' on the empire", new object[]
			{
				empire,
				this.PopulationName
			});
			return;
		}
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		SimulationDescriptor descriptor;
		if (!database.TryGetValue(PopulationBoost.DescriptorName, out descriptor))
		{
			Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
			{
				PopulationBoost.DescriptorName
			});
			return;
		}
		population.AddDescriptor(descriptor, false);
		empire.Refresh(false);
	}

	public void RemoveEffects()
	{
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		Game.Assert(this.EmpireIndex < game.Empires.Length);
		Empire empire = game.Empires[this.EmpireIndex];
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		// Unlike ApplyEffects, a missing department is asserted rather than logged, and a missing
		// population returns silently.
		Game.AssertNotNull(departmentOfTheInterior);
		Population population;
		if (!departmentOfTheInterior.PopulationsByAffinity.TryGetValue(this.PopulationName, out population))
		{
			return;
		}
		population.RemoveDescriptorByName(PopulationBoost.DescriptorName);
		empire.Refresh(false);
	}

	private static readonly StaticString DescriptorName = new StaticString("PopulationGrowthScoreBoosted");
}
