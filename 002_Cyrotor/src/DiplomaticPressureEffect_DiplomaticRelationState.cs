/*
 * Pressure effect that lasts while the initiating empire keeps a named diplomatic relation state
 * with the target empire. It listens to the initiator's foreign affairs department for relation
 * state changes. The handler is attached in OnStart, or in LoadGame when a started effect is
 * loaded, and detached in OnEnd.
 */
using System;

public class DiplomaticPressureEffect_DiplomaticRelationState : DiplomaticPressureEffect
{
    private DiplomaticPressureEffectContext_DiplomaticRelationState context;

    private DepartmentOfForeignAffairs initiatorDepartmentOfForeignAffairs;

    public DiplomaticPressureEffect_DiplomaticRelationState(DiplomaticPressureEffectDefinition_DiplomaticRelationState definition, DiplomaticPressureEffectContext_DiplomaticRelationState context)
        : base(definition, context)
    {
        this.context = context;
        this.initiatorDepartmentOfForeignAffairs = this.Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
    }

    private DiplomaticPressureEffect_DiplomaticRelationState()
    {
    }

    public override void Load()
    {
        base.Load();
        // After loading, the typed context is recovered from the base Context so the handler can
        // read the stored state name.
        this.context = this.Context as DiplomaticPressureEffectContext_DiplomaticRelationState;
    }

    public override void LoadGame(Game game)
    {
        base.LoadGame(game);
        this.initiatorDepartmentOfForeignAffairs = this.Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        // Re-attaches the handler only for an effect that was running when saved.
        if (this.CurrentState == State.Started)
        {
            this.initiatorDepartmentOfForeignAffairs.DiplomaticRelationStateChange += DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        this.initiatorDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
    }

    protected override void OnEnd()
    {
        base.OnEnd();
        // Skips unsubscription if Dispose already cleared the department.
        if (this.initiatorDepartmentOfForeignAffairs != null)
        {
            this.initiatorDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (this.disposed)
        {
            return;
        }

        base.Dispose(disposing);
        if (disposing)
        {
            if (this.context != null)
            {
                this.context.Dispose();
                this.context = null;
            }

            this.initiatorDepartmentOfForeignAffairs = null;
        }
    }

    private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
    {
        // Ends on any change between initiator and target into a state with a different name; a
        // change that reports the same state name leaves the effect running. Example: with stored
        // state A, a change to B ends it.
        if (e.Empire.Index == this.Context.InitiatorEmpire.Index
            && e.EmpireWithWhichTheStatusChange.Index == this.Context.TargetEmpire.Index
            && e.DiplomaticRelationState.Name != this.context.DiplomaticRelationStateName)
        {
            this.RequestEnd();
        }
    }
}
