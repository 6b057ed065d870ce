/*
 * Validates server-side orders before they run, and writes generated values such as GUIDs and
 * arena names back into the order. The two encounter preprocessors use the game entity repository
 * to look up the attacker, defender and orbit by GUID. They check each entity's type, destruction
 * state and emptiness, choose an arena through SelectArena, and register a new ServerEncounter in
 * this server's own encounter repository. CreateEncounterPreprocessor also builds each side's
 * contenders from the fleets docked at the orbit and posts a join order to the new encounter. Each
 * preprocessor logs the first failed check and returns false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable {
	/// <summary>
	/// Runs the same checks in the same order as CreateEncounterPreprocessor, but it only registers
	/// an empty ServerEncounter. It builds no contender setups and posts no join order.
	/// </summary>
	private bool CreateAndInitEncounterPreprocessor(OrderCreateAndInitEncounter order) {
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The game entity repository cannot be found", new object[0]);
			
			return false;
		}
		
		// All three GUIDs are checked for validity before any repository lookup, so a malformed
		// order fails without touching the repository.
		if (!order.AttackerGUID.IsValid)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The attacker GUID is not valid", new object[0]);
			
			return false;
		}
		
		if (!order.DefenderGUID.IsValid)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The defender GUID is not valid", new object[0]);
			
			return false;
		}
		
		if (!order.OrbitGUID.IsValid)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The orbit GUID is not valid", new object[0]);
			
			return false;
		}
		
		IGameEntity item = null;
		if (!gameEntityRepositoryService.TryGetValue(order.AttackerGUID, out item))
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The attacking game entity with GUID {0} is not registered", new object[] { order.AttackerGUID });
			
			return false;
		}
		
		IGameEntity defenderEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.DefenderGUID, out defenderEntity))
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The defending game entity with GUID {0} is not registered", new object[] { order.DefenderGUID });
			
			return false;
		}
		
		IGameEntity orbitEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.OrbitGUID, out orbitEntity))
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The orbit game entity with GUID {0} is not registered", new object[] { order.OrbitGUID });
			
			return false;
		}
		
		// The attacker may be any Garrison, but the defender must be a Fleet. The type checks come
		// after the lookups so that the logged type belongs to a registered entity.
		if (!(item is Garrison))
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The attacking game entity is not a garrison ({0})", new object[] { item.GetType() });
			
			return false;
		}
		
		if (!(defenderEntity is Fleet))
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The defending game entity is not a Fleet ({0})", new object[] { defenderEntity.GetType() });
			
			return false;
		}
		
		Garrison garrison = item as Garrison;
		// Destruction is only checked when the attacking garrison is also a Fleet. Any other
		// garrison kind skips this check.
		if (garrison is Fleet && ((Fleet)garrison).Destroyed)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The attacking garrison is destroyed", new object[0]);
			
			return false;
		}
		
		Fleet defenderFleet = defenderEntity as Fleet;
		if (defenderFleet.Destroyed)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The defending garrison is destroyed", new object[0]);
			
			return false;
		}
		
		if (garrison.IsEmpty)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The attacking garrison is empty", new object[0]);
			
			return false;
		}
		
		if (defenderFleet.IsEmpty)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "The defending garrison is empty", new object[0]);
			
			return false;
		}
		
		// A GUID supplied by the order is kept. Otherwise a new one is generated and written into
		// the order, and it stays there even if a later check fails.
		if (!order.EncounterGUID.IsValid)
		{
			order.EncounterGUID = gameEntityRepositoryService.GenerateGUID();
		}
		
		ServerEncounter serverEncounter = null;
		// This TryGetValue is the server's own ServerEncounter repository, not the entity
		// repository. Reusing an encounter GUID is rejected.
		if (TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "A server encounter with the GUID {0} is already registered", new object[] { order.EncounterGUID });
			
			return false;
		}
		
		GameNode orbit = orbitEntity as GameNode;
		EncounterArenaDefinition encounterArenaDefinition = default(EncounterArenaDefinition);
		
		encounterArenaDefinition = SelectArena(orbit);
		
		if (encounterArenaDefinition == null)
		{
			Diagnostics.LogWarning((Diagnostics.Flags) 128, "There is no valid arena for the given orbit.", new object[0]);
			
			return false;
		}
		
		// The chosen arena's name is stored on the order, so the order carries which arena was
		// picked.
		order.EncounterArenaDefinitionName = encounterArenaDefinition.Name;
		
		serverEncounter = new ServerEncounter(order.EncounterGUID);
		
		// Registration is the last step, so an encounter exists only when every check above has
		// passed.
		Register(serverEncounter);
		
		return true;
	}

	/// <summary>
	/// Always overwrites any existing CoordinationRequestGUID with a freshly generated one. It
	/// fails only if the generator returns an invalid GUID.
	/// </summary>
	private bool CreateCoordinationRequestPreprocessor(OrderCreateCoordinationRequest order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		order.CoordinationRequestGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.CoordinationRequestGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not generate valid GUID", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		return true;
	}

	private bool CreateDiplomaticContractPreprocessor(OrderCreateDiplomaticContract order)
	{
		// Both indices must lie in the range 0 to Empires.Length - 1. For example, with 4 empires,
		// index -1 or 4 on either side is rejected before any array access.
		if (order.EmpireWhichInitiatedIndex < 0 || order.EmpireWhichInitiatedIndex >= this.Game.Empires.Length || order.EmpireWhichReceivesIndex < 0 || order.EmpireWhichReceivesIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogError("Invalid empires index.");
			return false;
		}
		Empire empire = this.Game.Empires[order.EmpireWhichInitiatedIndex];
		Empire receivingEmpire = this.Game.Empires[order.EmpireWhichReceivesIndex];
		// If either empire is eliminated, no contract can be created.
		if (empire.HasBeenEliminated || receivingEmpire.HasBeenEliminated)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: One of the empires has been eliminated.", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		IDiplomaticContractRepositoryService diplomaticContractRepositoryService = Services.GetService<IDiplomaticContractRepositoryService>();
		global::Game.AssertNotNull(diplomaticContractRepositoryService);
		DiplomaticContract diplomaticContract;
		// Only one active contract may exist between the initiating and receiving empire, so an
		// existing one blocks creation.
		if (diplomaticContractRepositoryService.TryGetActiveDiplomaticContract(empire, receivingEmpire, out diplomaticContract))
		{
			Diagnostics.LogWarning("Can't create a new contract between {0} and {1} because an active contract already exist.", new object[]
			{
				empire,
				receivingEmpire
			});
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		// The contract GUID is assigned only after every check passes. The encounter
		// preprocessors, by contrast, can assign a GUID before failing.
		order.ContractGUID = gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private bool CreateEncounterPreprocessor(OrderCreateEncounter order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The game entity repository cannot be found", new object[0]);
			return false;
		}
		if (!order.AttackerGUID.IsValid)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The attacker GUID is not valid", new object[0]);
			return false;
		}
		if (!order.DefenderGUID.IsValid)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The defender GUID is not valid", new object[0]);
			return false;
		}
		if (!order.OrbitGUID.IsValid)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The orbit GUID is not valid", new object[0]);
			return false;
		}
		IGameEntity gameEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.AttackerGUID, out gameEntity))
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The attacking game entity with GUID {0} is not registered", new object[]
			{
				order.AttackerGUID
			});
			return false;
		}
		IGameEntity defenderEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.DefenderGUID, out defenderEntity))
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The defending game entity with GUID {0} is not registered", new object[]
			{
				order.DefenderGUID
			});
			return false;
		}
		IGameEntity orbitEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.OrbitGUID, out orbitEntity))
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The orbit game entity with GUID {0} is not registered", new object[]
			{
				order.OrbitGUID
			});
			return false;
		}
		if (!(gameEntity is Garrison))
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The attacking game entity is not a garrison ({0})", new object[]
			{
				gameEntity.GetType()
			});
			return false;
		}
		if (!(defenderEntity is Fleet))
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The defending game entity is not a Fleet ({0})", new object[]
			{
				defenderEntity.GetType()
			});
			return false;
		}
		// The type checks above guarantee that both casts here succeed.
		Garrison garrison = gameEntity as Garrison;
		if (garrison is Fleet && ((Fleet)garrison).Destroyed)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The attacking garrison is destroyed", new object[0]);
			return false;
		}
		Fleet fleet = defenderEntity as Fleet;
		if (fleet.Destroyed)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The defending garrison is destroyed", new object[0]);
			return false;
		}
		if (garrison.IsEmpty)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The attacking garrison is empty", new object[0]);
			return false;
		}
		if (fleet.IsEmpty)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "The defending garrison is empty", new object[0]);
			return false;
		}
		if (!order.EncounterGUID.IsValid)
		{
			order.EncounterGUID = gameEntityRepositoryService.GenerateGUID();
		}
		ServerEncounter serverEncounter = null;
		if (this.TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "A server encounter with the GUID {0} is already registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}
		// The orbit entity is treated as a GameNode for arena selection and for choosing the
		// defender fleets.
		GameNode gameNode = orbitEntity as GameNode;
		EncounterArenaDefinition encounterArenaDefinition = this.SelectArena(gameNode);
		if (encounterArenaDefinition == null)
		{
			Diagnostics.LogWarning((Diagnostics.Flags)128, "There is no valid arena for the given orbit.", new object[0]);
			return false;
		}
		order.EncounterArenaDefinitionName = encounterArenaDefinition.Name;
		serverEncounter = new ServerEncounter(order.EncounterGUID);
		// The attacker's main garrison is the ordering garrison. The defender's main garrison
		// starts as Zero and is set inside the dock loop to the first chosen defender fleet met in
		// dock order.
		EncounterContenderSetup encounterContenderSetup = new EncounterContenderSetup(garrison.Empire.Index, EncounterGroupRole.Attacker);
		EncounterContenderSetup defenderSetup = new EncounterContenderSetup(fleet.Empire.Index, EncounterGroupRole.Defender);
		encounterContenderSetup.MainGarrisonGUID = garrison.GUID;
		defenderSetup.MainGarrisonGUID = GameEntityGUID.Zero;
		// When the orbit is a fleet dock, every eligible docked fleet of either empire joins its
		// side. Otherwise only the two named entities take part.
		if (orbitEntity is IDock<Fleet>)
		{
			IDock<Fleet> dock = orbitEntity as IDock<Fleet>;
			ReadOnlyCollection<Fleet> dockedEntities = dock.DockedEntities;
			// Each side keeps its own squadron counter. Ordering and chosen fleets always get
			// squadron index 0, and other fleets get 0, 1, 2… in dock order. For example, attacker
			// fleets docked as [main, B, C] give main 0, B 0 and C 1.
			int nextAttackerSquadronIndex = 0;
			int nextDefenderSquadronIndex = 0;
			List<Fleet> defenderFleets = new List<Fleet>();
			if (gameNode != null)
			{
				// A null gameNode leaves the list empty, and the check below then rejects the
				// order.
				gameNode.FillDefenderFleets(fleet, defenderFleets);
			}
			// Nothing has been registered yet, so the encounter and both setups built so far are
			// disposed before returning false.
			if (defenderFleets == null || defenderFleets.Count == 0)
			{
				Diagnostics.LogWarning((Diagnostics.Flags)128, "There is no valid fleet to attack on the defending side. The encounter can not be instanciated.", new object[0]);
				serverEncounter.Dispose();
				encounterContenderSetup.Dispose();
				defenderSetup.Dispose();
				return false;
			}
			for (int i = 0; i < dockedEntities.Count; i++)
			{
				Fleet dockedFleet = dockedEntities[i];
				// Destroyed and automated fleets are skipped. Fleets of any third empire match
				// neither branch and stay out of the encounter.
				if (!dockedFleet.Destroyed && !dockedFleet.IsAutomated)
				{
					if (dockedFleet.Empire == garrison.Empire)
					{
						// Only the ordering garrison gets true for both flags; every other
						// attacker fleet in the dock gets false.
						bool isOrderingFleet = dockedFleet.GUID == garrison.GUID;
						int squadronIndex = 0;
						if (!isOrderingFleet)
						{
							squadronIndex = nextAttackerSquadronIndex++;
						}
						encounterContenderSetup.AddGarrison(dockedFleet, isOrderingFleet, isOrderingFleet, squadronIndex);
					}
					else if (dockedFleet.Empire == fleet.Empire)
					{
						// Defender fleets that FillDefenderFleets did not select still join the
						// defending side, but with false flags and their own squadron index.
						bool isChosenDefenderFleet = defenderFleets.Contains(dockedFleet);
						int defenderSquadronIndex = 0;
						if (!isChosenDefenderFleet)
						{
							defenderSquadronIndex = nextDefenderSquadronIndex++;
						}
						else if (!defenderSetup.MainGarrisonGUID.IsValid)
						{
							defenderSetup.MainGarrisonGUID = dockedFleet.GUID;
						}
						defenderSetup.AddGarrison(dockedFleet, isChosenDefenderFleet, isChosenDefenderFleet, defenderSquadronIndex);
					}
				}
			}
		}
		else
		{
			// Outside a dock, each side has exactly one garrison, flagged true and given squadron
			// 0.
			encounterContenderSetup.AddGarrison(garrison, true, true, 0);
			defenderSetup.AddGarrison(fleet, true, true, 0);
		}
		// Contender 0 is the attacker and contender 1 is the defender. Both start as group leaders
		// ready for battle, and each carries its real empire index and its displayed empire index.
		List<OrderJoinEncounter.EncounterContenderJoinData> contenderJoinData = new List<OrderJoinEncounter.EncounterContenderJoinData>(2);
		contenderJoinData.Add(new OrderJoinEncounter.EncounterContenderJoinData(garrison.Empire.Index, 0, EncounterContenderRole.GroupLeader, EncounterContenderState.ReadyForBattle, encounterContenderSetup, garrison.DisplayedEmpire.Index));
		contenderJoinData.Add(new OrderJoinEncounter.EncounterContenderJoinData(fleet.Empire.Index, 1, EncounterContenderRole.GroupLeader, EncounterContenderState.ReadyForBattle, defenderSetup, fleet.DisplayedEmpire.Index));
		// The encounter is registered before the join order is posted to it.
		this.Register(serverEncounter);
		OrderJoinEncounter joinOrder = new OrderJoinEncounter(order.EncounterGUID, contenderJoinData);
		serverEncounter.PostOrder(joinOrder, true);
		return true;
	}

	/// <summary>
	/// Returns the orbit's fixed arena if it has one. Otherwise it picks one of the arenas whose
	/// prerequisites the orbit satisfies, and if none qualify it falls back to a name from the
	/// runtime registry. It returns null when no arena can be found, and both encounter
	/// preprocessors treat null as a failure.
	/// </summary>
	private EncounterArenaDefinition SelectArena(GameNode orbit)
	{
		EncounterArenaDefinition encounterArenaDefinition = null;
		if (orbit.EncounterArenaDefinition != null)
		{
			return orbit.EncounterArenaDefinition;
		}
		IDatabase<EncounterArenaDefinition> database = Databases.GetDatabase<EncounterArenaDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError((Diagnostics.Flags)128, "The database of EncounterArenaDefinition cannot be found.");
			return null;
		}
		EncounterArenaDefinition[] values = database.GetValues();
		List<EncounterArenaDefinition> eligibleArenas = new List<EncounterArenaDefinition>();
		for (int i = 0; i < values.Length; i++)
		{
			// Each database arena is tested against the orbit's arena-selection prerequisite
			// context, and only the arenas that pass are eligible.
			if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(orbit.EncounterArenaSelectionPrerequisiteContext, values[i]))
			{
				eligibleArenas.Add(values[i]);
			}
		}
		if (eligibleArenas.Count > 0)
		{
			// Seeding with the node index makes the pick repeatable for a given node and the same
			// eligible list. For example, with 3 eligible arenas, Next(3) yields 0, 1 or 2, and
			// the same node always gets the same one.
			Random random = new Random(orbit.NodePosition.NodeIndex);
			int index = random.Next(eligibleArenas.Count);
			encounterArenaDefinition = eligibleArenas[index];
			eligibleArenas.Clear();
		}
		else
		{
			// Used only when no arena passes the prerequisites. If the registry name is not in the
			// database, the method logs an error and returns null.
			string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Encounter/ArenaName");
			if (!database.TryGetValue(value, out encounterArenaDefinition))
			{
				Diagnostics.LogError((Diagnostics.Flags)128, "The database of EncounterArenaDefinition does not contain the arena '{0}'", new object[]
				{
					value
				});
				return null;
			}
		}
		return encounterArenaDefinition;
	}
}
