/*
 * The guard variant of the empire-local action toggle. Its context is the game node at the fleet's
 * position, taken from the positioning service; with no node it fails with FleetNotInOrbit.
 * Starting the action plays an extra sound after the base start. The tooltip gains a line listing,
 * per trading-route resource, how much income the fleet leeches.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class EmpireLocalActionToggleGuard : EmpireLocalActionToggle
{
    protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
    {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Gui.AssertNotNull(positioningService);

        GameNode gameNode = positioningService.GetGameNode(this.Fleet.NodePosition);
        if (gameNode != null)
        {
            return new EntityActionContext_GameNode(gameNode);
        }
        // The failure is recorded in the caller's list, which defaults to null when none is
        // passed.
        FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
        return null;
    }

    protected override void StartEntityAction()
    {
        base.StartEntityAction();

        Gui.PlaySound(4095162936u);
    }

    protected override void RefreshTooltip()
    {
        base.RefreshTooltip();

        // Add tooltip about trading lanes being potentially disrupted, if applicable.
        GuardEmpireLocalAction guardAction = this.GetEntityAction() as GuardEmpireLocalAction;
        // The leech line is added only for a guard action whose leech percentage is positive.
        if (guardAction != null && guardAction.GetLeechPercentage() > 0)
        {
            string trLeachText = string.Empty;

            for (int i = 0; i < DepartmentOfCommerce.TradingRouteIncomeResources.Length; i++)
            {
                string resource = (string)DepartmentOfCommerce.TradingRouteIncomeResources[i];
                float percentage = this.Fleet.GetPropertyValue("TradingRouteLeech_" + resource);

                // A value of 1 or more is printed with zero decimals, a value between 0 and 1
                // shows "?", and zero is skipped. For example, 5 and 0.5 give " 5 <symbol> ?
                // <symbol>".
                if (percentage >= 1)
                {
                    trLeachText += " " + Cyrotor.Extensions.FloatExtensions.ToString(percentage, 0, false, false) + " " + Gui.GetSymbolString(resource);
                }
                else if (percentage > 0)
                {
                    trLeachText += " " + "? " + Gui.GetSymbolString(resource);
                }
            }

            // The line is appended only if at least one resource contributed text.
            if (!string.IsNullOrEmpty(trLeachText))
            {
                var ageTooltip = this.AgeTransform.AgeTooltip;
                ageTooltip.Content += "\r\n" + Gui.Localize("%IncomeLeechedByFleetDescription", trLeachText);
            }
        }
    }
}
