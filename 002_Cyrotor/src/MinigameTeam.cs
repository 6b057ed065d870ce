/*
 * Represents a minigame team: its name, score, member empires, and the GUIDs of balancing fleets
 * spawned for it. Membership is serialized as empire indexes. SetEmpires fills both the indexes
 * and the resolved empires, while after loading, LoadGame resolves the indexes against the game
 * and records the minigame. On the server, ServerSpawnBalancingFleets evaluates the definition's
 * formula to get a fleet count and gathers candidate nodes around the team's empires. It then
 * posts one create-fleet order per generated GUID, picking template and node with generators
 * seeded from the GUID and galaxy seed.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.AI.Decision;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Utilities;

#endregion

public class MinigameTeam : ISerializable
{
	#region Constructors and Finalizers

	public MinigameTeam(MinigameDefinition.Team definition)
	{
		this.Name = definition.Name;
	}

	protected MinigameTeam()
	{
	}

	#endregion

	#region Public Properties

	public StaticString Name { get; private set; }

	public int Score { get; set; }

	public ReadOnlyCollection<Empire> Empires
	{
		// The wrapper is created once and stays a live view of the empires list, so later
		// additions show through it.
		get { return this.readOnlyEmpires ?? (this.readOnlyEmpires = this.empires.AsReadOnly()); }
	}

	public List<GameEntityGUID> BalancingFleetGUIDs { get; set; }

	#endregion

	#region Public Methods and Operators

	/// <summary>
	/// This needs empireIndexes already restored by SerializeElements. Empires are appended without
	/// clearing, and minigame must be set before GetPotentialSpawnPositions runs.
	/// </summary>
	public void LoadGame(Game game, Minigame minigame)
	{
		for (int i = 0; i < this.empireIndexes.Count; i++)
		{
			this.empires.Add(game.Empires[this.empireIndexes[i]]);
		}
		this.minigame = minigame;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Each value is assigned from what the serializer returns, so the same call covers both
		// writing and reading.
		this.Name = serializer.SerializeAttribute("Name", this.Name);
		this.Score = serializer.SerializeAttribute("Score", this.Score);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.empireIndexes = serializer.SerializeElement("EmpireIndexes", this.empireIndexes);
		this.BalancingFleetGUIDs = serializer.SerializeElement("BalancingFleetGUIDs", this.BalancingFleetGUIDs);
	}

	public void SetEmpires(int[] empireIndexes)
	{
		// Both lists are cleared and rebuilt in step, so the serialized indexes match the resolved
		// empires.
		this.empires.Clear();
		this.empireIndexes.Clear();
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		for (int i = 0; i < empireIndexes.Length; i++)
		{
			this.empireIndexes.Add(empireIndexes[i]);
			this.empires.Add(game.Empires[empireIndexes[i]]);
		}
	}

	/// <summary>
	/// empireIndexes is kept, so LoadGame can resolve the same empires again.
	/// </summary>
	public void Release()
	{
		this.empires.Clear();
		this.minigame = null;
	}

	public void ServerSpawnBalancingFleets(PlayerController serverPlayerController, int enemyCount, MinigameDefinition.Team teamDefinition, GameEntityGUID minigameGUID, ref Dictionary<GameEntityGUID, GalaxyPosition> fleetPositions)
	{
		Game.AssertNotNull(teamDefinition);
		// The caller's dictionary is filled in place and the GUID list replaced, so both are empty
		// when no fleets are spawned.
		fleetPositions.Clear();
		this.BalancingFleetGUIDs = new List<GameEntityGUID>();
		int balancingFleetsToCreateCount = this.GetBalancingFleetsCount(enemyCount, teamDefinition);
		if (balancingFleetsToCreateCount <= 0)
		{
			return;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		GameEntityGUID[] balancingFleetsGUID = gameEntityRepositoryService.GenerateGUID(balancingFleetsToCreateCount);
		this.BalancingFleetGUIDs.AddRange(balancingFleetsGUID);
		IGameService gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		Game game = gameService.Game as Game;
		Game.AssertNotNull(game);
		// Fleets are created for the first lesser empire found; if there is none, empire index 0
		// is used.
		int empireIndex = 0;
		foreach (LesserEmpire lesserEmpire in game.EnumerableLesserEmpires)
		{
			empireIndex = lesserEmpire.Index;
			break;
		}
		// Twice as many nodes as fleets are requested before falling back to the whole galaxy.
		List<GameNode> potentialSpawnPositions = this.GetPotentialSpawnPositions(balancingFleetsGUID.Length * 2);
		if (potentialSpawnPositions.Count == 0)
		{
			Game.LogError("Could not find suitable spawn positions for balancing fleets");
			// The generated GUIDs are dropped so BalancingFleetGUIDs lists no fleets that were
			// never ordered.
			this.BalancingFleetGUIDs.Clear();
			return;
		}
		Dictionary<StaticString, int> shipAmountsPerType = new Dictionary<StaticString, int>(balancingFleetsToCreateCount);
		for (int i = 0; i < balancingFleetsGUID.Length; i++)
		{
			GameEntityGUID fleetGUID = balancingFleetsGUID[i];
			// The seed is fleetGUID plus the galaxy seed, cast to int; the spawn-node pick below
			// uses that same seed value.
			DroppableFleet droppableFleet = this.GetRandomDroppableFleet((int)((ulong)fleetGUID + game.Galaxy.Seed), teamDefinition.BalancingFleets);
			shipAmountsPerType.Clear();
			droppableFleet.BuildShipAmountsByName(shipAmountsPerType);
			GameNode node = this.GetRandomSpawnPosition((int)((ulong)fleetGUID + game.Galaxy.Seed), potentialSpawnPositions);
			fleetPositions[fleetGUID] = node.GalaxyPosition;
			OrderCreateFleetFromShipDesignName order = new OrderCreateFleetFromShipDesignName(empireIndex, node.NodePosition, shipAmountsPerType, (ulong)fleetGUID, droppableFleet.HeroDefinitionName, (ulong)minigameGUID, this.Name);
			serverPlayerController.PostOrder(order);
		}
	}

	/// <summary>
	/// Produces output like "Alpha: 2, 5, 7", or just the name and colon when the team has no
	/// empires.
	/// </summary>
	public override string ToString()
	{
		StringBuilder result = new StringBuilder();
		result.AppendFormat("{0}: ", this.Name);
		if (this.empireIndexes.Count > 0)
		{
			result.Append(this.empireIndexes[0]);
			for (int i = 1; i < this.empireIndexes.Count; i++)
			{
				result.AppendFormat(", {0}", this.empireIndexes[i]);
			}
		}
		return result.ToString();
	}

	#endregion

	#region Methods

	/// <summary>
	/// Returns 0 after logging if the formula cannot be tokenized or evaluated.
	/// </summary>
	private int GetBalancingFleetsCount(int enemyCount, MinigameDefinition.Team teamDefinition)
	{
		object[] formulaTokens;
		try
		{
			formulaTokens = Interpreter.TokenizeToReversePolishNotation(teamDefinition.BalancingFleetCountFormula);
		}
		catch (Exception exception)
		{
			Game.LogException(exception);
			return 0;
		}

		// The interpreter context is static and shared by every team, so it is locked, cleared and
		// refilled for each evaluation.
		lock (interpreterContext)
		{
			interpreterContext.Clear();
			interpreterContext.Register("EmpiresCount", this.empires.Count);
			interpreterContext.Register("EnemyEmpiresCount", enemyCount);
			bool isOnlyAI = false;
			for (int index = 0; index < this.empires.Count; index++)
			{
				if (this.empires[index].IsControlledByAI == false)
				{
					isOnlyAI = true;
					break;
				}
			}
			// IsOnlyAI is registered as 1 when every empire is AI-controlled (or the team is
			// empty), and 0 as soon as one is not.
			interpreterContext.Register("IsOnlyAI", isOnlyAI ? 0 : 1);

			try
			{
				float result = (float)Interpreter.Execute(formulaTokens, interpreterContext);
				// Math.Round uses banker's rounding, so 2.5 gives 2 and 3.5 gives 4; a result of 0
				// or below makes the caller spawn nothing.
				return (int)Math.Round((double)result);
			}
			catch (Exception exception)
			{
				Game.LogException(exception);
				return 0;
			}
		}
	}

	private DroppableFleet GetRandomDroppableFleet(int index, DroppableFleet[] candidates)
	{
		// A fresh generator is seeded from index on each call, so the pick depends only on index
		// and the candidate count.
		Cyrotor.Utilities.Random randomGenerator = new Cyrotor.Utilities.Random(index);
		return candidates[randomGenerator.Next(candidates.Length - 1)];
	}

	private GameNode GetRandomSpawnPosition(int index, List<GameNode> candidates)
	{
		Cyrotor.Utilities.Random randomGenerator = new Cyrotor.Utilities.Random(index);
		return candidates[randomGenerator.Next(candidates.Count - 1)];
	}

	private List<GameNode> GetPotentialSpawnPositions(int minimum)
	{
		List<GameNode> potentialSpawnPositions = new List<GameNode>();
		// This gathers each member empire's colonized systems and their neighbours, skipping
		// empires without the agency. A node reached more than once is listed more than once,
		// which weights the random pick toward it.
		for (int empireIndex = 0; empireIndex < this.empires.Count; empireIndex++)
		{
			DepartmentOfTheInterior doti = this.empires[empireIndex].GetAgency<DepartmentOfTheInterior>();
			if (doti == null)
			{
				continue;
			}
			foreach (ColonizedStarSystem colonizedStarSystem in doti.AllColonizedStarSystems)
			{
				potentialSpawnPositions.Add(colonizedStarSystem.Node);
				foreach (GameNode neighbour in colonizedStarSystem.Node.GetNeighbours(true, this.empires[empireIndex].Index))
				{
					potentialSpawnPositions.Add(neighbour);
				}
			}
		}
		// With too few candidates, every galaxy node not invisible to any team empire is appended
		// to those already found.
		if (potentialSpawnPositions.Count < minimum)
		{
			IGameService gameService = Services.GetService<IGameService>();
			Game.AssertNotNull(gameService);
			Game game = gameService.Game as Game;
			Game.AssertNotNull(game);
			Galaxy galaxy = game.Galaxy;
			Game.AssertNotNull(galaxy);
			for (int nodeIndex = 0; nodeIndex < galaxy.GameNodes.Length; nodeIndex++)
			{
				GameNode gameNode = galaxy.GameNodes[nodeIndex];
				Game.AssertNotNull(gameNode);
				if (this.empires.Exists(empire => gameNode.Visibility.IsInvisible(empire)))
				{
					continue;
				}
				potentialSpawnPositions.Add(gameNode);
			}
		}
		// Objective nodes are removed last, so the result can hold fewer than minimum nodes, or
		// none.
		for (int objectiveIndex = 0; objectiveIndex < this.minigame.Objectives.Length; objectiveIndex++)
		{
			MinigameObjective objective = this.minigame.Objectives[objectiveIndex];
			potentialSpawnPositions.RemoveAll(node => EqualityComparer<GameNode>.Default.Equals(node, objective.GameNode));
		}
		return potentialSpawnPositions;
	}

	#endregion

	#region Static Fields

	private static InterpreterContext interpreterContext = new InterpreterContext();

	#endregion

	#region Fields

	private readonly List<Empire> empires = new List<Empire>();

	private List<int> empireIndexes = new List<int>();

	private Minigame minigame;

	private ReadOnlyCollection<Empire> readOnlyEmpires;

	#endregion
}
