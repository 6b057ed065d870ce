/*
 * One row of a table. Bind stores the row data and the client GameObjects and wires the selection
 * toggle and double-click button to this row's callbacks. It then either rebuilds the cells from
 * the column prefabs or rebinds the existing cells, and it can size the row to its tallest
 * auto-resizing cell. CompareTo orders two rows by a list of column names using the cells'
 * Comparable values. Selection and double-click are forwarded to SelectionClient through
 * SendMessage. Cells report clicks through OnCellClick, and the recorded cell is cleared on
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class GuiTableLine : GuiBehaviour
{
    #region Fields
    public AgeTransform CellsTable;
    public AgeControlToggle SelectionToggle;
    public AgeControlButton DoubleClickButton;
    public AgeTooltip Tooltip;
    #endregion

    #region Properties
    public object Data { get; private set; }
    public GameObject SelectionClient { get; private set; }
    public GameObject MotherClient { get; private set; }
    public TableGuiElement TableGuiElement { get; private set; }
    public string HighlightableElementName { get; set; }
    // @see GuiTableCell#OnCellClick
    public GuiTableCell ClickedCell { get; set; }
    #endregion

    #region Public methods
    /// <summary>
    /// Walks the fields in order; the first field whose values differ decides, and its result is
    /// multiplied by orders[i] and the cell's SortInversion. For example, a comparison of 1 with
    /// order -1 and inversion 1 gives -1. Names that match no column, or columns beyond either
    /// row's cell count, are skipped, and if either row has no Data the result is 0.
    /// </summary>
    public int CompareTo(GuiTableLine other, List<string> fields, List<int> orders)
    {
        if (this.Data != null && other.Data != null)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                // The cell is taken at the same child index as the column, relying on cells being
                // built in column order.
                int columnIndex = Array.FindIndex(this.TableGuiElement.Columns, element => element.Name == fields[i]);
                if (columnIndex >= 0 && this.CellsTable.Children.Count > columnIndex && other.CellsTable.Children.Count > columnIndex)
                {
                    GuiTableCell cell = this.CellsTable.Children[columnIndex].GetComponent<GuiTableCell>();
                    IComparable thisField = cell.Comparable;

                    GuiTableCell otherCell = other.CellsTable.Children[columnIndex].GetComponent<GuiTableCell>();
                    IComparable otherField = otherCell.Comparable;

                    // These null cases return straight away and ignore the sort order, so a null
                    // value comes first in either direction.
                    if (thisField == null && otherField == null)
                    {
                        Cyrotor.Diagnostics.LogWarning("[GUI] SortedLine: thisField == null && otherField == null");

                        return 0;
                    }

                    if (thisField == null)
                    {
                        Cyrotor.Diagnostics.LogWarning("[GUI] SortedLine: thisField == null");

                        return -1;
                    }

                    if (otherField == null)
                    {
                        Cyrotor.Diagnostics.LogWarning("[GUI] SortedLine: otherField == null");

                        return 1;
                    }

                    // A hidden row is placed before a visible one whatever the sort order, and
                    // this check is reached only once a field with two non-null values is found.
                    if (this.AgeTransform.Visible == false && other.AgeTransform.Visible)
                    {
                        return -1;
                    }

                    if (other.AgeTransform.Visible == false && this.AgeTransform.Visible)
                    {
                        return 1;
                    }

                    int comparison = thisField.CompareTo(otherField);
                    if (comparison != 0)
                    {
                        // The orders list needs at least as many entries as the fields list.
                        return comparison * orders[i] * cell.SortInversion;
                    }
                }
            }
        }
        return 0;
    }

    public void Bind(object data, TableGuiElement tableGuiElement, GameObject client, GameObject motherClient, bool interactiveCells = false, bool autoResizeHeight = false)
    {
        this.Data = data;
        this.interactiveCells = interactiveCells;
        this.autoResizeHeight = autoResizeHeight;
        this.TableGuiElement = tableGuiElement;
        this.SelectionClient = client;
        this.MotherClient = motherClient;
        // Reset hover current object (the one display in tableplayer is sometime different from the one displayed in planet hub information)
        if (this.SelectionToggle != null)
        {
            // The selection toggle's interaction state is reset so that a reused row does not keep
            // the hover state of its previous data.
            this.SelectionToggle.SendMessage("OnResetInteraction");
            this.SelectionToggle.OnSwitchObject = this.gameObject;
            this.SelectionToggle.OnSwitchMethod = "OnLineSelectionCb";
        }

        if (this.DoubleClickButton != null)
        {
            this.DoubleClickButton.OnDoubleClickObject = this.gameObject;
            this.DoubleClickButton.OnDoubleClickMethod = "OnLineDoubleClickCb";
        }

        // The height is computed again from the cells bound in this call only.
        this.maxHeight = 0;

        // if children count or types differ, needs to rebuild all
        if (this.NeedToRebuild())
        {
            this.CellsTable.DestroyAllChildren();

            for (int i = 0; i < this.TableGuiElement.Columns.Length; i++)
            {
                TableGuiElement.ColumnInfo columnInfo = this.TableGuiElement.Columns[i];
                // Each column's prefab is loaded by its resource path, and its cell is named after
                // the column.
                UnityEngine.Object uiObject = Resources.Load(columnInfo.Prefab);
                GuiTableCell cell = this.CellsTable.InstantiateChild(uiObject, "Column" + columnInfo.Name).GetComponent<GuiTableCell>();
                // New cells get this row as their Client and the table's mother client before
                // being bound and refreshed.
                cell.Client = this.gameObject;
                cell.MotherClient = this.MotherClient;
                cell.Bind(columnInfo, this.Data, this.interactiveCells);
                cell.Refresh();

                if (this.autoResizeHeight && cell.ColumnInfo.AutoResizeHeight)
                {
                    float height = cell.AgeTransform.Height;
                    if (height > this.maxHeight)
                        this.maxHeight = height;
                }
            }
        }
        // otherwise rebind/refresh all children
        else
        {
            // RefreshChildrenArray calls BindCell for each column with its existing cell, keeping
            // the cells alive.
            this.CellsTable.RefreshChildrenArray(this.TableGuiElement.Columns, this.BindCell);
        }

        if (this.autoResizeHeight)
        {
            // When no bound cell auto-resizes, maxHeight stays 0 and the row height is set to 0.
            this.AgeTransform.Height = this.maxHeight;
        }
    }

    public void Unbind()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell cell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            // The cells are unbound but kept, so the next Bind can reuse them when NeedToRebuild
            // finds the same columns.
            cell.Unbind();
        }

        if (this.Tooltip != null)
        {
            this.Tooltip.ReleaseData();
            this.Tooltip.AgeTransform.Visible = false;
        }

        this.Data = null;
        this.TableGuiElement = null;
        this.SelectionClient = null;
        this.MotherClient = null;
    }

    public void Refresh()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell cell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            cell.Refresh();
        }
    }

    public virtual void BeginShow()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell cell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            cell.BeginShow();
        }
    }

    public virtual void BeginHide()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell cell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            cell.BeginHide();
        }
    }
    #endregion

    #region Private methods
    bool NeedToRebuild()
    {
        // Fewer cells than columns forces a rebuild. Otherwise only the first Columns.Length cells
        // are compared with the column at the same position.
        if (this.CellsTable.Children.Count < this.TableGuiElement.Columns.Length)
        {
            return true;
        }

        for (int i = 0; i < this.TableGuiElement.Columns.Length; i++)
        {
            TableGuiElement.ColumnInfo columnInfo = this.TableGuiElement.Columns[i];
            GuiTableCell cell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();

            if (cell.ColumnInfo != columnInfo)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// These settings are stored by Bind so that BindCell, called back through
    /// RefreshChildrenArray, uses the same options.
    /// </summary>
    private bool interactiveCells = false;

    private bool autoResizeHeight = false;
    private float maxHeight;

    /// <summary>
    /// Callback for AgeTransform Extensions : RefreshChildrenArray
    /// </summary>
    void BindCell(AgeTransform tableItem, TableGuiElement.ColumnInfo columnInfo, int index)
    {
        // Performs the same bind, refresh and height tracking as the rebuild loop in Bind, for a
        // cell that already exists.
        GuiTableCell cell = tableItem.GetComponent<GuiTableCell>();
        cell.Bind(columnInfo, this.Data, this.interactiveCells);
        cell.Refresh();

        if (this.autoResizeHeight && cell.ColumnInfo.AutoResizeHeight)
        {
            float height = cell.AgeTransform.Height;
            if (height > this.maxHeight)
                this.maxHeight = height;
        }
    }
    #endregion

    #region Events
    void OnLineSelectionCb(GameObject obj)
    {
        // Beware, this.SelectionClient can be GuiGalacticTable or GuiTreaty
        this.SelectionClient.SendMessage("OnLineSelection", this);

        // As soon as we select line, we forget about any clicked cell (see OnCellClick)
        this.ClickedCell = null;
        Gui.PlaySound(0x940DFE59);
    }

    /// <summary>
    /// Forwards a double-click on the row to the selection client, passing this row.
    /// </summary>
    void OnLineDoubleClickCb()
    {
        // Beware, this.SelectionClient can be GuiGalacticTable or GuiTreaty
        this.SelectionClient.SendMessage("OnLineDoubleClick", this);
    }

    void OnCellClick(GuiTableCell cell)
    {
        // The clicked cell is remembered until the next line selection clears it.
        this.ClickedCell = cell;
    }
    #endregion

}
