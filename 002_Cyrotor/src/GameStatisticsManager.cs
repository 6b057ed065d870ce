/*
 * Records game statistics into a tree of Snapshot objects over each game's lifetime, and stores
 * end-game summaries as binary files. BindServices waits for IGameService, subscribes to its
 * GameChange event, creates the interpreter context and registers this instance. A Create change
 * starts a new root recording, while Destroy and Release move the current recording into the
 * previous slot. FillEmpireSnapshot evaluates every definition tagged "Empire" against an empire's
 * simulation object and writes the results into a given snapshot. The active recording is saved
 * and restored with the game through SerializeElements, and a flag set on reading stops the
 * following Create from replacing the loaded recording.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class GameStatisticsManager : Manager, IGameStatisticsManagementService, ISerializable
{
    /// <summary>
    /// Format for per-turn child names: TakeSnapshot(int) with turn 12 asks for "Turn #12".
    /// </summary>
    public static readonly string TurnSnapshotId = "Turn #{0}";
    private static readonly StaticString EmpireTag = "Empire";
    /// <summary>
    /// Set when a save is read; the next StartRecord consumes and clears it.
    /// </summary>
    private bool gameStatsLoaded = false;
    private InterpreterContext interpreterContext = null;
    private StaticString empireInterpreterKey = new StaticString("Empire");
    private List<GameStatisticDefinition> empireStatDefinitions;

    public GameStatisticsManager()
    {
    }

    public bool IsRecording
    {
        get { return ActiveGameStatisticsRecording != null; }
    }

    public Snapshot ActiveGameStatisticsRecording { get; private set; }

    /// <summary>
    /// Returns the recording in progress, otherwise the last one stopped or replaced, or null when
    /// no game has recorded yet.
    /// </summary>
    public Snapshot Snapshot
    {
        get
        {
            if (ActiveGameStatisticsRecording != null)
            {
                return ActiveGameStatisticsRecording;
            }
            return PreviousGameStatisticsRecording;
        }
    }

    public List<GameStatisticDefinition> EmpireStatDefinitions
    {
        get { return empireStatDefinitions; }
    }

    protected IGameService GameService { get; private set; }

    private Snapshot PreviousGameStatisticsRecording { get; set; }

    /// <summary>
    /// Children are keyed by name, so asking again for an existing name returns that same child,
    /// and repeated calls for one turn write into one node.
    /// </summary>
    public Snapshot TakeSnapshot(string name)
    {
        if (!IsRecording)
        {
            Diagnostics.LogError("Game statistics manager is not recording at the moment.");
            return null;
        }
        return ActiveGameStatisticsRecording.TakeSnapshot(name);
    }

    public Snapshot TakeSnapshot(int turn)
    {
        return TakeSnapshot(string.Format(TurnSnapshotId, turn));
    }

    /// <summary>
    /// Writes nothing until BindServices has created interpreterContext. The empire is registered
    /// under the "Empire" key only for the loop and unregistered afterwards. Definitions whose
    /// TryGetValue fails are skipped. With Accumulate, each value is added to what root already
    /// holds under that name.
    /// </summary>
    public void FillEmpireSnapshot(Snapshot root, MajorEmpire empire, Snapshot.WriteMode writeMode = global::Snapshot.WriteMode.Overwrite)
    {
        Game.AssertNotNull(root);
        Game.AssertNotNull(empire);
        if (interpreterContext != null)
        {
            // The list is built on first use and cached. If the database was absent then, it stays
            // an empty list and is not rebuilt.
            BuildEmpireRelatedStatsListIfNeeded();
            interpreterContext.Register(empireInterpreterKey, empire.SimulationObject);
            for (int i = 0; i < empireStatDefinitions.Count; i++)
            {
                GameStatisticDefinition stat = empireStatDefinitions[i];
                float value;
                if (stat.TryGetValue(interpreterContext, out value))
                {
                    root.Write(stat.Name, value, writeMode);
                }
            }
            interpreterContext.Unregister(empireInterpreterKey);
        }
    }

    public void SaveEndGameSummary(EndGameSummary endGameSummary)
    {
        // The summary name becomes the file name and ChangeExtension forces ".bin", so a name
        // "Summary" gives "Summary.bin". FileMode.Create replaces any file with the same name.
        string endGameSummaryDirectory = EndlessSpace2Application.CloudEndGameSummaryDirectory;
        if (!Directory.Exists(endGameSummaryDirectory))
        {
            Directory.CreateDirectory(endGameSummaryDirectory);
        }
        string filePath = System.IO.Path.Combine(endGameSummaryDirectory, endGameSummary.Name);
        filePath = System.IO.Path.ChangeExtension(filePath, ".bin");
        using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
        {
            using (Serializer serializer = new BinarySerializer(stream, Serializer.SerializationMode.Write, new BinarySerializer.Settings(false)))
            {
                serializer.SerializeElement<EndGameSummary>("EndGameSummary", endGameSummary, SerializationOption.Auto);
            }
        }
        // The GUI list is updated only after the file has been written; an exception while writing
        // skips this step.
        Gui.GuiWrapperProviderService.AddGuiEndGameSummary(endGameSummary);
    }

    public void DeleteEndGameSummary(EndGameSummary endGameSummary)
    {
        string endGameSummaryDirectory = EndlessSpace2Application.CloudEndGameSummaryDirectory;
        string filePath = System.IO.Path.Combine(endGameSummaryDirectory, endGameSummary.Name);
        filePath = System.IO.Path.ChangeExtension(filePath, ".bin");
        // A missing file is not an error for File.Delete; it throws only for problems such as a
        // missing directory.
        File.Delete(filePath);
        Gui.GuiWrapperProviderService.RemoveGuiEndGameSummary(endGameSummary);
    }

    /// <summary>
    /// Lazy iterator: the directory is listed when enumeration starts, and each file is opened and
    /// read only as the caller advances. Each stream stays open until the caller moves past its
    /// summary. A file that fails to deserialize throws out of the enumeration.
    /// </summary>
    public IEnumerable<EndGameSummary> GetEndGameSummaries()
    {
        string endGameSummaryDirectory = EndlessSpace2Application.CloudEndGameSummaryDirectory;
        if (!Directory.Exists(endGameSummaryDirectory))
        {
            yield break;
        }
        List<string> fileNames = new List<string>();
        fileNames.AddRange(Directory.GetFiles(endGameSummaryDirectory, "*.bin"));

        for (int i = 0; i < fileNames.Count; i++)
        {
            string fileName = fileNames[i];
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                using (Serializer serializer = new BinarySerializer(stream, Serializer.SerializationMode.Read, new BinarySerializer.Settings(false)))
                {
                    EndGameSummary endGameSummary = null;
                    endGameSummary = serializer.SerializeElement<EndGameSummary>("EndGameSummary", endGameSummary);
                    yield return endGameSummary;
                }
            }
        }
    }

    /// <summary>
    /// No attributes are written; reading only marks that saved statistics were loaded.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            gameStatsLoaded = true;
        }
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            gameStatsLoaded = true;
        }
        // In write mode this saves the active recording; in read mode it replaces it with the
        // loaded one.
        ActiveGameStatisticsRecording = serializer.SerializeElement<Snapshot>("ActiveGameStatisticsRecording", ActiveGameStatisticsRecording);
    }

    private void BuildEmpireRelatedStatsListIfNeeded()
    {
        if (empireStatDefinitions == null)
        {
            empireStatDefinitions = new List<GameStatisticDefinition>();
            BuildStatsList(EmpireTag, empireStatDefinitions);
        }
    }

    /// <summary>
    /// Appends every definition whose Tags contain the tag. With no database, it logs a warning and
    /// leaves result unchanged.
    /// </summary>
    private void BuildStatsList(StaticString tag, List<GameStatisticDefinition> result)
    {
        var database = Databases.GetDatabase<GameStatisticDefinition>(false);
        if (database == null)
        {
            Game.LogWarning("No GameStatisticDefinition database found...");
            return;
        }
        foreach (GameStatisticDefinition definition in database.GetValues())
        {
            if (definition.Tags.Contains(tag))
            {
                result.Add(definition);
            }
        }
    }

    public override IEnumerator BindServices()
    {
        yield return base.BindServices();
        // The game service is bound only if the base binding reported no error. The interpreter
        // context and service registration below happen either way.
        if (base.LastError == Error.None)
        {
            base.SetLastError(Error.None, "Waiting for service dependencies...");
            yield return base.BindService<IGameService>(delegate (IGameService service)
            {
                GameService = service;
            });
        }
        if (GameService != null)
        {
            GameService.GameChange += new EventHandler<GameChangeEventArgs>(GameService_GameChange);
        }
        interpreterContext = new InterpreterContext();
        Services.AddService<IGameStatisticsManagementService>(this);
    }

    protected override void Releasing()
    {
        if (GameService != null)
        {
            // A new delegate instance unsubscribes the earlier one because delegate equality
            // compares target and method.
            GameService.GameChange -= new EventHandler<GameChangeEventArgs>(GameService_GameChange);
            GameService = null;
        }
        base.Releasing();
    }

    /// <summary>
    /// Any other action is ignored.
    /// </summary>
    private void GameService_GameChange(object sender, GameChangeEventArgs e)
    {
        switch (e.Action)
        {
            case GameChangeAction.Create:
                this.StartRecord(e.Game);
                break;
            case GameChangeAction.Destroy:
            case GameChangeAction.Release:
                this.StopRecord(e.Game);
                break;
        }
    }

    private void StartRecord(IGame game)
    {
        // A Create that follows loading a save keeps the loaded recording and clears the flag, so
        // the next Create starts fresh.
        if (gameStatsLoaded)
        {
            gameStatsLoaded = false;
            return;
        }
        // The unfinished recording moves to the previous slot, so Snapshot can still return it
        // until a new one replaces it.
        if (ActiveGameStatisticsRecording != null)
        {
            PreviousGameStatisticsRecording = ActiveGameStatisticsRecording;
            ActiveGameStatisticsRecording = null;
        }
        string statrecordingName = string.Format("GameStatisticsRecording #{0}", DateTime.Now.ToString("yyyy\\'MM\\'dd @HHmm\\'ss\\'\\'"));
        ActiveGameStatisticsRecording = new Snapshot(statrecordingName);
    }

    private void StopRecord(IGame game)
    {
        if (ActiveGameStatisticsRecording != null)
        {
            PreviousGameStatisticsRecording = ActiveGameStatisticsRecording;
            ActiveGameStatisticsRecording = null;
        }
    }
}
