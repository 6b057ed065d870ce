/*
 * Clears the tutorial's silenced notifications through ITutorialNotificationSilencer; if that
 * service is not registered nothing happens, and the node reports success either way.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_ClearSilentNotifications : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_ClearSilentNotifications()
    {

    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        var tutorialNotificationSilencer = Services.GetService<ITutorialNotificationSilencer>();
        if (tutorialNotificationSilencer != null)
        {
            tutorialNotificationSilencer.ClearSilentNotifications();
        }

        return QuestExecutionState.Success;
    }
}
