/*
 * Holds one running game's state (galaxy, academy and the array of empires) and drives its whole
 * lifetime. Launch loads the game from an archive or builds a new one, then loads each empire and
 * ancillary. For a new game it then runs every empire's faction trait commands once. SaveGame
 * writes the galaxy, game, statistics and prism data as separate archive entries in the service's
 * format. Faction trait commands are dispatched by name to private handlers that either change the
 * simulation directly or post orders to the server. OnRelease tears everything down, and the dump
 * methods render the state as text or bytes.
 */
#define ENABLE_DIAGNOSTICS
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Debug;
using Cyrotor.Unity.Framework;
using Cyrotor.Game;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities;
using JetBrains.Annotations;
using UnityEngine.UI;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;

/// <summary>
/// Current write version. SerializeElements reads the fields added in versions 1 to 3 only when the
/// data being read reports at least that version.
/// </summary>
[SerializationVersion(3)]
public class Game : Cyrotor.Unity.Game.Game, IDumpable
{
    #region Static And Constants
    
    /// <summary>
    /// Tag attached to every message sent through the static Log, LogError, LogWarning and
    /// LogException helpers below.
    /// </summary>
    private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.Galaxy;
    /// <summary>
    /// Archive entry names. SaveGame appends the serialization service's file extension to them.
    /// LoadGame passes the bare name to TryGetSaveFile, which also reports the format to read with.
    /// </summary>
    private const string GameFileName = "Endless Space 2/Game";
    private const string GalaxyFileName = "Endless Space 2/Galaxy";
    private const string GameStatsFileName = "Endless Space 2/GameStatistics";
    private const string PrismFileName = "Endless Space 2/Prism";
    
    /// <summary>
    /// Command names that touch the home system. ServerExecuteFactionTraitCommand defers or rejects
    /// these while a colonizing empire has no home system, or an empire that cannot colonize has no
    /// mothership. Matching is exact and case-sensitive. CreateFleet is absent because it places
    /// ships at the galaxy starting position instead.
    /// </summary>
    private static readonly List<string> CommandsWithHomeSystem = new List<string>()
    {
        "CreateHomeSystemImprovement",
        "SetHomeSystemManpowerPercentage",
        "AddMinorPopulation",
        "AddHomeSystemRepresentatives",
        "StartTemporaryEffect",
        "SetHomePlanetDepletion",
        "CreateFleet_HomeSystem",
        "RefillEmpireManpowerAfterColonizingHomeSystem",
    };

    #endregion
    #region Fields And Properties

    /// <summary>
    /// Backing value of Turn. Assign through the property so that empires and lobby data stay in
    /// step with it.
    /// </summary>
    private int turn;
    /// <summary>
    /// Set at the end of CreateNewGame and cleared by Launch, so faction trait commands run once
    /// and only for a freshly created game, never after loading a save.
    /// </summary>
    private bool needToExecuteFactionCommands = false;
    /// <summary>
    /// Database entries that a loaded save's custom factions shadowed by name.
    /// LoadSavedCustomFactions records them so that ResetCustomFactions can touch them back in when
    /// the game is released.
    /// </summary>
    private List<MajorFaction> originalCustomFactions = new List<MajorFaction>();
    
    #endregion
    #region Constructor
    
    public Game()
    {
    }
    
    #endregion
    #region Diagnostics
    
    /// <summary>
    /// The annotation tells JetBrains static analysis that a false condition ends execution, so
    /// code after a call is analysed as if the condition held. StackTrace(1, true) skips this frame
    /// and keeps file information for the caller's frames.
    /// </summary>
    [ContractAnnotation("halt <= condition: false")]
    public static void Assert(bool condition)
    {
        if (condition == false)
        {
            StackTrace trace = new StackTrace(1, true);
        }
    }

    /// <summary>
    /// Overload with no condition, so its annotation marks every call as halting for static
    /// analysis.
    /// </summary>
    [ContractAnnotation("halt <=")]
    public static void Assert(string format, params object[] args)
    {
        StackTrace trace = new StackTrace(1, true);
    }

    [ContractAnnotation("halt <= condition: false")]
    public static void Assert(bool condition, string format, params object[] args)
    {
        if (condition == false)
        {
            StackTrace trace = new StackTrace(1, true);
        }
    }

    [ContractAnnotation("halt <= condition: false")]
    public static void Assert(bool condition, string format)
    {
        if (condition == false)
        {
            StackTrace trace = new StackTrace(1, true);
        }
    }

    [ContractAnnotation("halt <= objectReference: null")]
    public static void AssertNotNull(object objectReference)
    {
        if (objectReference == null)
        {
            StackTrace trace = new StackTrace(1, true);
        }
    }

    /// <summary>
    /// The class constraint keeps T a reference type, so the cast to object is a plain reference
    /// conversion and both overloads share one check.
    /// </summary>
    [ContractAnnotation("halt <= objectReference: null")]
    public static void AssertNotNull<T>(T objectReference) where T : class
    {
        Game.AssertNotNull((object)objectReference);
    }

    [ContractAnnotation("halt <= objectReference: null")]
    public static void AssertNotNull(object objectReference, string message)
    {
        Game.AssertNotNull(objectReference);
    }

    /// <summary>
    /// Captures the stack starting at the caller (this frame skipped, file information kept) and
    /// sends the frames with the formatted text. string.Format throws FormatException when the
    /// format names more arguments than args holds, for example "{1}" with a single argument.
    /// </summary>
    public static void Log(string format, params object[] args)
    {
        StackTrace trace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args), trace.GetFrames(), false, null, 0);
    }

    /// <summary>
    /// Same path as Log, at error level.
    /// </summary>
    public static void LogError(string format, params object[] args)
    {
        StackTrace trace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args), trace.GetFrames(), false, null, 0);
    }

    /// <summary>
    /// Exceptions go to the diagnostics exception path directly, with no stack capture here, since
    /// the exception carries its own trace.
    /// </summary>
    public static void LogException(Exception exception)
    {
        Cyrotor.Diagnostics.LogException(DiagnosticsFlags, exception);
    }

    /// <summary>
    /// Same path as Log, at warning level.
    /// </summary>
    public static void LogWarning(string format, params object[] args)
    {
        StackTrace trace = new StackTrace(1, true);
        Cyrotor.Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args), trace.GetFrames(), false, null, 0);
    }

    #endregion
    #region IDumpable

    /// <summary>
    /// Writes a readable report of the whole game in a fixed section order. The order is
    /// application, players, game and empires, each empire's agencies, academy, quests, ground
    /// battles, visibility, simulation objects and finally the order history. Most sections
    /// delegate to the owner's own DumpAsText and pass the indent down.
    /// </summary>
    public void DumpAsText(StringBuilder content, string indent = "")
    {
        // Header helper: builds "\r\n===== TITLE " followed by a run of '=' and keeps only the
        // first 40 characters, so every header has the same width. For "application" the prefix,
        // the 11-letter title and a space take 20 characters, leaving 20 '='. Titles longer than
        // 32 characters, such as a long empire ToString, are cut.
        Func<string, StringBuilder> addTitle = s => content.Append(string.Format("\r\n===== {0} ========================================", s.ToUpper()).Substring(0, 40) + "\r\n");

        // refresh all Empire for better dump...
        for (int i = 0; i < Empires.Length; i++)
        {
            Empire empire = Empires[i];
            empire.Refresh(true);
        }

        addTitle("application");
        content.AppendFormat("Application = \"{0}\"\r\nVersion = \"{1}\"\r\n", Cyrotor.Unity.Framework.Application.Name, Cyrotor.Unity.Framework.Application.Version.ToString("V{0}.{1}.{2} S{4} {5}"));
        
        addTitle("players");
        // One line per major empire. It shows the index as two digits (3 prints "[Empire#03]"),
        // the player type left-aligned in six columns, and the account id in lowercase hex padded
        // to eight columns, or 0 when SteamID is null.
        foreach (var majorEmpire in EnumerableMajorEmpires)
        {
            Player player = majorEmpire.Player;
            content.AppendFormat("{0}[Empire#{1:D2}] {3,-6} 0x{4,-8:x} '{2}'\r\n",
                indent, player.Empire.Index, "DISABLED_UNTIL_FIX:ESQC-6362", player.Type, player.SteamID != null ? player.SteamID.AccountID : 0u);
        }

        addTitle("game");
        // Turn prints with at least three digits, so 7 becomes "007". Every empire is then listed
        // as AI or Human, including the minor, lesser and pirate ones.
        content.AppendFormat("GameTurn = {0:D3}\r\n", Turn);
        for (int i = 0; i < Empires.Length; i++)
        {
            Empire empire = Empires[i];
            content.AppendFormat("{0}[Empire#{1:D2}] {3,-6} '{2}'\r\n", indent, empire.Index, empire.Name, empire.IsControlledByAI ? "AI" : "Human");
        }

        for (int i = 0; i < Empires.Length; i++)
        {
            Empire empire = Empires[i];
            // The section title comes from the empire's ToString and is subject to the
            // 40-character header cut.
            addTitle(empire.ToString());
            
            foreach (Agency agency in empire.Agencies)
            {
                content.AppendFormat("[{0}]\r\n", agency.GetType());
                agency.DumpAsText(content, indent + ' ');
            }
        }

        // academy...
        addTitle("academy");
        Academy.DumpAsText(content, indent);

        // quests...
        addTitle("quest repository");
        IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
        questRepositoryService.DumpAsText(content, indent);

        // gbs...
        addTitle("ground battle");
        IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        groundBattleRepositoryService.DumpAsText(content, indent);

        // marketplace...
        addTitle("[TBD] marketplace");

        // visibility...
        addTitle("visibility controller");
        IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
        visibilityService.DumpAsText(content, indent);
        
        // simulation...
        addTitle("simulation");
        for (int i = 0; i < Empires.Length; i++)
        {
            Empire empire = Empires[i];
            empire.SimulationObject.DumpAsText(content, indent);
        }

        addTitle("orders");
        ISessionService sessionService = Services.GetService<ISessionService>();
        // Hard casts: a session or client of another concrete type throws InvalidCastException
        // here, which ends the dump at this point.
        Session session = (Session)sessionService.Session;
        GameClient gameClient = (GameClient)session.GameClient;
        // Walks the client's order history in stored order. With the network debug flag on, every
        // order is dumped in full. Otherwise game orders (the unqualified Order type) also print
        // their empire index, and any other order prints only its type. Serial shows as four hex
        // digits, so 26 becomes "[001a]".
        for (int i = 0; i < gameClient.ReadOnlyOrderHistory.Count; i++)
        {
            Cyrotor.Unity.Game.Orders.Order order = gameClient.ReadOnlyOrderHistory[i];
            Order endEsOrder = order as Order;                
            if (NetworkDebug.Instance.DumpOrdersContent)
            {
                content.AppendFormat("[{0:x4}] {1}\r\n", order.Serial, Cyrotor.Extensions.ObjectExtension.DumpAsText(order, 5, 2));
            }
            else if (endEsOrder != null)
            {
                content.AppendFormat("[{0:x4}] {1} (Empire#{2})\r\n", endEsOrder.Serial, endEsOrder.GetType(), endEsOrder.EmpireIndex);
            }
            else
            {
                content.AppendFormat("[{0:x4}] {1}\r\n", order.Serial, order.GetType());    
            }
        }
    }

    /// <summary>
    /// Binary counterpart of DumpAsText with the same section order, minus the order history.
    /// BinaryWriter.Write(byte[]) writes raw bytes with no length prefix, so section boundaries are
    /// not recorded and the sections cannot be split apart again from the result.
    /// </summary>
    public byte[] DumpAsBytes()
    {
        MemoryStream memoryStream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(memoryStream))
        {
            // refresh all Empire for better dump...
            for (int i = 0; i < Empires.Length; i++)
            {
                Empire empire = Empires[i];
                empire.Refresh(true);
            }

            // The name is written length-prefixed, as BinaryWriter does for strings; the four
            // version parts follow it.
            writer.Write(Cyrotor.Unity.Framework.Application.Name);
            writer.Write(Cyrotor.Unity.Framework.Application.Version.Major);
            writer.Write(Cyrotor.Unity.Framework.Application.Version.Minor);
            writer.Write(Cyrotor.Unity.Framework.Application.Version.Build);
            writer.Write(Cyrotor.Unity.Framework.Application.Version.Serial);

            foreach (var majorEmpire in EnumerableMajorEmpires)
            {
                Player player = majorEmpire.Player;
                writer.Write(player.Empire.Index);
                writer.Write((int)player.Type);
                // The account id is written as a 64-bit value, or 0 when SteamID is null, so every
                // player record keeps the same shape.
                writer.Write(player.SteamID != null ? (UInt64)player.SteamID : 0UL);
            }

            writer.Write(Turn);
            for (int i = 0; i < Empires.Length; i++)
            {
                Empire empire = Empires[i];
                foreach (var agency in empire.Agencies)
                {
                    writer.Write(agency.DumpAsBytes());
                }
            }

            // academy...
            writer.Write(Academy.DumpAsBytes());

            // quests...
            IQuestRepositoryService questRepositoryService = Services.GetService<IQuestRepositoryService>();
            writer.Write(questRepositoryService.DumpAsBytes());

            // gbs...
            IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
            writer.Write(groundBattleRepositoryService.DumpAsBytes());

            // visibility...
            IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
            writer.Write(visibilityService.DumpAsBytes());

            // simulation...
            for (int i = 0; i < Empires.Length; i++)
            {
                Empire empire = Empires[i];
                writer.Write(empire.SimulationObject.DumpAsBytes());
            }
        }

        // The writer's using block has already disposed the writer and closed this stream.
        // MemoryStream.ToArray still returns the contents of a closed stream, so the buffer can be
        // read here, after all writes are done.
        byte[] bytes = memoryStream.ToArray();

        memoryStream.Close();

        return bytes;
    }

    #endregion
    #region ISerializable
    
    /// <summary>
    /// The same method both reads and writes: the serializer returns either the loaded value or the
    /// current one, and that value is assigned back. Base attributes are handled before this
    /// class's own.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // seralize attributes
        this.EndGameSummaryAlreadySaved = serializer.SerializeAttribute<bool>("EndGameSummaryAlreadySaved", this.EndGameSummaryAlreadySaved);
    }

    /// <summary>
    /// Element order matters when reading. Turn is read before Empires, so while a save loads into
    /// a fresh Game the Turn setter sees Empires still null and only updates the lobby data.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // serialize elements
        this.Turn = serializer.SerializeElement<int>("Turn", this.Turn);
        this.Academy = serializer.SerializeElement<Academy>("Academy", this.Academy);
        this.Empires = serializer.SerializeElement<Empire>("Empires", this.Empires, "Empire", SerializationOption.RequireDeclaringType);

        // Version of the data being read or written. Fields introduced later are skipped for older
        // data and keep their in-memory values. For example, a version-2 save reads
        // MothershipsDesignsCreated and IntroductionPassed but not TutorialMode.
        uint versionNumber = versionProvider.GetVersionNumber();

        if (versionNumber >= 1)
        {
            this.MothershipsDesignsCreated = serializer.SerializeElement<uint>("MothershipsDesignsCreated", this.MothershipsDesignsCreated);
        }

        if (versionNumber >= 2)
        {
            this.IntroductionPassed = serializer.SerializeElement<bool>("IntroductionPassed", this.IntroductionPassed);
        }

        if (versionNumber >= 3)
        {
            this.TutorialMode = serializer.SerializeElement<StaticString>("TutorialMode", this.TutorialMode);
        }
    }
    
    #endregion
    #region Accessors

    /// <summary>
    /// Session-wide clock, exposed statically so that callers without a Game instance can read it.
    /// </summary>
    public static double Time
    {
        get { return Session.Time; }
    }

    /// <summary>
    /// LoadGame reads Galaxy.Seed right after the archive step. When no archive is given, the
    /// galaxy must already be assigned through this setter.
    /// </summary>
    public Galaxy Galaxy { get; set; }

    public Academy Academy { get; private set; }

    public Empire[] Empires { get; private set; }

    public StaticString GameDifficulty { get; private set; }

    public StaticString GameSpeed { get; private set; }

    public StaticString MinorFactionDifficulty { get; private set; }
    
    public StaticString PiratesDifficulty { get; private set; }

    public StaticString TutorialMode { get; set; }

    public bool IntroductionPassed { get; set; }

    public uint MothershipsDesignsCreated { get; set; }

    /// <summary>
    /// Iterator: the null check and the scan run only when enumeration starts, not when the
    /// property is read. Empires come out in array order, and for a game built by CreateNewGame the
    /// majors come first.
    /// </summary>
    public IEnumerable<MajorEmpire> EnumerableMajorEmpires 
    {
        get
        {
            AssertNotNull(this.Empires);
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                if (this.Empires[i] is MajorEmpire)
                {
                    yield return this.Empires[i] as MajorEmpire;
                }
            }
        }
    }

    /// <summary>
    /// Same lazy filtering as EnumerableMajorEmpires, for minor empires.
    /// </summary>
    public IEnumerable<MinorEmpire> EnumerableMinorEmpires
    {
        get
        {
            AssertNotNull(this.Empires);
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                if (this.Empires[i] is MinorEmpire)
                {
                    yield return this.Empires[i] as MinorEmpire;
                }
            }
        }
    }

    /// <summary>
    /// Same lazy filtering, for lesser empires; CreateNewGame creates exactly one.
    /// </summary>
    public IEnumerable<LesserEmpire> EnumerableLesserEmpires
    {
        get
        {
            AssertNotNull(this.Empires);
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                if (this.Empires[i] is LesserEmpire)
                {
                    yield return this.Empires[i] as LesserEmpire;
                }
            }
        }
    }

    /// <summary>
    /// Same lazy filtering, for pirate empires; CreateNewGame creates exactly one.
    /// </summary>
    public IEnumerable<PirateEmpire> EnumerablePirateEmpires
    {
        get
        {
            AssertNotNull(this.Empires);
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                if (this.Empires[i] is PirateEmpire)
                {
                    yield return this.Empires[i] as PirateEmpire;
                }
            }
        }
    }

    /// <summary>
    /// Counts empires of every kind and reads Length with no null check, so Empires must be set.
    /// After OnRelease the count is 0.
    /// </summary>
    public int EmpiresCount
    {
        get { return this.Empires.Length; }
    }

    /// <summary>
    /// Eager count over the same filter as EnumerableMajorEmpires; it walks the whole array on each
    /// read.
    /// </summary>
    public int MajorEmpiresCount
    {
        get
        {
            AssertNotNull(this.Empires);
            int count = 0;
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                if (this.Empires[i] is MajorEmpire)
                {
                    ++count;
                }
            }
            return count;
        }
    }

    public int MinorEmpiresCount
    {
        get
        {
            AssertNotNull(this.Empires);
            int count = 0;
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                if (this.Empires[i] is MinorEmpire)
                {
                    ++count;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Skips entries that are not major empires and those flagged HasBeenEliminated; the yield
    /// break simply ends the sequence.
    /// </summary>
    public IEnumerable<MajorEmpire> EnumerableNonEliminatedMajorEmpires
    {
        get
        {
            AssertNotNull(this.Empires);
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                MajorEmpire majorEmpire = this.Empires[i] as MajorEmpire;
                if (majorEmpire == null)
                {
                    continue;
                }
                if (majorEmpire.HasBeenEliminated)
                {
                    continue;
                }
                yield return majorEmpire;
            }
            yield break;
        }
    }

    public int NonEliminatedMajorEmpiresCount
    {
        get
        {
            AssertNotNull(this.Empires);
            int count = 0;
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                MajorEmpire majorEmpire = this.Empires[i] as MajorEmpire;
                if (majorEmpire == null)
                {
                    continue;
                }
                if (majorEmpire.HasBeenEliminated)
                {
                    continue;
                }
                ++count;
            }
            return count;
        }
    }

    /// <summary>
    /// Relies on the enum's order. Ownership states declared before Integration count as not
    /// integrated; Integration and any state declared after it do not.
    /// </summary>
    public IEnumerable<MinorEmpire> EnumerableNonIntegratedMinorEmpires
    {
        get
        {
            AssertNotNull(this.Empires);
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                MinorEmpire minorEmpire = this.Empires[i] as MinorEmpire;
                if (minorEmpire != null && minorEmpire.OwnershipType < MinorEmpireOwnershipType.Integration)
                {
                    yield return minorEmpire;
                }
            }
            yield break;
        }
    }

    public int NonIntegratedMinorEmpiresCount
    {
        get
        {
            AssertNotNull(this.Empires);
            int count = 0;
            for (int i = 0; i < this.Empires.Length; ++i)
            {
                MinorEmpire minorEmpire = this.Empires[i] as MinorEmpire;
                if (minorEmpire != null && minorEmpire.OwnershipType < MinorEmpireOwnershipType.Integration)
                {
                    ++count;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Setting the turn pushes the new value into every empire's CurrentTurn property first, then
    /// into the session lobby data.
    /// </summary>
    public int Turn
    {
        get { return this.turn; }
        set
        {
            this.turn = value;
            if (Empires != null)
            {
                foreach (Empire empire in Empires)
                {
                    // Simulation time started at 0, and at the end of turn 1 time would be equal to 1.
                    // To avoid this decrepency, we treat the current turn as the latest time point for simulation processing.
                    empire.SetPropertyBaseValue(SimulationProperties.CurrentTurn, (float)(value + 1));
                    // CurrentTurn has just been set to value + 1 (turn 4 stores 5), and the
                    // refresh recomputes the empire with it.
                    empire.Refresh(false);
                }
            }

            // This runs even when Empires is null, so the lobby always carries the latest turn.
            ISessionService sessionService = Services.GetService<ISessionService>();
            AssertNotNull(sessionService);

            sessionService.Session.SetLobbyData(LobbyData.Turn, value);
        }
    }

    /// <summary>
    /// Saved as an attribute rather than an element, with no version gate.
    /// </summary>
    public bool EndGameSummaryAlreadySaved { get; set; }

    #endregion
    #region Methods
    
    /// <summary>
    /// Looks the game up through the service locator. Returns null when there is no game service or
    /// when its game is not this type.
    /// </summary>
    public static Game GetGame()
    {
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        return gameService == null ? null : gameService.Game as Game;
    }

    /// <summary>
    /// Coroutine that brings a game to a playable state. The order is LoadGame (read or create),
    /// galaxy, academy, each empire, each GameAncillary, and last the new-game faction trait
    /// commands. Stages that return enumerators are yielded one after another in that sequence.
    /// </summary>
    public IEnumerator Launch(Archive archive)
    {
        yield return this.LoadGame(archive);
        this.Galaxy.Load(this);
        this.Academy.LoadGame(this);

        for (int empireIndex = 0; empireIndex < this.Empires.Length; empireIndex++)
        {
            Empire empire = this.Empires[empireIndex];
            yield return empire.LoadGame(this);
        }

        // Ancillaries that are not a GameAncillary are skipped here.
        for (int i = 0; i < Ancillaries.Length; ++i)
        {
            GameAncillary gameAncillary = Ancillaries[i] as GameAncillary;
            if (gameAncillary != null)
            {
                yield return gameAncillary.LoadGame(this);
            }
        }
        
        // True only right after CreateNewGame. It is cleared before the commands run, so they
        // cannot run a second time.
        if (this.needToExecuteFactionCommands)
        {
            this.needToExecuteFactionCommands = false;
            // One list is reused for all empires and cleared for each one. Trait, starting fleet
            // and population commands are merged and sorted together, so the Command comparison,
            // not the fill order, decides the execution order.
            List<FactionTrait.Command> commands = new List<FactionTrait.Command>();
            for (int i = 0; i < Empires.Length; i++)
            {
                Empire empire = Empires[i];
                
                commands.Clear();
                empire.Faction.FillFactionTraitCommands(commands);
                empire.Faction.FillStartingFleetsCommands(commands);
                empire.Faction.FillPopulationTraitsCommands(commands);
                commands.Sort();
                
                for (int j = 0; j < commands.Count; ++j)
                {
                    // queueIfNoHomeSystem is true, so home-system commands that arrive before a
                    // home exists are parked in the DepartmentOfTheInterior instead of failing.
                    // sendOrders is false, so handlers change the simulation directly rather than
                    // posting orders.
                    this.ServerExecuteFactionTraitCommand(empire, commands[j], true, false);
                }
                
                // Called once per empire after all of its commands have run, including when some
                // were queued.
                empire.OnFactionTraitCommandsExecuted();
            }
        }
    }
    
    /// <summary>
    /// Writes four archive entries in order: galaxy, then game, then statistics and prism. The
    /// ancillary data sits between game and statistics, with each GameAncillary saving itself.
    /// Afterwards the game data provider is marked as processed. All entries share the service's
    /// format and extension.
    /// </summary>
    public void SaveGame(IArchiveJobData archiveJobData)
    {
        // The streams are not disposed here. Each one is passed to AddOperation after its
        // serializer has been disposed.
        MemoryStream gameStream = archiveJobData.GetStream();
        MemoryStream galaxyStream = archiveJobData.GetStream();
        MemoryStream gameStatsStream = archiveJobData.GetStream();
        MemoryStream prismStream = archiveJobData.GetStream();

        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        AssertNotNull(gameSerializationService);

        SerializationFormat format = gameSerializationService.SaveFileFormat;
        string fileExtension = gameSerializationService.SaveFileExtension;

        using (UnityProfilerSample s1 = new UnityProfilerSample("Galaxy.Serialization"))
        {
            // The serializer is disposed at the end of this block, before its stream is added to
            // the archive.
            using (Serializer galaxySerializer = gameSerializationService.CreateSerializer(galaxyStream, Serializer.SerializationMode.Write, format))
            {
                using (UnityProfilerSample s2 = new UnityProfilerSample("SerializeElement"))
                {
                    galaxySerializer.SerializeElement<Galaxy>("Galaxy", this.Galaxy);
                }
            }

            using (UnityProfilerSample s3 = new UnityProfilerSample("Galaxy.Serialization"))
            {
                archiveJobData.AddOperation(GalaxyFileName + fileExtension, galaxyStream);
            }
        }

        using (UnityProfilerSample s1 = new UnityProfilerSample("Game.Serialization"))
        {
            using (Serializer gameSerializer = gameSerializationService.CreateSerializer(gameStream, Serializer.SerializationMode.Write, format))
            {
                using (UnityProfilerSample s2 = new UnityProfilerSample("SerializeElement"))
                {
                    // Written with RequireDeclaringType, the same option LoadGame uses when it
                    // reads the Game element back into an existing instance.
                    gameSerializer.SerializeElement<Game>("Game", this, SerializationOption.RequireDeclaringType);
                }
            }

            using (UnityProfilerSample s3 = new UnityProfilerSample("Archive.Add"))
            {
                archiveJobData.AddOperation(GameFileName + fileExtension, gameStream);
            }
        }
        
        using (UnityProfilerSample s1 = new UnityProfilerSample("Ancillaries.Save"))
        {
            for (int i = 0; i < Ancillaries.Length; ++i)
            {
                GameAncillary gameAncillary = Ancillaries[i] as GameAncillary;
                if (gameAncillary != null)
                {
                    gameAncillary.Save(archiveJobData);
                }
            }
        }

        using (UnityProfilerSample s1 = new UnityProfilerSample("GameStatistics.Save"))
        {
            using (Serializer gameSerializer = gameSerializationService.CreateSerializer(gameStatsStream, Serializer.SerializationMode.Write, format))
            {
                using (UnityProfilerSample s2 = new UnityProfilerSample("SerializeElement"))
                {
                    IGameStatisticsManagementService gameStatisticsManagementService = Services.GetService<IGameStatisticsManagementService>();
                    // The statistics service is serialized as one element through its interface.
                    // LoadGame reads it back into the same service.
                    gameSerializer.SerializeElement<IGameStatisticsManagementService>("GameStatistics", gameStatisticsManagementService, SerializationOption.RequireDeclaringType);
                }
            }

            using (UnityProfilerSample s3 = new UnityProfilerSample("Archive.Add"))
            {
                archiveJobData.AddOperation(GameStatsFileName + fileExtension, gameStatsStream);
            }
        }

        using (UnityProfilerSample s1 = new UnityProfilerSample("PrismGameManager.Save"))
        {
            using (Serializer prismSerializer = gameSerializationService.CreateSerializer(prismStream, Serializer.SerializationMode.Write, format))
            {
                using (UnityProfilerSample s2 = new UnityProfilerSample("SerializeElement"))
                {
                    IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
                    prismSerializer.SerializeElement<IPrismGameService>("Prism", prismGameService, SerializationOption.RequireDeclaringType);
                }
            }

            using (UnityProfilerSample s3 = new UnityProfilerSample("Archive.Add"))
            {
                archiveJobData.AddOperation(PrismFileName + fileExtension, prismStream);
            }
        }
        
        // Reached only if no serialization step above threw.
        archiveJobData.UpdateProcessedProviders(ArchiveJob.DataProviders.Game);
    }

    /// <summary>
    /// Copies the lobby's animation speed multiplier into the static speed factors for fleets and
    /// probes, using 1 when the key is absent. A lobby value of 2 makes both factors 2. With no
    /// session, nothing changes.
    /// </summary>
    public void ResetGameplayLobbyData()
    {
        ISessionService sessionService = Services.GetService<ISessionService>();

        if (sessionService != null && sessionService.Session != null)
        {
            float animSpeed = sessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.AnimationSpeedMultiplier, 1f);
            Fleet.SpeedMultiplier = animSpeed;
            Probe.SpeedMultiplier = animSpeed;
        }
    }

    /// <summary>
    /// Keeps the same two factors in step whenever that lobby key changes; changes to any other key
    /// are ignored.
    /// </summary>
    public void SessionLobbyDataChanged(LobbyDataChangeEventArgs e)
    {
        if (e.Key == LobbyData.GameSettings.AnimationSpeedMultiplier)
        {
            ISessionService sessionService = Services.GetService<ISessionService>();

            if (sessionService != null && sessionService.Session != null)
            {
                float animSpeed = sessionService.Session.GetLobbyData<float>(e.Key, 1f);
                Fleet.SpeedMultiplier = animSpeed;
                Probe.SpeedMultiplier = animSpeed;
            }
        }
    }

    /// <summary>
    /// Executes a faction trait command server side.
    /// </summary>
    /// <param name="empire"></param>
    /// <param name="command"></param>
    /// <param name="queueIfNoHomeSystem">If true, the command will be queued in the DepartmentOfTheInterior until the home system is available.</param>
    /// <param name="sendOrders">If true for HomeSystem or HomePlanet related functions, the command will use orders instead of modifiying the simulation directly.</param>
    public void ServerExecuteFactionTraitCommand(Empire empire, FactionTrait.Command command, bool queueIfNoHomeSystem, bool sendOrders)
    {
        // A null command is skipped with a warning, so one bad trait entry does not stop the rest
        // of the list.
        if (command == null)
        {
            LogWarning("[EmpireCreation] Null command found in {0} ({1})'s traits", empire.Name, empire.Faction.Name);
            return;
        }

        // Whether a home is missing depends on the empire. Colonizing empires need a HomeSystem.
        // Other empires count as ready once any of their fleets carries a mothership.
        DepartmentOfTheInterior doi = empire.GetAgency<DepartmentOfTheInterior>();
        ColonizedStarSystem homeSystem = doi.HomeSystem;

        bool needHomeSystem = false;
        if (doi.CanColonize)
        {
            needHomeSystem = (homeSystem == null);
        }
        else
        {
            DepartmentOfDefense dod = empire.GetAgency<DepartmentOfDefense>();
            AssertNotNull(dod);
            bool mothershipFound = false;
            foreach (Fleet fleet in dod.EnumerableFleets)
            {
                Mothership mothership = Mothership.GetMothershipInFleet(fleet);
                if (mothership != null)
                {
                    mothershipFound = true;
                    break;
                }
            }

            needHomeSystem = (mothershipFound == false);
        }

        // A deferred or rejected home-system command returns here, and nothing else in it runs.
        // Commands not in CommandsWithHomeSystem run even when there is no home.
        if (needHomeSystem && CommandsWithHomeSystem.Contains(command.Name))
        {
            if (queueIfNoHomeSystem)
            {
                doi.CommandsWaitingForHomeSystem.Add(command);
            }
            else
            {
                LogError("Cannot delay command '{0}' at this point.", command.Name);
            }
            return;
        }

        // Dispatch is by exact, case-sensitive name, and a name with no case is ignored without
        // any message. Only the home-system handlers receive sendOrders; the others always act on
        // the simulation directly.
        switch (command.Name)
        {
            case "TransferResources":
                this.ExecuteCommand_TransferResources(empire, command.Arguments);
                break;

            case "CreateSenator":
                this.ExecuteCommand_CreateSenator(empire, command.Arguments);
                break;

            case "UnlockPolitics":
                this.ExecuteCommand_UnlockPolitics(empire, command.Arguments);
                break;

            case "SetInitialPoliticsSupport":
                this.ExecuteCommand_SetInitialPoliticsSupport(empire, command.Arguments);
                break;

            case "SetGovernment":
                this.ExecuteCommand_SetGovernment(empire, command.Arguments);
                break;

            case "AddHomeSystemRepresentatives":
                this.ExecuteCommand_AddHomeSystemRepresentatives(empire, command.Arguments, sendOrders);
                break;

            case "CreateHomeSystemImprovement":
                this.ExecuteCommand_CreateHomeSystemImprovement(empire, command.Arguments, sendOrders);
                break;

            case "CreateFleet_HomeSystem":
                this.ExecuteCommand_CreateFleet_HomeSystem(empire, command.Arguments, sendOrders);
                break;

            case "CreateFleet":
                this.ExecuteCommand_CreateFleet(empire, command.Arguments);
                break;

            case "CreateMotherships":
                this.ExecuteCommand_CreateMotherships(empire, command.Arguments);
                break;

            case "StartTemporaryEffect":
                this.ExecuteCommand_StartTemporaryEffect(empire, command.Arguments, sendOrders);
                break;

            case "UnlockTechnology":
                this.ExecuteCommand_UnlockTechnology(empire, command.Arguments);
                break;

            case "UnlockLaw":
                this.ExecuteCommand_UnlockLaw(empire, command.Arguments);
                break;

            case "ActivateLaw":
                this.ExecuteCommand_ActivateLaw(empire, command.Arguments);
                break;

            case "UnlockShipDesign":
                this.ExecuteCommand_UnlockShipDesign(empire, command.Arguments);
                break;

            case "UnlockBattleAction":
                this.ExecuteCommand_UnlockBattleAction(empire, command.Arguments);
                break;

            case "RecruitHero":
                this.ExecuteCommand_RecruitHero(empire, command.Arguments);
                break;

            case "SetHomePlanetDepletion":
                this.ExecuteCommand_SetHomePlanetDepletion(empire, command.Arguments, sendOrders);
                break;

            case "SetHomeSystemManpowerPercentage":
                this.ExecuteCommand_SetHomeSystemManpowerPercentage(empire, command.Arguments, sendOrders);
                break;

            case "SetFleetsManpowerPercentage":
                this.ExecuteCommand_SetFleetsManpowerPercentage(empire, command.Arguments);
                break;

            case "UnlockPlay":
                this.ExecuteCommand_UnlockPlay(empire, command.Arguments);
                break;

            case "AddMinorPopulation":
                this.ExecuteCommand_AddMinorPopulation(empire, command.Arguments, sendOrders);
                break;

            case "RevealNeighbours":
                this.ExecuteCommand_RevealNeighbours(empire, command.Arguments);
                break;

            case "RefillEmpireManpowerAfterColonizingHomeSystem":
                this.ExecuteCommand_RefillEmpireManpowerAfterColonizingHomeSystem(empire, command.Arguments, sendOrders);
                break;
        }
    }
    
    /// <summary>
    /// Base ignition finishes first; then the lobby's animation speed is applied.
    /// </summary>
    protected override IEnumerator OnIgnite()
    {
        yield return base.OnIgnite();
        this.ResetGameplayLobbyData();
    }

    /// <summary>
    /// Teardown order: custom factions are restored in the databases, every empire is released,
    /// every empire is then disposed in a second pass, and finally the academy and galaxy go. Using
    /// two passes means no empire is disposed while others are still being released.
    /// </summary>
    protected override void OnRelease()
    {
        base.OnRelease();
        Cyrotor.Diagnostics.Log("Releasing my game...");

        if (this.Empires != null)
        {
            this.ResetCustomFactions();

            for (int i = 0; i < this.Empires.Length; i++)
            {
                Empire empire = this.Empires[i];
                empire.Release();
            }
            for (int i = 0; i < this.Empires.Length; i++)
            {
                Empire empire = this.Empires[i];
                Cyrotor.Diagnostics.Log("Dispose Empire " + i);
                empire.Dispose();
                this.Empires[i] = null;
            }
            // An empty array rather than null, so the count properties and iterators return zero
            // afterwards instead of failing on Empires.
            this.Empires = new Empire[0];
        }
        if (this.Academy != null)
        {
            this.Academy.Release();
            this.Academy = null;
        }
        if (this.Galaxy != null)
        {
            this.Galaxy.Release();
            this.Galaxy = null;
        }
    }
    
    /// <summary>
    /// First stage of Launch. It reads lobby settings and, when an archive is given, restores
    /// galaxy, game, statistics and prism data from it. With no archive, or no game entry in it, it
    /// builds a new game from the lobby. Both paths then load ancillaries, the academy and each
    /// empire, and set the tutorial mode.
    /// </summary>
    private IEnumerator LoadGame(Archive archive)
    {
        ISessionService sessionService = Services.GetService<ISessionService>();

        // Missing lobby keys come back as null.
        this.GameDifficulty = sessionService.Session.GetLobbyData<string>(LobbyData.GameSettings.GameDifficulty, null);
        this.GameSpeed = sessionService.Session.GetLobbyData<string>(LobbyData.GameSettings.GameSpeed, null);
        this.MinorFactionDifficulty = sessionService.Session.GetLobbyData<string>(LobbyData.WorldSettings.MinorFactionsDifficulty, null);
        this.PiratesDifficulty = sessionService.Session.GetLobbyData<string>(LobbyData.WorldSettings.PiratesDifficulty, null);

        // A little hack for legacy savegames...
        if(StaticString.IsNullOrEmpty(this.PiratesDifficulty))
        {
            // Exact comparison with "False". Any other value, or no value at all, copies the minor
            // faction difficulty instead of disabling pirates.
            bool piratesremoved = sessionService.Session.GetLobbyData<string>("piratesenabled", null) == "False";
            if(piratesremoved)
            {
                this.PiratesDifficulty = "None";
            }
            else
            {
                this.PiratesDifficulty = this.MinorFactionDifficulty;
            }
        }
        
        Cyrotor.Diagnostics.Log("Loading my game...");
        IGameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>();
        AssertNotNull(gameSerializationService);

        bool gameHasBeenCreated = false;
        if (archive != null)
        {
            MemoryStream stream;
            SerializationFormat formatToUse;

            // The galaxy is read before the game element. The ancillaries' OnGalaxyLoaded calls
            // below receive the galaxy read here.
            if (gameSerializationService.TryGetSaveFile(archive, GalaxyFileName, out stream, out formatToUse))
            {
                using (stream)
                using (Serializer serializer = gameSerializationService.CreateSerializer(stream, Serializer.SerializationMode.Read, formatToUse))
                {
                    this.Galaxy = serializer.SerializeElement<Galaxy>("Galaxy", this.Galaxy);
                }
            }

            if (gameSerializationService.TryGetSaveFile(archive, GameFileName, out stream, out formatToUse))
            {
                using (stream)
                using (Serializer serializer = gameSerializationService.CreateSerializer(stream, Serializer.SerializationMode.Read, formatToUse))
                {
                    // Deserializes into this instance, filling Turn, Academy, Empires and the
                    // versioned fields through SerializeElements.
                    serializer.SerializeElement<Game>("Game", this, SerializationOption.RequireDeclaringType);
                }

                for (int i = 0; i < Ancillaries.Length; ++i)
                {
                    GameAncillary gameAncillary = Ancillaries[i] as GameAncillary;
                    // Each ancillary receives the loaded galaxy. Its time is logged in seconds,
                    // and the extra null yield adds one step between ancillaries.
                    if (gameAncillary != null)
                    {
                        DateTime timeStamp = DateTime.Now;
                        yield return gameAncillary.OnGalaxyLoaded(this.Galaxy);
                        Cyrotor.Diagnostics.Log("The game ancillary (type of: {0}) has been loaded (in {1} second(s)).", gameAncillary.GetType().Name, (DateTime.Now - timeStamp).TotalSeconds);
                        yield return null;
                    }
                }

                // Set only when the game entry existed. An archive holding just a galaxy still
                // leads to CreateNewGame below, using that galaxy.
                gameHasBeenCreated = true;
            }

            if (gameSerializationService.TryGetSaveFile(archive, GameStatsFileName, out stream, out formatToUse))
            {
                using (stream)
                using (Serializer serializer = gameSerializationService.CreateSerializer(stream, Serializer.SerializationMode.Read, formatToUse))
                {
                    IGameStatisticsManagementService gameStatisticsManagementService = Services.GetService<IGameStatisticsManagementService>();
                    serializer.SerializeElement<IGameStatisticsManagementService>("GameStatistics", gameStatisticsManagementService, SerializationOption.RequireDeclaringType);
                }
            }

            // Prism is told the game was loaded whenever an archive is given, even when the
            // archive had no prism entry.
            IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
            AssertNotNull(prismGameService);
            if (gameSerializationService.TryGetSaveFile(archive, PrismFileName, out stream, out formatToUse))
            {
                using (stream)
                using (Serializer serializer = gameSerializationService.CreateSerializer(stream, Serializer.SerializationMode.Read, formatToUse))
                {
                    serializer.SerializeElement<IPrismGameService>("Prism", prismGameService, SerializationOption.RequireDeclaringType);
                }
            }

            // Inform prism that the game has been loaded
            prismGameService.OnGameLoaded();
        }

        // Galaxy must be non-null here on every path.
        Cyrotor.Diagnostics.Log("Galaxy Seed = " + this.Galaxy.Seed);

        if (!gameHasBeenCreated)
        {
            ILobbySlotProvider lobbySlotProvider = sessionService.Session as ILobbySlotProvider;
            AssertNotNull(lobbySlotProvider);

            // Lobby slots become major empires, and every other starting position becomes a minor
            // empire. With 10 starting positions and 4 slots there are 6 minors. With 11 slots the
            // count would be -1, and CreateNewGame then stops at its home-system check.
            int numberOfMajorEmpires = lobbySlotProvider.Count;
            int numberOfMinorEmpires = this.Galaxy.StartingPositions.Length - numberOfMajorEmpires;

            this.PrepareFactionDefinitions(lobbySlotProvider, numberOfMajorEmpires, numberOfMinorEmpires);

            yield return this.CreateNewGame(numberOfMajorEmpires, numberOfMinorEmpires);

            IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
            AssertNotNull(prismGameService);

            // Inform prism that a new game has been created
            prismGameService.OnNewGameCreated();
        }
        else
        {
            // Saved games reload populations here and re-register their custom factions. New games
            // loaded populations in PrepareFactionDefinitions.
            IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
            populationsManagementService.LoadPopulations();
            
            this.LoadSavedCustomFactions();
        }

        for (int i = 0; i < Ancillaries.Length; ++i)
        {
            GameAncillary gameAncillary = Ancillaries[i] as GameAncillary;
            if (gameAncillary != null)
            {
                // archive is passed as given, so ancillaries see null for a game built without
                // one.
                yield return gameAncillary.Load(archive);
            }
        }

        this.Academy.Load();

        for (int empireIndex = 0; empireIndex < this.Empires.Length; empireIndex++)
        {
            Empire empire = this.Empires[empireIndex];
            // Game modifiers are updated before each empire loads.
            empire.UpdateGameModifiers(this);

            yield return empire.Load();

            Cyrotor.Diagnostics.Log("[Game] {0} loaded.", empire.Name);
        }
        
        this.InitializeTutorial(sessionService.Session);

        Cyrotor.Diagnostics.Log("Game has been loaded.");
    }

    /// <summary>
    /// For each custom major faction in the save, checks whether the database already holds a
    /// faction of that name. If so, that database entry is recorded once in originalCustomFactions
    /// and the saved faction is touched into the major faction database; if not, the saved faction
    /// is added. The saved faction is then touched into the general faction database, and the GUI
    /// faction list is refreshed.
    /// </summary>
    private void LoadSavedCustomFactions()
    {
        IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
        IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>(false);
        
        this.originalCustomFactions.Clear();

        foreach (MajorEmpire majorEmpire in this.EnumerableMajorEmpires)
        {
            if (majorEmpire.Faction.IsCustom)
            {
                MajorFaction custom = majorEmpire.Faction as MajorFaction;
                MajorFaction originalCustom = null;

                if (majorFactionDatabase.TryGetValue(majorEmpire.Faction.Name, out originalCustom))
                {
                    // The name check records an original only once, even when two empires use the
                    // same custom faction.
                    if (this.originalCustomFactions.Find(obj => obj.Name == originalCustom.Name) == null)
                    {
                        this.originalCustomFactions.Add(originalCustom);
                    }

                    majorFactionDatabase.Touch(custom);
                }
                else
                {
                    majorFactionDatabase.Add(custom);
                }
                
                factionDatabase.Touch(custom);
            }
        }

        Gui.GuiWrapperProviderService.RefreshGuiFactions();
    }

    /// <summary>
    /// Undoes LoadSavedCustomFactions. Custom factions named by lobby slots are removed from every
    /// revision of both databases, then the recorded originals are touched back in. It does nothing
    /// unless originals were recorded, and without a lobby slot provider the list is kept.
    /// </summary>
    private void ResetCustomFactions()
    {
        if (this.originalCustomFactions.Count > 0)
        {
            IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
            IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>(false);
            ISessionService sessionService = Services.GetService<ISessionService>();
            ILobbySlotProvider lobbySlotProvider = sessionService.Session as ILobbySlotProvider;

            if (lobbySlotProvider != null)
            {
                MajorFaction majorFaction = null;

                for (int i = 0; i < lobbySlotProvider.Count; i++)
                {
                    // Lookup is by each slot's faction name, so only custom factions chosen in the
                    // lobby are removed.
                    if (majorFactionDatabase.TryGetValue(lobbySlotProvider[i].FactionName, out majorFaction) && majorFaction.IsCustom)
                    {
                        factionDatabase.RemoveFromAllRevisions(majorFaction);
                        majorFactionDatabase.RemoveFromAllRevisions(majorFaction);
                    }
                }

                for (int i = 0; i < this.originalCustomFactions.Count; i++)
                {
                    MajorFaction origMF = this.originalCustomFactions[i];
                    factionDatabase.Touch(origMF);
                    majorFactionDatabase.Touch(origMF);
                }

                this.originalCustomFactions.Clear();
                Gui.GuiWrapperProviderService.RefreshGuiFactions();
            }
        }
    }

    /// <summary>
    /// Single-player sessions take the mode from the player's options. Every other session mode always
    /// plays with no tutorial, and the chosen mode is written to the lobby.
    /// </summary>
    private void InitializeTutorial(Cyrotor.Unity.Session.Session session)
    {
        // If it's a single player game, the tutorial mode is selected to Beginner or Advanced; set if from player options.
        if (session.SessionMode == SessionMode.Single)
        {
            IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
            Gui.AssertNotNull(gameplayOptionsService);

            // if beginner is not supported by gui
            if (this.TutorialMode == GameSettingsConstants.TutorialBeginner)
            {
                // A game saved in Beginner keeps Beginner as its own mode while the player option
                // is switched to Advanced. Any other saved mode is replaced by the option's value.
                gameplayOptionsService.TutorialMode = GameSettingsConstants.TutorialAdvanced;
            }
            else
            {
                this.TutorialMode = gameplayOptionsService.TutorialMode;
            }
        }
        else
        {
            this.TutorialMode = GameSettingsConstants.TutorialNone;
        }

        // The resulting mode is written to the lobby for every session type.
        session.SetLobbyData(GameSettingsConstants.TutorialMode, this.TutorialMode);
    }

    /// <summary>
    /// For each major slot, finds the galaxy's faction for that index and its major population
    /// affinity, then makes that population definition unique through the populations service. A
    /// missing faction or population logs an error and stops the loop, so later slots are left
    /// unprocessed. Populations are loaded once at the end either way.
    /// </summary>
    private void PrepareFactionDefinitions(ILobbySlotProvider lobbySlotProvider, int numberMajorEmpires, int numberMinorEmpires)
    {
        IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
        IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
        IDatabase<PopulationDefinition> populationDatabase = Databases.GetDatabase<PopulationDefinition>(false);

        for (int i = 0; i < numberMajorEmpires; i++)
        {
            // Galaxy major faction keys are slot indexes starting at 0.
            Assert(this.Galaxy.MajorFactions.ContainsKey(i), "Galaxy is missing MajorEmpire info. Seed: {0}", this.Galaxy.Seed);

            Faction faction = null;
            if (!factionDatabase.TryGetValue(this.Galaxy.MajorFactions[i], out faction))
            {
                LogError("Coult not find a Faction for {0}.", this.Galaxy.MajorFactions[i]);
                break;
            }

            PopulationDefinition populationDefinition = null;
            if (!populationDatabase.TryGetValue(faction.MajorPopulationAffinity.Affinity, out populationDefinition))
            {
                LogError("Coult not find a Population for {0}.", faction.MajorPopulationAffinity.Affinity);
                break;
            }

            populationsManagementService.UniquifyPopulation(populationDefinition);
        }

        populationsManagementService.LoadPopulations();
    }

    /// <summary>
    /// Builds all empires for a new game, in this array order: majors from lobby slots, minors from
    /// the remaining starting positions, then one lesser and one pirate empire. It then initializes
    /// each empire, notifies ancillaries and colonizes home planets. Last, it preloads ship
    /// designs, initializes luxury infos and flags the faction commands for Launch.
    /// </summary>
    private IEnumerator CreateNewGame(int numberMajorEmpires, int numberMinorEmpires)
    {
        List<Empire> empires = new List<Empire>();

        ISessionService sessionService = Services.GetService<ISessionService>();
        ILobbySlotProvider lobbySlotProvider = sessionService.Session as ILobbySlotProvider;
        AssertNotNull(lobbySlotProvider);

        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        // Academy
        this.Academy = new Academy();
        this.Academy.Initialize(this.Galaxy);

        if (numberMajorEmpires > this.Galaxy.StartingPositions.Length)
        {
            LogError("Not enough home systems to handle all empires. Exiting game initialisation.");
            yield break;
        }
        
        IDatabase<Faction> factionDatabase = Databases.GetDatabase<Faction>(false);
        IDatabase<MajorFaction> majorFactionDatabase = Databases.GetDatabase<MajorFaction>(false);
        // One GUID per major empire, generated as a batch; minors, the lesser and the pirate
        // empire each get their own batch.
        GameEntityGUID[] empireGuids = entityRepositoryService.GenerateGUID(numberMajorEmpires);
        for (int i = 0; i < numberMajorEmpires; i++)
        {
            // Major empire i uses galaxy faction i and lobby slot i, so its array index, slot and
            // starting position all match.
            MajorFaction asset = majorFactionDatabase.GetValue(this.Galaxy.MajorFactions[i]);
            MajorFaction factionInstance = (MajorFaction)asset.CreateInstance();
            int colorIndex = lobbySlotProvider[i].ColorIndex;
            Empire empire = this.CreateEmpire(empireGuids[i], string.Format("Empire#{0}", i), factionInstance, colorIndex);
            
            empires.Add(empire);

            empire.FactionShipsCustomSkin = lobbySlotProvider[i].FactionShipsCustomSkin;
            empire.HeroShipsCustomSkin = lobbySlotProvider[i].HeroShipsCustomSkin;

            // Galaxy-wide descriptors are added to each major and minor empire, but not to the
            // lesser or pirate empire.
            for (int j = 0; j < this.Galaxy.EmpireDescriptors.Count; ++j)
            {
                empire.AddDescriptor(this.Galaxy.EmpireDescriptors[j], false);
            }

            empire.Refresh(false);
        }

        empireGuids = entityRepositoryService.GenerateGUID(numberMinorEmpires);
        // Every minor empire shares this one palette color.
        int minorFactionColorIndex = this.GetEmpireTypeColorIndex(typeof(MinorEmpire));
        for (int i = 0; i < numberMinorEmpires; i++)
        {
            // Minor faction keys continue after the majors: with 4 majors, minor i reads key 4 +
            // i.
            Assert(this.Galaxy.MinorFactions.ContainsKey(numberMajorEmpires + i), "Galaxy is missing MinorEmpire info. Seed: {0}", this.Galaxy.Seed);

            Faction asset = factionDatabase.GetValue(this.Galaxy.MinorFactions[numberMajorEmpires + i]);
            Assert(asset is MinorFaction, "Empire #{0}'s faction '{1}' is not a MinorFaction", i, asset.Name);

            MinorFaction minorfction = (MinorFaction)asset.CreateInstance();
            // The seed is the galaxy seed plus the hash of the faction name, added without
            // overflow checks by default. Two minors of the same faction in one galaxy therefore
            // get the same seed.
            Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)this.Galaxy.Seed + asset.Name.GetHashCode());
            minorfction.Initialize(random);

            Empire empire = this.CreateEmpire(empireGuids[i], string.Format("MinorEmpire#{0}", i), minorfction, minorFactionColorIndex);
            
            empires.Add(empire);

            for (int j = 0; j < this.Galaxy.EmpireDescriptors.Count; ++j)
            {
                empire.AddDescriptor(this.Galaxy.EmpireDescriptors[j], false);
            }

            empire.Refresh(false);
        }

        empireGuids = entityRepositoryService.GenerateGUID(1);
        {
            Faction asset;
            // A missing lesser or pirate faction throws and ends game creation.
            if(!factionDatabase.TryGetValue("FactionLesserEmpire", out asset))
            {
                throw new Exception("Unable to find a suitable faction for the lesser empire.");
            }

            LesserFaction lesserFaction = (LesserFaction)asset.CreateInstance();
            int lesserFactionColorIndex = this.GetEmpireTypeColorIndex(typeof(LesserEmpire));
            Empire empire = this.CreateEmpire(empireGuids[0], string.Format("LesserEmpire#{0}", 0), lesserFaction, lesserFactionColorIndex);
            empires.Add(empire);
        }

        empireGuids = entityRepositoryService.GenerateGUID(1);
        {
            Faction asset;
            if(!factionDatabase.TryGetValue("FactionPirateEmpire", out asset))
            {
                throw new Exception("Unable to find a suitable faction for the pirate empire.");
            }

            PirateFaction pirateFaction = (PirateFaction)asset.CreateInstance();
            int pirateFactionColorIndex = this.GetEmpireTypeColorIndex(typeof(PirateEmpire));
            Empire empire = this.CreateEmpire(empireGuids[0], string.Format("PirateEmpire#{0}", 0), pirateFaction, pirateFactionColorIndex);
            empires.Add(empire);
        }

        // From here on, array position is the empire index. Initialize receives it, and later
        // steps read StartingPositions by it.
        this.Empires = empires.ToArray();

        // init empires
        for (int empireId = 0; empireId < this.Empires.Length; empireId++)
        {
            yield return this.Empires[empireId].Initialize(empireId);

            Cyrotor.Diagnostics.Log("[Game] {0} initialized.", this.Empires[empireId].Name);
        }

        for (int i = 0; i < Ancillaries.Length; ++i)
        {
            GameAncillary gameAncillary = Ancillaries[i] as GameAncillary;
            if (gameAncillary != null)
            {
                DateTime timeStamp = DateTime.Now;

                yield return gameAncillary.OnGalaxyLoaded(this.Galaxy);

                Cyrotor.Diagnostics.Log("The game ancillary (type of: {0}) has been loaded (in {1} second(s)).", gameAncillary.GetType().Name, (DateTime.Now - timeStamp).TotalSeconds);
                yield return null;
            }
        }
        
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        for (int empireId = 0; empireId < this.Empires.Length; empireId++)
        {
            Empire empire = this.Empires[empireId];
            // init GM switches
            empire.UpdateGameModifiers(this);

            // BasicEmpire instances, and factions with the manual home system trait, skip home
            // colonization. Every other empire colonizes the home planet at its starting position.
            if (empire is BasicEmpire || empire.Faction.HasTrait("FactionTraitManualHomeSystem"))
            {
                continue;
            }

            DepartmentOfTheInterior doi = empire.GetAgency<DepartmentOfTheInterior>();

            // The home star system is found through the starting position at this empire's index.
            StarSystemNode starSystemNode = this.Galaxy.GameNodes[this.Galaxy.StartingPositions[empire.Index]] as StarSystemNode;
            AssertNotNull(starSystemNode);
            Planet homePlanet = starSystemNode.GetPlanetWithTag(StarSystemNode.HomePlanetTag, false);

            // Three GUIDs are generated before the home planet check, so they are used up even
            // when no home planet is found.
            GameEntityGUID spaceTroopersShipGuid = gameEntityRepositoryService.GenerateGUID();
            GameEntityGUID empireFleetGUID = gameEntityRepositoryService.GenerateGUID();
            GameEntityGUID spaceTroopersFleetGuid = gameEntityRepositoryService.GenerateGUID();

            if (homePlanet != null)
            {
                doi.ColonizeHome(homePlanet, empireFleetGUID, spaceTroopersFleetGuid, spaceTroopersShipGuid, ColonizationContext.Home);
            }
        }

        // preload all designs
        IDatabase<ShipDesignDefinition> shipDesignDatabase = Databases.GetDatabase<ShipDesignDefinition>(false);
        IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
        foreach (ShipDesignDefinition shipDesignDefinition in shipDesignDatabase.GetValues())
        {
            if (shipDesignDefinition == null)
            {
                continue;
            }

            if (!shipDesignDefinition.MustBePreloaded)
            {
                continue;
            }

            // NextModel is post-incremented, so each design takes the current number and the
            // counter advances even if the build below fails.
            ShipDesign shipDesign = new ShipDesign(gameEntityRepositoryService.GenerateGUID(), ShipDesign.NextModel++);

            shipDesign.Load();

            // A design that fails to build is logged and not registered; the remaining designs
            // still load.
            try
            {
                shipDesign.BuildShipDesignFromDefinition(shipDesignDefinition);
            }
            catch (Exception ex)
            {
                LogException(ex);
                continue;
            }

            shipDesignRepositoryService.Register(shipDesign);
        }

        // done
        AssertNotNull(this.Galaxy.LuxuryInfos);
        // Each luxury info is initialized with this game once all empires exist.
        foreach (KeyValuePair<StaticString, LuxuryInfo> kvp in this.Galaxy.LuxuryInfos)
        {
            kvp.Value.Initialize(this);
        }

        // Picked up by Launch after every empire and ancillary has loaded.
        this.needToExecuteFactionCommands = true;
    }

    /// <summary>
    /// Chooses the empire class and its type descriptor from the faction's runtime type; any other
    /// faction type throws InvalidOperationException. Descriptors are added in order: ClassEmpire,
    /// the type descriptor, then every descriptor referenced by the faction's traits. A missing
    /// descriptor is logged and skipped. The method ends with one refresh.
    /// </summary>
    private Empire CreateEmpire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex)
    {
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        Empire empire = null;
        string simulationDescriptorName;

        if (faction is MajorFaction)
        {
            MajorFaction majorFaction = faction as MajorFaction;
            simulationDescriptorName = "EmpireTypeMajor";
            empire = new MajorEmpire(guid, name, majorFaction, colorIndex);
        }
        else if (faction is MinorFaction)
        {
            MinorFaction minorFaction = faction as MinorFaction;
            simulationDescriptorName = "EmpireTypeMinor";
            empire = new MinorEmpire(guid, name, minorFaction, colorIndex);
        }
        else if (faction is LesserFaction)
        {
            LesserFaction lesserFaction = faction as LesserFaction;
            simulationDescriptorName = "EmpireTypeLesser";
            empire = new LesserEmpire(guid, name, lesserFaction, colorIndex);
        }
        else if (faction is PirateFaction)
        {
            PirateFaction pirateFaction = faction as PirateFaction;
            simulationDescriptorName = "EmpireTypePirate";
            empire = new PirateEmpire(guid, name, pirateFaction, colorIndex);
        }
        else
        {
            throw new InvalidOperationException(string.Format("Invalid faction type '{0}'.", faction.GetType().ToString()));
        }

        SimulationDescriptor simulationDescriptor;
        if (simulationDescriptorDatabase.TryGetValue("ClassEmpire", out simulationDescriptor))
        {
            empire.AddDescriptor(simulationDescriptor, false);
        }
        else
        {
            Data.LogError("Could not retrieve SimulationDescriptor 'ClassEmpire'");
        }

        if (simulationDescriptorDatabase.TryGetValue(simulationDescriptorName, out simulationDescriptor))
        {
            empire.AddDescriptor(simulationDescriptor, false);
        }
        else
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", simulationDescriptorName);
        }

        // add descriptors from faction traits
        foreach (FactionTrait factionTrait in faction.EnumerableTraits())
        {
            if (factionTrait == null || factionTrait.SimulationDescriptorReferences == null)
            {
                continue;
            }

            SimulationDescriptor traitDescriptor;
            for (int k = 0; k < factionTrait.SimulationDescriptorReferences.Length; k++)
            {
                if (!simulationDescriptorDatabase.TryGetValue(factionTrait.SimulationDescriptorReferences[k], out traitDescriptor))
                {
                    Data.LogError("Could not retrieve SimulationDescriptor '{0}'", factionTrait.SimulationDescriptorReferences[k]);
                }
                else
                {
                    // Trait descriptors go onto the simulation object directly, unlike the class
                    // and type descriptors above, which use empire.AddDescriptor.
                    empire.SimulationObject.AddDescriptor(traitDescriptor);
                }
            }
        }

        empire.Refresh(false);
        return empire;
    }
    
    /// <summary>
    /// Returns the index of the first palette color group whose tags contain the empire type's name
    /// as given by Type.ToString, which is namespace-qualified. It falls back to 0 when there is no
    /// palette, and to the last group when no tag matches. With an empty Colors array that fallback
    /// is -1.
    /// </summary>
    private int GetEmpireTypeColorIndex(Type empireType)
    {
        IGuiOptionsService guiOptionsService = Services.GetService<IGuiOptionsService>();
        AssertNotNull(guiOptionsService);

        IDatabase<Palette> paletteDatabase = Databases.GetDatabase<Palette>(true);
        Palette paletteDefinition = paletteDatabase.GetValue(guiOptionsService.EmpireColorPalette);

        if (paletteDefinition == null)
        {
            return 0;
        }

        string tag = empireType.ToString();
        for (int i = 0; i < paletteDefinition.Colors.Length; i++)
        {
            var colorGroup = paletteDefinition.Colors[i];
            if (colorGroup.Tags != null && colorGroup.Tags.Contains(tag))
            {
                return i;
            }
        }

        // If we could not find any color for the pirates, return the last one
        LogWarning("Could not find any color tagged '{0}' in the palette '{1}'", tag, paletteDefinition.Name);
        return paletteDefinition.Colors.Length - 1;
    }

    /// <summary>
    /// Arguments come in name/amount pairs, so ["A", "50", "B", "2.5"] transfers 50 of A and 2.5 of
    /// B. Amounts are parsed with the invariant culture and NumberStyles.Any.
    /// </summary>
    private void ExecuteCommand_TransferResources(Empire empire, string[] args)
    {
        // TransferResources command's arguments must be pair
        if (args == null || args.Length % 2 != 0)
        {
            throw new ArgumentException("TransferResources must have an even number of arguments.");
        }

        DepartmentOfTheTreasury doTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        AssertNotNull(doTreasury);

        try
        {
            for (int i = 0; i < args.Length; i += 2)
            {
                StaticString resourceName = (StaticString)args[i];
                float amount = float.Parse(args[i + 1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture);

                // The full amount goes to each location found, not a share of it.
                foreach (SimulationObject stockpileLocation in doTreasury.FindResourceLocations(resourceName))
                {
                    doTreasury.TryTransferResources(stockpileLocation, resourceName, amount);
                }
            }
        }
        catch (Exception e)
        {
            // A parse or transfer failure is logged. Pairs already handled stay applied, and the
            // later pairs are skipped.
            LogException(e);
        }
    }

    /// <summary>
    /// Arguments are the politics name, popular support and influence. Minor empires are refused
    /// with a log. Both numbers use float.TryParse with the current culture.
    /// </summary>
    private void ExecuteCommand_CreateSenator(Empire empire, string[] args)
    {
        if (empire is MinorEmpire)
        {
            Data.LogError("Command 'CreateSenator' cannot be executed on MinorEmpire#{0}", empire.Index);
            return;
        }

        // CreateSenator command's arguments must be 3
        if (args == null || args.Length != 3)
        {
            throw new ArgumentException("CreateSenator must have 3 arguments.");
        }

        IDatabase<PoliticsDefinition> politicsDefinitionDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
        AssertNotNull(politicsDefinitionDatabase);

        PoliticsDefinition politicsDefinition;
        if (!politicsDefinitionDatabase.TryGetValue(args[0], out politicsDefinition))                                 
        {
            Data.LogError("Politics definition '{0}' not found in database.", args[0]);
        }

        float popularSupport = 1f;
        if (!float.TryParse(args[1], out popularSupport))
        {
            throw new ArgumentException("Argument[1] is not a float.");
        }

        float influence = 0f;
        if (!float.TryParse(args[2], out influence))
        {
            throw new ArgumentException("Argument[2] is not a float.");
        }

        DepartmentOfDomesticAffairs doDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        AssertNotNull(doDomesticAffairs);

        Senate senate = doDomesticAffairs.Senate;
        // The senate is full when senators reach the slot count: with 3 slots and 3 senators the
        // command is skipped.
        if (senate.Senators.Count >= senate.SenatorSlotsCount)
        {
            Data.Log("Skipping command 'CreateSenator' as Empire#{0} has already reached its max senators.", empire.Index);
            return;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        AssertNotNull(gameEntityRepositoryService);
        doDomesticAffairs.Senate.CreateSenator(gameEntityRepositoryService.GenerateGUID(), politicsDefinition, influence, true);
    }

    /// <summary>
    /// Stricter than the other politics commands: every non-major empire is refused. It records the
    /// support value for the politics id in the last election snapshot, parsing the value with the
    /// current culture.
    /// </summary>
    private void ExecuteCommand_SetInitialPoliticsSupport(Empire empire, string[] args)
    {
        if (!(empire is MajorEmpire))
        {
            Data.LogError("Command 'SetInitialPoliticsSupport' cannot be executed on Empire#{0}", empire.Index);
            return;
        }

        // SetInitialPoliticsSupport command's arguments must be 2
        if (args == null || args.Length != 2)
        {
            throw new ArgumentException("SetInitialPoliticsSupport must have 2 arguments.");
        }
        
        DepartmentOfDomesticAffairs doDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        AssertNotNull(doDomesticAffairs);

        StaticString id = (StaticString)args[0];
        float value = 0f;
        if (!float.TryParse(args[1], out value))
        {
            throw new ArgumentException("Argument[1] is not a float.");
        }

        doDomesticAffairs.Senate.LastElectionSnapshot.AddResultManually(id, value);
    }

    /// <summary>
    /// The second argument is optional and read with bool.Parse, which accepts "true" or "false" in
    /// any letter case and throws otherwise. Without it, the maximum impact is unlocked. An unknown
    /// politics name logs and returns.
    /// </summary>
    private void ExecuteCommand_UnlockPolitics(Empire empire, string[] args)
    {
        if (empire is MinorEmpire)
        {
            Data.LogError("Command 'UnlockPolitics' cannot be executed on MinorEmpire#{0}", empire.Index);
            return;
        }

        // UnlockPolitics command's arguments must be 1 or 2
        if (args == null || args.Length > 2 || args.Length < 1)
        {
            throw new ArgumentException("UnlockPolitics must have 1 or 2 arguments.");
        }

        IDatabase<PoliticsDefinition> politicsDefinitionDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
        AssertNotNull(politicsDefinitionDatabase);

        PoliticsDefinition politicsDefinition;
        if (!politicsDefinitionDatabase.TryGetValue(args[0], out politicsDefinition))
        {
            Data.LogError("Politics definition '{0}' not found in database.", args[0]);
            return;
        }

        bool unlockMaximumImpact = true;
        if (args.Length > 1)
        {
            unlockMaximumImpact = bool.Parse(args[1]);
        }

        DepartmentOfDomesticAffairs doDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        AssertNotNull(doDomesticAffairs);

        doDomesticAffairs.Senate.UnlockPolitics(politicsDefinition, true, unlockMaximumImpact);
    }

    /// <summary>
    /// One argument, the government name, which is handed to the senate with no second value.
    /// </summary>
    private void ExecuteCommand_SetGovernment(Empire empire, string[] args)
    {
        if (empire is MinorEmpire)
        {
            Data.LogError("Command 'SetGovernment' cannot be executed on MinorEmpire#{0}", empire.Index);
            return;
        }

        // SetGovernment command's arguments must be 1
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("SetGovernment must have 1 argument.");
        }

        IDatabase<GovernmentDefinition> governmentDefinitionDatabase = Databases.GetDatabase<GovernmentDefinition>(false);
        AssertNotNull(governmentDefinitionDatabase);

        GovernmentDefinition governmentDefinition;
        if (!governmentDefinitionDatabase.TryGetValue(args[0], out governmentDefinition))
        {
            Data.LogError("Government definition '{0}' not found in database.", args[0]);
        }

        DepartmentOfDomesticAffairs doDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        AssertNotNull(doDomesticAffairs);

        // Don't execute any order.
        doDomesticAffairs.Senate.SetGovernment(governmentDefinition, null, true);
    }

    /// <summary>
    /// Arguments are the politics name and a representative count. Colonizing empires get the
    /// representatives on the home system's council, by order or directly. Other empires get the
    /// full count on the council of every mothership they own.
    /// </summary>
    private void ExecuteCommand_AddHomeSystemRepresentatives(Empire empire, string[] args, bool sendOrder)
    {
        // AddHomeSystemRepresentatives command's arguments must be 2 (election name and count)
        if (args == null || args.Length != 2)
        {
            throw new ArgumentException("AddHomeSystemRepresentatives must have 2 argument.");
        }

        IDatabase<PoliticsDefinition> politicsDefinitionDatabase = Databases.GetDatabase<PoliticsDefinition>(false);
        AssertNotNull(politicsDefinitionDatabase);

        string electionName = args[0];
        PoliticsDefinition politicsDefinition;
        if (!politicsDefinitionDatabase.TryGetValue(electionName, out politicsDefinition))
        {
            Data.LogError("Politics definition '{0}' not found in database.", electionName);
        }

        int count = 0;
        if (!int.TryParse(args[1], out count))
        {
            throw new ArgumentException("Argument[1] is not an int.");
        }

        DepartmentOfTheInterior doInterior = empire.GetAgency<DepartmentOfTheInterior>();
        AssertNotNull(doInterior);

        if (doInterior.CanColonize)
        {
            if (sendOrder)
            {
                // The order carries the politics name and the faction's major population affinity.
                OrderAddRepresentatives orderAddRepresentatives = new OrderAddRepresentatives(empire.Index, politicsDefinition.Name, empire.Faction.MajorPopulationAffinity.Affinity, count);
                empire.PlayerControllers.Server.PostOrder(orderAddRepresentatives);
            }
            else
            {
                Council council = doInterior.HomeSystem.GetCouncil();
                AssertNotNull(council);
                council.AddFakeRepresentatives(politicsDefinition, empire.Faction.MajorPopulationAffinity.Affinity, count);
            }
        }
        else
        {
            DepartmentOfDefense dod = empire.GetAgency<DepartmentOfDefense>();
            AssertNotNull(dod);

            // Each mothership found receives the whole count, not a share of it.
            foreach (Fleet fleet in dod.EnumerableFleets)
            {
                Mothership mothership = Mothership.GetMothershipInFleet(fleet);
                if (mothership != null)
                {
                    Council council = mothership.GetCouncil();
                    AssertNotNull(council);
                    council.AddFakeRepresentatives(politicsDefinition, empire.Faction.MajorPopulationAffinity.Affinity, count);
                }
            }
        }
    }

    /// <summary>
    /// On the order path, the command returns without posting when the constructible is one of the
    /// automatic improvements of a Colony-state system. The direct path has no such check and
    /// creates and adds the improvement to the home system at once.
    /// </summary>
    private void ExecuteCommand_CreateHomeSystemImprovement(Empire empire, string[] args, bool sendOrder)
    {
        // CreateHomeSystemImprovement command's arguments must be 1 (constructible name)
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("CreateHomeSystemImprovement must have 1 argument.");
        }

        IDatabase<IndustryConstructibleElement> constructibleElementDatabase = Databases.GetDatabase<IndustryConstructibleElement>(false);
        IndustryConstructibleElement constructible = constructibleElementDatabase.GetValue(args[0]);
        if (constructible == null)
        {
            Data.LogError("Constructible '{0}' could not be found in the database.", args[0]);
            return;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        AssertNotNull(gameEntityRepositoryService);

        DepartmentOfTheInterior doInterior = empire.GetAgency<DepartmentOfTheInterior>();
        AssertNotNull(doInterior);
        if (sendOrder)
        {
            IndustryConstructibleElement[] autoImprovements = ColonizedStarSystem.GetAutoImprovements(empire, StarSystemState.Colony);
            for (int i = 0; i < autoImprovements.Length; i++)
            {
                if (autoImprovements[i].Name == constructible.Name)
                {
                    return;
                }
            }

            OrderSpawnImprovement orderSpawnImprovement = new OrderSpawnImprovement(empire.Index, doInterior.HomeSystem.GUID, args[0]);
            empire.PlayerControllers.Server.PostOrder(orderSpawnImprovement);
        }
        else
        {
            GameEntityGUID guid = gameEntityRepositoryService.GenerateGUID();
            StarSystemImprovement starSystemImprovement = doInterior.CreateStarSystemImprovement(constructible, guid, doInterior.HomeSystem);
            doInterior.AddStarSystemImprovement(doInterior.HomeSystem, starSystemImprovement, true);
        }
    }

    /// <summary>
    /// The order path maps each design name through the faction's affinity mapping (unmapped names
    /// pass through) and counts them, so [X, X, Y] becomes X':2 and Y':1. It then posts one order
    /// for the home system node. The direct path builds the fleet at the same node.
    /// </summary>
    private void ExecuteCommand_CreateFleet_HomeSystem(Empire empire, string[] args, bool sendOrder)
    {
        DepartmentOfTheInterior doInterior = empire.GetAgency<DepartmentOfTheInterior>();
        AssertNotNull(doInterior);

        if (sendOrder)
        {
            FactionAffinityMapping factionAffinityMapping = null;
            factionAffinityMapping = XmlNamedReference.GetInstanceFromXmlReference<FactionAffinityMapping>(empire.Faction.AffinityMapping, ref factionAffinityMapping);
            AssertNotNull(factionAffinityMapping);

            Dictionary<StaticString, int> counters = new Dictionary<StaticString, int>();

            for (int i = 0; i < args.Length; ++i)
            {
                string designName = args[i];
                string realDesignName;
                if (factionAffinityMapping.AbstractToShipDesignDictionary.TryGetValue(designName, out realDesignName) == false)
                {
                    realDesignName = designName;
                }

                if (counters.ContainsKey(realDesignName) == false)
                {
                    counters[realDesignName] = 0;
                }

                counters[realDesignName]++;
            }

            OrderCreateFleetFromShipDesignName order = new OrderCreateFleetFromShipDesignName(empire.Index, doInterior.HomeSystemNode.NodePosition, counters);
            empire.PlayerControllers.Server.PostOrder(order);
        }
        else
        {
            this.ExecuteCommand_CreateFleetAtPosition(empire, doInterior.HomeSystemNode.NodePosition, args);
        }
    }

    /// <summary>
    /// Same fleet creation, but at the galaxy starting position for this empire's index rather than
    /// the home system node, so it does not wait for a home system.
    /// </summary>
    private void ExecuteCommand_CreateFleet(Empire empire, string[] args)
    {
        AssertNotNull(this.Galaxy);
        NodePosition empireStartingPosition = (NodePosition)this.Galaxy.StartingPositions[empire.Index];

        this.ExecuteCommand_CreateFleetAtPosition(empire, empireStartingPosition, args);
    }

    /// <summary>
    /// The first argument is a mothership design name, mapped through the faction's affinity
    /// mapping. The optional second argument is the count; otherwise the galaxy's starting number
    /// is used. Each mothership gets its own fleet at the starting position and has population
    /// boarded onto it.
    /// </summary>
    private void ExecuteCommand_CreateMotherships(Empire empire, string[] args)
    {
        // CreateMotherships command's arguments must be 1 at least
        if (args == null || args.Length < 1)
        {
            throw new ArgumentException("CreateMotherships must have at least 1 argument.");
        }

        // get first arg
        string abstractMothershingDesignName = args[0];

        string mothershipDesignName;
        
        FactionAffinityMapping factionAffinityMapping = null;
        factionAffinityMapping = XmlNamedReference.GetInstanceFromXmlReference<FactionAffinityMapping>(empire.Faction.AffinityMapping, ref factionAffinityMapping);
        AssertNotNull(factionAffinityMapping);

        if (factionAffinityMapping.AbstractToShipDesignDictionary.TryGetValue(abstractMothershingDesignName, out mothershipDesignName) == false)
        {
            mothershipDesignName = abstractMothershingDesignName;
        }

        int count;
        if (args.Length > 1)
        {
            // get second arg
            if (!Int32.TryParse(args[1], out count))
            {
                throw new ArgumentException("Argument[1] is not an int.");
            }
        }
        else
        {
            count = Mothership.GetStartingNumberOfMotherships(this.Galaxy);
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        AssertNotNull(gameEntityRepositoryService);

        IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
        AssertNotNull(shipDesignRepositoryService);

        DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
        AssertNotNull(defense);

        AssertNotNull(this.Galaxy);
        NodePosition node = (NodePosition)this.Galaxy.StartingPositions[empire.Index];

        for (int i = 0; i < count; ++i)
        {
            Fleet fleet = defense.CreateFleet(gameEntityRepositoryService.GenerateGUID(), node, false, null);
            
            // CreateShipInGarrison below receives true for all but the last mothership: with a
            // count of 3, only the third call gets false.
            ShipDesign shipDesign = defense.ServerAddShipDesign(mothershipDesignName);
            if (!shipDesign.IsMothershipDesign)
            {
                throw new ArgumentException(mothershipDesignName + " is not a mothership ship design.");
            }

            // only refresh fleet for the last created motherships
            var result = defense.CreateShipInGarrison(gameEntityRepositoryService.GenerateGUID(), shipDesign, fleet, i != (count-1)) as Mothership;
            defense.BoardPopulationOnShip(result, fleet);
        }
    }

    /// <summary>
    /// Starts the named temporary effect on the home system, either by order or directly through
    /// the DepartmentOfDevelopment.
    /// </summary>
    private void ExecuteCommand_StartTemporaryEffect(Empire empire, string[] args, bool sendOrder)
    {
        // StartTemporaryEffect command's arguments must be 1
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("StartTemporaryEffect must have 1 argument.");
        }

        StaticString definitionName = (StaticString)args[0];

        DepartmentOfTheInterior doInterior = empire.GetAgency<DepartmentOfTheInterior>();
        AssertNotNull(doInterior);

        if (sendOrder)
        {
            OrderStartTemporaryEffect orderStartTemporaryEffect = new OrderStartTemporaryEffect(empire.Index, definitionName, doInterior.HomeSystem.GUID);
            empire.PlayerControllers.Server.PostOrder(orderStartTemporaryEffect);
        }
        else
        {
            DepartmentOfDevelopment doDevelopment = empire.GetAgency<DepartmentOfDevelopment>();
            AssertNotNull(doDevelopment);
            doDevelopment.StartTemporaryEffect(definitionName, doInterior.HomeSystem);
        }
    }

    /// <summary>
    /// Unlocks the technology directly; no order is posted.
    /// </summary>
    private void ExecuteCommand_UnlockTechnology(Empire empire, string[] args)
    {
        // UnlockTechnology command's arguments must be 1 
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("UnlockTechnology must have 1 argument.");
        }

        DepartmentOfScience doScience = empire.GetAgency<DepartmentOfScience>();
        AssertNotNull(doScience);
        doScience.UnlockTechnology(args[0], false, false, false, false, false, false);
    }

    /// <summary>
    /// Minor empires are refused; the single argument names the law to unlock.
    /// </summary>
    private void ExecuteCommand_UnlockLaw(Empire empire, string[] args)
    {
        if (empire is MinorEmpire)
        {
            Data.LogError("Command 'UnlockLaw' cannot be executed on MinorEmpire#{0}", empire.Index);
            return;
        }

        // UnlockLaw command's arguments must be 1 
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("UnlockLaw must have 1 argument.");
        }

        DepartmentOfDomesticAffairs doDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        AssertNotNull(doDomesticAffairs);
        doDomesticAffairs.UnlockLaw(args[0]);
    }
    
    /// <summary>
    /// Activates a law directly. It is refused for minor empires, logged and skipped when the law
    /// is unknown, and silently skipped when the senate cannot activate it now. Afterwards it warns
    /// if the law has costs or can still be cancelled.
    /// </summary>
    private void ExecuteCommand_ActivateLaw(Empire empire, string[] args)
    {
        if (empire is MinorEmpire)
        {
            Data.LogError("Command 'ActivateLaw' cannot be executed on MinorEmpire#{0}", empire.Index);
            return;
        }

        // ActivateLaw command's arguments must be 1 
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("ActivateLaw must have 1 argument.");
        }

        DepartmentOfDomesticAffairs doDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        AssertNotNull(doDomesticAffairs);

        IDatabase<LawDefinition> lawDefinitionDatabase = Databases.GetDatabase<LawDefinition>(false);
        AssertNotNull(lawDefinitionDatabase);

        LawDefinition lawDefinition = null;
        if (!lawDefinitionDatabase.TryGetValue(args[0], out lawDefinition))
        {
            Data.LogError("Law definition '{0}' not found in database.", args[0]);
            return;
        }
        
        if (!Senate.CanActivateLaw(doDomesticAffairs.Senate, lawDefinition))
        {
            return;
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        AssertNotNull(gameEntityRepositoryService);

        GameEntityGUID lawGUID = gameEntityRepositoryService.GenerateGUID();
        Assert(lawGUID.IsValid, "GUID generation failed.");

        // We should not send an order, it will interfers in the law execution flow (the activated order will arrive 1 turn later)
        ActiveLaw activeLaw = doDomesticAffairs.ActivateLaw(args[0], lawGUID);
        AssertNotNull(activeLaw);
        // CanCancelLaw fills this list with the reasons a cancel would be refused; only the
        // boolean result is used here.
        List<StaticString> canNotCancelValidationReasons = new List<StaticString>();

        // A law with costs warns first; only a free law is checked for cancellability.
        if (activeLaw.LawDefinition.Costs != null && activeLaw.LawDefinition.Costs.Length > 0)
        {
            LogWarning("Activated a law that isn't free. May and WILL cause problems.");
        }
        else if(Senate.CanCancelLaw(doDomesticAffairs.Senate, activeLaw, false, ref canNotCancelValidationReasons))
        {
            LogWarning("FactionTraits activated cancellable law {0} for {1}.", activeLaw.LawDefinition.Name, empire);
        }
    }

    /// <summary>
    /// Checks only that the definition exists; ServerAddShipDesign is then given the name.
    /// </summary>
    private void ExecuteCommand_UnlockShipDesign(Empire empire, string[] args)
    {
        // UnlockShipDesign command's arguments must be 1 
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("UnlockShipDesign must have 1 argument.");
        }

        string shipDesignDefinitionName = args[0];

        IDatabase<ShipDesignDefinition> shipDesignDefinitionDatabase = Databases.GetDatabase<ShipDesignDefinition>(true);
        AssertNotNull(shipDesignDefinitionDatabase);

        ShipDesignDefinition shipDesignDefinition;
        if (!shipDesignDefinitionDatabase.TryGetValue(shipDesignDefinitionName, out shipDesignDefinition))
        {
            Data.LogError("Could not retrieve ShipDesignDefinition '{0}'", shipDesignDefinitionName);
            return;
        }

        // Don't send an order, UnlockShipDesign is a side effect of another command
        DepartmentOfDefense doDefense = empire.GetAgency<DepartmentOfDefense>();
        AssertNotNull(doDefense);
        doDefense.ServerAddShipDesign(shipDesignDefinitionName);
    }

    /// <summary>
    /// The single argument is handed to the DepartmentOfDefense as the battle action to add.
    /// </summary>
    private void ExecuteCommand_UnlockBattleAction(Empire empire, string[] args)
    {
        // UnlockBattleAction command's arguments must be 1 
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("UnlockBattleAction must have 1 argument.");
        }

        DepartmentOfDefense doDefense = empire.GetAgency<DepartmentOfDefense>();
        AssertNotNull(doDefense);
        doDefense.AddBattleAction(args[0]);
    }

    /// <summary>
    /// The hero level defaults to 1, and a given level must parse as a positive int. An unknown
    /// hero throws. Three GUIDs and the next ship model number are taken before the hero is created
    /// and recruited, and then the academy's MakeHeroUnavailable is called with the hero's name.
    /// </summary>
    private void ExecuteCommand_RecruitHero(Empire empire, string[] args)
    {
        if (empire is MinorEmpire)
        {
            Data.LogError("Command 'RecruitHero' cannot be executed on MinorEmpire#{0}", empire.Index);
            return;
        }

        // RecruitHero command's arguments must be 1 or 2
        if (args == null || args.Length < 1)
        {
            throw new ArgumentException("RecruitHero must have 1 argument.");
        }

        int level = 1;
        if (args.Length > 1)
        {
            if (!Int32.TryParse(args[1], out level))
            {
                throw new ArgumentException("Argument[1] is not an int.");
            }

            if (level <= 0)
            {
                throw new ArgumentException("HeroLevel must be > 0.");
            }
        }

        // Check that the hero actually exists.
        IDatabase<HeroDefinition> heroDefinitionDatabase = Databases.GetDatabase<HeroDefinition>(true);
        AssertNotNull(heroDefinitionDatabase);

        HeroDefinition heroDefinition;
        if (!heroDefinitionDatabase.TryGetValue(args[0], out heroDefinition))
        {
            throw new ArgumentException(string.Format("Could not find Hero definition '{0}'", args[0]));
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        AssertNotNull(gameEntityRepositoryService);

        GameEntityGUID heroGuid = gameEntityRepositoryService.GenerateGUID();
        GameEntityGUID heroFleetGuid = gameEntityRepositoryService.GenerateGUID();
        GameEntityGUID heroShipGuid = gameEntityRepositoryService.GenerateGUID();
        // Post-increment: the hero's design takes the current model number, and the counter moves
        // on.
        uint shipDesignId = ShipDesign.NextModel++;

        DepartmentOfEducation doEducation = empire.GetAgency<DepartmentOfEducation>();
        AssertNotNull(doEducation);
        Hero hero = doEducation.CreateHero(heroDefinition, heroGuid, heroFleetGuid, heroShipGuid, shipDesignId, level);

        doEducation.RecruitHero(hero, -1);

        this.Academy.MakeHeroUnavailable(heroDefinition.Name);
    }

    /// <summary>
    /// The argument is the fraction of the maximum depletion that should be used up, and the stored
    /// points are the remainder. A maximum of 100 and 0.25 give 25 needed and 75 stored. A value of
    /// 25 instead of 0.25 would store 100 - 2500 = -2400.
    /// </summary>
    private void ExecuteCommand_SetHomePlanetDepletion(Empire empire, string[] args, bool sendOrder)
    {
        // SetHomePlanetDepletion command's arguments must be 1
        if (args == null || args.Length < 1)
        {
            throw new ArgumentException("SetHomePlanetDepletion must have 1 argument.");
        }
        
        float percentage;
        if (!float.TryParse(args[0], out percentage))
        {
            throw new ArgumentException("Argument[0] is not a float.");
        }

        DepartmentOfTheInterior doInterior = empire.GetAgency<DepartmentOfTheInterior>();
        AssertNotNull(doInterior);

        Planet planet = doInterior.HomeSystemNode.GetPlanetWithTag(StarSystemNode.HomePlanetTag, false);
        if (planet == null)
        {
            LogError("Could not find HomePlanet of {0}", empire);
            return;
        }

        // Refreshed first so that DepletionMax is current before it is read.
        planet.Refresh(true);

        float maxDedepletion = planet.GetPropertyValue(SimulationProperties.Planet.DepletionMax);
        float neededDepletion = maxDedepletion * percentage;
        float basedDepletion = maxDedepletion - neededDepletion;

        if (sendOrder)
        {
            OrderSetPlanetDepletion set = new OrderSetPlanetDepletion(empire.Index, planet.GUID, basedDepletion);
            empire.PlayerControllers.Server.PostOrder(set);
        }
        else
        {
            // The planet and, when colonized, its colonized planet both get the same base value.
            planet.SetPropertyBaseValue(SimulationProperties.Planet.DepletionPoints, basedDepletion);
            planet.Refresh(true);

            if (planet.ColonizedPlanet != null)
            {
                planet.ColonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.DepletionPoints, basedDepletion);
                planet.ColonizedPlanet.Refresh(true);
            }
        }
    }

    /// <summary>
    /// Sets the home system's manpower stock to a fraction of its maximum; the direct path sets the
    /// stock outright. Empires that cannot colonize apply the same fraction to each mothership's
    /// own maximum, with no order either way.
    /// </summary>
    private void ExecuteCommand_SetHomeSystemManpowerPercentage(Empire empire, string[] args, bool sendOrder)
    {
        // SetHomeSystemManpowerPercentage command's arguments must be 1
        if (args == null || args.Length < 1)
        {
            throw new ArgumentException("SetHomeSystemManpowerPercentage must have 1 argument.");
        }
        
        float percentage;
        if (!float.TryParse(args[0], out percentage))
        {
            throw new ArgumentException("Argument[0] is not a float.");
        }

        DepartmentOfTheInterior doInterior = empire.GetAgency<DepartmentOfTheInterior>();
        AssertNotNull(doInterior);

        if (doInterior.CanColonize)
        {
            float maxSystemManpower = doInterior.HomeSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
            float neededManpower = percentage * maxSystemManpower;

            if (sendOrder)
            {
                // shortage holds the current SystemManpowerStock value, and required is the target
                // minus it. A maximum of 200, 0.5 and a stock of 30 post a transfer of 70. A stock
                // above the target gives a negative amount.
                float shortage = doInterior.HomeSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
                float required = neededManpower - shortage;
                OrderTransferLocalManpower transfer = new OrderTransferLocalManpower(doInterior.HomeSystem.GUID, required);
                empire.PlayerControllers.Server.PostOrder(transfer);
            }
            else
            {
                doInterior.HomeSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, neededManpower);
                doInterior.HomeSystem.Refresh(false);
            }
        }
        else
        {
            DepartmentOfDefense dod = empire.GetAgency<DepartmentOfDefense>();
            AssertNotNull(dod);
            AssertNotNull(dod.Fleets);
            for (int i = 0; i < dod.Fleets.Count; i++)
            {
                Fleet fleet = dod.Fleets[i];
                // Fleets without a mothership are skipped; within a mothership fleet only ships
                // that are a Mothership are set.
                if (!Mothership.FleetContainsMothership(fleet))
                {
                    continue;
                }

                for (int j = 0; j < fleet.Ships.Count; j++)
                {
                    Mothership mothership = fleet.Ships[j] as Mothership;
                    if (mothership == null)
                    {
                        continue;
                    }

                    float maxSystemManpower = mothership.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
                    mothership.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, percentage * maxSystemManpower);
                }

                // One refresh per fleet, after its motherships have been set.
                fleet.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Every ship of every fleet gets the fraction of its own maximum ship manpower and is
    /// refreshed ship by ship. There is no order path.
    /// </summary>
    private void ExecuteCommand_SetFleetsManpowerPercentage(Empire empire, string[] args)
    {
        // SetFleetsManpowerPercentage command's arguments must be 1
        if (args == null || args.Length < 1)
        {
            throw new ArgumentException("SetFleetsManpowerPercentage must have 1 argument.");
        }
        
        float percentage;
        if (!float.TryParse(args[0], out percentage))
        {
            throw new ArgumentException("Argument[0] is not a float.");
        }

        DepartmentOfDefense dod = empire.GetAgency<DepartmentOfDefense>();
        AssertNotNull(dod);
        AssertNotNull(dod.Fleets);
        for (int i = 0; i < dod.Fleets.Count; i++)
        {
            Fleet fleet = dod.Fleets[i];
            for (int j = 0; j < fleet.Ships.Count; j++)
            {
                Ship ship = fleet.Ships[j];
                float maximumShipManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
                ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, percentage * maximumShipManpower);
                ship.Refresh(false);
            }
        }
    }

    /// <summary>
    /// The single argument is handed to the DepartmentOfDefense as the play to unlock.
    /// </summary>
    private void ExecuteCommand_UnlockPlay(Empire empire, string[] args)
    {
        // UnlockPlay command's arguments must be 1 
        if (args == null || args.Length != 1)
        {
            throw new ArgumentException("UnlockPlay must have 1 argument.");
        }

        DepartmentOfDefense doDefense = empire.GetAgency<DepartmentOfDefense>();
        AssertNotNull(doDefense);
        doDefense.UnlockPlay(args[0]);
    }

    /// <summary>
    /// Arguments are a population affinity name and a count. When the home system has no colonized
    /// planets, the command does nothing apart from a warning.
    /// </summary>
    private void ExecuteCommand_AddMinorPopulation(Empire empire, string[] args, bool sendOrder)
    {
        // AddMinorPopulation command's arguments must be 2
        if (args == null || args.Length != 2)
        {
            throw new ArgumentException("AddMinorPopulation must have 2 arguments (Affinity & Count)");
        }

        int counter = 0;
        if (!Int32.TryParse(args[1], out counter))
        {
            throw new ArgumentException("AddMinorPopulation's second argument must be int");
        }

        DepartmentOfTheInterior doInterior = empire.GetAgency<DepartmentOfTheInterior>();
        AssertNotNull(doInterior);

        // Sanity checks.
        if (doInterior.HomeSystem.PlanetsColonized == null || doInterior.HomeSystem.PlanetsColonized.Count == 0)
        {
            LogWarning("MinorPopulation could not be added: No ColonizedPlanet available ({0} - {1})", empire.Name, empire.Faction.Name);
            return;
        }

        if (sendOrder)
        {
            // TransferPopulationOnSystem works for home system also.
            OrderTransferPopulationOnSystem orderTransferPopulationOnSystem = new OrderTransferPopulationOnSystem(empire.Index, doInterior.HomeSystem.GUID, args[0], counter);
            empire.PlayerControllers.Server.PostOrder(orderTransferPopulationOnSystem);
        }
        else
        {
            doInterior.TransferPopulationOnStarSystem(doInterior.HomeSystem, new TransitingPopulation(counter, args[0], true), null, false, false);
        }
    }

    /// <summary>
    /// Around the empire's starting node, reveals every non-wormhole link completely. Both end
    /// nodes of each link are raised to at least Revealed visibility and exploration. The starting
    /// node is itself an end of each link, so it is raised too. Arguments are not read.
    /// </summary>
    private void ExecuteCommand_RevealNeighbours(Empire empire, string[] args)
    {
        NodePosition empireStartingPosition = (NodePosition)this.Galaxy.StartingPositions[empire.Index];

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        AssertNotNull(positioningService);

        GameNode node = positioningService.GetGameNode(empireStartingPosition);
        AssertNotNull(node);

        for (int i = 0; i < node.Links.Count; i++)
        {
            Link link = node.Links[i];

            if (link is WormholeLink)
            {
                continue;
            }

            link.RevealCompletely(empire);

            // Visibility and exploration are raised only when below Revealed and are never
            // lowered.
            if (link.ExtremityNode1.Visibility[empire] < EntityVisibility.Layer.Revealed)
            {
                link.ExtremityNode1.Visibility.SetLayer(empire, EntityVisibility.Layer.Revealed, false);
            }
            if (link.ExtremityNode2.Visibility[empire] < EntityVisibility.Layer.Revealed)
            {
                link.ExtremityNode2.Visibility.SetLayer(empire, EntityVisibility.Layer.Revealed, false);
            }

            // explore both nodes
            if (link.ExtremityNode1.Exploration[empire] < EntityExploration.State.Revealed)
            {
                link.ExtremityNode1.Exploration.SetState(empire, EntityExploration.State.Revealed);
            }
            if (link.ExtremityNode2.Exploration[empire] < EntityExploration.State.Revealed)
            {
                link.ExtremityNode2.Exploration.SetState(empire, EntityExploration.State.Revealed);
            }
        }
    }

    /// <summary>
    /// Creates one fleet at the position and one ship per argument. Names are mapped through the
    /// affinity mapping, repeated names give several ships of that design, and population boards
    /// each ship. An empty array leaves an empty fleet, and null throws.
    /// </summary>
    private void ExecuteCommand_CreateFleetAtPosition(Empire empire, NodePosition position, string[] args)
    {
        if (args == null)
        {
            throw new NullReferenceException("Arguments");
        }

        DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
        AssertNotNull(defense);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        GameEntityGUID fleetGuid = gameEntityRepositoryService.GenerateGUID();
        Assert(fleetGuid.IsValid, "GUID generation failed.");

        Fleet fleet = defense.CreateFleet(fleetGuid, position, false, null);

        FactionAffinityMapping factionAffinityMapping = null;
        factionAffinityMapping = XmlNamedReference.GetInstanceFromXmlReference<FactionAffinityMapping>(empire.Faction.AffinityMapping, ref factionAffinityMapping);
        AssertNotNull(factionAffinityMapping);

        for (int i = 0; i < args.Length; i++)
        {
            string shipDesignName = args[i];
            // forceRefresh is true only for the last argument, and CreateShipInGarrison receives
            // its negation, so only the last ship triggers a refresh.
            bool forceRefresh = i == (args.Length - 1);
            string realShipDesignName;
            if (factionAffinityMapping.AbstractToShipDesignDictionary.TryGetValue(shipDesignName, out realShipDesignName) == false)
            {
                realShipDesignName = shipDesignName;
            }

            ShipDesign shipDesign = defense.ServerAddShipDesign(realShipDesignName);

            GameEntityGUID shipGuid = gameEntityRepositoryService.GenerateGUID();
            Ship ship = defense.CreateShipInGarrison(shipGuid, shipDesign, fleet, !forceRefresh);
            defense.BoardPopulationOnShip(ship, fleet);
        }
    }

    /// <summary>
    /// Fills empire manpower up to the empire's maximum manpower stock, either by order or by a
    /// direct transfer whose failure is logged. Arguments are not read.
    /// </summary>
    private void ExecuteCommand_RefillEmpireManpowerAfterColonizingHomeSystem(Empire empire, string[] args, bool sendOrder)
    {
        DepartmentOfTheTreasury doTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        AssertNotNull(doTreasury);

        if (sendOrder)
        {
            // The amount is read from MaximumEmpireManpowerStock at the moment the command runs.
            OrderTransferResource orderTransferResource = new OrderTransferResource(empire.Index, DepartmentOfTheTreasury.Resources.EmpireManpower, empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock));
            empire.PlayerControllers.Server.PostOrder(orderTransferResource);
        }
        else
        {
            if (!doTreasury.TryTransferResources(empire, DepartmentOfTheTreasury.Resources.EmpireManpower, empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock)))
            {
                LogError("Could not transfer {0} manpower on {1}", empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock), empire);
            }
        }
    }

    #endregion
}
