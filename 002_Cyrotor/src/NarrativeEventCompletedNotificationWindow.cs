/*
 * Shows that a narrative event is complete by listing the start-action previews of the current
 * step's own objective set, one per line, localized through the quest.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class NarrativeEventCompletedNotificationWindow : NotificationWindow
{

    public AgePrimitiveLabel EffectsLabel;

    private NotificationNarrativeEventCompleted notifEventCompleted;

    /// <summary>
    /// The getter re-reads and asserts the cast on each access, so it follows whichever
    /// notification is currently bound.
    /// </summary>
    public NotificationNarrativeEventCompleted NotifNarrativeEventCompleted
    {
        get
        {
            this.notifEventCompleted = (this.GuiNotification as NotificationNarrativeEventCompleted);
            Game.AssertNotNull(notifEventCompleted);
            return notifEventCompleted;
        }
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        QuestStep currentStep = this.NotifNarrativeEventCompleted.Quest.GetCurrentStep();
        QuestObjectiveSet ownObjectiveSet = currentStep.GetOwnObjectiveSet();
        // Build the text
        string text = string.Empty;
        // A newline is added only between entries, never before the first; two actions give
        // "A\nB".
        bool first = true;
        foreach (QuestActionDescription questActionDescription in ownObjectiveSet.StartActionsPreview)
        {
            if (first)
            {
                first = false;
            }
            else
            {
                text += "\n";
            }
            text += questActionDescription.ToGuiString(false);
        }
        this.EffectsLabel.Text = this.NotifNarrativeEventCompleted.Quest.Localize(text);
    }

}
