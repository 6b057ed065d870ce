/*
 * Shows a label over the focused game node listing its wrecked motherships, each as an item with
 * an orbital background fanned out by angle. OnBeginShow captures the focused node and its cursor
 * target and marks the window dirty. Refresh then picks a fleet able to reclaim, fills one item
 * per wreck and binds a background to each. SpecificUpdate follows the cursor target on screen
 * every frame, events mark the window dirty so Refresh runs again, and OnEndHide releases the node
 * and fleet.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using Cyrotor.Extensions;
using UnityEngine;

public class WreckedMothershipLabelWindow : GuiWindow
{
    public AgeTransform TitleGroup;

    public AgePrimitiveLabel TitleLabel;

    public AgeTransform CuriositiesTable;

    public Transform CuriosityItemPrefab;

    public float FeatureStartAngle = 60f;

    public float FeatureAngleSpread = 30f;

    public Transform OrbitalFeatureBackgroundPrefab;

    public AgeTransform OrbitalFeatureBackgrounds;

    /// <summary>
    /// Supplies the on-screen anchor. While it is null, as after OnEndHide, RefreshPositionAndSize
    /// returns early.
    /// </summary>
    private WreckedMothershipCursorTarget wreckedMothershipCursorTarget;

    /// <summary>
    /// backgroundIndex and angle are reset by Refresh and advanced by BindBackground, so
    /// backgrounds can only be bound inside that pass.
    /// </summary>
    private int backgroundIndex;

    private float angle;

    private ICameraService cameraService;

    private DepartmentOfTheTreasury departmentOfTheTreasury;

    private GameNode gameNode;

    /// <summary>
    /// Static and shared by every instance. It is set in Load and cleared in Unload.
    /// </summary>
    public static ReclaimMothershipFleetActionDefinition ReclaimMothershipActionDefinition { get; private set; }

    public GameNode GameNode
    {

        get
        {
            return this.gameNode;
        }
        // Moves the docked-entities subscription to the new node; null detaches it.
        private set
        {
            if (this.gameNode != null)
            {
                this.gameNode.OnDockedEntitiesCollectionChanged -= this.GameNode_OnDockedEntitiesCollectionChanged;
            }

            this.gameNode = value;
            if (this.gameNode != null)
            {
                this.gameNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
            }
        }
    }

    public Fleet MothershipReclaimFleet { get; set; }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.departmentOfTheTreasury;
        }
        set
        {
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
            this.departmentOfTheTreasury = value;
            if (this.departmentOfTheTreasury != null)
            {
                this.departmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
            }
        }
    }

    #region GuiWindow overrides

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.GameNode = Gui.GuiGameWindowService.FocusedGameNode;
        GalaxyNode galaxyNode = GalaxyEntity.GetGalaxyEntity(this.GameNode) as GalaxyNode;
        Gui.AssertNotNull(galaxyNode);
        this.wreckedMothershipCursorTarget = galaxyNode.WreckedMothershipCursorTarget;
        base.Dirty = true;
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();

        this.GameNode = null;
        this.MothershipReclaimFleet = null;
        this.wreckedMothershipCursorTarget = null;
    }

    protected override System.Collections.IEnumerator Load()
    {
        yield return base.Load();
        yield return Gui.WaitForServiceThenAssign<ICameraService>(delegate (ICameraService service) { this.cameraService = service; });

        WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition = EntityActionDefinition.GetEntityActionDefinition(ReclaimMothershipFleetActionDefinition.ActionDefinitionReference) as ReclaimMothershipFleetActionDefinition;
        Gui.AssertNotNull(WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition);
    }

    protected override void Unload()
    {
        this.cameraService = null;
        WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition = null;
        base.Unload();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Null when no fleet can perform the reclaim action at this node. Items then fall back to
        // any docked entity of the player.
        this.MothershipReclaimFleet = FleetsScreen.GetAnyInitiatorFleetForAction(WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition, this.GameNode);
        System.Collections.ObjectModel.ReadOnlyCollection<WreckedMothership> wreckedMotherships = this.GameNode.WreckedMotherships; this.TitleGroup.Visible = (wreckedMotherships.Count > 0);

        this.CuriositiesTable.ReserveChildren(wreckedMotherships.Count, this.CuriosityItemPrefab, "WreckedMothershipItem");
        this.CuriositiesTable.RefreshChildrenIList(wreckedMotherships, RefreshCuriosityItem);

        this.TitleLabel.Text = wreckedMotherships.Count > 1 ? "%WreckedMothershipMultipleTitle" : "%WreckedMothershipTitle";

        // Backgrounds are reserved for the visible item count, and the loop below hides any beyond
        // the wreck count.
        this.OrbitalFeatureBackgrounds.ReserveChildren(this.CuriositiesTable.GetVisibleChildrenCount(), this.OrbitalFeatureBackgroundPrefab, "OrbitalFeatureBackground");

        this.backgroundIndex = 0;
        // Angles fan out from FeatureStartAngle by FeatureAngleSpread. With 60 and 30, three
        // wrecks get 60, 90 and 120 degrees.
        this.angle = this.FeatureStartAngle;

        int backgroundCount = this.OrbitalFeatureBackgrounds.GetVisibleChildrenCount();
        for (int i = 0; i < backgroundCount; i++)
        {
            if (i < wreckedMotherships.Count)
            {
                // Backgrounds are bound in order, so backgroundIndex equals i here and background
                // i follows item i.
                this.BindBackground(this.CuriositiesTable.Children[i]);
            }
            else
            {
                this.OrbitalFeatureBackgrounds.Children[i].Visible = false;
            }
        }

    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        // Repositions every frame because the camera can move without any refresh.
        this.RefreshPositionAndSize(this.cameraService.Camera);
    }

    #endregion

    private void RefreshCuriosityItem(AgeTransform transform, WreckedMothership wreckedMothership, int index)
    {
        WreckedMothershipItem component = transform.GetComponent<WreckedMothershipItem>();
        if (component != null)
        {
            // Prefers the fleet found for the reclaim action, otherwise any entity of the player
            // empire docked at the node.
            Fleet fleet = this.MothershipReclaimFleet ?? this.GameNode.GetAnyDockedEntityOfEmpire(Gui.PlayerEmpire);
            component.Bind(wreckedMothership, base.gameObject, fleet);
            component.Refresh();
        }
    }

    private void BindBackground(AgeTransform host)
    {
        AgeTransform ageTransform = this.OrbitalFeatureBackgrounds.Children[this.backgroundIndex];
        ageTransform.Visible = true;
        PlanetOrbitalFeatureBackground component = ageTransform.GetComponent<PlanetOrbitalFeatureBackground>();
        component.Bind(0.3f, 0.8f, this.angle, host);
        this.angle += this.FeatureAngleSpread;
        this.backgroundIndex++;
    }

    private void RefreshPositionAndSize(Camera camera)
    {
        if (this.GameNode == null || this.wreckedMothershipCursorTarget == null)
        {
            return;
        }

        // Projects the wreck's feedback target into GUI space and centers the window there; the
        // size is left unchanged.
        Vector2 position = camera.WorldToGuiPoint(this.wreckedMothershipCursorTarget.FeedbackTarget.position);
        base.AgeTransform.CenterX = position.x;
        base.AgeTransform.CenterY = position.y;
    }

    #region Private methods

    /// <summary>
    /// Requires MothershipReclaimFleet to be set. It builds the action context with the wreck as
    /// its only argument and posts the order for the fleet's empire, and the ticket callback marks
    /// the window dirty to show the outcome.
    /// </summary>
    private void OnReclaimMothership(WreckedMothership wreckedMothership)
    {
        Gui.AssertNotNull(wreckedMothership);
        Gui.AssertNotNull(this.MothershipReclaimFleet);
        EntityActionContext entityActionContext = WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition.BuildEntityActionContext(this.MothershipReclaimFleet, new object[]{wreckedMothership});
        Game.AssertNotNull(entityActionContext);
        Order order = new OrderEntityAction(this.MothershipReclaimFleet.Empire.Index, WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition, this.MothershipReclaimFleet, entityActionContext);
        Ticket ticket;
        Gui.GetActivePlayerController().PostOrder(order, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OrderEntityAction_TicketRaised));
    }

    #endregion

    #region Event Handler

    /// <summary>
    /// Follows the player empire's treasury so resource changes refresh the label. A null empire
    /// detaches it.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire empire)
    {
        if (empire == null)
        {
            this.DepartmentOfTheTreasury = null;
        }
        else
        {
            this.DepartmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
        }
    }

    private void OrderEntityAction_TicketRaised(object sender, TicketRaisedEventArgs args)
    {
        base.Dirty = true;
    }

    private void GameNode_OnDockedEntitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        base.Dirty = true;
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        base.Dirty = true;
    }

    #endregion
}
