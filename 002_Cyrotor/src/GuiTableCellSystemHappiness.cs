/*
 * Shows the bound system's happiness value, status title and tint, with a tooltip. Binding stores
 * the system only when the column has a property, and the setter subscribes to the system's
 * Refreshed event. That event redraws the cell while it is shown. Unbind clears the system first,
 * so the subscription is removed before the base unbind.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiTableCellSystemHappiness : GuiTableCell
{
    #region Privates

    private GuiColonizedStarSystem privateGuiColonizedStarSystem;

    #endregion

    #region Exposed members

	public AgePrimitiveLabel HappinessValueLabel;
	public AgePrimitiveLabel HappinessStatusLabel;
	public AgeTooltip HappinessTooltip;

    /// <summary>
    /// Swapping the system moves the Refreshed subscription, so only the current system triggers
    /// redraws. Null detaches without subscribing.
    /// </summary>
    public GuiColonizedStarSystem GuiColonizedStarSystem
    {
        get
        {
            return this.privateGuiColonizedStarSystem;
        }
        private set
        {
            if (this.privateGuiColonizedStarSystem != null)
            {
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
            }
            this.privateGuiColonizedStarSystem = value;
            if (this.privateGuiColonizedStarSystem != null)
            {
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
            }
        }
    }

    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        base.Bind(columnInfo, data, false);
        // With no column property the cell stays unbound, and Refresh then draws only the base
        // content.
        if (this.property != null)
        {
            this.GuiColonizedStarSystem = data as GuiColonizedStarSystem;
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        if (this.GuiColonizedStarSystem != null)
        {
            IHappinessProvider target = this.GuiColonizedStarSystem.ColonizedStarSystem;
            // The status name selects the GUI element that supplies both the label colour and the
            // status title.
            ExtendedGuiElement happinessElement = Gui.GetExtendedGuiElement(target.CurrentHappinessStatus.Name);
			Gui.Assert(happinessElement != null);

			// The raw value is scaled down by 100 before formatting. For example, 150 becomes 1.5
			// and 75 becomes 0.75.
			float happinessValue = target.HappinessValue * 0.01f;
			this.HappinessValueLabel.Text = happinessValue.ToString(0, true);
            this.HappinessValueLabel.TintColor = happinessElement.Color;
			this.HappinessStatusLabel.Text = happinessElement.Title;

            // A new GuiHappiness wrapper is built on every refresh and becomes the tooltip's
            // class, content and target.
            GuiHappiness guiHappiness = GuiHappiness.Create(this.GuiColonizedStarSystem.ColonizedStarSystem);
            this.HappinessTooltip.Class = guiHappiness.TooltipClass;
            this.HappinessTooltip.Content = guiHappiness.HappinessTag;
            this.HappinessTooltip.Target = guiHappiness;
        }
    }

    public override void Unbind()
    {
        this.GuiColonizedStarSystem = null;
        base.Unbind();
    }

    /// <summary>
    /// Skips the redraw while the cell is hidden. A refresh while hidden would only redo the
    /// tooltip and label work.
    /// </summary>
    private void ColonizedStarSystem_Refreshed(object sender)
    {
        if (!base.Shown)
        {
            return;
        }

        this.Refresh();
    }

    #endregion
}
