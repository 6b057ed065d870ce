/*
 * Client-side processors run game orders as IEnumerator coroutines, each handling one order type.
 * Each looks up what it needs through Services or Databases and checks the order's fields. When a
 * check fails, most processors log and yield break, and any steps already done stay applied. The
 * market processors build a tradable hero, resource or ship, hand it to the trading management
 * service and then reset the matching spawn cooldown. The remaining processors propose a forced
 * truce, refresh visibility and influence, register lesser names, or remove anomalies,
 * coordination requests, curiosities and node effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using static Cyrotor.Unity.Game.Empire;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Both empire indices are checked against the Empires array, and the tributes must be
	/// non-empty, before the war repository is queried. On an invalid GUID, a bad index or an empty
	/// tribute list, nothing is changed.
	/// </summary>
	private IEnumerator ProposeForceTruceProcessor(OrderProposeForceTruce order)
	{
		global::Game.Assert(order != null);
		global::Game.Log(order.ToString(), new object[0]);
		if (!order.WarInstanteGUID.IsValid)
		{
			global::Game.LogError("Processor failed because the war instance GUID in not valid.", new object[0]);
			yield break;
		}
		if (order.EmpireIndexWhichInitiates < 0 || order.EmpireIndexWhichInitiates >= this.Game.Empires.Length)
		{
			global::Game.LogError("Processor failed because the empire index is out of bounds ({0}).", new object[]
			{
				order.EmpireIndexWhichInitiates
			});
			yield break;
		}
		if (order.EmpireIndexWhichReceives < 0 || order.EmpireIndexWhichReceives >= this.Game.Empires.Length)
		{
			global::Game.LogError("Processor failed because the empire index is out of bounds ({0}).", new object[]
			{
				order.EmpireIndexWhichReceives
			});
			yield break;
		}
		if (order.DiplomaticTributes == null || order.DiplomaticTributes.Length <= 0)
		{
			global::Game.LogError("Processor failed becauses there are no tributes.", new object[0]);
			yield break;
		}
		IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance;
		if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanteGUID, out warInstance))
		{
			global::Game.LogError("Processor failed because WarInstance#{0} could not be found in repository.", new object[]
			{
				order.WarInstanteGUID
			});
			yield break;
		}
		// Each empire's WarEmpire is reached through the war group that holds its index, so both
		// empires are expected to take part in this war.
		WarEmpire initiatingWarEmpire = warInstance.GetWarGroup(order.EmpireIndexWhichInitiates).GetWarEmpire(order.EmpireIndexWhichInitiates);
		WarEmpire receivingWarEmpire = warInstance.GetWarGroup(order.EmpireIndexWhichReceives).GetWarEmpire(order.EmpireIndexWhichReceives);
		// The new truce is stored on the war instance before it is moved to Proposed. If that
		// transition or the client effect fails below, the processor stops and no event is sent.
		warInstance.ForceTruce = new ForceTruce(warInstance, initiatingWarEmpire, receivingWarEmpire)
		{
			DiplomaticTributes = order.DiplomaticTributes
		};
		if (!warInstance.ForceTruce.TryChangeState(ForceTruce.State.Proposed, false))
		{
			global::Game.LogError("Processor failed because WarInstance#{0} already has a force truce running which cannot go to state '{1}'.", new object[]
			{
				order.WarInstanteGUID,
				ForceTruce.State.Proposed
			});
			yield break;
		}
		if (!warInstance.ForceTruce.TryApplyClientEffect())
		{
			global::Game.LogError("Processor failed because WarInstance#{0} force truce could not apply its effects..", new object[]
			{
				order.WarInstanteGUID
			});
			yield break;
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// The group with the higher WarExhaust becomes warGroup and the other becomes
			// warGroup2. On a tie the defender is warGroup and the attacker is warGroup2. For
			// example, attacker 30 and defender 20 make the attacker warGroup.
			WarGroup warGroup = (warInstance.AttackerGroup.WarExhaust > warInstance.DefenderGroup.WarExhaust) ? warInstance.AttackerGroup : warInstance.DefenderGroup;
			WarGroup warGroup2 = (warInstance.AttackerGroup.WarExhaust > warInstance.DefenderGroup.WarExhaust) ? warInstance.DefenderGroup : warInstance.AttackerGroup;
			List<KeyValuePair<GameEntityGUID, float>> perEntityCompensations = warGroup.EnumerateCompensationsPerEntity().ToList<KeyValuePair<GameEntityGUID, float>>();
			List<KeyValuePair<GameEntityGUID, float>> perEntityCompensations2 = warGroup2.EnumerateCompensationsPerEntity().ToList<KeyValuePair<GameEntityGUID, float>>();
			// compensationDelta is |warGroup2 exhaust| minus (warGroup2 compensation minus
			// warGroup compensation), floored at zero. For example, exhaust -40 with compensations
			// 25 and 10 gives 40 - 15 = 25. If the compensation gap were 50, the result 40 - 50 =
			// -10 is clamped to 0.
			float compensationDelta = Mathf.Max(Mathf.Abs(warGroup2.WarExhaust) - (warGroup2.GetTotalWarExhaustCompensation() - warGroup.GetTotalWarExhaustCompensation()), 0f);
			// The event takes warGroup2's per-entity compensations before warGroup's, together
			// with warGroup2's exhaust, and is addressed to the receiving empire with the
			// initiator as sender.
			eventService.Notify(new EventForceTruceProposed(receivingWarEmpire.Empire, warInstance.ForceTruce.Initiator.Empire, warInstance.GUID, order.DiplomaticTributes, perEntityCompensations2, perEntityCompensations, warGroup2.WarExhaust, compensationDelta));
		}
		yield break;
	}

	/// <summary>
	/// A hero for sale is built in dependency order: ship design, then hero ship, then hero, then
	/// tradable. The tradable goes to the trading service, and the hero spawn cooldown is reset
	/// only when collection succeeds.
	/// </summary>
	private IEnumerator PutHeroOnMarketProcessor(OrderPutHeroOnMarket order)
	{
		Diagnostics.Assert(order != null);
		order.Log();
		Academy academy = this.Game.Academy;
		Diagnostics.Assert(academy != null);
		// This runs before any check, so a later failure leaves the hero unavailable in the
		// academy without a tradable on the market.
		academy.MakeHeroUnavailable(order.HeroDefinition.Name);
		ShipDesign shipDesign = new ShipDesign(order.ShipDesignGUID, order.ShipModel, 0u);
		shipDesign.Load();
		IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
		ShipDesignDefinition definition;
		if (!database.TryGetValue(order.HeroDefinition.ShipDesignReference, out definition))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ShipDesign {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.HeroDefinition.ShipDesignReference
			});
			yield break;
		}
		shipDesign.BuildShipDesignFromDefinition(definition);
		IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
		Diagnostics.Assert(shipDesignRepositoryService != null);
		// The design is registered before the ship and tradable exist, so it stays registered if a
		// later step fails.
		shipDesignRepositoryService.Register(shipDesign);
		HeroShip heroShip = new HeroShip(order.ShipGUID);
		heroShip.Load();
		DepartmentOfDefense.ApplyShipDesignToShip(heroShip, shipDesign);
		// The instance number comes from the academy for this definition, so heroes that share a
		// definition are told apart.
		Hero hero = new Hero(order.HeroDefinition, order.HeroGUID, heroShip, order.HeroLevel, academy.GetHeroInstanceNumber(order.HeroDefinition));
		hero.Load();
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Diagnostics.Assert(tradingManagementService != null);
		TradableHeroDefinition tradableDefinition = TradableHeroDefinition.GetTradableDefinition(hero.Definition);
		if (tradableDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		Tradable newTradable = new TradableHero(order.UID, tradableDefinition, hero);
		// The value is initialized before collection, so the trading service receives a tradable
		// whose value is already set.
		newTradable.InitializeValue();
		if (!tradingManagementService.TryCollectTradable(newTradable))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not collect {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				newTradable
			});
			yield break;
		}
		tradingManagementService.HeroSpawnCooldown = tradingManagementService.BaseHeroSpawnCooldown;
		yield break;
	}

	/// <summary>
	/// A single resource tradable of the ordered quantity is created and offered to its category.
	/// Unlike the hero and ship processors, this one resets no cooldown.
	/// </summary>
	private IEnumerator PutResourceOnMarketProcessor(OrderPutResourceOnMarket order)
	{
		TradableResourceDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
		if (tradableDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		Tradable newTradable = new TradableResource(order.UID, order.Quantity, tradableDefinition, order.ResourceName);
		newTradable.InitializeValue();
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Diagnostics.Assert(tradingManagementService != null);
		TradableCategory category;
		if (!tradingManagementService.TryGetTradableCategory(newTradable.Category.Name, out category))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Category", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		// Collection is tried only if the category accepts the tradable. If the category refuses
		// it, the tradable is dropped without an error log.
		if (category.CanAddTradable(newTradable) && !tradingManagementService.TryCollectTradable(newTradable))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not collect {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				newTradable
			});
			yield break;
		}
		yield break;
	}

	/// <summary>
	/// One tradable ship is created per entry, up to order.Count. ShipGUIDs and UIDs are indexed in
	/// parallel, so both must hold at least Count entries.
	/// </summary>
	private IEnumerator PutShipOnMarketProcessor(OrderPutShipOnMarket order)
	{
		Empire empire = this.Game.Empires[order.EmpireIndex];
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		Diagnostics.Assert(agency != null);
		// The design comes from the empire's own available designs, matched by model. Its role
		// then selects the tradable definition shared by every ship in the order.
		ShipDesign shipDesignByModel = DepartmentOfDefense.GetShipDesignByModel(agency.AvailableShipDesigns, order.ShipDesignModel);
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Diagnostics.Assert(tradingManagementService != null);
		TradableShipDefinition tradableDefinition = TradableShipDefinition.GetTradableDefinition(shipDesignByModel.Role);
		if (tradableDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		// A missing category or a failed collection mid-loop stops processing. Ships already
		// collected stay on the market, and the cooldown is not reset.
		for (int index = 0; index < order.Count; index++)
		{
			Ship ship = new Ship(order.ShipGUIDs[index], default(Cyrotor.Path.ModifierForwardType));
			ship.Load();
			DepartmentOfDefense.ApplyShipDesignToShip(ship, shipDesignByModel);
			Tradable newTradable = new TradableShip(order.UIDs[index], tradableDefinition, ship);
			newTradable.InitializeValue();
			TradableCategory category;
			if (!tradingManagementService.TryGetTradableCategory(newTradable.Category.Name, out category))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Category", new object[]
				{
					base.GetType(),
					order.GetType()
				});
				yield break;
			}
			// A ship its category refuses is skipped without logging, and the loop moves on to the
			// next index.
			if (category.CanAddTradable(newTradable) && !tradingManagementService.TryCollectTradable(newTradable))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not collect {2}", new object[]
				{
					base.GetType(),
					order.GetType(),
					newTradable
				});
				yield break;
			}
		}
		// This is reached whenever the loop finishes, even if the category refused every ship.
		tradingManagementService.ShipSpawnCooldown = tradingManagementService.BaseShipSpawnCooldown;
		yield break;
	}

	/// <summary>
	/// Node visibility is refreshed first. Influence and link exploration state are updated only
	/// after the single pause, so they see the refreshed visibility.
	/// </summary>
	private IEnumerator RefreshGameNodesVisibilityProcessor(OrderRefreshGameNodesVisibility order)
	{
		INodesVisibilityManagementService nodesVisibilityManagementService = Services.GetService<INodesVisibilityManagementService>();
		Diagnostics.Assert(nodesVisibilityManagementService != null);
		nodesVisibilityManagementService.RefreshGameNodesVisibility();
		// Suspends the enumerator once, so the rest runs on the next step of whatever drives it.
		yield return null;
		IInfluenceService influenceService = Services.GetService<IInfluenceService>();
		Diagnostics.Assert(influenceService != null);
		influenceService.UpdateInfluence();
		// Every link is refreshed for every empire, so the work is links × empires. For example,
		// 50 links and 4 empires give 200 calls.
		for (int i = 0; i < this.Game.Galaxy.Links.Count; i++)
		{
			for (int j = 0; j < this.Game.Empires.Length; j++)
			{
				Empire empire = this.Game.Empires[j];
				this.Game.Galaxy.Links[i].RefreshExplorationState(empire);
			}
		}
		yield break;
	}

	/// <summary>
	/// Every GUID is checked for validity and presence in the entity repository before the name is
	/// checked. One bad GUID therefore registers nothing, and the entity found is used only as an
	/// existence test.
	/// </summary>
	private IEnumerator RegisterLesserNameProcessor(OrderRegisterLesserName order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Games, "The game entity repository cannot be found");
			yield break;
		}
		if (order.GUIDs == null || order.GUIDs.Length == 0)
		{
			Diagnostics.LogError(Diagnostics.Flags.Games, "Order preprocessing failed because no guids are provided.");
			yield break;
		}
		for (int i = 0; i < order.GUIDs.Length; i++)
		{
			if (!order.GUIDs[i].IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Games, "Order preprocessing failed because a guid is invalid");
				yield break;
			}
			IGameEntity gameEntity;
			if (!gameEntityRepositoryService.TryGetValue(order.GUIDs[i], out gameEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Games, "Order preprocessing failed because entity #{0} is not in the repository", new object[]
				{
					order.GUIDs[i]
				});
				yield break;
			}
		}
		if (StaticString.IsNullOrEmpty(order.Name))
		{
			Diagnostics.LogError(Diagnostics.Flags.Games, "Order preprocessing failed because the name is empty");
			yield break;
		}
		// Each lesser empire records each GUID under the same name. For example, 3 lesser empires
		// and 2 GUIDs give 6 registrations.
		foreach (LesserEmpire lesserEmpire in this.Game.EnumerableLesserEmpires)
		{
			for (int j = 0; j < order.GUIDs.Length; j++)
			{
				lesserEmpire.RegisterLesserName(order.GUIDs[j], order.Name);
			}
		}
		yield break;
	}

	/// <summary>
	/// Validation and removal are interleaved per target. An invalid, missing or non-holder target
	/// stops the loop, but earlier targets have already lost their anomaly.
	/// </summary>
	private IEnumerator RemoveAnomalyProcessor(OrderRemoveAnomaly order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Games, "The game entity repository cannot be found");
			yield break;
		}
		IDatabase<AnomalyDefinition> database = Databases.GetDatabase<AnomalyDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Games, "Could not find the anomaly database");
			yield break;
		}
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.Targets[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError(Diagnostics.Flags.Games, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			IGameEntity gameEntity = null;
			if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError(Diagnostics.Flags.Games, "The entity #{0} could not be found in the repository", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			IAnomalyHolder anomalyHolder = gameEntity as IAnomalyHolder;
			if (anomalyHolder == null)
			{
				Diagnostics.LogError(Diagnostics.Flags.Games, "The entity #{0} is not an anomaly holder", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			// A holder without an anomaly of that definition name is left untouched, and the loop
			// continues.
			Anomaly anomalyByName = anomalyHolder.GetAnomalyByName(order.AnomalyDefinitionName);
			if (anomalyByName != null)
			{
				anomalyHolder.RemoveAnomaly(anomalyByName);
			}
		}
		yield break;
	}

	/// <summary>
	/// Only asserts guard the service and the request lookup. No logged early exit exists, and the
	/// lookup result goes straight to destruction.
	/// </summary>
	private IEnumerator RemoveCoordinationRequestProcessor(OrderRemoveCoordinationRequest order)
	{
		global::Game.Assert(order != null);
		order.Log();
		ICoordinationRequestRepositoryService coordinationRequestRepositoryService = Services.GetService<ICoordinationRequestRepositoryService>();
		global::Game.Assert(coordinationRequestRepositoryService != null);
		CoordinationRequest coordinationRequest = coordinationRequestRepositoryService.GetCoordinationRequest(order.CoordinationRequestGUID);
		global::Game.Assert(coordinationRequest != null);
		coordinationRequestRepositoryService.DestroyCoordinationRequest(coordinationRequest);
		yield break;
	}

	/// <summary>
	/// Every failed check ends the processor silently, with no log. Removal is delegated to the
	/// controller that the curiosity itself references.
	/// </summary>
	private IEnumerator RemoveCuriosityProcessor(OrderRemoveCuriosity order)
	{
		if (!order.CuriosityGUID.IsValid)
		{
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			yield break;
		}
		IGameEntity gameEntity = null;
		if (!gameEntityRepositoryService.TryGetValue(order.CuriosityGUID, out gameEntity))
		{
			yield break;
		}
		Curiosity curiosity = gameEntity as Curiosity;
		if (curiosity == null)
		{
			yield break;
		}
		curiosity.CuriosityController.RemoveCuriosity(curiosity);
		yield break;
	}

	private IEnumerator RemoveNodeEffectProcessor(OrderRemoveNodeEffect order)
	{
		INodeEffectRepositoryService nodeEffectRepositoryService = Services.GetService<INodeEffectRepositoryService>();
		if (nodeEffectRepositoryService == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Games, "The node effect repository cannot be found");
			yield break;
		}
		NodeEffect item;
		// The GUID is resolved to the registered effect, and that same instance is passed to
		// Unregister.
		if (!nodeEffectRepositoryService.TryGetValue(order.GUID, out item))
		{
			Diagnostics.LogError(Diagnostics.Flags.Games, "The node effect #{0} is not in the repository.", new object[]
			{
				order.GUID
			});
			yield break;
		}
		nodeEffectRepositoryService.Unregister(item);
		yield break;
	}
}
