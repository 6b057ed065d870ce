/*
 * Table row that exposes its bound data as an IGuiTradable and its selection toggle as the
 * tradable toggle; other data gives null.
 */
using UnityEngine;

public class GuiTableLineBuyable : GuiTableLine, ITradableItem
{
    #region ITradableItem Interface
    public IGuiTradable GuiTradable { get { return this.Data as IGuiTradable; } }

    public AgeControlToggle Toggle { get { return this.SelectionToggle; } }
    #endregion
}
