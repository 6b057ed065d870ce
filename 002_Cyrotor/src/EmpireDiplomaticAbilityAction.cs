/*
 * Grants a diplomatic ability to both sides of a major–minor relation for a limited number of
 * turns. ClientStart adds the definition's ability in each empire's foreign affairs department and
 * refreshes the minor empire's bonuses toward the major empire. It then sets the turn counter from
 * the definition's duration, scaled by game speed. Each ClientEndTurn decrements the counter and
 * terminates the action at zero or below. On finalization the ability is removed from both sides,
 * unless the current relation state already adds the same ability.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;

public class EmpireDiplomaticAbilityAction : EmpireDiplomaticAction
{
    public EmpireDiplomaticAbilityAction()
    {
    }

    public EmpireDiplomaticAbilityAction(ulong entityActionID, EmpireDiplomaticAbilityActionDefinition definition,
        Empire empire, EntityActionContext_EmpireWithRelation context)
        : base(entityActionID, definition, empire, context)
    {
    }

    /// <summary>
    /// Turns left before the action terminates itself; SerializeAttributes saves and restores it,
    /// so the countdown survives a save.
    /// </summary>
    public int RemainingTurns { get; private set; }

    /// <summary>
    /// Returns false so that this action is serialized, which keeps RemainingTurns across a save.
    /// </summary>
    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();

        // The check is <= 0 rather than == 0, so a counter that starts at zero or below ends the
        // action at the first end of turn.
        this.RemainingTurns--;
        if (this.RemainingTurns <= 0)
        {
            this.TerminateAction();
        }
    }

    protected override void ClientStart()
    {
        base.ClientStart();

        EntityActionContext_EmpireWithRelation context = (this.Context as EntityActionContext_EmpireWithRelation);
        Game.AssertNotNull(context);
        EmpireDiplomaticAbilityActionDefinition diplomaticAbilityActionDefinition = this.Definition as EmpireDiplomaticAbilityActionDefinition;
        MinorEmpire minorEmpire = context.IGameEntity as MinorEmpire;
        MajorEmpire majorEmpire = this.Initiator as MajorEmpire;

        IForeignAffairsManagement fam = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        fam.AddDiplomaticRelationAbility(majorEmpire, diplomaticAbilityActionDefinition.DiplomaticAbilityReference);
        fam = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
        fam.AddDiplomaticRelationAbility(minorEmpire, diplomaticAbilityActionDefinition.DiplomaticAbilityReference);

        minorEmpire.UpdateEmpireBonuses(majorEmpire);

        // Duration is scaled by game speed and rounded up: a duration of 5 with a multiplier of
        // 1.5 gives ceil(7.5) = 8 turns.
        this.RemainingTurns = (int)Math.Ceiling(diplomaticAbilityActionDefinition.Duration * majorEmpire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
    }

    protected override void ClientFinalize()
    {
        // When the relation state itself adds this ability, removing it here would take away an
        // ability the relation still grants, so the removal is skipped.
        if (!this.CurrentRelationGivesAbilityAlready())
        {
            EntityActionContext_EmpireWithRelation context = (this.Context as EntityActionContext_EmpireWithRelation);
            Game.AssertNotNull(context);
            EmpireDiplomaticAbilityActionDefinition diplomaticAbilityActionDefinition = this.Definition as EmpireDiplomaticAbilityActionDefinition;
            MinorEmpire minorEmpire = context.IGameEntity as MinorEmpire;
            MajorEmpire majorEmpire = this.Empire as MajorEmpire;

            IForeignAffairsManagement fam = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            fam.RemoveDiplomaticRelationAbility(majorEmpire, diplomaticAbilityActionDefinition.DiplomaticAbilityReference);
            fam = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            fam.RemoveDiplomaticRelationAbility(minorEmpire, diplomaticAbilityActionDefinition.DiplomaticAbilityReference);

            minorEmpire.UpdateEmpireBonuses(majorEmpire);
        }

        base.ClientFinalize();
    }

    /// <summary>
    /// Returns true when the state of the empire's relation with the context's minor empire lists
    /// an Add change for this definition's ability reference. Other operations and other abilities
    /// are ignored, and a null change list gives false.
    /// </summary>
    private bool CurrentRelationGivesAbilityAlready()
    {
        var diplomaticAbilityActionDefinition_ = this.Definition as EmpireDiplomaticAbilityActionDefinition;
        Game.AssertNotNull(diplomaticAbilityActionDefinition_);

        EntityActionContext_EmpireWithRelation context = this.Context as EntityActionContext_EmpireWithRelation;
        Game.AssertNotNull(context);

        MinorEmpire minorEmpire = context.IGameEntity as MinorEmpire;
        Game.AssertNotNull(minorEmpire);

        DepartmentOfForeignAffairs departmentOfForeignAffairs = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);

        DiplomaticRelation mainDiplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(minorEmpire);
        Game.AssertNotNull(mainDiplomaticRelation);

        DiplomaticRelationState futureDiplomaticRelationState = mainDiplomaticRelation.State;
        Game.AssertNotNull(futureDiplomaticRelationState);

        if (futureDiplomaticRelationState.DiplomaticAbilityChanges == null)
        {
            return false;
        }

        for (int j = 0; j < futureDiplomaticRelationState.DiplomaticAbilityChanges.Length; j++)
        {
            DiplomaticAbilityChange diplomaticAbilityChange = futureDiplomaticRelationState.DiplomaticAbilityChanges[j];

            if (diplomaticAbilityChange.Operation != DiplomaticAbilityChange.AbilityOperation.Add)
            {
                continue;
            }
            if (diplomaticAbilityChange.DiplomaticAbilityReference != diplomaticAbilityActionDefinition_.DiplomaticAbilityReference)
            {
                continue;
            }
            return true;
        }
        return false;
    }
}
