/*
 * Sets the relation between one empire and the pirate empire to the definition's state and locks
 * it for a number of turns. ClientInitialize locks the relation, sets both sides to the state
 * without notifications and reads the duration. ClientEndTurn counts down and terminates at zero.
 * ClientTerminate raises a peace-expired event when the state was pirate peace, and ClientFinalize
 * unlocks the relation and asks the pirates manager to recompute it.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class ChangeRelationPirateDiplomaticAction : PirateDiplomaticAction
{
    public ChangeRelationPirateDiplomaticAction(
        ulong entityActionID,
        ChangeRelationPirateDiplomaticActionDefinition definition,
        Empire empire)
        : base(entityActionID, definition, empire)
    {
    }

    protected ChangeRelationPirateDiplomaticAction() 
    { 
    }

    public override bool SkipSerialization 
    {
        get { return false; }
    }

    /// <summary>
    /// Only the turn countdown is persisted; the relation lock is set again by ClientInitialize
    /// rather than saved here.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.RemainingTurns = serializer.SerializeAttribute("RemainingTurns", this.RemainingTurns);
    }

    public int RemainingTurns
    {
        get;
        private set;
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();

        // A duration of 3 terminates at the third end of turn. If initialization bailed out before
        // setting a duration, 0 becomes -1 and the action terminates on the first end of turn.
        this.RemainingTurns--;
        if (this.RemainingTurns <= 0)
        {
            this.TerminateAction();
        }
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        var diplomaticActionDefinition = this.Definition as ChangeRelationPirateDiplomaticActionDefinition;
        Game.AssertNotNull(diplomaticActionDefinition);

        StaticString relationStateName = diplomaticActionDefinition.RelationStateName;
        // Returning here leaves the relation unlocked and RemainingTurns at 0.
        if (StaticString.IsNullOrEmpty(relationStateName))
        {
            Data.LogError($"{Definition.GetType()} {Definition.Name} has an invalid RelationStateName.");
            return;
        }

        var dfa = this.PirateEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(dfa);

        var relation = dfa.GetDiplomaticRelation(this.Empire) as PirateDiplomaticRelation;
        if (relation.IsStateLocked)
        {
            Game.LogError($"PirateDiplomaticRelation with {this.Empire} is already locked. This may cause issues.");
        }
        // The lock is set even when it was already held; only an error is logged.
        relation.IsStateLocked = true;
        this.RemainingTurns = diplomaticActionDefinition.GetDuration(this.Empire);

        var empireDfa = this.Empire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(empireDfa);

        // Both directions are set so each empire's foreign affairs sees the same state.
        empireDfa.SetDiplomaticRelationState(this.PirateEmpire, relationStateName, notify: false);
        dfa.SetDiplomaticRelationState(this.Empire, relationStateName, notify: false);
    }

    protected override void ClientFinalize()
    {
        var dfa = this.PirateEmpire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(dfa);

        var relation = dfa.GetDiplomaticRelation(this.Empire) as PirateDiplomaticRelation;
        // Unlocked before UpdateRelationState so the pirates manager is free to change the state
        // again.
        relation.IsStateLocked = false;

        var piratesManagementService = Services.GetService<IPiratesManagementService>();
        Game.AssertNotNull(piratesManagementService);
        piratesManagementService.UpdateRelationState(this.Empire);

        base.ClientFinalize();
    }

    protected override void ClientTerminate()
    {
        var diplomaticActionDefinition = this.Definition as ChangeRelationPirateDiplomaticActionDefinition;
        Game.AssertNotNull(diplomaticActionDefinition);

        StaticString relationStateName = diplomaticActionDefinition.RelationStateName;
        if (relationStateName == DiplomaticRelationState.Names.Pirate.Peace)
        {
            var eventService = Services.GetService<IEventService>();
            eventService.Notify(new EventPiratePeaceExpired(this.Empire));
        }

        base.ClientTerminate();
    }
}
