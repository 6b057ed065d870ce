using System.Collections;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;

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
		GameSaveDescriptor gameSaveDescriptor = Services.GetService<IGameSerializationService>().GameSaveDescriptor;
		using (Archive archive = gameSaveDescriptor != null ? Archive.Open(gameSaveDescriptor.SourceFileName, ArchiveMode.ReadOnly) : null)
		{
			yield return ((global::Game)this.Game).Launch(archive);
		}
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
