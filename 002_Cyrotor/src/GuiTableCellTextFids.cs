/*
 * Shows, in a table cell, one numeric simulation property of a colonized star system, sorted by
 * its raw value. Bind reads the property name from the row data through the inherited property
 * accessor and keeps the system in GuiColonizedStarSystem. That setter moves the Refreshed
 * subscription from the old system to the new one. Refresh reads the value, fills Comparable, the
 * label, its tint and the tooltip. Unbind detaches from the system, and Refreshed events redraw
 * the cell only while it is shown.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class GuiTableCellTextFids : GuiTableCellText
{
    #region Fields
    GuiSimulationProperty guiSimulationProperty;
    private GuiColonizedStarSystem privateGuiColonizedStarSystem;
    #endregion

    #region Properties
    public GuiColonizedStarSystem GuiColonizedStarSystem
    {
        get { return this.privateGuiColonizedStarSystem; }
        // Detaching before attaching keeps a reused cell from staying subscribed to a previous
        // system; assigning null only detaches.
        private set
        {
            if (this.privateGuiColonizedStarSystem != null)
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;

            this.privateGuiColonizedStarSystem = value;

            if (this.privateGuiColonizedStarSystem != null)
                this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
        }
    }
    #endregion

    #region Public methods

    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        // The interactive argument is ignored, and the cell always binds as non-interactive.
        base.Bind(columnInfo, data, false);

        if (this.property != null)
        {
            // Data that is not a GuiColonizedStarSystem gives null here, which detaches from the
            // event and makes Refresh skip the cell content.
            this.GuiColonizedStarSystem = data as GuiColonizedStarSystem;

            string propertyName = this.property.GetValue(data, null) as string;
            // The tooltip wrapper is rebound from its Awake default to the property name this row
            // reports.
            this.guiSimulationProperty.Bind(propertyName);
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        if (this.GuiColonizedStarSystem != null)
        {
            string propertyName = this.property.GetValue(data, null) as string;
            float value = this.GuiColonizedStarSystem.ColonizedStarSystem.GetPropertyValue(propertyName);

            // Comparable holds the unrounded float while the label shows the value floored toward
            // zero. For example, 12.7 displays as 12 but still sorts above 12.2, and -3.7 displays
            // as -3.
            Comparable = value;
            this.Label.Text = value.FloorTowardZero().ToString(this.ColumnInfo.DigitsNumber);
            var label = Label.GetComponent<AgePrimitiveLabel>();
            if (label)
            {
                label.TintColor = Gui.GetColor(propertyName);
            }

            AgeTooltip tooltip = this.AgeTransform.AgeTooltip;
            if (tooltip != null)
            {
                tooltip.Content = this.guiSimulationProperty.Name;
                tooltip.Class = this.guiSimulationProperty.TooltipClass;
                tooltip.Anchor = null;
                tooltip.AnchorMode = AgeTooltipAnchorMode.BottomLeftCorner;
                // The tooltip is evaluated against the system's simulation object, with
                // guiSimulationProperty as its target.
                tooltip.Context = this.GuiColonizedStarSystem.ColonizedStarSystem.SimulationObject;
                tooltip.Target = this.guiSimulationProperty;
            }
        }
    }

    public override void Unbind()
    {
        this.GuiColonizedStarSystem = null;

        base.Unbind();
    }
    #endregion

    #region Unity callbacks; component part of the GameObject
    protected override void Awake()
    {
        base.Awake();

        // The initial property is only a default until Bind supplies the row's property name.
        this.guiSimulationProperty = new GuiSimulationProperty(SimulationProperties.StarSystem.NetSystemGrowth);
    }
    #endregion

    #region Events
    void ColonizedStarSystem_Refreshed(object sender)
    {
        // Hidden cells ignore refresh events and pick up the current value on their next Refresh.
        if (!this.Shown)
            return;

        this.Refresh();
    }
    #endregion

}
