/*
 * Notification for a destroyed trading subsidiary. Bind adds only an event-type check on top of
 * the base binding. The title and description take the structure's node name, and the description
 * adds the structure's resource income.
 */
using System.Diagnostics.CodeAnalysis;

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

public class NotificationTradingSubsidiaryDestroyed : NotificationTradingStructureUpdate
{
    public NotificationTradingSubsidiaryDestroyed()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<TradingNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventTradingSubsidiaryDestroyed tradingSubsidiaryDestroyed = gameEvent as EventTradingSubsidiaryDestroyed;
        // The base Bind has already stored the structure; this only asserts that the event is the
        // subsidiary-destroyed variant.
        Game.AssertNotNull(tradingSubsidiaryDestroyed);

        return true;
    }

    public override string GetTitle()
    {
        return Gui.Localize(base.GetTitle(), this.StructureNode.LocalizedName);
    }

    public override string GetDescription()
    {
        // Placeholder order: node name, then the structure's colorized resource income.
        return Gui.Localize(base.GetDescription(),
                            this.StructureNode.LocalizedName,
                            this.Structure.ResourceIncome.ToColorizedString());
    }
}
