using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;


/// <summary>
/// Describe a ground battle repository in a Server environment
/// </summary>
public class ServerGroundBattleRepository : GameAncillary, IServerGroundBattleRepositoryService
{

	#region Fields

	/// <summary>
	/// Server-side battles are kept only here and are not registered with the entity repository.
	/// </summary>
	private Dictionary<GameEntityGUID, ServerGroundBattle> serverGroundBattlesByGUID = new Dictionary<GameEntityGUID, ServerGroundBattle>();

	#endregion

	#region Constructor

	public ServerGroundBattleRepository()
	{ }

	#endregion

	#region Archive splitting

	/// <summary>
	/// Serializes the elements.
	/// </summary>
	/// <param name="serializer">The serializer.</param>
	/// <param name="versionProvider">The version provider.</param>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);

		// Saved with the game; each battle then gets Load() in LoadGame.
		serverGroundBattlesByGUID = serializer.SerializeElement("serverGroundBattlesByGUID", this.serverGroundBattlesByGUID);
	}

	#endregion

	#region IServerGroundBattleRepositoryService implementation

	/// <summary>
	/// Return the number of server battle active 
	/// </summary>
	public int ServerGroundBattlesCount
	{
		get
		{
			return this.serverGroundBattlesByGUID.Count;
		}
	}

	/// <summary>
	/// Binds ground battle services 
	/// Adds a reference of the IServerGroundBattleRepositoryService to the read only service container 
	/// </summary>
	/// <param name="serviceContainer"></param>
	/// <returns></returns>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.AddService<IServerGroundBattleRepositoryService>(this);
		yield break;
	}

	/// <summary>
	/// Releases all resources used by this IService.<see cref="M:Cyrotor.Unity.Framework.IService.UnbindServices(Cyrotor.Unity.Framework.IServiceContainer)"/>
	/// </summary>
	/// <param name="serviceContainer"></param>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IServerGroundBattleRepositoryService>();
	}


	/// <summary>
	/// Tries to retrieve the server ground battle using the guid as a key
	/// </summary>
	/// <param name="guid">Our server guid for this server</param>
	/// <param name="serverGroundBattle">The reference to copy into</param>
	/// <returns>True if the guid was in the servergroud battles map, else false</returns>
	public bool TryGetValue(GameEntityGUID guid, out ServerGroundBattle serverGroundBattle)
	{
		return this.serverGroundBattlesByGUID.TryGetValue(guid, out serverGroundBattle);
	}

	/// <summary>
	/// Returns the server ground battle by providing a SYSTEM guid
	/// </summary>
	/// <param name="systemGUID"></param>
	/// <returns></returns>
	public ServerGroundBattle GetServerGroundBattleBySystemGUID(GameEntityGUID systemGUID)
	{
		// Finished battles are skipped. The first unfinished battle on the system is returned, or
		// null.
		foreach (KeyValuePair<GameEntityGUID, ServerGroundBattle> guidGroundBattlePair in this.serverGroundBattlesByGUID)
		{
			if (guidGroundBattlePair.Value.DefenderColonizedStarSystemGUID == systemGUID && !guidGroundBattlePair.Value.IsFinished())
			{
				return guidGroundBattlePair.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Goes along each server battle and update the states 
	/// </summary>
	public void UpdateServerGroundBattles()
	{
		// The dictionary is walked directly, so nothing may add or remove battles during Update or
		// an InvalidOperationException follows.
		Dictionary<GameEntityGUID, ServerGroundBattle>.Enumerator groundBattleEnumerator = this.serverGroundBattlesByGUID.GetEnumerator();
		while (groundBattleEnumerator.MoveNext())
		{
			ServerGroundBattle currentGroundBattle = groundBattleEnumerator.Current.Value;
			currentGroundBattle.Update();
		}
	}

	/// <summary>
	/// Handles the End Turn
	/// </summary>
	public void ServerEndTurn(PlayerController serverPlayerController)
	{
		// Posts one replay order per replayable battle. The dictionary must stay unchanged while
		// it is walked.
		foreach (KeyValuePair<GameEntityGUID, ServerGroundBattle> guidGroundBattlePair in this.serverGroundBattlesByGUID)
		{
			ServerGroundBattle serverGroundBattle = guidGroundBattlePair.Value;
			if (serverGroundBattle.CanBeReplayed)
			{
				OrderReplayGroundBattle orderReplayGroundBattle = new OrderReplayGroundBattle(serverGroundBattle.GUID, -1, true);
				serverPlayerController.PostOrder(orderReplayGroundBattle);
			}
		}
	}

	/// <summary>
	/// Removes the finished server ground battles. Needed for cleaning cleaning the turn afterwards, since we may need to replay something as late as the end turn order
	/// </summary>
	public void ClearFinishedServerGroundBattles()
	{
		// Copied first so battles can leave the dictionary while RemoveIfFinished runs.
		List<ServerGroundBattle> serverGroundBattles = new List<ServerGroundBattle>(this.serverGroundBattlesByGUID.Values);
		for (int i = 0; i < serverGroundBattles.Count; i++)
		{
			ServerGroundBattle groundBattle = serverGroundBattles[i];
			groundBattle.RemoveIfFinished();
		}
	}

	/// <summary>
	/// Registers a server ground battle
	/// </summary>
	/// <param name="instance"></param>
	public void Register(ServerGroundBattle instance)
	{
		// A null instance is ignored silently. A duplicate GUID throws ArgumentException from
		// Dictionary.Add.
		if (instance == null)
		{
			return;
		}

		this.serverGroundBattlesByGUID.Add(instance.GUID, instance);
	}

	/// <summary>
	/// Unregsiter the data 
	/// </summary>
	/// <param name="instance"></param>
	public void Unregister(ServerGroundBattle instance)
	{
		// A null instance or an unknown GUID is a no-op.
		if (instance == null)
		{
			return;
		}

		this.serverGroundBattlesByGUID.Remove(instance.GUID);
	}


	#endregion

	#region IEnumerable<ServerGroundBattle> Members

	public IEnumerator<ServerGroundBattle> GetEnumerator() { return this.serverGroundBattlesByGUID.Values.GetEnumerator(); }

	#endregion

	#region IEnumerable Members

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return this.serverGroundBattlesByGUID.GetEnumerator(); }

	#endregion


	/// <summary>
	/// Loads the game with the specified game.
	/// </summary>
	/// <param name="game">The game.</param>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);

		Dictionary<GameEntityGUID, ServerGroundBattle>.Enumerator serverGroundBattleEnumerator = this.serverGroundBattlesByGUID.GetEnumerator();
		while (serverGroundBattleEnumerator.MoveNext())
		{
			// Battles are loaded only after the base load has restored the dictionary.
			serverGroundBattleEnumerator.Current.Value.Load();
		}
	}
}
