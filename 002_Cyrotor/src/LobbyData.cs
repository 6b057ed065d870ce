/*
 * Holds the string keys under which game values, game settings and world settings are stored in
 * lobby data, grouped into nested static classes. GlobalServerGameTimer reads the global timer
 * keys and LobbyInfo reads most of the others. A reader and a writer only meet when they use the
 * same key string, so changing a value here changes what existing lobbies are matched against.
 */
using Cyrotor;

/// <summary>
/// Abstract with a protected constructor, so it only groups keys. It extends the framework's own
/// key set, which callers reach through full qualification.
/// </summary>
public abstract class LobbyData : Cyrotor.Unity.Session.LobbyData
{
	protected LobbyData()
	{
	}

	public static readonly StaticString DumpingMethod = "dumpingmethod";

	public static readonly StaticString GameServerSteamID = "__gameserverSteamID";

	public static readonly StaticString GameSyncState = "_gamesyncstate";

	public static readonly StaticString PlayerInTransition = "_playerintransition";

	public static readonly StaticString Ready = "_ready";

	public static readonly StaticString ReadyTime = "_readytime";

	/// <summary>
	/// LobbyInfo reads this as an int, and a missing value yields 0 without invalidating the lobby.
	/// </summary>
	public static readonly StaticString Turn = "_turn";

	/// <summary>
	/// GlobalServerGameTimer writes this on every pause and reads it back in its Initialize.
	/// </summary>
	public static readonly StaticString GlobalTimerElapsedTime = "globaltimerelapsedtime";

	public static readonly StaticString GameLaunchedOnce = "gamelaunchedonce";

	public static class GameSettings
	{
		public static readonly StaticString GameSpeed = "gamespeed";

		public static readonly StaticString GameDifficulty = "gamedifficulty";

		public static readonly StaticString AllowCustomFactions = "allowcustomfactions";

		public static readonly StaticString EndTurnTimer = "endturntimer";

		public static readonly StaticString AllPlayerTimer = "allplayertimer";

		public static readonly StaticString EndTurnMode = "endturnmode";

		public static readonly StaticString EndTurnTimerDuration = "endturntimerduration";

		public static readonly StaticString LastPlayerTimer = "lastplayertimer";

		public static readonly StaticString EndTurnTimerLastPlayerDuration = "endturntimerlastplayerduration";

		public static readonly StaticString EndTurnTimerEraAdditionalDuration = "endturntimereraadditionalduration";

		public static readonly StaticString EndTurnTimerSystemAdditionalDuration = "endturntimersystemadditionalduration";
		
		public static readonly StaticString GlobalTimer = "globaltimer";

		/// <summary>
		/// The key string differs from the field name, so lookups must go through this field and
		/// not the name.
		/// </summary>
		public static readonly StaticString GlobalTimerDuration = "endturntimerglobalduration";

		public static readonly StaticString OvertimeMode = "overtimemode";

		public static readonly StaticString MaxOvertime = "maxovertime";

		public static readonly StaticString AnimationSpeedMultiplier = "animationspeedmultiplier";

		public static readonly StaticString AllowSpaceBattleRewatch = "allowspacebattlerewatch";

		public static readonly StaticString BattleAutoStartTimer = "battleautostarttimer";

		public static readonly StaticString BattleAutoStartTimerDuration = "battleautostarttimerduration";

		public static readonly StaticString GroundBattleAutoStartTimer = "groundbattleautostarttimer";

		public static readonly StaticString GroundBattleAutoStartTimerDuration = "groundbattleautostarttimerduration";

		public static readonly StaticString WithRandomEvents = "withrandomevents";

		/// <summary>
		/// Unlike its neighbours, this key string is not all lower case.
		/// </summary>
		public static readonly StaticString RandomEventsProbability = "RandomEventsProbability";

		public static readonly StaticString MetaplotProbability = "metaplotprobability";

		public static readonly StaticString MultiplayerQuestsEventsProbability = "multiplayerquestseventsprobability";
	}

	public static class WorldSettings
	{
		public static readonly StaticString GalaxySize = "galaxysize";

		public static readonly StaticString GalaxyShape = "galaxyshape";

		public static readonly StaticString GalaxyDensity = "galaxydensity";

		public static readonly StaticString GalaxyGenerationSeed = "galaxygenerationseed";

		public static readonly StaticString MinorFactionsDifficulty = "minorfactionsdifficulty";

		/// <summary>
		/// LobbyInfo treats any stored value other than the exact string None as pirates enabled.
		/// </summary>
		public static readonly StaticString PiratesDifficulty = "piratesdifficulty";

		/// <summary>
		/// The victory keys are single words, and LobbyInfo reads each of them as a bool.
		/// </summary>
		public static readonly StaticString ScoreVictoryEnabled = "score";

		public static readonly StaticString ScienceVictoryEnabled = "science";

		public static readonly StaticString MilitaryVictoryEnabled = "military";

		public static readonly StaticString EconomyVictoryEnabled = "economy";

		public static readonly StaticString WonderVictoryEnabled = "wonder";
	}
}
