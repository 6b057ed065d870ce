/*
 * Base for election panels: Show stores the ready callback, sets the title to a key built from the
 * runtime type name, shows the panel and marks it dirty.
 */
using UnityEngine;

public abstract class ElectionPanel : GuiPanel
{
    #region Public variables

    public AgePrimitiveLabel PanelTitleLabel;

    #endregion

    #region Protected methods

    protected ElectionPanel()
    {
    }

    public virtual void Show(ElectionModalWindow.ElectionGuiReadyHandler onGuiReady, params object[] args)
    {
        this.onGuiReady = onGuiReady;
        Gui.AssertNotNull(this.PanelTitleLabel);
        this.PanelTitleLabel.Text = string.Format("%{0}Title", base.GetType());
        base.Show();
        base.Dirty = true;
    }

    #endregion

    #region Protected variables

    protected ElectionModalWindow.ElectionGuiReadyHandler onGuiReady;

    #endregion
}
