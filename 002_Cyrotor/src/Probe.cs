/*
 * Simulation-backed galaxy entity of an empire that moves, has a remaining lifetime, and provides
 * vision and fog of war. The constructor sizes the visibility data to the game's empire count and
 * attaches the ClassProbe simulation descriptor. Movement must follow OnStartMove, then UpdateMove
 * any number of times, then OnStopMove, and assertions check IsMoving at each step. Each of these
 * steps marks vision, visibility and fog of war dirty. Fog changes are kept as a diff of old and
 * new radius and position, and a still-pending diff is flushed through the visibility service
 * before it is replaced. After deserialization, Load must restore Empire and the visibility links.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class Probe : SimulationObjectWrapper, IMovableGameEntityWithVision, IVisionEntityController, IVisibleEntity, IGalaxyEntityMappingOverride, IEntityActionInitiator, IGameEntityWithVision, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
	public Probe(GameEntityGUID guid, Empire empire) : base(string.Format("Probe#{0}", guid))
	{
		this.Empire = empire;
		this.GUID = guid;
		IGameService gameService = Services.GetService<IGameService>();
		// This requires the game service's Game to be a Game, since the empire count comes from
		// it.
		this.Visibility = new EntityVisibility(((Game)gameService.Game).EmpiresCount);
		// Attaches the descriptor and refreshes the simulation with Refresh(true).
		this.BuildSimulationObject();
	}

	protected Probe()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
		// The direction is stored as SerializableVector3 and converted back to Vector3 on
		// assignment.
		this.Direction = serializer.SerializeElement<SerializableVector3>("Direction", new SerializableVector3(this.Direction));
		this.RemainingLifetime = serializer.SerializeElement<int>("RemainingLifetime", this.RemainingLifetime);
		this.Visibility = serializer.SerializeElement<EntityVisibility>("Visibility", this.Visibility);
		this.VisionActive = serializer.SerializeElement<bool>("VisionActive", this.VisionActive);
		this.FogOfWarActive = serializer.SerializeElement<bool>("FogOfWarActive", this.FogOfWarActive);
		this.IsMoving = serializer.SerializeElement<bool>("IsMoving", this.IsMoving);
		// After load, the previous position is set to the loaded one instead of staying at its
		// default.
		this.ForcePreviousGalaxyPosition(this.GalaxyPosition);
	}

	GalaxyPosition IMovableGameEntityWithVision.PreviousGalaxyPosition { get; set; }

	public bool VisionActive { get; set; }

	public bool VisionDirty { get; set; }

	public float VisionRange
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.StarSystem.VisionRange);
		}
	}

	float IVisionEntityController.VisionRange
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.StarSystem.VisionRange);
		}
		set
		{
			// Stores the new base value, flags vision dirty and refreshes the simulation with
			// Refresh(false).
			this.SetPropertyBaseValue(SimulationProperties.Probe.VisionRange, value);
			this.VisionDirty = true;
			this.Refresh(false);
		}
	}

	public EntityVisibility Visibility { get; set; }

	public bool VisibilityDirty { get; set; }

	public float VisibilityRadius
	{
		get
		{
			// A probe contributes no visibility radius of its own.
			return 0f;
		}
	}

	public bool FogOfWarActive { get; set; }

	public bool FogOfWarDirty { get; set; }

	public float FogOfWarRadius
	{
		get
		{
			// Fog radius is the larger of the two ranges, for example vision 5 and fog range 3
			// give 5.
			return Mathf.Max(this.VisionRange, this.GetPropertyValue(SimulationProperties.Probe.FogOfWarRange));
		}
	}

	float IVisionEntityController.FogOfWarRadius
	{
		get
		{
			return this.FogOfWarRadius;
		}
		set
		{
			// Writing the fog range rebuilds the pending diff using the new radius through
			// SetFogOfWarDirty().
			this.SetPropertyBaseValue(SimulationProperties.Probe.FogOfWarRange, value);
			this.SetFogOfWarDirty();
			this.Refresh(false);
		}
	}

	public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

	public void ForcePreviousGalaxyPosition(GalaxyPosition galaxyPosition)
	{
		((IMovableGameEntityWithVision)this).PreviousGalaxyPosition = galaxyPosition;
	}

	public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
	{
		this.VisionActive = visionActive;
		this.FogOfWarActive = fogOfWarProviderActive;
	}

	public void SetVisionAndFogOfWarDirty()
	{
		this.VisionDirty = true;
		this.VisibilityDirty = true;
		this.SetFogOfWarDirty();
	}

	public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
	{
		// If a diff is still pending, the visibility service refreshes fog of war first so that
		// the earlier change is not lost.
		if (this.FogOfWarDirty)
		{
			IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
			Game.AssertNotNull(visibilityService);
			visibilityService.ForceRefreshFogOfWar(this);
		}
		this.FogOfWarDiffData = fogOfWarDiff;
		this.FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
	{
		if (this.FogOfWarDirty)
		{
			IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
			Game.AssertNotNull(visibilityService);
			visibilityService.ForceRefreshFogOfWar(this);
		}
		// The new diff takes the previous diff's new radius and position as its old ones. For
		// example, a change from 4 to 6 followed by one from 6 to 8 chains correctly.
		this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(this.FogOfWarDiffData.NewFogOfWarRadius, newRadius, this.FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
		this.FogOfWarDirty = true;
	}

	public void SetFogOfWarDirty()
	{
		// Records a diff to the current radius and position.
		this.SetFogOfWarDirty(this.FogOfWarRadius, this.GalaxyPosition);
	}

	public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
	{
	}

	public event EventHandler PositionChanged;

	public event Action RemainingLifetimeChanged;

	public Empire Empire { get; private set; }

	public int EmpireIndex
	{
		get
		{
			// Returns -1 when there is no empire.
			if (this.Empire == null)
			{
				return -1;
			}
			return this.Empire.Index;
		}
	}

	public GameEntityGUID GUID { get; private set; }

	public GalaxyPosition GalaxyPosition { get; set; }

	public Vector3 Direction { get; set; }

	public int RemainingLifetime
	{
		get
		{
			return this.remainingLifetime;
		}
		set
		{
			this.remainingLifetime = value;
			// The event fires on every assignment, even when the value is unchanged, including the
			// one made while deserializing.
			if (this.RemainingLifetimeChanged != null)
			{
				this.RemainingLifetimeChanged();
			}
		}
	}

	public float Speed
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Probe.Speed);
		}
	}

	public bool IsMoving { get; private set; }

	public void Load(Empire empire)
	{
		// Needed after deserialization because the protected constructor leaves Empire unset; it
		// then places the probe on its empire's Interactive visibility layer.
		this.Empire = empire;
		this.Visibility.Load(this);
		this.Visibility.SetLayer(this.Empire, EntityVisibility.Layer.Interactive, false);
	}

	public bool TryResolve(out string mappingName)
	{
		// Maps the entity to its simulation class name.
		mappingName = Probe.SimulationClass;
		return true;
	}

	public bool TryResolve(out InterpreterContext context)
	{
		context = new InterpreterContext();
		// Interpreter expressions can reach this probe's GUID under the key "GUID".
		context.Register("GUID", this.GUID);
		return true;
	}

	public void OnStartMove()
	{
		Game.Assert(!this.IsMoving);
		this.IsMoving = true;
		this.SetVisionAndFogOfWarDirty();
	}

	public void OnStopMove()
	{
		Game.Assert(this.IsMoving);
		this.IsMoving = false;
		this.SetVisionAndFogOfWarDirty();
	}

	public void UpdateMove(GalaxyPosition galaxyPosition)
	{
		Game.Assert(this.IsMoving);
		this.GalaxyPosition = galaxyPosition;
		this.SetVisionAndFogOfWarDirty();
		// PositionChanged is raised only after the new position is stored and flagged dirty.
		if (this.PositionChanged != null)
		{
			this.PositionChanged(this, new EventArgs());
		}
	}

	public Empire GetEmpire()
	{
		return this.Empire;
	}

	public override string ToString()
	{
		return "Probe#" + this.GUID;
	}

	private void BuildSimulationObject()
	{
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		// When the descriptor is missing, an error is logged and the object is still refreshed
		// without it.
		if (database.TryGetValue(Probe.SimulationClass, out descriptor))
		{
			base.SimulationObject.AddDescriptor(descriptor);
		}
		else
		{
			Diagnostics.LogError(Diagnostics.Flags.ContentProblemSimulation, "The descriptor '{0}' cannot be found in the database", new object[]
			{
				Probe.SimulationClass
			});
		}
		this.Refresh(true);
	}

	public static float SpeedMultiplier = 1f;

	private static readonly StaticString SimulationClass = "ClassProbe";

	private int remainingLifetime;
}
