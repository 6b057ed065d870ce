/*
 * Editor component that owns a list of encounter arena definitions and one EncounterArenaBuilder
 * child for each, and keeps one of them selected. Selecting an arena hands its camera shots and
 * trajectory builders to the assigned DirectorController, after releasing the previous arena's
 * shots. Arenas come either from OnNewArena, which builds an empty definition with one playbook
 * per group, or from OpenFile, which clears everything and reads a Datatable XML list. SaveFile
 * writes the definition list back in that same form. Both file operations record the path and file
 * name only when they succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Math;
using UnityEngine;

public class EncounterArenaManager : MonoBehaviour
{
	public static float BattleScale = 20f;

	public static double BattleDuration = 34.1;

	public static double[] PhaseDurations = new double[] { 20d, 10.3, 3.8, 3d, 10d };

	public GUISkin Skin;

	[UnityEngine.SerializeField]
	private GalaxyEncounterArena galaxyEncounterArena;

	[UnityEngine.SerializeField]
	private DirectorController directorController;

	/// <summary>
	/// OnNewArena adds a definition here in the same step that adds its builder to ArenaBuilders,
	/// and SaveFile serializes this list as it stands.
	/// </summary>
	private List<EncounterArenaDefinition> availableArenaDefinitions;

	[UnityEngine.SerializeField]
	private string arenaName = "ArenaTest";

	[UnityEngine.SerializeField]
	private int groupsCount = 2;

	/// <summary>
	/// Set only after a successful save or open; ReleaseArenas clears both fields.
	/// </summary>
	private string fileName = string.Empty;

	private string filePath = "Public/Simulation/Battles";

	public DirectorController DirectorController
	{
		get
		{
			return this.directorController;
		}
	}

	public GalaxyEncounterArena GalaxyEncounterArena
	{
		get
		{
			return this.galaxyEncounterArena;
		}
	}

	public List<EncounterArenaBuilder> ArenaBuilders { get; private set; }

	public EncounterArenaBuilder CurrentArenaBuilder { get; private set; }

	public bool IsTimerLocked
	{
		get
		{
			return !(this.directorController == null) && this.directorController.IsTimerLocked;
		}
	}

	public double CursorCurrentTime
	{
		get
		{
			if (this.directorController != null)
			{
				return this.directorController.CursorCurrentTime;
			}
			return 0.0;
		}
	}

	public void OnOpenFile()
	{
	}

	public void OnSaveArena()
	{
	}

	private void Awake()
	{
		this.availableArenaDefinitions = new List<EncounterArenaDefinition>();
		this.ArenaBuilders = new List<EncounterArenaBuilder>();
		// Gives the director a reference back to this manager.
		if (this.directorController != null)
		{
			this.directorController.ArenaManager = this;
		}
	}

	private void Start()
	{
		base.StartCoroutine(this.galaxyEncounterArena.Ignite(null, null));
	}

	private void OnNewArena()
	{
		// Needs a non-empty name and at least two groups; otherwise nothing is created and the
		// selection is unchanged.
		if (!string.IsNullOrEmpty(this.arenaName) && this.groupsCount >= 2)
		{
			EncounterArenaDefinition definition = this.CreateEncounterArenaDefinition();
			EncounterArenaBuilder encounterArenaBuilder = this.CreateEncounterArenaBuilder(definition);
			if (encounterArenaBuilder != null)
			{
				// The definition and builder are registered only when the builder exists, and the
				// new arena then becomes the current one.
				this.availableArenaDefinitions.Add(definition);
				this.ArenaBuilders.Add(encounterArenaBuilder);
				this.SelectArena(encounterArenaBuilder);
			}
		}
	}

	private void DestroyArena(EncounterArenaBuilder arenaBuilder)
	{
		UnityEngine.Object.Destroy(arenaBuilder.gameObject);
	}

	private EncounterArenaDefinition CreateEncounterArenaDefinition()
	{
		EncounterArenaDefinition encounterArenaDefinition = new EncounterArenaDefinition();
		// The name appends the current definition count, so ArenaTest with two arenas already
		// present becomes ArenaTest2.
		encounterArenaDefinition.XmlSerializableName = this.arenaName + this.availableArenaDefinitions.Count;
		encounterArenaDefinition.GroupsCount = this.groupsCount;
		// One playbook per group, each tagged with its index from 0 to groupsCount - 1.
		encounterArenaDefinition.GroupPlaybooks = new EncounterPlaybookDefinition[this.groupsCount];
		for (int i = 0; i < this.groupsCount; i++)
		{
			encounterArenaDefinition.GroupPlaybooks[i] = new EncounterPlaybookDefinition();
			encounterArenaDefinition.GroupPlaybooks[i].GroupIndex = i;
		}
		// Starts with an empty shot list because SelectArena hands this list to the director.
		encounterArenaDefinition.Shots = new List<CameraShotDefinition>();
		return encounterArenaDefinition;
	}

	private EncounterArenaBuilder CreateEncounterArenaBuilder(EncounterArenaDefinition arenaDefinition)
	{
		GameObject gameObject = new GameObject(arenaDefinition.Name);
		if (gameObject == null)
		{
			return null;
		}
		gameObject.transform.parent = base.transform;
		EncounterArenaBuilder encounterArenaBuilder = gameObject.AddComponent<EncounterArenaBuilder>();
		if (encounterArenaBuilder != null)
		{
			encounterArenaBuilder.SetDefinition(arenaDefinition);
		}
		return encounterArenaBuilder;
	}

	private void SaveFile(string saveFilePath)
	{
		if (string.IsNullOrEmpty(saveFilePath))
		{
			throw new ArgumentException("save file path must be valid.", "saveFilePath");
		}
		// The root element Datatable matches the one OpenFile reads, so saved files can be
		// reopened.
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<EncounterArenaDefinition>), new XmlRootAttribute("Datatable"));
		// Passing false overwrites an existing file instead of appending to it.
		using (StreamWriter streamWriter = new StreamWriter(saveFilePath, false))
		{
			xmlSerializer.Serialize(streamWriter, this.availableArenaDefinitions);
		}
		// If serialization throws, these lines are skipped and the previous path is kept.
		this.filePath = saveFilePath;
		this.fileName = Path.GetFileName(this.filePath);
	}

	private void ReleaseArenas()
	{
		this.fileName = string.Empty;
		this.filePath = string.Empty;
		// Unity defers Destroy to the end of the frame, so these builders still exist until then
		// even though the list is cleared below.
		for (int i = 0; i < this.ArenaBuilders.Count; i++)
		{
			this.DestroyArena(this.ArenaBuilders[i]);
		}
		this.ArenaBuilders.Clear();
		this.availableArenaDefinitions.Clear();
		// Selecting null releases the director's shots if an arena was current and leaves nothing
		// selected.
		this.SelectArena(null);
	}

	private void SelectArena(EncounterArenaBuilder arenaBuilder)
	{
		// The old arena's shots are released before the new arena's shots are added. When nothing
		// was selected before, no release happens.
		if (this.directorController != null && this.CurrentArenaBuilder != null)
		{
			this.directorController.ReleaseShots();
		}
		this.CurrentArenaBuilder = arenaBuilder;
		if (this.directorController != null && this.CurrentArenaBuilder != null)
		{
			this.directorController.AddShotDefinitions(this.CurrentArenaBuilder.EncounterArenaDefinition.Shots);
			// Trajectories are handed on only when the director has a realization event
			// controller.
			if (this.directorController.RealizationEventController != null)
			{
				this.directorController.RealizationEventController.SetTrajectories(this.CurrentArenaBuilder.TrajectoryBuilders);
			}
		}
	}

	private void OpenFile(string openFilePath)
	{
		if (string.IsNullOrEmpty(openFilePath))
		{
			throw new ArgumentException("open file path must be valid.", "openFilePath");
		}
		// Existing arenas are released before reading, so a failed open does not bring back the
		// previous arenas.
		this.ReleaseArenas();
		try
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<EncounterArenaDefinition>), new XmlRootAttribute("Datatable"));
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			// DTD processing is prohibited and no resolver is set, so the reader does not fetch
			// external resources.
			xmlReaderSettings.ProhibitDtd = true;
			xmlReaderSettings.XmlResolver = null;
			using (StreamReader streamReader = new StreamReader(openFilePath, false))
			using (XmlReader xmlReader = XmlReader.Create(streamReader, xmlReaderSettings))
			{
				List<EncounterArenaDefinition> list = xmlSerializer.Deserialize(xmlReader) as List<EncounterArenaDefinition>;
				// If the result is not a list, the cast gives null and AddRange throws; the catch
				// below logs that failure.
				this.availableArenaDefinitions.AddRange(list);
				for (int i = 0; i < this.availableArenaDefinitions.Count; i++)
				{
					EncounterArenaDefinition encounterArenaDefinition = this.availableArenaDefinitions[i];
					// PostDeserialization runs on each definition before its builder is created
					// from it.
					encounterArenaDefinition.PostDeserialization();
					EncounterArenaBuilder encounterArenaBuilder = this.CreateEncounterArenaBuilder(encounterArenaDefinition);
					if (encounterArenaBuilder != null)
					{
						this.ArenaBuilders.Add(encounterArenaBuilder);
					}
				}
				// The first loaded arena becomes current; an empty file leaves nothing selected.
				if (this.ArenaBuilders.Count > 0)
				{
					this.SelectArena(this.ArenaBuilders[0]);
				}
				else
				{
					this.SelectArena(null);
				}
			}
		}
		catch (Exception ex)
		{
			// Errors are logged and not rethrown, and the early return leaves the path and file
			// name empty, as ReleaseArenas set them.
			Diagnostics.LogError("Can't open the file {0}.\nException thrown {1}\n{2}", new object[]
			{
				openFilePath,
				ex.Message,
				ex.StackTrace
			});
			return;
		}
		this.filePath = openFilePath;
		this.fileName = Path.GetFileName(this.filePath);
	}
}
