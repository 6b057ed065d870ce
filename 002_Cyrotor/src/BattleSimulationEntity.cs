/*
 * Models one participant in a battle simulation by wrapping a simulation object and mirroring an
 * encounter entity. Initialize takes identity, status and a DuplicateFlat result of the reference
 * entity's simulation object. PostInitialize then builds the prerequisite context and snapshots
 * the sub-entities, and subclasses drive the PhaseStart, PhaseUpdate and PhaseEnd hooks. Status,
 * property and descriptor changes, rewards and destruction are written as report instructions into
 * a caller-supplied container. Incoming simulation events are matched against battle actions
 * indexed by event type, and each action whose prerequisites pass is launched on the simulation.
 * The two EventArgs classes at the end carry the data for the status-changed and
 * destruction-complete events.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

/// <summary>
/// Shared base for battle participants. Concrete types supply the phase hooks and may override
/// Parent, SubEntities, DestructionDuration, InitializeShieldData and UpdateStatus to change how
/// tags, filtering and destruction timing behave.
/// </summary>
public abstract class BattleSimulationEntity : SimulationObjectWrapper, IBattleSimulationEntity, IEncounterEntity, IEncounterEntityGroup
{
	/// <summary>
	/// Created once in the constructor and reused for every incoming event.
	/// CheckBattleActionsAfterBattleSimulationEvent clears its interpreter context and re-registers
	/// the owner, initiator and target each time, so its contents only describe the most recent
	/// event.
	/// </summary>
	protected   PrerequisiteContext     battleActionPrerequisiteContext;
	/// <summary>
	/// Secondary index of BattleActions keyed by the int value of each action's event prerequisite
	/// type. AddBattleAction and RemoveBattleAction keep it in step with the list. Actions without
	/// an EventPrerequisite are never indexed, so events can never launch them.
	/// </summary>
	public Dictionary<int, List<BattleActionDefinition>> battleActionsByEventType = new Dictionary<int, List<BattleActionDefinition>>();
	protected   PrerequisiteContext     prerequisiteContext;
	/// <summary>
	/// Taken from the container's LastInstructionStartTime in Destroy. UpdateDestruction adds
	/// DestructionDuration to it to decide when destruction is complete.
	/// </summary>
	protected   double                  destructionStartTime;
	/// <summary>
	/// Status copied from the reference entity during Initialize, kept alongside the live Status.
	/// </summary>
	protected   EncounterEntityStatus   initialStatus;

    #region Events

    /// <summary>
    /// This event is raised when the entity status is updating.
    /// </summary>
    public event EventHandler<BattleSimulationEntityStatusChangedEventArgs> StatusChanged;

    /// <summary>
    /// This event is raised when the entity destruction is complete.
    /// </summary>
    public event EventHandler<BattleSimulationEntityDestructionCompleteEventArgs> DestructionComplete;

    #endregion

    #region Properties

    public GameEntityGUID EncounterEntityGUID
    {
        get; 
        protected set;
    }

    /// <summary>
    /// Falls back to Undefined while no EncounterEntity has been assigned, for example before
    /// Initialize or after Dispose.
    /// </summary>
    public virtual EncounterEntityType Type
    {
        get
        {
            if (EncounterEntity != null)
            {
                return EncounterEntity.Type;
            }
            return EncounterEntityType.Undefined;
        }
    }

    public virtual Vector3 Position
    {
        get; 
        protected set;
    }

    public virtual Quaternion Rotation
    {
        get;
        protected set;
    }

    public virtual GameEntityGUID GroupEncounterGUID
    {
        get; 
        protected set;
    }

    public EncounterEntityStatus Status
    {
        get; 
        protected set;
    }

    /// <summary>
    /// A zero default means Destroy completes destruction at once. Overrides that return a longer
    /// duration defer completion to UpdateDestruction.
    /// </summary>
    public virtual double DestructionDuration
    {
        get 
        { 
            return 0.0;
        }
    }

    public bool HasBeenFullyDestroyed
    {
        get; 
        protected set;
    }

    /// <summary>
    /// Built lazily the first time it is read while a SimulationObject exists. PostInitialize also
    /// builds it eagerly and replaces any instance created earlier, so references taken before
    /// PostInitialize may be stale.
    /// </summary>
    public PrerequisiteContext PrerequisiteContext
    {
        get
        {
            if (prerequisiteContext == null && SimulationObject != null)
            {
                prerequisiteContext = new PrerequisiteContext(SimulationObject);
                prerequisiteContext.Register(InterpreterContext.ContextName, SimulationObject);
            }
            return prerequisiteContext;
        }
    }

    public virtual IEncounterEntity Parent
    {
        get
        {
            return null;
        }
    }

    public virtual IEnumerable<IEncounterEntity> SubEntities
    {
        get 
        { 
            yield break;
        }
    }

    /// <summary>
    /// Snapshot of SubEntities filled once by PostInitialize. The list-based GetFilteredSubEntities
    /// overload reads this snapshot instead of enumerating SubEntities again.
    /// </summary>
    public List<IEncounterEntity> SubEntitiesList
    {
        get;
        private set;
    }

    public EncounterEntity EncounterEntity
    {
        get;
        protected set;
    }

    public List<BattleActionDefinition> BattleActions
    {
        get;
        protected set;
    }

    public List<ShieldData> ShieldData
    {
        get;
        private set;
    }

    public IBattleSimulationEventController BattleSimulationEventController
    {
        get;
        protected set;
    }

    /// <summary>
    /// Explicit interface implementation that exposes the wrapper's own (duplicated) simulation
    /// object, not the one held by EncounterEntity.
    /// </summary>
    SimulationObject IEncounterEntity.SimulationObject
    {
        get
        {
            return base.SimulationObject;
        }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// BattleActions is not assigned here. AddBattleAction and RemoveBattleAction call into it
    /// without a null check, so a subclass must assign it before either is used.
    /// </summary>
    public BattleSimulationEntity()
    {
        this.battleActionPrerequisiteContext = new PrerequisiteContext();
        this.ShieldData = new List<ShieldData>();
        this.HasBeenFullyDestroyed = false;
        this.SubEntitiesList = new List<IEncounterEntity>();
    }

    #endregion

    #region Abstract & virtual methods

    /// <summary>
    /// Merges this entity's event prerequisite types into the caller's list without adding
    /// duplicates, and creates the list through the ref parameter when null is passed. Example:
    /// actions listening to Destruction, Destruction and Deactivation add two entries.
    /// </summary>
    public virtual void GetLinkedEventTypes(ref List<EncounterEventType> eventTypes)
    {
        if (eventTypes == null)
        {
            eventTypes = new List<EncounterEventType>();
        }
        if (BattleActions != null)
        {
            for (int i = 0; i < BattleActions.Count; i++)
            {
                BattleActionDefinition battleActionDefinition = BattleActions[i];
                if (battleActionDefinition != null && battleActionDefinition.EventPrerequisite != null && !eventTypes.Contains(battleActionDefinition.EventPrerequisite.EventType))
                {
                    eventTypes.Add(battleActionDefinition.EventPrerequisite.EventType);
                }
            }
        }
    }

    /// <summary>
    /// Base behaviour only evaluates the battle actions. Overrides that still want actions to fire
    /// must call this base method.
    /// </summary>
    public virtual void OnBattleSimulationEventRaised(BattleSimulation battleSimulation, BattleSimulationEvent battleSimulationEvent)
    {
        CheckBattleActionsAfterBattleSimulationEvent(battleSimulation, battleSimulationEvent);
    }

    public abstract void PhaseStart(BattleSimulation simulation);

    public abstract void PhaseUpdate(BattleSimulation simulation);

    public abstract void PhaseEnd(BattleSimulation simulation);

    public virtual EncounterEntityTags GetEntityTags(IEncounterEntity referenceEntity)
    {
        if (this.EncounterEntity != null)
        {
            return this.EncounterEntity.GetEntityTags(referenceEntity);
        }
        return EncounterEntityTags.None;
    }

    #endregion

    /// <summary>
    /// Null and already-present actions are ignored, so adding the same definition twice neither
    /// duplicates the list entry nor its index entry. The index bucket for the event type is
    /// created on first use.
    /// </summary>
    public void AddBattleAction(BattleActionDefinition battleAction)
    {
        if (battleAction == null)
        {
            return;
        }
        if (BattleActions.Contains(battleAction))
        {
            return;
        }
        BattleActions.Add(battleAction);
        if (battleAction.EventPrerequisite != null)
        {
            int key = (int)battleAction.EventPrerequisite.EventType;
            if (!battleActionsByEventType.ContainsKey(key))
            {
                battleActionsByEventType.Add(key, new List<BattleActionDefinition>());
            }
            battleActionsByEventType[key].Add(battleAction);
        }
    }

    /// <summary>
    /// The time argument is not consulted. global:: is needed because the EncounterEntity property
    /// hides the type of the same name, and the static helper is what computes the tags relative to
    /// referenceEntity.
    /// </summary>
    public EncounterEntityTags GetEntityTagsAtTime(double time, IEncounterEntity referenceEntity)
    {
        return global::EncounterEntity.GetEntityTags(this, referenceEntity);
    }

    /// <summary>
    /// Walks up the parent chain recursively until an ancestor passes the filter with tags computed
    /// relative to referenceEntity. It returns null at the top. With the base Parent always null,
    /// the result is null unless a subclass overrides Parent.
    /// </summary>
    public IEncounterEntity GetFilteredParent(EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        if (Parent != null)
        {
            EncounterEntityTags entityTags = global::EncounterEntity.GetEntityTags(Parent, referenceEntity);
            if (filterDefinition.IsEntityValid(Parent.Type, entityTags, Parent.PrerequisiteContext))
            {
                return Parent;
            }

            return Parent.GetFilteredParent(filterDefinition, referenceEntity);
        }
        return null;
    }

    /// <summary>
    /// Iterator method, so the EncounterEntity null check runs only when the result is enumerated,
    /// not when the method is called. Filtering is delegated with this entity's own SubEntities.
    /// </summary>
    public IEnumerable<IEncounterEntity> GetFilteredSubEntitiesAtTime(double time, IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        if (EncounterEntity != null)
        {
            foreach (IEncounterEntity subEntity in EncounterEntity.GetFilteredSubEntitiesAtTime(time, SubEntities, filterDefinition, referenceEntity))
            {
                yield return subEntity;
            }
        }
    }

    public IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEnumerable<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity)
    {
        if (EncounterEntity != null)
        {
            foreach (IEncounterEntity subEntity in EncounterEntity.GetFilteredSubEntities(SubEntities, filterDefinition, referenceEntity))
            {
                yield return subEntity;
            }
        }
    }

    /// <summary>
    /// Appends matches to result through the encounter entity, using the SubEntitiesList snapshot.
    /// Nothing is added when EncounterEntity is null.
    /// </summary>
    public void GetFilteredSubEntities(List<IEncounterEntity> subEntities, EncounterEntityFilterDefinition filterDefinition, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
    {
        if (EncounterEntity != null)
        {
            EncounterEntity.GetFilteredSubEntities(SubEntitiesList, filterDefinition, referenceEntity, ref result);
        }
    }

    /// <summary>
    /// The base version ignores time and returns the current Position and Rotation. Moving entities
    /// are expected to override it.
    /// </summary>
    public virtual void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
    {
        position = Position;
        rotation = Rotation;
    }

    /// <summary>
    /// Does nothing when the status is unchanged, so repeated calls raise no duplicate instructions
    /// or events. The report instruction is recorded only when a container is given. Only
    /// Deactivated and Destroyed produce a simulation event, and only when raiseEvent is true and a
    /// controller is set. StatusChanged fires for every real change regardless.
    /// </summary>
    public virtual void SetStatus(EncounterEntityStatus status, IEncounterReportInstructionsContainer instructionsContainer, bool raiseEvent)
    {
        if (status != Status)
        {
            // Previous status is kept so OnStatusChanged can report the old and new values.
            EncounterEntityStatus encounterEntityStatus = Status;
            Status = status;
            if (instructionsContainer != null)
            {
                EncounterReportInstruction instruction = new EncounterReportInstruction_EntityStatus(instructionsContainer.LastInstructionStartTime, this, Status);
                instructionsContainer.AddInstruction(instruction);
            }
            if (raiseEvent && BattleSimulationEventController != null)
            {
                if (status == EncounterEntityStatus.Deactivated)
                {
                    BattleSimulationEventController.RaiseBattleSimulationEvent(EncounterEventType.Deactivation, this, null, instructionsContainer, false, 0u);
                }
                else if (status == EncounterEntityStatus.Destroyed)
                {
                    BattleSimulationEventController.RaiseBattleSimulationEvent(EncounterEventType.Destruction, this, null, instructionsContainer, false, 0u);
                }
            }
            OnStatusChanged(encounterEntityStatus, status, raiseEvent, instructionsContainer);
        }
    }

    /// <summary>
    /// Hook called after a property update, with the update instruction as container. Subclasses
    /// can derive a new status here, for example through SetStatus or Destroy. The base version
    /// does nothing.
    /// </summary>
    public virtual void UpdateStatus(IEncounterReportInstructionsContainer instructionsContainer)
    {
    }

    /// <summary>
    /// Returns false without touching the index when the action was not in the list. When the last
    /// action for an event type is removed, the bucket is deleted so the dictionary holds no empty
    /// lists.
    /// </summary>
    public bool RemoveBattleAction(BattleActionDefinition battleAction)
    {
        if (BattleActions.Remove(battleAction))
        {
            if (battleAction.EventPrerequisite != null)
            {
                int eventType = (int)battleAction.EventPrerequisite.EventType;
                if (battleActionsByEventType.ContainsKey(eventType))
                {
                    battleActionsByEventType[eventType].Remove(battleAction);
                    if (battleActionsByEventType[eventType].Count == 0)
                    {
                        battleActionsByEventType.Remove(eventType);
                    }
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// instructionsContainer must be non-null. valueUpdate is the signed change, for example an old
    /// value of 40 set to 25 gives -15. The value is written and the object refreshed before the
    /// instruction is built. That instruction then acts as the container handed to UpdateStatus, so
    /// any status instructions produced there are added to it.
    /// </summary>
    public virtual void SetPropertyBaseValue(StaticString propertyName, float value, IEncounterReportInstructionsContainer instructionsContainer)
    {
        float oldValue = GetPropertyValue(propertyName);
        float valueUpdate = value - oldValue;
        SetPropertyBaseValue(propertyName, value);
        Refresh(false);
        EncounterReportInstruction instruction = new EncounterReportInstruction_UpdateProperty(instructionsContainer.LastInstructionStartTime, this, propertyName, value, valueUpdate);
        instructionsContainer.AddInstruction(instruction);
        UpdateStatus(instruction);
    }

    /// <summary>
    /// Applies the descriptor, refreshes, then records an Add instruction carrying only the
    /// descriptor's name. instructionsContainer must be non-null.
    /// </summary>
    public void AddDescriptor(SimulationDescriptor descriptor, IEncounterReportInstructionsContainer instructionsContainer)
    {
        AddDescriptor(descriptor, true);
        Refresh(false);
        EncounterReportInstruction instruction = new EncounterReportInstruction_Descriptor(instructionsContainer.LastInstructionStartTime, this, descriptor.Name, EncounterReportInstruction_Descriptor.DescriptorAction.Add);
        instructionsContainer.AddInstruction(instruction);
    }

    /// <summary>
    /// Mirror of AddDescriptor: removes, refreshes, and records a Remove instruction with the
    /// descriptor's name.
    /// </summary>
    public void RemoveDescriptor(SimulationDescriptor descriptor, IEncounterReportInstructionsContainer instructionsContainer)
    {
        RemoveDescriptor(descriptor);
        Refresh(false);
        EncounterReportInstruction instruction = new EncounterReportInstruction_Descriptor(instructionsContainer.LastInstructionStartTime, this, descriptor.Name, EncounterReportInstruction_Descriptor.DescriptorAction.Remove);
        instructionsContainer.AddInstruction(instruction);
    }

    /// <summary>
    /// The base version only records the reward as a report instruction. It does not apply the
    /// reward itself.
    /// </summary>
    public virtual void AddEmpireReward(EncounterEmpireReward reward, IEncounterReportInstructionsContainer instructionsContainer)
    {
        EncounterReportInstruction instruction = new EncounterReportInstruction_EmpireReward(instructionsContainer.LastInstructionStartTime, reward);
        instructionsContainer.AddInstruction(instruction);
    }

    #region Protected Methods

    /// <summary>
    /// Order matters: EncounterEntity and Status must be set before InitializeShieldData runs, so
    /// overrides can read them along with the new SimulationObject. The simulation becomes the
    /// event controller, which SetStatus and OnDestructionComplete rely on.
    /// </summary>
    protected virtual void Initialize(BattleSimulation simulation, EncounterEntity referenceEntity)
    {
        this.EncounterEntityGUID = referenceEntity.EncounterEntityGUID;
        this.GroupEncounterGUID = referenceEntity.GroupEncounterGUID;
        this.EncounterEntity = referenceEntity;
        initialStatus = EncounterEntity.Status;
        this.Status = initialStatus; 
        this.SimulationObject = referenceEntity.SimulationObject.DuplicateFlat(referenceEntity.SimulationObject.Name);
        this.BattleSimulationEventController = simulation;
        this.InitializeShieldData();
    }

    /// <summary>
    /// Must run after Initialize and after subclasses can answer SubEntities, because the
    /// sub-entity snapshot is taken only here. Calling it twice would append the sub-entities
    /// again.
    /// </summary>
    protected virtual void PostInitialize()
    {
        if (base.SimulationObject != null)
        {
            prerequisiteContext = new PrerequisiteContext(base.SimulationObject);
            prerequisiteContext.Register(InterpreterContext.ContextName, base.SimulationObject);
        }
        foreach (IEncounterEntity item in SubEntities)
        {
            SubEntitiesList.Add(item);
        }
    }

    protected virtual void InitializeShieldData()
    {
    }

    /// <summary>
    /// The destruction instruction is added first and then serves as the container for the status
    /// change, so the Destroyed status instruction is added to it. A duration within 1e-4 of zero
    /// completes at once. Otherwise, with a start of 2.0 and a duration of 1.5, completion waits
    /// for an update at time 3.5 or later.
    /// </summary>
    protected virtual void Destroy(IEncounterReportInstructionsContainer instructionsContainer)
    {
        EncounterReportInstruction instruction = new EncounterReportInstruction_Destruction(instructionsContainer.LastInstructionStartTime, this, DestructionDuration);
        instructionsContainer.AddInstruction(instruction);
        destructionStartTime = instructionsContainer.LastInstructionStartTime;
        SetStatus(EncounterEntityStatus.Destroyed, instruction, true);
        if (Math.Abs(DestructionDuration) <= 1.0E-4)
        {
            OnDestructionComplete(instructionsContainer);
        }
    }

    /// <summary>
    /// Subclasses call this each update. The HasBeenFullyDestroyed guard stops DestructionComplete
    /// being raised twice, including after an immediate completion in Destroy. The simulation
    /// itself is passed as the instructions container.
    /// </summary>
    protected virtual void UpdateDestruction(BattleSimulation simulation)
    {
        if (HasBeenFullyDestroyed)
        {
            return;
        }
        if (Status == EncounterEntityStatus.Destroyed && simulation.CurrentTime >= destructionStartTime + DestructionDuration)
        {
            OnDestructionComplete(simulation);
        }
    }

    protected void OnStatusChanged(EncounterEntityStatus oldStatus, EncounterEntityStatus newStatus, bool raisedEvent, IEncounterReportInstructionsContainer instructionsContainer)
    {
        if (StatusChanged != null)
        {
            StatusChanged(this, new BattleSimulationEntityStatusChangedEventArgs(this, oldStatus, newStatus, instructionsContainer, raisedEvent));
        }
    }

    /// <summary>
    /// Sets the flag before raising events, so handlers already see the entity as fully destroyed.
    /// BattleSimulationEventController must still be set, and after Dispose it is null.
    /// </summary>
    protected void OnDestructionComplete(IEncounterReportInstructionsContainer instructionsContainer)
    {
        HasBeenFullyDestroyed = true;
        BattleSimulationEventController.RaiseBattleSimulationEvent(EncounterEventType.DestructionComplete, this, null, instructionsContainer, true, 0u);
        if (DestructionComplete != null)
        {
            DestructionComplete(this, new BattleSimulationEntityDestructionCompleteEventArgs(this, instructionsContainer));
        }
    }

    /// <summary>
    /// base.Dispose runs before the local references are dropped. Lists are cleared and nulled only
    /// for managed disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // Avoids recursive calls to Dispose
        if (this.disposed)
        {
            return;
        }
        base.Dispose(disposing);
        if (disposing)
        {
            this.BattleSimulationEventController = null;
            if (this.BattleActions != null)
            {
                this.BattleActions.Clear();
                this.BattleActions = null;
            }
            if (this.ShieldData != null)
            {
                this.ShieldData.Clear();
                this.ShieldData = null;
            }
            this.EncounterEntity = null;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The interpreter context is cleared and the actors are registered before the lookup, so even
    /// an event with no matching actions leaves the context describing that event. A missing
    /// initiator or target leaves its type Undefined, its tags None and its context null, and the
    /// registration under that actor's key is skipped.
    /// </summary>
    private void CheckBattleActionsAfterBattleSimulationEvent(BattleSimulation battleSimulation, BattleSimulationEvent battleSimulationEvent)
    {
        if (this.BattleActions != null)
        {
            this.battleActionPrerequisiteContext.InterpreterContext.Clear();
            this.battleActionPrerequisiteContext.InterpreterContext.Register(BattleSimulationEntity.prerequisiteContextActorActionOwner, base.SimulationObject);
            EncounterEntityType initiatorType = EncounterEntityType.Undefined;
            EncounterEntityTags initiatorTags = EncounterEntityTags.None;
            PrerequisiteContext initiatorPrerequisiteContext = null;
            if (battleSimulationEvent.Initiator != null)
            {
                initiatorType = battleSimulationEvent.Initiator.Type;
                initiatorTags = global::EncounterEntity.GetEntityTags(battleSimulationEvent.Initiator, this);
                initiatorPrerequisiteContext = battleSimulationEvent.Initiator.PrerequisiteContext;
                this.battleActionPrerequisiteContext.InterpreterContext.Register(BattleSimulationEntity.prerequisiteContextActorInitiator, battleSimulationEvent.Initiator.SimulationObject);
            }
            EncounterEntityType targetType = EncounterEntityType.Undefined;
            EncounterEntityTags targetTags = EncounterEntityTags.None;
            PrerequisiteContext targetPrerequisiteContext = null;
            if (battleSimulationEvent.Target != null)
            {
                targetType = battleSimulationEvent.Target.Type;
                targetTags = global::EncounterEntity.GetEntityTags(battleSimulationEvent.Target, this);
                targetPrerequisiteContext = battleSimulationEvent.Target.PrerequisiteContext;
                this.battleActionPrerequisiteContext.InterpreterContext.Register(BattleSimulationEntity.prerequisiteContextActorEventTarget, battleSimulationEvent.Target.SimulationObject);
            }
            List<BattleActionDefinition> eventBattleActions = null;
            // Events whose type has no bucket stop here, which keeps unrelated events from
            // scanning every action.
            if (!this.battleActionsByEventType.TryGetValue((int)battleSimulationEvent.Type, out eventBattleActions))
            {
                return;
            }
            for (int i = 0; i < eventBattleActions.Count; i++)
            {
                BattleActionDefinition battleActionDefinition = eventBattleActions[i];
                if (battleActionDefinition != null)
                {
                    bool prerequisitesMet = false;
                    // An action launches only if its event prerequisite accepts the event's type,
                    // actors and contexts, and every extra prerequisite then passes against the
                    // shared context. The first failing prerequisite ends the check for that
                    // action.
                    if (battleActionDefinition.EventPrerequisite != null && battleActionDefinition.EventPrerequisite.CheckPrerequisites(battleSimulationEvent.Type, initiatorType, initiatorTags, targetType, targetTags, initiatorPrerequisiteContext, targetPrerequisiteContext))
                    {
                        prerequisitesMet = true;
                    }
                    if (prerequisitesMet && battleActionDefinition.Prerequisites != null)
                    {
                        for (int j = 0; j < battleActionDefinition.Prerequisites.Length; j++)
                        {
                            if (!battleActionDefinition.Prerequisites[j].Check(this.battleActionPrerequisiteContext))
                            {
                                prerequisitesMet = false;
                                break;
                            }
                        }
                    }
                    if (prerequisitesMet)
                    {
                        // The shared prerequisite context is handed over as it stands. It is
                        // cleared again on the next event, so it should not be kept beyond this
                        // call.
                        battleSimulation.LaunchBattleAction(battleActionDefinition, this, battleSimulationEvent, this.battleActionPrerequisiteContext);
                    }
                }
            }
        }
    }

    #endregion

    #region Strings
    /// <summary>
    /// Names under which the owner, event initiator and event target are registered in the
    /// battle-action interpreter context. Prerequisites refer to these actors by these names.
    /// </summary>
    private static StaticString prerequisiteContextActorActionOwner = (StaticString)"Owner";
    private static StaticString prerequisiteContextActorInitiator = (StaticString)"Initiator";
    private static StaticString prerequisiteContextActorEventTarget = (StaticString)"InitiatorTarget";
    #endregion
}

/// <summary>
/// Carries the destroyed entity and the container that was active when completion was raised:
/// either the destruction call's container or the simulation.
/// </summary>
public class BattleSimulationEntityDestructionCompleteEventArgs : EventArgs
{
    public BattleSimulationEntityDestructionCompleteEventArgs(IBattleSimulationEntity entity, IEncounterReportInstructionsContainer instructionsContainer)
    {
        Entity = entity;
        InstructionsContainer = instructionsContainer;
    }

    public IBattleSimulationEntity Entity
    {
        get;
        private set;
    }

    public IEncounterReportInstructionsContainer InstructionsContainer
    {
        get;
        private set;
    }
}
/// <summary>
/// RaisedEvent repeats SetStatus's raiseEvent flag, so handlers can tell whether a simulation event
/// accompanied the change. InstructionsContainer may be null when SetStatus was called without one.
/// </summary>
public class BattleSimulationEntityStatusChangedEventArgs : EventArgs
{
    public BattleSimulationEntityStatusChangedEventArgs(IBattleSimulationEntity entity, EncounterEntityStatus oldStatus, EncounterEntityStatus newStatus, IEncounterReportInstructionsContainer instructionsContainer, bool raisedEvent)
    {
        Entity = entity;
        OldStatus = oldStatus;
        NewStatus = newStatus;
        InstructionsContainer = instructionsContainer;
        RaisedEvent = raisedEvent;
    }

    public IBattleSimulationEntity Entity
    {
        get; 
        private set;
    }

    public EncounterEntityStatus OldStatus
    {
        get;
        private set;
    }

    public EncounterEntityStatus NewStatus
    {
        get;
        private set;
    }

    public IEncounterReportInstructionsContainer InstructionsContainer
    {
        get;
        private set;
    }

    public bool RaisedEvent
    {
        get;
        private set;
    }
}
