/*
 * Shows one ship design in a selectable list: title, icon, role icon with its own tooltip, a
 * design tooltip and a highlight target keyed by the localized design name. Bind unbinds any
 * previous design first, and isBound makes a second Unbind do nothing. Clicks and double clicks
 * keep the toggle selected and are reported to the client by SendMessage.
 */
#region

using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class ShipDesignItem : GuiBehaviour
{
    #region Public Fields

    public AgeControlToggle SelectionToggle;
    public AgePrimitiveImage Icon;
    public AgePrimitiveImage RoleIcon;
    public AgePrimitiveLabel Title;
    public AgeTooltip Tooltip;
    public GuiHighlightBaseTarget HighlightTarget;

    #endregion

    #region Private Fields

    private Empire inspectedEmpire;

    private GameObject client;

    /// <summary>
    /// Guards Unbind and makes Bind release the previous design before taking a new one.
    /// </summary>
    private bool isBound;

    #endregion

    #region Public Properties

    public GuiShipDesign GuiShipDesign { get; private set; }

    #endregion

    #region Public Methods and Operators

    public void Bind(GuiShipDesign guiShipDesign, Empire inspectedEmpire, GameObject client = null, bool selected = false)
    {
        if (this.isBound)
        {
            this.Unbind();
        }

        // Holds after the Unbind above, which clears the flag.
        Game.Assert(this.isBound == false);
        this.GuiShipDesign = guiShipDesign;
        this.inspectedEmpire = inspectedEmpire;
        this.client = client;
        this.Title.Text = this.GuiShipDesign.GetFullTitle(this.Title, false);
        this.Icon.Image = this.GuiShipDesign.GetImage(Gui.ImageSize.Small);
        this.Tooltip.Class = "ShipDesign";
        this.Tooltip.Content = this.GuiShipDesign.Name;
        this.Tooltip.Target = this.GuiShipDesign;
        this.Tooltip.Context = this.inspectedEmpire;

        // A design without a role hides the role icon. The role tooltip is anchored to the
        // client's top-right only when a client is given.
        if (string.IsNullOrEmpty(this.GuiShipDesign.Role) == false)
        {
            this.RoleIcon.Visible = true;
            GuiElement roleGuiElement = Gui.GetGuiElement(this.GuiShipDesign.Role);
            this.RoleIcon.Image = Gui.GetTexture(roleGuiElement, Gui.ImageSize.Small);
            AgeTooltip roleTooltip = this.RoleIcon.AgeTransform.AgeTooltip;
            roleTooltip.Content = roleGuiElement.Description;
            if (this.client != null)
            {
                roleTooltip.Anchor = this.client.GetComponent<AgeTransform>();
                roleTooltip.AnchorMode = AgeTooltipAnchorMode.AnchorTopRight;
            }
        }
        else
        {
            this.RoleIcon.Visible = false;
        }

        this.SelectionToggle.State = selected;
        // Registered by localized design name; Unbind unregisters it.
        this.HighlightTarget.Specify(this.GuiShipDesign.ShipDesign.LocalizedName);
        this.isBound = true;
    }

    public void Unbind()
    {
        if (this.isBound)
        {
            this.isBound = false;

            this.HighlightTarget.Unregister();
            this.Tooltip.ReleaseData();
            this.GuiShipDesign = null;
            this.client = null;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Forces the toggle back on, so a click here never deselects the item, then reports
    /// OnToggleShipDesignItem.
    /// </summary>
    private void OnToggleCb(GameObject obj)
    {
        this.SelectionToggle.State = true;
        if (this.client != null)
        {
            this.client.SendMessage("OnToggleShipDesignItem", this);
        }
    }

    /// <summary>
    /// Selects the item and sends OnEditShipDesignCb to the client with a null argument.
    /// </summary>
    private void OnDoubleClickCb(GameObject obj)
    {
        this.SelectionToggle.State = true;
        if (this.client != null)
        {
            this.client.SendMessageNullable<GameObject>("OnEditShipDesignCb", null);
        }
    }

    #endregion
}
