using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_ClearSilentNotifications : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_ClearSilentNotifications()
    {

    }

    /// <summary>
    /// Without a registered notification silencer this does nothing. It still returns Success, so
    /// the quest tree is not blocked.
    /// </summary>
    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        var service = Services.GetService<ITutorialNotificationSilencer>();
        if (service != null)
        {
            service.ClearSilentNotifications();
        }

        return QuestExecutionState.Success;
    }
}
