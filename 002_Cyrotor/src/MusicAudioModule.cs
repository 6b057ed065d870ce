/*
 * Drives game music through numbered layers of the audio service. Load creates the layers and
 * fills the playlists, then waits a frame at a time for the event service before subscribing and
 * marking itself loaded. Module events such as game start, battles, elections, and the victory and
 * credit screens start, stop or play material on those layers. Game events add the tracks of met
 * factions to the ambiance playlist and trigger imminent victory music. Per-faction tracks and
 * jingles come from the factionTracks table, matched by affinity string.
 */
using Cyrotor;
using Cyrotor.Interop.Wwise;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class MusicAudioModule : AudioModule
{
	[SerializeField]
	private AudioMaterial[] outgamePlaylist;

	[SerializeField]
	private AudioMaterial[] ambiancePlaylist;

	[SerializeField]
	private MusicAudioModule.FactionMaterialsDefinition[] factionTracks;

	[SerializeField]
	private AudioMaterial battleMusic;

	[SerializeField]
	private AudioMaterial groundBattleMusic;

	[SerializeField]
	private AudioMaterial electionMusic;

	[SerializeField]
	private AudioMaterial stopElectionMusicEvent;

	[SerializeField]
	private AudioMaterial imminentVictoryMusic;

	[SerializeField]
	private AudioMaterial creditMusic;

	[SerializeField]
	private AudioMaterial startGameJingle;

	[SerializeField]
	private AudioMaterial groundBattleVictoryJingle;

	[SerializeField]
	private AudioMaterial groundBattleDefeatJingle;

	[SerializeField]
	private AudioMaterial groundBattleDrawJingle;

	[SerializeField]
	private AudioMaterial diplomaticRelationStateWarJingle;

	[SerializeField]
	private AudioMaterial diplomaticRelationStatePeaceJingle;

	[SerializeField]
	private AudioMaterial diplomaticRelationStateAllianceJingle;

	private IAudioService audioService;

	/// <summary>
	/// Kept as a field because its playlist changes after Load, both on game start and when empires
	/// are met.
	/// </summary>
	private MusicLayer ambianceMusicLayer;

	private MusicLayer jingleMusicLayer;

	private MusicLayer electionMusicLayer;

	[SerializeField]
	[Range(0f, 1f)]
	private float minimumSilenceDurationBetweenTracksRatio = 0.25f;

	[SerializeField]
	private AkCurveInterpolation transitionCurveInterpolation = AkCurveInterpolation.Linear;

	[SerializeField]
	[Range(0f, 5f)]
	private float transitionDuration = 1f;

	public MusicAudioModule()
	{
	}

	public override IEnumerator Load(IAudioService audioService)
	{
		this.audioService = audioService;
		// Layer numbers used across this class: 0 outgame, 1 ambiance, 2 special (victory and
		// credit music), 3 jingles, 4 ground battle, 5 battle and 6 election. Only the two
		// playlists repeat, shuffle and have silences between tracks.
		MusicLayer outgameMusicLayer = this.InitializeMusicLayer(0, "Outgame playlist", true, true, true);
		outgameMusicLayer.AddTracks(this.outgamePlaylist);
		this.ambianceMusicLayer = this.InitializeMusicLayer(1, "Ambiance playlist", true, true, true);
		this.ambianceMusicLayer.AddTracks(this.ambiancePlaylist);
		this.InitializeMusicLayer(2, "Special music", false, false, false);
		this.jingleMusicLayer = this.InitializeMusicLayer(3, "Jingle", false, false, false);
		MusicLayer battleMusicLayer = this.InitializeMusicLayer(5, "Battle music", false, false, false);
		battleMusicLayer.AddTracks(new AudioMaterial[]
		{
			this.battleMusic
		});
		MusicLayer groundBattleMusicLayer = this.InitializeMusicLayer(4, "Ground battle music", false, false, false);
		groundBattleMusicLayer.AddTracks(new AudioMaterial[]
		{
			this.groundBattleMusic
		});
		this.electionMusicLayer = this.InitializeMusicLayer(6, "Election music", false, false, false);
		this.electionMusicLayer.AddTracks(new AudioMaterial[]
		{
			this.electionMusic
		});
		this.electionMusicLayer.SetFixedSilenceDurationBetweenTracks(0f);
		// The event service may not be registered yet. The coroutine yields one frame per attempt
		// and sets IsLoaded only after subscribing.
		IEventService eventService = Services.GetService<IEventService>();
		while (eventService == null)
		{
			eventService = Services.GetService<IEventService>();
			yield return null;
		}
		eventService.EventRaised += this.GameEventRaised;
		base.IsLoaded = true;
	}

	public override void Release()
	{
		IEventService eventService = Services.GetService<IEventService>();
		eventService.EventRaised -= this.GameEventRaised;
		// Clearing audioService makes later OnEventReceived calls return early.
		this.audioService = null;
		base.IsLoaded = false;
	}

	public override void OnEventReceived(StaticString eventName, object[] parameters)
	{
		base.OnEventReceived(eventName, parameters);
		// Null before Load has assigned it and after Release.
		if (this.audioService == null)
		{
			return;
		}
		IMusicService musicService = this.audioService;
		if (eventName == Audio.ModuleEvents.GameStart)
		{
			this.InitializeAmbiantMusicLayer();
			if (this.startGameJingle != null)
			{
				musicService.PlayMusic(3, this.startGameJingle, Cyrotor.Unity.Audio.PlayMode.Immediate);
			}
		}
		else if (eventName == Audio.ModuleEvents.GameRelease)
		{
			musicService.StopAllMusicLayers();
		}
		else if (eventName == Audio.ModuleEvents.BattleStart)
		{
			musicService.StartMusicLayer(5);
		}
		else if (eventName == Audio.ModuleEvents.BattleStop)
		{
			musicService.StopMusicLayer(5);
		}
		else if (eventName == Audio.ModuleEvents.GroundBattleStart)
		{
			musicService.StartMusicLayer(4);
		}
		else if (eventName == Audio.ModuleEvents.GroundBattleStop)
		{
			AudioMaterial resultJingle;
			// parameters[0] must be a GroundBattleResult. Draw and the three victory grades pick
			// their own jingles; every other value gets the defeat jingle, which plays with
			// Replace on ground battle layer 4.
			switch ((GroundBattleResult)parameters[0])
			{
			case GroundBattleResult.Draw:
				resultJingle = this.groundBattleDrawJingle;
				break;
			case GroundBattleResult.DecisiveVictory:
			case GroundBattleResult.MajorVictory:
			case GroundBattleResult.MinorVictory:
				resultJingle = this.groundBattleVictoryJingle;
				break;
			default:
				resultJingle = this.groundBattleDefeatJingle;
				break;
			}
			musicService.PlayMusic(4, resultJingle, Cyrotor.Unity.Audio.PlayMode.Replace);
		}
		else if (eventName == Audio.ModuleEvents.ElectionStart)
		{
			musicService.StartMusicLayer(6);
		}
		else if (eventName == Audio.ModuleEvents.ElectionStop)
		{
			// Election music is ended by posting a separate event material rather than by stopping
			// layer 6.
			this.audioService.Post2DEvent(this.stopElectionMusicEvent);
		}
		else if (eventName == Cyrotor.Unity.Audio.Audio.ModuleEvents.ChangeMusicIntervalDuration)
		{
			if (this.ambianceMusicLayer != null)
			{
				// parameters[0] must be a boxed float. For example, 40 with the default ratio of
				// 0.25 gives silences between 10 and 40.
				float musicIntervalDuration = (float)parameters[0];
				this.SetSilenceDurationBetweenTracks(this.ambianceMusicLayer, musicIntervalDuration);
			}
		}
		else if (eventName == Audio.ModuleEvents.VictoryScreenShow)
		{
			if (this.imminentVictoryMusic != null)
			{
				musicService.PlayMusic(2, this.imminentVictoryMusic, Cyrotor.Unity.Audio.PlayMode.Replace);
			}
		}
		else if (eventName == Audio.ModuleEvents.VictoryScreenHide)
		{
			musicService.StopMusicLayer(2);
		}
		else if (eventName == Audio.ModuleEvents.CreditScreenShow)
		{
			if (this.creditMusic != null)
			{
				musicService.PlayMusic(2, this.creditMusic, Cyrotor.Unity.Audio.PlayMode.Replace);
			}
		}
		else if (eventName == Audio.ModuleEvents.CreditScreenHide)
		{
			musicService.StopMusicLayer(2);
		}
		else if (eventName == Audio.ModuleEvents.NotificationMajorEmpireMet)
		{
			// The met empire's faction jingle plays on layer 3 at once; adding its ambiance track
			// is handled separately in GameEventRaised.
			Empire empire = (Empire)parameters[0];
			StaticString affinityName = empire.Faction.Affinity.Name;
			MusicAudioModule.FactionMaterialsDefinition factionMaterials = this.GetFactionMaterials((string)affinityName);
			if (factionMaterials == null)
			{
				Audio.LogWarning("Can't retrieve faction materials for affinity '{0}'.", new object[]
				{
					affinityName
				});
				return;
			}
			if (factionMaterials.JingleMaterial != null)
			{
				musicService.PlayMusic(3, factionMaterials.JingleMaterial, Cyrotor.Unity.Audio.PlayMode.Immediate);
			}
			else
			{
				Audio.LogWarning("Missing jingle for faction {0}", new object[]
				{
					affinityName
				});
			}
		}
		else if (eventName == Audio.ModuleEvents.NotificationDiplomaticRelationChange)
		{
			string relationStateName = (string)parameters[0];
			// Only war, peace and alliance have jingles; any other state logs a warning.
			AudioMaterial relationStateMaterial = this.GetDiplomaticRelationStateMaterial(relationStateName);
			if (relationStateMaterial != null)
			{
				musicService.PlayMusic(3, relationStateMaterial, Cyrotor.Unity.Audio.PlayMode.Immediate);
			}
			else
			{
				Audio.LogWarning("Missing jingle for diplomatic relation state {0}", new object[]
				{
					relationStateName
				});
			}
		}
	}

	/// <summary>
	/// Handles game events from the event service, separately from module events. A met major
	/// empire adds its faction's ambiance track only when the empire doing the meeting is the
	/// active player's, compared by Index. The victory check below runs for every event,
	/// independently of the first check.
	/// </summary>
	private void GameEventRaised(object sender, EventRaisedEventArgs eventArgs)
	{
		EventMajorEmpireMet eventMajorEmpireMet = eventArgs.RaisedEvent as EventMajorEmpireMet;
		if (eventMajorEmpireMet != null)
		{
			IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			if (playerControllerRepositoryService.ActivePlayerController == null)
			{
				return;
			}
			Empire activeEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
			if (activeEmpire == null || eventMajorEmpireMet.Empire.Index != activeEmpire.Index)
			{
				return;
			}
			MajorEmpire seenEmpire = eventMajorEmpireMet.EmpireWhoHasBeenSeen as MajorEmpire;
			if (seenEmpire == null)
			{
				return;
			}
			string factionAffinity = (string)seenEmpire.Faction.Affinity;
			if (string.IsNullOrEmpty(factionAffinity))
			{
				Audio.LogError("Can't retrieve faction affinity.", new object[0]);
				return;
			}
			MusicAudioModule.FactionMaterialsDefinition factionMaterials = this.GetFactionMaterials(factionAffinity);
			if (factionMaterials == null)
			{
				Audio.LogWarning("Can't retrieve faction materials for affinity '{0}'.", new object[]
				{
					factionAffinity
				});
				return;
			}
			if (factionMaterials.AmbiantTrackMaterial != null)
			{
				this.ambianceMusicLayer.AddTracks(new AudioMaterial[]
				{
					factionMaterials.AmbiantTrackMaterial
				});
			}
			else
			{
				Audio.LogWarning("Missing ambiant track for faction {0}", new object[]
				{
					factionAffinity
				});
			}
		}
		EventOnVictoryCondition eventOnVictoryCondition = eventArgs.RaisedEvent as EventOnVictoryCondition;
		if (eventOnVictoryCondition != null && this.imminentVictoryMusic != null)
		{
            this.audioService.PlayMusic(2, this.imminentVictoryMusic, Cyrotor.Unity.Audio.PlayMode.Replace);
		}
	}

	private void InitializeAmbiantMusicLayer()
	{
		// Rebuilds the ambiance playlist on each game start: the base tracks first, then the
		// active player's faction track.
		this.ambianceMusicLayer.ClearTrackList();
		this.ambianceMusicLayer.AddTracks(this.ambiancePlaylist);
		string factionAffinity = this.GetActivePlayerFactionAffinity();
		// A missing affinity is logged but does not stop the method, so the base playlist still
		// starts.
		if (string.IsNullOrEmpty(factionAffinity))
		{
			Audio.LogError("Can't retrieve faction affinity.", new object[0]);
		}
		MusicAudioModule.FactionMaterialsDefinition factionMaterials = this.GetFactionMaterials(factionAffinity);
		if (factionMaterials == null)
		{
			Audio.LogWarning("Can't retrieve faction materials for affinity '{0}'.", new object[]
			{
				factionAffinity
			});
		}
		if (factionMaterials != null && factionMaterials.AmbiantTrackMaterial != null)
		{
			this.ambianceMusicLayer.AddTracks(new AudioMaterial[]
			{
				factionMaterials.AmbiantTrackMaterial
			});
		}
		else
		{
			Audio.LogWarning("Missing ambiant track for faction {0}", new object[]
			{
				factionAffinity
			});
		}
        // The faction track is passed to InsertTrackInPlaylist only after layer 1 has started.
        this.audioService.StartMusicLayer(1);
		if (factionMaterials != null && factionMaterials.AmbiantTrackMaterial != null)
		{
			this.ambianceMusicLayer.InsertTrackInPlaylist(factionMaterials.AmbiantTrackMaterial);
		}
	}

	/// <summary>
	/// Returns null when there is no active player controller or its Empire is not an Empire.
	/// </summary>
	private string GetActivePlayerFactionAffinity()
	{
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService.ActivePlayerController == null)
		{
			return null;
		}
		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (empire == null)
		{
			return null;
		}
		return (string)empire.Faction.Affinity;
	}

	/// <summary>
	/// Returns the first entry whose FactionAffinity equals the argument under ordinal,
	/// case-sensitive comparison. It returns null when the table is unset or nothing matches, and
	/// the first entry wins on duplicates.
	/// </summary>
	private MusicAudioModule.FactionMaterialsDefinition GetFactionMaterials(string factionAffinity)
	{
		if (this.factionTracks == null)
		{
			return null;
		}
		return this.factionTracks.FirstOrDefault((MusicAudioModule.FactionMaterialsDefinition match) => match.FactionAffinity == factionAffinity);
	}

	private AudioMaterial GetDiplomaticRelationStateMaterial(string relationStateName)
	{
		// Each comparison converts the name to StaticString and checks it against a major relation
		// state name.
		if ((StaticString)relationStateName == DiplomaticRelationState.Names.Major.War)
		{
			return this.diplomaticRelationStateWarJingle;
		}
		if ((StaticString)relationStateName == DiplomaticRelationState.Names.Major.Peace)
		{
			return this.diplomaticRelationStatePeaceJingle;
		}
		if ((StaticString)relationStateName == DiplomaticRelationState.Names.Major.Alliance)
		{
			return this.diplomaticRelationStateAllianceJingle;
		}
		return null;
	}

	/// <summary>
	/// Layers with silences take their interval from the audio options; the others get zero minimum
	/// and maximum silence. transitionDuration in seconds becomes whole milliseconds, rounded down,
	/// so 1.25 gives 1250.
	/// </summary>
	private MusicLayer InitializeMusicLayer(int layerIndex, string name, bool repeat, bool insertSilenceBetweenTracks, bool shuffle)
	{
		MusicLayer musicLayer = this.audioService.GetOrCreateMusicLayer(layerIndex, name);
		if (insertSilenceBetweenTracks)
		{
			IAudioOptionsService audioOptionsService = Services.GetService<IAudioOptionsService>();
			this.SetSilenceDurationBetweenTracks(musicLayer, audioOptionsService.MusicIntervalDuration);
		}
		else
		{
			musicLayer.MaximumSilenceDurationBetweenTracks = 0f;
			musicLayer.MinimumSilenceDurationBetweenTracks = 0f;
		}
		musicLayer.TransitionCurveInterpolation = this.transitionCurveInterpolation;
		musicLayer.TransitionDurationInMilliseconds = Mathf.FloorToInt(this.transitionDuration * 1000f);
		musicLayer.Shuffle = shuffle;
		musicLayer.Repeat = repeat;
		return musicLayer;
	}

	private void SetSilenceDurationBetweenTracks(MusicLayer musicLayer, float musicIntervalDuration)
	{
		// The maximum silence is the interval itself, and the minimum is the share of it set by
		// minimumSilenceDurationBetweenTracksRatio.
		musicLayer.MinimumSilenceDurationBetweenTracks = musicIntervalDuration * this.minimumSilenceDurationBetweenTracksRatio;
		musicLayer.MaximumSilenceDurationBetweenTracks = musicIntervalDuration;
	}

	/// <summary>
	/// One row per faction affinity, set in the inspector. JingleMaterial plays when that faction
	/// is met, and AmbiantTrackMaterial joins the ambiance playlist.
	/// </summary>
	[Serializable]
	public class FactionMaterialsDefinition
	{
		[SerializeField]
		public string FactionAffinity;

		[SerializeField]
		public AudioMaterial EpicTrackMaterial;

		[SerializeField]
		public AudioMaterial AmbiantTrackMaterial;

		[SerializeField]
		public AudioMaterial JingleMaterial;

		public FactionMaterialsDefinition()
		{
		}
	}
}
