/*
 * Handles an empire's fleets, ships, probes, ship designs and manpower: nested helper types plus
 * the event handlers and order processors that react to game events. Fleet teardown runs in a
 * fixed order: undock from orbit, unregister, destroy ships, detach hero, remove from the
 * collection, notify, then dispose. Handlers respond to completed ship construction, technology
 * unlocks, colonized-system changes, minigame updates and play-deck slot growth, mostly by
 * creating entities or raising events through the event service. Technology unlocks also trigger,
 * on the server, a pass that auto-upgrades ship designs whose unlock prerequisites are all met.
 * The create-fleet order is processed by a hand-written iterator that does all its work in a
 * single MoveNext call.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Base.Simulation.Game.Orders.DepartmentOfLabour;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	public enum ShipDesignState
	{
		Available,
		Outdated
	}

	/// <summary>
	/// Wraps either a Ship or a ColonizedStarSystem and remembers which refill-rate property to
	/// write for it. The caller sets ManpowerRefillRate, bounded in practice by
	/// MaximumManpowerRefillRate, then calls ApplyLocalManpowerRefillRate to push it to the entity.
	/// </summary>
	private class ManpowerRefillableEntity
	{
		private StaticString refillRatePropertyName;

		private SimulationObjectWrapper entity;

		public float ManpowerRefillRate { get; set; }

		public float MaximumManpowerRefillRate { get; private set; }

		public ManpowerRefillableEntity(Ship ship)
		{
			entity = ship;
			refillRatePropertyName = SimulationProperties.Ship.ShipManpowerRefillRate;
			float manpowerStock = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
			float maximumManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
			float maximumRefillRate = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpowerRefillRate);
			// The cap is the smaller of the rate limit and the missing manpower, never below zero.
			// For example, rate limit 10, maximum 100 and stock 95 give min(10, 5) = 5; a stock of
			// 120 gives -20, which is clamped to 0.
			MaximumManpowerRefillRate = Math.Max(0f, Math.Min(maximumRefillRate, maximumManpower - manpowerStock));
		}

		public ManpowerRefillableEntity(ColonizedStarSystem colonizedStarSystem)
		{
			entity = colonizedStarSystem;
			refillRatePropertyName = SimulationProperties.StarSystem.SystemManpowerRefillRate;
			float manpowerStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
			float maximumManpower = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
			float maximumRefillRate = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpowerRefillRate);
			MaximumManpowerRefillRate = Math.Max(0f, Math.Min(maximumRefillRate, maximumManpower - manpowerStock));
		}

		public void ApplyLocalManpowerRefillRate()
		{
			// The rate is written as a base value, and the following Refresh lets values derived
			// from it update.
			entity.SetPropertyBaseValue(refillRatePropertyName, ManpowerRefillRate);
			entity.Refresh(false);
		}
	}

    /// <summary>
    /// Records how often a play was selected and when it was last selected. Only attributes are
    /// serialized; the element pass is empty.
    /// </summary>
    public struct PlaySelectionCounter : ISerializable, IComparable<PlaySelectionCounter>
	{
		public StaticString PlayName;

		public int SelectionsCount;

		public double LastSelectionTime;

		public PlaySelectionCounter(StaticString playName, int selectionCount)
		{
			PlayName = playName;
			SelectionsCount = selectionCount;
			// The timestamp is the number of local-clock seconds since DateTime.MinValue, so later
			// selections always get larger values.
			LastSelectionTime = (DateTime.Now - DateTime.MinValue).TotalSeconds;
		}

		public PlaySelectionCounter(StaticString playName)
			: this(playName, 1)
		{
		}

		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			// Each field takes the value the serializer returns. PlayName is handled as a string
			// attribute.
			PlayName = serializer.SerializeAttribute<string>("PlayName", PlayName);
			SelectionsCount = serializer.SerializeAttribute("SelectionsCount", SelectionsCount);
			LastSelectionTime = serializer.SerializeAttribute("LastSelectionTime", LastSelectionTime);
		}

		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}

		public int CompareTo(PlaySelectionCounter other)
		{
			// The comparison is reversed (other against this), so sorting puts the most recent
			// selection first. If this is 100 and other is 200, the result is 200.CompareTo(100) =
			// 1, and this sorts after the newer entry.
			return other.LastSelectionTime.CompareTo(LastSelectionTime);
		}
	}

	public static readonly float TroopTypeMinimalWeight = 0f;
	public static readonly float TroopTypeMaximalWeight = float.MaxValue;
	public static readonly float TroopTypeMinimalTotalWeight = 1f;
	/// <summary>
	/// The {0} placeholder is filled with a name to build a database path to a weight-cost formula.
	/// </summary>
	private static readonly string CostFormulaPath = "Gameplay/Empire/Agencies/DepartmentOfDefense/{0}WeightCost";
    private static readonly string UpgradeNameFormat = "ManpowerUpgrade{0}{1}";
    private static readonly StaticString LowManpowerRelativeThresholdPath = new StaticString("Gameplay/Empire/Agencies/DepartmentOfDefense/LowManpowerRelativeThreshold");
	private static readonly StaticString LowManpowerRelativeHisteresisPath = new StaticString("Gameplay/Empire/Agencies/DepartmentOfDefense/LowManpowerRelativeHisteresis");
	private static readonly StaticString EmpireVarName = new StaticString("Empire");
    private static StaticString phantomGarrisonName = new StaticString("PhantomGarrison");
    private static StaticString phantomGarrisonClass = new StaticString("ClassPhantomGarrison");
    public static readonly StaticString MilitaryGameplayUnlockDescriptorName = new StaticString("TechnologyMilitaryGameplay");
    private static readonly StaticString HasMothershipsTag = new StaticString("AffinityVampirilis");
    /// <summary>
    /// Static, so every DepartmentOfDefense instance shares this one list.
    /// </summary>
    private static List<StaticString> battleActionsSerializationList = new List<StaticString>();

	/// <summary>
	/// Does nothing for null fleets, fleets with no empire, or fleets owned by another empire.
	/// </summary>
	private void RemoveAndDestroyFleet(Fleet fleet, bool notify)
	{
		if (fleet == null || fleet.Empire == null || fleet.Empire != empire)
		{
			return;
		}
		fleet.MarkAsDestroyed();
		GameNode orbit = fleet.Position.GetOrbit();
		if (orbit != null)
		{
			orbit.UndockEntity(fleet);
		}
		// The repository is unregistered only while its service reference is alive.
		if (gameEntityRepositoryService.IsAlive)
		{
			gameEntityRepositoryService.Target.Unregister(fleet);
		}
		// Ships are destroyed from last to first. The final argument is true for every ship except
		// index 0. With three ships, indices 2 and 1 pass true and index 0, destroyed last, passes
		// false.
		for (int shipIndex = fleet.Ships.Count - 1; shipIndex >= 0; shipIndex--)
		{
			Ship ship = fleet.Ships[shipIndex];
			bool isFirstShip = shipIndex == 0;
			DestroyShip(ship, true, false, false, -1, !isFirstShip);
        }
		if (fleet.AssignedHero != null)
		{
			fleet.AssignedHero.SetRole(null, false);
		}
		// The destroyed callback, collection-change event and empire detachment run only if the
		// fleet was actually in this department's list.
		if (fleets.Remove(fleet))
		{
			fleet.OnDestroyed();
			OnFleetsCollectionChange(CollectionChangeAction.Remove, fleet);
			empire.RemoveChild(fleet);
			empire.Refresh(false);
		}
		if (notify)
		{
			IEventService eventService = Services.GetService<IEventService>();
			eventService.Notify(new EventFleetDestroyed(base.Empire as Empire, fleet));
		}
		// The owner is cleared and the fleet disposed only after the destroyed event has been
		// raised.
		fleet.Empire = null;
        fleet.Dispose();
    }

	/// <summary>
	/// First finds the first non-mothership ship, then destroys escorts from last to first, keeping
	/// motherships. For ships [Mothership, A, B], firstEscortIndex is 1: B passes true and A,
	/// destroyed last, passes false. With no escorts the index stays -1 and nothing is destroyed.
	/// </summary>
	private void DestroyAllShipsButMothership(Fleet fleet)
	{
		int firstEscortIndex = -1;
		for (int i = 0; i < fleet.Ships.Count; i++)
		{
			Ship ship = fleet.Ships[i];
			if (!(ship is Mothership))
			{
				firstEscortIndex = i;
				break;
			}
		}
		for (int shipIndex = fleet.Ships.Count - 1; shipIndex >= 0; shipIndex--)
		{
			Ship fleetShip = fleet.Ships[shipIndex];
			if (!(fleetShip is Mothership))
			{
				bool isFirstEscort = shipIndex == firstEscortIndex;
				DestroyShip(fleetShip, true, false, false, -1, !isFirstEscort);
			}
		}
	}

	/// <summary>
	/// Wrecks every mothership in fleets that are not in an encounter. Fleets are walked from last
	/// to first.
	/// </summary>
	private void ServerWreckAllMotherships()
	{
		for (int fleetIndex = fleets.Count - 1; fleetIndex >= 0; fleetIndex--)
		{
			Fleet fleet = fleets[fleetIndex];
			if (fleet.IsInEncounter)
			{
				continue;
			}
			if (Mothership.FleetContainsMothership(fleet))
			{
				for (int i = 0; i < fleet.Ships.Count; i++)
				{
					Mothership mothership = fleet.Ships[i] as Mothership;
					if (mothership != null)
					{
						mothership.Wreck(-1);
					}
				}
			}
		}
	}

	/// <summary>
	/// Must run with a server controller. Eliminated empires are skipped.
	/// </summary>
	private void ServerAutoUpgradeUnlockableShipDesigns()
	{
		Game.AssertNotNull(empire.PlayerControllers.Server);
		if (empire.HasBeenEliminated)
		{
			return;
		}
		for (int i = 0; i < AvailableShipDesigns.Count; i++)
		{
			ShipDesign shipDesign = AvailableShipDesigns[i];
			if (!shipDesign.HasUnlockPrerequisites)
			{
				continue;
			}
			// A design's GUID is recorded once all its prerequisites pass, so each design gets at
			// most one auto-upgrade attempt.
			if (autoUpgradedUnlockableShipDesigns.Contains(shipDesign.GUID))
			{
				continue;
			}
			bool hasUnmetPrerequisite = false;
			for (int j = 0; j < shipDesign.UnlockPrerequisites.Length; j++)
			{
				Cyrotor.Unity.Framework.Prerequisite prerequisite = shipDesign.UnlockPrerequisites[j];
				if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisite(empire.SimulationObject, prerequisite))
				{
					hasUnmetPrerequisite = true;
					break;
				}
			}
			if (hasUnmetPrerequisite)
			{
				continue;
			}
			// The GUID is recorded before the CanAutoUpgradeShipDesign check, so a design that
			// cannot upgrade at this moment is not retried on later passes.
			autoUpgradedUnlockableShipDesigns.Add(shipDesign.GUID);
			if (shipDesign.CanAutoUpgradeShipDesign())
			{
				shipDesign.AutoUpgradeShipDesign(empire.PlayerControllers.Server, false);
			}
		}
	}

	/// <summary>
	/// Removes all fleets without destruction events, then destroys probes from last to first.
	/// </summary>
	private void ClientDestroyAllEntitiesButMotherships()
	{
		RemoveAndDestroyAllFleets(false);
		for (int probeIndex = Probes.Count - 1; probeIndex >= 0; probeIndex--)
		{
			DestroyProbe(Probes[probeIndex]);
		}
	}

	/// <summary>
	/// For every conditional definition whose prerequisites the star system meets, each of its
	/// descriptors is added to the new ship.
	/// </summary>
	private void ApplyShipConditionalConstructionEffects(Ship newShip, ColonizedStarSystem colonizedStarSystem)
	{
		for (int i = 0; i < shipBonusEffectDefinitions.Count; i++)
		{
			ShipConditionalConstructionEffectDefinition shipConditionalConstructionEffectDefinition = shipBonusEffectDefinitions[i];
			if (!PrerequisiteHelper.CheckPrerequisites(colonizedStarSystem, shipConditionalConstructionEffectDefinition))
			{
				continue;
			}
			SimulationDescriptor[] descriptors = shipConditionalConstructionEffectDefinition.Descriptors;
			for (int j = 0; j < descriptors.Length; j++)
			{
				SimulationDescriptor item = descriptors[j];
				newShip.AddDescriptor(item, false);
			}
		}
	}

	/// <summary>
	/// Moves any local manpower above the local maximum into the empire's manpower resource, then
	/// sets the local stock to the maximum. Stock 105.5 with maximum 100 transfers 5.5. An excess
	/// of 0.01 or less is left in place.
	/// </summary>
	private void TransferExcessManpowerToEmpire(ILocalManpowerHolder manpowerHolder)
	{
		float localManpowerStock = manpowerHolder.GetLocalManpowerStock();
		float maximumLocalManpower = manpowerHolder.GetMaximumLocalManpower();
		float excessManpower = localManpowerStock - maximumLocalManpower;
		if (!(excessManpower <= 0.01f))
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(departmentOfTheTreasury);
			departmentOfTheTreasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireManpower, excessManpower);
			manpowerHolder.SetLocalManpowerStock(maximumLocalManpower);
		}
	}

	/// <summary>
	/// Returns the hangar of the first colonized star system, in the interior department's order,
	/// that has one. Returns null if there is no interior department, no colonized system, or no
	/// matching hangar.
	/// </summary>
	private Garrison GetGarrisonToTeleportDestroyedShip()
	{
		if (departmentOfTheInterior == null)
		{
			return null;
		}
		if (departmentOfTheInterior.ColonizedStarSystems.Count == 0)
		{
			return null;
		}
		for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			GameEntityGUID gUID = departmentOfTheInterior.ColonizedStarSystems[i].GUID;
			Hangar value;
			if (HangarsByGameEntityGUID.TryGetValue(gUID, out value))
			{
				return value;
			}
		}
		return null;
	}

	private void NotifyGameplayUnlocked()
	{
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.Notify(new EventGameplayUnlockedMilitary(empire));
	}

	/// <summary>
	/// Only the Completed action is handled; other construction changes are ignored. The context
	/// must be the colonized star system that built the ship.
	/// </summary>
	private void DepartmentOfDefense_ShipDesignConstructionchange(object sender, ConstructionChangeEventArgs e)
	{
		Game.AssertNotNull(e.Construction.ConstructibleElement);
		Game.Assert(e.Construction.ConstructibleElement.Category == ShipDesign.ReadOnlyCategory);
		Game.Assert(e.Context is ColonizedStarSystem);
		ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)(e.Context);
		switch (e.Action)
		{
		case ConstructionChangeEventAction.Completed:
			{
				ShipDesign shipDesign = e.Construction.ConstructibleElement as ShipDesign;
				Game.Assert(shipDesign != null, "IConstructible is not a ShipDesign.");
				Ship ship;
				Hangar hangar = GetHangar(colonizedStarSystem);
				Game.AssertNotNull(hangar);
				// A mothership design gets its own new fleet at the system's position:
				// AdditionalGUIDs[0] names the fleet and [1] the ship. Only this branch adds the
				// hangar's creation experience.
				if (shipDesign.IsMothershipDesign)
				{
					Game.Assert(e.Construction.AdditionalGUIDs.Length >= 2, "Insufficient AdditionalGUIDs");
					Fleet fleet = CreateFleet(e.Construction.AdditionalGUIDs[0], colonizedStarSystem.NodePosition, false, null);
					ship = CreateShipInGarrison(e.Construction.AdditionalGUIDs[1], shipDesign, fleet, false);
					BoardPopulationOnShip(ship, fleet);
					ship.AddExperience(hangar.ExperienceAtShipCreation);
				}
				else
				{
					// Other designs go into the system's hangar, using AdditionalGUIDs[0] as the
					// ship GUID.
					Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
					ship = CreateShipInGarrison(e.Construction.AdditionalGUIDs[0], shipDesign, hangar, false);
					BoardPopulationOnShip(ship, hangar);
				}
				IEventService eventService = Services.GetService<IEventService>();
				eventService.Notify(new EventShipConstructed(base.Empire as Empire, ship));
				break;
			}
		}
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		CheckManpowerUpgradeAutoUnlock();
		CheckPlayUnlockedByTechnology(technology as ScienceConstructibleElement);
		// The private flag makes the military-unlock event fire only the first time the unlock
		// condition is seen true.
		if (MilitaryScreenGameplayUnlocked && !privateMilitaryScreenGameplayUnlocked)
		{
			privateMilitaryScreenGameplayUnlocked = true;
			NotifyGameplayUnlocked();
		}
		if (empire.PlayerControllers.Server != null)
		{
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			Game.AssertNotNull(endTurnService);
			IEndTurnControl endTurnControl = endTurnService as IEndTurnControl;
			Game.AssertNotNull(endTurnControl);
			// The auto-upgrade pass is skipped when the last client state was turn end.
			if (!(endTurnControl.LastGameClientState is GameClientState_Turn_End))
			{
				ServerAutoUpgradeUnlockableShipDesigns();
			}
		}
	}

	private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Any change to colonized systems marks manpower refill for recomputation.
		ManpowerRefillDirty = true;
	}

	/// <summary>
	/// While a minigame runs, each fleet is told this empire's team. Once it finishes, each fleet
	/// is told it ended.
	/// </summary>
	private void MinigamesManagementService_MinigamesUpdated(object sender, MinigameUpdatedEventArgs e)
	{
		if (!e.Minigame.IsFinished)
		{
			MinigameTeam team = e.Minigame.GetTeam(empire);
			for (int i = 0; i < Fleets.Count; i++)
			{
				Fleets[i].OnMinigameUpdated(e.Minigame, team);
			}
		}
		else
		{
			for (int j = 0; j < Fleets.Count; j++)
			{
				Fleets[j].OnMinigameTerminated(e.Minigame);
			}
		}
	}

	private void EncounterPlayDeck_UnlockedSlotCountsChanged(object sender, EncounterPlayDeckUnlockedSlotsCountChangedEventArgs e)
	{
		// Only a growth of exactly one slot raises the new-slot event. Jumps of two or more, and
		// decreases, raise nothing.
		if (e.NewCount - e.OldCount == 1)
		{
			IEventService eventService = Services.GetService<IEventService>();
			eventService.Notify(new EventPlayDeckNewSlot(base.Empire as Empire));
		}
	}

	/// <summary>
	/// Finishes without yielding. This empire refuses the replay of each replayable encounter that
	/// is in the Report state and has it as a contender.
	/// </summary>
	private IEnumerator GameClientState_Turn_Finished_RefuseEncountersReplay(string context, string name)
	{
		IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
		foreach (Encounter item in encounterRepositoryService)
		{
			if (item.CanBeReplayed && item.State == EncounterState.Report && item.GetContenderByEmpireIndex(base.Empire.Index) != null)
			{
				item.OnReplayRefusedBy(empire);
			}
		}
		yield break;
	}

	private IEnumerator CreateFleetFromShipDesignNameProcessor(OrderCreateFleetFromShipDesignName order)
	{
		return new CreateFleetFromShipDesignNameIterator { order = order, department = this };
	}

	/// <summary>
	/// Single-step iterator: state 0 runs the whole order once. state is reset to -1 first, so any
	/// later MoveNext returns false at once. Every path returns false and current is never set, so
	/// callers see an empty sequence after the work is done.
	/// </summary>
	private sealed class CreateFleetFromShipDesignNameIterator : IEnumerator, IDisposable, IEnumerator<object>
	{
		internal OrderCreateFleetFromShipDesignName order;

		internal DepartmentOfDefense department;

		internal object current;

		internal bool disposed;

		internal int state;

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return current;
			}
		}

		object IEnumerator.Current => current;

		[DebuggerHidden]
		public CreateFleetFromShipDesignNameIterator()
		{ }

		public bool MoveNext()
		{
			int currentState = state;
			state = -1;
			if (currentState != 0)
			{
				return false;
			}
			Game.AssertNotNull(order);
			order.Log();
			// An invalid fleet GUID aborts before any fleet is created.
			if (!order.FleetGUID.IsValid)
			{
				Game.LogWarning("The fleet GUID is not valid");
				return false;
			}
			Fleet fleet = department.CreateFleet(order.FleetGUID, order.Position, false, null);
			fleet.EmpireStateAtCreation = order.FleetMinorStateAtCreation;
			SimulationDescriptor simulationDescriptor = null;
			int shipGUIDIndex = 0;
			// ShipDesigns, ShipDesignGUIDs and ShipDesignModels are read in parallel by i, while
			// ShipGUIDs is read by the running count shipGUIDIndex across all designs. Amounts 2 and 3 need
			// five ShipGUIDs: 0-1 for the first design and 2-4 for the second.
			for (int i = 0; i < order.ShipDesigns.Length; i++)
			{
				OrderCreateFleetFromShipDesignName.NameAndAmount nameAndAmount = order.ShipDesigns[i];
				ShipDesign shipDesign = null;
				GameEntityGUID gameEntityGUID = order.ShipDesignGUIDs[i];
				uint shipDesignModel = order.ShipDesignModels[i];
				// An invalid design GUID means an existing available design is looked up by name.
				// A valid one creates, registers and adds a new design.
				if (!gameEntityGUID.IsValid)
				{
					shipDesign = GetShipDesignByDefinitionName(department.AvailableShipDesigns, nameAndAmount.Name);
				}
				else
				{
					shipDesign = department.CreateShipDesignFromDefinitionName(gameEntityGUID, shipDesignModel, 0u, nameAndAmount.Name);
					department.RegisterShipDesign(shipDesign);
					department.AddShipDesign(shipDesign);
				}
				// Failing here leaves the fleet and any ships created for earlier designs in
				// place.
				if (shipDesign == null)
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid ShipDesign.", department.empire, order.GetType());
					return false;
				}
				for (int j = 0; j < nameAndAmount.Amount; j++)
				{
					// The final argument to CreateShipInGarrison is true for every ship except the
					// very last one of the last design. With amounts 2 and 3, only i = 1, j = 2
					// passes false.
					bool isLastShip = i == order.ShipDesigns.Length - 1 && j == nameAndAmount.Amount - 1;
					Ship ship = department.CreateShipInGarrison(order.ShipGUIDs[shipGUIDIndex], shipDesign, fleet, !isLastShip);
					if (order.LockShipsInTheFleet)
					{
						// The descriptor is resolved on first use and then reused for the
						// remaining ships.
						if (simulationDescriptor == null)
						{
							SimulationDescriptorReference reference = new SimulationDescriptorReference("AlwaysInSameFleet");
							simulationDescriptor = SimulationDescriptorReference.GetSimulationDescriptorFromXmlReference(reference, ref simulationDescriptor);
						}
						ship.AddDescriptor(simulationDescriptor, false);
					}
					department.BoardPopulationOnShip(ship, fleet);
					shipGUIDIndex++;
				}
			}
			if (!StaticString.IsNullOrEmpty(order.FleetName))
			{
				fleet.LocalizedName = Gui.Localize(order.FleetName);
			}
			// When a hero definition is named, the hero is created and recruited, then given a
			// role in the new fleet. An unknown definition fails the order after the ships are
			// already created.
			if (!StaticString.IsNullOrEmpty(order.HeroDefinitionName))
			{
				DepartmentOfEducation departmentOfEducation = department.empire.GetAgency<DepartmentOfEducation>();
				Game.AssertNotNull(departmentOfEducation);
				IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
				Game.AssertNotNull(database);
				if (!database.TryGetValue(order.HeroDefinitionName, out HeroDefinition value))
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HeroDefinition {2}", department.empire, order.GetType(), order.HeroDefinitionName);
					return false;
				}
				Hero hero = departmentOfEducation.CreateHero(value, order.HeroGUID, order.HeroShipGUID, order.HeroShipDesignGUID, order.HeroShipModel, 1);
				departmentOfEducation.RecruitHero(hero, -1);
				hero.SetRole(new HeroRole(fleet), false);
			}
			// A minigame GUID requires both the minigame entity and the named team to exist;
			// otherwise the order fails after the fleet is built.
			if (order.MinigameGUID.IsValid)
			{
				if (!department.gameEntityRepositoryService.Target.TryGetValue(order.MinigameGUID, out Minigame minigame))
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", department.GetType(), order.GetType(), order.MinigameGUID);
					return false;
				}
				MinigameTeam team = minigame.GetTeam(order.MinigameTeamName);
				if (team == null)
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} has no team '{3}'", department.GetType(), order.GetType(), minigame, order.MinigameTeamName);
					return false;
				}
				fleet.SetMinigameTeam(order.MinigameGUID, team);
			}
			// The empire is refreshed once, after all ships, the hero and the team are in place.
			department.empire.Refresh(false);
			return false;
		}

		[DebuggerHidden]
		public void Dispose()
		{
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}
	}
}
