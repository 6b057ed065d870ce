/*
 * A record of a game's outcome. The Game constructor gathers the victory name, the alliances as a
 * localized name plus member empire indices, offline copies of the major empires with the player's
 * index and metaplot state, and the difficulty, speed, turn, session mode, modded flag and
 * statistics snapshot. It saves the summary once per game through the statistics service. The
 * parameterless constructor supports deserialization. The alliances and the resolved victory
 * definition are not serialized: on a loaded summary, IsAlliedToPlayer recognizes only the player
 * itself, and AchievedVictory is looked up by name.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Interop;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;

#endregion

/// <summary>Serializable class that holds a summary of the game at the end</summary>
[SerializationVersion(1)]
public class EndGameSummary: ISerializable
{
    /// <summary>
    /// Filled by Quest.FindMetaplotState for the player empire during InitializeOfflineEmpires, and
    /// serialized together with metaplotSuccess.
    /// </summary>
    private Quest.MetaplotState metaplotState;
    private bool metaplotSuccess;
    private StaticString achievedVictoryName;
    /// <summary>
    /// Cache for AchievedVictory, filled on first read from the stored victory name.
    /// </summary>
    private VictoryConditionDefinition privateAchievedVictory;
    /// <summary>
    /// One entry per alliance: First holds the localized name, Second the member empire indices.
    /// Null on deserialized instances.
    /// </summary>
    private Pair<string, int[]>[] alliances;
    /// <summary>
    /// The Single default stays in place when version 0 data is loaded, since GameSessionMode is
    /// read only from version 1 on.
    /// </summary>
    public EndGameSummary()
    {
        this.GameSessionMode = SessionMode.Single.ToString();
    }

    public EndGameSummary(Game game)
    {
        var now = DateTime.Now;

        this.Date = now.ToBinary();
        // The name holds an eight-digit date, then a six-digit time after "_@"; '#' and '@' are
        // not format specifiers and are copied literally.
        this.Name = "EndGameSummary_" + now.ToString("#yyyyMMdd_@HHmmss");

        var victoryManagementService = Services.GetService<IVictoryManagementService>();
        Game.AssertNotNull(victoryManagementService);

        victoryManagementService.ClientRefreshEmpireRanks();
        // With no achieved victory, the game counts as in progress and the default victory's name
        // is kept, so AchievedVictory still resolves.
        if (victoryManagementService.AchievedVictory == null)
        {
            this.GameInProgress = true;
            this.achievedVictoryName = victoryManagementService.DefaultVictory.Name;
        }
        else
        {
            this.GameInProgress = false;
            this.achievedVictoryName = victoryManagementService.AchievedVictory.Name;
        }

        var allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
        Game.Assert(allianceRepositoryService != null);
        if (allianceRepositoryService != null)
        {
            // Sized by AllianceCount and filled in enumeration order; each member array is sized
            // by EmpireCount and filled from the alliance's empire enumerator.
            this.alliances = new Pair<string, int[]>[allianceRepositoryService.AllianceCount];
            var allianceIndex = 0;
            foreach (var alliance in allianceRepositoryService)
            {
                var pair = new Pair<string, int[]>();
                pair.First = alliance.LocalizedName;
                pair.Second = new int[alliance.EmpireCount];
                var empireIndex = 0;
                var enumerator = alliance.AllianceEmpires;
                while (enumerator.MoveNext())
                {
                    pair.Second[empireIndex++] = enumerator.Current.Empire.Index;
                }
                this.alliances[allianceIndex++] = pair;
            }
        }

        this.InitializeOfflineEmpires(game);

        this.GameDifficulty = game.GameDifficulty;
        this.GameSpeed = game.GameSpeed;
        this.TurnNb = game.Turn;

        var sessionService = Services.GetService<ISessionService>();
        if (sessionService != null && sessionService.Session != null)
        {
            this.GameSessionMode = sessionService.Session.SessionMode.ToString();
        }

        var runtimeService = Services.GetService<IRuntimeService>();
        var configurations = runtimeService.Runtime.Configuration;
        // The game counts as unmodded only when exactly one configuration is loaded and it is the
        // vanilla module; vanilla plus one mod gives two configurations and IsModded true.
        if (configurations.Length == 1 && configurations[0].ModuleName == runtimeService.VanillaModuleName)
        {
            this.IsModded = false;
        }
        else
        {
            this.IsModded = true;
        }

        var statisticsService = Services.GetService<IGameStatisticsManagementService>();
        this.EndGameSnapshot = new EndGameSnapshot(statisticsService.Snapshot);

        // Saved at most once per game, and never while modding tools are enabled; the flag on the
        // game stops later summaries of the same game from saving again.
        if (!game.EndGameSummaryAlreadySaved && !Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools)
        {
            statisticsService.SaveEndGameSummary(this);
            game.EndGameSummaryAlreadySaved = true;
        }
    }

    #region ISerializable Members

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
        this.Date = serializer.SerializeAttribute<long>("Date", this.Date);
        this.IsModded = serializer.SerializeAttribute<bool>("IsModded", this.IsModded);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // PlayerIndex and Empires round-trip here, so PlayerEmpire and OtherEmpires work on a
        // loaded summary.
        this.TurnNb = serializer.SerializeElement<int>("TurnNb", this.TurnNb);
        this.PlayerIndex = serializer.SerializeElement<int>("PlayerIndex", this.PlayerIndex);
        this.GameInProgress = serializer.SerializeElement<bool>("GameInProgress", this.GameInProgress);
        this.GameDifficulty = serializer.SerializeElement<StaticString>("GameDifficulty", this.GameDifficulty);
        this.GameSpeed = serializer.SerializeElement<StaticString>("GameSpeed", this.GameSpeed);
        this.achievedVictoryName = serializer.SerializeElement<StaticString>("AchievedVictory", this.achievedVictoryName);
        this.Empires = serializer.SerializeElement<OfflineEmpire>("Empires", this.Empires);
        this.metaplotState = serializer.SerializeElement<Quest.MetaplotState>("MetaplotState", this.metaplotState);
        this.metaplotSuccess = serializer.SerializeElement<bool>("MetaplotSuccess", this.metaplotSuccess);
        this.EndGameSnapshot = serializer.SerializeElement<EndGameSnapshot>("EndGameSnapshot", this.EndGameSnapshot);

        if (versionProvider.GetVersionNumber() >= 1)
        {
            this.GameSessionMode = serializer.SerializeElement<string>("GameSessionMode", this.GameSessionMode);
        }
    }
    #endregion

    #region IEndGameSummary Members

    public string Name { get; private set; }

    public long Date { get; private set; }

    public StaticString GameDifficulty { get; private set; }

    public StaticString GameSpeed { get; private set; }

    public string GameSessionMode { get; private set; }

    public int TurnNb { get; private set; }

    public EndGameSnapshot EndGameSnapshot { get; private set; }

    public OfflineEmpire[] Empires { get; private set; }

    public int PlayerIndex { get; private set; }

    /// <summary>
    /// Requires Empires to be set; PlayerIndex indexes straight into it.
    /// </summary>
    public OfflineEmpire PlayerEmpire
    {
        get
        {
            return this.Empires[this.PlayerIndex];
        }
    }

    /// <summary>
    /// A lazy iterator over every empire except the one at PlayerIndex, in array order.
    /// </summary>
    public IEnumerable<OfflineEmpire> OtherEmpires
    {
        get
        {
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                if (i != this.PlayerIndex)
                {
                    yield return this.Empires[i];
                }
            }
        }
    }

    public VictoryConditionDefinition AchievedVictory
    {
        get
        {
            // If the database is missing, the getter returns null and tries again on the next
            // read.
            if (this.privateAchievedVictory == null)
            {
                var database = Databases.GetDatabase<VictoryConditionDefinition>();
                if (database != null)
                {
                    this.privateAchievedVictory = database.GetValue(this.achievedVictoryName);
                }
            }
            return this.privateAchievedVictory;
        }
    }

    public bool GameInProgress { get; private set; }

    public bool IsModded { get; private set; }

    public Quest.MetaplotState MetaplotState
    {
        get
        {
            return this.metaplotState;
        }
    }

    public bool MetaplotSuccess
    {
        get
        {
            return this.metaplotSuccess;
        }
    }

    #endregion

    /// <summary>
    /// Returns the index of the first empire whose name matches, or -1 when none does.
    /// </summary>
    public int FindEmpireIndexFromName(StaticString empireName)
    {
        for (var i = 0; i < this.Empires.Length; i++)
        {
            if (this.Empires[i].Name == empireName)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The player is always allied with itself. The player flag persists across alliances while the
    /// other flag resets for each one, so the method answers from the first alliance containing the
    /// player. With alliances {1,2} and {0,3} and player 0: empire 3 returns true at the second
    /// alliance, and empire 2 returns false there even though it matched in the first.
    /// </summary>
    public bool IsAlliedToPlayer(int empireIndex)
    {
        if (empireIndex == this.PlayerIndex)
        {
            return true;
        }

        else if (this.alliances != null)
        {
            var player = false;
            var other = false;
            for (var i = 0; i < this.alliances.Length; i++)
            {
                var alliance = this.alliances[i];
                other = false;
                for (var j = 0; j < alliance.Second.Length; j++)
                {
                    var index = alliance.Second[j];
                    if (index == this.PlayerIndex)
                    {
                        player = true;
                    }

                    if (index == empireIndex)
                    {
                        other = true;
                    }

                    if (player && other)
                    {
                        break;
                    }
                }

                if (player)
                {
                    return other;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// PlayerIndex stays 0 if no empire reports IsPlayer; if several do, the last one wins, and its
    /// metaplot state is kept.
    /// </summary>
    private void InitializeOfflineEmpires(Game game)
    {
        this.PlayerIndex = 0;
        this.Empires = new OfflineEmpire[game.MajorEmpiresCount];
        var index = 0;
        foreach (var majorEmpire in game.EnumerableMajorEmpires)
        {
            this.Empires[index] = new OfflineEmpire(majorEmpire);
            if (this.Empires[index].IsPlayer)
            {
                this.PlayerIndex = index;
                Quest.FindMetaplotState(majorEmpire, out this.metaplotState, out this.metaplotSuccess);
            }

            index++;
        }
    }
}
