/*
 * Notification for a destroyed trading-company headquarter, built on
 * NotificationTradingStructureUpdate, which supplies Structure and StructureNode. Bind captures
 * the owning company's localized name when the event arrives. That name is serialized from version
 * 1, so title and description can fill their placeholders after a reload without asking the
 * structure for its owner again.
 */
using System.Diagnostics.CodeAnalysis;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

[SerializationVersion(1)]
public class NotificationTradingHeadquarterDestroyed : NotificationTradingStructureUpdate
{
    public NotificationTradingHeadquarterDestroyed()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<TradingNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public string DeadCompanyName { get; private set; }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventTradingHeadquarterDestroyed tradingHeadquarterDestroyed = gameEvent as EventTradingHeadquarterDestroyed;
        Game.AssertNotNull(tradingHeadquarterDestroyed);
        // Kept as a plain string so that later text building does not need to resolve the
        // structure's owner.
        this.DeadCompanyName = tradingHeadquarterDestroyed.Structure.GetOwnerTradingCompany().LocalizedName;
        return true;
    }

    public override string GetTitle()
    {
        return Gui.Localize(base.GetTitle(), this.StructureNode.LocalizedName);
    }

    public override string GetDescription()
    {
        // Placeholder order: node name, company name, then the structure's colorized resource
        // income.
        return Gui.Localize(base.GetDescription(),
                            this.StructureNode.LocalizedName,
                            this.DeadCompanyName,
                            this.Structure.ResourceIncome.ToColorizedString());
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // Saves older than version 1 carry no company name, so DeadCompanyName keeps whatever
        // value it already had, null on a fresh instance.
        if (versionProvider.GetVersionNumber() >= 1)
        {
            this.DeadCompanyName = serializer.SerializeAttribute<string>("DeadCompanyName", this.DeadCompanyName);
        }
    }
}
