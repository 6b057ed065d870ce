/*
 * Tracks one empire's roots on a galaxy node: a rooting value clamped to 0..1, the owning empire,
 * and the colonized star system at that node's position. Binding an owner fetches its
 * DepartmentOfTheInterior and registers the roots as a vision and fog-of-war source; unbinding
 * reverses this and resets the value. Each turn UpdateRootsDecay lowers the value while a colony
 * of an unfriendly empire sits on the node, and unbinds the roots at zero. Only the rooting value
 * and owner index are saved, so Load(node) and then LoadGame(game) restore the node, owner and
 * colony.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Xna.Simulation;

public class SpaceRoots : ISerializable, IGameEntityWithVision, IDisposable, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
	private IVisibilityService visibilityService;

	private DepartmentOfTheInterior departmentOfTheInterior;

	/// <summary>
	/// Index into Game.Empires, or -1 when unowned; Bind keeps it in step with Owner.
	/// </summary>
	private int rootsOwnerIndex = -1;

	public Empire Owner { get; private set; }

	public float RootingValue { get; private set; }

	public GameNode Node { get; set; }

	public bool IsBeingRooted { get; set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public bool VisionActive { get; set; }

	public bool VisionDirty { get; set; }

	/// <summary>
	/// Vision and fog-of-war radii are both fixed at 10.
	/// </summary>
	public float VisionRange
	{
		get
		{
			return 10f;
		}
	}

	public bool FogOfWarActive { get; set; }

	public bool FogOfWarDirty { get; set; }

	public float FogOfWarRadius
	{
		get
		{
			return 10f;
		}
	}

	public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

	Empire IEmpireProvider.Empire
	{
		get
		{
			return Owner;
		}
	}

	public GalaxyPosition GalaxyPosition
	{
		get
		{
			return Node.GalaxyPosition;
		}
	}

	/// <summary>
	/// Every SpaceRoots reports the same zero GUID.
	/// </summary>
	public GameEntityGUID GUID
	{
		get
		{
			return GameEntityGUID.Zero;
		}
	}

	/// <summary>
	/// Fetched lazily; if the service is missing the lookup is retried on each read.
	/// </summary>
	private IVisibilityService VisibilityService
	{
		get
		{
			if (visibilityService == null)
			{
				visibilityService = Services.GetService<IVisibilityService>();
			}
			return visibilityService;
		}
	}

	public event Action OnRootingChanged;

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		RootingValue = serializer.SerializeAttribute("RootingValue", RootingValue);
		// The owner index is written only while the value is positive, so LoadGame, which asserts
		// the index is set, may only run on roots saved with a positive value.
		if (RootingValue > 0f)
		{
			rootsOwnerIndex = serializer.SerializeAttribute("RootsOwnerIndex", rootsOwnerIndex);
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
	{
		VisionActive = visionActive;
		FogOfWarActive = fogOfWarProviderActive;
		// Without a visibility service the flags are still set and the vision marked dirty.
		if (VisibilityService != null)
		{
			if (visionActive)
			{
				VisibilityService.AddGameEntityWithVision(this);
			}
			else
			{
				VisibilityService.RemoveGameEntityWithVision(this);
			}
		}
		SetVisionAndFogOfWarDirty();
	}

	public void SetVisionAndFogOfWarDirty()
	{
		VisionDirty = true;
		SetFogOfWarDirty();
	}

	public void SetFogOfWarDirty()
	{
		// Fog is marked dirty only once both a node and an owner exist.
		if (Node != null && Owner != null)
		{
			SetFogOfWarDirty(FogOfWarRadius, Node.GalaxyPosition);
		}
	}

	public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
	{
		// Builds a diff from the previously recorded new position to the new position, with 0 and
		// the new radius as the radius values.
		FogOfWarDiffData = new VisibilityController.FogOfWarDiff(0f, newRadius, FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
		FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
	{
		FogOfWarDiffData = fogOfWarDiff;
		FogOfWarDirty = true;
	}

	public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
	{
	}

	/// <summary>
	/// Turns vision and fog off and leaves the interior department, if one was bound.
	/// </summary>
	public void Unregister()
	{
		SetVisionActive(false, false);
		if (departmentOfTheInterior != null)
		{
			departmentOfTheInterior.Unregister(this);
		}
	}

	public void Load(GameNode node)
	{
		Node = node;
		StarSystemNode starSystemNode = node as StarSystemNode;
		if (starSystemNode != null)
		{
			// Keeps ColonizedStarSystem current when this star system's colonization changes;
			// Dispose removes the subscription.
			starSystemNode.OnColonizationChanged += StarSystemNode_OnColonizationChanged;
		}
	}

	public void LoadGame(Game game)
	{
		Game.Assert(rootsOwnerIndex != -1, "LoadGame cannot be called on a root where ownerIndex == -1");
		Bind(game.Empires[rootsOwnerIndex]);
		UpdateColonizedStarSystem();
	}

	/// <summary>
	/// Rebinding to the same empire is a no-op. Switching owners first unregisters from the old
	/// one. Binding does not register with the interior department; BindAndComplete does that.
	/// </summary>
	public void Bind(Empire owner)
	{
		if (Owner == owner)
		{
			return;
		}
		if (Owner != null)
		{
			Unregister();
			Owner = null;
			departmentOfTheInterior = null;
		}
		Owner = owner;
		rootsOwnerIndex = ((owner != null) ? owner.Index : (-1));
		if (Owner != null)
		{
			departmentOfTheInterior = Owner.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(departmentOfTheInterior);
			SetVisionActive(true, true);
		}
	}

	/// <summary>
	/// Completes rooting for owner at full value. If rooting is in progress, the current owner's
	/// pending RootNodeFleetActions for a fleet at this node's position are cancelled first. owner
	/// must be non-null, because Register needs the department that Bind fetches.
	/// </summary>
	public void BindAndComplete(Empire owner)
	{
		if (IsBeingRooted)
		{
			Game.AssertNotNull(Owner);
			DepartmentOfLabour departmentOfLabour = Owner.GetAgency<DepartmentOfLabour>();
			Game.AssertNotNull(departmentOfLabour);
			departmentOfLabour.ClientCancelActions((EntityAction action) => action is RootNodeFleetAction && ((RootNodeFleetAction)action).Fleet.NodePosition == Node.NodePosition);
		}
		SetRootingValue(1f);
		Bind(owner);
		departmentOfTheInterior.Register(this);
		UpdateColonizedStarSystem();
	}

	public void Unbind()
	{
		Bind(null);
		SetRootingValue(0f);
		ColonizedStarSystem = null;
	}

	public void SetRootingValue(float value)
	{
		// Clamped, e.g. 0.2 - 0.5 stores 0; the event fires on every call even when the value is
		// unchanged.
		RootingValue = Mathf.Clamp01(value);
		if (this.OnRootingChanged != null)
		{
			this.OnRootingChanged();
		}
	}

	/// <summary>
	/// Example: value 0.25 with decrease 0.1 gives 0.15. With 0.3 the unclamped result is -0.05, so
	/// 0 is stored, the colony empire's UnrootedSystemsCount rises by one and the roots unbind.
	/// With no colony, an ownerless colony or a friendly one, the value resets to 1. Owner must be
	/// set whenever the colony has an empire, as IsRootFriendWith throws otherwise.
	/// </summary>
	public void UpdateRootsDecay(float decreasePerTurn)
	{
		if (ColonizedStarSystem != null && ColonizedStarSystem.Empire != null && !IsRootFriendWith(ColonizedStarSystem.Empire))
		{
			float newRootingValue = RootingValue - decreasePerTurn;
			SetRootingValue(newRootingValue);
			if (newRootingValue <= 0f)
			{
				float unrootedSystemsCount = ColonizedStarSystem.Empire.GetPropertyValue(SimulationProperties.Empire.UnrootedSystemsCount);
				ColonizedStarSystem.Empire.SetPropertyBaseValue(SimulationProperties.Empire.UnrootedSystemsCount, unrootedSystemsCount + 1f);
				ColonizedStarSystem.Empire.Refresh();
				Unbind();
			}
		}
		else
		{
			SetRootingValue(1f);
		}
	}

	public void OnLostRootsConnectivity()
	{
		// When the colony belongs to the owner, the owner is recorded as the empire that caused
		// decay before unbinding.
		if (ColonizedStarSystem != null && ColonizedStarSystem.Empire == Owner)
		{
			ColonizedStarSystem.SetEmpireWhoCausedDecay(Owner, Owner, false);
		}
		Unbind();
	}

	/// <summary>
	/// The owner is friendly with itself; any other empire needs the CanRootStarSystems diplomatic
	/// ability.
	/// </summary>
	public bool IsRootFriendWith(Empire empire)
	{
		if (Owner == null)
		{
			throw new InvalidOperationException(string.Format("{0} Owner is not set.", this));
		}
		if (empire == Owner)
		{
			return true;
		}
		return DepartmentOfForeignAffairs.HasDiplomaticAbility(Owner, empire, DiplomaticAbilityDefinition.Names.CanRootStarSystems);
	}

	public void Dispose()
	{
		// Unbinding first unregisters vision and interior registration while Node is still set.
		Bind(null);
		StarSystemNode starSystemNode = Node as StarSystemNode;
		if (starSystemNode != null)
		{
			starSystemNode.OnColonizationChanged -= StarSystemNode_OnColonizationChanged;
		}
		Node = null;
		ColonizedStarSystem = null;
	}

	public override string ToString()
	{
		if (Node != null)
		{
			return "SpaceRoots of " + Node.ToString();
		}
		return base.ToString();
	}

	public void UpdateColonizedStarSystem()
	{
		if (Node != null)
		{
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(colonizedStarSystemRepositoryService);
			ColonizedStarSystem tryGetColony;
			// The out value is stored even when the lookup fails.
			colonizedStarSystemRepositoryService.TryGetColony(Node.NodePosition, out tryGetColony);
			ColonizedStarSystem = tryGetColony;
		}
	}

	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		UpdateColonizedStarSystem();
	}
}
