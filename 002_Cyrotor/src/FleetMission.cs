/*
 * Represents a mission owned by one empire that groups fleets by GUID and records target empires
 * and other targets. AssignFleet looks each fleet up in the game-entity repository and keeps it
 * only if the fleet's empire matches the owner; UnassignFleet drops it. Both raise
 * OnAssignedFleetsCollectionChanged only when the list actually changes. Readers get the fleet
 * list through a cached read-only wrapper that is discarded on every change. Saving writes the
 * GUID and owner as attributes, and the definition, fleets and targets as elements.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Cyrotor.Unity.Simulation;
using System.Collections.ObjectModel;

public class FleetMission : ISerializable, IGameEntity
{
	/// <summary>
	/// A lazily built read-only view of assignedFleets; it is reset to null on each add or remove
	/// so that the next read rebuilds it.
	/// </summary>
	private ReadOnlyCollection<GameEntityGUID> cachedFleets;

	private List<GameEntityGUID> assignedFleets;
	
	public event CollectionChangeEventHandler OnAssignedFleetsCollectionChanged;

	/// <summary>
	/// Used for deserialization; assignedFleets stays null until SerializeElements fills it.
	/// </summary>
	public FleetMission()
	{
	}

	/// <summary>
	/// Starts with no target empires and no targets, passed as empty arrays rather than null.
	/// </summary>
	public FleetMission(FleetMissionDefinition definition, GameEntityGUID ownerEmpireGUID, GameEntityGUID guid)
		: this(definition, ownerEmpireGUID, guid, new GameEntityGUID[0], new GameEntityGUID[0])
	{
	}

	public FleetMission(FleetMissionDefinition definition, GameEntityGUID ownerEmpireGUID, GameEntityGUID guid, GameEntityGUID[] targetEmpireGUIDs, GameEntityGUID[] targetGUIDs)
	{
		this.Definition = definition;
		this.OwnerEmpireGUID = ownerEmpireGUID;
		this.GUID = guid;
		this.TargetEmpireGUIDs = targetEmpireGUIDs;
		this.TargetGUIDs = targetGUIDs;
		this.assignedFleets = new List<GameEntityGUID>();
	}

	public FleetMissionDefinition Definition { get; private set; }

	public GameEntityGUID OwnerEmpireGUID { get; private set; }

	public GameEntityGUID GUID { get; private set; }

	public GameEntityGUID[] TargetEmpireGUIDs { get; private set; }

	public GameEntityGUID[] TargetGUIDs { get; private set; }

	public ReadOnlyCollection<GameEntityGUID> AssignedFleets
	{
		get
		{
			if (this.cachedFleets == null)
			{
				// AsReadOnly wraps the list rather than copying it.
				this.cachedFleets = this.assignedFleets.AsReadOnly();
			}
			return this.cachedFleets;
		}
	}

	/// <summary>
	/// Only the GUID and the owner are written as attributes; everything else goes through
	/// SerializeElements.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.OwnerEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("OwnerEmpireGUID", this.OwnerEmpireGUID);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is wrapped together with the FleetMissionDefinition database, so it is
		// saved and restored through that database.
		this.Definition = (FleetMissionDefinition)serializer.SerializeElement<DatabaseElementSerializer<FleetMissionDefinition>>("FleetMissionDefinitionReference", new DatabaseElementSerializer<FleetMissionDefinition>(this.Definition, Databases.GetDatabase<FleetMissionDefinition>(false)));
		this.assignedFleets = serializer.SerializeElement<GameEntityGUID>("AssignedFleets", this.assignedFleets);
		this.TargetEmpireGUIDs = serializer.SerializeElement<GameEntityGUID>("TargetEmpireGUIDs", this.TargetEmpireGUIDs);
		this.TargetGUIDs = serializer.SerializeElement<GameEntityGUID>("TargetGUIDs", this.TargetGUIDs);
	}

	/// <summary>
	/// Returns false when the fleet is already assigned or is not in the repository. Returns true
	/// whenever the fleet is found, including when it is refused for belonging to another empire;
	/// only a matching empire adds it, resets the cache and raises Add.
	/// </summary>
	public bool AssignFleet(GameEntityGUID fleetGUID)
	{
		bool assigned = false;
		if (!this.assignedFleets.Contains(fleetGUID))
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);
			Fleet fleet = null;
			if (gameEntityRepositoryService.TryGetValue(fleetGUID, out fleet))
			{
				assigned = true;
				if (fleet.Empire.GUID == this.OwnerEmpireGUID)
				{
					this.assignedFleets.Add(fleetGUID);
					this.cachedFleets = null;
					this.NotifyAssignedFleetsCollectionChanged(CollectionChangeAction.Add, fleetGUID);
				}
				else
				{
					Game.LogError("[FleetMission] trying to add fleet #{0} to mission, but its empire#{1} does not match with the mission empire#{2}", new object[]
					{
						fleetGUID,
						fleet.Empire.GUID,
						this.OwnerEmpireGUID
					});
				}
			}
			else
			{
				Game.LogError("[FleetMission] trying to add fleet #{0} to mission, but the entity is not in the repository", new object[]
				{
					fleetGUID
				});
			}
		}
		return assigned;
	}

	public bool UnassignFleet(GameEntityGUID fleetGUID)
	{
		// List.Remove returns false when the GUID is absent, and then nothing is reset or
		// notified.
		bool unassigned = this.assignedFleets.Remove(fleetGUID);
		if (unassigned)
		{
			this.cachedFleets = null;
			this.NotifyAssignedFleetsCollectionChanged(CollectionChangeAction.Remove, fleetGUID);
		}
		return unassigned;
	}

	public bool IsEmpty()
	{
		return this.assignedFleets.Count == 0;
	}

	public bool IsFleetAssigned(GameEntityGUID fleetGUID)
	{
		return this.assignedFleets.Contains(fleetGUID);
	}

	/// <summary>
	/// Builds text such as "FleetMission 'X' #12; Fleets: 3, 4; TargetGUIDs: 9", adding each
	/// section only when its collection is non-empty; Definition must already be set.
	/// </summary>
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("{0} '{1}' #{2}", base.GetType().ToString(), this.Definition.Name, this.GUID);
		if (this.assignedFleets != null && this.assignedFleets.Count > 0)
		{
			stringBuilder.Append("; Fleets: ");
			for (int index = 0; index < this.assignedFleets.Count; index++)
			{
				if (index > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(this.assignedFleets[index]);
			}
		}
		if (this.TargetEmpireGUIDs != null && this.TargetEmpireGUIDs.Length > 0)
		{
			stringBuilder.Append("; EmpireGUIDs: ");
			for (int i = 0; i < this.TargetEmpireGUIDs.Length; i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(this.TargetEmpireGUIDs[i]);
			}
		}
		if (this.TargetGUIDs != null && this.TargetGUIDs.Length > 0)
		{
			stringBuilder.Append("; TargetGUIDs: ");
			for (int j = 0; j < this.TargetGUIDs.Length; j++)
			{
				if (j > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append(this.TargetGUIDs[j]);
			}
		}
		return stringBuilder.ToString();
	}

	private void NotifyAssignedFleetsCollectionChanged(CollectionChangeAction action, GameEntityGUID fleetGUID)
	{
		// The event is raised only when it has subscribers.
		if (this.OnAssignedFleetsCollectionChanged != null)
		{
			this.OnAssignedFleetsCollectionChanged(this, new CollectionChangeEventArgs(action, fleetGUID));
		}
	}
}
