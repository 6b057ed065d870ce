/*
 * Pressure effect that ends itself when the initiating empire loses a named diplomatic ability
 * toward the target empire. While started it listens to the initiator's foreign affairs
 * department. It subscribes in OnStart, or in LoadGame for a loaded effect that was already
 * started, and unsubscribes in OnEnd.
 */
using System;

public class DiplomaticPressureEffect_DiplomaticAbility : DiplomaticPressureEffect
{
    private DiplomaticPressureEffectContext_DiplomaticAbility context;

    private DepartmentOfForeignAffairs initiatorDepartmentOfForeignAffairs;

    public DiplomaticPressureEffect_DiplomaticAbility(DiplomaticPressureEffectDefinition_DiplomaticAbility definition, DiplomaticPressureEffectContext_DiplomaticAbility context)
        : base(definition, context)
    {
        this.context = context;
        this.initiatorDepartmentOfForeignAffairs = this.Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
    }

    private DiplomaticPressureEffect_DiplomaticAbility()
    {
    }

    /// <summary>
    /// Recovers the typed context from the base Context after loading; it becomes null if the
    /// stored context is of another type.
    /// </summary>
    public override void Load()
    {
        base.Load();
        this.context = this.Context as DiplomaticPressureEffectContext_DiplomaticAbility;
    }

    public override void LoadGame(Game game)
    {
        base.LoadGame(game);
        this.initiatorDepartmentOfForeignAffairs = this.Context.InitiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        // Only a running effect needs the listener again; a loaded effect in any other state stays
        // detached.
        if (this.CurrentState == State.Started)
        {
            this.initiatorDepartmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        this.initiatorDepartmentOfForeignAffairs.OnDiplomaticAbilityChanged += this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
    }

    protected override void OnEnd()
    {
        base.OnEnd();
        // The department is null after Dispose, so ending a disposed effect skips the
        // unsubscription.
        if (this.initiatorDepartmentOfForeignAffairs != null)
        {
            this.initiatorDepartmentOfForeignAffairs.OnDiplomaticAbilityChanged -= this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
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

    private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
    {
        // Empires are compared by Index. Only a Remove of this exact ability name, from initiator
        // toward target, ends the effect; additions and other empire pairs are ignored.
        if (e.Empire.Index == this.context.InitiatorEmpire.Index
            && e.EmpireWithWhichTheAbilityChanged.Index == this.context.TargetEmpire.Index
            && e.Action == DiplomaticAbilityChangeEventArgs.ChangeAction.Remove
            && e.DiplomaticAbilityDefinition.Name == this.context.DiplomaticAbilityName)
        {
            this.RequestEnd();
        }
    }
}
