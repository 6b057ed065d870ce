/*
 * Presents one matchmaking lobby's settings as localized display strings. Each property reads the
 * wrapped LobbyInfo and either picks a fixed localization key or fills a setting value into a key
 * pattern before localizing it. Victory condition and timer lists are assembled by AppendIfNeeded,
 * which adds an item only when its flag is set and places separators only between items. The
 * IRatioProvider members report current players against the slot count.
 */
#region Using directives

using Cyrotor;
using Cyrotor.Unity.Steam;
using UnityEngine;

using Cyrotor.Interop.Steamworks;

#endregion

public class GuiLobbyInfo : IRatioProvider
{
	#region Static Fields

	public static readonly StaticString CustomFactionAllowedLoc = "%SettingAllowCustomFactionsTrueTitle";
	public static readonly StaticString CustomFactionForbiddenLoc = "%SettingAllowCustomFactionsFalseTitle";

	public static readonly StaticString RuntimeValidLoc = "%JoinGameValidRuntime";
	public static readonly StaticString RuntimeInvalidLoc = "%JoinGameInvalidRuntime";

	public static readonly StaticString ScoreVictoryShortTitleLoc = "%SettingScoreShortTitle";
	public static readonly StaticString MilitaryVictoryShortTitleLoc = "%SettingMilitaryShortTitle";
	public static readonly StaticString EconomyVictoryShortTitleLoc = "%SettingEconomyShortTitle";
	public static readonly StaticString ScienceVictoryShortTitleLoc = "%SettingScienceShortTitle";
	public static readonly StaticString WonderVictoryShortTitleLoc = "%SettingWonderShortTitle";
	public static readonly StaticString VictoryConditionDescriptionLoc = "%JoinGameVictoryConditionsDescription";

	public static readonly StaticString NoneTimerLoc = "%JoinGameNoneTimer";
	public static readonly StaticString PartialTimerLoc = "%JoinGamePartialTimer";
	public static readonly StaticString FullTimerLoc = "%JoinGameFullTimer";
	public static readonly StaticString EndTurnTimerDesc = "%JoinGameEndTurnTimerDescription";
	public static readonly StaticString SpaceBattleTimerDesc = "%JoinGameSpaceBattleTimerDescription";
	public static readonly StaticString GroundBattleTimerDesc = "%JoinGameGroundBattleTimerDescription";

	/// <summary>
	/// Key patterns filled with the lobby's setting value through string.Format; a galaxy size
	/// value X yields "%SettingGalaxySizeXTitle" before localization.
	/// </summary>
	public static readonly string GalaxySizeLoc = "%SettingGalaxySize{0}Title";
	public static readonly string GalaxyShapeLoc = "%SettingGalaxyShape{0}Title";
	public static readonly string GalaxyShapeDetailLoc = "%SettingGalaxyShape{0}Description";
	public static readonly string GalaxyFieldFormat = "{0}, {1}";

	public static readonly string DifficultyLoc = "%SettingGameDifficulty{0}Title";
	public static readonly string GameSpeedLoc = "%SettingGameSpeed{0}Title";

	#endregion

	#region Constructors

	/// <summary>
	/// Builds the lobby data by querying the matchmaking service for the given lobby id. The other
	/// constructor wraps lobby data already obtained.
	/// </summary>
	public GuiLobbyInfo(ISteamMatchMakingService matchMakingService, SteamID steamIDLobby)
	{
		this.LobbyInfo = new LobbyInfo(matchMakingService, steamIDLobby);
	}

	public GuiLobbyInfo(LobbyInfo info)
	{
		this.LobbyInfo = info;
	}

	#endregion

	#region Properties

	public LobbyInfo LobbyInfo { get; private set; }

	public string Name
	{
		get { return this.LobbyInfo.Name; }
	}

	public string VictoryConditions
	{
		get
		{
			// With score and wonder victories enabled, the two localized short titles are joined
			// by ", " and the result is passed as the parameter of the description key. With none
			// enabled, that parameter is empty.
			string result = string.Empty;
			const string separator = ", ";

			AppendIfNeeded(ref result, this.LobbyInfo.ScoreVictoryEnabled, separator, GuiLobbyInfo.ScoreVictoryShortTitleLoc);
			AppendIfNeeded(ref result, this.LobbyInfo.MilitaryVictoryEnabled, separator, GuiLobbyInfo.MilitaryVictoryShortTitleLoc);
			AppendIfNeeded(ref result, this.LobbyInfo.EconomyVictoryEnabled, separator, GuiLobbyInfo.EconomyVictoryShortTitleLoc);
			AppendIfNeeded(ref result, this.LobbyInfo.ScienceVictoryEnabled, separator, GuiLobbyInfo.ScienceVictoryShortTitleLoc);
			AppendIfNeeded(ref result, this.LobbyInfo.WonderVictoryEnabled, separator, GuiLobbyInfo.WonderVictoryShortTitleLoc);

			return Gui.Localize(GuiLobbyInfo.VictoryConditionDescriptionLoc, result);
		}
	}

	public string Turn
	{
		// The stored turn is shown one higher, so turn 0 reads "1". Lobbies without a game in
		// progress show "-".
		get { return this.LobbyInfo.GameInProgress ? (this.LobbyInfo.Turn + 1).ToString() : "-"; }
	}

	public string CustomFactionsAllowed
	{
		get { return Gui.Localize(this.LobbyInfo.AllowCustomFactions ? GuiLobbyInfo.CustomFactionAllowedLoc : GuiLobbyInfo.CustomFactionForbiddenLoc); }
	}

	public string GalaxySize
	{
		get { return Gui.Localize(string.Format(GalaxySizeLoc, this.LobbyInfo.GalaxySize)); }
	}

	public string GalaxyShape
	{
		get { return Gui.Localize(string.Format(GalaxyShapeLoc, this.LobbyInfo.GalaxyShape)); }
	}

	public string Galaxy
	{
		// Combines the two localized values as "size, shape".
		get { return string.Format(GalaxyFieldFormat, this.GalaxySize, this.GalaxyShape); }
	}

	public string GalaxyDetails
	{
		get { return Gui.Localize(string.Format(GalaxyShapeDetailLoc, this.LobbyInfo.GalaxyShape)); }
	}

	public string GameSpeed
	{
		get { return Gui.Localize(string.Format(GuiLobbyInfo.GameSpeedLoc, this.LobbyInfo.GameSpeed)); }
	}

	public string GameDifficulty
	{
		get { return Gui.Localize(string.Format(GuiLobbyInfo.DifficultyLoc, this.LobbyInfo.GameDifficulty)); }
	}

	public uint Content
	{
		get { return this.LobbyInfo.DownloadableContentBits; }
	}

	/// <summary>
	/// FullyTimed needs all three timers and PartiallyTimed needs any one, so a fully timed lobby
	/// is also partially timed.
	/// </summary>
	public bool FullyTimed
	{
		get { return this.LobbyInfo.EndTurnTimer && this.LobbyInfo.SpaceBattleTimer && this.LobbyInfo.GroundBattleTimer; }
	}

	public bool PartiallyTimed
	{
		get { return this.LobbyInfo.EndTurnTimer || this.LobbyInfo.SpaceBattleTimer || this.LobbyInfo.GroundBattleTimer; }
	}

	public string Timer
	{
		get
		{
			// The full check runs first because a fully timed lobby also satisfies PartiallyTimed.
			// With no timer at all, the none key is kept.
			StaticString locString = GuiLobbyInfo.NoneTimerLoc;
			if (this.FullyTimed)
			{
				locString = GuiLobbyInfo.FullTimerLoc;
			}
			else if (this.PartiallyTimed)
			{
				locString = GuiLobbyInfo.PartialTimerLoc;
			}
			return Gui.Localize(locString);
		}
	}

	public string TimerDetailed
	{
		get
		{
			// Empty when no timer is enabled. Otherwise it holds one line per enabled timer,
			// joined by newlines, with that timer's duration passed as the localization parameter.
			string values = string.Empty;

			if (this.PartiallyTimed)
			{
				const string separator = "\n";

				AppendIfNeeded(ref values, this.LobbyInfo.EndTurnTimer, separator, GuiLobbyInfo.EndTurnTimerDesc, this.LobbyInfo.EndTurnTimerDuration.ToString());
				AppendIfNeeded(ref values, this.LobbyInfo.SpaceBattleTimer, separator, GuiLobbyInfo.SpaceBattleTimerDesc, this.LobbyInfo.SpaceBattleTimerDuration.ToString());
				AppendIfNeeded(ref values, this.LobbyInfo.GroundBattleTimer, separator, GuiLobbyInfo.GroundBattleTimerDesc,  this.LobbyInfo.GroundBattleTimerDuration.ToString());
			}

			return values;
		}
	}

	public string[] Runtime
	{
		get { return this.LobbyInfo.RuntimeConfiguration; }
	}

	#endregion

	#region IRatioProvider Members

	float IRatioProvider.MinValue
	{
		// The ratio spans 0 to the slot count with the current player count as its value, e.g. 3
		// players in 8 slots.
		get { return 0; }
	}

	float IRatioProvider.MaxValue
	{
		get { return this.LobbyInfo.SlotCount; }
	}

	float IRatioProvider.CurrentValue
	{
		get { return this.LobbyInfo.CurrentPlayerCount; }
	}

	#endregion

	#region Methods

	/// <summary>
	/// Appends the localized loc, with locParams, to result only when shouldAppend is set. The
	/// separator goes in front only if result already holds text, so a list never starts or ends
	/// with a separator.
	/// </summary>
	private void AppendIfNeeded(ref string result, bool shouldAppend, string separator, StaticString loc, params string[] locParams)
	{
		if (shouldAppend)
		{
			if (!string.IsNullOrEmpty(result))
			{
				result = result + separator;
			}
			result = result + Gui.Localize(loc, locParams);
		}
	}

	#endregion
}
