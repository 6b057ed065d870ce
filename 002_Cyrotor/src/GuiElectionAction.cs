/*
 * Wraps an election action definition for display. Its description adds a cost note when the
 * action has costs, and a red cannot-afford line when the player empire fails any of them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class GuiElectionAction : GuiWrapper
{
    public ElectionActionDefinition ElectionActionDefinition
    {
        get;
        private set;
    }

    /// <summary>
    /// Checks each cost against the player empire and stops at the first unaffordable one; null
    /// costs count as affordable. The formatted cost text appears only in the failure line. With
    /// one unaffordable cost, the result is the localized description, the cost-dependency title,
    /// then the coloured failure text.
    /// </summary>
    public override string Description
    {
        get
        {
            bool canAfford = true;
            ICost[] costs = ElectionActionDefinition.Costs;
            if (costs != null)
            {
                ICost[] array = costs;
                foreach (ICost cost in array)
                {
                    if (!DepartmentOfTheTreasury.CanAffordCost(Gui.PlayerEmpire, ElectionActionDefinition, cost))
                    {
                        canAfford = false;
                        break;
                    }
                }
            }
            string costsText = Gui.FormatCosts(ElectionActionDefinition, Gui.PlayerEmpire);
            string description;
            if (ElectionActionDefinition.Costs != null)
            {
                description = Gui.Localize(guiElement.Description) + "\n" + Gui.Localize("%ElementActionCostSystemCountDependencyTitle");
            }
            else
            {
                description = Gui.Localize(guiElement.Description);
            }
            if (canAfford)
            {
                return description;
            }
            // The failure localization key is built from the CannotAfford flag name, and the cost
            // text fills its parameter.
            return description + "\n#E73C3C#" + Gui.Localize("%Failure" + (string)FailureFlags.CannotAfford + "Description", costsText);
        }
    }

    public override string Category
    {
        get
        {
            return "CategoryElectionAction";
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "ElectionAction";
        }
    }

    public GuiElectionAction(ElectionActionDefinition electionActionDefinition)
        : base((string)electionActionDefinition.Name)
    {
        ElectionActionDefinition = electionActionDefinition;
    }
}
