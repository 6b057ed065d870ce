/*
 * Keeps the sound engine's states and parameters in step with what the player sees. Load waits
 * frame by frame until the camera, game and view services exist. It then subscribes to game
 * changes, scan-view switches and speaker-configuration changes, and sets IsLoaded. Once loaded,
 * LateUpdate sends the camera zoom as an RTPC every frame and recomputes a soundscape state and a
 * game state, calling SetState only when a value changes. Module events start or stop ambiance,
 * battle and planet-destruction sounds. When a game loads, the player controller repository is
 * connected so that the active faction selects an affinity state.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Cyrotor.Interop.Wwise;

public class EndlessSpaceAudioModule : AudioModule
{
	[SerializeField]
	private AudioMaterial ambianceAudioMaterial;
	[SerializeField]
	private AudioMaterial soundScapeAudioMaterial;
	/// <summary>
	/// Last soundscape state sent; comparing against it keeps SetState from being called every
	/// frame.
	/// </summary>
	[SerializeField]
	private uint currentSoundScapeStateId;
	/// <summary>
	/// Last game state sent, used the same way as currentSoundScapeStateId.
	/// </summary>
	[SerializeField]
	private uint currentGameStateId;

	[SerializeField]
	private AudioMaterial startBattleAudioMaterial;
	[SerializeField]
	private AudioMaterial stopBattleAudioMaterial;

	[SerializeField]
	private AudioMaterial startGroundBattleAudioMaterial;
	[SerializeField]
	private AudioMaterial stopGroundBattleAudioMaterial;

	[SerializeField]
	private AudioMaterial stopPlanetDestructionAudioMaterial;

	[SerializeField]
	private AudioMaterial scanviewToggleOnAudioMaterial;
	[SerializeField]
	private AudioMaterial scanviewToggleOffAudioMaterial;

	private IAudioService audioService;
	private ICameraService cameraService;
	private IGameService gameService;
	private IViewService viewService;
	/// <summary>
	/// Set only when a game starts loading and cleared when it is released, so the soundscape
	/// refresh does nothing outside a game.
	/// </summary>
	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	public EndlessSpaceAudioModule()
	{
	}

	public override IEnumerator Load(IAudioService audioService)
	{
		this.audioService = audioService;
		// The audio service is told to ignore entities carrying Audio.ShipTags before any waiting
		// begins.
		audioService.IgnoreAudioEntitiesByTag(Audio.ShipTags);

		// wait for services to be bound
		while (this.cameraService == null)
		{
			// Each pass yields one frame, so Load stalls until the service is registered; the
			// three services are awaited one after another in this order.
			this.cameraService = Services.GetService<ICameraService>();
			yield return null;
		}

		// wait for services to be bound
		while (this.gameService == null)
		{
			this.gameService = Services.GetService<IGameService>();
			yield return null;
		}
		// The repository needed for soundscapes is fetched later, inside this handler, when a game
		// starts loading.
		this.gameService.GameChange += this.GameService_GameChange;

		// wait for services to be bound
		while (this.viewService == null)
		{
			this.viewService = Services.GetService<IViewService>();
			yield return null;
		}
		this.viewService.ScanViewSwitched += this.ScanViewSwitched;

		// Speaker Configuration change
		IAudioOptionsService audioOptionsService = this.audioService as IAudioOptionsService;
		// Applies the current speaker configuration at once, then follows later changes through
		// the subscription.
		this.OnSpeakerConfigurationChange(this, new SpeakerConfigurationChangeEventArgs(audioOptionsService.SpeakerConfiguration));
		audioOptionsService.OnSpeakerConfigurationChange += this.OnSpeakerConfigurationChange;

		// LateUpdate returns early until this is set.
		this.IsLoaded = true;
	}

	public override void Release()
	{
		IAudioOptionsService audioOptionsService = this.audioService as IAudioOptionsService;
		// Undoes the subscriptions made in Load, in reverse of their setup.
		audioOptionsService.OnSpeakerConfigurationChange -= this.OnSpeakerConfigurationChange;

		this.gameService.GameChange -= this.GameService_GameChange;

		this.viewService.ScanViewSwitched -= this.ScanViewSwitched;

		// The player controller repository is not cleared here; the Released game change clears
		// it.
		this.gameService = null;
		this.cameraService = null;
		this.audioService = null;
		this.viewService = null;

		this.IsLoaded = false;
	}

	public override void OnEventReceived(StaticString eventName, object[] parameters)
	{
		// Base handling runs first, and then at most one branch below matches the event.
		base.OnEventReceived(eventName, parameters);
		if (eventName == Audio.ModuleEvents.GameStart)
		{
			// Each material is optional, and an unassigned one simply skips its sound.
			if (this.ambianceAudioMaterial != null)
			{
				audioService.Post2DEvent(ambianceAudioMaterial);
			}
			if (this.soundScapeAudioMaterial != null)
			{
				audioService.Post2DEvent(soundScapeAudioMaterial);
			}
		}
		else if (eventName == Audio.ModuleEvents.GameRelease)
		{
			if (this.ambianceAudioMaterial != null)
			{
				// Both loops are stopped through an action on their own events with linear
				// interpolation, so no separate stop material is needed.
				audioService.ExecuteActionOn2DEvent(this.ambianceAudioMaterial, AkActionOnEventType.AkActionOnEventType_Stop, 100, AkCurveInterpolation.AkCurveInterpolation_Linear);
			}
			if (this.soundScapeAudioMaterial != null)
			{
				audioService.ExecuteActionOn2DEvent(this.soundScapeAudioMaterial, AkActionOnEventType.AkActionOnEventType_Stop, 100, AkCurveInterpolation.AkCurveInterpolation_Linear);
			}
		}
		else if (eventName == Audio.ModuleEvents.BattleStart)
		{
			if (this.startBattleAudioMaterial != null)
			{
				audioService.Post2DEvent(startBattleAudioMaterial);
			}
		}
		else if (eventName == Audio.ModuleEvents.BattleStop)
		{
			if (this.stopBattleAudioMaterial != null)
			{
				audioService.Post2DEvent(stopBattleAudioMaterial);
			}
		}
		else if (eventName == Audio.ModuleEvents.GroundBattleStart)
		{
			if (this.startGroundBattleAudioMaterial != null)
			{
				audioService.Post2DEvent(startGroundBattleAudioMaterial);
			}
		}
		else if (eventName == Audio.ModuleEvents.GroundBattleStop)
		{
			if (this.stopGroundBattleAudioMaterial != null)
			{
				audioService.Post2DEvent(stopGroundBattleAudioMaterial);
			}
		}
		else if (eventName == Audio.ModuleEvents.PlanetDestructionStop)
		{
			if (this.stopPlanetDestructionAudioMaterial != null)
			{
				audioService.Post2DEvent(stopPlanetDestructionAudioMaterial);
			}
		}
	}

	protected void LateUpdate()
	{
		if (!this.IsLoaded)
		{
			return;
		}

		// The zoom RTPC is sent only when the active camera controller is a galaxy-view one;
		// ZoomRatio is scaled by 100, so a ratio of 0.25 sends 25.
		IGalaxyViewCameraController galaxyViewCameraController = (this.cameraService != null) ? (this.cameraService.CameraController as IGalaxyViewCameraController) : null;
		if (galaxyViewCameraController != null)
		{
			this.audioService.SetRTPCValue(543771488u, galaxyViewCameraController.ZoomRatio * 100f);
		}

		this.RefreshSoundScapeState();
		this.RefreshGameState();
	}

	/// <summary>
	/// Checks run in priority order: battle viewer, then any visible screen or a pirate-diplomacy
	/// or negotiation modal, then a focused star system, then a focused planet. With none of these,
	/// or with no window service, the default state is used.
	/// </summary>
	private void RefreshGameState()
	{
		uint newGameStateId = 0u;

		IGuiGameWindowService gameWindowService = Services.GetService<IGuiGameWindowService>();
		if (gameWindowService != null)
		{
			GuiModalWindow modalWindow = gameWindowService.GetFirstVisibleModalWindow();
			if (gameWindowService.IsInBattle)    // battle viewer
			{
				newGameStateId = 2937832959u;
			}
			else if (gameWindowService.IsAnyScreenVisible ||
					(modalWindow != null && modalWindow is PirateDiplomacyModalWindow) ||
					(modalWindow != null && modalWindow is NegotiationModalWindow)) // empire screens
			{
				newGameStateId = 2607556080u;
			}
			else if (gameWindowService.FocusedStarSystemNode != null) // system view
			{
				newGameStateId = 3859886410u;
			}
			else if (gameWindowService.FocusedPlanet != null)
			{
				newGameStateId = 1602519891u;
			}
			else
			{
				newGameStateId = 1914578629u; //Not_In_Game_State 
			}
		}
		else
		{
			newGameStateId = 1914578629u; //Not_In_Game_State 
		}

		// Sending only on change keeps this per-frame method from setting the same state again and
		// again.
		if (newGameStateId != this.currentGameStateId)
		{
			currentGameStateId = newGameStateId;
			this.audioService.SetState(702482391u, currentGameStateId);
		}
	}

	/// <summary>
	/// Splits the screen into three shares: unexplored plus neutral area, the active player's
	/// empire area, and the sum of all other empires.
	/// </summary>
	private void RefreshSoundScapeState()
	{
		if (this.audioService == null || this.playerControllerRepositoryService == null)
		{
			return;
		}
		if (this.playerControllerRepositoryService.ActivePlayerController == null)
		{
			return;
		}
		Empire playerEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (playerEmpire == null)
		{
			return;
		}

		uint newSoundScapeState = 0u;

		IRenderStatisticsService renderStatisticsService = Services.GetService<IRenderStatisticsService>();
		if (renderStatisticsService != null)
		{
			float playerBorderWorldPercentage = 0f;
			float otherBorderWorldOccupationPercentage = 0f;
			float uncolonizedPercentage = renderStatisticsService.UnexploredScreenOccupationPercent + renderStatisticsService.NeutralScreenOccupationPercent;

			float[] screenOccupations = renderStatisticsService.ScreenOccupationPercentByEmpireIndex;
			if (screenOccupations != null)
			{
				for (int i = 0; i < screenOccupations.Length; i++)
				{
					// The entry at the player's empire index counts as the player's share, and
					// every other index adds to the rival total.
					if (i == playerEmpire.Index)
					{
						playerBorderWorldPercentage = screenOccupations[i];
					}
					else
					{
						otherBorderWorldOccupationPercentage += screenOccupations[i];
					}
				}
			}

			// A strict winner among the three shares picks its state, and ties fall back to the
			// uncolonized state. For example, uncolonized 30, player 50, others 20 picks the
			// player state, while 40, 40, 20 has no strict winner and uses the uncolonized state.
			if (uncolonizedPercentage > playerBorderWorldPercentage && uncolonizedPercentage > otherBorderWorldOccupationPercentage)
			{
				newSoundScapeState = 4191375933u;
			}
			else if (playerBorderWorldPercentage > otherBorderWorldOccupationPercentage &&
					playerBorderWorldPercentage > uncolonizedPercentage)
			{
				newSoundScapeState = 3181406844u;
			}
			else if (otherBorderWorldOccupationPercentage > playerBorderWorldPercentage &&
					otherBorderWorldOccupationPercentage > uncolonizedPercentage)
			{
				newSoundScapeState = 3712907969u;
			}
			else
			{
				newSoundScapeState = 4191375933u;
			}
		}
		else
		{
			// Without render statistics, the uncolonized state is used.
			newSoundScapeState = 4191375933u;
		}

		if (newSoundScapeState != this.currentSoundScapeStateId)
		{
			currentSoundScapeStateId = newSoundScapeState;
			this.audioService.SetState(2582788376u, currentSoundScapeStateId);
		}
	}

	private void GameService_GameChange(object sender, GameChangeEventArgs eventArgs)
	{
		switch (eventArgs.Action)
		{
			case GameChangeAction.Loading:
				// The null check subscribes only once, even if Loading is raised again before
				// Released.
				if (this.playerControllerRepositoryService == null)
				{
					this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
					this.playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
				}
				break;

			case GameChangeAction.Released:
				if (this.playerControllerRepositoryService != null)
				{
					this.playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
					this.playerControllerRepositoryService = null;
				}
				break;
		}
	}

	/// <summary>
	/// Maps the active faction's affinity mapping to a value of a single state group; an unknown
	/// mapping only logs a warning and leaves the earlier state in place.
	/// </summary>
	void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
	{
		Empire empire = eventArgs.ActivePlayerController.Empire as Empire;
		Audio.AssertNotNull(empire);

		StaticString affinityBehaviour = empire.Faction.AffinityMapping;
		if (affinityBehaviour == FactionTrait.AffinityMappingSophons)
		{
			this.audioService.SetState(1861014819u, 2619373919u);    //AFFINITY / SOPHONS
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingCravers)
		{
			this.audioService.SetState(1861014819u, 409481101u);    //AFFINITY / CRAVERS
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingVampirilis)
		{
			this.audioService.SetState(1861014819u, 3973183827u);    //AFFINITY / VAMPIRES
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingVenetians)
		{
			this.audioService.SetState(1861014819u, 1969218632u);    //AFFINITY_VENITIANS
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingUnitedEmpire)
		{
			this.audioService.SetState(1861014819u, 709699584u); //AFFINITY / STANDARD		
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingHoratio)
		{
			this.audioService.SetState(1861014819u, 1991107430u);
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingTimeLords)
		{
			this.audioService.SetState(1861014819u, 3860626974u); //AFFINITY / TIMELORD
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingUnfallen)
		{
			this.audioService.SetState(1861014819u, 1938649161u);
		}
		else if (affinityBehaviour == FactionTrait.AffinityMappingVaulters)
		{
			this.audioService.SetState(1861014819u, 1531124369u);
		}
		else
		{
			Audio.LogWarning("Unknown faction affinity {0}.", affinityBehaviour);
		}
	}

	private void ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		// Takes the audio service from the registry rather than the field, sets one state group to
		// one of two values, and plays a toggle sound for each direction.
		IAudioService audioService = Services.GetService<IAudioService>();
		if (e.InScanViewMode)
		{
			audioService.SetState(1042049229u, 1042049229u);
			Gui.PlaySound(scanviewToggleOnAudioMaterial);
		}
		else
		{
			audioService.SetState(1042049229u, 3025917178u);
			Gui.PlaySound(scanviewToggleOffAudioMaterial);
		}
	}

	private void OnSpeakerConfigurationChange(object sender, SpeakerConfigurationChangeEventArgs e)
	{
		// Mono and stereo share one state value; any configuration other than these three leaves
		// the state unchanged.
		switch (e.SpeakerConfiguration)
		{
			case SpeakerConfiguration.Mono:
			case SpeakerConfiguration.Stereo:
				//State_Speaker_Config / Stereo or Mono
				audioService.SetState(2482090428u, 3372347020u);
				Audio.Log("Mute rear channels (since we are in mono or stereo speaker configuration)");
				break;
			case SpeakerConfiguration._5_1:
				//State_Speaker_Config / 5.1
				audioService.SetState(2482090428u, 2579596231u);
				Audio.Log("Activate rear channels (since we are in 5.1 speaker configuration)");
				break;
		}
	}
}
