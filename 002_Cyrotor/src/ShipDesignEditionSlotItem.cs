/*
 * Draws one slot of the ship design editor and serves as a drop target for dragged modules. Bind
 * builds every visual from the GuiSlot: multiplier and pairing flags, category icons, the equipped
 * module image, a position arrow and a special cost badge, the last two placed by trigonometry
 * around the slot center. During a drag the DragDropWindow calls the IDragDropTarget members,
 * which read the shared ShipDesignModuleDraggedItem to mark the slot as a valid or disabled
 * target. User actions leave the item only as SendMessage calls to the client given to Bind.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;
using Input = Cyrotor.Unity.Input.Input;

#endregion

public class ShipDesignEditionSlotItem : ShipDesignBaseSlotItem, IDragDropTarget
{
    public const float EquipedModuleScaleRatio = 0.65f;

    #region Public Fields

    public AgeControlDragArea DragArea;
    public AgeTransform UnequipedModuleGroup;
    public AgeTransform EquipedModuleGroup;
    public AgePrimitiveImage ModuleImage;
    public AgeTransform SlotPairingFlag;
    public AgeTransform SlotMultiplier2;
    public AgeTransform SlotMultiplier3;
    public AgeTransform SlotMultiplier4;
    public AgeTransform SlotCategoriesTable;
    public Transform SlotCategoryPrefab;
    
    public AgeControlButton EquipedModuleButton;

    public AgeTransform ValidTargetMarker;
    public AgeTransform JustSelectedMarker;

    public AgeTransform PositionMarker;

    public AgeTransform SpecialCostMarker;
    public AgePrimitiveImage SpecialCostImage;

    public AgeTransform DragDropHighlightBackground;

    #endregion

    #region StandardWidth

    /// <summary>
    /// Width passed to the base Bind for every edition slot.
    /// </summary>
    private const float StandardWidth = 44f;

    #endregion
    #region Private Fields

    /// <summary>
    /// Set once in Awake and read by Bind and every drag handler, so none of them can run before
    /// Awake.
    /// </summary>
    private DragDropWindow dragDropWindow;

    #endregion


    #region IDragDropTarget Members

    /// <summary>
    /// Runs when a drag begins: it checks whether the dragged module fits this slot and clears any
    /// pressed state on the equipped-module button.
    /// </summary>
    void IDragDropTarget.OnDragDropStarted()
    {
        this.RefreshForDragDrop();

        this.EquipedModuleButton.OnResetInteraction();
    }

    /// <summary>
    /// Called repeatedly while dragging. Hover is a point-in-rectangle test of the cursor against
    /// the slot's global rectangle. The slot a module is dragged out of looks empty unless Control
    /// is held; any other slot shows its module if it has one.
    /// </summary>
    void IDragDropTarget.OnDragDropUpdated(out bool isHovered)
    {
        isHovered = this.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor);

        ShipDesignEditionSlotItem sourceSlotItem = this.dragDropWindow.ShipDesignModuleDraggedItem.SourceItem as ShipDesignEditionSlotItem;
        
        this.EquipedModuleGroup.Visible = this.GuiSlot.GuiModule != null && (this != sourceSlotItem || Input.IsControlKeyDown());
        this.UnequipedModuleGroup.Visible = !this.EquipedModuleGroup.Visible;
    }

    /// <summary>
    /// Hides the highlight background and valid-target marker that RefreshForDragDrop turned on.
    /// </summary>
    void IDragDropTarget.OnDragDropCancelled()
    {
        this.RefreshCurrentFilter();
        this.DragDropHighlightBackground.Visible = false;
        this.ValidTargetMarker.Visible = false;
    }

    #endregion

    /// <summary>
    /// Rebuilds every visual from the GuiSlot. It can run again in the middle of a drag, so it ends
    /// by reapplying the drag-drop state.
    /// </summary>
    public void Bind(GuiSlot guiSlot, Vector2 position, GameObject client, object context, ShipDesignEditionPanel.ModuleCategoryFilter filter)
    {
        this.Bind(guiSlot, position, client, context, ShipDesignEditionSlotItem.StandardWidth, filter);
        this.JustSelectedMarker.Visible = false;
        this.ValidTargetMarker.Visible = false;
        this.SlotPairingFlag.Visible = this.GuiSlot.IsSymetrical;
        // Multiplier badges are exclusive: 2 and 3 have their own, any value from 4 up shares the
        // last one, and 1 or less shows none.
        this.SlotMultiplier2.Visible = this.GuiSlot.Multiplier == 2;
        this.SlotMultiplier3.Visible = this.GuiSlot.Multiplier == 3;
        this.SlotMultiplier4.Visible = this.GuiSlot.Multiplier >= 4;

        string[] slotModuleTypeRestrictions = this.GuiSlot.ModuleTypeRestrictions;

        // Category icons appear only when restrictions exist and number fewer than four; null or
        // four or more hides the table.
        this.SlotCategoriesTable.Visible = slotModuleTypeRestrictions != null && slotModuleTypeRestrictions.Length < 4;

        if (this.SlotCategoriesTable.Visible)
        {
            // One prefab instance is reserved per restriction before RefreshChildrenArray fills
            // each through RefreshSlotCategory.
            this.SlotCategoriesTable.ReserveChildren(
                this.GuiSlot.ModuleTypeRestrictions.Length, 
                this.SlotCategoryPrefab, 
                "SlotCategory");

            this.SlotCategoriesTable.RefreshChildrenArray(this.GuiSlot.ModuleTypeRestrictions, this.RefreshSlotCategory);
            this.SlotCategoriesTable.ArrangeChildren();
            this.SlotCategoriesTable.CenterOnParentVertically();
        }

        this.RefreshTooltip(context);

        if (this.GuiSlot.GuiModule != null)
        {
            this.EquipedModuleGroup.Visible = true;
            this.UnequipedModuleGroup.Visible = false;
            GuiModule guiModule = this.GuiSlot.GuiModule;
            this.ModuleImage.Image = guiModule.GetImage(Gui.ImageSize.Small);
            Gui.ForceRealTextureSize(this.ModuleImage, true);
            this.ModuleImage.TintColor = Color.white;
            this.EquipedModuleGroup.ComputeExtents(0f, 0f);

            // UseDragStarted follows whether a module is equipped, tying OnDragStartedCb to
            // equipped slots.
            this.DragArea.UseDragStarted = true;
        }
        else
        {
            this.EquipedModuleGroup.Visible = false;
            this.UnequipedModuleGroup.Visible = true;
            this.DragArea.UseDragStarted = false;
        }

        // The slot's center is moved markerWidth plus half its size away from position. Example:
        // angle 0 gives angleInDegree 180 and angleInRad -pi/2, so cos is 0 and sin is -1; X
        // becomes position.x - halfWidth (centered) and Y becomes position.y + markerWidth.
        this.PositionMarker.Visible = this.GuiSlot.ShowPositionMarker;
        if (this.PositionMarker.Visible)
        {
            this.PositionMarker.TiltAngle = this.GuiSlot.PositionMarkerAngle;
            var angleInDegree = this.GuiSlot.PositionMarkerAngle + 180f;
            var angleInRad = Mathf.Deg2Rad * (90f - angleInDegree);
            var markerWidth = this.PositionMarker.Height;
            var halfWidth = 0.5f * this.AgeTransform.Width;
            var halfHeight = 0.5f * this.AgeTransform.Height;
            this.AgeTransform.X = position.x + (markerWidth + halfWidth) * Mathf.Cos(angleInRad) - halfWidth;
            this.AgeTransform.Y = position.y - (markerWidth + halfHeight) * Mathf.Sin(angleInRad) - halfHeight;

            var pmWidth = 0.5f * this.PositionMarker.Width;
            var pmHeight = 0.5f * this.PositionMarker.Height;

            // arrow pointing on slot
            var offset = 0.35f * this.PositionMarker.Height;
            // The arrow's center sits offset + halfWidth from the slot center in the direction
            // opposite the slot's offset from position, so it points back at the anchor. For tilt
            // 0 it is centered horizontally and shifted by offset + halfWidth toward decreasing Y.
            var tiltAngleInRad = Mathf.Deg2Rad * (90f - this.PositionMarker.TiltAngle);
            this.PositionMarker.X = halfWidth + (offset + halfWidth) * Mathf.Cos(tiltAngleInRad) - pmWidth;
            this.PositionMarker.Y = halfHeight - (offset + halfWidth) * Mathf.Sin(tiltAngleInRad) - pmHeight;
        }

        // Hidden first so a slot without costs, or one rebound after losing them, shows no badge.
        this.SpecialCostMarker.Visible = false;

        ICost[] costs = this.GuiSlot.Slot.Definition.Costs;
        if (costs != null)
        {
            // Each cost overwrites the badge's colour and icon, so with several costs only the
            // last resource shows.
            foreach (ICost cost in costs)
            {
                this.SpecialCostMarker.Visible = true;
                ExtendedGuiElement resourceGuiElement = Gui.GetExtendedGuiElement(cost.ResourceName);
                this.SpecialCostImage.TintColor = resourceGuiElement.Color;
                this.SpecialCostImage.Image = Gui.GetTexture(resourceGuiElement, Gui.ImageSize.Small);
            }

            // The badge sits on a 45 degree diagonal from the center. Example: slot width 44 and
            // badge width 20 give 22 + 7 = 29, about 20.5 along each axis, minus half the badge
            // size.
            var localPositionFactor = this.AgeTransform.Width * 0.5f + this.SpecialCostMarker.Width * 0.35f;
            var angle = 45f;
            var centerX = this.AgeTransform.CenterX - this.AgeTransform.X;
            var centerY = this.AgeTransform.CenterY - this.AgeTransform.Y;
            this.SpecialCostMarker.X = centerX + localPositionFactor * Mathf.Cos(Mathf.Deg2Rad * angle) - 0.5f * this.SpecialCostMarker.Width;
            this.SpecialCostMarker.Y = centerY - localPositionFactor * Mathf.Sin(Mathf.Deg2Rad * angle) - 0.5f * this.SpecialCostMarker.Height;
        }

        // Only redrawn as a target when the drag carries a module, because RefreshForDragDrop
        // reads that module's definition.
        if (this.dragDropWindow.IsDragDropInProgress && this.dragDropWindow.ShipDesignModuleDraggedItem.GuiModule != null)
        {
            this.RefreshForDragDrop();
        }
    }
    /// <summary>
    /// Uses the slot's TooltipClass as both class and content; without a slot the tooltip data is
    /// released.
    /// </summary>
    public void RefreshTooltip(object context)
    {
        if (this.GuiSlot != null)
        {
            this.SlotTooltip.Class = this.GuiSlot.TooltipClass;
            this.SlotTooltip.Content = this.GuiSlot.TooltipClass;
            this.SlotTooltip.Target = this.GuiSlot;
            this.SlotTooltip.Context = context;
        }
        else
        {
            this.SlotTooltip.ReleaseData();
        }
    }

    public void FeedbackEquipment()
    {
        this.JustSelectedMarker.Visible = true;
        this.JustSelectedMarker.StartAllModifiers(true, false);
    }

    #region Methods

    protected override void Awake()
    {
        base.Awake();
        this.dragDropWindow = Gui.GuiService.GetWindow<DragDropWindow>(true);
    }

    /// <summary>
    /// Callback for RefreshChildrenArray that turns one restriction string into its small icon.
    /// </summary>
    private void RefreshSlotCategory(AgeTransform item, string category, int index)
    {
        GuiElement element = Gui.GetGuiElement(category);
        item.GetComponent<AgePrimitiveImage>().Image = Gui.GetTexture(element, Gui.ImageSize.Small);
    }

    /// <summary>
    /// The slot definition decides, with the edited design's slot prerequisites, whether the
    /// dragged module may be bound. Incompatible slots are disabled and get no valid-target marker;
    /// the highlight shows either way.
    /// </summary>
    private void RefreshForDragDrop()
    {
        this.DragDropHighlightBackground.Visible = true;

        ShipDesignModuleDraggedItem draggedItem = this.dragDropWindow.ShipDesignModuleDraggedItem;

        bool moduleCanBeEquipped = this.GuiSlot.Slot.Definition.CanModuleBeBound(
            draggedItem.GuiModule.ModuleDefinition, 
            draggedItem.EditedShipDesign.SlotPrerequisitesContext);
        
        this.AgeTransform.Enable = moduleCanBeEquipped;
        this.ValidTargetMarker.Visible = moduleCanBeEquipped;
    }

    /// <summary>
    /// Unequip requests are ignored while any drag is in progress.
    /// </summary>
    private void OnSlotUnequipCb(GameObject obj = null)
    {
        if (this.dragDropWindow.IsDragDropInProgress)
        {
            return;
        }

        this.client.SendMessage("OnSlotUnequiped", this);
    }

    private void OnDragStartedCb(GameObject obj = null)
    {
        this.client.SendMessage("OnSlotItemDragStarted", this);
    }

    #endregion
}
