/*
 * Runs the star-system discovery cutscene as a galaxy view level. CanBeActivated decides whether a
 * system qualifies. ActivateAsync stores the system, posts a discovery order for the active empire
 * and picks the first sequence definition that matches. Entering the level through BeginTransition
 * aligns the planets and prepares and pre-warms the discovery renderer; Focus then starts
 * playback. Renderer events and player clicks lead back to the galaxy overview level. Deactivation
 * resets the renderer, unhooks the handlers and clears all per-system state. Boolean flags guard
 * each stage, so repeated transitions or focus calls do not redo work that is already done.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;

public class GalaxyViewLevel_SystemDiscovery : GalaxyViewLevel, IStarSystemGalaxyViewLevel
{
	/// <summary>
	/// Set in the inspector. It is passed to StartPlayingDiscoverySequence, and when it is true
	/// OnSequenceEnd does not leave the level.
	/// </summary>
	[SerializeField]
	private bool loopDiscoverySequence;

	private SystemDiscoveryCameraController cameraController;

	/// <summary>
	/// Chosen in ActivateAsync. When it is null, the planets are not aligned, the renderer is not
	/// set up and the camera falls back to the bare system position.
	/// </summary>
	private SystemDiscoverySequenceDefinition sequenceDefinition;

	/// <summary>
	/// Follows the renderer's focused-planet index events. Deactivation clears it without raising
	/// FocusedPlanetChanged.
	/// </summary>
	private AbstractGalaxyPlanet focusedPlanet;

	/// <summary>
	/// True while OnSequenceEnd and OnFocusedPlanetIndexChange are subscribed on the renderer, so
	/// they are added once and removed only if they were added.
	/// </summary>
	private bool discoveryRendererOnSequenceEndRegistered;

	/// <summary>
	/// Set by PrepareDiscoveryAnimationIFN and cleared on deactivation; together with
	/// discoveryAnimationLaunched it decides whether the renderer needs a reset.
	/// </summary>
	private bool discoveryAnimationPrepared;

	private bool discoveryAnimationLaunched;

	/// <summary>
	/// Only when this is true does StopPlanetAlignmentAnimation touch the planets.
	/// </summary>
	private bool planetAlignmentAnimationLaunched;
	
	/// <summary>
	/// Remembers which system had InOverviewViewOrInTransition set on entry, so EndTransition
	/// clears the flag on that same system even after StarSystem has changed or been nulled.
	/// </summary>
	private GalaxyStarSystem starSystemInOverviewViewOrInTransition;

	/// <summary>
	/// Raised only when the focused planet reference actually changes, with the new planet or null.
	/// </summary>
	public event EventHandler<FocusedPlanetChangedEventArgs> FocusedPlanetChanged;

	public override ICameraController CameraController
	{
		get
		{
			return this.cameraController;
		}
	}

	public GalaxyStarSystem StarSystem
	{
		get;
		private set;
	}

	public AbstractGalaxyPlanet FocusedPlanet
	{
		get
		{
			return this.focusedPlanet;
		}
	}

	/// <summary>
	/// The base activation is awaited first. Expects at least one parameter, in either the flat
	/// form or wrapped in a single object array.
	/// </summary>
	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active)
		{
			// Unwraps a nested parameter array, so callers may pass (system) or (new object[] {
			// system }).
			if (parameters[0] is object[])
			{
				parameters = (object[])parameters[0];
			}
			this.DecodeParameters(parameters);
			if (this.cameraController != null)
			{
				this.cameraController.BindStarSystem(this.StarSystem);
				this.cameraController.SetGalaxyViewLevel_SystemDiscovery(this);
			}
			if (this.StarSystem != null)
			{
				IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
				if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null)
				{
					// Posts an order that sets this node's discovery status to true for the active
					// empire's index. It is posted only when a player controller and an empire
					// exist.
					playerControllerRepositoryService.ActivePlayerController.PostOrder(new OrderSetGameNodeDiscoveryStatus(playerControllerRepositoryService.ActivePlayerController.Empire.Index, this.StarSystem.StarSystemNode, true));
				}
				// Reset before the search, so the field stays null when there is no database or no
				// definition matches.
				this.sequenceDefinition = null;
				IDatabase<SystemDiscoverySequenceDefinition> database = Databases.GetDatabase<SystemDiscoverySequenceDefinition>(false);
				if (database != null)
				{
					SystemDiscoverySequenceDefinition[] values = database.GetValues();
					// The first definition in database order that is valid for the node wins. The
					// sound plays only when a match is found.
					for (int i = 0; i < values.Length; i++)
					{
						if (values[i].IsValidForStarSystem(this.StarSystem.StarSystemNode))
						{
							this.sequenceDefinition = values[i];
							Gui.PlaySound(207926191u);
							break;
						}
					}
				}
			}
		}
		else
		{
			if (this.cameraController != null)
			{
				this.cameraController.BindStarSystem(null);
				this.cameraController.SetGalaxyViewLevel_SystemDiscovery(null);
			}
			// The renderer is reset only if this level prepared or launched a sequence; otherwise
			// the renderer state belongs to someone else.
			if (this.discoveryAnimationLaunched || this.discoveryAnimationPrepared)
			{
				IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
				if (discoveryRendererService != null)
				{
					discoveryRendererService.Reset();
					if (this.discoveryRendererOnSequenceEndRegistered)
					{
						discoveryRendererService.OnSequenceEnd -= this.OnSequenceEnd;
						discoveryRendererService.OnFocusedPlanetIndexChange -= this.OnFocusedPlanetIndexChange;
					}
				}
				// Cleared even when the service is missing, so the next launch subscribes again.
				this.discoveryRendererOnSequenceEndRegistered = false;
				Gui.ShowGalaxyForOptimization();
				this.discoveryAnimationPrepared = false;
				this.discoveryAnimationLaunched = false;
			}
			// This has to run before StarSystem is nulled below, because it walks
			// StarSystem.Planets. With 0.5 each planet's StopAlignment gets 0.25.
			this.StopPlanetAlignmentAnimation(0.5f);
			this.sequenceDefinition = null;
			this.StarSystem = null;
			this.focusedPlanet = null;
		}
	}

	/// <summary>
	/// Enables the camera controller only while focused. On focus it starts the sequence, preparing
	/// it first if no transition did so, and calls Gui.HideGalaxyForOptimization.
	/// </summary>
	public override void Focus(bool focused)
	{
		base.Focus(focused);
		if (this.cameraController != null)
		{
			this.cameraController.enabled = focused;
		}
		if (focused)
		{
			this.StartDiscoveryAnimationIFN();
			Gui.HideGalaxyForOptimization();
			this.ShowRelatedScreen(0f);
		}
	}

	/// <summary>
	/// When entering, the system is flagged, the planets are aligned and the renderer is prepared
	/// with pre-warming, all over the transition time. When leaving, the alignment is undone over
	/// the same duration.
	/// </summary>
	public override void BeginTransition(GalaxyViewLevel from, GalaxyViewLevel to, float transitionDuration)
	{
		base.BeginTransition(from, to, transitionDuration);
		if (to == this)
		{
			if (this.StarSystem != null)
			{
				this.starSystemInOverviewViewOrInTransition = this.StarSystem;
				this.starSystemInOverviewViewOrInTransition.InOverviewViewOrInTransition = true;
			}
			this.LaunchPlanetAlignmentAnimation(transitionDuration);
			this.PrepareDiscoveryAnimationIFN(transitionDuration, true);
		}
		else
		{
			this.StopPlanetAlignmentAnimation(transitionDuration);
		}
	}

    /// <summary>
    /// When leaving this level, clears the overview flag on the system that BeginTransition
    /// recorded, then forgets it.
    /// </summary>
    public override void EndTransition(GalaxyViewLevel from, GalaxyViewLevel to)
    {
        base.EndTransition(from, to);
		if (from == this && this.starSystemInOverviewViewOrInTransition != null)
		{
			this.starSystemInOverviewViewOrInTransition.InOverviewViewOrInTransition = false;
			this.starSystemInOverviewViewOrInTransition = null;
		}
    }

	/// <summary>
	/// Opens only when cutscenes are enabled in gameplay options and not disabled in preferences,
	/// outside scan view, and for a system the active major empire has revealed and sees at
	/// Visible layer or higher. The system must also be undiscovered by that empire unless forced,
	/// and have at least one matching definition. A missing options service skips the options
	/// check.
	/// </summary>
	public override bool CanBeActivated(params object[] parameters)
	{
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		if (gameplayOptionsService != null)
		{
			if (!gameplayOptionsService.EnableDiscoveryCutscenes || Cyrotor.Unity.Framework.Application.Preferences.DisableSystemDiscoverySequence)
			{
				return false;
			}
		}
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.InScanViewMode)
		{
			return false;
		}
		// Any first parameter other than a GalaxyStarSystem makes the level unavailable.
		if (parameters[0] is GalaxyStarSystem)
		{
			bool playSequence = false;
			GalaxyStarSystem galaxyStarSystem = parameters[0] as GalaxyStarSystem;
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			// Only a MajorEmpire can pass. For any other empire type playSequence stays false.
			if (playerControllerRepositoryService != null && playerControllerRepositoryService.ActivePlayerController != null && playerControllerRepositoryService.ActivePlayerController.Empire != null && playerControllerRepositoryService.ActivePlayerController.Empire is MajorEmpire)
			{
				MajorEmpire majorEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;
				EntityExploration.State state = galaxyStarSystem.StarSystemNode.Exploration.GetState(majorEmpire);
				EntityVisibility.Layer layer = galaxyStarSystem.StarSystemNode.Visibility[majorEmpire];
				// Both conditions are needed: a Revealed node seen at a layer below Visible does
				// not qualify.
				playSequence = (state >= EntityExploration.State.Revealed && layer >= EntityVisibility.Layer.Visible);
				if (!Cyrotor.Unity.Framework.Application.Preferences.ForceSystemDiscoverySequence)
				{
					// DiscoveryStatuses is indexed by empire index. A true entry blocks the
					// sequence unless the force preference is set.
					playSequence &= !galaxyStarSystem.StarSystemNode.DiscoveryStatuses[playerControllerRepositoryService.ActivePlayerController.Empire.Index];
				}
			}
			if (playSequence)
			{
				IDatabase<SystemDiscoverySequenceDefinition> database = Databases.GetDatabase<SystemDiscoverySequenceDefinition>(false);
				if (database != null)
				{
					SystemDiscoverySequenceDefinition[] values = database.GetValues();
					for (int i = 0; i < values.Length; i++)
					{
						if (values[i].IsValidForStarSystem(galaxyStarSystem.StarSystemNode))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With a definition, the camera's offset is added to the system's world position; for example,
	/// offset (0,10,-20) with the system at (100,0,50) gives (100,10,30). Without one, the camera
	/// sits at the system position with identity rotation. StarSystem must be set.
	/// </summary>
	public override void GetCameraInitialTransformation(Camera cameraReference, out Vector3 position, out Quaternion rotation, out float fieldOfView)
	{
		if (this.sequenceDefinition != null)
		{
			position = this.sequenceDefinition.GalaxyCameraPosition + this.StarSystem.transform.position;
			rotation = Quaternion.Euler(this.sequenceDefinition.GalaxyCameraEulerAngles);
			fieldOfView = this.VerticalFieldOfView;
		}
		else
		{
			position = this.StarSystem.transform.position;
			rotation = Quaternion.Euler(Vector3.zero);
			fieldOfView = this.VerticalFieldOfView;
		}
	}

	/// <summary>
	/// Right click or Exit leaves the level. Left click asks the renderer to skip a step and leaves
	/// when SkipToNextSequenceStep returns false. Left click is reported handled even when the
	/// renderer service is missing. Other actions return false.
	/// </summary>
	public bool HandleInput(StaticString inputAction)
	{
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			this.ExitToGalaxyViewLevel();
			return true;
		}
		if (inputAction == InputAction.LeftClick)
		{
			IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
			if (discoveryRendererService != null && !discoveryRendererService.SkipToNextSequenceStep())
			{
				this.ExitToGalaxyViewLevel();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Expects a SystemDiscoveryCameraController on the same GameObject and copies this level's
	/// vertical field of view into it.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.cameraController = base.GetComponent<SystemDiscoveryCameraController>();
		this.cameraController.FieldOfView = this.VerticalFieldOfView;
	}

	/// <summary>
	/// Planet i uses GalaxyPlanetTransformations[i], so the definition needs at least as many
	/// entries as the system has planets. Entries that are not GalaxyPlanet are skipped, but the
	/// index still advances, which keeps the pairing intact. A 2-second transition gives 1 second
	/// for revolution and scale.
	/// </summary>
	private void LaunchPlanetAlignmentAnimation(float transitionDuration)
	{
		if (!this.planetAlignmentAnimationLaunched && this.sequenceDefinition != null)
		{
			for (int i = 0; i < this.StarSystem.Planets.Length; i++)
			{
				GalaxyPlanet galaxyPlanet = this.StarSystem.Planets[i] as GalaxyPlanet;
				if (galaxyPlanet == null)
				{
					continue;
				}
				galaxyPlanet.SetCustomRevolution(transitionDuration / 2f, this.sequenceDefinition.GalaxyPlanetTransformations[i].RevolutionAngles, this.sequenceDefinition.GalaxyPlanetTransformations[i].OrbitDistance);
				galaxyPlanet.SetCustomScale(transitionDuration / 2f, Vector3.one);
				galaxyPlanet.SetRotationSpeed(0f);
				galaxyPlanet.PlayRevolutionAnimation = false;
			}
			this.planetAlignmentAnimationLaunched = true;
		}
	}

	/// <summary>
	/// The flag is cleared first. Each planet then gets StopAlignment over half the duration.
	/// </summary>
	private void StopPlanetAlignmentAnimation(float transitionDuration)
	{
		if (this.planetAlignmentAnimationLaunched)
		{
			this.planetAlignmentAnimationLaunched = false;
			for (int i = 0; i < this.StarSystem.Planets.Length; i++)
			{
				GalaxyPlanet galaxyPlanet = this.StarSystem.Planets[i] as GalaxyPlanet;
				if (galaxyPlanet == null)
				{
					continue;
				}
				galaxyPlanet.StopAlignment(transitionDuration / 2f);
			}
		}
	}

	/// <summary>
	/// Academy systems take a separate setup call. The prepared flag is set even when the renderer
	/// service is missing, so preparation is not attempted again until deactivation clears it.
	/// </summary>
	private void PrepareDiscoveryAnimationIFN(float transitionDuration, bool preWarmIFN = true)
	{
		if (this.sequenceDefinition != null && !this.discoveryAnimationPrepared)
		{
			IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
			if (discoveryRendererService != null)
			{
				if (this.StarSystem.StarSystemNode.ContainsTheAcademy)
				{
					discoveryRendererService.SetupAcademyDiscoveryStatusForSystem(this.StarSystem, this.sequenceDefinition);
				}
				else
				{
					discoveryRendererService.SetupDiscoveryStatusForSystem(this.StarSystem, this.sequenceDefinition);
				}
				if (preWarmIFN)
				{
					discoveryRendererService.StartWarmingDiscoverySequence();
				}
			}
			this.discoveryAnimationPrepared = true;
		}
	}

	/// <summary>
	/// Prepares without pre-warming when no transition did it. The launched flag is set only when
	/// the renderer service exists, so a later Focus can try again.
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
					discoveryRendererService.OnFocusedPlanetIndexChange += this.OnFocusedPlanetIndexChange;
					this.discoveryRendererOnSequenceEndRegistered = true;
				}
				discoveryRendererService.StartPlayingDiscoverySequence(this.loopDiscoverySequence);
				Gui.HideGalaxyForOptimization();
				this.discoveryAnimationLaunched = true;
			}
		}
	}

	/// <summary>
	/// Requests a change to the overview level, passing false and the current system. It does
	/// nothing unless the current view is a GalaxyView.
	/// </summary>
	private void ExitToGalaxyViewLevel()
	{
		IViewService viewService = Services.GetService<IViewService>();
		if (viewService != null && viewService.CurrentView != null)
		{
			GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
			if (galaxyView != null)
			{
				galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), new object[]
				{
					false,
					this.StarSystem
				});
			}
		}
	}

	/// <summary>
	/// With looping on, the end of the sequence keeps the level open.
	/// </summary>
	private void OnSequenceEnd()
	{
		if (!this.loopDiscoverySequence)
		{
			this.ExitToGalaxyViewLevel();
		}
	}

	/// <summary>
	/// The range is checked against StarSystem.Planets, but the planet is taken from the renderer's
	/// SequencePlanets. With 3 planets, nextIndex -1 or 3 gives a null focus.
	/// </summary>
	private void OnFocusedPlanetIndexChange(int previousIndex, int nextIndex)
	{
		AbstractGalaxyPlanet abstractGalaxyPlanet = null;
		if (nextIndex >= 0 && nextIndex < this.StarSystem.Planets.Length)
		{
			IDiscoveryRendererService discoveryRendererService = Services.GetService<IDiscoveryRendererService>();
			abstractGalaxyPlanet = discoveryRendererService.SequencePlanets[nextIndex];
		}
		if (this.focusedPlanet != abstractGalaxyPlanet)
		{
			this.focusedPlanet = abstractGalaxyPlanet;
			this.OnFocusedPlanetChanged(this.focusedPlanet);
		}
	}

	/// <summary>
	/// When the first parameter is not a system, StarSystem keeps its current value, which is null
	/// after a deactivation.
	/// </summary>
	private void DecodeParameters(object[] parameters)
	{
		if (parameters[0] is GalaxyStarSystem)
		{
			this.StarSystem = (parameters[0] as GalaxyStarSystem);
		}
	}

	/// <summary>
	/// Logs the planet's name and localized name, or null, then raises the event; nothing is logged
	/// when there are no subscribers.
	/// </summary>
	private void OnFocusedPlanetChanged(AbstractGalaxyPlanet focusedPlanet)
	{
		if (this.FocusedPlanetChanged != null)
		{
			if (focusedPlanet != null && focusedPlanet.Planet != null)
			{
				Diagnostics.Log("{0} : OnFocusedPlanetChanged : {1}/{2}", new object[]
				{
					base.GetType(),
					focusedPlanet.Planet.Name,
					focusedPlanet.Planet.LocalizedName
				});
			}
			else
			{
				Diagnostics.Log("{0} : OnFocusedPlanetChanged : null", new object[]
				{
					base.GetType()
				});
			}
			this.FocusedPlanetChanged(this, new FocusedPlanetChangedEventArgs(focusedPlanet));
		}
	}
}
