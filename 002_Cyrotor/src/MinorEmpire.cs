/*
 * Represents a minor faction's empire, which can be owned by or integrated into another empire and
 * which shares its faction trait descriptors with empires whose diplomatic relation grants shared
 * traits. OnLoadGame subscribes to events, rebuilds all trait bonuses, resolves the owner from the
 * saved index and registers with the minor management service; OnRelease undoes the subscriptions
 * and the registration. IntegrateTo sets the owner first, then updates the diplomatic state and
 * sends notifications for each other non-basic empire, and moves this empire's fleets to the
 * owner. Fleets that are in an encounter are queued for later transfer. The owner index and the
 * list of empires holding bonuses are saved, with version gates for older saves.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Xna.Simulation;

[SerializationVersion(2u)]
public class MinorEmpire : Empire
{
	/// <summary>
	/// Records a fleet that could not change hands during integration because it was in an
	/// encounter, together with its destination empire; instances are handed to the minor
	/// management service.
	/// </summary>
	public class FleetPendingTransfer
	{
		public Fleet Fleet { get; private set; }

		public Empire DestinationEmpire { get; private set; }

		public NodePosition NodePosition { get; private set; }

		public FleetPendingTransfer(Fleet fleet, Empire destinationEmpire)
		{
			Fleet = fleet;
			DestinationEmpire = destinationEmpire;
			// The position is taken from the fleet when the pending transfer is created.
			NodePosition = fleet.NodePosition;
		}
	}

	private Color color;

	/// <summary>
	/// Holds the owner as an index into game.Empires, where -1 means no owner; it is filled from
	/// Owner just before saving and read back in OnLoadGame.
	/// </summary>
	private int ownerEmpireIndex = -1;

	/// <summary>
	/// Indices into game.Empires of the empires that currently carry this faction's trait
	/// descriptors, so the descriptors can be stripped again later.
	/// </summary>
	private List<int> empiresWithBonus = new List<int>();

	public override Faction Faction
	{
		get
		{
			return MinorFaction;
		}
		protected set
		{
			// The faction is kept only in MinorFaction, and the Faction getter reads it back from
			// there.
			Game.Assert(value is MinorFaction);
			MinorFaction = (value as MinorFaction);
		}
	}

	public MinorFaction MinorFaction { get; private set; }

	public override Color Color
	{
		get
		{
			// An integrated minor shows its owner's colour, while DefaultColor still returns its
			// own colour.
			if (OwnershipType == MinorEmpireOwnershipType.Integration)
			{
				return Owner.Color;
			}
			return color;
		}
		protected set
		{
			color = value;
		}
	}

	public override Color DefaultColor => color;

	public Empire Owner { get; set; }

	public bool IsBeingIntegrated { get; set; }

	public MinorEmpireOwnershipType OwnershipType { get; set; }

	public override string LocalizedName
	{
		get
		{
			// Uses the GUI title registered for the faction name when one exists, and falls back
			// to the internal Name otherwise.
			GuiFaction guiFaction = Gui.GuiWrapperProviderService.GetGuiFaction(Faction.Name, false);
			if (guiFaction != null)
			{
				return guiFaction.Title;
			}
			return Name;
		}
	}

	public MinorEmpire(GameEntityGUID guid, StaticString name, MinorFaction faction, int colorIndex)
		: base(guid, name, faction, colorIndex)
	{
		Diagnostics.Log("[Faction] {0} has faction '{1}'.", name, faction);
	}

	protected MinorEmpire()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// OwnerEmpireIndex and OwnershipType exist only from version 2; when an older save is
		// loaded, the index stays -1 and the ownership type keeps its default.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 2u)
		{
			// The same call handles saving and loading: the returned value is kept. For example,
			// when the owner sits at index 3, 3 is written; when there is no owner, -1 is written.
			ownerEmpireIndex = (Owner != null) ? Owner.Index : -1;
			ownerEmpireIndex = serializer.SerializeAttribute<int>("OwnerEmpireIndex", ownerEmpireIndex);
			OwnershipType = serializer.SerializeAttribute<MinorEmpireOwnershipType>("OwnershipType", OwnershipType);
		}
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		uint versionNumber = versionProvider.GetVersionNumber();
		// EmpiresWithBonus exists from version 1; saves of exactly version 1 also hold a
		// HasBeenIntegrated element, which must be skipped to keep reading aligned.
		if (versionNumber >= 1u)
		{
			empiresWithBonus = serializer.SerializeElement<int>("EmpiresWithBonus", empiresWithBonus);
			if (versionNumber == 1u)
			{
				serializer.Skip("HasBeenIntegrated");
			}
		}
	}

	public void IntegrateTo(Empire newOwnerEmpire)
	{
		// SetOwner runs first, so Owner, OwnershipType and the owner-derived colour are already in
		// place when relations change and events fire.
		SetOwner(newOwnerEmpire, MinorEmpireOwnershipType.Integration);
		DepartmentOfForeignAffairs departmentOfForeignAffairs = GetAgency<DepartmentOfForeignAffairs>();
		IGameService gameService = Services.GetService<IGameService>();
		Game.Assert(gameService != null);
		Game game = gameService.Game as Game;
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		foreach (Empire item in game.Empires as IEnumerable<Empire>)
		{
			// Skips this empire itself and every BasicEmpire, so those receive no relation change
			// and no notification.
			if (item == this || item is BasicEmpire)
			{
				continue;
			}
			DepartmentOfForeignAffairs otherForeignAffairs = item.GetAgency<DepartmentOfForeignAffairs>();
			if (item != newOwnerEmpire)
			{
				// IsKnown is read before the relation is set to Dead, so the event reports what
				// the empire knew before the change.
				bool isKnown = DepartmentOfForeignAffairs.HasDiplomaticAbility(item, this, DiplomaticAbilityDefinition.Names.IsKnown);
				departmentOfForeignAffairs.SetDiplomaticRelationState(item, DiplomaticRelationState.Names.Minor.Dead, false, null);
				otherForeignAffairs.SetDiplomaticRelationState(this, DiplomaticRelationState.Names.Minor.Dead, false, null);
				// If the new owner is not a MajorEmpire, the cast yields null for the event.
				eventService.Notify(new EventMinorEmpireDead(item, newOwnerEmpire as MajorEmpire, this, isKnown));
			}
			else
			{
				departmentOfForeignAffairs.SetDiplomaticRelationState(item, DiplomaticRelationState.Names.Minor.Integrated, false, null);
				otherForeignAffairs.SetDiplomaticRelationState(this, DiplomaticRelationState.Names.Minor.Integrated, false, null);
				eventService.Notify(new EventMinorEmpireIntegrated(item, this));
			}
		}
		DepartmentOfDevelopment departmentOfDevelopment = GetAgency<DepartmentOfDevelopment>();
		departmentOfDevelopment.OnEmpireIntegrated();
		DepartmentOfDefense departmentOfDefense = GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(departmentOfDefense);
		DepartmentOfLabour departmentOfLabour = GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		DepartmentOfDefense ownerDepartmentOfDefense = newOwnerEmpire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(ownerDepartmentOfDefense);
		IFleetMissionManagementService fleetMissionService = Services.GetService<IFleetMissionManagementService>();
		Game.AssertNotNull(fleetMissionService);
		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		Game.AssertNotNull(minorManagementService);
		// The loop runs in reverse because RemoveFleet takes entries out of Fleets, and the
		// indices of fleets not yet visited stay valid that way.
		for (int index = departmentOfDefense.Fleets.Count - 1; index >= 0; index--)
		{
			Fleet fleet = departmentOfDefense.Fleets[index];
			// Each fleet loses its mission, including fleets that are in an encounter and stay
			// behind for now.
			fleetMissionService.UnassignFleet(fleet.GUID);
			if (!fleet.IsInEncounter)
			{
				// Queued actions started by this fleet are cancelled before the fleet moves to the
				// owner's defense department.
				departmentOfLabour.ClientCancelActions((EntityAction action) => action.Initiator == fleet);
				departmentOfDefense.RemoveFleet(fleet);
				ownerDepartmentOfDefense.AddFleet(fleet);
				fleet.RefreshInfluence();
			}
			else
			{
				FleetPendingTransfer pendingTransfer = new FleetPendingTransfer(fleet, newOwnerEmpire);
				minorManagementService.AddFleetPendingTransfer(pendingTransfer);
			}
		}
	}

	/// <summary>
	/// Only the Integration type makes each colonized star system's node report a colonization
	/// change; the other ownership types just set the two properties.
	/// </summary>
	public void SetOwner(Empire owner, MinorEmpireOwnershipType ownershipType)
	{
		Owner = owner;
		OwnershipType = ownershipType;
		if (OwnershipType == MinorEmpireOwnershipType.Integration)
		{
			DepartmentOfTheInterior departmentOfTheInterior = GetAgency<DepartmentOfTheInterior>();
			for (int i = 0; i < departmentOfTheInterior.ColonizedStarSystems.Count; i++)
			{
				departmentOfTheInterior.ColonizedStarSystems[i].Node.NotifyColonizationChanged();
			}
		}
	}

	/// <summary>
	/// Adds each minor-trait descriptor without refreshing, so the caller must call Refresh; the
	/// index is added even if it is already in the list.
	/// </summary>
	public void ApplyFactionBonusesOnEmpire(Empire empire)
	{
		SimulationDescriptor[] descriptors = MinorFaction.MinorTrait.Descriptors;
		foreach (SimulationDescriptor descriptor in descriptors)
		{
			empire.AddDescriptor(descriptor, false);
		}
		empiresWithBonus.Add(empire.Index);
	}

	/// <summary>
	/// List.Remove drops only the first matching index.
	/// </summary>
	public void RemoveFactionBonusesFromEmpire(Empire empire)
	{
		SimulationDescriptor[] descriptors = MinorFaction.MinorTrait.Descriptors;
		foreach (SimulationDescriptor descriptor in descriptors)
		{
			empire.RemoveDescriptor(descriptor);
		}
		empiresWithBonus.Remove(empire.Index);
	}

	public override void UpdateGameModifiers(Game game)
	{
		base.UpdateGameModifiers(game);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		// The descriptor key is "MinorFactionDifficulty" followed by the game's difficulty value;
		// if no descriptor has that key, nothing is swapped.
		if (database.TryGetValue("MinorFactionDifficulty" + game.MinorFactionDifficulty, out SimulationDescriptor value))
		{
			SwapDescriptor(value);
		}
	}

	/// <summary>
	/// Strips any recorded bonus first and reapplies it only if the relation still has
	/// SharedEmpireTraits, so a repeated call does not stack descriptors; the empire is then
	/// refreshed.
	/// </summary>
	public void UpdateEmpireBonuses(Empire empire)
	{
		if (empiresWithBonus.Contains(empire.Index))
		{
			RemoveFactionBonusesFromEmpire(empire);
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs.GetDiplomaticRelation(empire).HasAbility(DiplomaticAbilityDefinition.Names.SharedEmpireTraits))
		{
			ApplyFactionBonusesOnEmpire(empire);
		}
		empire.Refresh(false);
	}

	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		MinorFaction.Load();
	}

	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game gameLoaded)
	{
		yield return base.OnLoadGame(gameLoaded);
		Game game = gameLoaded as Game;
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		// The handler subscribed here has an empty body.
		eventService.EventRaised += EventService_EventRaised;
		UpdateAllEmpireBonuses(game);
		GetAgency<DepartmentOfForeignAffairs>().DiplomaticRelationStateChange += DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		// A saved index selects the owner and keeps the loaded ownership type; -1 makes the empire
		// its own owner with the Self type.
		if (ownerEmpireIndex != -1)
		{
			Empire empire = game.Empires[ownerEmpireIndex];
			SetOwner(empire, OwnershipType);
		}
		else
		{
			SetOwner(this, MinorEmpireOwnershipType.Self);
		}
		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		Game.AssertNotNull(minorManagementService);
		minorManagementService.RegisterMinorEmpire(this);
	}

	/// <summary>
	/// Unregisters and unsubscribes what OnLoadGame set up before the base release runs; the
	/// foreign affairs agency is checked for null first.
	/// </summary>
	protected override void OnRelease()
	{
		IMinorManagementService minorManagementService = Services.GetService<IMinorManagementService>();
		Game.AssertNotNull(minorManagementService);
		minorManagementService.UnregisterMinorEmpire(this);
		DepartmentOfForeignAffairs departmentOfForeignAffairs = GetAgency<DepartmentOfForeignAffairs>();
		if (departmentOfForeignAffairs != null)
		{
			departmentOfForeignAffairs.DiplomaticRelationStateChange -= DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
		}
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.EventRaised -= EventService_EventRaised;
		base.OnRelease();
	}

	/// <summary>
	/// Minor empires get the full set of departments, while PirateEmpire adds only development.
	/// </summary>
	protected override void CreateAgencies()
	{
		base.CreateAgencies();
		AddAgency(new DepartmentOfDefense(this));
		AddAgency(new DepartmentOfForeignAffairs(this));
		AddAgency(new DepartmentOfIndustry(this));
		AddAgency(new DepartmentOfLabour(this));
		AddAgency(new DepartmentOfTheInterior(this));
		AddAgency(new DepartmentOfTheTreasury(this));
		AddAgency(new DepartmentOfTransportation(this));
		AddAgency(new DepartmentOfScience(this));
		AddAgency(new DepartmentOfDevelopment(this));
		AddAgency(new DepartmentOfInternalAffairs(this));
		AddAgency(new DepartmentOfIntelligence(this));
		AddAgency(new DepartmentOfAutomation(this));
		AddAgency(new DepartmentOfCommerce(this));
	}

	private void UpdateAllEmpireBonuses(Game game)
	{
		Game.AssertNotNull(game);
		// The loop runs in reverse because RemoveFactionBonusesFromEmpire deletes from
		// empiresWithBonus while the loop walks it.
		for (int i = empiresWithBonus.Count - 1; i >= 0; i--)
		{
			RemoveFactionBonusesFromEmpire(game.Empires[empiresWithBonus[i]]);
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = GetAgency<DepartmentOfForeignAffairs>();
		// Every empire except this one is refreshed, whether or not it gained the bonus.
		for (int j = 0; j < game.Empires.Length; j++)
		{
			Empire empire = game.Empires[j];
			if (empire == this)
			{
				continue;
			}
			if (departmentOfForeignAffairs.GetDiplomaticRelation(empire).HasAbility(DiplomaticAbilityDefinition.Names.SharedEmpireTraits))
			{
				ApplyFactionBonusesOnEmpire(empire);
			}
			empire.Refresh(false);
		}
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
	}

	/// <summary>
	/// A relation change re-evaluates the bonus for the one empire named in the event.
	/// </summary>
	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		UpdateEmpireBonuses(e.EmpireWithWhichTheStatusChange);
	}
}
