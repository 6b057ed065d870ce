/*
 * Clears every GUI key disabled for the tutorial; when no ITutorialGuiDisabler service is
 * registered it does nothing, and it reports success in both cases.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class QuestExecutionTreeAction_ClearForceGuiDisable : QuestExecutionTreeAction
{
    public QuestExecutionTreeAction_ClearForceGuiDisable()
    {
    }

    public override QuestExecutionState ApplyAction(IQuestExecutionContext context, GameEvent e)
    {
        var tutorialGuiDisabler = Services.GetService<ITutorialGuiDisabler>();
        if (tutorialGuiDisabler != null)
        {
            tutorialGuiDisabler.RemoveAllDisabledKeys();
        }

        return QuestExecutionState.Success;
    }
}
