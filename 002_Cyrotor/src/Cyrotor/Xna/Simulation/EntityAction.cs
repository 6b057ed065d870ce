/*
 * Models a game action started by an entity and carries it through a state machine from
 * initialization to finalization. Along the way it charges resource costs and applies alterations
 * to entities selected by the definition's filters. ServerInitialize fixes the costs, and
 * ClientExecute then runs each client step whose state matches, in order, so one call can chain
 * several steps. Load resolves the initiator from its saved GUID, loads the context, applies
 * filter alterations and subscribes to the initiator's orbit or docked collections so later
 * arrivals and departures are handled. Finalization unsubscribes, removes every recorded
 * alteration and releases the definition, initiator and context.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
namespace Cyrotor.Xna.Simulation
{
  using Game = global::Game;
  public abstract class EntityAction : ISerializable, ISerializationFilter, IBinarySerializable
  {
    /// <summary>
    /// Per-resource amounts fixed for this action: filled by ServerInitialize or Deserialize,
    /// debited in ClientStart and paid back by CancelAction(true).
    /// </summary>
    protected EntityActionComputedCost[] computedCosts;
    /// <summary>
    /// Kept in step with Initiator by its setter, so the initiator survives serialization as an ID
    /// that Load resolves again.
    /// </summary>
    private GameEntityGUID initiatorGUID;
    private IEntityActionInitiator privateInitiator;
    /// <summary>
    /// Each record holds an altered entity plus its filter and alteration indices, so the matching
    /// definition can be looked up again at removal.
    /// </summary>
    private readonly List<EntityAlteration> entityAlterations = new List<EntityAlteration>();

    public EntityAction(ulong entityActionID, EntityActionDefinition definition, IEntityActionInitiator initiator, EntityActionContext context)
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.ctor", this.GetType());
      Game.AssertNotNull((object) definition);
      Game.AssertNotNull((object) initiator);
      // A null context is accepted only when the definition does not need one; Serialize writes
      // the context whenever IsContextNeeded is set.
      Game.Assert(context != null || !definition.IsContextNeeded, "{0} requires a context", this.GetType());
      this.Id = entityActionID;
      this.Definition = definition;
      this.Initiator = initiator;
      this.Context = context;
      this.State = EntityActionState.WaitingForInitialization;
    }

    /// <summary>
    /// Leaves every property unset; they must come from SerializeAttributes and SerializeElements,
    /// or from Deserialize, before Load runs.
    /// </summary>
    protected EntityAction()
    {
    }

    /// <summary>
    /// Applies every filter's alterations to every entity the filter currently selects, recording
    /// each one in entityAlterations. The list must be empty on entry, so this runs once per Load.
    /// The last-alteration flag is true only for a filter's final alteration, and each entity is
    /// refreshed once after all its alterations, through its wrapper or its simulation object.
    /// </summary>
    private void ApplyAlterations()
    {
      Game.AssertNotNull((object) this.Definition);
      if (this.Definition.EntityFilters == null)
        return;
      Game.AssertNotNull((object) this.entityAlterations);
      Game.Assert(this.entityAlterations.Count == 0);
      for (int filterIndex = 0; filterIndex < this.Definition.EntityFilters.Length; ++filterIndex)
      {
        EntityFilterDefinition entityFilter = this.Definition.EntityFilters[filterIndex];
        Game.AssertNotNull((object) entityFilter);
        if (entityFilter.AlterationDefinitions != null && entityFilter.AlterationDefinitions.Length != 0)
        {
          foreach (IGameEntity filteredEntity in this.GetEntitiesFromFilter(entityFilter))
          {
            for (int alterationIndex = 0; alterationIndex < entityFilter.AlterationDefinitions.Length; ++alterationIndex)
            {
              EntityAlterationDefinition alterationDefinition = entityFilter.AlterationDefinitions[alterationIndex];
              Game.AssertNotNull((object) alterationDefinition);
              this.entityAlterations.Add(new EntityAlteration(filteredEntity, filterIndex, alterationIndex));
              alterationDefinition.ApplyAlteration(filteredEntity, alterationIndex == entityFilter.AlterationDefinitions.Length - 1);
            }
            SimulationObjectWrapper simulationObjectWrapper = filteredEntity as SimulationObjectWrapper;
            if (simulationObjectWrapper != null)
              simulationObjectWrapper.Refresh(false);
            else if (filteredEntity is ISimulationObjectProvider && ((ISimulationObjectProvider) filteredEntity).SimulationObject != null)
              ((ISimulationObjectProvider) filteredEntity).SimulationObject.Refresh();
          }
        }
      }
    }

    /// <summary>
    /// Handles one entity reported as added by a watched collection, recording and applying every
    /// alteration of each filter whose selection contains it. Unlike the full pass, it does not
    /// require entityAlterations to be empty.
    /// </summary>
    private void ApplyAlterations(IGameEntity gameEntity)
    {
      Game.AssertNotNull((object) this.Definition);
      if (this.Definition.EntityFilters == null)
        return;
      Game.AssertNotNull((object) this.entityAlterations);
      for (int filterIndex = 0; filterIndex < this.Definition.EntityFilters.Length; ++filterIndex)
      {
        EntityFilterDefinition entityFilter = this.Definition.EntityFilters[filterIndex];
        Game.AssertNotNull((object) entityFilter);
        if (entityFilter.AlterationDefinitions != null)
        {
          // Entities added later are matched against the filtered list, with the same
          // IsEntityValid check. This method does not refresh them.
          foreach (IGameEntity filteredEntity in this.GetEntitiesFromFilter(entityFilter))
          {
            if (filteredEntity == gameEntity)
            {
              for (int alterationIndex = 0; alterationIndex < entityFilter.AlterationDefinitions.Length; ++alterationIndex)
              {
                EntityAlterationDefinition alterationDefinition = entityFilter.AlterationDefinitions[alterationIndex];
                Game.AssertNotNull((object) alterationDefinition);
                this.entityAlterations.Add(new EntityAlteration(gameEntity, filterIndex, alterationIndex));
                alterationDefinition.ApplyAlteration(gameEntity, alterationIndex == entityFilter.AlterationDefinitions.Length - 1);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes every recorded alteration, passing true as the last argument for each, then empties
    /// the list. Definitions are looked up through Definition, so this must run before Release
    /// clears it, as ClientFinalize does.
    /// </summary>
    private void RemoveAlterations()
    {
      Game.AssertNotNull((object) this.entityAlterations);
      for (int index = 0; index < this.entityAlterations.Count; ++index)
      {
        EntityAlteration entityAlteration = this.entityAlterations[index];
        EntityAlterationDefinition alterationDefinition = entityAlteration.GetAlterationDefinition(this.Definition);
        Game.AssertNotNull((object) alterationDefinition);
        alterationDefinition.RemoveAlteration(entityAlteration.GameEntity, true);
      }
      this.entityAlterations.Clear();
    }

    /// <summary>
    /// Strips only the alterations recorded for one entity, walking backwards so RemoveAt does not
    /// skip the next record, then refreshes that entity once. A null entity throws
    /// ArgumentNullException, and so does an event element that is not an IGameEntity.
    /// </summary>
    private void RemoveAlterations(IGameEntity gameEntity)
    {
      if (gameEntity == null)
        throw new ArgumentNullException("gameEntity");
      Game.AssertNotNull((object) this.entityAlterations);
      for (int index = this.entityAlterations.Count - 1; index >= 0; --index)
      {
        EntityAlteration entityAlteration = this.entityAlterations[index];
        if (entityAlteration.GameEntity == gameEntity)
        {
          EntityAlterationDefinition alterationDefinition = entityAlteration.GetAlterationDefinition(this.Definition);
          Game.AssertNotNull((object) alterationDefinition);
          alterationDefinition.RemoveAlteration(entityAlteration.GameEntity, false);
          this.entityAlterations.RemoveAt(index);
        }
      }
      SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
      if (simulationObjectWrapper != null)
        simulationObjectWrapper.Refresh(false);
      else if (gameEntity is ISimulationObjectProvider && ((ISimulationObjectProvider) gameEntity).SimulationObject != null)
        ((ISimulationObjectProvider) gameEntity).SimulationObject.Refresh();
    }

    /// <summary>
    /// Yields the initiator's orbit entities when it provides them. It yields nothing when the
    /// initiator is not a provider or the provider returns null. Subclasses may override it.
    /// </summary>
    protected virtual IEnumerable<IGameEntity> GetOrbitEntities()
    {
      IEntityActionContextProvider_OrbitEntities entityProvider = this.Initiator as IEntityActionContextProvider_OrbitEntities;
      if (entityProvider != null)
      {
        IEnumerable<IGameEntity> orbitEntities = entityProvider.GetOrbitEntities();
        if (orbitEntities != null)
        {
          foreach (IGameEntity gameEntity in orbitEntities)
            yield return gameEntity;
        }
      }
    }

    /// <summary>
    /// Same pattern as GetOrbitEntities, for docked entities.
    /// </summary>
    protected virtual IEnumerable<IGameEntity> GetDockedEntities()
    {
      IEntityActionContextProvider_DockedEntities entityProvider = this.Initiator as IEntityActionContextProvider_DockedEntities;
      if (entityProvider != null)
      {
        IEnumerable<IGameEntity> dockedEntities = entityProvider.GetDockedEntities();
        if (dockedEntities != null)
        {
          foreach (IGameEntity gameEntity in dockedEntities)
            yield return gameEntity;
        }
      }
    }

    /// <summary>
    /// Subscribes to the initiator's collection-change events for each location any filter uses.
    /// Locations are OR-ed across all filters first, so one handler is attached per event even when
    /// several filters share a location. For example, filters at OrbitEntities and DockedEntities
    /// subscribe to both events, while filters only at Self subscribe to none.
    /// </summary>
    private void BindEntityFilters()
    {
      Game.AssertNotNull((object) this.Definition);
      EntityLocationType entityLocationType = EntityLocationType.None;
      if (this.Definition.EntityFilters != null)
      {
        for (int index = 0; index < this.Definition.EntityFilters.Length; ++index)
        {
          EntityFilterDefinition entityFilter = this.Definition.EntityFilters[index];
          Game.AssertNotNull((object) entityFilter);
          entityLocationType |= entityFilter.Location;
        }
      }
      if ((entityLocationType & EntityLocationType.OrbitEntities) == EntityLocationType.OrbitEntities)
      {
        IEntityActionContextProvider_OrbitEntities orbitEntitiesProvider = this.Initiator as IEntityActionContextProvider_OrbitEntities;
        if (orbitEntitiesProvider != null)
          orbitEntitiesProvider.OnOrbitEntitiesCollectionChanged += new CollectionChangeEventHandler(this.EntityProvider_OnEntitiesCollectionChange);
      }
      if ((entityLocationType & EntityLocationType.DockedEntities) != EntityLocationType.DockedEntities)
        return;
      IEntityActionContextProvider_DockedEntities dockedEntitiesProvider = this.Initiator as IEntityActionContextProvider_DockedEntities;
      if (dockedEntitiesProvider == null)
        return;
      dockedEntitiesProvider.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.EntityProvider_OnEntitiesCollectionChange);
    }

    /// <summary>
    /// Keeps alterations current as entities join or leave the initiator's collections; change
    /// actions other than Add and Remove are ignored.
    /// </summary>
    private void EntityProvider_OnEntitiesCollectionChange(object sender, CollectionChangeEventArgs eventArgs)
    {
      switch (eventArgs.Action)
      {
        case CollectionChangeAction.Add:
          this.ApplyAlterations(eventArgs.Element as IGameEntity);
          break;
        case CollectionChangeAction.Remove:
          this.RemoveAlterations(eventArgs.Element as IGameEntity);
          break;
      }
    }

    /// <summary>
    /// Lists candidates by the exact Location value: Self yields only the initiator, and the other
    /// two delegate to the overridable getters. A Location that combines several flags matches no
    /// case and yields nothing.
    /// </summary>
    private IEnumerable<IGameEntity> GetAllEntitiesFromFilter(EntityFilterDefinition filterDefinition)
    {
      if (filterDefinition == null)
        throw new ArgumentNullException("filterDefinition");
      switch (filterDefinition.Location)
      {
        case EntityLocationType.Self:
          yield return this.Initiator;
          break;
        case EntityLocationType.OrbitEntities:
          IEnumerable<IGameEntity> orbitEntities = this.GetOrbitEntities();
          if (orbitEntities != null)
          {
            foreach (IGameEntity gameEntity in orbitEntities)
              yield return gameEntity;
          }
          break;
        case EntityLocationType.DockedEntities:
          IEnumerable<IGameEntity> dockedEntities = this.GetDockedEntities();
          if (dockedEntities != null)
          {
            foreach (IGameEntity gameEntity in dockedEntities)
              yield return gameEntity;
          }
          break;
      }
    }

    /// <summary>
    /// Keeps only candidates the filter accepts for this initiator. It is lazy, so the result
    /// reflects the collections at the moment it is enumerated.
    /// </summary>
    private IEnumerable<IGameEntity> GetEntitiesFromFilter(EntityFilterDefinition filterDefinition)
    {
      if (filterDefinition == null)
        throw new ArgumentNullException("filterDefinition");
      foreach (IGameEntity gameEntity in this.GetAllEntitiesFromFilter(filterDefinition))
      {
        if (filterDefinition.IsEntityValid(this.Initiator, gameEntity))
          yield return gameEntity;
      }
    }

    /// <summary>
    /// Mirror of BindEntityFilters: it computes the same location set so every handler attached
    /// there is detached. It reads Definition, so it must run before Release.
    /// </summary>
    private void UnbindEntityFilters()
    {
      Game.AssertNotNull((object) this.Definition);
      EntityLocationType entityLocationType = EntityLocationType.None;
      if (this.Definition.EntityFilters != null)
      {
        for (int index = 0; index < this.Definition.EntityFilters.Length; ++index)
        {
          EntityFilterDefinition entityFilter = this.Definition.EntityFilters[index];
          Game.AssertNotNull((object) entityFilter);
          entityLocationType |= entityFilter.Location;
        }
      }
      if ((entityLocationType & EntityLocationType.OrbitEntities) == EntityLocationType.OrbitEntities)
      {
        IEntityActionContextProvider_OrbitEntities orbitEntitiesProvider = this.Initiator as IEntityActionContextProvider_OrbitEntities;
        if (orbitEntitiesProvider != null)
          orbitEntitiesProvider.OnOrbitEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.EntityProvider_OnEntitiesCollectionChange);
      }
      if ((entityLocationType & EntityLocationType.DockedEntities) != EntityLocationType.DockedEntities)
        return;
      IEntityActionContextProvider_DockedEntities dockedEntitiesProvider = this.Initiator as IEntityActionContextProvider_DockedEntities;
      if (dockedEntitiesProvider == null)
        return;
      dockedEntitiesProvider.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.EntityProvider_OnEntitiesCollectionChange);
    }

    /// <summary>
    /// Base actions opt out of attribute and element serialization; EmpireLocalAction overrides
    /// this to return false.
    /// </summary>
    public virtual bool SkipSerialization
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// The value returned by the serializer is assigned back, so the same code restores Id and
    /// State when the serializer reads.
    /// </summary>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
      this.Id = serializer.SerializeAttribute<ulong>("Id", this.Id);
      this.State = serializer.SerializeAttribute<EntityActionState>("State", this.State);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
      // The definition is stored as a reference into the EntityActionDefinition database, and the
      // context is written with its type name and may be absent.
      this.Definition = (EntityActionDefinition) serializer.SerializeElement<DatabaseElementSerializer<EntityActionDefinition>>("DefinitionReference", new DatabaseElementSerializer<EntityActionDefinition>(this.Definition, Databases.GetDatabase<EntityActionDefinition>(false)));
      this.initiatorGUID = serializer.SerializeElement<GameEntityGUID>("GameEntityGUID", this.initiatorGUID);
      this.computedCosts = serializer.SerializeElement<EntityActionComputedCost>("Costs", this.computedCosts);
      this.Context = serializer.SerializeElement<EntityActionContext>("Context", this.Context, SerializationOption.SerializeTypeName | SerializationOption.Optional);
    }

    public EntityActionDefinition Definition { get; private set; }

    public IEntityActionInitiator Initiator
    {
      get
      {
        return this.privateInitiator;
      }
      // Setting the initiator also rewrites initiatorGUID; a null value resets it to
      // GameEntityGUID.Zero, so Release clears both.
      private set
      {
        this.privateInitiator = value;
        this.initiatorGUID = value != null ? value.GUID : GameEntityGUID.Zero;
      }
    }

    public EntityActionContext Context { get; private set; }

    public ulong Id { get; private set; }

    public EntityActionState State { get; private set; }

    public bool HasTurnBegun { get; set; }

    /// <summary>
    /// Uses initiatorGUID rather than Initiator, so the text is available before Load resolves the
    /// initiator.
    /// </summary>
    public override string ToString()
    {
      if (this.Context != null)
        return string.Format("{0}#{1} GameEntity: {2} State: {3} Context: {4}", new object[5]
        {
           this.Definition.Name,
           this.Id,
           this.initiatorGUID,
           this.State,
           this.Context
        });
      return string.Format("{0}#{1} GameEntity: {2} State: {3} Context: null", new object[4]
      {
         this.Definition.Name,
         this.Id,
         this.initiatorGUID,
         this.State
      });
    }

    /// <summary>
    /// Binary layout, which Deserialize reads back in the same order: definition name, initiator
    /// GUID, Id, State as a byte, then the cost count with a name and a float per cost. A flag
    /// follows, and when it is set, the context's full type name and its own data. computedCosts
    /// must already be set, and Context must be non-null whenever the definition needs one.
    /// </summary>
    public virtual void Serialize(BinaryWriter writer)
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.Serialize()", this.GetType());
      writer.Write((string) this.Definition.Name);
      writer.Write((ulong) this.initiatorGUID);
      writer.Write(this.Id);
      // State is narrowed to a byte, so every EntityActionState value must fit in 0 to 255.
      writer.Write((byte) this.State);
      writer.Write(this.computedCosts.Length);
      for (int index = 0; index < this.computedCosts.Length; ++index)
      {
        writer.Write((string) this.computedCosts[index].ResourceName);
        writer.Write(this.computedCosts[index].Value);
      }
      if (this.Definition.IsContextNeeded)
      {
        writer.Write(true);
        writer.Write(this.Context.GetType().FullName);
        this.Context.Serialize(writer);
      }
      else
        writer.Write(false);
    }

    /// <summary>
    /// Rebuilds what Serialize wrote except Initiator: only its GUID comes back, and Load must run
    /// afterwards to resolve it and apply alterations.
    /// </summary>
    public virtual void Deserialize(BinaryReader reader)
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.Deserialize()", this.GetType());
      string name = reader.ReadString();
      this.Definition = EntityActionDefinition.GetEntityActionDefinition((StaticString) name);
      Game.AssertNotNull((object) this.Definition);
      this.initiatorGUID = (GameEntityGUID) reader.ReadUInt64();
      this.Id = reader.ReadUInt64();
      this.State = (EntityActionState) reader.ReadByte();
      int costCount = reader.ReadInt32();
      // Rejects negative counts and, on seekable streams, any count the remaining bytes cannot
      // hold. Each cost takes at least 5 bytes (a one-byte string length prefix plus a 4-byte
      // float). With 23 bytes left, 23 / 5 gives 4, so a count of 5 throws.
      if (costCount < 0 || reader.BaseStream.CanSeek && costCount > (reader.BaseStream.Length - reader.BaseStream.Position) / 5L)
        throw new InvalidDataException(string.Format("Invalid cost count {0}.", costCount));
      this.computedCosts = new EntityActionComputedCost[costCount];
      for (int index = 0; index < costCount; ++index)
      {
        string resourceName = reader.ReadString();
        float costValue = reader.ReadSingle();
        this.computedCosts[index] = new EntityActionComputedCost((StaticString) resourceName, costValue);
      }
      if (!reader.ReadBoolean())
        return;
      string typeName = reader.ReadString();
      // Resolves the full type name written by Serialize; a name that cannot be resolved gives
      // null.
      Type type = Type.GetType(typeName);
      Game.AssertNotNull((object) type);
      // Only concrete EntityActionContext subtypes are instantiated; anything else throws
      // InvalidDataException.
      if (type == null || type.IsAbstract || !typeof(EntityActionContext).IsAssignableFrom(type))
        throw new InvalidDataException(string.Format("Unexpected context type {0}.", typeName));
      // GetUninitializedObject runs no constructor and no field initializers, so
      // Context.Deserialize must set all of the context's state.
      this.Context = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type) as EntityActionContext;
      Game.AssertNotNull((object) this.Context);
      this.Context.Deserialize(reader);
    }

    /// <summary>
    /// Compares by the numeric order of EntityActionState: only states declared before
    /// WaitingForFinalization can be cancelled.
    /// </summary>
    public virtual bool CanBeCancelled()
    {
      return this.State < EntityActionState.WaitingForFinalization;
    }

    /// <summary>
    /// Must follow construction or deserialization. It resolves Initiator from initiatorGUID
    /// through the entity repository and returns false if that entity is missing. It then loads
    /// recorded alterations and the context. Only after that does it apply filter alterations and
    /// bind collection events, because filtering reads Initiator. If the context fails to load, it
    /// returns false before any alteration is applied.
    /// </summary>
    public virtual bool Load()
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.Load()", this.GetType());
      IGameEntity gameEntity;
      if (Services.GetService<IGameEntityRepositoryService>().TryGetValue(this.initiatorGUID, out gameEntity))
      {
        // An entity that is not an IEntityActionInitiator leaves Initiator null here.
        this.Initiator = gameEntity as IEntityActionInitiator;
      }
      else
      {
        Game.LogWarning("Could not retrieve entity #{0}.", this.initiatorGUID);
        return false;
      }
      for (int index = 0; index < this.entityAlterations.Count; ++index)
        this.entityAlterations[index].Load();
      if (this.Context != null && !this.Context.Load())
        return false;
      this.ApplyAlterations();
      this.BindEntityFilters();
      return true;
    }

    /// <summary>
    /// Clears the definition, initiator and context, disposing the context first. Overrides that
    /// still need Definition, for example to remove their own alterations, must finish that before
    /// calling this.
    /// </summary>
    public virtual void Release()
    {
      this.Definition = null;
      this.Initiator = null;
      if (this.Context != null)
      {
        this.Context.Dispose();
        this.Context = null;
      }
    }

    /// <summary>
    /// Returns a fresh list, empty when the definition has no costs, so callers can change it
    /// without touching the definition.
    /// </summary>
    public virtual List<ICost> GetCosts()
    {
      List<ICost> costList = new List<ICost>();
      if (this.Definition.Costs != null)
        costList.AddRange(this.Definition.Costs);
      return costList;
    }

    /// <summary>
    /// Runs each client step whose state is current, in a fixed order, and each step advances
    /// State, so one call can move the action through several steps. Example: from
    /// WaitingForInitialization with ActionOverTime false, the states go Initialized, Terminated,
    /// WaitingForFinalization, then Finalized, and the action is released. With ActionOverTime
    /// true, the same call stops after ClientUpdate in Main.
    /// </summary>
    public void ClientExecute()
    {
      if (this.State == EntityActionState.WaitingForInitialization)
        this.ClientInitialize();
      if (this.State == EntityActionState.Initialized)
        this.ClientStart();
      if (this.State == EntityActionState.Main)
        this.ClientUpdate();
      if (this.State == EntityActionState.Terminated)
        this.ClientTerminate();
      if (this.State == EntityActionState.Cancelled)
        this.ClientCancel();
      if (this.State != EntityActionState.WaitingForFinalization)
        return;
      this.ClientFinalize();
    }

    /// <summary>
    /// A refund pays each computed cost back as a positive transfer, mirroring the negative debit
    /// in ClientStart. A failed transfer is logged as a warning and the rest continue. The action
    /// is then marked Cancelled and, in the base steps, driven through ClientCancel and
    /// ClientFinalize, which release it.
    /// </summary>
    public virtual void CancelAction(bool refund = false)
    {
      if (refund && this.computedCosts != null && this.computedCosts.Length > 0)
      {
        ICostResolutionContext resolutionContext = this.Initiator as ICostResolutionContext;
        Game.AssertNotNull(!(resolutionContext == null));
        Game.AssertNotNull((object) resolutionContext.Empire);
        DepartmentOfTheTreasury departmentOfTheTreasury = resolutionContext.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull((object) departmentOfTheTreasury);
        for (int index = 0; index < this.computedCosts.Length; ++index)
        {
          EntityActionComputedCost computedCost = this.computedCosts[index];
          Game.AssertNotNull((object) computedCost);
          float refundAmount = computedCost.Value;
          if (!departmentOfTheTreasury.TryTransferResources(resolutionContext.StockLocationSimulationObject, computedCost.ResourceName, refundAmount))
            Game.LogWarning("The entity action {0} failed to refund {1} {2}.", this.Definition.Name, refundAmount, computedCost.ResourceName);
        }
        if (GameManager.Preferences.EntityActionsCompleteLogs)
          Game.Log("[EntityActions] {0}.RefundedCosts = x{1}", this.GetType(), this.computedCosts.Length);
      }
      this.State = EntityActionState.Cancelled;
      this.ClientExecute();
    }

    /// <summary>
    /// Marks the action Terminated and lets ClientExecute run ClientTerminate and then
    /// ClientFinalize.
    /// </summary>
    public virtual void TerminateAction()
    {
      this.State = EntityActionState.Terminated;
      this.ClientExecute();
    }

    /// <summary>
    /// Only sets the state; ClientExecute has no step for WaitingForTerminationSignal, so the
    /// action waits until TerminateAction or CancelAction is called.
    /// </summary>
    public void SetAsWaitingForTerminationSignal()
    {
      this.State = EntityActionState.WaitingForTerminationSignal;
    }

    /// <summary>
    /// Stores each definition cost, bonuses included, for this initiator in computedCosts. If the
    /// initiator is not an ICostResolutionContext, the array is empty, so ClientStart debits
    /// nothing and a refund pays nothing back. It always returns true.
    /// </summary>
    public virtual bool ServerInitialize()
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.ServerInitialize()", this.GetType());
      List<ICost> costs = this.GetCosts();
      ICostResolutionContext initiator = this.Initiator as ICostResolutionContext;
      if (costs != null && initiator != null)
      {
        this.computedCosts = new EntityActionComputedCost[costs.Count];
        for (int index = 0; index < costs.Count; ++index)
        {
          ICost cost = costs[index];
          float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(initiator, this.Definition, cost, null);
          this.computedCosts[index] = new EntityActionComputedCost(cost.ResourceName, productionCostWithBonus);
        }
        if (GameManager.Preferences.EntityActionsCompleteLogs)
          Game.Log("[EntityActions] {0}.Costs = x{1}", this.GetType(), costs.Count);
      }
      else
      {
        this.computedCosts = new EntityActionComputedCost[0];
        if (GameManager.Preferences.EntityActionsCompleteLogs)
          Game.Log("[EntityActions] {0}.Costs = x0", this.GetType());
      }
      return true;
    }

    /// <summary>
    /// Turn hooks below are empty here; subclasses override the ones they need.
    /// </summary>
    public virtual void ServerUpdate(PlayerController playerController)
    {
    }

    public virtual void ServerEndTurn()
    {
    }

    public virtual void ServerTurnEnded(PlayerController serverPlayerController)
    {
    }

    public virtual void ServerBeginTurn(PlayerController serverPlayerController)
    {
    }

    public virtual void ServerTerminate()
    {
      if (!GameManager.Preferences.EntityActionsCompleteLogs)
        return;
      Game.Log("[EntityActions] {0}.ServerTerminate()", this.GetType());
    }

    public virtual void ServerCancel()
    {
      if (!GameManager.Preferences.EntityActionsCompleteLogs)
        return;
      Game.Log("[EntityActions] {0}.ServerCancel()", this.GetType());
    }

    public virtual void ClientEndTurn()
    {
    }

    public virtual void ClientBeginTurn()
    {
    }

    /// <summary>
    /// In the base class each client step logs and advances State. An override that neither sets
    /// the next state nor calls the base method leaves ClientExecute stopped at its current step.
    /// </summary>
    protected virtual void ClientInitialize()
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.ClientInitialize()", this.GetType());
      this.State = EntityActionState.Initialized;
    }

    /// <summary>
    /// Debits each computed cost as a negative transfer from the initiator's stock location; a cost
    /// of 30 is transferred as -30. A failed debit is logged as an error but does not stop the
    /// action. Over-time actions then enter Main, and all others go straight to Terminated.
    /// </summary>
    protected virtual void ClientStart()
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.ClientStart()", this.GetType());
      if (this.computedCosts != null && this.computedCosts.Length > 0)
      {
        ICostResolutionContext initiator = this.Initiator as ICostResolutionContext;
        Game.AssertNotNull(!(initiator == null));
        Game.AssertNotNull((object) initiator.Empire);
        DepartmentOfTheTreasury departmentOfTheTreasury = initiator.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull((object) departmentOfTheTreasury);
        for (int index = 0; index < this.computedCosts.Length; ++index)
        {
          EntityActionComputedCost computedCost = this.computedCosts[index];
          Game.AssertNotNull((object) computedCost);
          float debitAmount = -computedCost.Value;
          if (!departmentOfTheTreasury.TryTransferResources(initiator.StockLocationSimulationObject, computedCost.ResourceName, debitAmount))
            Game.LogError("The entity action {0} failed to debit {1} {2}.", this.Definition.Name, debitAmount, computedCost.ResourceName);
        }
        if (GameManager.Preferences.EntityActionsCompleteLogs)
          Game.Log("[EntityActions] {0}.DebitedCosts = x{1}", this.GetType(), this.computedCosts.Length);
      }
      else if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.DebitedCosts = x0", this.GetType());
      this.State = this.Definition.ActionOverTime ? EntityActionState.Main : EntityActionState.Terminated;
    }

    /// <summary>
    /// Called by ClientExecute each time the action is in Main; empty here.
    /// </summary>
    protected virtual void ClientUpdate()
    {
    }

    protected virtual void ClientTerminate()
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.ClientTerminate()", this.GetType());
      this.State = EntityActionState.WaitingForFinalization;
    }

    protected virtual void ClientCancel()
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.ClientCancel()", this.GetType());
      this.State = EntityActionState.WaitingForFinalization;
    }

    /// <summary>
    /// Order matters: handlers are detached and alterations removed while Definition and Initiator
    /// are still set, and only then does Release clear them.
    /// </summary>
    protected virtual void ClientFinalize()
    {
      if (GameManager.Preferences.EntityActionsCompleteLogs)
        Game.Log("[EntityActions] {0}.ClientFinalize()", this.GetType());
      this.UnbindEntityFilters();
      this.RemoveAlterations();
      this.State = EntityActionState.Finalized;
      this.Release();
    }
  }
}
