/*
 * Tracks the running minigames: it creates them from definitions, passes game-load and turn calls
 * to each one, and removes them when they finish. BindServices stores a weak reference to the
 * entity repository and only then registers this object as IMinigamesManagementService. Load,
 * StartMinigame and OnMinigameFinished use that repository reference, so binding has to happen
 * before they run. The list is saved through SerializeElements. After it is restored, Load
 * registers each minigame with the repository and LoadGame hands the game to each one. Starting a
 * minigame, building a team and finishing a minigame each raise MinigamesUpdated with the minigame
 * affected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class MinigamesManager : GameAncillary, IMinigamesManagementService, IService, IDumpable
{
	public event EventHandler<MinigameUpdatedEventArgs> MinigamesUpdated;

	/// <summary>
	/// This is the single list that every lookup and turn loop walks. SerializeElements can replace
	/// it with a new list object.
	/// </summary>
	private List<Minigame> activeMinigames = new List<Minigame>();

	private ReadOnlyCollection<Minigame> readOnlyActiveMinigames;

	/// <summary>
	/// The reference is set only by the BindServices callback and cleared in UnbindServices. It is
	/// always read through Target.
	/// </summary>
	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

	public ReadOnlyCollection<Minigame> ActiveMinigames
	{
		get
		{
			// The wrapper is created on first access and then reused. It views whichever list
			// object activeMinigames held at that moment.
			return this.readOnlyActiveMinigames ?? (this.readOnlyActiveMinigames = this.activeMinigames.AsReadOnly());
		}
	}

	public void DumpAsText(StringBuilder content, string indent = "")
	{
	}

	public byte[] DumpAsBytes()
	{
		return new byte[0];
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
        yield return base.BindServices(serviceContainer);

        // The callback receives the weak reference, and the field stays null until it runs.
        yield return base.BindService<IGameEntityRepositoryService>(delegate (Cyrotor.WeakReference<IGameEntityRepositoryService> service)
        {
            this.gameEntityRepository = service;
        });

        // This is registered last, after the base bindings and the repository request have been
        // yielded.
        serviceContainer.AddService<IMinigamesManagementService>(this);
        yield break;
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// Each active minigame is released in list order before the repository reference is
		// dropped.
		for (int i = 0; i < this.activeMinigames.Count; i++)
		{
			this.activeMinigames[i].Release();
		}
		this.gameEntityRepository = null;
		serviceContainer.RemoveService<IMinigamesManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator Load(Archive archive)
	{
        yield return base.Load(archive);

        // Each minigame restored from the archive is registered with the entity repository, the
        // same way StartMinigame registers new ones.
        for (int i = 0; i < this.activeMinigames.Count; i++)
		{
			this.gameEntityRepository.Target.Register(this.activeMinigames[i]);
		}
        yield break;
    }

	public override IEnumerator LoadGame(Game game)
	{
        yield return base.LoadGame(game);

        // Each minigame gets the game only after the base LoadGame has finished.
        for (int i = 0; i < this.activeMinigames.Count; i++)
		{
			this.activeMinigames[i].LoadGame(game);
		}
        yield break;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The serializer's result is assigned back, so this method both writes the list and, on
		// read, rebuilds it.
		this.activeMinigames = serializer.SerializeElement<Minigame>("ActiveMinigames", this.activeMinigames, SerializationOption.AllowDynamicType);
	}

	void IMinigamesManagementService.StartMinigame(GameEntityGUID guid, MinigameDefinition definition, NodePosition[] nodePositions)
	{
		// The order is: build, give it the current game, track it, register it, then notify.
		// Listeners therefore receive a minigame that is already loaded and listed.
		Minigame minigame = definition.StartMinigame(guid, nodePositions);
		minigame.LoadGame(base.Game);
		this.activeMinigames.Add(minigame);
		this.gameEntityRepository.Target.Register(minigame);
		if (this.MinigamesUpdated != null)
		{
			this.MinigamesUpdated(this, new MinigameUpdatedEventArgs(minigame));
		}
	}

	void IMinigamesManagementService.BuildMinigameTeam(GameEntityGUID guid, StaticString teamName, int[] empires)
	{
		// The lookup goes through the explicit interface method. An unknown GUID is logged and
		// returns without raising the event.
		Minigame minigameByGUID = ((IMinigamesManagementService)this).GetMinigameByGUID(guid);
		if (minigameByGUID == null)
		{
			global::Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				guid
			});
			return;
		}
		minigameByGUID.BuildTeam(teamName, empires);
		if (this.MinigamesUpdated != null)
		{
			this.MinigamesUpdated(this, new MinigameUpdatedEventArgs(minigameByGUID));
		}
	}

	Minigame IMinigamesManagementService.GetMinigameByGUID(GameEntityGUID guid)
	{
		// This is a linear scan. It returns the first minigame whose GUID matches, or null when
		// none does, including when the list is empty.
		for (int i = 0; i < this.activeMinigames.Count; i++)
		{
			if (this.activeMinigames[i].GUID == guid)
			{
				return this.activeMinigames[i];
			}
		}
		return null;
	}

	void IMinigamesManagementService.ClientBeginTurn()
	{
		// Each turn phase is forwarded to every active minigame in list order.
		for (int i = 0; i < this.activeMinigames.Count; i++)
		{
			this.activeMinigames[i].ClientBeginTurn();
		}
	}

	void IMinigamesManagementService.ClientEndTurn()
	{
		for (int i = 0; i < this.activeMinigames.Count; i++)
		{
			this.activeMinigames[i].ClientEndTurn();
		}
	}

	void IMinigamesManagementService.ServerEndTurn(PlayerController serverPlayerController)
	{
		for (int i = 0; i < this.activeMinigames.Count; i++)
		{
			this.activeMinigames[i].ServerEndTurn(serverPlayerController);
		}
	}

	void IMinigamesManagementService.OnMinigameFinished(Minigame minigame)
	{
		// The assert expects at least one team; a null or empty Teams array fails it.
		global::Game.Assert(minigame.Teams != null && minigame.Teams.Length > 0, "Invalid teams");
		minigame.IsFinished = true;
		List<MinigameTeam> list = new List<MinigameTeam>(minigame.Teams);
		// The sort works on a copy and puts the highest score first by negating CompareTo. For
		// example, scores 3, 7, 5 become 7, 5, 3. List.Sort is unstable, so teams with equal
		// scores may come out in any order.
		list.Sort((MinigameTeam a, MinigameTeam b) => a.Score.CompareTo(b.Score) * -1);
		IEventService eventService = Services.GetService<IEventService>();
		global::Game.AssertNotNull(eventService);
		eventService.Notify(new EventMinigameFinished(minigame, list));
		// The minigame is removed before MinigamesUpdated is raised, so listeners see the list
		// without it. It is then unregistered and released last.
		this.activeMinigames.Remove(minigame);
		if (this.MinigamesUpdated != null)
		{
			this.MinigamesUpdated(this, new MinigameUpdatedEventArgs(minigame));
		}
		this.gameEntityRepository.Target.Unregister(minigame);
		minigame.Release();
	}
}
