/*
 * Shows how many turns a fleet needs to finish rooting its current game node, and titles the panel
 * by whether the action toggle is on.
 */
using UnityEngine;

public class PanelFeatureRemainingTurnsNodeRooting : PanelFeatureRemainingTurns
{
    public AgePrimitiveLabel TitleLabel;

    public PanelFeatureRemainingTurnsNodeRooting()
    {
    }

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        GuiEntityActionToggle guiEntityActionToggle = target as GuiEntityActionToggle;
        // Runs after base.Bind, so the title is set even when the base hid the panel.
        this.TitleLabel.Text = (guiEntityActionToggle != null && guiEntityActionToggle.IsToggled ? "%PanelFeatureRemainingTurnsTitle" : "%PanelFeatureDurationTitle");
    }

    protected override int GetRemainingTurns(string content, object target, object context)
    {
        Fleet fleet = context as Fleet;
        GameNode gameNode = fleet.GetGameNode();
        if (gameNode == null)
        {
            return -1;
        }
        float rootingIncreasePerTurn = fleet.GetPropertyValue(SimulationProperties.Fleet.RootingIncreasePerTurn);
        // With RootingValue 0.4 and 0.25 per turn, (1 - 0.4) / 0.25 = 2.4 rounds up to 3.
        return Mathf.CeilToInt((1f - gameNode.RootingValue) / rootingIncreasePerTurn);
    }
}
