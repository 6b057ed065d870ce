/*
 * Central lookup of game entities by ulong GUID, and source of new GUIDs from a counter that
 * starts at 1. Register and Unregister raise GameEntityRepositoryChange only when the dictionary
 * really changes. Only the counter is archived, so entities must be registered again after
 * loading, as other services do in their own load steps.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;


public class GameEntityRepository : GameAncillary, IGameEntityRepositoryService
{

	#region Attributes

	/// <summary>
	/// Stores all the presence instances (mission , planets , system )in the galaxy using a GUUID , indexed by Ulong and
	/// can be made from a GUID based on ulong (thus casted)
	/// </summary>
	private readonly Dictionary<ulong, IGameEntity> entities = new Dictionary<ulong, IGameEntity>();

	/// <summary>
	/// Next buildable guid 
	/// </summary>
	private ulong nextAvailableGameentityGUID = 1UL;

	#endregion

	#region Constructor
	/// <summary>
	/// Game entity repository constructor 
	/// </summary>
	public GameEntityRepository()
	{
	}
	#endregion

	#region Archive splitting
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		
	}

	/// <summary>
	/// Keeping the counter across a save means GUIDs generated after loading do not reuse ones
	/// handed out before it.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// only serialize the next availaible game entity GUID
		this.nextAvailableGameentityGUID = serializer.SerializeElement("NextAvailableGameEntityGUID", this.nextAvailableGameentityGUID);
	}
	#endregion
	#region IGameEntityRepositoryService
	/// <summary>
	/// Event called when the Game Entity Registry collection raises a change 
	/// </summary>
	public event EventHandler<GameEntityRepositoryChangeEventArgs> GameEntityRepositoryChange;

	public int Count
	{
		get
		{
			return this.entities.Count;
		}
	}

	public IEnumerable<IGameEntity> GameEntities
	{
		get
		{
			return this.entities.Values;
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException when the GUID is not registered.
	/// </summary>
	public IGameEntity this[GameEntityGUID guid]
	{
		get
		{
			return this.entities[guid];
		}
	}
	#endregion

	#region User methods
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IGameEntityRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IGameEntityRepositoryService>();
	}

	/// <summary>
	/// Generic enumeration yields entities only, while the public GetEnumerator and the non-generic
	/// one yield key/value pairs.
	/// </summary>
	IEnumerator<IGameEntity> IEnumerable<IGameEntity>.GetEnumerator()
	{
		foreach (IGameEntity entity in this.entities.Values)
		{
			yield return entity;
		}
	}

	public IEnumerator<KeyValuePair<ulong, IGameEntity>> GetEnumerator()
	{
		return this.entities.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.entities.GetEnumerator();
	}

	/// <summary>
	/// Null throws, and an invalid GUID is logged and skipped. A duplicate GUID makes
	/// Dictionary.Add throw ArgumentException, which is logged with the GUID, the new type and the
	/// registered type; the existing entry is kept and no event is raised. Any other exception is
	/// rethrown.
	/// </summary>
	public void Register(IGameEntity instance)
	{
		if (instance == null)
		{
			throw new ArgumentNullException("instance");
		}

		if (!instance.GUID.IsValid)
		{
            Game.LogError("[GameEntityRepository] Trying to register an invalid entity! Type = {0}", instance.GetType());
            return;
        }

		try
		{
			this.entities.Add(instance.GUID, instance);

		}
        
        catch (ArgumentException)
        {
            Diagnostics.LogError("Can't register a new instance of type {1} on GUID {0}. An instance of type {2} is already registered in the game entity repository.", instance.GUID, instance.GetType().Name, this.entities[instance.GUID].GetType().Name);
            
            return;
        }
        catch
		{

			throw;
		}
		this.OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Add, instance.GUID);
	}

	public void Unregister(IGameEntity instance)
	{
		if (instance == null)
		{
			throw new ArgumentNullException("instance");
		}

		this.Unregister(instance.GUID);
	}

	public bool Contains(GameEntityGUID guid)
	{
		return this.entities.ContainsKey(guid);
	}

	/// <summary>
	/// Post-increment: with the counter at 1 the call returns 1 and leaves the counter at 2.
	/// </summary>
	public GameEntityGUID GenerateGUID()
	{
		return this.nextAvailableGameentityGUID++;
	}

	/// <summary>
	/// With the counter at 5, a count of 3 returns 5, 6, 7 and leaves 8. A count of 0 returns an
	/// empty array and leaves the counter unchanged, and a negative count makes the array
	/// allocation throw.
	/// </summary>
	public GameEntityGUID[] GenerateGUID(int count)
	{
		GameEntityGUID[] guids = new GameEntityGUID[count];

		for (int i = 0; i < count; i++)
		{
			guids[i] = this.nextAvailableGameentityGUID++;
		}

		return guids;
	}

	/// <summary>
	/// Replaces any entry with the same GUID: a Remove event and then an Add event are raised, or
	/// only Add if the GUID was absent.
	/// </summary>
	public void Swap(IGameEntity newGameEntity)
	{
		if (newGameEntity == null)
		{
			throw new ArgumentNullException("newGameEntity");
		}

		if (this.entities.ContainsKey(newGameEntity.GUID))
		{
			this.Unregister(newGameEntity.GUID);
		}

		this.Register(newGameEntity);
	}

	public bool TryGetValue(GameEntityGUID guid, out IGameEntity gameEntity)
	{
		return this.entities.TryGetValue(guid, out gameEntity);
	}

	/// <summary>
	/// Returns false both when the GUID is missing and when the entity is not a T; gameEntity is
	/// null in both cases.
	/// </summary>
	public bool TryGetValue<T>(GameEntityGUID guid, out T gameEntity) where T : class, IGameEntity
	{
		gameEntity = null;

		IGameEntity entity;
		if (this.entities.TryGetValue(guid, out entity))
		{
			gameEntity = entity as T;
		}

		return (gameEntity != null);
	}

	/// <summary>
	/// Raises Remove only when an entry was actually removed.
	/// </summary>
	public void Unregister(GameEntityGUID guid)
	{
		if (this.entities.Remove(guid))
		{
			this.OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction.Remove, guid);
		}
	}
	/// <summary>
	/// Clears entities without raising Remove events.
	/// </summary>
	protected override void Releasing()
	{
		base.Releasing();

		if (this.entities != null)
		{
			this.entities.Clear();
		}
	}
	#endregion
	#region Privates
	/// <summary>
	/// Raises a repository change event 
	/// </summary>
	/// <param name="action"></param>
	/// <param name="gameEntityGuid"></param>
	private void OnGameEntityRepositoryChange(GameEntityRepositoryChangeAction action, ulong gameEntityGuid)
	{
		if (this.GameEntityRepositoryChange != null)
		{
			this.GameEntityRepositoryChange(this, new GameEntityRepositoryChangeEventArgs(action, gameEntityGuid));
		}
	}
	#endregion
}
