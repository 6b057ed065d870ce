/*
 * Column header for a GuiTable. Refresh sizes the header to the upscaled column width, rounded
 * down, and sets localization keys for the title and tooltip. It disables the header when sorting
 * is off and shows a sort icon only on the column the table currently sorts by. Clicking asks the
 * table to sort by this column, and the filter toggle forwards its state to the table.
 */
using UnityEngine;


public class GuiTableHeader : GuiBehaviour
{
    #region Fields
    public AgePrimitiveLabel Label;
    public AgeTooltip Tooltip;
    public AgeTransform SortStatus;
    public AgePrimitiveImage SortAscendingIcon;
    public AgePrimitiveImage SortDescendingIcon;
    public AgeControlToggle FilterToggle;

    private GuiTable guiTable;
    private TableGuiElement.ColumnInfo columnInfo;
    #endregion

    #region Properties
    public string PropertyName { get; private set; }
    #endregion

    #region Public Methods
    public virtual void Refresh(TableGuiElement.ColumnInfo columnInfo, TableGuiElement tableGuiElement, GuiTable guiTable, int order)
    {
        this.AgeTransform.Width = Mathf.Floor(columnInfo.Width * AgeUtils.CurrentUpscaleFactor());
        this.PropertyName = columnInfo.Name;
        this.columnInfo = columnInfo;
        this.guiTable = guiTable;
        // Keys are built from the table and column names; for example, table "Fleets" and column
        // "Cost" give "%FleetsCostTitle".
        this.Label.Text = '%' + tableGuiElement.Name + columnInfo.Name + "Title";
        this.Tooltip.Content = '%' + tableGuiElement.Name + columnInfo.Name + "Description";

        // Disabling the header when sorting is off also stops it from taking clicks.
        this.AgeTransform.Enable = !this.columnInfo.DisableSorting;

        if (this.PropertyName != this.guiTable.CurrentSortPropertyName || this.columnInfo.DisableSorting)
        {
            this.SortStatus.Alpha = 0.0f;
        }
        else
        {
            this.SortStatus.Alpha = 1.0f;
            // An order of 1 shows the descending icon and -1 the ascending one; any other value
            // hides both icons while keeping the sort status visible.
            this.SortDescendingIcon.AgeTransform.Alpha = order == 1 ? 1.0f : 0.0f;
            this.SortAscendingIcon.AgeTransform.Alpha = order == -1 ? 1.0f : 0.0f;
        }

        if (this.FilterToggle != null)
        {
            // The filter toggle appears only for columns that define at least one filter.
            this.FilterToggle.Visible = (columnInfo.Filters != null && columnInfo.Filters.Length > 0);
        }
    }
    #endregion

    #region Events
    void OnClickCb(GameObject obj = null)
    {
        if (this.guiTable != null)
        {
            // Sorting is keyed on the column name stored as PropertyName.
            this.guiTable.SetSort(this.PropertyName);
            Gui.PlaySound(0xDF6555F3);
        }
    }

    void OnToggleFilterCb(GameObject obj = null)
    {
        if (this.guiTable != null)
        {
            this.guiTable.ToggleFilter(this.columnInfo, this.FilterToggle.State);
        }
    }
    #endregion

}
