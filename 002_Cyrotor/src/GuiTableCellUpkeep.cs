/// <summary>
/// Table cell that shows a garrison's money upkeep and sets an upkeep description tooltip. The
/// GuiGarrison setter moves the Refreshed subscription from any previous garrison to the new one.
/// Refresh formats Upkeep with the column's digit count. Unbind detaches the cell, and refresh
/// events redraw it only while it is shown.
/// </summary>
public class GuiTableCellUpkeep : GuiTableCell
{
    #region Fields
    public AgePrimitiveLabel Label;
    private GuiGarrison privateGuiGarrison;
    #endregion

    #region Properties
    public GuiGarrison GuiGarrison
    {
        get { return this.privateGuiGarrison; }
        private set
        {
            if (this.privateGuiGarrison != null)
                this.privateGuiGarrison.Garrison.Refreshed -= this.Garrison_Refreshed;

            this.privateGuiGarrison = value;

            if (this.privateGuiGarrison != null)
                this.privateGuiGarrison.Garrison.Refreshed += this.Garrison_Refreshed;
        }
    }
    #endregion

    #region Public methods

    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        base.Bind(columnInfo, data, false);

        // Data of any other type leaves GuiGarrison unchanged, so Unbind is what clears it between
        // uses.
        if (data is GuiGarrison)
        {
            this.Tooltip.Content = "%FleetUpkeepDescription";
            this.GuiGarrison = data as GuiGarrison;
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        if (this.GuiGarrison != null)
        {
            // The label is left as it was when no garrison is bound.
            this.Label.Text = Gui.FormatMoneyUpkeep("GarrisonMoneyUpkeep", this.GuiGarrison.Upkeep, this.ColumnInfo.DigitsNumber);
        }
    }

    public override void Unbind()
    {
        this.GuiGarrison = null;

        base.Unbind();
    }
    #endregion

    #region Events
    void Garrison_Refreshed(object sender)
    {
        if (!this.Shown)
            return;

        this.Refresh();
    }
    #endregion

}
