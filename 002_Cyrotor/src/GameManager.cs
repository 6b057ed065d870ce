using System.Collections;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

/// <summary>
/// The game's side of the framework game manager: the switches and settings that the game's rules
/// and renderers read while a game runs.
/// </summary>
public class GameManager : Cyrotor.Unity.Game.GameManager
{
	/// <summary>
	/// What a client sends the server of its state at the end of each turn; the client sets it from
	/// the lobby data when its game launches.
	/// </summary>
	public static DumpingMethod DumpingMethod = DumpingMethod.None;

	/// <summary>
	/// How many turns of checksum mismatch the server lets pass before it reports them; none by
	/// default, so a mismatch is reported on the turn it is found.
	/// </summary>
	public static int DumpingCoolingOffPeriod;

	/// <summary>
	/// The galaxy generator's setup, instantiated for each new game's galaxy: as it wakes, it makes its shape and its generator.
	/// </summary>
	public Generator.GeneratorObjectSetup GalaxyGeneratorSetup;

	public static IGameplayOptionsService GameplayOptionsService
	{
		get
		{
			return Services.GetService<IGameplayOptionsService>();
		}
	}

	/// <summary>
	/// Once ignited, the game is launched before it counts as created: from the save the session loads, or as a new game.
	/// </summary>
	protected override IEnumerator OnCreateGameAsync()
	{
		yield return base.OnCreateGameAsync();
		global::Game game = (global::Game)this.Game;
		GameSaveDescriptor gameSaveDescriptor = Services.GetService<IGameSerializationService>().GameSaveDescriptor;
		using (Archive archive = gameSaveDescriptor != null ? Archive.Open(gameSaveDescriptor.SourceFileName, ArchiveMode.ReadOnly) : null)
		{
			if (archive == null && game.Galaxy == null)
			{
				yield return this.GenerateGalaxy(game);
			}

			yield return game.Launch(archive);
		}
	}

	/// <summary>
	/// A new game's galaxy: a generator made from the setup runs from the lobby's game settings, seed and slots, the weight tables and the merge plans of its shape (each slot's faction a major empire, each minor faction a minor empire on a starting position the majors leave),
	/// then its objects go, as only one generation manager may exist.
	/// </summary>
	private IEnumerator GenerateGalaxy(global::Game game)
	{
		Session session = (Session)Services.GetService<ISessionService>().Session;
		Generator.GenerationManager manager = UnityEngine.Object.Instantiate(this.GalaxyGeneratorSetup).GetComponentInChildren<Generator.GenerationManager>();
		Generator.ConfigurationData data = new Generator.ConfigurationData();
		foreach (GameSettingDefinition setting in Databases.GetDatabase<GameSettingDefinition>(false))
		{
			data.Parameters.Add(setting.Name, new Generator.ConfigurationParameter { Name = setting.Name, Value = session.GetLobbyData(setting.LobbyDataName) });
		}

		foreach (GalaxyGeneratorWeightTableDefinition table in Databases.GetDatabase<GalaxyGeneratorWeightTableDefinition>(false))
		{
			data.WeightTables.Add(table.TableName, table);
		}

		ILobbySlotProvider slots = session;
		for (int index = 0; index < slots.Count; index++)
		{
			Generator.FactionData faction = new Generator.FactionData { Name = slots[index].FactionName };
			faction.Traits.Add(FactionTrait.MajorFactionTrait);
			data.Factions[faction.Name] = faction;
			data.Empires.Add(index, new Generator.EmpireData { Id = index, FactionName = faction.Name, Faction = faction });
		}

		foreach (MinorFaction minorFaction in Databases.GetDatabase<MinorFaction>(false))
		{
			Generator.FactionData faction = new Generator.FactionData { Name = minorFaction.Name };
			faction.Traits.Add(Generator.Tags.IsMinorFaction);
			data.Factions[faction.Name] = faction;
			data.Empires.Add(data.Empires.Count, new Generator.EmpireData { Id = data.Empires.Count, FactionName = faction.Name, Faction = faction });
		}

		manager.GetComponent<Generator.ConfigurationManager>().Data = data;
		manager.GetComponent<Generator.ConnectivityManager>().MergePlans = Databases.GetDatabase<Generator.Definitions.GalaxyShapeMergePlans>(false).GetValue(manager.Context.Galaxy.transform.GetChild(0).name);
		manager.Context.Seed = session.GetLobbyData<int>(LobbyData.WorldSettings.GalaxyGenerationSeed, 0);
		manager.StartGeneration();
		do
		{
			yield return null;
		}
		while (manager.IsRunning);

		using (GalaxyGeneratorParser parser = new GalaxyGeneratorParser(manager))
		{
			game.Galaxy = parser.ParseGalaxy(manager.Context.Galaxy.GetComponent<Generator.Galaxy>());
			game.Galaxy.Initialize();
		}

		UnityEngine.Object.Destroy(manager.transform.parent.gameObject);
	}

	/// <summary>
	/// Debug switches read once a game runs: the verbose logs of the game's rules and the graphic
	/// settings of its renderers.
	/// </summary>
	public abstract class Preferences
	{
		public static bool QuestVerboseMode;
		public static bool EntityActionsCompleteLogs;
		public static bool DiplomacyCompleteLogs;
		public static bool HeroRecruitmentCompleteLogs;
		public static bool PopulationCompleteLogs;
		public static GameGraphicSettings GameGraphicSettings = new GameGraphicSettings();

		protected Preferences()
		{
		}
	}
}
