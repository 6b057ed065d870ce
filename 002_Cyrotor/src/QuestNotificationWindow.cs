/*
 * Base for quest notification popups. On show it wraps the notification's quest in a GuiQuest for
 * subclasses to read. While the window is visible, it listens on the event service and marks
 * itself dirty when an update names the same quest. The subscription is made in OnBeginShow and
 * removed in OnBeginHide. GuiQuest is dropped only after the hide completes.
 */
#region

using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class QuestNotificationWindow : NotificationWindow
{
    #region Fields

    /// <summary>
    /// Held as a weak reference, and checked with IsAlive before each subscribe or unsubscribe.
    /// </summary>
    private WeakReference<IEventService> eventService;

    #endregion

    #region Properties

    protected GuiQuest GuiQuest
    {
        get;
        set;
    }

    private NotificationQuest NotificationQuest
    {
        get;
        set;
    }

    #endregion

    #region Methods

    protected override IEnumerator Load()
    {
        yield return base.Load();

        this.eventService = Services.GetServiceWeakRef<IEventService>();
        Gui.AssertNotNull(this.eventService.Target);
    }

    protected override void Unload()
    {
        base.Unload();
        this.eventService = null;
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.NotificationQuest = this.GuiNotification as NotificationQuest;
        // A notification without a quest hides the window at once and skips both the GuiQuest
        // creation and the event subscription.
        if (this.NotificationQuest.Quest == null)
        {
            Gui.LogWarning("Trying to show a QuestNotificationWindow without any quest.");
            Gui.GuiService.HideWindow(this, false);
            return;
        }

        this.GuiQuest = GuiQuest.Create(this.NotificationQuest.Quest);

        if (this.eventService.IsAlive)
        {
            this.eventService.Target.EventRaised += this.EventService_EventRaised;
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        if (this.eventService.IsAlive)
        {
            // Runs even after the early return in OnBeginShow. Removing a handler that was never
            // added is a no-op for C# events.
            this.eventService.Target.EventRaised -= this.EventService_EventRaised;
        }

        base.OnBeginHide(instant);
    }

    protected override void OnEndHide()
    {
        this.GuiQuest = null;
        
        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();
    }

    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        var eventQuestUpdated = e.RaisedEvent as EventQuestUpdated;
        if (eventQuestUpdated != null)
        {
            // Quests are matched by name, not by reference. Setting Dirty leaves the rebuild to
            // the window's refresh cycle.
            if( this.NotificationQuest.Quest != null && this.NotificationQuest.Quest.Name.Equals(eventQuestUpdated.Quest.Name))
            {
                this.Dirty = true;
            }
        }
    }

    private void OnShowQuestLocation(object sender)
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification);
    }

    #endregion
}
