/*
 * One constructible entry in a star system list. Bind stores the constructible, its cost
 * resolution context and the client object. It anchors the role and infinite-cost tooltips to the
 * client, loads the prerequisite context with the context's simulation object and gives resource
 * improvement wrappers the colonized system. RefreshContent then draws the icon, title, role and
 * infinite markers and the tooltip. It enables the element only when every instant cost is
 * affordable and the prerequisites pass, collecting failures into the constructible's failure
 * infos when it provides them. Unbind clears what Bind set, and OnClickCb forwards clicks to the
 * client.
 */
#pragma warning disable 108
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class StarSystemConstructibleItem : GuiBehaviour
{
    /// <summary>
    /// Taken from the same GameObject in Awake and possibly null. Bind specifies it and Unbind
    /// unregisters it.
    /// </summary>
    private GuiHighlightBaseTarget highlightTarget;

    public AgeTransform RoleGroup;

    public AgePrimitiveImage RoleIcon;

    public AgeControlButton Button;

    public AgePrimitiveImage Icon;

    public AgePrimitiveLabel Title;

    public AgeTransform InfiniteGroup;

    public IGuiConstructible GuiConstructible { get; private set; }

    public IFailureInfosProvider FailureInfosProvider { get; private set; }

    /// <summary>
    /// Used to check affordability and as tooltip context; its simulation object also feeds the
    /// prerequisite context.
    /// </summary>
    private ICostResolutionContext costResolutionContext;

    /// <summary>
    /// Receives the click message; its AgeTransform anchors the tooltips and its name keys the
    /// highlight.
    /// </summary>
    private GameObject client;

    /// <summary>
    /// Stops the highlight from being specified again when the same constructible is rebound;
    /// Unbind nulls it so the next Bind specifies afresh.
    /// </summary>
    private Cyrotor.StaticString lastConstructibleName;

    /// <summary>
    /// Reused across binds, so Bind clears and re-registers it and Unbind empties it.
    /// </summary>
    private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    /// <summary>
    /// Set only when the constructible is a resource improvement, so Unbind can detach the
    /// colonized system from it.
    /// </summary>
    private GuiStarSystemResourceImprovement guiStarSystemResourceImprovement;

    public void Bind(IGuiConstructible guiConstructible, ICostResolutionContext costResolutionContext, GameObject client)
    {
        GuiConstructible = guiConstructible;
        FailureInfosProvider = guiConstructible as IFailureInfosProvider;
        this.costResolutionContext = costResolutionContext;
        this.client = client;

        // Stays null without a client. The role tooltip is then left alone, while the infinite
        // tooltip still gets this null anchor.
        AgeTransform conteneur = null;
        if (this.client != null)
            conteneur = this.client.GetComponent<AgeTransform>();
        if (this.RoleIcon != null && this.client != null)
        {
            AgeTooltip roleTooltip = this.RoleIcon.AgeTransform.AgeTooltip;
            roleTooltip.Anchor = conteneur;
            roleTooltip.AnchorMode = AgeTooltipAnchorMode.Recursive;
        }
        if (this.InfiniteGroup != null)
        {
            AgeTooltip infiniteTooltip = this.InfiniteGroup.AgeTooltip;
            infiniteTooltip.Anchor = conteneur;
            infiniteTooltip.AnchorMode = AgeTooltipAnchorMode.Recursive;
        }
        this.prerequisiteContext.SimulationObject = costResolutionContext.SimulationObject;
        // Cleared before registering so a previous bind's simulation object does not linger under
        // the context name.
        prerequisiteContext.InterpreterContext.Clear();
        prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, costResolutionContext.SimulationObject);
        // The highlight is specified only when a client exists and the constructible's name
        // differs from the last one specified.
        if (this.highlightTarget != null && this.client != null && this.lastConstructibleName != guiConstructible.Name)
        {           
            lastConstructibleName = guiConstructible.Name;
            this.highlightTarget.Specify(this.client.name, guiConstructible.Name);
        }
        guiStarSystemResourceImprovement = GuiConstructible as GuiStarSystemResourceImprovement;
        // The system is handed over only when the cost context is itself a ColonizedStarSystem.
        ColonizedStarSystem starSystem = this.costResolutionContext as ColonizedStarSystem;
        if (guiStarSystemResourceImprovement != null && starSystem != null)
        {
            guiStarSystemResourceImprovement.ColonizedStarSystem = starSystem;
        }
    }

    public void Unbind()
    {
        this.lastConstructibleName = null;
        if (this.highlightTarget != null)
        {
            highlightTarget.Unregister();
        }
        this.AgeTransform.AgeTooltip.ReleaseData();

        if (guiStarSystemResourceImprovement != null)
        {
            guiStarSystemResourceImprovement.ColonizedStarSystem = null;
            guiStarSystemResourceImprovement = null;
        }

        // The failure list belongs to the wrapper and is filled by RefreshContent, so it is
        // emptied before the wrapper is let go.
        if (FailureInfosProvider != null)
            FailureInfosProvider.FailureInfos.Clear();

        GuiConstructible = null;
        FailureInfosProvider = null;
        costResolutionContext = null;
        client = null;
        prerequisiteContext.SimulationObject = null;
        prerequisiteContext.InterpreterContext.Clear();
    }

    public void RefreshContent()
    {
        this.Icon.Image = GuiConstructible.GetImage(Gui.ImageSize.Small);
        if (GuiConstructible is GuiShipDesign)
        {
            // Ship designs get their full title, built against the Title label.
            this.Title.Text = this.GuiConstructible.GetFullTitle(Title, false);
        }
        else
        {
            this.Title.Text = this.GuiConstructible.Title;
        }

        // Show the role icon
        if (this.RoleGroup != null && this.RoleIcon != null)
        {
            // Hidden by default; only a ship design with a non-empty role shows the group.
            this.RoleGroup.Visible = false;
            if (GuiConstructible is GuiShipDesign)
            {
                GuiShipDesign guiShipDesign = GuiConstructible as GuiShipDesign;
                if (!string.IsNullOrEmpty(guiShipDesign.Role))
                {
                    this.RoleGroup.Visible = true;
                    GuiElement roleElement = Gui.GetGuiElement(guiShipDesign.Role);
                    this.RoleIcon.Image = Gui.GetTexture(roleElement, Gui.ImageSize.Small, null);

                    AgeTooltip roleTooltip = this.RoleIcon.AgeTransform.AgeTooltip;
                    roleTooltip.Content = roleElement.Description;
                }
            }
        }

        if (this.InfiniteGroup != null)
        {
            bool isInfinite = false;
            var costs = this.GuiConstructible.Constructible.Costs;
            // Any InfiniteCost among the constructible's costs shows the infinite group.
            for (int i = 0, c = costs.Length; i < c; i++)
            {
                if (costs[i] is InfiniteCost)
                {
                    isInfinite = true;
                    break;
                }
            }
            this.InfiniteGroup.Visible = isInfinite;
        }

        // Refresh the galaxy element tooltip properties
        this.AgeTransform.AgeTooltip.Class = GuiConstructible.TooltipClass;
        this.AgeTransform.AgeTooltip.Content = GuiConstructible.Title;
        this.AgeTransform.AgeTooltip.Target = GuiConstructible;
        this.AgeTransform.AgeTooltip.Context = this.costResolutionContext;

        // Emptied before checking so failures from an earlier refresh do not pile up.
        if (this.FailureInfosProvider != null)
            this.FailureInfosProvider.FailureInfos.Clear();

        #region Controlling if the button should be enable.
        if (this.GuiConstructible.Costs != null)
        {
            for (int i = 0; i < this.GuiConstructible.Costs.Length; i++)
            {
                ICost cost = this.GuiConstructible.Costs[i];
                // Only instant or instant-on-completion costs are checked for affordability here;
                // the others are skipped.
                if (!cost.Instant && !cost.InstantOnCompletion)
                    continue;
                // The first unaffordable cost records CannotAffordResourceCost, disables the
                // element and returns, so the prerequisite check below never runs in that case.
                if (!DepartmentOfTheTreasury.CanAffordCost(this.costResolutionContext, this.GuiConstructible, cost))
                {
                    if (FailureInfosProvider != null)
                        FailureInfosProvider.FailureInfos.Add(new FailureInfo(FailureFlags.CannotAffordResourceCost));
                    this.AgeTransform.Enable = false;
                    return;
                }
            }
        }

        // With a failure provider, prerequisite failures are collected into its list; otherwise
        // only the pass or fail result sets Enable. Both checks use the EnqueuePrerequisites flag.
        if (this.FailureInfosProvider != null)
            this.AgeTransform.Enable = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this.GuiConstructible, this.GuiConstructible, this.FailureInfosProvider.FailureInfos, ConstructionFlags.EnqueuePrerequisites);
        else
            this.AgeTransform.Enable = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this.GuiConstructible, this.GuiConstructible, ConstructionFlags.EnqueuePrerequisites);

        #endregion
    }

    protected override void Awake()
    {
        base.Awake();
        this.highlightTarget = base.GetComponent<GuiHighlightBaseTarget>();
    }

    protected override void OnDestroy()
    {
        this.highlightTarget = null;
        base.OnDestroy();
    }

    private void OnClickCb(GameObject obj = null)
    {
        // Sends OnClickConstructibleItem to the client with this item as argument; without a bound
        // client the click is ignored.
        if (this.client != null)
            this.client.SendMessage("OnClickConstructibleItem", this);
    }
}
