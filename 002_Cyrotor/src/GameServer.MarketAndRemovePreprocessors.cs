/*
 * Server-side order preprocessors for the GameServer partial class, each taking one kind of order
 * and returning a bool. Most only validate: they look up the services, repositories or empires an
 * order refers to, log a warning or error and return false at the first failed check, and return
 * true otherwise. Several also write server-generated values into the order before returning, such
 * as GUIDs, trading UIDs, a hero level, a ship model, a resource quantity or the dust tributes of
 * a forced truce. The state they read comes from this.Game (empires, turn, galaxy seed, academy)
 * and from services found through Services.GetService.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Utilities;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Rejects marking an empire a second time; an index outside Game.Empires is checked only by
	/// the assertion, not by a false return.
	/// </summary>
	private bool MarkEmpireForEliminationPreprocessor(OrderMarkEmpireForElimination order)
	{
		global::Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
		Empire empire = this.Game.Empires[order.EmpireIndex];
		// Only the MarkedForElimination flag is tested here, so an empire whose HasBeenEliminated
		// is set but which is not yet marked still passes.
		if (empire.MarkedForElimination)
		{
			GameServer.LogWarning("[GameClient] {0} preprocessor failed: {1} is already marked for elimination.", new object[]
			{
				order.GetType(),
				empire
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Validates a forced-truce proposal and then fills order.DiplomaticTributes. The checks run in
	/// this order: war GUID, both empire indices, neither empire eliminated, war instance found, no
	/// truce already running, initiator belongs to a war group, that group's cooldown is ready, and
	/// the two sides have unequal war exhaust.
	/// </summary>
	private bool ProposeForceTrucePreprocessor(OrderProposeForceTruce order)
	{
		global::Game.Assert(order != null);
		if (!order.WarInstanteGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid WarInstanteGUID", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		// Both indices are range-checked before Game.Empires is indexed below, so a bad index
		// returns false instead of throwing.
		if (order.EmpireIndexWhichInitiates < 0 || order.EmpireIndexWhichInitiates >= this.Game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndexWhichInitiates", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		if (order.EmpireIndexWhichReceives < 0 || order.EmpireIndexWhichReceives >= this.Game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndexWhichReceives", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		Empire empire = this.Game.Empires[order.EmpireIndexWhichInitiates];
		Empire receivingEmpire = this.Game.Empires[order.EmpireIndexWhichReceives];
		if (empire.HasBeenEliminated || receivingEmpire.HasBeenEliminated)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: One of the empires has been eliminated.", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance;
		if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanteGUID, out warInstance))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve WarInstance {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.WarInstanteGUID
			});
			return false;
		}
		// A truce that exists and has not reached State.Finished blocks a new proposal; a null
		// ForceTruce or a finished one lets it through.
		if (warInstance.ForceTruce != null && warInstance.ForceTruce.CurrentState != ForceTruce.State.Finished)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance #{2} is already finished", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.WarInstanteGUID
			});
			return false;
		}
		WarGroup warGroup = warInstance.GetWarGroup(order.EmpireIndexWhichInitiates);
		if (warGroup == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire#{2} does not participate to WarInstance #{3}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.EmpireIndexWhichInitiates,
				order.WarInstanteGUID
			});
			return false;
		}
		// The cooldown is read from the initiator's group only; the opposing group's cooldown is
		// not consulted.
		if (!warGroup.ForceTruceCooldownReady)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: WarInstance #{2} is on force truce cooldown for {3} turns", new object[]
			{
				base.GetType(),
				order.GetType(),
				warInstance.GUID,
				warGroup.ForceTruceCooldown
			});
			return false;
		}
		// The opposing group is looked up as a group whose GroupRole differs from the initiator's
		// group.
		WarGroup opposingWarGroup = warInstance.GetWarGroup((WarGroup wg) => wg.GroupRole != warGroup.GroupRole);
		// Exhaust values within float.Epsilon of each other count as a tie and reject the order,
		// since no winner could be picked.
		if (System.Math.Abs(warGroup.WarExhaust - opposingWarGroup.WarExhaust) < float.Epsilon)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Both empires have the same exhaust value ({2})", new object[]
			{
				base.GetType(),
				order.GetType(),
				opposingWarGroup.WarExhaust
			});
			return false;
		}
		// The group with the higher war exhaust is treated as the winner; the other group becomes
		// losingWarGroup below.
		WarGroup winningWarGroup = (warGroup.WarExhaust > opposingWarGroup.WarExhaust) ? warGroup : opposingWarGroup;
		// Found the same way as the opposing group: when the initiator wins this is the opposing
		// group, and when the initiator loses it is the initiator's own group.
		WarGroup losingWarGroup = warInstance.GetWarGroup((WarGroup wg) => wg.GroupRole != winningWarGroup.GroupRole);
		float tributeAmount = WarInstance.ComputeForcedTruceDustTributeAmount(winningWarGroup, losingWarGroup);
		// The duration formula takes the amount as input, so the amount must be computed first.
		int tributeDuration = WarInstance.ComputeForcedTruceDustTributeDuration(winningWarGroup, losingWarGroup, tributeAmount);
		// A non-positive duration is clamped to 1, so each tribute still gets a positive duration.
		if (tributeDuration <= 0)
		{
			global::Game.LogWarning("[DiplomaticTribute] dust duration is invalid, fallbacking to 1. This should not happen, check the DustTributeDuration formula in the Registry.xml file.", new object[0]);
			tributeDuration = 1;
		}
		// One tribute per pair of losing and winning empires, so the array length is the product
		// of the two empire counts and the nested loops fill it exactly.
		order.DiplomaticTributes = new DiplomaticTribute[losingWarGroup.EmpireCount * winningWarGroup.EmpireCount];
		int tributeIndex = 0;
		foreach (WarEmpire losingEmpire in losingWarGroup)
		{
			foreach (WarEmpire winningEmpire in winningWarGroup)
			{
				// The total is split evenly over all pairs: with tributeAmount 120, two losing and
				// three winning empires, six tributes of 20 each are created. The product of the
				// counts is an int and is divided into the float total.
				float amount = tributeAmount / (winningWarGroup.EmpireCount * losingWarGroup.EmpireCount);
				order.DiplomaticTributes[tributeIndex++] = new DiplomaticTribute(losingEmpire.Empire, winningEmpire.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, amount, tributeDuration, DiplomaticTribute.Source.ForceTruce);
			}
		}
		return true;
	}

	/// <summary>
	/// Assigns three new entity GUIDs (hero, ship design, ship), a ship model number, a trading UID
	/// and a hero level to the order. If any GUID comes back invalid the method returns false, and
	/// the fields already assigned stay on the order.
	/// </summary>
	private bool PutHeroOnMarketPreprocessor(OrderPutHeroOnMarket order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		// GUIDs are generated one at a time, each checked before the next is requested.
		order.HeroGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.HeroGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		order.ShipDesignGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.ShipDesignGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		order.ShipGUID = gameEntityRepositoryService.GenerateGUID();
		if (!order.ShipGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		// Post-increment: the order takes the current static ShipDesign.NextModel and the counter
		// advances by one, so each call that gets this far consumes one model number.
		order.ShipModel = ShipDesign.NextModel++;
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(tradingManagementService);
		order.UID = tradingManagementService.GenerateUID();
		// Seeded from the current turn plus the galaxy seed cast to int, so the seed changes from
		// turn to turn.
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(this.Game.Turn + (int)this.Game.Galaxy.Seed);
		// The marketplace property is truncated to int and used as the upper bound of the random
		// draw below.
		int maximumLevelDifference = (int)tradingManagementService.SimulationObject.GetPropertyValue(SimulationProperties.Marketplace.HeroMaximumLevelDifference);
		// The hero comes out below the academy level by a random amount, never below 1: academy
		// level 5 and a draw of 2 give level 3; academy level 2 and a draw of 3 give -1, which is
		// raised to 1.
		order.HeroLevel = System.Math.Max(1, this.Game.Academy.Level - random.Next(1, maximumLevelDifference));
		return true;
	}

	/// <summary>
	/// Gives the order a new trading UID and sets its quantity from the starting quantity of the
	/// tradable definition found by order.ResourceName; the definition is only asserted non-null,
	/// and the method returns true on every path.
	/// </summary>
	private bool PutResourceOnMarketPreprocessor(OrderPutResourceOnMarket order)
	{
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(tradingManagementService);
		order.UID = tradingManagementService.GenerateUID();
		TradableResourceDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
		global::Game.AssertNotNull(tradableDefinition);
		order.Quantity = tradableDefinition.GetStartingQuantity(order.ResourceName);
		return true;
	}

	/// <summary>
	/// Generates order.Count entity GUIDs and order.Count trading UIDs in two batches; nothing is
	/// validated and the method returns true on every path.
	/// </summary>
	private bool PutShipOnMarketPreprocessor(OrderPutShipOnMarket order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		order.ShipGUIDs = gameEntityRepositoryService.GenerateGUID(order.Count);
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(tradingManagementService);
		order.UIDs = tradingManagementService.GenerateUID(order.Count);
		return true;
	}

	/// <summary>
	/// Accepts a lesser name only when the entity repository exists, at least one GUID is given,
	/// every GUID is valid and present in the repository, and the name is not empty; the name is
	/// checked last, after all entity lookups.
	/// </summary>
	private bool RegisterLesserNamePreprocessor(OrderRegisterLesserName order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The game entity repository cannot be found", new object[0]);
			return false;
		}
		if (order.GUIDs == null || order.GUIDs.Length == 0)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because no guids are provided.", new object[0]);
			return false;
		}
		// The loop returns at the first invalid or unknown GUID, so later entries are not checked.
		for (int i = 0; i < order.GUIDs.Length; i++)
		{
			if (!order.GUIDs[i].IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because a guid is invalid", new object[0]);
				return false;
			}
			IGameEntity gameEntity;
			if (!gameEntityRepositoryService.TryGetValue(order.GUIDs[i], out gameEntity))
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because entity #{0} is not in the repository", new object[]
				{
					order.GUIDs[i]
				});
				return false;
			}
		}
		if (StaticString.IsNullOrEmpty(order.Name))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "Order preprocessing failed because the name is empty", new object[0]);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks that the anomaly definition named in the order exists and that every target GUID is
	/// valid, found in the entity repository and an IAnomalyHolder. Failures here are logged as
	/// errors rather than warnings, and an empty Targets array passes.
	/// </summary>
	private bool RemoveAnomalyPreprocessor(OrderRemoveAnomaly order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
			return false;
		}
		IDatabase<AnomalyDefinition> database = Databases.GetDatabase<AnomalyDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "Could not find the anomaly database");
			return false;
		}
		AnomalyDefinition anomalyDefinition;
		if (!database.TryGetValue(order.AnomalyDefinitionName, out anomalyDefinition))
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "anomaly {0} not found in the anomaly database", new object[]
			{
				order.AnomalyDefinitionName
			});
			return false;
		}
		int i = 0;
		while (i < order.Targets.Length)
		{
			GameEntityGUID guid = order.Targets[i];
			if (!guid.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Game, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					guid
				});
				return false;
			}
			IGameEntity gameEntity = null;
			if (!gameEntityRepositoryService.TryGetValue(guid, out gameEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} could not be found in the repository", new object[]
				{
					guid
				});
				return false;
			}
			// The entity only needs to implement IAnomalyHolder; whether it holds this particular
			// anomaly is not checked here.
			if (gameEntity as IAnomalyHolder == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} is not an anomaly holder", new object[]
				{
					guid
				});
				return false;
			}
			i++;
		}
		return true;
	}

	/// <summary>
	/// Only checks that a coordination request exists for the GUID; no separate GUID validity test
	/// is made, so the lookup alone decides.
	/// </summary>
	private bool RemoveCoordinationRequestPreprocessor(OrderRemoveCoordinationRequest order)
	{
		ICoordinationRequestRepositoryService coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
		global::Game.AssertNotNull(coordinationRequestRepositoryService);
		CoordinationRequest coordinationRequest = coordinationRequestRepositoryService.GetCoordinationRequest(order.CoordinationRequestGUID);
		if (coordinationRequest == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find the Coordination Request Game Entity", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Passes when the GUID is valid and names an entity in the repository whose runtime type is
	/// Curiosity or derives from it.
	/// </summary>
	private bool RemoveCuriosityPreprocessor(OrderRemoveCuriosity order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
			return false;
		}
		if (!order.CuriosityGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The curiosity GUID is not valid");
			return false;
		}
		IGameEntity gameEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.CuriosityGUID, out gameEntity))
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The curiosity entity could not be found in the repository");
			return false;
		}
		Curiosity curiosity = gameEntity as Curiosity;
		if (curiosity == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The entity #{0} is not a curiosity");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The GUID goes straight to the node effect repository without a separate validity check; the
	/// lookup result alone decides.
	/// </summary>
	private bool RemoveNodeEffectPreprocessor(OrderRemoveNodeEffect order)
	{
		INodeEffectRepositoryService nodeEffectRepositoryService = Services.GetService<INodeEffectRepositoryService>();
		if (nodeEffectRepositoryService == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The node effect repository cannot be found", new object[0]);
			return false;
		}
		NodeEffect nodeEffect;
		if (!nodeEffectRepositoryService.TryGetValue(order.GUID, out nodeEffect))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The node effect #{0} is not in the repository.", new object[]
			{
				order.GUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks the GUID's validity before asking the quest service, then requires the effect to
	/// exist.
	/// </summary>
	private bool RemoveQuestEffectPreprocessor(OrderRemoveQuestEffect order)
	{
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
			return false;
		}
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		global::Game.AssertNotNull(questManagementService);
		QuestEffect effect = questManagementService.GetEffect(order.GUID);
		if (effect == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "Cannot remove effect #{0}, it does not exist", new object[]
			{
				order.GUID
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only checks that the GUID array is non-null and each entry valid; an empty array passes and
	/// the markers themselves are not looked up.
	/// </summary>
	private bool RemoveQuestMarkersPreprocessor(OrderRemoveQuestMarkers order)
	{
		if (order.GUIDs == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		for (int i = 0; i < order.GUIDs.Length; i++)
		{
			if (!order.GUIDs[i].IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Same checks as the overload above, applied to TargetGUIDs and without fetching the entity
	/// repository.
	/// </summary>
	private bool RemoveQuestMarkersPreprocessor(OrderRemoveQuestMarkersByTarget order)
	{
		if (order.TargetGUIDs == null)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
			return false;
		}
		for (int i = 0; i < order.TargetGUIDs.Length; i++)
		{
			if (!order.TargetGUIDs[i].IsValid)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Game, "The GUID is not valid", new object[0]);
				return false;
			}
		}
		return true;
	}
}
