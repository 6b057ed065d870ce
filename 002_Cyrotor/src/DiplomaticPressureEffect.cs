/*
 * Base class for a running diplomatic pressure effect between an initiator empire and a target
 * empire, built from a DiplomaticPressureEffectDefinition and a DiplomaticPressureEffectContext.
 * Its state moves Ready -> Started -> Ended. Start adds the definition's descriptors to the
 * diplomatic-empire simulation objects on both sides, and RequestEnd, which only subclasses can
 * call, removes them again. Subclasses hook in through OnStart, OnEnd, Load, LoadGame and
 * ClientEndTurn, and listeners follow transitions through OnStateChanged. After a save is read,
 * LoadGame must run so the context can resolve its empires.
 */
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public abstract class DiplomaticPressureEffect : IDisposable, ISerializable
{
    public enum State
    {
        Ready,
        Started,
        Ended,
    }

    protected bool disposed;

    /// <summary>
    /// Used for deserialization. CurrentState starts as Ready, the enum's zero value, until
    /// SerializeAttributes reads the saved state.
    /// </summary>
    protected DiplomaticPressureEffect()
    {
    }

    protected DiplomaticPressureEffect(DiplomaticPressureEffectDefinition definition, DiplomaticPressureEffectContext context)
    {
        this.Definition = definition;
        this.Context = context;
        this.CurrentState = State.Ready;
    }

    public event EventHandler<DiplomaticPressureEffectStateChangeEventArgs> OnStateChanged;

    public DiplomaticPressureEffectDefinition Definition { get; private set; }

    public DiplomaticPressureEffectContext Context { get; private set; }

    public State CurrentState { get; private set; }

    /// <summary>
    /// True only when both empires are MajorEmpire instances. Reading it with a null Context
    /// throws.
    /// </summary>
    public virtual bool HasValidContext
    {
        get {return this.Context.InitiatorEmpire is MajorEmpire && this.Context.TargetEmpire is MajorEmpire; }
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    public virtual void Load()
    {
    }

    /// <summary>
    /// Overrides need to call the base, so that the context's empire references are rebuilt from
    /// their saved indices.
    /// </summary>
    public virtual void LoadGame(Game game)
    {
        this.Context.LoadGame(game);
    }

    public virtual void ClientEndTurn()
    {
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Only the state is an attribute. A Started effect reloads as Started without Start
        // running again.
        this.CurrentState = serializer.SerializeAttribute<State>("State", this.CurrentState);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        var definitionSerializer = new DatabaseElementSerializer<DiplomaticPressureEffectDefinition>(this.Definition, Databases.GetDatabase<DiplomaticPressureEffectDefinition>(false));
		this.Definition = serializer.SerializeElement<DatabaseElementSerializer<DiplomaticPressureEffectDefinition>>("Definition", definitionSerializer);
        // SerializeTypeName is passed because Context is declared as the base type but can be a
        // subclass, such as the DiplomaticAbility or DiplomaticRelationState contexts.
        this.Context = serializer.SerializeElement<DiplomaticPressureEffectContext>("Context", this.Context, SerializationOption.SerializeTypeName | SerializationOption.IgnoreWriteContent);
    }

    public void Start(bool silent = false)
    {
        // The asserts state the precondition: Definition and Context are set, and the effect is
        // still Ready.
        Game.AssertNotNull(this.Definition);
        Game.AssertNotNull(this.Context);
        Game.Assert(this.CurrentState == State.Ready);

        // The initiator-side descriptors go on the initiator's simulation object for its relation
        // with the target, looked up by the target's index. The target-side descriptors go on the
        // mirror object, looked up by the initiator's index.
        for (int i = 0; i < this.Definition.DescriptorsOnInitiator.Length; i++)
        {
            var dofaInitiator = this.Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(dofaInitiator);
            var soInitiator = dofaInitiator.GetDiplomaticEmpireSimulationObject(this.Context.TargetEmpire.Index);                       
            soInitiator.AddDescriptor(this.Definition.DescriptorsOnInitiator[i], false);
            soInitiator.Refresh(false);
        }

        for (int i = 0; i < this.Definition.DescriptorsOnTarget.Length; i++)
        {        
            var dofaTarget = this.Context.TargetEmpire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(dofaTarget);
            var soTarget = dofaTarget.GetDiplomaticEmpireSimulationObject(this.Context.InitiatorEmpire.Index);
            soTarget.AddDescriptor(this.Definition.DescriptorsOnTarget[i], false);
            soTarget.Refresh(false);
            Game.Log("[Pressure] Added '{0}' on '{1}'.", this.Definition.DescriptorsOnTarget[i].Name, soTarget.Name);         
        }
        
        // OnStart runs after the descriptors are in place and before the state change, so
        // listeners only see Started after the subclass has done its setup.
        this.OnStart();
        this.ChangeState(State.Started, silent);
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnEnd()
    {
    }

    /// <summary>
    /// The only way for subclasses to end an effect; it always notifies listeners, because silent
    /// is false.
    /// </summary>
    protected void RequestEnd()
    {
        this.End(false);
    }

    protected virtual void Dispose(bool disposing)
    {
        // A second call returns at once.
        if (this.disposed)
        {
            return;
        }

        // Context is disposed together with this effect, so a context should not be shared with
        // another effect that is disposed separately. The disposed flag is only set when disposing
        // is true.
        if (disposing)
        {
            Game.Log("[Diplo] Disposing {0}/{1}...", this.GetType(), this.Definition.Name);
            this.Definition = null;
            this.Context.Dispose();
            this.Context = null;
            this.disposed = true;
        }
    }

    /// <summary>
    /// Mirrors Start: it removes the same two descriptor lists from the same two objects, then runs
    /// OnEnd and moves to Ended. It requires the Started state.
    /// </summary>
    private void End(bool silent = false)
    {
        Game.AssertNotNull(this.Definition);
        Game.AssertNotNull(this.Context);
        Game.Assert(this.CurrentState == State.Started);

        for (int i = 0; i < this.Definition.DescriptorsOnInitiator.Length; i++)
        {
            var dofaInitiator = this.Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(dofaInitiator);
            var soInitiator = dofaInitiator.GetDiplomaticEmpireSimulationObject(this.Context.TargetEmpire.Index);            
            soInitiator.RemoveDescriptor(this.Definition.DescriptorsOnInitiator[i]);
            soInitiator.Refresh(false);
        }

        for (int i = 0; i < this.Definition.DescriptorsOnTarget.Length; i++)
        {
            var dofaTarget = this.Context.TargetEmpire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(dofaTarget);
            var soTarget = dofaTarget.GetDiplomaticEmpireSimulationObject(this.Context.InitiatorEmpire.Index);
            soTarget.RemoveDescriptor(this.Definition.DescriptorsOnTarget[i]);
            soTarget.Refresh(false);
        }

        this.OnEnd();
        this.ChangeState(State.Ended, silent);
    }

    private void ChangeState(State state, bool silent = false)
    {
        this.CurrentState = state;
        Game.Log("[Diplo] {0}/{1} -> {2}.", this.GetType(), this.Definition.Name, state);
        // silent only suppresses the event; the state change and the log line still happen.
        if (!silent && this.OnStateChanged != null)
        {
            this.OnStateChanged(this, new DiplomaticPressureEffectStateChangeEventArgs(this));
        }
    }
}
