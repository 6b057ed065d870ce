#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;



public class ScanNodeLabel : GuiBehaviour
{

    // Public Enums

    public enum ScanNodeOwnership
    {
        None = 0,
        Own,
        Ally,
        Neutral,
        Enemy,
    }


    // Public Fields

    /// <summary> Information shown when there is at least one trade infrastructure (trading company headquarter or subsidiary) at this location. </summary>
    public AgeTransform TradeInfrastructureGroup;

    /// <summary> Icon for the type of trade infrastructure at this location. </summary>
    public AgePrimitiveImage TradeInfrastructureSymbol;

    /// <summary> Red icon in the center of the star when there is a battle in progress at this location. </summary>
    public AgePrimitiveImage BattleSymbol;

    /// <summary> The "hole" in the middle of the star. </summary>
    public AgePrimitiveImage StarCircle;

    /// <summary> The bluish part of this widget. </summary>
    public AgeTransform NameGroup;

    /// <summary> A light gray background underneath the bluish part of the widget. Should be bigger by a few pixels. </summary>
    public AgeTransform NameBackground;

    /// <summary> This label displays the star's current name. </summary>
    public AgePrimitiveLabel NameLabel;

    /// <summary> Shows if that star belongs to us, our allies, or our (known) enemies. </summary>
    public AgePrimitiveImage RelationBar;

    /// <summary> Shown when there is a trade route and a main colonized star system with enough production to provide positive income in one or more resources to the player's department of commerce. </summary>
    public AgeTransform SystemIncomeGroup;

    /// <summary> An item which contains a resource icon and a label. </summary>
    public Transform TradeIncomeDupletPrefab;

    /// <summary> Trading company icon and name, for our own trading companimes owning this star system by headquarters. </summary>
    public AgeTransform TradeCompanyGroup;

    /// <summary> The icon of the trading company owning this star system by headquarters. </summary>
    public AgePrimitiveImage TradeCompanyIcon;

    /// <summary> The name of the trading company owning this star system by headquarters. </summary>
    public AgePrimitiveLabel TradeCompanyName;

    /// <summary> The income being received by the trading company owning this star system by headquarters. </summary>
    public AgeTransform CompanyIncomeGroup;


    // Private Fields

    /// <summary> An array of LabelMetaModifier containing all which are found in this GameObject while awaking. </summary>
    private LabelMetaModifier[] metaModifiers;

    /// <summary> Backing field for the GameNode. </summary>
    private GameNode privateGameNode;

    /// <summary> All colonized star systems in this GameNode. </summary>
    private List<ColonizedStarSystem> colonizedStarSystems = new List<ColonizedStarSystem>();

    /// <summary> Backing field for the MainColonizedStarSystem. </summary>
    private ColonizedStarSystem privateMainColonizedStarSystem;

    /// <summary> Income in each relevant resource received by the player's department of commerce for trading with this system. </summary>
    private ResourceIncome resourceIncomes = new ResourceIncome();


    // Public Properties

    public IStarLabelInfoProvider StarLabelInfoProvider { get; set; }

    /// <summary> The GameNode which this ScanNodeLabel is representing. </summary>
    public GameNode GameNode
    {
        get
        {
            return this.privateGameNode;
        }
        set
        {
            // Detach every handler from the previous node before switching, so a node that is no
            // longer shown cannot refresh this label.
            if (this.privateGameNode != null)
            {
                this.privateGameNode.Exploration.OnStateChanged -= Exploration_OnStateChanged;
                this.privateGameNode.Visibility.OnLayerChanged -= Visibility_OnLayerChanged;
                this.privateGameNode.OnDockedEntitiesCollectionChanged -= GameNode_OnDockedEntitiesCollectionChanged;
                this.privateGameNode.EncounterFinalized -= GameNode_EncounterFinalized;
                this.privateGameNode.SystemWhichInfluencesChanged -= GameNode_SystemWhichInfluencesChanged;
                // Colonization, name and refresh events exist only on StarSystemNode, so they are
                // attached and detached only for that type.
                if (this.privateGameNode is StarSystemNode)
                {
                    (this.privateGameNode as StarSystemNode).OnColonizationChanged -= new StarSystemNode.ColonizationChangedEventHandler(StarSystemNode_OnColonizationChanged);
                    (this.privateGameNode as StarSystemNode).OnNameChanged -= new StarSystemNode.NameChangedEventHandler(StarSystemNode_OnNameChanged);
                    (this.privateGameNode as StarSystemNode).Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(StarSystemNode_Refreshed);
                }
            }
            // Assigning null only detaches, which is how UnbindStarSystemNode releases the node.
            privateGameNode = value;
            if (this.privateGameNode != null)
            {
                this.privateGameNode.Exploration.OnStateChanged += Exploration_OnStateChanged;
                this.privateGameNode.Visibility.OnLayerChanged += Visibility_OnLayerChanged;
                this.privateGameNode.OnDockedEntitiesCollectionChanged += GameNode_OnDockedEntitiesCollectionChanged;
                this.privateGameNode.EncounterFinalized += GameNode_EncounterFinalized;
                this.privateGameNode.SystemWhichInfluencesChanged += GameNode_SystemWhichInfluencesChanged;
                if (this.privateGameNode is StarSystemNode)
                {
                    (this.privateGameNode as StarSystemNode).OnColonizationChanged += new StarSystemNode.ColonizationChangedEventHandler(StarSystemNode_OnColonizationChanged);
                    (this.privateGameNode as StarSystemNode).OnNameChanged += new StarSystemNode.NameChangedEventHandler(StarSystemNode_OnNameChanged);
                    (this.privateGameNode as StarSystemNode).Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(StarSystemNode_Refreshed);
                }
            }
        }
    }

    /// <summary> The GameNode this ScanNodeLabel represents, but in the way of a StarSystemNode. </summary>
    /// <returns> Null if the GameNode is for example a FleetNode and not a StarSystemNode. </returns>
    public StarSystemNode StarSystemNode
    {
        get
        {
            return this.GameNode as StarSystemNode;
        }
    }

    /// <summary> The main colonized star system in this GameNode. Multiple exist if an outpost exists. </summary>
    /// <returns> Null if GameNode is not a star system or if is no ColonizedStarSystem of type Colony. </returns>
    public ColonizedStarSystem MainColonizedStarSystem
    {
        get
        {
            return this.privateMainColonizedStarSystem;
        }
        private set
        {
            // Detach from the previous system first, so a system that stopped being the main
            // colony no longer triggers rebuilds.
            if (this.privateMainColonizedStarSystem != null && this.privateMainColonizedStarSystem is ExploitedStarSystem)
            {
                (this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached -= ExploitedStarSystemNode_MothershipAttached;
            }
            this.privateMainColonizedStarSystem = value;
            if (this.privateMainColonizedStarSystem != null)
            {
                // Only a system in the Colony state may become the main one;
                // RebuildColonizedStarSystemsList selects it on that condition.
                Gui.Assert(this.privateMainColonizedStarSystem.State == StarSystemState.Colony);
                if (this.privateMainColonizedStarSystem is ExploitedStarSystem)
                {
                    (this.privateMainColonizedStarSystem as ExploitedStarSystem).MothershipAttached += ExploitedStarSystemNode_MothershipAttached;
                }
            }
        }
    }

    /// <summary> True if the star corresponding to this ScanNodeLabel is culled in by a distant camera. </summary>
    public bool CulledIn { get; set; }

    private EntityVisibility.Layer VisibilityLayer { get; set; }

    private EntityExploration.State ExplorationState { get; set; }


    // Public Methods

    /// <summary> Sets this ScanNodeLabel to represent a star system, and refreshes it so that it shows the right data. </summary>
    /// <param name="gameNode"> The star system to represent. </param>
    public void BindStarSystemNode(GameNode gameNode)
    {
        // The node must be set first: the rebuild below reads its NodePosition and the label size
        // reads its LocalizedName.
        this.GameNode = gameNode;

        Gui.AssertNotNull(this.GameNode);

        RebuildColonizedStarSystemsList();


        // Every meta modifier starts over from its first layer, so values left by a previous
        // binding are not carried into the new one.
        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            this.metaModifiers[i].ResetToFirstLayer();
        }

        // StarLabelInfoProvider must be set before binding, because the width clamp reads its
        // minimum and maximum.
        RebuildLabelSize();




    }

    public void UnbindStarSystemNode()
    {
        this.ClearColonizedStarSystems();
        this.GameNode = null;
        this.AgeTransform.Visible = false;
    }

    /// <summary> Checks if one of the targeted layer makes this meta modifier visible. </summary>
    /// <returns> True if the alpha of the AgeWidget is greater than 0 in one of the layer </returns>
    public bool IsVisibleAtCurrentLayer(LabelMetaModifier metaModifier)
    {
        // TargetAlphas and LayerDescriptorNames are parallel lists matched by index; if their
        // counts differ, the modifier counts as never visible.
        if (metaModifier.TargetAlphas.Count != metaModifier.LayerDescriptorNames.Count)
        {
            Gui.LogWarning("This LabelMetaModifier doesn't target Alpha.");
            return false;
        }

        List<StaticString> shownLayerNames = new List<StaticString>();

        for (int i = 0; i < metaModifier.LayerDescriptorNames.Count; i++)
        {
            if (metaModifier.TargetAlphas[i] > 0f)
            {
                shownLayerNames.Add(metaModifier.LayerDescriptorNames[i]);
            }
        }

        return shownLayerNames.Contains(this.StarLabelInfoProvider.CurrentLayerDescriptor);
    }

    public void OnLayerDescriptorChanged(StaticString targetLayerDescriptor)
    {
        for (int i = 0; i < this.metaModifiers.Length; i++)
        {
            this.metaModifiers[i].AnimateToLayer(targetLayerDescriptor);
        }
    }

    /// <summary> Moves this ScanNodeLabel's position to the transform of the star it represents. </summary>
    public void RefreshPositionAndSize(UnityEngine.Camera camera)
    {
        if (this.GameNode != null)
        {
            UnityEngine.Vector3 starPointWorldPosition = this.GameNode.GalaxyPosition;
            UnityEngine.Vector3 starPointScreenPosition = camera.WorldToScreenPoint(starPointWorldPosition);
            // Unity screen coordinates start at the bottom left and GUI rectangles at the top
            // left, so y is flipped, and both axes are shifted by half the size to center the
            // label on the star. Example: screen height 1080, star at y 300, label height 40 gives
            // a top of 1080 - 300 - 20 = 760.
            this.AgeTransform.Position = new UnityEngine.Rect(starPointScreenPosition.x - (this.AgeTransform.Width * 0.5f), UnityEngine.Screen.height - (starPointScreenPosition.y) - (0.5f * this.AgeTransform.Position.height), this.AgeTransform.Position.width, this.AgeTransform.Position.height);
        }
    }

    /// <summary> Looks at the state of this GameNode and changes this label so that it show the appropriate data. </summary>
    public void Refresh()
    {
        if (this.GameNode != null)
        {
            RefreshPositionAndSize(Gui.GetCamera());

            // None stays only when no colonized system is at this node; RefreshNameGroup then
            // hides the name.
            ScanNodeOwnership ownership = ScanNodeOwnership.None;
            // Priority is Own, then Enemy, then Ally, then Neutral. A single player system makes
            // the node Own, whatever the other systems are.
            if (this.colonizedStarSystems.Count > 0)
            {
                foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystems)
                {
                    if (colonizedStarSystem.Empire == Gui.PlayerEmpire)
                    {
                        ownership = ScanNodeOwnership.Own;
                        break;
                    }
                }
                if (ownership != ScanNodeOwnership.Own)
                {
                    foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystems)
                    {
                        if (colonizedStarSystem.Empire != Gui.PlayerEmpire)
                        {
                            DiplomaticRelationState foreignRelationState = this.StarLabelInfoProvider.PlayerDepartmentOfForeignAffairs.GetDiplomaticRelation(colonizedStarSystem.Empire).State;
                            if (DiplomaticRelationState.GetDiplomaticRelationStateValue(foreignRelationState.Name) <= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.ColdWar))
                            {
                                ownership = ScanNodeOwnership.Enemy;
                            }
                            // Only the first system not owned by the player decides Enemy: the
                            // loop stops there whether or not it was hostile.
                            break;
                        }
                    }
                }
                if (ownership != ScanNodeOwnership.Own && ownership != ScanNodeOwnership.Enemy)
                {
                    foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystems)
                    {
                        if (colonizedStarSystem.Empire != Gui.PlayerEmpire)
                        {
                            DiplomaticRelationState diplomaticRelationState = this.StarLabelInfoProvider.PlayerDepartmentOfForeignAffairs.GetDiplomaticRelation(colonizedStarSystem.Empire).State;
                            // Any foreign system at Peace or above makes the node Ally. Relations
                            // between ColdWar and Peace fall through to Neutral.
                            if (DiplomaticRelationState.GetDiplomaticRelationStateValue(diplomaticRelationState.Name) >= DiplomaticRelationState.GetDiplomaticRelationStateValue(DiplomaticRelationState.Names.Major.Peace))
                            {
                                ownership = ScanNodeOwnership.Ally;
                                break;
                            }
                        }
                    }
                }
                if (ownership != ScanNodeOwnership.Own && ownership != ScanNodeOwnership.Enemy && ownership != ScanNodeOwnership.Ally)
                {
                    ownership = ScanNodeOwnership.Neutral;
                }
            }

            // All three parts read the same ownership, so the name color, the icons and the income
            // always agree.
            RefreshNameGroup(ownership);

            RefreshContextualIcons(ownership);

            RefreshTradeIncome(ownership);
        }
    }

    /// <summary> Checks if the star should be shown as unvisited (grey), scanned, or visible to the right empire. Displays or hides the star accordingly. </summary>
    public void ShowOrHideIfVisibleByEmpire(Empire lookingEmpire)
    {
        Gui.AssertNotNull(this.GameNode);

        // The layer and state are cached here; RefreshNameGroup and RefreshContextualIcons later
        // read the cached exploration state.
        this.VisibilityLayer = this.GameNode.Visibility[lookingEmpire];
        this.ExplorationState = this.GameNode.Exploration[lookingEmpire];

        // The label is shown only when the star is at least Surveyed and its layer is Known,
        // Visible or Exposed; every other layer hides it.
        if (this.ExplorationState >= EntityExploration.State.Surveyed)
        {
            if (this.VisibilityLayer == EntityVisibility.Layer.Known || this.VisibilityLayer == EntityVisibility.Layer.Visible
                                                                     || this.VisibilityLayer == EntityVisibility.Layer.Exposed)
            {
                // Only the change from hidden to shown re-syncs the meta modifiers with the
                // current layer and refreshes, because event handlers do not refresh hidden
                // labels.
                if (this.AgeTransform.Visible != true)
                {
                    this.AgeTransform.Visible = true;

                    this.OnLayerDescriptorChanged(this.StarLabelInfoProvider.CurrentLayerDescriptor);

                    this.Refresh();
                }
            }
            else
            {
                if (this.AgeTransform.Visible)
                {
                    this.AgeTransform.Visible = false;
                }
            }
        }
        else
        {
            if (this.AgeTransform.Visible)
            {
                this.AgeTransform.Visible = false;
            }
        }
    }



    // Private Methods

    #region UnityMessages

    protected override void Awake()
    {
        base.Awake();
        // Modifiers are collected once. Child modifiers added after Awake are not reset or
        // animated.
        this.metaModifiers = base.GetComponentsInChildren<LabelMetaModifier>();
       
    }

    #endregion

    private void ClearColonizedStarSystems()
    {
        // Clearing the main system first detaches its MothershipAttached handler before the list
        // is cleared.
        this.MainColonizedStarSystem = null;
        for (int i = 0; i < this.colonizedStarSystems.Count; i++)
        {
            // Handlers are detached before Clear, so rebuilding never attaches twice to the same
            // system.
            this.colonizedStarSystems[i].OnStarSystemStateChanged -= ColonizedStarSystem_OnStarSystemStateChanged;
            this.colonizedStarSystems[i].DescriptorCollectionChanged -= ColonizedStarSystem_DescriptorCollectionChanged;
        }
        this.colonizedStarSystems.Clear();
    }

    /// <summary> Rebuilds the list of colonized star systems in this GameNode. </summary>
    private void RebuildColonizedStarSystemsList()
    {
        this.ClearColonizedStarSystems();
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        IEnumerable<ColonizedStarSystem> colonizedStarSystemEnumerable = colonizedStarSystemRepositoryService.GetValues(this.GameNode.NodePosition);
        // A null result from the repository leaves the list empty, and Refresh then reports
        // ownership None.
        if (colonizedStarSystemEnumerable != null)
        {
            this.colonizedStarSystems.AddRange(colonizedStarSystemEnumerable);
        }
        for (int j = 0; j < this.colonizedStarSystems.Count; ++j)
        {
            this.colonizedStarSystems[j].OnStarSystemStateChanged += ColonizedStarSystem_OnStarSystemStateChanged;
            this.colonizedStarSystems[j].DescriptorCollectionChanged += ColonizedStarSystem_DescriptorCollectionChanged;
            // If several systems are in the Colony state, the last one in the list becomes the
            // main system.
            if (this.colonizedStarSystems[j].State == StarSystemState.Colony)
            {
                this.MainColonizedStarSystem = this.colonizedStarSystems[j];
            }
        }
    }

    ///<summary> Resizes the width of the empire-colored name label with the star's name. </summary>
    private void RebuildLabelSize()
    {
        // Width is the text width plus the label's margins and offsets, clamped to the provider's
        // range. Example: text 80 with margins 4+4 and offsets 2+2 gives 92, then that is clamped.
        float width = this.NameLabel.Font.ComputeTextWidth(this.GameNode.LocalizedName, this.NameLabel.UsedSize, this.NameLabel.ForceCaps, false);
        width += this.NameLabel.AgeTransform.PixelMarginLeft + this.NameLabel.AgeTransform.PixelMarginRight + this.NameLabel.AgeTransform.PixelOffsetLeft
                                                                          + this.NameLabel.AgeTransform.PixelOffsetRight;
        width = UnityEngine.Mathf.Clamp(width, this.StarLabelInfoProvider.RealMinimumLabelWidth, this.StarLabelInfoProvider.RealMaximumLabelWidth);

        this.NameLabel.AgeTransform.Width = width;
    }

    /// <summary>
    /// The relation bar is tinted only for the four known relations; None returns before the
    /// switch, so the tint is left untouched.
    /// </summary>
    private void RefreshNameGroup(ScanNodeOwnership ownerShip)
    {
        if (ownerShip == ScanNodeOwnership.None)
        {
            this.NameGroup.Visible = false;
            return;
        }

        this.NameGroup.Visible = true;

        // The cached exploration state decides whether the real name or a placeholder is shown.
        if (this.ExplorationState >= EntityExploration.State.Surveyed)
        {
            this.NameLabel.Text = this.GameNode.LocalizedName;
        }
        else
        {
            this.NameLabel.Text = "???";
        }
        this.NameLabel.AgeTransform.CenterOnParentHorizontally();
        this.NameLabel.AgeTransform.CenterOnParentVertically();

        switch (ownerShip)
        {
            case ScanNodeOwnership.Own:
                this.RelationBar.TintColor = this.StarLabelInfoProvider.OwnedSystemColorProperty;
                break;
            case ScanNodeOwnership.Ally:
                this.RelationBar.TintColor = this.StarLabelInfoProvider.AlliedSystemColorProperty;
                break;
            case ScanNodeOwnership.Neutral:
                this.RelationBar.TintColor = this.StarLabelInfoProvider.NeutralSystemColorProperty;
                break;
            case ScanNodeOwnership.Enemy:
                this.RelationBar.TintColor = this.StarLabelInfoProvider.EnemySystemColorProperty;
                break;
        }
    }

    private void RefreshContextualIcons(ScanNodeOwnership ownerShip)
    {
        // Both groups are hidden first, so an icon left from an earlier refresh disappears when
        // its structure is gone.
        this.TradeInfrastructureGroup.Visible = false;
        this.TradeCompanyGroup.Visible = false;
        // Trade structures are shown only for the player's own systems.
        if (ownerShip == ScanNodeOwnership.Own)
        {
            foreach (TradingCompanyStructure tradingCompanyHeadquarter in this.StarLabelInfoProvider.PlayerDepartmentOfCommerce.EnumerableTradingCompanyHeadQuarters)
            {
                if (tradingCompanyHeadquarter.NodePosition == this.GameNode.NodePosition)
                {
                    this.TradeInfrastructureGroup.Visible = true;
                    this.TradeInfrastructureSymbol.Image = Gui.GetTexture("TradingCompanyHeadquarter", Gui.ImageSize.Small);
                    this.TradeCompanyGroup.Visible = true;
                    // Company income stays hidden unless the matching company has at least one
                    // income entry.
                    this.CompanyIncomeGroup.Visible = false;
                    TradingCompany tradingCompany = null;
                    foreach (TradingCompany candidateCompany in this.StarLabelInfoProvider.PlayerDepartmentOfCommerce.TradingCompanies)
                    {
                        if (candidateCompany.Headquarters == tradingCompanyHeadquarter)
                        {
                            tradingCompany = candidateCompany;
                            break;
                        }
                    }
                    if (tradingCompany != null)
                    {
                        this.TradeCompanyIcon.Image = Gui.GetTexture(tradingCompany.TradingCompanyDefinition.GuiElementReference, Gui.ImageSize.Small);
                        this.TradeCompanyName.Text = tradingCompany.LocalizedName;
                        if (tradingCompany.ResourceIncome.Count > 0)
                        {
                            this.CompanyIncomeGroup.Visible = true;
                            this.CompanyIncomeGroup.ReserveChildren(tradingCompany.ResourceIncome.Count, this.TradeIncomeDupletPrefab, "Income");
                            this.CompanyIncomeGroup.RefreshChildrenIList(tradingCompany.ResourceIncome.Items, RefreshIncomeDuplet);
                        }
                    }
                    // Only the first headquarters at this position is shown.
                    break;
                }
            }

            // The subsidiary check runs after the headquarters check, so if both exist here, the
            // subsidiary icon replaces the headquarters icon.
            foreach (TradingCompanyStructure tradingCompanySubsidiary in this.StarLabelInfoProvider.PlayerDepartmentOfCommerce.EnumerableTradingCompanySubsidiaries)
            {
                if (tradingCompanySubsidiary.NodePosition == this.GameNode.NodePosition)
                {
                    this.TradeInfrastructureGroup.Visible = true;
                    this.TradeInfrastructureSymbol.Image = Gui.GetTexture("TradingCompanySubsidiary", Gui.ImageSize.Small);
                    break;
                }
            }
        }

        // The battle marker is reset each refresh and is shown only for surveyed stars that have
        // an unfinished encounter orbiting this node.
        this.BattleSymbol.Visible = false;
        if (this.ExplorationState >= EntityExploration.State.Surveyed)
        {
            foreach (Encounter encounter in this.StarLabelInfoProvider.EncounterRepositoryService.Target.Encounters)
            {
                if (encounter.State != EncounterState.Finished && encounter.Orbit == this.GameNode)
                {
                    this.BattleSymbol.Visible = true;
                    break;
                }
            }
        }
    }

    private void RefreshTradeIncome(ScanNodeOwnership ownerShip)
    {
        this.SystemIncomeGroup.Visible = false;
        // System trade income is shown only for own or allied systems that have a main colony, and
        // only while the player owns at least one trading company.
        if (ownerShip == ScanNodeOwnership.Own || ownerShip == ScanNodeOwnership.Ally)
        {
            if (this.MainColonizedStarSystem != null && this.StarLabelInfoProvider.PlayerDepartmentOfCommerce.TradingCompanies.Count > 0)
            {
                // The shared income object is reused, so it must be emptied first or entries would
                // pile up across refreshes.
                this.resourceIncomes.ClearItems();
                for (int resourceIndex = 0; resourceIndex < DepartmentOfCommerce.TradingRouteIncomeResources.Length; resourceIndex++)
                {
                    StaticString resourcename = DepartmentOfCommerce.TradingRouteIncomeResources[resourceIndex];
                    // The property name is built from a fixed prefix and the resource name, one
                    // per trading route income resource.
                    float income = this.MainColonizedStarSystem.GetPropertyValue("TradingRouteSystemBaseIncome_" + resourcename);
                    // Only positive income is listed; the group stays hidden when no resource
                    // yields any.
                    if (income > 0f)
                    {
                        this.resourceIncomes.Add(resourcename, income);
                    }
                }
                if (this.resourceIncomes.Count > 0)
                {
                    this.SystemIncomeGroup.Visible = true;
                    this.SystemIncomeGroup.ReserveChildren(this.resourceIncomes.Count, this.TradeIncomeDupletPrefab, "Income");
                    this.SystemIncomeGroup.RefreshChildrenIList(this.resourceIncomes.Items, RefreshIncomeDuplet);
                }
            }
        }
    }

    private void RefreshIncomeDuplet(AgeTransform item, ResourceIncomeItem resourceIncomeItem, int index)
    {
        GuiTradingCompany.CommonRefreshResourceIncome(item, resourceIncomeItem);
    }


    // Event Listeners

    #region UnityEngine.EventsSystem

    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        // A state change can add or remove the Colony system, so the list and the main system are
        // rebuilt before refreshing.
        RebuildColonizedStarSystemsList();
        // Hidden labels skip the refresh; ShowOrHideIfVisibleByEmpire refreshes them when they
        // become shown.
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void ColonizedStarSystem_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void ConstructionQueue_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void ExploitedStarSystemNode_MothershipAttached(object sender, EventArgs e)
    {
        // Attaching a mothership changes the colonized systems at this node, so the list is
        // rebuilt.
        RebuildColonizedStarSystemsList();
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        // Only exploration changes for the player's empire affect this label.
        if (e.Empire == Gui.PlayerEmpire)
        {
            ShowOrHideIfVisibleByEmpire(e.Empire);
            if (this.AgeTransform.Visible == true)
            {
                Refresh();
            }
        }
    }

    private void GameNode_EncounterFinalized(object sender, EventArgs e)
    {
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void GameNode_OnDockedEntitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void GameNode_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs e)
    {
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void StarSystemNode_OnColonizationChanged(object sender)
    {
        RebuildColonizedStarSystemsList();

        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void StarSystemNode_OnNameChanged(object sender)
    {
        // The width is rebuilt even while hidden, so the label has the right size when it is shown
        // again.
        RebuildLabelSize();
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void StarSystemNode_Refreshed(object sender)
    {
        if (this.AgeTransform.Visible == true)
        {
            Refresh();
        }
    }

    private void Visibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        // Only visibility changes for the player's empire affect this label.
        if (e.MajorEmpire == Gui.PlayerEmpire)
        {
            ShowOrHideIfVisibleByEmpire(e.MajorEmpire);
            if (this.AgeTransform.Visible == true)
            {
                Refresh();
            }
        }
    }

    #endregion

    private void OnRequestManagementView(GameObject obj = null)
    {
        Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(this.GameNode.GUID);
    }

    private void OnApplyHighDefinition(float scale)
    {
        // A new scale changes the on-screen size, so the label is refreshed, which also moves it.
        this.Refresh();
    }

}
