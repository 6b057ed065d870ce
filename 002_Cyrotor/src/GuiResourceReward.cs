/*
 * A resource paired with a reward amount, shown with a ResourceReward tooltip.
 */
using Cyrotor;

public class GuiResourceReward : GuiResource, IAmountProvider
{
    public GuiResourceReward(GuiResource guiResource, float amount) : base(guiResource.Name)
    {
        Amount = amount;
    }

    public override string TooltipClass
    {
        get
        {
            return "ResourceReward";
        }
    }

    public float Amount { get; private set; }

    string IAmountProvider.FormattedAmount
    {
        get
        {
            // Formats the raw amount, then a space and the resource symbol, so 25 gives "25 " plus
            // the symbol.
            return Amount.ToString() + " " + SymbolString;
        }
    }
}
