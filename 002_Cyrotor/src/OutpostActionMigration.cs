/// <summary>
/// Outpost action that only ends itself: starting one logs an error after the base sets its turns,
/// and each client turn start, after the base end-turn check, logs a warning and terminates it.
/// </summary>
public class OutpostActionMigration : OutpostAction
{
    public OutpostActionMigration(ulong entityActionID, OutpostActionMigrationDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
        : base(entityActionID, definition, initiator, context)
    {
    }

    protected OutpostActionMigration()
        : base()
    {
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();
        Game.LogWarning("Terminating an OutpostActionMigration, as it has become obsolete.", new object[0]);
        this.TerminateAction();
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        Game.LogError("No new OutpostActionMigration should be started. This is obsolete and has been kept for save compatibility purposes.", new object[0]);
    }
}
