/*
 * Base for Prism events tied to a running game: it adds a game ID that is written to JSON and
 * through attribute serialization, and looks up the current Game and the active player's Empire
 * for subclasses. FillCoroutine polls once per frame for the game service, then the player
 * controller repository, then an active player controller, giving up after 500 tries at each
 * stage. Subclasses run the base coroutine first and test Game or Empire for null, since a timeout
 * leaves them unset.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Prism;
using Newtonsoft.Json;
using System.Collections;

/// <summary>
/// Base class of the prism events related to a game.
/// </summary>
public abstract class PrismGameEvent : PrismEvent, ISerializable
{
	#region Fields
	[JsonProperty("gameID")]
	public string GameID;
	#endregion

	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="PrismGameEvent"/> class.
	/// </summary>
	public PrismGameEvent()
	{
	}
	#endregion

	#region Properties
	[JsonIgnore]
	public virtual bool SendAtTurnEnd
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Set only by FillCoroutine; null before it runs and after a timeout.
	/// </summary>
	protected Game Game { get; private set; }
	protected Empire Empire { get; private set; }
	#endregion

	#region Methods
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The field is reassigned from the serializer's return value.
		this.GameID = serializer.SerializeAttribute<string>("GameID", this.GameID);
	}

	public override IEnumerator FillCoroutine()
	{
        yield return base.FillCoroutine();

		Cyrotor.Unity.Game.IGameService gameService = null;
		// Each try yields a frame before the lookup, so even a service that is already there costs
		// one frame; a stage waits at most 500 frames.
		int safety = 0;
		while (gameService == null && safety < 500)
		{
			yield return null;
			gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
			safety++;
		}

		if (gameService == null)
		{
			yield break;
		}

		// Game can be set here while Empire stays null if a later stage times out.
		this.Game = gameService.Game as Game;

		IPlayerControllerRepositoryService playerControllerRepositoryService = null;
		safety = 0;
		while (playerControllerRepositoryService == null && safety < 500)
		{
			yield return null;
			playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
			safety++;
		}

		if (playerControllerRepositoryService == null)
		{
			yield break;
		}

		PlayerController playerController = null;
		safety = 0;
		while (playerController == null && safety < 500)
		{
			yield return null;
			playerController = playerControllerRepositoryService.ActivePlayerController;
			safety++;
		}

		if (playerController == null)
		{
			yield break;
		}

		// Fetched once, without polling; GameID and Empire are assigned only on this path.
		IPrismGameService prismGameService = Services.GetService<IPrismGameService>();
		this.GameID = prismGameService.GameID;
		this.Empire = playerController.Empire as Empire;

		yield break;
	}
	#endregion
}
