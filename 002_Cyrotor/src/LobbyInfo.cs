/*
 * Builds a read-only snapshot of one Steam lobby from its lobby data. The constructor reads each
 * key through GetLobbyData, which returns a default and clears IsValid when a required key is
 * missing or fails to parse. InitializeFlags then turns these inputs into LobbyFlag bits: the
 * parsed values, the local application version, the friend relationship with the owner and the
 * local mod set. The accessibility and join properties combine those flags with the player count
 * and the mod state on each get, so they reflect the snapshot and not the live lobby.
 */
using System;
using System.Linq;

using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public class LobbyInfo
{
	/// <summary>
	/// Bit flags, so a lobby can carry several at once. HasFlag tests them, and Null is the empty
	/// set.
	/// </summary>
	[Flags]
	public enum LobbyFlag
	{
		Null = 0,

		FriendsOnly = 1,

		FriendlyLobby = 2,
		
		VersionMismatch = 4,

		ModdedServer = 8,

		ModMismatch	= 16,

		FromSavedGame = 32,

		GameInProgress = 64,

		GameHasEnded = 128,

		GameIsMigrating = 256,

		RuntimeConfigurationMismatch = 512
	}

	/// <summary>
	/// Sets every property from one read of the lobby. IsValid starts true so that only failed
	/// required reads can clear it. InitializeFlags runs last because it depends on the values read
	/// before it.
	/// </summary>
	public LobbyInfo(ISteamMatchMakingService matchMakingService, SteamID steamIDLobby)
	{
		this.IsValid = true;

		this.SteamIDLobby = steamIDLobby;
		// Taken straight from the matchmaking API and not from lobby data, so it never affects
		// IsValid.
		this.CurrentPlayerCount = matchMakingService.SteamMatchMaking.GetNumLobbyMembers(steamIDLobby);
		this.Name = this.GetLobbyData<string>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.SessionName, true);
		this.GameHasEnded = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.GameHasEnded, false);
		this.GameInProgress = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.GameInProgress, false);
		this.GameIsMigrating = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.GameIsMigrating, false);
		this.IsSavedGame = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.IsSavedGame, false);
		this.Launching = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.Launching, false);
		// Optional key: a missing configuration leaves RuntimeConfiguration null, which keeps
		// RuntimeConfigurationMismatch set in InitializeFlags.
		string runtimeConfiguration = this.GetLobbyData<string>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.RuntimeConfiguration, false);
		// Splits the value on the shared separators into module names. An empty string becomes
		// null, not an empty array.
		this.RuntimeConfiguration = string.IsNullOrEmpty(runtimeConfiguration) ? null : runtimeConfiguration.Split(Cyrotor.String.Separators);
		this.RuntimeHash = this.GetLobbyData<string>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.RuntimeHash, false);
		// Parsed by enum name or number through the enum branch of GetLobbyData. A Private mode
		// makes the lobby FriendsOnly.
		this.SessionMode = this.GetLobbyData<SessionMode>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.SessionMode, true);
		this.SlotCount = this.GetLobbyData<int>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.CompetitorCount, true);
		// Stored as a decimal UInt64 string. A failed read leaves 0 and clears IsValid.
		this.SteamIDOwner = this.GetLobbyData<UInt64>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.Owner, true);
		this.Turn = this.GetLobbyData<int>(matchMakingService, steamIDLobby, LobbyData.Turn, false);
		this.GalaxySize = this.GetLobbyData<string>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.GalaxySize, true);
		this.GalaxyShape = this.GetLobbyData<string>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.GalaxyShape, true);
		this.GameSpeed = this.GetLobbyData<string>(matchMakingService, steamIDLobby, LobbyData.GameSettings.GameSpeed, true);
		this.GameDifficulty = this.GetLobbyData<string>(matchMakingService, steamIDLobby, LobbyData.GameSettings.GameDifficulty, true);
		this.EndTurnTimer = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.GameSettings.EndTurnTimer, true);
		this.EndTurnTimerDuration = this.GetLobbyData<float>(matchMakingService, steamIDLobby, LobbyData.GameSettings.EndTurnTimerDuration, true);
		this.ScoreVictoryEnabled = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.ScoreVictoryEnabled, true);
		this.ScienceVictoryEnabled = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.ScienceVictoryEnabled, true);
		this.MilitaryVictoryEnabled = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.MilitaryVictoryEnabled, true);
		this.EconomyVictoryEnabled = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.EconomyVictoryEnabled, true);
		this.WonderVictoryEnabled = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.WonderVictoryEnabled, true);

		this.AnimationSpeedMultiplier = this.GetLobbyData<float>(matchMakingService, steamIDLobby, LobbyData.GameSettings.AnimationSpeedMultiplier, true);
		this.AllowSpaceBattleRewatch = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.GameSettings.AllowSpaceBattleRewatch, true);
		this.BattleAutoStartTimer = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.GameSettings.BattleAutoStartTimer, true);
		this.BattleAutoStartTimerDuration = this.GetLobbyData<float>(matchMakingService, steamIDLobby, LobbyData.GameSettings.BattleAutoStartTimerDuration, true);
		this.GroundBattleAutoStartTimer = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.GameSettings.GroundBattleAutoStartTimer, true);
		this.GroundBattleAutoStartTimerDuration = this.GetLobbyData<float>(matchMakingService, steamIDLobby, LobbyData.GameSettings.GroundBattleAutoStartTimerDuration, true);
		this.MetaplotProbability = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.GameSettings.MetaplotProbability, true);
		this.MultiplayerQuestsEventsProbability = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.GameSettings.MultiplayerQuestsEventsProbability, true);

		this.AllowCustomFactions = this.GetLobbyData<bool>(matchMakingService, steamIDLobby, LobbyData.GameSettings.AllowCustomFactions, true);
		// Any stored difficulty other than the exact string None counts as enabled, including a
		// missing value, which reads as null.
		this.PiratesEnabled = this.GetLobbyData<string>(matchMakingService, steamIDLobby, LobbyData.WorldSettings.PiratesDifficulty, true) != "None";
		// The version number and its label are read separately and joined into one Version, which
		// InitializeFlags compares against the running application.
		long lobbyVersion = this.GetLobbyData<long>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.Version, true);
		Cyrotor.Unity.Framework.Version version = new Cyrotor.Unity.Framework.Version(lobbyVersion);
		version.Label = this.GetLobbyData<string>(matchMakingService, steamIDLobby, Cyrotor.Unity.Session.LobbyData.VersionLabel, true);
		this.Version = version;
		// Read with a raw key, not through a LobbyData constant.
		this.DownloadableContentBits = this.GetLobbyData<uint>(matchMakingService, steamIDLobby, "sbs", true);

		InitializeFlags();
	}

	/// <summary>
	/// Starts as Null and is built up only in InitializeFlags.
	/// </summary>
	public LobbyFlag Flags { get; private set; }

	public SteamID SteamIDLobby { get; private set; }

	public float AnimationSpeedMultiplier { get; private set; }

	public bool AllowSpaceBattleRewatch { get; private set; }

	public bool BattleAutoStartTimer { get; private set; }

	public float BattleAutoStartTimerDuration { get; private set; }

	public bool GroundBattleAutoStartTimer { get; private set; }

	public float GroundBattleAutoStartTimerDuration { get; private set; }

	/// <summary>
	/// True unless a required read in the constructor failed. Optional reads never change it.
	/// </summary>
	public bool IsValid { get; private set; }

	public bool MetaplotProbability { get; private set; }

	public bool MultiplayerQuestsEventsProbability { get; private set; }

	public bool AllowCustomFactions { get; private set; }

	public int CurrentPlayerCount { get; private set; }

	public string Name { get; private set; }

	public bool GameHasEnded { get; private set; }

	public bool GameInProgress { get; private set; }

	public bool GameIsMigrating { get; private set; }

	public bool IsSavedGame { get; private set; }

	public bool Launching { get; private set; }

	public bool PiratesEnabled { get; private set; }

	public string[] RuntimeConfiguration { get; private set; }

	public string RuntimeHash { get; private set; }

	public SessionMode SessionMode { get; private set; }

	public int SlotCount { get; private set; }

	public UInt64 SteamIDOwner { get; private set; }

	public int Turn { get; private set; }

	#region Setting Informations

	public string GalaxySize { get; private set; }

	public string GalaxyShape { get; private set; }

	public string GameDifficulty { get; private set; }

	public string GameSpeed { get; private set; }

	public bool EndTurnTimer { get; private set; }

	public float EndTurnTimerDuration { get; private set; }

	public bool SpaceBattleTimer { get; private set; }

	public float SpaceBattleTimerDuration { get; private set; }

	public bool GroundBattleTimer { get; private set; }

	public float GroundBattleTimerDuration { get; private set; }

	public bool ScoreVictoryEnabled { get; private set; }

	public bool ScienceVictoryEnabled { get; private set; }

	public bool MilitaryVictoryEnabled { get; private set; }

	public bool WonderVictoryEnabled { get; private set; }

	public bool EconomyVictoryEnabled { get; private set; }

	#endregion

	public Cyrotor.Unity.Framework.Version Version { get; private set; }

	public UInt32 DownloadableContentBits { get; private set; }

	/// <summary>
	/// Hidden only when the lobby is private and its owner is not a friend. A public lobby, or a
	/// friend's private lobby, is visible.
	/// </summary>
	public bool IsVisible
	{
		get
		{
			return this.HasFlag(LobbyFlag.FriendsOnly) == false || this.HasFlag(LobbyFlag.FriendlyLobby) == true;
		}
	}

	/// <summary>
	/// Requires three things: visibility, a matching version and label, and a mod state that GuiMod
	/// does not rate Red. RuntimeConfigurationMismatch is not checked here, so a differing mod set
	/// passes unless GuiMod rates it Red.
	/// </summary>
	public bool IsValidOrFixableAndAccessible
	{
		get
		{
			bool isAccessible = this.HasFlag(LobbyFlag.FriendsOnly) == false || this.HasFlag(LobbyFlag.FriendlyLobby) == true;
			bool isVersionCompatible = this.HasFlag(LobbyFlag.VersionMismatch) == false;
			bool areModsCompatible = GuiMod.GetModConfigurationState(this.RuntimeConfiguration) != RuntimeModuleConfigurationState.Red;
			return isAccessible == true && isVersionCompatible == true && areModsCompatible == true;
		}
	}

	/// <summary>
	/// Stricter than IsValidOrFixableAndAccessible because any RuntimeConfigurationMismatch fails.
	/// Mods fail only when ModdedServer and ModMismatch are both set.
	/// </summary>
	public bool IsValidAndAccessible
	{
		get
		{
			bool isAccessible = this.HasFlag(LobbyFlag.FriendsOnly) == false || this.HasFlag(LobbyFlag.FriendlyLobby) == true;
			bool isVersionCompatible = this.HasFlag(LobbyFlag.VersionMismatch) == false && this.HasFlag(LobbyFlag.RuntimeConfigurationMismatch) == false;
			bool areModsCompatible = this.HasFlag(LobbyFlag.ModdedServer) == false || this.HasFlag(LobbyFlag.ModMismatch) == false;
			return isAccessible == true && isVersionCompatible == true && areModsCompatible == true;
		}
	}

	/// <summary>
	/// Also requires a free slot: 3 of 4 players passes and 4 of 4 fails. A SlotCount that failed
	/// to parse is 0, and that never passes.
	/// </summary>
	public bool IsConnexionAllowed
	{
		get
		{
			bool hasFreeSlot = this.CurrentPlayerCount < this.SlotCount;
			return this.IsValidOrFixableAndAccessible == true && hasFreeSlot == true;
		}
	}

	public override string ToString()
	{
		return string.Format("Name: {0}", this.Name);
	}

	/// <summary>
	/// True only when every bit of flag is set, so a combined flag needs all its parts and Null
	/// always returns true.
	/// </summary>
	public bool HasFlag(LobbyFlag flag)
	{
		return (this.Flags & flag) == flag;
	}

	private void InitializeFlags()
	{
		if (this.GameInProgress == true)
		{
			this.Flags |= LobbyFlag.GameInProgress;
		}
		if (this.GameHasEnded == true)
		{
			this.Flags |= LobbyFlag.GameHasEnded;
		}
		if (this.GameIsMigrating == true)
		{
			this.Flags |= LobbyFlag.GameIsMigrating;
		}
		if (this.IsSavedGame == true)
		{
			this.Flags |= LobbyFlag.FromSavedGame;
		}
		// A difference in either the version value or its label from the running application sets
		// VersionMismatch.
		if (this.Version != Cyrotor.Unity.Framework.Application.Version || this.Version.Label != Cyrotor.Unity.Framework.Application.Version.Label)
		{
			this.Flags |= LobbyFlag.VersionMismatch;
		}
		if (this.SessionMode == SessionMode.Private)
		{
			this.Flags |= LobbyFlag.FriendsOnly;
		}
		// FriendlyLobby needs a valid owner ID and a Friend relationship in the local user's Steam
		// friends. Other relationships add nothing.
		SteamID steamIDOwner = new SteamID(this.SteamIDOwner);
		if (steamIDOwner.IsValid == true)
		{
			EFriendRelationship relationship = SteamAPI.SteamFriends.GetFriendRelationship(steamIDOwner);
			if (relationship == EFriendRelationship.Friend)
			{
				this.Flags |= LobbyFlag.FriendlyLobby;
			}
		}

		// Initialize Mod Flags
		this.Flags |= LobbyFlag.RuntimeConfigurationMismatch;
		// The mismatch bit set just above stays set unless the runtime service, its runtime, its
		// modules and the lobby configuration are all present and the module sets match exactly.
		var runtimeService = Cyrotor.Unity.Framework.Services.GetService<IRuntimeService>();
		if (runtimeService != null && runtimeService.Runtime != null && runtimeService.Runtime.RuntimeModules != null && this.RuntimeConfiguration != null)
		{
			string[] gameplayAffectingRuntimeModuleNames = runtimeService.Runtime.GetGameplayAffectingRuntimeModulesName(runtimeService.VanillaModuleName);
			// Except is a set difference, so order and duplicates are ignored. Local {A, B}
			// against lobby {B, C} gives one missing and one additional module, a sum of 2, so the
			// mismatch bit stays.
			string[] missingModules = gameplayAffectingRuntimeModuleNames.Except(this.RuntimeConfiguration).ToArray();
			string[] additionalModules = this.RuntimeConfiguration.Except(gameplayAffectingRuntimeModuleNames).ToArray();
			int sum = missingModules.Length + additionalModules.Length;
			if (sum == 0)
				this.Flags &= ~LobbyFlag.RuntimeConfigurationMismatch;
		}
	}

	/// <summary>
	/// Reads one key and converts it to T. A missing, empty or unparsable value returns default(T)
	/// and, when validationRequired is true, marks the whole snapshot invalid.
	/// </summary>
	private T GetLobbyData<T>(ISteamMatchMakingService matchMakingService, SteamID steamIDLobby, string lobbyDataKey, bool validationRequired = true)
	{
		string lobbyDataString = matchMakingService.SteamMatchMaking.GetLobbyData(steamIDLobby, lobbyDataKey);
		if (string.IsNullOrEmpty(lobbyDataString) == false)
		{
			try
			{
				// Enums go through Enum.Parse, which accepts member names or numeric strings,
				// because Convert.ChangeType does not convert strings to enums.
				if (typeof(T).IsEnum == true)
				{
					return (T)Enum.Parse(typeof(T), lobbyDataString);
				}

				// Convert.ChangeType parses numbers with the current culture. A failed parse
				// throws into the empty catch and falls through to the default path.
				var value = Convert.ChangeType(lobbyDataString, typeof(T));
				return (T)value;
			}
			catch
			{
			}
		}
		// Reached on missing values and on parse failures alike.
		if (validationRequired == true)
		{
			this.IsValid = false;
		}
		return default(T);
	}
}
