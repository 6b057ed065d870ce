/*
 * Fleet action that drains resources from a colonized star system and turns what each draining
 * fleet takes into lifeforce. The static UpdateLeechValues recomputes this for one system. It
 * counts each action of the leeching empire that targets the system and has not passed its Main
 * state, and scales demand down when the system cannot supply it. It writes the results as
 * Leeched<resource> properties on the system and as NetLifeforce on each fleet. Instances do not
 * compute values themselves: the handlers hooked in Load only set the system's LeechDirty flag or
 * terminate the action. ClientInitialize tags the system and sends start events; ClientFinalize
 * removes the tag, zeroes fleet lifeforce and sends stop events.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TransferResourcesFleetAction : FleetAction, ISerializable
{
	/// <summary>
	/// This name is used both to look up the descriptor added to the system and to check, on
	/// finalize, whether a tag of that name remains.
	/// </summary>
	private static readonly StaticString TransferResourcesTag = "IsTransferringResources";
	/// <summary>
	/// Per-fleet working record for UpdateLeechValues. It holds the most the fleet could drain per
	/// turn for each resource, and the lifeforce its actual share converts to.
	/// </summary>
	private class LeechInfo
	{
		public Fleet Fleet { get; private set; }
		public Dictionary<StaticString, float> MaximumLeechedResources { get; private set; }
		public float LeechedLifeforce { get; set; }
		
		public LeechInfo(Fleet fleet)
		{
			Fleet = fleet;
			MaximumLeechedResources = new Dictionary<StaticString, float>();
		}
	}

	private IEventService eventService;
	private IColonizedStarSystemRepositoryService repositoryService;
	private DepartmentOfForeignAffairs departmentOfForeignAffairs;
	/// <summary>
	/// Set when the fleet's composition changes, so that the next empty-stock termination in
	/// ColonizedStarSystem_Refreshed does not send the stock-empty event.
	/// </summary>
	private bool dontSendNextEvent;
	/// <summary>
	/// Last leechable amount seen for each resource, used to detect changes between system
	/// refreshes; cleared on Release.
	/// </summary>
	private Dictionary<StaticString, float> leechableAmountsByResourceName = new Dictionary<StaticString, float>();

	public TransferResourcesFleetAction(ulong entityActionID, TransferResourcesFleetActionDefinition definition, Fleet initiator, EntityActionContext_ColonizedStarSystem context) : base(entityActionID, definition, initiator, context)
	{

	}

	protected TransferResourcesFleetAction()
	{

	}

	/// <summary>
	/// Previous Leeched properties are zeroed and the system refreshed before anything is
	/// recomputed. The names are then dropped from LeechedResources, so each call rebuilds that
	/// list from scratch.
	/// </summary>
	public static void UpdateLeechValues(ColonizedStarSystem colonizedStarSystem)
	{
		// Reset leeched resources.
		for (int i = 0; i < colonizedStarSystem.LeechedResources.Count; i++)
		{
			colonizedStarSystem.SetPropertyBaseValue(colonizedStarSystem.LeechedResources[i], 0.0f);
		}
		colonizedStarSystem.Refresh();
		colonizedStarSystem.LeechedResources.Clear();
		
		// No leeching, no update to do.
		if (colonizedStarSystem.LeechingEmpireIndex == -1)
		{
			return;
		}
		
		// These are the raw actions.
		var gameService = Services.GetService<IGameService>();
		Game.AssertNotNull(gameService);
		var game = gameService.Game as Game;
		Game.AssertNotNull(game);
		var empire = game.Empires[colonizedStarSystem.LeechingEmpireIndex];
		var departmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		var leechInfos = new List<LeechInfo>();
		var resourceNameAmountsTotal = new Dictionary<StaticString, float>();
		foreach (var action in departmentOfLabour.GetEntityActionsType<TransferResourcesFleetAction>())
		{
			// Only actions in Main or an earlier state count, and only those aimed at this system.
			if (action.State > EntityActionState.Main || action.ColonizedStarSystem != colonizedStarSystem)
			{
				continue;
			}

			var fleet = action.Fleet;
			var leechInfo = new LeechInfo(fleet);
			leechInfos.Add(leechInfo);

			// Each fleet's per-turn capacity is summed into its own record and into the
			// system-wide total per resource.
			var resourceNames = fleet.GetCollectibleResources();
			foreach (var resourceName in resourceNames)
			{
				var amountPerTurn = fleet.GetResourceCollectedPerTurn(resourceName);
				Game.Assert(amountPerTurn > 0, "Invalid {0} leech amount for {1} on {2}: {3}", new object[] { resourceName, fleet, colonizedStarSystem, amountPerTurn });
				if (!leechInfo.MaximumLeechedResources.ContainsKey(resourceName))
				{
					leechInfo.MaximumLeechedResources[resourceName] = 0.0f;
				}
				leechInfo.MaximumLeechedResources[resourceName] += amountPerTurn;

				if (!resourceNameAmountsTotal.ContainsKey(resourceName))
				{
					resourceNameAmountsTotal[resourceName] = 0.0f;
				}
				resourceNameAmountsTotal[resourceName] += amountPerTurn;
			}
		}
		
		// Adjust lifeforce leeched amount.
		foreach (var resourceNameAmountTotal in resourceNameAmountsTotal)
		{
			StaticString resourceName = resourceNameAmountTotal.Key;
			float amount = resourceNameAmountTotal.Value;
			
			Game.Assert(amount > 0, "Invalid {0} leech amount on {1}: {2}", resourceName, colonizedStarSystem, amount);
			
			float collectableAmount = GetLeechableResourceAmount(colonizedStarSystem, resourceName);
			// This is the fraction of demand the system can meet, capped at 1. Example: two fleets
			// want 10 and 30 of a resource (total 40) but only 20 is leechable, so required is 0.5
			// and they get 5 and 15. If 60 were leechable, required would be 1 and each fleet
			// would get its full amount.
			float required = Mathf.Min(collectableAmount / amount, 1.0f);
			for (int i = 0; i < leechInfos.Count; i++)
			{
				var leechInfo = leechInfos[i];
				if (!leechInfo.MaximumLeechedResources.ContainsKey(resourceName))
				{
					continue;
				}
				// A fleet that does not collect this resource was skipped above. Otherwise its
				// scaled share is converted to lifeforce and accumulated across every resource it
				// drains.
				float amountToAdd = leechInfo.MaximumLeechedResources[resourceName] * required;
				leechInfo.LeechedLifeforce += GetNetLifeforce(leechInfo.Fleet, resourceName, amountToAdd);
			}
			
			// Now send out the stored resource values to control the main leech values.
			StaticString leechedResourceName = string.Format("Leeched{0}", resourceName);
			colonizedStarSystem.LeechedResources.Add(leechedResourceName);
			// The system stores the total actually drained (amount * required) under the Leeched
			// name. The name is kept in LeechedResources so the next call can zero it.
			colonizedStarSystem.SetPropertyBaseValue(leechedResourceName, amount * required);
		}
		colonizedStarSystem.Refresh();
        colonizedStarSystem.Empire.Refresh(false);
		
		// Update the lifeforce for each fleet.
		for (int i = 0; i < leechInfos.Count; i++)
		{
			var leechInfo = leechInfos[i];
			var fleet = leechInfo.Fleet;
			// The base value is overwritten, not added to, so each call replaces the fleet's
			// previous lifeforce.
			fleet.SetPropertyBaseValue(SimulationProperties.Fleet.NetLifeforce, leechInfo.LeechedLifeforce);
			fleet.Refresh();
		}
        // This is the leeching empire, looked up from LeechingEmpireIndex, refreshed after its
        // fleets; the system owner's empire was refreshed above.
        empire.Refresh(false);
	}

	/// <summary>
	/// Returns what the system can give: current stock plus net per-turn value plus the amount
	/// already in its Leeched property. Example: stock 50, net -5 and leeched 10 give 55.
	/// SystemGrowth is read from the system directly, while other resources come from the system
	/// owner's treasury.
	/// </summary>
	public static float GetLeechableResourceAmount(ColonizedStarSystem colonizedStarSystem, StaticString resourceName)
	{
		float amount, stockPerTurn;

		if (resourceName == DepartmentOfTheTreasury.Resources.SystemGrowth)
		{
			amount = colonizedStarSystem.SystemGrowthStock;
			stockPerTurn = colonizedStarSystem.NetSystemGrowth;
		}
		else
		{
			var departmentOfTheTreasury = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
			Game.AssertNotNull(departmentOfTheTreasury);

			// A failed lookup only logs a warning, and the out value is still used in the sum.
			if (!departmentOfTheTreasury.TryGetResourceStockValue(colonizedStarSystem, resourceName, out amount))
			{
				Game.LogWarning("Could not retrieve {0} stock on {1}", resourceName, colonizedStarSystem);
			}

			if (!departmentOfTheTreasury.TryGetNetResourceValue(colonizedStarSystem, resourceName, out stockPerTurn))
			{
				Game.LogWarning("Could not retrieve {0} net on {1}", resourceName, colonizedStarSystem);
			}
		}

		StaticString leechResourceName = string.Format("Leeched{0}", resourceName);
		float leechedAmount = colonizedStarSystem.GetPropertyValue(leechResourceName);

		return amount + stockPerTurn + leechedAmount;
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public EntityActionContext_ColonizedStarSystem Context_ColonizedStarSystem
	{
		get
		{
			return this.Context as EntityActionContext_ColonizedStarSystem;
		}
	}

	public TransferResourcesFleetActionDefinition TransferResourcesFleetActionDefinition
	{
		get
		{
			return this.Definition as TransferResourcesFleetActionDefinition;
		}
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public Empire SystemEmpire
	{
		get
		{
			if (this.ColonizedStarSystem != null)
			{
				return this.ColonizedStarSystem.Empire;
			}
			return null;
		}
	}

	public Empire FleetEmpire
	{
		get
		{
			if (this.Fleet != null)
			{
				return this.Fleet.Empire;
			}
			return null;
		}
	}
	
	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}

		this.eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(this.eventService);

		// Load hooks system, diplomacy, repository and fleet events; Release unhooks each of them.
		this.ColonizedStarSystem = this.Context_ColonizedStarSystem.ColonizedStarSystem;
		Game.AssertNotNull(this.ColonizedStarSystem);
		this.ColonizedStarSystem.OnStarSystemStateChanged += ColonizedStarSystem_OnStarSystemStateChanged;
		this.ColonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
		// Marks this fleet's empire as the one leeching the system; UpdateLeechValues reads this
		// index to find which empire's actions to count.
		this.ColonizedStarSystem.LeechingEmpireIndex = this.FleetEmpireIndex;

		// This is the diplomacy agency of the system's owner, watched for removal of the raid
		// ability.
		this.departmentOfForeignAffairs = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfForeignAffairs>();
		this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
		this.repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(this.repositoryService);
		this.repositoryService.OnColonizedStarSystemCollectionChanged += RepositoryService_OnColonizedStarSystemCollectionChanged;

		this.Fleet.OnShipsShipDesignChanged += this.Fleet_OnShipsShipDesignChanged;
		this.Fleet.CompositionChanged += Fleet_CompositionChanged;

		// Flags the system so its leech values are recomputed with this action included.
		this.ColonizedStarSystem.LeechDirty = true;

		return true;
	}
	
	/// <summary>
	/// Unhooks the event handlers attached in Load, checking each reference for null first, and
	/// clears cached amounts before the base release.
	/// </summary>
	public override void Release()
	{
		if (this.Fleet != null)
		{
			this.Fleet.OnShipsShipDesignChanged -= this.Fleet_OnShipsShipDesignChanged;
			this.Fleet.CompositionChanged -= Fleet_CompositionChanged;
		}
		if (this.ColonizedStarSystem != null)
		{
			this.ColonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
			this.ColonizedStarSystem.OnStarSystemStateChanged -= ColonizedStarSystem_OnStarSystemStateChanged;
			this.ColonizedStarSystem = null;
		}
		if (this.repositoryService != null)
		{
			this.repositoryService.OnColonizedStarSystemCollectionChanged -= RepositoryService_OnColonizedStarSystemCollectionChanged;
			this.repositoryService = null;
		}
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
			this.departmentOfForeignAffairs = null;
		}

		this.leechableAmountsByResourceName.Clear();

		this.eventService = null;
		
		base.Release();
	}
	
	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		// The action ends at turn start when the definition no longer allows it, or, below, when
		// no collectible resource has a positive leechable amount. In both cases the stock-empty
		// event is sent first if the definition names one.
		if (!this.Definition.CanBeExecuted(this.Initiator, this.Context, null))
		{
			if (!string.IsNullOrEmpty(this.TransferResourcesFleetActionDefinition.StockEmptyEventName))
			{
				this.eventService.Notify(new EventResourcesTransferEndedOnFleet(this.FleetEmpire, this.Fleet, this.ColonizedStarSystem, this.TransferResourcesFleetActionDefinition.StockEmptyEventName));
			}
			this.TerminateAction();
			return;
		}
		// A single resource with something left keeps the action alive. A fleet with no
		// collectible resources falls through and terminates.
		foreach (StaticString resourceName in this.Fleet.GetCollectibleResources())
		{
			float leechableAmount;
			leechableAmount = TransferResourcesFleetAction.GetLeechableResourceAmount(this.ColonizedStarSystem, resourceName);
			if (leechableAmount > 0f)
			{
				return;
			}
		}
		if (!string.IsNullOrEmpty(this.TransferResourcesFleetActionDefinition.StockEmptyEventName))
		{
			this.eventService.Notify(new EventResourcesTransferEndedOnFleet(this.FleetEmpire, this.Fleet, this.ColonizedStarSystem, this.TransferResourcesFleetActionDefinition.StockEmptyEventName));
		}
		this.TerminateAction();
	}
	
	protected override void ClientInitialize()
	{
		base.ClientInitialize();

		this.ColonizedStarSystem.LeechingEmpireIndex = this.FleetEmpireIndex;

		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		SimulationDescriptor descriptor;
		// The descriptor is added only if it exists in the database; ClientFinalize removes it by
		// the same name.
		if (database.TryGetValue(TransferResourcesFleetAction.TransferResourcesTag, out descriptor))
		{
			this.ColonizedStarSystem.AddDescriptor(descriptor);
		}
		// The system-side start event is only sent when the fleet drains a system owned by another
		// empire; the fleet-side event does not depend on that.
		if (this.SystemEmpire != this.FleetEmpire)
		{
			if (!string.IsNullOrEmpty(this.TransferResourcesFleetActionDefinition.StartEventName))
			{
				this.eventService.Notify(new EventResourcesTransferStartedOnSystem(this.SystemEmpire, this.FleetEmpire, this.ColonizedStarSystem, this.TransferResourcesFleetActionDefinition.StartEventName, this.TransferResourcesFleetActionDefinition.SystemPopulationEventName));
			}
		}
		if (!string.IsNullOrEmpty(this.TransferResourcesFleetActionDefinition.FleetPopulationEventName))
		{
			this.eventService.Notify(new EventResourcesTransferStartedOnFleet(this.FleetEmpire, this.Fleet, this.TransferResourcesFleetActionDefinition.FleetPopulationEventName));
		}
	}

	protected override void ClientFinalize()
	{
		// Flags the system so leech values are recomputed without this action.
		this.ColonizedStarSystem.LeechDirty = true;

		if (this.SystemEmpire != this.FleetEmpire)
		{
			if (!string.IsNullOrEmpty(this.TransferResourcesFleetActionDefinition.StartEventName))
			{
				this.eventService.Notify(new EventResourcesTransferStoppedOnSystem(this.SystemEmpire, this.FleetEmpire, this.ColonizedStarSystem, this.TransferResourcesFleetActionDefinition.StartEventName, this.TransferResourcesFleetActionDefinition.SystemPopulationEventName));
			}
		}

		if (!this.ColonizedStarSystem.Destroyed)
		{
			this.ColonizedStarSystem.RemoveDescriptorByName(TransferResourcesFleetAction.TransferResourcesTag);
			this.ColonizedStarSystem.Refresh();
			// If a tag of this name is still present after removing this descriptor and
			// refreshing, the leeching empire index is left unchanged. Otherwise it is reset to
			// -1, which makes UpdateLeechValues stop after zeroing.
			if (!this.ColonizedStarSystem.GetTags().Contains(TransferResourcesFleetAction.TransferResourcesTag))
			{
				this.ColonizedStarSystem.LeechingEmpireIndex = -1;
			}
		}

		if (!this.Fleet.Destroyed)
		{
			// The fleet's lifeforce gain is zeroed here because UpdateLeechValues only writes
			// fleets whose actions are still counted.
			this.Fleet.SetPropertyBaseValue(SimulationProperties.Fleet.NetLifeforce, 0f);
			this.Fleet.Refresh();
            this.FleetEmpire.Refresh(false);
		}

		IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(contextualDiplomacyService);
		contextualDiplomacyService.NotifyEntityActionFinished(this);

		base.ClientFinalize();
	}

	/// <summary>
	/// Converts an amount of resourceName into its lifeforce equivalent, using the given cost
	/// context.
	/// </summary>
	private static float GetNetLifeforce(ICostResolutionContext context, StaticString resourceName, float amount)
	{
		return DepartmentOfTheTreasury.ConvertCostsTo(DepartmentOfTheTreasury.Resources.EmpireLifeforce, resourceName, amount, context);
	}
	
	/// <summary>
	/// Cancels the action only when the system's owner loses the raid-system diplomatic ability.
	/// Other empires, additions and other abilities are ignored.
	/// </summary>
	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		if (e.Empire != this.SystemEmpire)
		{
			return;
		}
		if (e.Action != DiplomaticAbilityChangeEventArgs.ChangeAction.Remove)
		{
			return;
		}
		if (e.DiplomaticAbilityDefinition.Name != DiplomaticAbilityDefinition.Names.RaidSystem)
		{
			return;
		}
		base.CancelAction(false);
	}
	
	/// <summary>
	/// Ends the action when its target system is removed from the repository.
	/// </summary>
	private void RepositoryService_OnColonizedStarSystemCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		if (e.Action == System.ComponentModel.CollectionChangeAction.Remove && e.Element == this.ColonizedStarSystem)
		{
			this.TerminateAction();
		}
	}
	
	private void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		// Also suppresses the next stock-empty event, besides marking the system for
		// recomputation.
		this.dontSendNextEvent = true;
		this.ColonizedStarSystem.LeechDirty = true;
	}
	
	private void Fleet_OnShipsShipDesignChanged(object sender, EventArgs e)
	{
		this.ColonizedStarSystem.LeechDirty = true;
	}
	
	/// <summary>
	/// While in Main, this compares each resource's leechable amount with the last one seen,
	/// seeding a newly seen resource with -1 first. On the first difference it stores the new
	/// value, marks the system dirty and returns without checking for empty stock. Only when every
	/// amount is unchanged is the total checked; a total of zero or less ends the action. Example:
	/// amounts 0 and 0, the same as last refresh, give a total of 0, so the action terminates.
	/// </summary>
	private void ColonizedStarSystem_Refreshed(object sender)
	{
		if (this.State != EntityActionState.Main)
		{
			return;
		}
		float totalLeechable = 0f;
		foreach (StaticString resourceName in this.Fleet.GetCollectibleResources())
		{
			float leechableAmount = TransferResourcesFleetAction.GetLeechableResourceAmount(this.ColonizedStarSystem, resourceName);
			if (!this.leechableAmountsByResourceName.ContainsKey(resourceName))
			{
				this.leechableAmountsByResourceName[resourceName] = -1f;
			}
			if (this.leechableAmountsByResourceName[resourceName] != leechableAmount)
			{
				this.leechableAmountsByResourceName[resourceName] = leechableAmount;
				this.ColonizedStarSystem.LeechDirty = true;
				return;
			}
			this.leechableAmountsByResourceName[resourceName] = leechableAmount;
			totalLeechable += leechableAmount;
		}
		if (totalLeechable <= 0f)
		{
			if (!string.IsNullOrEmpty(this.TransferResourcesFleetActionDefinition.StockEmptyEventName) && !this.Fleet.Destroyed)
			{
				// The flag suppresses one event and is cleared here once it has been consulted.
				if (!dontSendNextEvent)
				{
					this.eventService.Notify(new EventResourcesTransferEndedOnFleet(this.FleetEmpire, this.Fleet, this.ColonizedStarSystem, this.TransferResourcesFleetActionDefinition.StockEmptyEventName));
				}
				dontSendNextEvent = false;
			}
			this.TerminateAction();
		}
	}
	
	/// <summary>
	/// Ends the action when the system reaches the Lost state.
	/// </summary>
	private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		if (e.State == StarSystemState.Lost)
		{
			this.TerminateAction();
		}
	}
}
