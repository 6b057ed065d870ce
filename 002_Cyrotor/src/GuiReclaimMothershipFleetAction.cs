/*
 * Fleet action wrapper that switches to an "OnGoing" description while the reclaim is in progress
 * and appends retrofit-cost text to the cost string.
 */
using Cyrotor;

public class GuiReclaimMothershipFleetAction : GuiEntityAction
{
    private bool onGoing;

    public GuiReclaimMothershipFleetAction(EntityActionDefinition entityActionDefinition, bool onGoing) : base(entityActionDefinition, ActionCategory.CategoryFleetAction, null)
    {
        this.onGoing = onGoing;
    }

    public override string Description
    {
        get
        {
            if (this.onGoing)
            {
                // The key is "OnGoing" followed by the action's Name.
                return Gui.GetLocalizedDescription((StaticString)("OnGoing" + (string)Name));
            }
            return base.Description;
        }
    }

    public override string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        string text = base.GetFinalCostsString(costResolutionContext);
        // The suffix depends on the base cost text: one key when there is a base cost, another
        // when the base text is null or empty.
        if (!string.IsNullOrEmpty(text))
        {
            text += Gui.Localize("%ReclaimMothershipRetrofitCost");
        }
        else
        {
            text += Gui.Localize("%ReclaimMothershipRetrofitCostNoBaseCost");
        }
        return text;
    }
}
