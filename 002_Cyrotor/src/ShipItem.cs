/*
 * Shows one ship in a list with title, icon, health gauge and role, mercenary, mothership and
 * garrison-lock indicators. Bind subscribes to the ship's Refreshed event and registers a tutorial
 * key for the client; Unbind undoes both, and Bind calls it first when a ship is already bound.
 * Each Refreshed event redraws the item and is forwarded to the client. Drag callbacks track
 * isDragging, skip ships with an attached mothership and report start and completion to the
 * client, and a double click may open the ship design window.
 */
#region

using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

#endregion

public class ShipItem : GuiBehaviour
{
    #region Constants

    private static readonly StaticString ShipItemLockedInGarrisonFromColonization = "%ShipItemLockedInGarrisonFromColonization";
    private static readonly StaticString ShipItemLockedInGarrisonFromDamage = "%ShipItemLockedInGarrisonFromDamage";

    #endregion

    #region Public Fields

    public AgeControlToggle SelectionToggle;
    public AgePrimitiveImage Icon;
    public AgePrimitiveImage RoleIcon;
    public AgePrimitiveImage MercenaryIcon;
    public AgePrimitiveLabel Title;
    public AgePrimitiveImage LifeGauge;

    public AgeTransform ShipLockedInGarrisonGroup;
    public AgePrimitiveLabel ShipLockedInGarrisonRemainingTurns;

    public AgeTransform AttachedMothershipGroup;

    #endregion

    #region Private Fields

    private GameObject client;

    private bool isDragging;

    /// <summary>
    /// Registered with the tutorial service while bound to a client; Unbind removes it and sets it
    /// to null.
    /// </summary>
    private string tutorialKey;

    private IEventService privateEventService;

    /// <summary>
    /// Alpha restored when a drag completes.
    /// </summary>
    private float previousAlpha = 1f;

    #endregion

    #region Public Properties

    public GuiShip GuiShip { get; private set; }

    #endregion

    #region Public Events

    /// <summary>
    /// Asked on double click whether the alternate behaviour is wanted; with several handlers only
    /// the last one's return value counts, as for any multicast delegate.
    /// </summary>
    public event Func<bool> OnDoubleClickAlt;

    #endregion

    #region Public Methods and Operators

    public void Bind(GuiShip guiShip, GameObject client = null)
    {
        // A non-null GuiShip means a previous ship is still bound, so its handler and tutorial key
        // are released first.
        if (this.GuiShip != null)
        {
            this.Unbind();
        }

        this.GuiShip = guiShip;
        this.client = client;

        if (this.GuiShip != null && this.GuiShip.Ship != null)
        {
            this.GuiShip.Ship.Refreshed += this.Ship_Refreshed;
        }

        // The key is named after the client object, e.g. a client named "Fleet" gives
        // "Fleet_ShipItem".
        if (this.client != null && string.IsNullOrEmpty(this.tutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);
            this.tutorialKey = string.Format("{0}_ShipItem", this.client.name);
            tutorialManagementService.AddKey(this.tutorialKey);
        }

        // Refresh dereferences GuiShip, so Bind expects a non-null ship.
        this.Refresh();
    }

    public void Unbind()
    {
        if (this.GuiShip != null && this.GuiShip.Ship != null)
        {
            this.GuiShip.Ship.Refreshed -= this.Ship_Refreshed;
        }

        this.AgeTransform.AgeTooltip.ReleaseData();
        this.client = null;
        this.GuiShip = null;
        this.isDragging = false;

        if (string.IsNullOrEmpty(this.tutorialKey) == false)
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);
            tutorialManagementService.RemoveKey(this.tutorialKey);
            this.tutorialKey = null;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Redraws every indicator from the GuiShip; runs on Bind and on each Refreshed event.
    /// </summary>
    protected void Refresh()
    {
        this.Title.Text = this.GuiShip.GetFullTitle(this.Title, false);
        this.Icon.Image = this.GuiShip.GetImage(Gui.ImageSize.Small);
        float currentHealth = this.GuiShip.Health;
        float maximumHealth = this.GuiShip.MaximumHealth;
        // The gauge is cut from the top by the missing fraction: 30 of 120 health gives 0.25 and
        // PercentTop 75. A maximum of zero counts as empty, giving PercentTop 100 with no division
        // by zero.
        float relativeHealth = maximumHealth != 0 ? currentHealth / maximumHealth : 0;
        this.LifeGauge.AgeTransform.PercentTop = 100 * (1f - relativeHealth);
        AgeTooltip tooltip = this.AgeTransform.AgeTooltip;
        tooltip.Class = "Ship";
        tooltip.Content = this.GuiShip.Name;
        tooltip.Target = this.GuiShip;

        // Ship role
        if (StaticString.IsNullOrEmpty(this.GuiShip.Role) == false)
        {
            this.RoleIcon.Visible = true;
            GuiElement roleGuiElement = Gui.GetGuiElement(this.GuiShip.Role);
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

        // The mercenary, mothership and garrison widgets are optional and checked for null before
        // use.
        if (this.MercenaryIcon != null)
        {
            this.MercenaryIcon.Visible = this.GuiShip.IsMercenary;
        }
                
        if (this.AttachedMothershipGroup != null)
        {
            this.AttachedMothershipGroup.Visible = AttachMothershipFleetAction.IsMothershipAttached(this.GuiShip.Ship);
        }

        if (this.ShipLockedInGarrisonGroup != null && this.ShipLockedInGarrisonRemainingTurns != null)
        {
            this.ShipLockedInGarrisonGroup.Visible = this.GuiShip.Ship.IsLockedInGarrison;

            string lockedString = string.Empty;
            if (this.GuiShip.IsLockedInGarrisonFromColonization)
            {
                lockedString = Gui.Localize(ShipItem.ShipItemLockedInGarrisonFromColonization, this.GuiShip.ShipDesign.LocalizedName);
            }

            // When both lock reasons apply, the damage text overwrites the colonization text.
            if (this.GuiShip.IsLockedInGarrisonFromDamage)
            {
                lockedString = Gui.Localize(ShipItem.ShipItemLockedInGarrisonFromDamage, this.GuiShip.ShipDesign.LocalizedName);
            }

            int lockedInGarrisonRemainingTurns = this.GuiShip.Ship.LockedInGarrisonRemainingTurns;
            // Zero or negative turns leave the label empty; 3 turns gives "3[turn]".
            this.ShipLockedInGarrisonRemainingTurns.Text = lockedInGarrisonRemainingTurns <= 0 ? string.Empty : string.Format("{0}{1}", lockedInGarrisonRemainingTurns, "[turn]");
            this.ShipLockedInGarrisonGroup.AgeTooltip.Content = lockedString;
        }
    }

    private void OnSwitchCb(GameObject obj = null)
    {
        if (this.client != null)
        {
            this.client.SendMessage("OnToggleShipItem", this);
        }
    }

    /// <summary>
    /// Ignored without a ship or when a mothership is attached. The client hears OnDragStarted only
    /// for a selected item, but isDragging is set either way so the completion callback still runs.
    /// </summary>
    private void OnDragStartedCb(GameObject obj = null)
    {
        if (this.GuiShip == null)
        {
            return;
        }

        if (AttachMothershipFleetAction.IsMothershipAttached(this.GuiShip.Ship))
        {
            return;
        }

        if (this.SelectionToggle.State)
        {
            if (this.client != null)
            {
                this.client.SendMessage("OnDragStarted", this);
            }
        }

        this.isDragging = true;
    }

    /// <summary>
    /// Only finishes a drag this item started; it restores the alpha and reports OnDragCompleted
    /// before clearing the flag.
    /// </summary>
    private void OnDragCompletedCb(GameObject obj = null)
    {
        if (this.isDragging == false)
        {
            return;
        }

        if (AttachMothershipFleetAction.IsMothershipAttached(this.GuiShip.Ship))
        {
            return;
        }

        this.AgeTransform.Alpha = this.previousAlpha;

        if (this.client != null)
        {
            this.client.SendMessage("OnDragCompleted", this);
        }

        this.isDragging = false;
    }

    /// <summary>
    /// Moves the item by the negated offset on both axes.
    /// </summary>
    private void OnDragMovedCb(Vector2 offset)
    {
        this.AgeTransform.X -= offset.x;
        this.AgeTransform.Y -= offset.y;
    }

    /// <summary>
    /// Without a client only the selection changes. Handlers of OnDoubleClickAlt can ask for the
    /// alternate mode, and hidden or non-editable designs always take it. A design definition found
    /// by DefaultName with InspectionBypass opens the window anyway, but not editable. Example: a
    /// hidden design without bypass opens nothing; with bypass it opens with isEditable false.
    /// </summary>
    private void OnDoubleClickCb(GameObject obj)
    {
        this.SelectionToggle.State = true;
        if (this.client != null)
        {
            bool isAlt = false;
            if (this.OnDoubleClickAlt != null)
            {
                isAlt = this.OnDoubleClickAlt();
            }

            if (this.GuiShip.ShipDesign.Hidden || !this.GuiShip.ShipDesign.Editable)
            {
                isAlt = true;
            }

            bool inspectionByPass = false;
            IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>();
            ShipDesignDefinition shipDesignDefinition;
            if (database.TryGetValue(this.GuiShip.ShipDesign.DefaultName, out shipDesignDefinition))
            {
                inspectionByPass = shipDesignDefinition.InspectionBypass;
            }

            if (!isAlt || inspectionByPass)
            {
                ShipDesignModalWindow window = Gui.GuiService.GetWindow<ShipDesignModalWindow>();
                GuiShipDesign guiShipDesign = new GuiShipDesign(this.GuiShip.ShipDesign);
                bool isEditable = !inspectionByPass && this.GuiShip.ShipDesign.CanBeEditedBy(Gui.PlayerEmpire);
                window.Bind(guiShipDesign, isEditable);
                Gui.GuiService.ShowWindow(window);
            }
        }
    }

    /// <summary>
    /// Forwards the refresh to the client first, then redraws.
    /// </summary>
    private void Ship_Refreshed(object sender)
    {
        if (this.client != null)
        {
            this.client.SendMessageNullable("Ship_Refreshed", sender);
        }

        this.Refresh();
    }

    #endregion
}
