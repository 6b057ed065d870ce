/*
 * Draws the connector between two consecutive upgrade items and keeps its look in step with the
 * first item's state. Bind subscribes to both items' UpgradeStateChanged, each change calls
 * Refresh, and Unbind detaches from whichever items are still held.
 */
using Cyrotor;
using UnityEngine;

public class GroundTroopUpgradeLink : GroundTroopParametrer
{
    #region Method
    public void Bind(GroundTroopUpgrade start, GroundTroopUpgrade end)
    {
        this.start = start;
        this.end = end;
        this.start.UpgradeStateChanged += this.GroundTroopUpgrade_UpgradeSelectionChanged;
        this.end.UpgradeStateChanged += this.GroundTroopUpgrade_UpgradeSelectionChanged;
        this.Refresh();
    }

    public void Unbind()
    {
        if (this.start != null)
        {
            this.start.UpgradeStateChanged -= this.GroundTroopUpgrade_UpgradeSelectionChanged;
            this.start = null;
        }
        if (this.end != null)
        {
            this.end.UpgradeStateChanged -= this.GroundTroopUpgrade_UpgradeSelectionChanged;
            this.end = null;
        }
    }

    /// <summary>
    /// Spans from the right edge of start to the left edge of end, both at mid-height; the height
    /// is negative when end sits higher. Only start's state counts: Locked disables the link and
    /// Unlocked selects UnlockedColor. Needs Bind first.
    /// </summary>
    public void Refresh()
    {
        float startX = this.start.AgeTransform.X + this.start.AgeTransform.Width;
        float startY = this.start.AgeTransform.Y + this.start.AgeTransform.Height * 0.5f;
        float endX = this.end.AgeTransform.X;
        float endY = this.end.AgeTransform.Y + this.end.AgeTransform.Height * 0.5f;
        base.AgeTransform.X = startX;
        base.AgeTransform.Y = startY;
        base.AgeTransform.Width = endX - startX;
        base.AgeTransform.Height = endY - startY;
        base.AgeTransform.Enable = (this.start.CurrentState != GroundTroopUpgrade.State.Locked);
        this.Line.TintColor = ((this.start.CurrentState != GroundTroopUpgrade.State.Unlocked) ? this.AvailableColor : this.UnlockedColor);
    }

    private void GroundTroopUpgrade_UpgradeSelectionChanged(StaticString upgradeName, GroundTroopUpgrade.State state)
    {
        this.Refresh();
    }
    #endregion

    #region Fields
    public AgePrimitiveLine Line;
    public Color AvailableColor = Color.white;
    public Color UnlockedColor = Color.green;
    private GroundTroopUpgrade start;
    private GroundTroopUpgrade end;
    #endregion
}
