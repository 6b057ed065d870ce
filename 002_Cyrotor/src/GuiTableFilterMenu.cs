/*
 * Popup panel that holds per-column filter states and lets the player switch filters on and off.
 * Initialize copies each column's default filter names into filterStates, keyed by column name. In
 * those arrays a slot holds the filter name when enabled and an empty string when disabled. Bind
 * lays out one item per filter of a column, sizes and places the panel, and shows it. A toggle
 * rewrites the matching slot and sends OnFilterChanged to the client. CheckFilter answers queries
 * against these states, and Initialize must run before Bind, while Release drops every state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GuiTableFilterMenu : GuiPanel
{
    #region Fields
    public Transform FilterItemPrefab;
    public AgePrimitiveLabel TitleLabel;
    public AgeTransform FilterItemTable;

    private GameObject client;
    private TableGuiElement.ColumnInfo columnInfo;
    private Dictionary<string, string[]> filterStates = new Dictionary<string, string[]>();
    #endregion

    #region Properties
    public bool AutoPositioning = true;
    #endregion

    #region Public methods
    public void Initialize(TableGuiElement tableGuiElement)
    {
        // Setup FilterStates with the tableGuiElement's default Filters
        this.filterStates.Clear();
        for (int i = 0; i < tableGuiElement.Columns.Length; i++)
        {
            TableGuiElement.ColumnInfo columnInfo = tableGuiElement.Columns[i];
            if (columnInfo.Filters == null || columnInfo.Filters.Length <= 0)
                continue;

            var tmpArray = new string[columnInfo.Filters.Length];
            // The copy lets toggles change the state without touching the column's default Filters
            // array.
            columnInfo.Filters.CopyTo(tmpArray, 0);
            // Dictionary.Add throws if two columns share a name.
            this.filterStates.Add(columnInfo.Name, tmpArray);
        }
    }

    public void Release()
    {
        this.filterStates.Clear();
    }

    public void Bind(GameObject client, TableGuiElement tableGuiElement, TableGuiElement.ColumnInfo columnInfo, AgeTransform tableHeader)
    {
        // Columns without filters get no entry in Initialize, so they cannot open the menu.
        if (!this.filterStates.ContainsKey(columnInfo.Name))
        {
            Gui.LogError("Trying to show filter menu for a column with no filters.");
            return;
        }

        this.client = client;
        this.columnInfo = columnInfo;

        this.TitleLabel.Text = Gui.Localize("%GuiTableFilterMenuTitle", Gui.Localize('%' + tableGuiElement.Name + columnInfo.Name + "Title"));

        string[] filterNames = columnInfo.Filters;
        // Item labels come from the column's default names, while their on/off states come from
        // filterStates by the same index; both arrays have the same length.
        this.FilterItemTable.ReserveChildren(filterNames.Length, this.FilterItemPrefab, "FilterItem_" + columnInfo.Name);
        this.FilterItemTable.RefreshChildrenArray(filterNames, this.RefreshFilterItem);
        this.FilterItemTable.ArrangeChildren();

        // For example, with FilterMenuWidth 0, Width 120 and an upscale factor of 1.5, the panel
        // is 180 wide.
        this.AgeTransform.Width = (this.columnInfo.FilterMenuWidth > 0 ? this.columnInfo.FilterMenuWidth : this.columnInfo.Width) * AgeUtils.CurrentUpscaleFactor();
        // The panel height reaches the bottom of the item table plus its bottom margin.
        this.AgeTransform.Height = this.FilterItemTable.Y + this.FilterItemTable.Height + this.FilterItemTable.PixelMarginBottom;
        if (this.AutoPositioning)
            this.AgeTransform.CenterX = tableHeader.CenterX;

        this.Show();
    }

    public void Unbind(bool instant = false)
    {
        this.columnInfo = null;
        this.client = null;

        this.Hide();
    }

    public bool CheckFilter(string columnName, string filterName)
    {
        Gui.AssertNotNull(columnName);
        Gui.AssertNotNull(filterName);

        // A column with no entry passes every filter name. Otherwise a name passes only while its
        // slot holds it; with ["A", ""], "A" passes, and the disabled second filter does not.
        if (this.filterStates.ContainsKey(columnName))
        {
            if (!this.filterStates[columnName].Contains(filterName))
                return false;
        }
        return true;
    }
    #endregion

    #region GameObjects
    void RefreshFilterItem(AgeTransform tableItem, string filterName, int index)
    {
        GuiTableFilterItem guiTableItem = tableItem.GetComponent<GuiTableFilterItem>();
        if (guiTableItem != null)
            guiTableItem.Refresh(this.gameObject, filterName, !String.IsNullOrEmpty(this.filterStates[this.columnInfo.Name][index]), index);
    }
    #endregion

    #region Events
    void OnToggleFilterItemCb(GameObject obj)
    {
        if (obj == null)
            return;

        GuiTableFilterItem item = obj.GetComponent<GuiTableFilterItem>();
        if (item == null)
            return;

        // Writes the name when toggled on and an empty string when off, at the index the item was
        // given in Refresh, and then lets the client reapply the filters.
        this.filterStates[this.columnInfo.Name][item.Index] = item.Toggle.State ? item.FilterName : String.Empty;
        this.client.SendMessage("OnFilterChanged");
    }
    #endregion

}
