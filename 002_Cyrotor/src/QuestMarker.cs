/*
 * Serializable galaxy entity that marks a quest target for a set of empires. Its position comes
 * from the entity it is bound to by GUID. Load resolves and stores that target; Initialize then
 * reveals the target, or the area around it, to the marker's empires when RevealsLocation is set.
 * The mapping overrides give the galaxy view the mapping name and a context holding the marker's
 * GUID and type. Empire objects are built lazily from serialized indexes.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class QuestMarker : ISerializable, IGameEntityWithGalaxyPosition, IGalaxyEntityMappingOverride, IGameEntity
{
	private IGameEntity cachedTarget;

	private Empire[] cachedEmpires;

	public GalaxyPosition GalaxyPosition
	{
		// Looked up from the repository on every read, not from the cached Target. Entities with
		// their own position are used directly. A curiosity resolves through its controller,
		// either as a planet or as a node position. A planet prefers its galaxy entity transform,
		// then its star system node. Anything else, including an unknown GUID, gives
		// GalaxyPosition.Zero.
		get
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
			if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(this.BoundTargetGUID, out var value))
			{
				IGameEntityWithGalaxyPosition gameEntityWithGalaxyPosition = value as IGameEntityWithGalaxyPosition;
				if (gameEntityWithGalaxyPosition != null)
				{
					return gameEntityWithGalaxyPosition.GalaxyPosition;
				}
				Planet planet = value as Planet;
				Curiosity curiosity = value as Curiosity;
				if (curiosity != null)
				{
					planet = curiosity.CuriosityController as Planet;
					if (planet == null)
					{
						return curiosity.CuriosityController.GetNode().GalaxyPosition;
					}
				}
				if (planet != null)
				{
					GalaxyEntity galaxyEntity = GalaxyEntity.GetGalaxyEntity(planet);
					if (galaxyEntity != null)
					{
						return (GalaxyPosition)galaxyEntity.transform.position;
					}
					return planet.StarSystemNode.GalaxyPosition;
				}
			}
			return GalaxyPosition.Zero;
		}
	}

	public Empire[] Empires
	{
		get
		{
			// Built once from EmpireIndexes and then cached, so EmpireIndexes must be set before
			// the first read. Later changes are not picked up. If the indexes are null, the result
			// is null.
			if (this.cachedEmpires == null && this.EmpireIndexes != null)
			{
				IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
				Game.AssertNotNull(gameService);
				Game game = gameService.Game as Game;
				Game.AssertNotNull(game);
				this.cachedEmpires = new Empire[this.EmpireIndexes.Length];
				for (int i = 0; i < this.EmpireIndexes.Length; i++)
				{
					this.cachedEmpires[i] = game.Empires[this.EmpireIndexes[i]];
				}
			}
			return this.cachedEmpires;
		}
	}

	/// <summary>
	/// Only Load sets this. It stays null until Load succeeds.
	/// </summary>
	public IGameEntity Target
	{
		get;
		private set;
	}

	public ulong QuestInstanceID
	{
		get;
		set;
	}

	public GameEntityGUID BoundTargetGUID
	{
		get;
		set;
	}

	public GameEntityGUID GUID
	{
		get;
		set;
	}

	public int[] EmpireIndexes
	{
		get;
		set;
	}

	public StaticString MarkerType
	{
		get;
		set;
	}

	public bool RevealsLocation
	{
		get;
		set;
	}

	public StaticString StepName
	{
		get;
		set;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.RevealsLocation = serializer.SerializeAttribute("RevealsLocation", this.RevealsLocation);
		this.BoundTargetGUID = serializer.SerializeAttribute("BoundTargetGUID", this.BoundTargetGUID);
		this.GUID = serializer.SerializeAttribute("GUID", this.GUID);
		this.StepName = serializer.SerializeAttribute("StepName", this.StepName);
		this.MarkerType = serializer.SerializeAttribute("MarkerType", this.MarkerType);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// QuestInstanceID is stored under the element name QuestInstanceGUID.
		this.EmpireIndexes = serializer.SerializeElement("EmpireIndexes", this.EmpireIndexes);
		this.QuestInstanceID = serializer.SerializeElement("QuestInstanceGUID", this.QuestInstanceID);
	}

	public void Initialize()
	{
		// Does nothing unless the marker reveals its location and has empires.
		if (!this.RevealsLocation || this.Empires == null)
		{
			return;
		}
		// Target comes from Load. If Load has not run, Target is null and the area-reveal branch
		// is taken instead.
		IExplorableEntity explorableEntity = this.Target as IExplorableEntity;
		if (explorableEntity != null)
		{
			Empire[] empires = this.Empires;
			foreach (Empire empire in empires)
			{
				if (empire is MajorEmpire)
				{
					// Only major empires get the explored state. Other empires in the list are
					// skipped.
					explorableEntity.Exploration.SetState(empire as MajorEmpire, EntityExploration.State.Revealed);
				}
			}
			IVisibleEntity visibleEntity = this.Target as IVisibleEntity;
			if (visibleEntity != null)
			{
				Empire[] markerEmpires = this.Empires;
				foreach (Empire markerEmpire in markerEmpires)
				{
					if (markerEmpire is MajorEmpire)
					{
						// For visible targets, the Type visibility layer is also cleared for each
						// major empire.
						visibleEntity.Visibility.SetLayer(markerEmpire, EntityVisibility.Layer.Type, false);
					}
				}
			}
		}
		else
		{
			IVisibilityService visibilityService = Cyrotor.Unity.Framework.Services.GetService<IVisibilityService>();
			if (visibilityService != null)
			{
				// Here every empire in the list gets the reveal, not only major ones. The radius
				// is read from the runtime registry on each iteration.
				for (int j = 0; j < this.Empires.Length; j++)
				{
					visibilityService.RevealAround(this.GalaxyPosition, Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GameNode.OmniscienceNodesVisionRadiusKey), this.Empires[j]);
				}
			}
		}
	}

	public bool Load()
	{
		// An already-resolved Target short-circuits, so repeated calls are cheap and keep the
		// first entity found.
		if (this.Target == null)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);
			IGameEntity value = null;
			if (gameEntityRepositoryService.TryGetValue(this.BoundTargetGUID, out value))
			{
				this.Target = value;
			}
			else
			{
				Quest.LogError("[Quests] could not retrieve target {0} for quest marker #{1}", new object[2] { this.BoundTargetGUID, this.GUID });
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// True only when this marker's quest for that empire is the quest the empire's journal holds
	/// as active. A null empire, or a missing management service, gives false.
	/// </summary>
	public bool IsMarkerOfPinnedQuestForEmpire(Empire empire)
	{
		if (empire != null)
		{
			DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
			View.AssertNotNull(departmentOfInternalAffairs);
			Quest activeQuest = departmentOfInternalAffairs.QuestJournal.ActiveQuest;
			IQuestManagementService questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
			if (questManagementService != null)
			{
				Quest questByInstanceIdAndEmpire = questManagementService.GetQuestByInstanceIdAndEmpire(this.QuestInstanceID, empire.Index);
				if (questByInstanceIdAndEmpire != null && questByInstanceIdAndEmpire == activeQuest)
				{
					return true;
				}
			}
		}
		return false;
	}

	bool IGalaxyEntityMappingOverride.TryResolve(out InterpreterContext context)
	{
		// Exposes the marker's GUID and type to the galaxy mapping under the names GUID and Type.
		context = new InterpreterContext();
		context.Register("GUID", this.GUID);
		context.Register("Type", this.MarkerType);
		return true;
	}

	bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
	{
		mappingName = "ClassQuestMarker";
		return true;
	}
}
