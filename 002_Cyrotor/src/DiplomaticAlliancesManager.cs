/*
 * Keeps the game's list of alliances. It registers and removes them both here and in the shared
 * game entity repository, and raises OnAllianceCollectionChange for each add, remove or refresh.
 * Lookups scan the list by member empire or by GUID, and the lock methods act on the alliances of
 * a diplomatic contract's three empires. On the first server turn it posts a create-team order for
 * every team index shared by more than one player. It also hands out alliance name entries,
 * preferring the least used free one, and computes the per-alliance empire cap from a registry
 * formula.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

public class DiplomaticAlliancesManager : GameAncillary, IAllianceRepositoryService, IAllianceRepositoryServiceControl, IService, IRepositoryService<Alliance>, IEnumerable<Alliance>, IEnumerable
  {
    /// <summary>
    /// Serialized, so the one-time team creation in OnServerBeginTurn is not repeated after a save
    /// is loaded.
    /// </summary>
    private bool teamsCreated;
    /// <summary>
    /// The parsed formula and its variable context are static, so every manager instance shares one
    /// parse; the context is also the lock object while the formula is evaluated.
    /// </summary>
    private static object[] maxEmpirePerAllianceFormulaTokens;
    private static InterpreterContext maxEmpirePerAllianceInterpreterContext;
    /// <summary>
    /// One entry per AllianceGuiElement database value, tracking whether it is in use and how often
    /// it has been handed out; null until LoadGame or deserialization fills it.
    /// </summary>
    private DiplomaticAlliancesManager.AllianceGuiDescriptors[] allianceGuiDescriptors;
    /// <summary>
    /// Set by the callback in BindServices; CreateAlliance and DestroyAlliance use its Target when
    /// auto-registering, so BindServices must have run first.
    /// </summary>
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;
    private List<Alliance> alliances = new List<Alliance>();
    /// <summary>
    /// -1 marks "not yet computed"; any computed value, including 0 after a formula error, is kept
    /// for the life of the instance.
    /// </summary>
    private int cachedMaxEmpiresPerAlliance = -1;

    public DiplomaticAlliancesManager()
    {
	}
    public event CollectionChangeEventHandler OnAllianceCollectionChange;
    public int AllianceCount
    {
      get
      {
        return this.alliances != null ? this.alliances.Count : 0;
      }
    }
    public bool CanCreateAlliance
    {
      get
      {
        // A cap of 0, which ComputeMaxEmpiresPerAlliance also returns after an error, turns
        // alliance creation off.
        return this.MaxEmpiresPerAlliance > 0;
      }
    }
    public int MaxEmpiresPerAlliance
    {
      get
      {
        // Computed on first read from the MajorEmpiresCount of that moment; later changes to that
        // count are not picked up.
        if (this.cachedMaxEmpiresPerAlliance < 0)
        {
          this.cachedMaxEmpiresPerAlliance = DiplomaticAlliancesManager.ComputeMaxEmpiresPerAlliance(this.Game);
        }
        return this.cachedMaxEmpiresPerAlliance;
      }
    }
    public IEnumerator<Alliance> GetEnumerator()
    {
      return this.alliances.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
    /// <summary>
    /// Throws on null but only logs on a duplicate, so the list never holds the same alliance twice
    /// and listeners hear only of real additions.
    /// </summary>
    public void Register(Alliance instance)
    {
      if (instance == null)
        throw new NullReferenceException("instance");
      if (this.alliances.Contains(instance))
      {
        global::Game.LogError("The instance is already registered.", new object[0]);
      }
      else
      {
        this.alliances.Add(instance);
        this.NotifyAllianceCollectionChange(instance, CollectionChangeAction.Add);
      }
    }
    /// <summary>
    /// Mirrors Register: throws on null, only logs when the alliance is absent, and notifies
    /// listeners only on a real removal.
    /// </summary>
    public void Unregister(Alliance instance)
    {
      if (instance == null)
        throw new NullReferenceException("instance");
      if (!this.alliances.Contains(instance))
      {
        global::Game.LogError("The instance is not registered.", new object[0]);
      }
      else
      {
        this.alliances.Remove(instance);
        this.NotifyAllianceCollectionChange(instance, CollectionChangeAction.Remove);
      }
    }
    /// <summary>
    /// The new alliance gets the current MaxEmpiresPerAlliance as its cap. With autoRegister it
    /// goes into this list first, then into the game entity repository; with autoRegister false the
    /// caller must register it.
    /// </summary>
    public Alliance CreateAlliance(GameEntityGUID guid, AllianceGuiElement allianceGuiElement, bool isTeam = false, bool autoRegister = true)
    {
      Alliance alliance = new Alliance(guid, allianceGuiElement, this.MaxEmpiresPerAlliance, isTeam);
      if (autoRegister)
      {
        this.Register(alliance);
            this.gameEntityRepository.Target.Register(alliance);
      }
      return alliance;
    }
    /// <summary>
    /// The name entry is released whenever the alliance has one, even when autoUnregister is false
    /// and the alliance stays in both repositories.
    /// </summary>
    public void DestroyAlliance(Alliance alliance, bool autoUnregister = true)
    {
      if (alliance == null)
        throw new NullReferenceException("alliance");
      if (alliance.GuiElement != null)
        this.ReleaseAllianceGuiElement(alliance.GuiElement);
      if (!autoUnregister)
        return;
      this.Unregister(alliance);
        this.gameEntityRepository.Target.Unregister(alliance);
    }
    /// <summary>
    /// An unknown GUID makes GetAlliance return null, so the overload above then throws
    /// NullReferenceException.
    /// </summary>
    public void DestroyAlliance(GameEntityGUID guid, bool autoUnregister = true)
    {
      this.DestroyAlliance(this.GetAlliance(guid), autoUnregister);
    }
    public void RefreshAlliance(Alliance alliance)
    {
      this.NotifyAllianceCollectionChange(alliance, CollectionChangeAction.Refresh);
    }
    /// <summary>
    /// Linear scan that returns the first alliance whose Contains accepts the empire, or null if
    /// none does.
    /// </summary>
    public Alliance FindAllianceOf(Empire empire)
    {
      for (int index = 0; index < this.alliances.Count; ++index)
      {
        Alliance alliance = this.alliances[index];
        if (alliance.Contains(empire))
          return alliance;
      }
      return null;
    }
    public Alliance GetAlliance(GameEntityGUID guid)
    {
      for (int index = 0; index < this.alliances.Count; ++index)
      {
        if (this.alliances[index].GUID == guid)
          return this.alliances[index];
      }
      return null;
    }
    public bool TryGetAlliance(GameEntityGUID guid, out Alliance alliance)
    {
      alliance = null;
      for (int index = 0; index < this.alliances.Count; ++index)
      {
        if (this.alliances[index].GUID == guid)
        {
          alliance = this.alliances[index];
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Name entries are loaded before each alliance loads; the yield break keeps this an iterator
    /// with no waiting step.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
      this.LoadAllianceNamesFromDatabaseIfNecessary();
      for (int index = 0; index < this.alliances.Count; ++index)
        this.alliances[index].LoadGame(game);
      yield break;
    }
    /// <summary>
    /// Locks the alliance of the initiating, proposing and receiving empires in turn, skipping
    /// empires with no alliance. When two of them share an alliance, it is locked twice.
    /// ReleaseLockOnAlliances walks the same three empires, so it must be called with the same
    /// contract.
    /// </summary>
    public void GetLockOnAlliances(DiplomaticContract diplomaticContract)
    {
      Alliance alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichInitiated);
      if (alliance != null)
        alliance.GetLock();
      alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichProposes);
      if (alliance != null)
        alliance.GetLock();
      alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichReceives);
      if (alliance == null)
        return;
      alliance.GetLock();
    }
    public void ReleaseLockOnAlliances(DiplomaticContract diplomaticContract)
    {
      Alliance alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichInitiated);
      if (alliance != null)
        alliance.ReleaseLock();
      alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichProposes);
      if (alliance != null)
        alliance.ReleaseLock();
      alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichReceives);
      if (alliance == null)
        return;
      alliance.ReleaseLock();
    }
    /// <summary>
    /// True as soon as any of the three empires belongs to a locked alliance; empires without an
    /// alliance are skipped.
    /// </summary>
    public bool IsAllianceLocked(DiplomaticContract diplomaticContract)
    {
      Alliance alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichInitiated);
      if (alliance != null && alliance.IsLocked)
        return true;
      alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichProposes);
      if (alliance != null && alliance.IsLocked)
        return true;
      alliance = this.FindAllianceOf(diplomaticContract.EmpireWhichReceives);
      return alliance != null && alliance.IsLocked;
    }
    /// <summary>
    /// Runs its work only once per game. Example: players on teams 0, 1, 1 and 2 give a highest
    /// index of 2. Only team 1 has more than one player, so a single order is posted, holding those
    /// two players' empire indices.
    /// </summary>
    void IAllianceRepositoryServiceControl.OnServerBeginTurn()
    {
      if (this.teamsCreated)
        return;
      IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
      global::Game.AssertNotNull(playerRepositoryService);
      int highestTeamIndex = 0;
      IList<Player> playerList = playerRepositoryService.AsReadOnlyList();
      for (int index = 0; index < playerList.Count; ++index)
      {
        int teamIndex = playerList[index].TeamIndex;
        if (teamIndex > highestTeamIndex)
          highestTeamIndex = teamIndex;
      }
      IPlayerControllerRepositoryControl controlRepositoryControl = (IPlayerControllerRepositoryControl) Services.GetService<IPlayerControllerRepositoryService>();
      PlayerController playerControllerById = controlRepositoryControl.GetPlayerControllerById((StaticString) "server");
      global::Game.AssertNotNull(playerControllerById);
      // Team index 0 is grouped like any other, and a team with a single player gets no order.
      for (int teamIndex = 0; teamIndex <= highestTeamIndex; ++teamIndex)
      {
        if (playerList.Count<Player>(p => p.TeamIndex == teamIndex) > 1)
        {
          // The order lists the empire indices of that team's players in player-list order and is
          // posted through the controller whose id is "server".
          Cyrotor.Unity.Game.Orders.Order order = new OrderCreateTeam(playerList.Where<Player>(p => p.TeamIndex == teamIndex).Select<Player, int>(p => p.Empire.Index).ToArray<int>());
          playerControllerById.PostOrder(order);
        }
      }
      this.teamsCreated = true;
    }
    /// <summary>
    /// The static context is cleared but not set to null, so a later manager reuses it and keeps
    /// the already parsed formula tokens.
    /// </summary>
    protected override void Releasing()
    {
      base.Releasing();
      if (DiplomaticAlliancesManager.maxEmpirePerAllianceInterpreterContext == null)
        return;
      DiplomaticAlliancesManager.maxEmpirePerAllianceInterpreterContext.Clear();
    }
    private void NotifyAllianceCollectionChange(Alliance alliance, CollectionChangeAction action)
    {
      if (this.OnAllianceCollectionChange == null)
        return;
      this.OnAllianceCollectionChange(this, new CollectionChangeEventArgs(action, alliance));
    }
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
      base.SerializeAttributes(serializer, versionProvider);
      this.teamsCreated = serializer.SerializeAttribute<bool>("TeamsCreated", this.teamsCreated);
    }
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
      // Deserialization replaces the list and the name entries wholesale; a non-null entry array
      // then stops LoadAllianceNamesFromDatabaseIfNecessary from resetting the saved use counts.
      this.alliances = serializer.SerializeElement<Alliance>("Alliances", this.alliances, "Alliance");
      this.allianceGuiDescriptors = serializer.SerializeElement<DiplomaticAlliancesManager.AllianceGuiDescriptors>("AllianceGuiDescriptors", this.allianceGuiDescriptors, "AllianceGuiDescriptor");
    }
    /// <summary>
    /// The formula text is read from the runtime registry and tokenized into reverse Polish
    /// notation only while the shared context is still null; a parse error is only logged. Each
    /// call registers MajorEmpiresCount in the context, evaluates under a lock on it and rounds to
    /// the nearest int, e.g. 3.6 becomes 4. An evaluation error is logged and 0 is returned.
    /// </summary>
    private static int ComputeMaxEmpiresPerAlliance(Game game)
    {
      if (DiplomaticAlliancesManager.maxEmpirePerAllianceInterpreterContext == null)
      {
        DiplomaticAlliancesManager.maxEmpirePerAllianceInterpreterContext = new InterpreterContext();
        string input = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>((StaticString) "Gameplay/Diplomacy/Alliance/MaxEmpires");
        try
        {
          DiplomaticAlliancesManager.maxEmpirePerAllianceFormulaTokens = Cyrotor.Unity.Framework.Interpreter.TokenizeToReversePolishNotation(input);
        }
        catch (Exception ex)
        {
          Diagnostics.LogError("An exception has been raised while parsing the MaxEmpires formula : {0}", ex.ToString());
        }
      }
      lock (DiplomaticAlliancesManager.maxEmpirePerAllianceInterpreterContext)
      {
        DiplomaticAlliancesManager.maxEmpirePerAllianceInterpreterContext.Register((StaticString) "MajorEmpiresCount", game.MajorEmpiresCount);
        try
        {
          return Mathf.RoundToInt((float) Cyrotor.Unity.Framework.Interpreter.Execute(DiplomaticAlliancesManager.maxEmpirePerAllianceFormulaTokens, DiplomaticAlliancesManager.maxEmpirePerAllianceInterpreterContext));
        }
        catch (Exception ex)
        {
          Diagnostics.LogError("An exception has been raised while executing the MaxEmpiresPerAlliance formula : {0}", ex.ToString());
        }
      }
      return 0;
    }
    /// <summary>
    /// The first pass finds the lowest use count among free entries, and the second collects the
    /// free entries that have that count. Example: entries with counts 2 (in use), 1, 1 and 3 give
    /// a least count of 1 and two candidates. With no free entry it logs and returns null. It reads
    /// the entry array, so LoadGame or deserialization must have filled it.
    /// </summary>
    public StaticString GetAllianceGuiElement()
    {
      int leastUses = int.MaxValue;
      for (int index = 0; index < this.allianceGuiDescriptors.Length; ++index)
      {
        if (!this.allianceGuiDescriptors[index].IsCurrentlyUsed)
          leastUses = Math.Min(leastUses, this.allianceGuiDescriptors[index].NumberOfUses);
      }
      if (leastUses == int.MaxValue)
      {
        global::Game.LogError("Could not find the least used alliance gui element.", new object[0]);
        return null;
      }
      List<DiplomaticAlliancesManager.AllianceGuiDescriptors> allianceGuiDescriptorsList = new List<DiplomaticAlliancesManager.AllianceGuiDescriptors>();
      for (int index = 0; index < this.allianceGuiDescriptors.Length; ++index)
      {
        if (!this.allianceGuiDescriptors[index].IsCurrentlyUsed && this.allianceGuiDescriptors[index].NumberOfUses == leastUses)
          allianceGuiDescriptorsList.Add(this.allianceGuiDescriptors[index]);
      }
      DiplomaticAlliancesManager.AllianceGuiDescriptors allianceGuiDescriptors = allianceGuiDescriptorsList[new Cyrotor.Utilities.Random().Next(0, allianceGuiDescriptorsList.Count - 1)];
      // Marks the chosen entry as in use and adds one to its use count.
      allianceGuiDescriptors.Lock();
      return allianceGuiDescriptors.GuiElementName;
    }
    /// <summary>
    /// The loop does not stop at a match, so when several entries share the name, the last one is
    /// unlocked. Unlocking keeps NumberOfUses, so later picks still favour names handed out less
    /// often.
    /// </summary>
    public void ReleaseAllianceGuiElement(AllianceGuiElement allianceGuiElement)
    {
      if (allianceGuiElement == null)
        throw new ArgumentNullException("allianceGuiElement");
      DiplomaticAlliancesManager.AllianceGuiDescriptors allianceGuiDescriptors = null;
      for (int index = 0; index < this.allianceGuiDescriptors.Length; ++index)
      {
        if (this.allianceGuiDescriptors[index].GuiElementName == allianceGuiElement.Name)
          allianceGuiDescriptors = this.allianceGuiDescriptors[index];
      }
      if (allianceGuiDescriptors == null)
      {
        global::Game.LogError("No alliance gui descriptor bond to '{0}'.", new object[1]
        {
           allianceGuiElement.Name
        });
      }
      else
        allianceGuiDescriptors.Unlock();
    }
    /// <summary>
    /// Does nothing when entries already exist, for example from a save. Otherwise it creates one
    /// fresh entry per database value: free, with zero uses.
    /// </summary>
    private void LoadAllianceNamesFromDatabaseIfNecessary()
    {
      if (this.allianceGuiDescriptors != null)
        return;
      IDatabase<AllianceGuiElement> database = Databases.GetDatabase<AllianceGuiElement>(false);
      global::Game.AssertNotNull(database);
      AllianceGuiElement[] values = database.GetValues();
      this.allianceGuiDescriptors = new DiplomaticAlliancesManager.AllianceGuiDescriptors[values.Length];
      for (int index = 0; index < values.Length; ++index)
        this.allianceGuiDescriptors[index] = new DiplomaticAlliancesManager.AllianceGuiDescriptors(values[index].Name);
    }
    /// <summary>
    /// The repository service is bound before this manager publishes itself as
    /// IAllianceRepositoryService.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
      yield return base.BindServices(serviceContainer);
      yield return this.BindService<IGameEntityRepositoryService>(service => this.gameEntityRepository = service);
      serviceContainer.AddService<IAllianceRepositoryService>(this);
    }
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
      base.UnbindServices(serviceContainer);
      serviceContainer.RemoveService<IAllianceRepositoryService>();
    }

    /// <summary>
    /// Name entry for the allocation in GetAllianceGuiElement; its state is serialized as three
    /// attributes.
    /// </summary>
    private class AllianceGuiDescriptors : ISerializable
    {
      public AllianceGuiDescriptors(StaticString guiElementName)
      {
        this.GuiElementName = guiElementName;
        this.IsCurrentlyUsed = false;
        this.NumberOfUses = 0;
      }
      /// <summary>
      /// Leaves every property at its default; SerializeAttributes then sets them all.
      /// </summary>
      private AllianceGuiDescriptors()
      {
      }
      public StaticString GuiElementName { get; private set; }
      public bool IsCurrentlyUsed { get; private set; }
      public int NumberOfUses { get; private set; }
      public void Lock()
      {
        this.IsCurrentlyUsed = true;
        ++this.NumberOfUses;
      }
      public void Unlock()
      {
        this.IsCurrentlyUsed = false;
      }
      public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
      {
        this.GuiElementName = serializer.SerializeAttribute<StaticString>("GuiElementName", this.GuiElementName);
        this.IsCurrentlyUsed = serializer.SerializeAttribute<bool>("IsCurrentlyUsed", this.IsCurrentlyUsed);
        this.NumberOfUses = serializer.SerializeAttribute<int>("NumberOfUses", this.NumberOfUses);
      }
      public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
      {
      }
    }
  }
