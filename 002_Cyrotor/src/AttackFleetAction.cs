/*
 * Has a fleet attack a garrison fleet at its orbit. On the server it prices attacking and
 * defending per-ship costs from the definition. Unless the defending fleet is automated, it posts
 * an order to create an encounter under a newly generated GUID and cancels the action if that
 * order fails. It then follows the encounter through repository and state events: it debits costs
 * from the ships of each side when the report is validated and terminates when the encounter
 * finishes. Automated defenders get no encounter, and at finalize the automated fleets of that
 * empire docked at the node are emptied for money. Orbit, empire and encounter GUIDs plus costs go
 * to a binary stream and are resolved again in Load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Assets.Scripts.Cyrotor.Endless.Space2.Event;

public class AttackFleetAction : FleetAction
{
	/// <summary>
	/// Looks up the shared definition once, by ActionDefinitionReference. Both static cost checks
	/// depend on it, so a missing definition trips the assert the first time the type is used.
	/// </summary>
	static AttackFleetAction()
	{
		if (ActionDefinition == null)
		{
			ActionDefinition = (EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference) as AttackFleetActionDefinition);
			Game.AssertNotNull(ActionDefinition);
		}
	}

	public AttackFleetAction(ulong entityActionID, AttackFleetActionDefinition definition, Fleet fleet, EntityActionContext_Garrison context) : base(entityActionID, definition, fleet, context)
	{
		// Orbit is the node at the attacking fleet's position. The setter also records orbitGUID,
		// which Serialize writes and Load resolves.
		this.Orbit = fleet.Position.GetOrbit();
		Game.AssertNotNull(this.Orbit);
		this.AttackedEmpire = context.Garrison.Empire;
		Game.AssertNotNull(this.AttackedEmpire);
		this.AttackingEmpire = fleet.Empire;
		Game.AssertNotNull(this.AttackingEmpire);
	}

	/// <summary>
	/// Leaves orbit, empires and costs unset. Deserialize then fills the GUIDs and costs, and Load
	/// resolves the GUIDs to objects.
	/// </summary>
	protected AttackFleetAction()
	{
		this.Encounter = null;
	}

	public override bool SkipSerialization
	{
		get { return true; }
	}

	public AttackFleetActionDefinition AttackFleetActionDefinition
	{
		get { return this.Definition as AttackFleetActionDefinition; }
	}

	public EntityActionContext_Garrison Context_Garrison
	{
		get { return this.Context as EntityActionContext_Garrison; }
	}

	/// <summary>
	/// The setter keeps orbitGUID in step with the node, and null maps to GameEntityGUID.Zero.
	/// </summary>
	public GameNode Orbit
	{
		get { return this.privateOrbit; }
		private set
		{
			this.privateOrbit = value;
			this.orbitGUID = (value != null ? value.GUID : GameEntityGUID.Zero);
		}
	}

	/// <summary>
	/// The setter keeps attackedEmpireGUID in step with the empire, and null maps to
	/// GameEntityGUID.Zero.
	/// </summary>
	public Empire AttackedEmpire
	{
		get { return this.privateAttackedEmpire; }
		private set
		{
			this.privateAttackedEmpire = value;
			this.attackedEmpireGUID = (value != null ? value.GUID : GameEntityGUID.Zero);
		}
	}

	public Empire AttackingEmpire
	{
		get;
		private set;
	}

	/// <summary>
	/// Null when the garrison is not a fleet. IsInstantaneous and ClientFinalize both read through
	/// this property.
	/// </summary>
	public Fleet AttackedFleet
	{
		get { return this.Context_Garrison.Garrison as Fleet; }
	}

	public Encounter Encounter
	{
		get;
		private set;
	}

	/// <summary>
	/// Automated defenders are resolved without an encounter: ServerInitialize skips creating one,
	/// and ClientUpdate terminates the action.
	/// </summary>
	public bool IsInstantaneous
	{
		get { return this.AttackedFleet.IsAutomated; }
	}

	/// <summary>
	/// Passes the main garrison of the encounter's first defender group as the "Target" variable,
	/// so the definition's cost formula is evaluated against the defending fleet. The context
	/// argument decides whose resources are checked.
	/// </summary>
	public static bool CheckAttackingShipCost(ICostResolutionContext costResolutionContext, Encounter encounter)
	{
		Fleet fleet = encounter.GetFirstGroupByRole(EncounterGroupRole.Defender).GetMainGarrison().Garrison as Fleet;
		Game.AssertNotNull(fleet);
		KeyValuePair<StaticString, object>[] interpreterContextVariables = new KeyValuePair<StaticString, object>[]
		{
			new KeyValuePair<StaticString, object>("Target", fleet.SimulationObject)
		};
		return AttackFleetAction.ActionDefinition.CheckAttackingShipCost(costResolutionContext, interpreterContextVariables);
	}

	public static bool CheckDefendingShipCost(ICostResolutionContext costResolutionContext)
	{
		return AttackFleetAction.ActionDefinition.CheckDefendingShipCost(costResolutionContext);
	}

	/// <summary>
	/// The field order here must match Deserialize exactly: three GUIDs as ulong, then each cost
	/// array as a count followed by name and value pairs. Both arrays must be non-null, which
	/// ServerInitialize ensures by assigning an empty array when no cost is defined.
	/// </summary>
	public override void Serialize(global::System.IO.BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write((ulong)this.orbitGUID);
		writer.Write((ulong)this.attackedEmpireGUID);
		writer.Write((ulong)this.encounterGUID);
		writer.Write(this.attackingComputedCosts.Length);
		for (int index = 0; index < this.attackingComputedCosts.Length; index++)
		{
			writer.Write((string)this.attackingComputedCosts[index].ResourceName);
			writer.Write(this.attackingComputedCosts[index].Value);
		}
		writer.Write(this.defendingComputedCosts.Length);
		for (int index = 0; index < this.defendingComputedCosts.Length; index++)
		{
			writer.Write((string)this.defendingComputedCosts[index].ResourceName);
			writer.Write(this.defendingComputedCosts[index].Value);
		}
	}

	public override void Deserialize(global::System.IO.BinaryReader reader)
	{
		base.Deserialize(reader);
		// GUIDs are only stored here. The objects they refer to are resolved later in Load.
		this.orbitGUID = (GameEntityGUID)reader.ReadUInt64();
		this.attackedEmpireGUID = (GameEntityGUID)reader.ReadUInt64();
		this.encounterGUID = (GameEntityGUID)reader.ReadUInt64();
		int costCount = reader.ReadInt32();
		this.attackingComputedCosts = new EntityActionComputedCost[costCount];
		for (int index = 0; index < costCount; index++)
		{
			string str = reader.ReadString();
			float costValue = reader.ReadSingle();
			this.attackingComputedCosts[index] = new EntityActionComputedCost(str, costValue);
		}
		costCount = reader.ReadInt32();
		this.defendingComputedCosts = new EntityActionComputedCost[costCount];
		for (int index = 0; index < costCount; index++)
		{
			string str = reader.ReadString();
			float costValue = reader.ReadSingle();
			this.defendingComputedCosts[index] = new EntityActionComputedCost(str, costValue);
		}
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
		// The subscription comes before the lookup, so an encounter added to the repository later
		// is still picked up by EncounterRepositoryService_EncounterRepositoryChange. An encounter
		// that already exists is hooked directly below.
		encounterRepository.EncounterRepositoryChange += this.EncounterRepositoryService_EncounterRepositoryChange;
		Encounter encounter = null;
		if (encounterRepository.TryGetValue(this.encounterGUID, out encounter))
		{
			this.Encounter = encounter;
			this.Encounter.StateChanged += this.Encounter_StateChanged;
		}
		IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		// If the orbit entity cannot be found, a warning is logged and the load fails.
		if (!entityRepositoryService.TryGetValue(this.orbitGUID, out gameEntity))
		{
			Game.LogWarning("{0} could not retrieve entity #{1}", new object[]
			{
				base.GetType(),
				this.orbitGUID
			});
			return false;
		}
		this.Orbit = (gameEntity as GameNode);
		Game.AssertNotNull(this.Orbit);
		// While the action lives, the orbit is flagged as in an encounter, and fleets that dock or
		// leave have their flag set or cleared by Orbit_OnDockedEntitiesCollectionChanged. Release
		// undoes both.
		this.Orbit.OnDockedEntitiesCollectionChanged += this.Orbit_OnDockedEntitiesCollectionChanged;
		this.Orbit.IsInEncounter = true;
		IGameEntity attackedEmpireEntity;
		if (!entityRepositoryService.TryGetValue(this.attackedEmpireGUID, out attackedEmpireEntity))
		{
			Game.LogWarning("{0} could not retrieve entity #{1}", new object[]
			{
				base.GetType(),
				this.attackedEmpireGUID
			});
			return false;
		}
		this.AttackedEmpire = (attackedEmpireEntity as Empire);
		Game.AssertNotNull(this.AttackedEmpire);
		// The attacking empire is not serialized, so it is taken from the fleet again.
		this.AttackingEmpire = this.Fleet.Empire;
		Game.AssertNotNull(this.AttackingEmpire);
		return true;
	}

	/// <summary>
	/// Unhooks the event handlers and clears the orbit flag before the base release. The repository
	/// handler is removed only through the reference captured when the encounter was added.
	/// </summary>
	public override void Release()
	{
		if (this.Encounter != null)
		{
			this.Encounter.StateChanged -= this.Encounter_StateChanged;
			this.Encounter = null;
		}
		this.AttackingEmpire = null;
		this.AttackedEmpire = null;
		if (this.Orbit != null)
		{
			this.Orbit.OnDockedEntitiesCollectionChanged -= this.Orbit_OnDockedEntitiesCollectionChanged;
			this.Orbit.IsInEncounter = false;
			this.Orbit = null;
		}
		if (this.encounterRepositoryService != null)
		{
			this.encounterRepositoryService.EncounterRepositoryChange -= this.EncounterRepositoryService_EncounterRepositoryChange;
		}
		base.Release();
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		Game.Assert(!this.Fleet.IsEmpty);
		Game.Assert(!this.Context_Garrison.Garrison.IsEmpty);
		Fleet fleet = this.Context_Garrison.Garrison as Fleet;
		Game.AssertNotNull(fleet);
		KeyValuePair<StaticString, object>[] interpreterContextVariables = new KeyValuePair<StaticString, object>[]
		{
			new KeyValuePair<StaticString, object>("Target", fleet.SimulationObject)
		};
		// Each side's costs are priced once, against its first ship or its hero ship when it has
		// none, with the defending fleet as Target. The same per-ship array is later debited from
		// every ship of that side, so a cost of 5 with three attacking ships takes 5 from each, 15
		// in all.
		if (this.AttackFleetActionDefinition.AttackingShipCost != null)
		{
			if (this.Fleet.Ships.Count > 0)
			{
				this.attackingComputedCosts = this.BuildShipCosts(this.AttackFleetActionDefinition.AttackingShipCost, this.Fleet.Ships[0], interpreterContextVariables);
			}
			else
			{
				this.attackingComputedCosts = this.BuildShipCosts(this.AttackFleetActionDefinition.AttackingShipCost, this.Fleet.HeroShip, interpreterContextVariables);
			}
		}
		else
		{
			this.attackingComputedCosts = new EntityActionComputedCost[0];
		}
		if (this.AttackFleetActionDefinition.DefendingShipCost != null)
		{
			if (this.Context_Garrison.Garrison.Ships.Count > 0)
			{
				this.defendingComputedCosts = this.BuildShipCosts(this.AttackFleetActionDefinition.DefendingShipCost, this.Context_Garrison.Garrison.Ships[0], interpreterContextVariables);
			}
			else
			{
				this.defendingComputedCosts = this.BuildShipCosts(this.AttackFleetActionDefinition.DefendingShipCost, this.Context_Garrison.Garrison.HeroShip, interpreterContextVariables);
			}
		}
		else
		{
			this.defendingComputedCosts = new EntityActionComputedCost[0];
		}
		// Only non-automated defenders get an encounter. Its GUID is generated now so the
		// repository change handler can recognise the encounter when it is added.
		if (!this.IsInstantaneous)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);
			this.encounterGUID = gameEntityRepositoryService.GenerateGUID();
			if (!this.encounterGUID.IsValid)
			{
				return false;
			}
			ISimulationObjectProvider simulationObjectProvider = this.Orbit as ISimulationObjectProvider;
			// Replay is allowed only when the orbit provides a simulation object whose
			// AllowSpaceBattleReplay value is above zero.
			bool allowSpaceBattleReplay = simulationObjectProvider != null && simulationObjectProvider.SimulationObject != null && simulationObjectProvider.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.AllowSpaceBattleReplay) > 0f;
			Ticket ticket;
			OrderCreateEncounter order = new OrderCreateEncounter(this.Fleet, this.Context_Garrison.Garrison, this.Orbit, this.encounterGUID, allowSpaceBattleReplay, 0UL);
			// The result of the order arrives later in OnCreateEncounterOrderProcessed.
			this.Fleet.Empire.PlayerControllers.Server.PostOrder(order, out ticket, OnCreateEncounterOrderProcessed);
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// At most one notification is sent per attack, because the loop stops at the first
			// civilian ship. A privateering attacker sends none.
			for (int index = 0; index < AttackedFleet.Ships.Count; ++index)
			{
				if (AttackedFleet.Ships[index].IsCivilianShip && !Fleet.IsPrivateering)
				{
					eventService.Notify(new AIEventCivilianShipAttacked(AttackingEmpire, AttackedEmpire));
					break;
				}
			}
		}
		return true;
	}

	protected override void ClientUpdate()
	{
		base.ClientUpdate();
		// Instantaneous attacks end on the first client update, since no encounter will report
		// Finished for them.
		if (this.IsInstantaneous)
		{
			this.TerminateAction();
		}
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// Flags every fleet docked at the orbit now. Fleets that dock later are flagged by the
		// docked-collection handler.
		this.MarkOrbitingFleetsAsInEncounter(true);
		DepartmentOfForeignAffairs departmentOfForeignAffairs = this.AttackedEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		Cyrotor.Unity.Simulation.SimulationObjectWrapper diplomaticEmpireSimulationObject = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(this.FleetEmpireIndex);
		if (diplomaticEmpireSimulationObject != null)
		{
			// A positive TurnsBeforeAttackIsAllowed toward the attacker is reset to zero, the
			// attacked empire is refreshed, and both empires are told the restriction was
			// cancelled. A value of zero or less is left unchanged.
			float turnsBeforeAttackIsAllowed = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed);
			if (turnsBeforeAttackIsAllowed > 0f)
			{
				diplomaticEmpireSimulationObject.SetPropertyBaseValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed, 0f);
				this.AttackedEmpire.Refresh(false);
				IEventService eventService = Services.GetService<IEventService>();
				Game.AssertNotNull(eventService);
				eventService.Notify(new EventEmpireCancelledAttackRestriction(this.Fleet.Empire, this.Fleet.Empire, this.AttackedEmpire));
				eventService.Notify(new EventEmpireCancelledAttackRestriction(this.AttackedEmpire, this.Fleet.Empire, this.AttackedEmpire));
			}
		}
		// Captured here so the attack event sent in ClientFinalize can report it.
		this.involvesPrivateers = (this.Fleet.IsPrivateering || this.AttackedFleet.IsPrivateering);
	}

	protected override void ClientFinalize()
	{
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.Notify(new EventFleetHasAttackedAnEnemy(this.AttackingEmpire, this.Fleet, this.AttackedEmpire, this.involvesPrivateers));
		eventService.Notify(new EventFleetGotAttackedByAnEnemy(this.AttackedEmpire, this.AttackedFleet));
		this.MarkOrbitingFleetsAsInEncounter(false);
		// The sweep runs only when the automated defender survived. Every non-destroyed automated
		// fleet of its displayed empire docked at the node is emptied, and each one's money gain
		// is added up and paid to the attacker. For example, two fleets worth 30 and 20 give
		// destroyedCount 2 and moneyGain 50.
		if (this.AttackedFleet != null && !this.AttackedFleet.Destroyed && this.AttackedFleet.IsAutomated)
		{
			GameNode gameNode = this.AttackedFleet.GetGameNode();
			Game.AssertNotNull(gameNode);
			Empire displayedEmpire = this.AttackedFleet.DisplayedEmpire;
			DepartmentOfDefense departmentOfDefense = displayedEmpire.GetAgency<DepartmentOfDefense>();
			Game.AssertNotNull(departmentOfDefense);
			float moneyGain = 0f;
			int destroyedCount = 0;
			// Iterating from the end keeps the index valid if emptying a fleet removes it from
			// DockedEntities.
			for(int i = gameNode.DockedEntities.Count - 1;i >= 0;i--)
			{
				Fleet fleet = gameNode.DockedEntities[i];
				if (!fleet.Destroyed && fleet.IsAutomated && fleet.Empire == displayedEmpire)
				{
					++destroyedCount;
					moneyGain += fleet.GetPropertyValue(SimulationProperties.Fleet.AutomatedFleetMoneyGainOnDestruction);
					eventService.Notify(new EventAutomatedFleetLost(fleet.Empire, this.AttackingEmpire, fleet));
					departmentOfDefense.OnFleetEmptied(fleet);
				}
			}
			DepartmentOfTheTreasury treasury = this.AttackingEmpire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(treasury);
			treasury.TryTransferResources(this.AttackingEmpire, DepartmentOfTheTreasury.Resources.EmpireMoney, moneyGain);
			eventService.Notify(new EventEnemyAutomatedFleetsDestroyed(this.AttackingEmpire, displayedEmpire, gameNode, destroyedCount, moneyGain));
		}
		// The orbit is saved before base.ClientFinalize, so NotifyBattleFinished still receives
		// the node whatever the base finalize does to the action's fields.
		GameNode orbit = this.Orbit;
		base.ClientFinalize();
		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		Game.AssertNotNull(minorManagementService);
		minorManagementService.NotifyBattleFinished(orbit);
	}

	/// <summary>
	/// Produces one computed cost per cost in the provider, each valued by
	/// GetProductionCostWithBonus using the given ship as resolution context. A null ship, provider
	/// or cost list gives an empty array, never null.
	/// </summary>
	private EntityActionComputedCost[] BuildShipCosts(ICostProvider costProvider, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
	{
		if (costResolutionContext != null && costProvider != null && costProvider.Costs != null)
		{
			EntityActionComputedCost[] computedCosts = new EntityActionComputedCost[costProvider.Costs.Length];
			for (int i = 0; i < costProvider.Costs.Length; i++)
			{
				ICost cost = costProvider.Costs[i];
				float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, costProvider, cost, interpreterContextVariables);
				computedCosts[i] = new EntityActionComputedCost(cost.ResourceName, productionCostWithBonus);
			}
			return computedCosts;
		}
		return new EntityActionComputedCost[0];
	}

	/// <summary>
	/// Charges every ship listed in each group's initial setup, so ships are billed by their setup
	/// at the start of the encounter. Null and disposed ships are skipped. Encounter must already
	/// be set, which holds when this is reached through Encounter_StateChanged.
	/// </summary>
	private void DebitCosts()
	{
		if (this.attackingComputedCosts != null && this.attackingComputedCosts.Length > 0)
		{
			foreach (EncounterGroup encounterGroup in this.Encounter.GetGroupsByRole(EncounterGroupRole.Attacker))
			{
				for (int i = 0; i < encounterGroup.InitialSetup.FlotillaSetups.Count; ++i)
				{
					EncounterFlotillaSetup encounterFlotillaSetup = encounterGroup.InitialSetup.FlotillaSetups[i];
					for (int j = 0; j < encounterFlotillaSetup.ShipSetups.Count; ++j)
					{
						EncounterShipSetup encounterShipSetup = encounterFlotillaSetup.ShipSetups[j];
						Ship ship = encounterShipSetup.Ship;
						if (ship != null && !ship.Disposed)
						{
							this.DebitShipCost(ship, this.attackingComputedCosts);
						}
					}
				}
			}
		}
		if (this.defendingComputedCosts != null && this.defendingComputedCosts.Length > 0)
		{
			foreach (EncounterGroup encounterGroup in this.Encounter.GetGroupsByRole(EncounterGroupRole.Defender))
			{
				for (int i = 0; i < encounterGroup.InitialSetup.FlotillaSetups.Count; ++i)
				{
					EncounterFlotillaSetup encounterFlotillaSetup = encounterGroup.InitialSetup.FlotillaSetups[i];
					for (int j = 0; j < encounterFlotillaSetup.ShipSetups.Count; ++j)
					{
						EncounterShipSetup encounterShipSetup = encounterFlotillaSetup.ShipSetups[j];
						Ship ship = encounterShipSetup.Ship;
						if (ship != null && !ship.Disposed)
						{
							this.DebitShipCost(ship, this.defendingComputedCosts);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Each cost is negated and transferred on the ship's stock location, so a value of 5 removes
	/// 5. A failed transfer is logged and the remaining costs still run, and the ship's garrison is
	/// refreshed at the end. A null ship or array only logs an error.
	/// </summary>
	private void DebitShipCost(Ship ship, EntityActionComputedCost[] shipStock)
	{
		if (ship != null && shipStock != null)
		{
			Game.AssertNotNull(ship.Empire);
			DepartmentOfTheTreasury departmentOfTheTreasury = ship.Empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(departmentOfTheTreasury);
			for (int index = 0; index < shipStock.Length; index++)
			{
				EntityActionComputedCost entityActionComputedCost = shipStock[index];
				Game.AssertNotNull(entityActionComputedCost);
				float amount = -entityActionComputedCost.Value;
				if (!departmentOfTheTreasury.TryTransferResources(ship.StockLocationSimulationObject, entityActionComputedCost.ResourceName, amount))
				{
					Game.LogWarning("The entity action {0} failed to debit cost {1}: {2}.", new object[]
					{
						this.Definition.Name,
						entityActionComputedCost.ResourceName,
						entityActionComputedCost.Value
					});
				}
			}
			ship.Garrison.Refresh(false);
			return;
		}
		Game.LogError("The game entity should implement ICostResolutionContext to have the possibility to afford costs.", new object[0]);
	}

	/// <summary>
	/// Cancels the action through a posted order when the creation order was not processed, was of
	/// another order type, or left no encounter under its GUID in the repository.
	/// </summary>
	private void OnCreateEncounterOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		bool mustCancel = false;
		if (e.Result != PostOrderResponse.Processed)
		{
			Encounter.LogWarning("The encounter creation failed... We must cancel the action", new object[0]);
			mustCancel = true;
		}
		else if (e.Order is OrderCreateEncounter)
		{
			OrderCreateEncounter orderCreateEncounter = e.Order as OrderCreateEncounter;
			IEncounterRepositoryService encounterRepository = Services.GetService<IEncounterRepositoryService>();
			Game.AssertNotNull(encounterRepository);
			Encounter encounter;
			if (!encounterRepository.TryGetValue(orderCreateEncounter.EncounterGUID, out encounter))
			{
				mustCancel = true;
			}
		}
		else
		{
			mustCancel = true;
		}
		if (mustCancel)
		{
			OrderCancelEntityAction order = new OrderCancelEntityAction(this.Fleet.Empire.Index, base.Id, false);
			this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
		}
	}

	private void MarkOrbitingFleetsAsInEncounter(bool inEncounter)
	{
		// Affects only the fleets docked at this moment.
		global::System.Collections.ObjectModel.ReadOnlyCollection<Fleet> dockedEntities = this.Orbit.DockedEntities;
		for (int index = 0; index < dockedEntities.Count; index++)
		{
			dockedEntities[index].IsInEncounter = inEncounter;
		}
	}

	private void Orbit_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Fleet fleet = e.Element as Fleet;
		Game.AssertNotNull(fleet);
		// Fleets added to the orbit are flagged as in an encounter, and removed ones are cleared.
		fleet.IsInEncounter = (e.Action == CollectionChangeAction.Add);
	}

	private void Encounter_StateChanged(object sender, EncounterStateChangedEventArgs args)
	{
		// A validated report debits the costs and a finished encounter terminates the action. Any
		// other state is ignored.
		if (args.State == EncounterState.ReportValidated)
		{
			this.DebitCosts();
			return;
		}
		if (args.State == EncounterState.Finished)
		{
			this.TerminateAction();
		}
	}

	private void EncounterRepositoryService_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs args)
	{
		// Reacts only when this action's encounter is added. A non-replayable encounter
		// unsubscribes at once. A replayable one keeps the subscription, so a later addition under
		// the same GUID is hooked as well, until Release removes the handler.
		if (args.Action == EncounterRepositoryChangeAction.Add && args.EncounterGUID == this.encounterGUID)
		{
			this.encounterRepositoryService = (sender as IEncounterRepositoryService);
			Game.AssertNotNull(this.encounterRepositoryService);
			Encounter encounter = null;
			if (!this.encounterRepositoryService.TryGetValue(this.encounterGUID, out encounter))
			{
				// Throws when the repository announced the addition but cannot return the
				// encounter.
				throw new Cyrotor.Diagnostics.Exception("The encounter #{0} cannot be found.", new object[]
				{
					this.encounterGUID
				});
			}
			this.Encounter = encounter;
			if (!this.Encounter.CanBeReplayed)
			{
				this.encounterRepositoryService.EncounterRepositoryChange -= this.EncounterRepositoryService_EncounterRepositoryChange;
			}
			this.Encounter.StateChanged += this.Encounter_StateChanged;
		}
	}

	public static readonly StaticString ActionDefinitionReference = "AttackFleetAction";

	private static readonly AttackFleetActionDefinition ActionDefinition;

	/// <summary>
	/// Per-ship costs priced in ServerInitialize, kept through serialization, and debited when the
	/// report is validated.
	/// </summary>
	private EntityActionComputedCost[] attackingComputedCosts;

	private EntityActionComputedCost[] defendingComputedCosts;

	private GameEntityGUID orbitGUID;

	private GameEntityGUID attackedEmpireGUID;

	private GameEntityGUID encounterGUID;

	private GameNode privateOrbit;

	private Empire privateAttackedEmpire;

	private List<EncounterGroup> encounterGroupToRestore;

	/// <summary>
	/// Set only by the repository add event, and used by Release to unsubscribe.
	/// </summary>
	private IEncounterRepositoryService encounterRepositoryService;

	private bool involvesPrivateers;
}
