/*
 * Shows the player's faction introduction in its own notification window. Bind only confirms the
 * event type and stores nothing, because title, description and image are all computed from the
 * player empire's faction each time they are asked for.
 */
using Cyrotor;
using Cyrotor.Unity.Event;

public class NotificationEmpireIntroduction : GuiNotification
{
    public NotificationEmpireIntroduction()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<EmpireIntroductionNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventEmpireIntroduction eventEmpireIntroduction = gameEvent as EventEmpireIntroduction;
        if (eventEmpireIntroduction == null)
        {
            Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
            {
                base.GetType().ToString(),
                gameEvent.GetType().ToString()
            });
            return false;
        }
        return true;
    }

    public override string GetTitle()
    {
        // The key swaps "Mapping" for "Gameplay" in the mapping's name; for example a mapping
        // printed as "XMapping" gives "%XGameplayIntroductionTitle".
        string key = string.Format("%{0}IntroductionTitle", Gui.PlayerEmpire.Faction.AffinityMapping.ToString().Replace("Mapping", "Gameplay"));
        return Gui.Localize(key);
    }

    public override string GetDescription()
    {
        string key = string.Format("%{0}IntroductionDescription", Gui.PlayerEmpire.Faction.AffinityMapping.ToString().Replace("Mapping", "Gameplay"));
        return Gui.Localize(key);
    }

    public override UnityEngine.Texture2D GetImage()
    {
        // The image comes from the faction affinity at mood size, not from the notification's gui
        // element.
        return Gui.GetTexture(Gui.PlayerEmpire.Faction.Affinity, Gui.ImageSize.Mood);
    }
}
