/*
 * Wraps a recorded end-of-game summary for the results screen, deriving text from the player's
 * offline empire, the winning empires and the game settings. The score and winner descriptions are
 * built on first read and cached in private strings; the date is decoded once from its binary form
 * into a nullable field. Difficulty, speed and session-mode names are formed by appending the
 * summary's stored value to a fixed key prefix.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Xml;
using UnityEngine;
using Cyrotor;

public class GuiEndGameSummary : GuiWrapper
{
    public static readonly StaticString VictoryScore = new StaticString("VictoryScore");

    public static readonly StaticString FactionUnknown = new StaticString("FactionUnknown");

    /// <summary>
    /// Holds the decoded date after the first read of Date; null until then.
    /// </summary>
    private DateTime? dateTime;

    private string privateScoreDescription = string.Empty;

    private string privateWinnerEmpiresDescription = string.Empty;

    public GuiEndGameSummary(EndGameSummary endGameSummary) : base(endGameSummary.Name)
    {
        this.EndGameSummary = endGameSummary;
    }

    public EndGameSummary EndGameSummary { get; private set; }

    public OfflineEmpire.VictoryStatus ScoreVictoryStatus
    {
        get
        {
            OfflineEmpire.VictoryStatus victoryStatus = null;
            // TryGetValue leaves victoryStatus null when the table has no overall score entry.
            this.EndGameSummary.PlayerEmpire.VictoryStatusTable.TryGetValue(GuiEndGameSummary.VictoryScore, out victoryStatus);
            return victoryStatus;
        }
    }

    public string ScoreDescription
    {
        get
        {
            // An empty cache triggers a rebuild, so a table that produces an empty string is
            // rebuilt on every read.
            if (string.IsNullOrEmpty(this.privateScoreDescription))
            {
                string[] vpBreakdown = new string[this.EndGameSummary.PlayerEmpire.VictoryStatusTable.Count];
                int count = 0;
                foreach (KeyValuePair<StaticString, OfflineEmpire.VictoryStatus> victoryToken in this.EndGameSummary.PlayerEmpire.VictoryStatusTable)
                {
                    // The overall score row uses its own title key and every other row the title
                    // of its victory key. Each score is floored, so 123.7 shows as 123, and each
                    // rank goes through the rank format.
                    string title = victoryToken.Key == GuiEndGameSummary.VictoryScore ? "%EndGameSummaryOverallScoreTitle" : Gui.GetTitle(victoryToken.Key);
                    vpBreakdown[count] = Gui.Localize("%EndGameSummaryScoreLineTitle", Gui.Localize(title), Gui.HighlightText(Mathf.Floor(victoryToken.Value.Score).ToString()), Gui.Localize(string.Format(VictoryConditionSector.RankFormat, victoryToken.Value.Rank)));
                    count++;
                }

                this.privateScoreDescription = string.Join("\n", vpBreakdown);
            }

            return this.privateScoreDescription;
        }
    }

    public bool HasWon
    {
        get
        {
            return PlayerEmpire.HasWon(this.EndGameSummary.AchievedVictory.Name);
        }
    }

    public string AchievedVictoryTitle
    {
        get
        {
            return Gui.GetTitle(this.EndGameSummary.AchievedVictory.Name);
        }
    }

    public OfflineEmpire PlayerEmpire
    {
        get { return this.EndGameSummary.PlayerEmpire; }
    }

    public string PlayerFactionName
    {
        get
        {
            //use GetGuiElement because databases are not loaded, then name is empty
            GuiElement guiFactionName = Gui.GetGuiElement(this.PlayerEmpire.Faction != null ? this.PlayerEmpire.Faction.Name : GuiEndGameSummary.FactionUnknown);
            // When no gui element matches the faction or unknown-faction name, the custom-faction
            // title key is returned.
            return guiFactionName != null ? guiFactionName.Title : "%FactionCustomTitle";
        }
    }

    public string FactionDescription
    {
        get
        {
            return this.EndGameSummary.PlayerEmpire.Faction != null ? this.EndGameSummary.PlayerEmpire.Faction.Description : Gui.GetLocalizedTitle(GuiEndGameSummary.FactionUnknown);
        }
    }

    public IEnumerable<OfflineEmpire> WinnerEmpires
    {
        get
        {
            // Yields lazily, in array order, each recorded empire that holds the achieved victory.
            // The check runs again on every enumeration.
            for (int index = 0; index < this.EndGameSummary.Empires.Length; index++)
            {
                OfflineEmpire offlineEmpire = this.EndGameSummary.Empires[index];
                if (offlineEmpire.HasWon(this.EndGameSummary.AchievedVictory.Name))
                {
                    yield return offlineEmpire;
                }
            }
        }
    }

    public string WinnerEmpiresDescription
    {
        get
        {
            if (string.IsNullOrEmpty(this.privateWinnerEmpiresDescription))
            {
                List<string> winnerList = new List<string>();

                foreach (OfflineEmpire offlineEmpire in this.WinnerEmpires)
                {
                    // An empire without a faction uses the unknown-faction symbol and title. Each
                    // line reads "symbol name (faction)", tinted with that empire's colour.
                    string symbol = offlineEmpire.Faction != null ? offlineEmpire.Faction.GetSymbolString(false) : Gui.GetSymbolString(GuiEndGameSummary.FactionUnknown, false, false);
                    string factionName = offlineEmpire.Faction != null ? offlineEmpire.Faction.LocalizedName : Gui.GetLocalizedTitle(GuiEndGameSummary.FactionUnknown);
                    winnerList.Add(Gui.ColorizeText(string.Format("{0} {1} ({2})", symbol, offlineEmpire.LocalizedName, factionName), offlineEmpire.Color));
                }

                // One winner fills the singular key and several are joined by newlines into the
                // plural key. No winners leaves an empty string, which the cache check then
                // rebuilds on the next read.
                if (winnerList.Count == 1)
                {
                    this.privateWinnerEmpiresDescription = Gui.Localize("%EndGameSummaryWinnerDescription", new object[] { winnerList[0] });
                }
                else if (winnerList.Count > 1)
                {
                    this.privateWinnerEmpiresDescription = Gui.Localize("%EndGameSummaryWinnersDescription", new object[] { string.Join("\n", winnerList.ToArray()) });
                }
                else
                {
                    this.privateWinnerEmpiresDescription = string.Empty;
                }
            }

            return this.privateWinnerEmpiresDescription;
        }
    }

    public string GameDifficulty
    {
        get
        {
            return Gui.GetTitle("SettingGameDifficulty" + this.EndGameSummary.GameDifficulty);
        }
    }

    public string GameDifficultyDescription
    {
        get
        {
            return Gui.GetLocalizedDescription("SettingGameDifficulty" + this.EndGameSummary.GameDifficulty);
        }
    }

    public string GameSpeed
    {
        get
        {
            return Gui.GetTitle("SettingGameSpeed" + this.EndGameSummary.GameSpeed);
        }
    }

    public string GameSpeedDescription
    {
        get
        {
            return Gui.GetLocalizedDescription("SettingGameSpeed" + this.EndGameSummary.GameSpeed);
        }
    }

    public string SessionMode
    {
        get
        {
            return "%SessionMode" + this.EndGameSummary.GameSessionMode;
        }
    }

    public DateTime Date
    {
        get
        {
            if (this.dateTime == null)
            {
                // The summary stores the date as a DateTime binary value. It is decoded only once
                // here.
                this.dateTime = DateTime.FromBinary(this.EndGameSummary.Date);
            }

            return (DateTime)this.dateTime;
        }
    }

    public int TurnPlusOne
    {
        get
        {
            return this.EndGameSummary.TurnNb + 1;
        }
    }
}
