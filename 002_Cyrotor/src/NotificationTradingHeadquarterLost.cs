/*
 * Notification for a lost trading-company headquarter, built on NotificationTradingStructureUpdate
 * for the structure and its node. Bind records the owning company's localized name, and it is
 * serialized from version 1 onward. The description adds the turns left before the structure is
 * destroyed, read live from the structure each time the text is built.
 */
using System.Diagnostics.CodeAnalysis;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

[SerializationVersion(1)]
public class NotificationTradingHeadquarterLost : NotificationTradingStructureUpdate
{
    public NotificationTradingHeadquarterLost()
    {
        this.NotificationWindow = Gui.GuiService.GetWindow<TradingNotificationWindow>(true);
        Gui.AssertNotNull(this.NotificationWindow);
    }

    public string CompanyName { get; private set; }

    public override bool Bind(GameEvent gameEvent)
    {
        if (!base.Bind(gameEvent))
        {
            return false;
        }

        EventTradingHeadquarterLost tradingHeadquarterLost = gameEvent as EventTradingHeadquarterLost;
        Game.AssertNotNull(tradingHeadquarterLost);
        // Copied as a string at bind time, so later text building does not need to reach the
        // owning company again.
        this.CompanyName = tradingHeadquarterLost.Structure.GetOwnerTradingCompany().LocalizedName;
        return true;
    }

    public override string GetTitle()
    {
        return Gui.Localize(base.GetTitle(), this.StructureNode.LocalizedName);
    }

    public override string GetDescription()
    {
        // Placeholder order: node name, company name, turns before destruction, then colorized
        // resource income.
        return Gui.Localize(base.GetDescription(),
                            this.StructureNode.LocalizedName,
                            this.CompanyName,
                            this.Structure.TurnsBeforeDestruction.ToString(),
                            this.Structure.ResourceIncome.ToColorizedString());
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // For saves older than version 1, CompanyName is not read and keeps its current value,
        // null on a fresh instance.
        if (versionProvider.GetVersionNumber() >= 1)
        {
            this.CompanyName = serializer.SerializeAttribute<string>("CompanyName", this.CompanyName);
        }
    }
}
