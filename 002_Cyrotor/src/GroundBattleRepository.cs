using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;


/// <summary>
/// Hold the ground battle existing in the game 
/// </summary>
public class GroundBattleRepository : GameAncillary, IGroundBattleRepositoryService
{
    /// <summary>
    /// Invoked when Ground battle raises a change
    /// </summary>
    public event EventHandler<GroundBattleRepositoryChangeEventArgs> GroundBattleRepositoryChange;

    /// <summary>
    /// Raised when repository cleared
    /// </summary>
    public event EventHandler<EventArgs> GroundBattleRepositoryCleared;

    #region Fields

    /// <summary>
    /// Held weakly and checked with IsAlive before each use, so battles can still be stored here
    /// once the entity repository is gone.
    /// </summary>
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;
    private Dictionary<GameEntityGUID, GroundBattle> groundBattlesByGUID = new Dictionary<GameEntityGUID, GroundBattle>();

    #endregion

    #region Constructor

    public GroundBattleRepository()
        : base()
    {
    }
    #endregion
    #region Dump methods

    /// <summary>
    /// This static buffer is shared by both dump methods and every instance; each call clears and
    /// refills it.
    /// </summary>
    private static List<GroundBattle> orderedGroundBattles = new List<GroundBattle>();

    /// <summary>
    /// Dump to a binary stream
    /// </summary>
    public byte[] DumpAsBytes()
    {
        MemoryStream stream = new MemoryStream();

        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            orderedGroundBattles.Clear();
            orderedGroundBattles.AddRange(this.groundBattlesByGUID.Values);
            // Sorted by GUID so the output does not depend on dictionary order. Repositories
            // holding the same battles give identical dumps.
            orderedGroundBattles.Sort((GroundBattle a, GroundBattle b) => { return a.GUID.CompareTo(b.GUID); });

            for (int i = 0; i < orderedGroundBattles.Count; i++)
            {
                var groundBattle = orderedGroundBattles[i];
                // Each record is ulong GUID, int State, ulong attacker, ulong system, then two
                // bools: 8+4+8+8+1+1 = 30 bytes. There is no count header, so records = length /
                // 30.
                writer.Write((ulong)groundBattle.GUID);
                writer.Write((int)groundBattle.State);
                writer.Write((ulong)groundBattle.AttackerEmpireGUID);
                writer.Write((ulong)groundBattle.DefenderColonizedStarSystemGUID);
                writer.Write(groundBattle.SpawnReport != null);
                writer.Write(groundBattle.BattleReport != null);
            }
        }

        // MemoryStream.ToArray still works after disposing the writer has closed the stream.
        byte[] data = stream.ToArray();
        stream.Close();
        return data;
    }

    /// <summary>
    /// Dump in a stringBuilder
    /// </summary>
    /// <param name="content"></param>
    /// <param name="indent"></param>
    public void DumpAsText(StringBuilder content, string indent = "")
    {
        orderedGroundBattles.Clear();
        orderedGroundBattles.AddRange(this.groundBattlesByGUID.Values);
        orderedGroundBattles.Sort((GroundBattle a, GroundBattle b) => { return a.GUID.CompareTo(b.GUID); });

        for (int i = 0; i < orderedGroundBattles.Count; i++)
        {
            var groundBattle = orderedGroundBattles[i];
            // The text dump also lists CurrentTurn, which the binary dump leaves out.
            content.AppendFormat("{0}[GroundBattle#{1}] <{2}> Attacker Empire#{3} Defender System#{4} CurrentTurn:{5} HasSpawnReport:{6} HasBattleReport:{7}\r\n",
                indent,
                groundBattle.GUID,
                groundBattle.State,
                groundBattle.AttackerEmpireGUID,
                groundBattle.DefenderColonizedStarSystemGUID,
                groundBattle.CurrentTurn,
                groundBattle.SpawnReport != null,
                groundBattle.BattleReport != null);
        }
    }
    #endregion


    #region Archive splitting
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // Battles are saved here; their entity repository entries are rebuilt in LoadGame.
        this.groundBattlesByGUID = serializer.SerializeElement("groundBattlesByGUID", this.groundBattlesByGUID);
    }

    #endregion
    #region IGroundBattleRepositoryService implementation

    /// <summary>
    /// GEt the number of ground battle stored
    /// </summary>
    public int GroundBattlesCount
    {
        get
        {
            return this.groundBattlesByGUID.Count;
        }
    }

    /// <summary>
    /// Enumerate all the ground battle
    /// </summary>
    public IEnumerable<GroundBattle> GroundBattles
    {
        get
        {
            return this.groundBattlesByGUID.Values;
        }
    }

    /// <summary>
    /// Bind ground battle service 
    /// </summary>
    /// <param name="serviceContainer"></param>
    /// <returns></returns>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        // Yields one frame at a time until the entity repository service exists. This service is
        // not added until that happens.
        while (Services.GetService<IGameEntityRepositoryService>() == null)
        {
            yield return null;
        }
        this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();

		serviceContainer.AddService<IGroundBattleRepositoryService>(this);
    }

    /// <summary>
    /// Unbind Ground battles services
    /// </summary>
    /// <param name="serviceContainer"></param>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        serviceContainer.RemoveService<IGroundBattleRepositoryService>();
    }

    /// <summary>
    /// Try to get a ground battle
    /// </summary>
    /// <param name="guid"></param>
    /// <param name="groundBattle"></param>
    /// <returns></returns>
    public bool TryGetValue(GameEntityGUID guid, out GroundBattle groundBattle)
    {
        groundBattle = null;
        if (this.groundBattlesByGUID.TryGetValue(guid, out groundBattle))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removes the ground battles finished before the current turn
    /// </summary>
    public void ClearFinishedGroundBattles()
    {
        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        // Only battles that finished in an earlier turn are handled. One finished on turn 5 is
        // handled from turn 6 on. The loop iterates over a copy, so each handled battle is
        // removed from this dictionary before Dispose.
        foreach (GroundBattle groundBattle in this.groundBattlesByGUID.Values.ToList())
        {
            if (!groundBattle.Finished)
            {
                continue;
            }
            if (groundBattle.TurnWhenFinished >= endTurnService.Turn)
            {
                continue;
            }

            this.Unregister(groundBattle);
            groundBattle.Dispose();
        }
    }

    /// <summary>
    /// Register a ground battle
    /// </summary>
    /// <param name="instance"></param>
    public void Register(GroundBattle instance)
    {
        if (instance == null)
        {
            throw new ArgumentNullException("instance");
        }

        // A duplicate GUID throws ArgumentException here, before the entity repository or
        // listeners see the battle.
        this.groundBattlesByGUID.Add(instance.GUID, instance);

        if (this.gameEntityRepositoryService.IsAlive)
        {
            // register to game entity battle
            this.gameEntityRepositoryService.Target.Register(instance);
        }

        this.OnGroundBattleRepositoryChange(GroundBattleRepositoryChangeAction.Add, instance.GUID);
    }

    /// <summary>
    /// UnRegister a ground battle
    /// </summary>
    /// <param name="instance"></param>
    public void Unregister(GroundBattle instance)
    {
        if (instance == null)
        {
            throw new ArgumentNullException("instance");
        }

        // Only a battle actually held here is taken out of the entity repository and announced as
        // removed.
        if (this.groundBattlesByGUID.Remove(instance.GUID))
        {
            if (this.gameEntityRepositoryService.IsAlive)
            {
                this.gameEntityRepositoryService.Target.Unregister(instance);
            }

            this.OnGroundBattleRepositoryChange(GroundBattleRepositoryChangeAction.Remove, instance.GUID);
        }
    }
    #endregion

    #region IEnumerable<GroundBattleReport> Members

    public IEnumerator<GroundBattle> GetEnumerator() {return this.groundBattlesByGUID.Values.GetEnumerator(); }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return this.groundBattlesByGUID.GetEnumerator();
    }

    #endregion

    #region Load / game methods

    /// <summary>
    /// Load a game
    /// </summary>
    /// <param name="game"></param>
    /// <returns></returns>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);

        Dictionary<GameEntityGUID, GroundBattle>.Enumerator groundBattleEnumerator = this.groundBattlesByGUID.GetEnumerator();
        while (groundBattleEnumerator.MoveNext())
        {
            // Each battle is loaded before it is registered again with the entity repository,
            // which saves no entities of its own.
            groundBattleEnumerator.Current.Value.Load();
            if (this.gameEntityRepositoryService.Target != null)
            {
                this.gameEntityRepositoryService.Target.Register(groundBattleEnumerator.Current.Value);
            }
        }
    }
    #endregion
    #region Utility
    /// <summary>
    /// Get the most advanced ground battle in the system and returns it.
    /// It means in the lockdown phase for example that the attacker will land automatically for example 
    /// </summary>
    /// <param name="system"></param>
    public GroundBattle GetBestCandidateOnSystem(ColonizedStarSystem system)
    {
        // Returns null when no battle targets the system. A finished battle is returned as soon as
        // it is met; otherwise the last matching battle in dictionary order wins.
        GroundBattle uniqueGroundBattle = null;
        foreach (GroundBattle currentGroundBattle in this.GroundBattles)
        {
            if (currentGroundBattle.DefenderColonizedStarSystemGUID == system.GUID)
            {
                uniqueGroundBattle = currentGroundBattle;
                if (currentGroundBattle.Finished)
                {
                    break;
                }
            }
        }
        return uniqueGroundBattle;
    }
    #endregion
    #region Privates and internals
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    protected override void Releasing()
    {
        base.Releasing();
        if (this.groundBattlesByGUID != null)
        {
            this.groundBattlesByGUID.Clear();
        }
    }
    /// <summary>
    /// Raise a repository change event 
    /// </summary>
    /// <param name="action"></param>
    /// <param name="groundBattleGUID"></param>
    private void OnGroundBattleRepositoryChange(GroundBattleRepositoryChangeAction action, ulong groundBattleGUID)
    {
        if (this.GroundBattleRepositoryChange != null)
        {
            this.GroundBattleRepositoryChange(this, new GroundBattleRepositoryChangeEventArgs(action, groundBattleGUID));
        }
    }
    /// <summary>
    /// Raise a repository cleared change 
    /// </summary>
    private void OnGroundBattleRepositoryCleared()
    {
        if (this.GroundBattleRepositoryCleared != null)
        {
            this.GroundBattleRepositoryCleared(this, new EventArgs());
        }
    }

    #endregion
}
