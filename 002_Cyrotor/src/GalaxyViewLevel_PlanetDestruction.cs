/*
 * Plays a planet-destruction cinematic in the galaxy view. Activation takes a planet and a ship,
 * binds the camera to the planet's star system, and picks the first discovery-sequence definition
 * that fits the planet's kind (gas or solid). BeginTransition prepares the discovery renderer,
 * which creates the ship and planet objects and can pre-warm. Focus then starts playback and
 * subscribes to the sequence end, which returns to the galaxy overview. The public weapon, impact
 * and morph methods act on the ship and planet objects found during preparation, so they need
 * preparation to have run. Deactivation unbinds the camera, resets the renderer, unsubscribes and
 * clears the per-activation state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;

/// <summary>
/// Registered as the IPlanetDestructionController service from Awake to OnDestroy. Its callbacks
/// rely on shipGameObject and targetPlanetGameObject, which PrepareDiscoveryAnimationIFN sets.
/// </summary>
public class GalaxyViewLevel_PlanetDestruction : GalaxyViewLevel, IStarSystemGalaxyViewLevel, IPlanetDestructionController, IService
{
	public override ICameraController CameraController
	{
		get
		{
			return this.cameraController;
		}
	}

	public GalaxyStarSystem StarSystem
	{
		get
		{
			return this.starSystem;
		}
	}

	/// <summary>
	/// When active, at least two parameters are expected, because DecodeParameters reads indexes 0
	/// and 1.
	/// </summary>
	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active)
		{
			// Arguments forwarded from another params call can arrive nested as a single object[]
			// element, so they are unwrapped first.
			if (parameters[0] is object[])
			{
				parameters = ((object[])parameters[0]);
			}
			this.DecodeParameters(parameters);
			if (this.cameraController != null)
			{
				this.cameraController.BindStarSystem(this.starSystem);
				this.cameraController.SetGalaxyViewLevel_SystemEvent(this);
			}
			if (this.starSystem != null)
			{
				// Reset before the search so a reused level never keeps an earlier definition. The
				// first match in database order wins, and null means no cinematic to
				// GetCameraInitialTransformation and PrepareDiscoveryAnimationIFN.
				this.sequenceDefinition = null;
				IDatabase<SystemDiscoverySequenceDefinition> database = Databases.GetDatabase<SystemDiscoverySequenceDefinition>(false);
				if (database != null)
				{
					SystemDiscoverySequenceDefinition[] values = database.GetValues();
					for (int i = 0; i < values.Length; i++)
					{
						if (this.IsAValidSequence(values[i], this.planet))
						{
							this.sequenceDefinition = values[i];
							break;
						}
					}
				}
			}
		}
		else
		{
			// Teardown mirrors activation: the camera is unbound, and renderer setup is undone
			// only if preparation or playback happened.
			if (this.cameraController != null)
			{
				this.cameraController.BindStarSystem(null);
				this.cameraController.SetGalaxyViewLevel_SystemEvent(null);
			}
			if (this.discoveryAnimationLaunched || this.discoveryAnimationPrepared)
			{
				IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
				if (discoveryRendererService != null)
				{
					discoveryRendererService.Reset();
					if (this.discoveryRendererOnSequenceEndRegistered)
					{
						// Without this, a later sequence end would still call OnSequenceEnd on
						// this level and request another exit.
						discoveryRendererService.OnSequenceEnd -= this.OnSequenceEnd;
						this.discoveryRendererOnSequenceEndRegistered = false;
					}
				}
				// Reverses the HideGalaxyForOptimization call made when playback started.
				Gui.ShowGalaxyForOptimization();
				this.discoveryAnimationPrepared = false;
				this.discoveryAnimationLaunched = false;
			}
			// Clears the per-activation state. The planet and destroyerShip fields stay set until
			// the next DecodeParameters overwrites them with values of matching types.
			this.sequenceDefinition = null;
			this.starSystem = null;
		}
		yield break;
	}

	public override void Focus(bool focused)
	{
		base.Focus(focused);
		if (this.cameraController != null)
		{
			this.cameraController.enabled = focused;
		}
		if (focused)
		{
			// Playback begins on focus. If BeginTransition already prepared, preparation is
			// skipped here; otherwise it runs now without pre-warm.
			this.StartDiscoveryAnimationIFN();
			Gui.HideGalaxyForOptimization();
			base.ShowRelatedScreen(0f);
		}
	}

	/// <summary>
	/// Preparation happens during the incoming transition so the renderer can pre-warm while the
	/// camera moves.
	/// </summary>
	public override void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
	{
		base.BeginTransition(from, to, transitionDuration);
		if (to == this)
		{
			if (this.starSystem != null)
			{
				// Kept in its own field so EndTransition clears the flag on the same system that
				// set it, even if starSystem has changed or been cleared since.
				this.starSystemInOverviewViewOrInTransition = this.starSystem;
				this.starSystemInOverviewViewOrInTransition.InOverviewViewOrInTransition = true;
			}
			this.PrepareDiscoveryAnimationIFN(transitionDuration, true);
		}
	}

	public override void EndTransition(GalaxyViewLevel from, GalaxyViewLevel to)
	{
		base.EndTransition(from, to);
		// Only the outgoing transition clears the flag; an incoming one leaves it set.
		if (from == this && this.starSystemInOverviewViewOrInTransition != null)
		{
			this.starSystemInOverviewViewOrInTransition.InOverviewViewOrInTransition = false;
			this.starSystemInOverviewViewOrInTransition = null;
		}
	}

	/// <summary>
	/// Requires a GalaxyPlanet at index 0 and a Ship at index 1. Returns true only when some
	/// definition passes IsAValidSequence for that planet, so a missing database or no match
	/// refuses activation.
	/// </summary>
	public override bool CanBeActivated(params object[] parameters)
	{
		if (parameters[0] is GalaxyPlanet && parameters[1] is Ship)
		{
			GalaxyPlanet galaxyPlanet = parameters[0] as GalaxyPlanet;
			GalaxyStarSystem galaxyStarSystem = galaxyPlanet.GalaxyStarSystem;
			Ship ship = parameters[1] as Ship;
			IDatabase<SystemDiscoverySequenceDefinition> database = Databases.GetDatabase<SystemDiscoverySequenceDefinition>(false);
			if (database != null)
			{
				SystemDiscoverySequenceDefinition[] values = database.GetValues();
				for (int i = 0; i < values.Length; i++)
				{
					if (this.IsAValidSequence(values[i], galaxyPlanet))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		// With a definition, the camera starts at the definition's offset added to the system
		// position: offset (0,10,-20) around a system at (100,0,0) gives (100,10,-20). Without
		// one, it sits on the system with no rotation. Both branches read starSystem, so it must
		// be set.
		if (this.sequenceDefinition != null)
		{
			position = this.sequenceDefinition.GalaxyCameraPosition + this.starSystem.transform.position;
			rotation = Quaternion.Euler(this.sequenceDefinition.GalaxyCameraEulerAngles);
			fieldOfView = this.VerticalFieldOfView;
		}
		else
		{
			position = this.starSystem.transform.position;
			rotation = Quaternion.Euler(Vector3.zero);
			fieldOfView = this.VerticalFieldOfView;
		}
	}

	public bool HandleInput(global::Cyrotor.StaticString inputAction)
	{
		// Right click and Exit both leave the cinematic early, and true marks the input as
		// handled. Any other action returns false.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			this.ExitToGalaxyViewLevel();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Replaces any earlier weapon, parents the new one under the ship's anchor found by name, and
	/// aims it at the target planet.
	/// </summary>
	public void SpawnWeapon()
	{
		if (this.weaponGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.weaponGameObject);
		}
		Transform transform = this.shipGameObject.transform.FindDeepChild(this.weaponAnchorName);
		GameObject original = this.weaponPrefabPath.Resolve<GameObject>();
		this.weaponGameObject = UnityEngine.Object.Instantiate(original, transform.transform, false);
		this.weaponGameObject.transform.LookAt(this.targetPlanetGameObject.transform);
		this.weaponGameObject.AddComponent<DiscoveryTarget>();
		MeshRenderer componentInChildren = this.weaponGameObject.GetComponentInChildren<MeshRenderer>();
		if (componentInChildren != null)
		{
			// GetComponentInChildren yields the first mesh renderer only, so only that renderer
			// moves to the encounter layer.
			componentInChildren.gameObject.layer = GalaxyEncounter.EncounterLayerIndex;
		}
		List<HxFxParticleShooter> weaponParticleShooters = new List<HxFxParticleShooter>();
		this.weaponGameObject.transform.GetComponentsInChildren<HxFxParticleShooter>(weaponParticleShooters);
		// The previous weapon's list is cleared. Only shooter objects whose name starts with
		// weaponFxPrefixName are kept, and they start disabled until LaunchShot. With prefix Fx_,
		// for example, Fx_Beam is collected and Muzzle is ignored.
		this.weaponFxGameObjects.Clear();
		for (int i = 0; i < weaponParticleShooters.Count; i++)
		{
			GameObject gameObject = weaponParticleShooters[i].gameObject;
			string name = gameObject.name;
			if (name.StartsWith(this.weaponFxPrefixName))
			{
				gameObject.SetActive(false);
				this.weaponFxGameObjects.Add(gameObject);
			}
		}
	}

	/// <summary>
	/// Enables just the effect objects gathered by SpawnWeapon; with no weapon spawned the list is
	/// empty and nothing changes.
	/// </summary>
	public void LaunchShot()
	{
		using (List<GameObject>.Enumerator weaponFxEnumerator = this.weaponFxGameObjects.GetEnumerator())
		{
			while (weaponFxEnumerator.MoveNext())
			{
				GameObject gameObject = weaponFxEnumerator.Current;
				gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Counterpart of LaunchShot; the weapon object itself stays in place.
	/// </summary>
	public void StopShot()
	{
		using (List<GameObject>.Enumerator weaponFxEnumerator = this.weaponFxGameObjects.GetEnumerator())
		{
			while (weaponFxEnumerator.MoveNext())
			{
				GameObject gameObject = weaponFxEnumerator.Current;
				gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The prefab is chosen by planet kind. Any earlier impact is destroyed first, so at most one
	/// exists, and parenting with worldPositionStays false places it at the planet's local origin.
	/// </summary>
	public void LaunchImpact(PlanetDestructionImpactType impactType)
	{
		if (this.impactGameObject != null)
		{
			UnityEngine.Object.DestroyImmediate(this.impactGameObject);
		}
		GameObject original = null;
		if (this.IsTargetPlanetGas(this.planet))
		{
			original = this.impactGasPlanetPrefabPath.Resolve<GameObject>();
		}
		else
		{
			original = this.impactSolidPlanetPrefabPath.Resolve<GameObject>();
		}
		this.impactGameObject = UnityEngine.Object.Instantiate(original);
		this.impactGameObject.transform.SetParent(this.targetPlanetGameObject.transform, false);
	}

	public void StopImpact()
	{
		UnityEngine.Object.DestroyImmediate(this.impactGameObject);
	}

	/// <summary>
	/// Starts the morph with the destroyed-planet anomaly at strength 0.
	/// UpdateDestroyedPlanetMorphing then raises the strength, and SwitchPlanetToDestroyedPlanet
	/// ends the morph.
	/// </summary>
	public void LaunchMorphPlanetToDestroyedPlanet()
	{
		PlanetoidRenderer component = this.targetPlanetGameObject.GetComponent<PlanetoidRenderer>();
		component.Anomaly = this.planetDestroyedAnomaly;
		component.AnomalyStrength = 0f;
	}

	public void RestorePlanetState()
	{
	}

	/// <summary>
	/// The ratio is written unclamped. It only takes effect while an anomaly is set, so calls made
	/// after SwitchPlanetToDestroyedPlanet change nothing.
	/// </summary>
	public void UpdateDestroyedPlanetMorphing(float morphRatio)
	{
		PlanetoidRenderer component = this.targetPlanetGameObject.GetComponent<PlanetoidRenderer>();
		if (component.Anomaly != null)
		{
			component.AnomalyStrength = morphRatio;
		}
	}

	/// <summary>
	/// Drops the anomaly and swaps in the destroyed material, so the final look comes from the
	/// material rather than the morph.
	/// </summary>
	public void SwitchPlanetToDestroyedPlanet()
	{
		PlanetoidRenderer component = this.targetPlanetGameObject.GetComponent<PlanetoidRenderer>();
		component.Anomaly = null;
		component.AnomalyStrength = 0f;
		component.Material = this.planetDestroyedMaterial;
	}

	/// <summary>
	/// Registers the service and copies the level's field of view to the camera. GetComponent
	/// expects a SystemDiscoveryCameraController on the same object.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		Services.AddService<IPlanetDestructionController>(this);
		this.cameraController = base.GetComponent<SystemDiscoveryCameraController>();
		this.cameraController.FieldOfView = this.VerticalFieldOfView;
	}

	/// <summary>
	/// Unregisters the service added in Awake.
	/// </summary>
	protected override void OnDestroy()
	{
		Services.RemoveService<IPlanetDestructionController>();
	}

	/// <summary>
	/// Gas is decided only by the type PlanetTypeDestroyedGas; every other type counts as solid.
	/// </summary>
	private bool IsTargetPlanetGas(GalaxyPlanet planet)
	{
		return planet.Planet.Type == (global::Cyrotor.StaticString)"PlanetTypeDestroyedGas";
	}

	/// <summary>
	/// A definition matches when its category fits the planet kind and it has exactly one planet
	/// transformation. A gas planet needs GasPlanetDestruction, and a definition with two
	/// transformations is rejected.
	/// </summary>
	private bool IsAValidSequence(SystemDiscoverySequenceDefinition sequence, GalaxyPlanet planet)
	{
		string sequenceCategory = (!this.IsTargetPlanetGas(planet)) ? "SolidPlanetDestruction" : "GasPlanetDestruction";
		return sequence.Category == sequenceCategory && sequence.PlanetTransformations.Count == 1;
	}

	private void PrepareDiscoveryAnimationIFN(float transitionDuration, bool preWarmIFN = true)
	{
		// Runs once per activation. The prepared flag is set even when the service is missing, so
		// setup is not retried until deactivation clears the flag.
		if (this.sequenceDefinition != null && !this.discoveryAnimationPrepared)
		{
			IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
			if (discoveryRendererService != null)
			{
				GameObject original = this.shipPrefabPath.Resolve<GameObject>();
				discoveryRendererService.SetupPlanetDestructionStatusForSystem(this.planet, original, this.starSystem, this.sequenceDefinition, out this.planetTransform, out this.shipTransform);
				// A sequence with no camera shot is dropped by the renderer, which then gives no transforms.
				if (this.shipTransform != null)
				{
					DiscoverySpaceShipController componentInChildren = this.shipTransform.GetComponentInChildren<DiscoverySpaceShipController>();
					componentInChildren.SetContentFromGameShip(this.destroyerShip);
					this.targetPlanetGameObject = this.planetTransform.gameObject;
					this.shipGameObject = this.shipTransform.gameObject;
				}
				// Only BeginTransition asks for pre-warm; Focus passes false.
				if (preWarmIFN)
				{
					discoveryRendererService.StartWarmingDiscoverySequence();
				}
			}
			this.discoveryAnimationPrepared = true;
		}
	}

	/// <summary>
	/// Subscribes to OnSequenceEnd at most once. Playback is marked launched only when the service
	/// exists, so a later Focus can try again.
	/// </summary>
	private void StartDiscoveryAnimationIFN()
	{
		this.PrepareDiscoveryAnimationIFN(0f, false);
		if (!this.discoveryAnimationLaunched)
		{
			IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
			if (discoveryRendererService != null)
			{
				if (!this.discoveryRendererOnSequenceEndRegistered)
				{
					discoveryRendererService.OnSequenceEnd += this.OnSequenceEnd;
					this.discoveryRendererOnSequenceEndRegistered = true;
				}
				discoveryRendererService.StartPlayingDiscoverySequence(false);
				Gui.HideGalaxyForOptimization();
				this.discoveryAnimationLaunched = true;
			}
		}
	}

	/// <summary>
	/// Stops the destruction audio, then asks the current view to switch to the overview level with
	/// false and this star system. The level change is skipped when the current view is not a
	/// GalaxyView.
	/// </summary>
	private void ExitToGalaxyViewLevel()
	{
		IAudioModulesService audioModulesService = Services.GetService<IAudioModulesService>();
		if (audioModulesService != null)
		{
			audioModulesService.SendEventToAudioModules(Audio.ModuleEvents.PlanetDestructionStop);
		}
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			if (galaxyView != null)
			{
				galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[]
				{
					false,
					this.starSystem
				});
			}
		}
	}

	private void OnSequenceEnd()
	{
		this.ExitToGalaxyViewLevel();
	}

	/// <summary>
	/// Each value is applied only when it has the expected type, so a wrong type keeps the previous
	/// value. starSystem is taken from the decoded planet.
	/// </summary>
	private void DecodeParameters(object[] parameters)
	{
		if (parameters[0] is GalaxyPlanet)
		{
			this.planet = (parameters[0] as GalaxyPlanet);
			this.starSystem = this.planet.GalaxyStarSystem;
		}
		if (parameters[1] is Ship)
		{
			this.destroyerShip = (parameters[1] as Ship);
		}
	}

	private void InvalidateShipGameObject()
	{
		this.shipGameObject = null;
	}

	private void InvalidateTargetPlanetGameObject()
	{
		this.targetPlanetGameObject = null;
	}

	private SystemDiscoveryCameraController cameraController;

	[SerializeField]
	[ResourceReference(typeof(GameObject))]
	private ResourceReferencePath weaponPrefabPath;

	[SerializeField]
	private string weaponFxPrefixName;

	[SerializeField]
	private string weaponAnchorName;

	/// <summary>
	/// Filled by SpawnWeapon and toggled by LaunchShot and StopShot.
	/// </summary>
	private List<GameObject> weaponFxGameObjects = new List<GameObject>();

	[SerializeField]
	[ResourceReference(typeof(GameObject))]
	private ResourceReferencePath shipPrefabPath;

	[SerializeField]
	[ResourceReference(typeof(GameObject))]
	private ResourceReferencePath impactSolidPlanetPrefabPath;

	[SerializeField]
	[ResourceReference(typeof(GameObject))]
	private ResourceReferencePath impactGasPlanetPrefabPath;

	[SerializeField]
	private Material planetDestroyedMaterial;

	[SerializeField]
	private PlanetoidAnomaly planetDestroyedAnomaly;

	[NonSerialized]
	private GameObject shipGameObject;

	[NonSerialized]
	private GameObject targetPlanetGameObject;

	[NonSerialized]
	private GameObject weaponGameObject;

	[NonSerialized]
	private GameObject impactGameObject;

	/// <summary>
	/// Chosen on activation; null means no matching cinematic.
	/// </summary>
	private SystemDiscoverySequenceDefinition sequenceDefinition;

	/// <summary>
	/// Tracks the OnSequenceEnd subscription so it is added and removed only once.
	/// </summary>
	private bool discoveryRendererOnSequenceEndRegistered;

	private bool discoveryAnimationPrepared;

	private bool discoveryAnimationLaunched;

	private bool planetAlignmentAnimationLaunched;

	private GalaxyStarSystem starSystemInOverviewViewOrInTransition;

	private GalaxyStarSystem starSystem;

	private GalaxyPlanet planet;

	private Ship destroyerShip;

	private const string solidPlanetEventName = "SolidPlanetDestruction";

	private const string gasPlanetEventName = "GasPlanetDestruction";

	/// <summary>
	/// Out values from the renderer setup; a null shipTransform leaves the ship and planet objects
	/// unset.
	/// </summary>
	private Transform planetTransform;

	private Transform shipTransform;
}
