/*
 * Writes, lists, loads and deletes save archives. Saving serializes a fresh descriptor into a
 * pooled stream of an archive job, then lets the game and the AI add their entries. Reading goes
 * through TryGetSaveFile, which finds an entry and sniffs its format. RetrieveGameSaveDescriptor
 * uses it for the listing and for quick load. The current descriptor links later saves of the same
 * game, and LoadGame hands a descriptor to the lobby state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Session;

/// <summary>
/// The game's saves: each is an archive in the save folder holding the save's descriptor beside the
/// entries that the game, its ancillaries and the AI write; the save list reads back the descriptors.
/// </summary>
public class SerializationManager : Cyrotor.Unity.Serialization.SerializationManager, IGameSerializationService
{
	/// <summary>
	/// The archive entry of the save's descriptor, without the extension.
	/// </summary>
	public const string GameSaveDescriptorFileName = "GameSaveDescriptor";

	/// <summary>
	/// A bare name: SaveGame joins it to the save or temporary folder.
	/// </summary>
	private const string AutoSaveFileName = "AutoSave";

	/// <summary>
	/// Quick save and quick load both build the same full path from this name in the current save
	/// folder.
	/// </summary>
	private const string QuickSaveFileName = "QuickSave";

	/// <summary>
	/// The job used by each save takes its entry streams from this single pool.
	/// </summary>
	private readonly MemoryStreamPool memoryStreamPool = new MemoryStreamPool();

	public SerializationManager()
	{
		// New saves are always written as XML, while reading also accepts binary entries.
		this.SaveFileFormat = SerializationFormat.Xml;
	}

	public GameSaveDescriptor GameSaveDescriptor { get; set; }

	public string SaveFileExtension
	{
		get { return ".sav"; }
	}

	public SerializationFormat SaveFileFormat { get; private set; }

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		Services.AddService<IGameSerializationService>(this);
	}

	public Serializer CreateSerializer(MemoryStream stream, Serializer.SerializationMode mode, SerializationFormat format)
	{
		if (format == SerializationFormat.Binary)
		{
			return new BinarySerializer(stream, mode, new BinarySerializer.Settings(false));
		}
		// Any format other than Binary gets the XML serializer, with "Root" as its root element.
		return new Cyrotor.Serialization.XmlSerializer(stream, mode, new Cyrotor.Serialization.XmlSerializer.Settings("Root"));
	}

	/// <summary>
	/// The entry is named after the file with the save extension; its format is read from its first
	/// byte, an XML entry beginning with its markup (or a byte order mark).
	/// </summary>
	public bool TryGetSaveFile(Archive archive, string fileName, out MemoryStream stream, out SerializationFormat format)
	{
		// The format is preset so the out value is defined even when the entry is missing.
		format = this.SaveFileFormat;
		if (!archive.TryGet(fileName + this.SaveFileExtension, out stream))
		{
			return false;
		}
		// An empty entry yields -1 and is read as binary. 0xEF is the first byte of a UTF-8 byte
		// order mark. An entry starting with "<?xml" is read as XML.
		int firstByte = stream.Length > 0 ? stream.GetBuffer()[0] : -1;
		format = (firstByte == '<' || firstByte == 0xEF) ? SerializationFormat.Xml : SerializationFormat.Binary;
		return true;
	}

	public IEnumerable<GameSaveDescriptor> GetAllGameSaveDescriptors(bool manualSavesOnly)
	{
		// Descriptors from every save directory are joined lazily, so an archive is opened only
		// when the enumeration reaches it.
		return EndlessSpace2Application.GetGameSaveDirectories().SelectMany(path => this.GetGameSaveDescriptors(path, manualSavesOnly));
	}

	/// <summary>
	/// The saves of one folder, not of its subfolders: the cloud folder lies inside the local one.
	/// </summary>
	public IEnumerable<GameSaveDescriptor> GetGameSaveDescriptors(string path, bool manualSavesOnly)
	{
		if (!Directory.Exists(path))
		{
			yield break;
		}
		foreach (string fileName in Directory.GetFiles(path, "*" + this.SaveFileExtension, SearchOption.TopDirectoryOnly))
		{
			GameSaveDescriptor gameSaveDescriptor = this.RetrieveGameSaveDescriptor(fileName);
			// With manualSavesOnly, only Default saves are kept; autosaves and quick saves are
			// skipped.
			if (gameSaveDescriptor != null && (!manualSavesOnly || gameSaveDescriptor.Type == GameSaveDescriptor.SaveType.Default))
			{
				yield return gameSaveDescriptor;
			}
		}
	}

	/// <summary>
	/// Null when the file is not a save or holds no descriptor.
	/// </summary>
	public GameSaveDescriptor RetrieveGameSaveDescriptor(string archiveFilePath)
	{
		try
		{
			// Any failure, such as a file that is not an archive or a bad entry, is caught below
			// and gives null.
			using (Archive archive = Archive.Open(archiveFilePath, ArchiveMode.ReadOnly))
			{
				MemoryStream stream;
				SerializationFormat format;
				if (!this.TryGetSaveFile(archive, GameSaveDescriptorFileName, out stream, out format))
				{
					return null;
				}
				using (stream)
				using (Serializer serializer = this.CreateSerializer(stream, Serializer.SerializationMode.Read, format))
				{
					GameSaveDescriptor gameSaveDescriptor = serializer.SerializeElement<GameSaveDescriptor>(GameSaveDescriptorFileName, (GameSaveDescriptor)null);
					// The path is set to where the archive was actually found, so DeleteSave and
					// loading act on this file.
					gameSaveDescriptor.SourceFileName = archiveFilePath;
					return gameSaveDescriptor;
				}
			}
		}
		catch (Exception exception)
		{
			Cyrotor.Diagnostics.LogWarning("The file '{0}' is not a readable save: {1}", archiveFilePath, exception.Message);
			return null;
		}
	}

	public string BuildSaveFilePath(string saveTitle, bool withExtension = true)
	{
		// For example, "QuickSave" becomes QuickSave.sav in the current save folder; the title is
		// used as given.
		return System.IO.Path.Combine(EndlessSpace2Application.CurrentGameSaveDirectory, saveTitle) + (withExtension ? this.SaveFileExtension : string.Empty);
	}

	public void DeleteSave(GameSaveDescriptor gameSaveDescriptor)
	{
		// A null descriptor or a missing file is ignored.
		if (gameSaveDescriptor != null && File.Exists(gameSaveDescriptor.SourceFileName))
		{
			File.Delete(gameSaveDescriptor.SourceFileName);
		}
	}

	/// <summary>
	/// The number of the next "name n" save in the folder: the lowest from 1 up to the player's maximum
	/// of autosaves that is not taken, else the oldest one's, which the new save replaces.
	/// </summary>
	public int ProcessIncremental(string path, string fileNameWithoutExtension)
	{
		IGameplayOptionsService gameplayOptionsService = Services.GetService<IGameplayOptionsService>();
		// Without the options service the maximum is 5, and a zero or negative setting becomes 1.
		int maximum = Math.Max(1, gameplayOptionsService != null ? gameplayOptionsService.AutosavesMax : 5);
		int oldest = 1;
		DateTime oldestTime = DateTime.MaxValue;
		// With a maximum of 3 where "AutoSave 1" and "AutoSave 2" exist, the result is 3. When all
		// three exist, the result is the one with the earliest write time.
		for (int index = 1; index <= maximum; index++)
		{
			string fileName = System.IO.Path.Combine(path, string.Format("{0} {1}{2}", fileNameWithoutExtension, index, this.SaveFileExtension));
			if (!File.Exists(fileName))
			{
				return index;
			}
			DateTime time = File.GetLastWriteTimeUtc(fileName);
			// The comparison is strict, so equal write times keep the lower number.
			if (time < oldestTime)
			{
				oldest = index;
				oldestTime = time;
			}
		}
		return oldest;
	}

	/// <summary>
	/// The saved game is opened in the lobby, which launches it; a client in a game leaves it first
	/// and its release opens the save.
	/// </summary>
	public void LoadGame(GameSaveDescriptor gameSaveDescriptor)
	{
		ISessionService sessionService = Services.GetService<ISessionService>();
		Session session = sessionService != null ? sessionService.Session as Session : null;
		GameClient gameClient = session != null ? session.GameClient as GameClient : null;
		// A client that is already disconnecting is not asked again, and the lobby state change is
		// posted directly.
		if (gameClient != null && !gameClient.Disconnecting)
		{
			gameClient.Disconnect(GameDisconnectionReason.ClientLoadSave, 0, gameSaveDescriptor, null);
			return;
		}
		// The reload is counted on the very descriptor object that is handed to the lobby state.
		gameSaveDescriptor.Reloads++;
		Services.GetService<IRuntimeService>().Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_Lobby), gameSaveDescriptor);
	}

	public void QuickLoadGame()
	{
		GameSaveDescriptor gameSaveDescriptor = this.RetrieveGameSaveDescriptor(this.BuildSaveFilePath(QuickSaveFileName, true));
		// A missing or unreadable quick save makes this a no-op.
		if (gameSaveDescriptor != null)
		{
			this.LoadGame(gameSaveDescriptor);
		}
	}

	public void QuickSaveGame(Action<string> onCompletion = null, Action<Exception> exceptionHandler = null)
	{
		// The title is passed as a "%" localization key, not as resolved text. The full path makes
		// Path.Combine in SaveGame ignore the folder.
		this.SaveGame("%QuickSaveFileName", this.BuildSaveFilePath(QuickSaveFileName, true), GameSaveOptions.QuickSave, onCompletion, exceptionHandler);
	}

	public void AutoSaveGame(Action<string> onCompletion = null, Action<Exception> exceptionHandler = null)
	{
		this.SaveGame("%AutoSaveFileName", AutoSaveFileName, GameSaveOptions.AutoSave, onCompletion, exceptionHandler);
	}

	/// <summary>
	/// The file name is taken in the save folder (the temporary one with SaveInTempFolder) unless it is
	/// a full path, gets the save extension, and an incremental save numbers it. The archive job
	/// writes the file once the descriptor, the game and the AI have each given their entries; the
	/// written save then becomes the current one.
	/// </summary>
	public void SaveGame(string saveTitle, string fileName, GameSaveOptions gameSaveOptions = GameSaveOptions.None, Action<string> onCompletion = null, Action<Exception> exceptionHandler = null)
	{
		try
		{
			Game game = Game.GetGame();
			if (game == null)
			{
				// Like any failure below, this reaches exceptionHandler, or propagates when no
				// handler is given.
				throw new InvalidOperationException("There is no game to save.");
			}
			string directory = (gameSaveOptions & GameSaveOptions.SaveInTempFolder) != 0 ? Cyrotor.Unity.Framework.Application.TempDirectory : EndlessSpace2Application.CurrentGameSaveDirectory;
			if ((gameSaveOptions & GameSaveOptions.Incremental) != 0)
			{
				// For example, "AutoSave" with ProcessIncremental returning 2 becomes "AutoSave
				// 2"; the number is computed in the same folder the file goes to.
				fileName = string.Format("{0} {1}", fileName, this.ProcessIncremental(directory, fileName));
			}
			string filePath = System.IO.Path.Combine(directory, fileName);
			// The suffix test ignores case, so "Mine.SAV" is kept as it is, while "Mine" becomes
			// "Mine.sav".
			if (!filePath.EndsWith(this.SaveFileExtension, StringComparison.OrdinalIgnoreCase))
			{
				filePath += this.SaveFileExtension;
			}
			// The folder is created even for full paths outside the save folder.
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));

			GameSaveDescriptor gameSaveDescriptor = this.CreateGameSaveDescriptor(saveTitle, gameSaveOptions, game);
			gameSaveDescriptor.SourceFileName = filePath;
			ArchiveJob archiveJob = new ArchiveJob(filePath, this.memoryStreamPool, delegate(string path)
			{
				// The current descriptor is replaced only inside the job's completion callback, so
				// it changes when the job reports the file written.
				this.GameSaveDescriptor = gameSaveDescriptor;
				if (onCompletion != null)
				{
					onCompletion(path);
				}
			}, exceptionHandler);

			if (Gui.GuiGameWindowServiceAvailable)
			{
				Gui.GuiGameWindowService.IsSaving = true;
			}
			MemoryStream stream = archiveJob.GetStream();
			// The serializer is disposed before the stream is handed to the job, so all of its
			// output is in the stream.
			using (Serializer serializer = this.CreateSerializer(stream, Serializer.SerializationMode.Write, this.SaveFileFormat))
			{
				serializer.SerializeElement<GameSaveDescriptor>(GameSaveDescriptorFileName, gameSaveDescriptor);
			}
			archiveJob.AddOperation(GameSaveDescriptorFileName + this.SaveFileExtension, stream);
			// Marks the descriptor provider as done; together with the game and AI marks, this
			// lets the job write the file.
			archiveJob.UpdateProcessedProviders(ArchiveJob.DataProviders.Descriptor);
			game.SaveGame(archiveJob);
			IAIService aiService = Services.GetService<IAIService>();
			if (aiService != null && (gameSaveOptions & GameSaveOptions.IgnoreAI) == 0)
			{
				aiService.SaveInArchiveAsync(archiveJob);
			}
			else
			{
				// Without an AI service, or with IgnoreAI, the AI is marked done at once, so the
				// job does not wait for it.
				archiveJob.UpdateProcessedProviders(ArchiveJob.DataProviders.AI);
			}
		}
		catch (Exception exception)
		{
			if (exceptionHandler == null)
			{
				throw;
			}
			exceptionHandler(exception);
		}
	}

	private GameSaveDescriptor CreateGameSaveDescriptor(string saveTitle, GameSaveOptions gameSaveOptions, Game game)
	{
		GameSaveDescriptor gameSaveDescriptor = new GameSaveDescriptor();
		gameSaveDescriptor.Title = saveTitle;
		// AutoSave is tested against its full flag value first, so options carrying both flags
		// give AutoSave. Otherwise any QuickSave bit gives QuickSave, and anything else gives
		// Default.
		gameSaveDescriptor.Type = (gameSaveOptions & GameSaveOptions.AutoSave) == GameSaveOptions.AutoSave ? GameSaveDescriptor.SaveType.AutoSave : ((gameSaveOptions & GameSaveOptions.QuickSave) != 0 ? GameSaveDescriptor.SaveType.QuickSave : GameSaveDescriptor.SaveType.Default);
		gameSaveDescriptor.Closed = (gameSaveOptions & GameSaveOptions.Closed) != 0;
		gameSaveDescriptor.DateTime = DateTime.Now;
		gameSaveDescriptor.Turn = game.Turn;
		gameSaveDescriptor.Version = Cyrotor.Unity.Framework.Application.Version;
		gameSaveDescriptor.EnableModdingTools = Cyrotor.Unity.Framework.Application.Preferences.EnableModdingTools;
		// The save counts as being on the cloud when the current save folder is the cloud folder.
		gameSaveDescriptor.IsOnCloud = EndlessSpace2Application.CurrentGameSaveDirectory == EndlessSpace2Application.CloudGameSaveDirectory;
		// The saves of one game share its identifier and count its reloads.
		gameSaveDescriptor.GUID = this.GameSaveDescriptor != null ? this.GameSaveDescriptor.GUID : Guid.NewGuid();
		gameSaveDescriptor.Reloads = this.GameSaveDescriptor != null ? this.GameSaveDescriptor.Reloads : 0;
		IRuntimeService runtimeService = Services.GetService<IRuntimeService>();
		// Records the names of the runtime modules that affect gameplay, computed with the vanilla
		// module's name.
		gameSaveDescriptor.RuntimeModules = runtimeService.Runtime.GetGameplayAffectingRuntimeModulesName(runtimeService.VanillaModuleName);
		ISessionService sessionService = Services.GetService<ISessionService>();
		// Session details are recorded only when the session service holds a Session.
		if (sessionService != null && sessionService.Session is Session)
		{
			gameSaveDescriptor.GameSaveSessionDescriptor.InitializeFrom((Session)sessionService.Session);
		}
		return gameSaveDescriptor;
	}
}
