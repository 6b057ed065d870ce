/*
 * One row of a column filter menu. Refresh records the filter's name and its position in the
 * column's filter list, shows the localized name and the on/off state, and routes toggle switches
 * to the client GameObject. The client reads FilterName and Index back when the row is toggled.
 */
using System;
using UnityEngine;

public class GuiTableFilterItem : GuiBehaviour
{
    #region Fields
    public AgeControlToggle Toggle;
    public AgePrimitiveLabel Label;
    #endregion

    #region Properties
    public string FilterName { get; private set; }
    /// <summary>
    /// The index of this Filter within this Column's Filters list
    /// </summary>
    public int Index { get; private set; }
    #endregion

    #region Public methods
    public void Refresh(GameObject client, string filterName, bool state, int index)
    {
        this.FilterName = filterName;
        this.Index = index;
        this.Label.Text = Gui.Localize(filterName);
        this.Toggle.State = state;
        this.Toggle.OnSwitchObject = client;
    }
    #endregion

}
