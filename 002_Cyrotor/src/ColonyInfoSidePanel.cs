/*
 * Shows a colonized star system in a side panel and keeps it in step with the simulation: its
 * level banner, trade presence, security, upkeep, military status, ownership, attached mothership,
 * wrecked motherships, supervisor policy and temporary effects. Bind stores the node and system
 * through property setters that move event subscriptions from the old objects to the new ones, and
 * Unbind clears them in reverse. Most game events only set Dirty, and Refresh rebuilds every
 * section from the bound system; a level-up refreshes at once. The panel also registers tutorial
 * keys for the system state and the current military status, and removes them when it finishes
 * hiding. Button and droplist callbacks post orders through the player controller, and the two
 * rename flows check the new name before posting.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

using UnityEngine;
using UnityEngine.UI;
using Base.Simulation.Game.Orders.DepartmentOfTheInterior;
using Cyrotor.Xna.Simulation;

public class ColonyInfoSidePanel : SidePanel
{
    #region Constants
    /// <summary>
    /// Each of these keys names a GUI element whose title and small texture
    /// RefreshMilitaryStatusAndOwnership shows, and it is also formatted into the tracked tutorial
    /// tag for that status.
    /// </summary>
    public static readonly StaticString InvadedStarSystem       = new StaticString("InvadedStarSystem");
    public static readonly StaticString ConvertedStarSystem     = new StaticString("ConvertedStarSystem");
    public static readonly StaticString BesiegedStarSystem      = new StaticString("BesiegedStarSystem");
    public static readonly StaticString BlockadedStarSystem     = new StaticString("BlockadedStarSystem");
    public static readonly StaticString TimeBubbleFreezeTime    = new StaticString("TimeBubbleFreezeTime");
    /// <summary>
    /// Passed as the length limit to RequestNewName by both the star system rename and the
    /// mothership rename.
    /// </summary>
    public const int MaxChars = 15;
    #endregion

    #region Properties

    /// <summary>
    /// The setter removes the Refreshed handler from the previous node before storing the new one,
    /// so rebinding never leaves a handler on a node the panel no longer shows. Assigning the same
    /// node again detaches and reattaches, which leaves exactly one subscription.
    /// </summary>
    public StarSystemNode StarSystemNode
    {
        get { return this.privateStarSystemNode; }
        private set
        {
            if (this.privateStarSystemNode != null)
                this.privateStarSystemNode.Refreshed -= this.StarSystemNode_Refreshed;
            this.privateStarSystemNode = value;
            if (this.privateStarSystemNode != null)
                this.privateStarSystemNode.Refreshed += this.StarSystemNode_Refreshed;
        }
    }

    public ColonizedStarSystem ColonizedStarSystem
    {
        get { return this.privateColonizedStarSystem; }
        // Detaching looks up the construction queue and hangar again through the old system's
        // empire, because neither object is cached; the handlers come off only if those lookups
        // still find the same objects. The commerce and development departments are cleared here
        // and fetched again for the new system, so Refresh and RefreshTemporaryEffects always use
        // the agencies of the bound system's empire.
        private set
        {
            if (this.privateColonizedStarSystem != null)
            {
                this.departmentOfCommerce = null;
                DepartmentOfIndustry departmentOfIndustry = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
                if (departmentOfIndustry != null)
                {
                    ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.privateColonizedStarSystem);
                    if (constructionQueue != null)
                        constructionQueue.CollectionChanged -= this.Queue_CollectionChanged;
                }
                this.privateColonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
                this.privateColonizedStarSystem.RecipeImprovementCollectionChange -= this.ColonizedStarSystem_OnLevelUp;

                Hangar hangar;
                DepartmentOfDefense departmentOfDefense = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
                // A system with no hangar entry for its GUID is skipped, so garrison events are
                // followed only for systems that have one.
                if (departmentOfDefense != null && departmentOfDefense.HangarsByGameEntityGUID.TryGetValue(this.privateColonizedStarSystem.GUID, out hangar))
                {
                    hangar.CompositionChanged -= this.Garrison_CompositionChanged;
                    hangar.Refreshed -= this.Garrison_Refreshed;
                    hangar.DescriptorCollectionChanged -= this.Garrison_DescriptorCollectionChanged;
                }

                if (this.departmentOfDevelopment != null)
                {
                    this.departmentOfDevelopment.OnTemporaryEffectCollectionChanged -= DepartmentOfDevelopment_OnTemporaryEffectCollectionChanged;
                    this.departmentOfDevelopment = null;
                }
            }
            this.privateColonizedStarSystem = value;
            if (this.privateColonizedStarSystem != null)
            {
                this.privateColonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
                this.privateColonizedStarSystem.RecipeImprovementCollectionChange += this.ColonizedStarSystem_OnLevelUp;
                DepartmentOfIndustry departmentOfIndustry = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
                if (departmentOfIndustry != null)
                {
                    ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(this.privateColonizedStarSystem);
                    if (constructionQueue != null)
                        constructionQueue.CollectionChanged += this.Queue_CollectionChanged;
                }
                // Cached for Refresh, which reads the trading company headquarters and subsidiary
                // at the node's position from it.
                this.departmentOfCommerce = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfCommerce>();

                Hangar hangar;
                DepartmentOfDefense departmentOfDefense = this.privateColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
                if (departmentOfDefense != null && departmentOfDefense.HangarsByGameEntityGUID.TryGetValue(this.privateColonizedStarSystem.GUID, out hangar))
                {
                    hangar.CompositionChanged += this.Garrison_CompositionChanged;
                    hangar.Refreshed += this.Garrison_Refreshed;
                    hangar.DescriptorCollectionChanged += this.Garrison_DescriptorCollectionChanged;
                }

                // RefreshTemporaryEffects dereferences this field directly, so a bound system
                // whose empire has no development department cannot have its effects refreshed.
                this.departmentOfDevelopment = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDevelopment>();
                if (this.departmentOfDevelopment != null)
                {
                    this.departmentOfDevelopment.OnTemporaryEffectCollectionChanged += DepartmentOfDevelopment_OnTemporaryEffectCollectionChanged;
                }
            }
        }
    }
    public GuiColonizedStarSystem GuiColonizedStarSystem { get; set; }
    public GuiSystemDefense GuiSystemDefense { get; set; }
    /// <summary>
    /// When Bind casts the colonized system to this type, this is the same object as
    /// ColonizedStarSystem. The shared handler only sets Dirty, so the second subscription to the
    /// same Refreshed event makes no difference.
    /// </summary>
    public ExploitedStarSystem ExploitedStarSystem
    {
        get { return this.privateExploitedStarSystem; }
        private set
        {
            if (this.privateExploitedStarSystem != null)
                this.privateExploitedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
            this.privateExploitedStarSystem = value;
            if (this.privateExploitedStarSystem != null)
                this.privateExploitedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
        }
    }
    /// <summary>
    /// The setter moves the GameClientStateChange handler between services. OnBeginShow sets it
    /// when the panel starts to show and OnEndHide sets it to null, so turn-state changes mark the
    /// panel dirty only while it is visible.
    /// </summary>
    private IEndTurnService EndTurnService
    {
        get { return this.privateEndTurnService; }
        set
        {
            if (this.privateEndTurnService != null)
                this.privateEndTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            this.privateEndTurnService = value;
            if (this.privateEndTurnService != null)
                this.privateEndTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Joins names with ", " and puts the localized last-item separator before the final name. For
    /// three systems A, B and C the loop adds only B, giving "A, B" then the separator then "C".
    /// For two systems the loop body never runs, giving "A", the separator and "B". A single system
    /// returns its name alone, and an empty list returns an empty string.
    /// </summary>
    public static string FormatSystemList(List<ColonizedStarSystem> systems)
    {
        if (systems.Count == 0)
        {
            return string.Empty;
        }

        string names = systems[0].LocalizedName;
        if (systems.Count > 1)
        {
            for (int index = 1; index < systems.Count - 1; index++)
            {
                names = names + ", " + systems[index].LocalizedName;
            }
            names = names + Gui.Localize("%StarSystemSideSystemListLastFormat") + systems[systems.Count - 1].LocalizedName;
        }
        return names;
    }

    /// <summary>
    /// Only the node is asserted. The colonized system is dereferenced when the resources banner is
    /// bound, so callers must pass one. It is stored before the GUI wrappers are built because they
    /// are built from the property, and the cast to ExploitedStarSystem gives null for systems
    /// without a mothership.
    /// </summary>
    public virtual void Bind(StarSystemNode starSystemNode, ColonizedStarSystem colonizedStarSystem)
    {
        Gui.AssertNotNull(starSystemNode);

        this.StarSystemNode = starSystemNode;
        this.ColonizedStarSystem = colonizedStarSystem;
        this.GuiColonizedStarSystem = new GuiColonizedStarSystem(this.ColonizedStarSystem);
        this.GuiSystemDefense = new GuiSystemDefense(this.ColonizedStarSystem);
        this.ExploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;

        this.ResourcesBanner.Bind(this.ColonizedStarSystem, this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>());
        this.FidsiEnumerator.LoadStarSystem(this.AgeTransform, AgeTooltipAnchorMode.BottomLeft);
    }

    /// <summary>
    /// The mothership tooltip is set back to the "ShipDesign" class with no content and no target,
    /// so no stale ship stays attached to it. Clearing the properties in the reverse order of Bind
    /// runs each setter's detach branch, which removes every event subscription made during
    /// binding.
    /// </summary>
    public virtual void Unbind()
    {
        AgeTooltip ageTooltip = this.MothershipNameLabel.AgeTransform.AgeTooltip;
        if (ageTooltip != null)
        {
            ageTooltip.Class = "ShipDesign";
            ageTooltip.Content = string.Empty;
            ageTooltip.Target = null;
        }
        this.ResourcesBanner.Unbind();

        this.ExploitedStarSystem = null;
        this.GuiSystemDefense = null;
        this.GuiColonizedStarSystem = null;
        this.ColonizedStarSystem = null;
        this.StarSystemNode = null;
        this.FidsiEnumerator.ReleaseTooltips();
    }

    public override void Load()
    {
        base.Load();

        // Strict visibility on the content group goes with the many sections that Refresh shows
        // and hides one by one.
        this.ContentGroup.StrictVisibility = true;

        this.ResourcesBanner.Refreshed += this.ResourcesBanner_Refresh;

        // Builds three parallel lists that stay in step, so one index gives a supervisor's name,
        // icon and tooltip. Index 0 is always the "none" entry with an empty name, which
        // RefreshPolicy selects when no supervisor matches. Definitions with no GUI element are
        // skipped in all three lists at once, so droplist indices never drift from itemNames.
        GuiElement guiElementNone = Gui.GetGuiElement(new StaticString("SystemSupervisorNone"));
        this.itemNames.Add(StaticString.Empty);
        this.itemIcons.Add(Gui.GetTexture(guiElementNone, Gui.ImageSize.Small));
        this.itemDescriptions.Add(guiElementNone.Description);
        IDatabase<SystemSupervisorDefinition> systemSupervisorsDatabase = Databases.GetDatabase<SystemSupervisorDefinition>();
        foreach (SystemSupervisorDefinition systemSupervisorDefinition in systemSupervisorsDatabase.GetValues())
        {
            GuiElement guiElement = Gui.GetGuiElement(systemSupervisorDefinition.Name);
            if (guiElement == null)
                continue;

            this.itemNames.Add(systemSupervisorDefinition.Name);
            this.itemIcons.Add(Gui.GetTexture(guiElement, Gui.ImageSize.Small));
            this.itemDescriptions.Add(guiElement.Description);
        }
        this.PolicyDroplist.SetIcons(this.itemIcons);
        this.PolicyDroplist.SetTooltips(this.itemDescriptions);
    }

    /// <summary>
    /// Undoes the banner subscription made in Load and releases the wrecked mothership tooltip's
    /// target before the base unloads.
    /// </summary>
    public override void Unload()
    {
        this.ResourcesBanner.Refreshed -= this.ResourcesBanner_Refresh;
        this.MothershipsTooltip.ReleaseData();
        base.Unload();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        // Assigning through the property subscribes to client-state changes for as long as the
        // panel is shown.
        this.EndTurnService = Services.GetService<IEndTurnService>();

        this.ResourcesBanner.Show();

        // The key is added only when none is held, so repeated shows without a hide do not
        // register it twice. Because GetType returns the runtime type, a subclass gets a key of
        // its own. The key also needs a bound ColonizedStarSystem, because its state is read here.
        if (string.IsNullOrEmpty(this.systemStateTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);

            this.systemStateTutorialKey = string.Format("{0}_{1}", this.GetType(), this.ColonizedStarSystem.State);
            tutorialManagementService.AddKey(this.systemStateTutorialKey);
        }
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
    }

    /// <summary>
    /// Both tutorial keys are removed and cleared, so the next show registers fresh keys for
    /// whatever state the system is then in. Setting EndTurnService to null unsubscribes before the
    /// base finishes hiding.
    /// </summary>
    protected override void OnEndHide()
    {
        this.ResourcesBanner.Hide();

        if (!string.IsNullOrEmpty(this.systemStateTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);

            tutorialManagementService.RemoveKey(this.systemStateTutorialKey);
            this.systemStateTutorialKey = null;
        }

        if (!string.IsNullOrEmpty(this.militaryStatusTutorialKey))
        {
            ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
            Gui.AssertNotNull(tutorialManagementService);

            tutorialManagementService.RemoveKey(this.militaryStatusTutorialKey);
            this.militaryStatusTutorialKey = null;
        }

        this.EndTurnService = null;

        base.OnEndHide();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Without a node or a system there is nothing to show, so the panel keeps its previous
        // content and only logs a warning.
        if (this.StarSystemNode == null)
        {
            Gui.LogWarning("Trying to refresh StarSystemInfoSidePanel without any StarSystemNode");
            return;
        }
        if (this.ColonizedStarSystem == null)
        {
            Gui.LogWarning("Trying to refresh StarSystemInfoSidePanel without any ColonizedStarSystem");
            return;
        }

        int level = this.ColonizedStarSystem.Level;
        GuiElement guiElement;
        // The banner element key is built from the state and the level, so a Colony at level 2
        // asks for "ColonyLevel2". A system with a mothership always uses "MothershipLevel" plus
        // the level, whatever its state.
        if (this.ExploitedStarSystem == null)
        {
            guiElement = Gui.GetGuiElement(new StaticString(this.ColonizedStarSystem.State.ToString() + "Level" + level));
        }
        else
        {
            guiElement = Gui.GetGuiElement(new StaticString("MothershipLevel" + level));
        }
        this.SystemBanner.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Large);
        this.LevelLabel.Text = level.ToString();
        this.LevelGroup.AgeTooltip.Content = guiElement.Description;

        this.HomeSystemImage.Visible = this.ColonizedStarSystem.IsMajorHomeSystem;
        if (this.HomeSystemImage.Visible == true)
        {
            this.HomeSystemImage.TintColor = this.ColonizedStarSystem.Empire.Color;
        }

        // Hidden first so that a system with no trading structure shows nothing. A headquarters at
        // the node takes precedence, and the subsidiary is looked for only when there is none.
        this.TradeInfrastructuremage.Visible = false;
        TradingCompany tradingCompany = this.departmentOfCommerce.GetTradingCompanyAtNodePosition(this.StarSystemNode.NodePosition);
        if (tradingCompany != null)
        {
            this.TradeInfrastructuremage.Visible = true;
            this.TradeInfrastructuremage.AgeTransform.AgeTooltip.Content = Gui.Localize("%StarSystemSideHeadquarterDescription", new string[] { Gui.Localize(tradingCompany.LocalizedName) });
            this.TradeInfrastructuremage.Image = Gui.GetTexture(new StaticString("TradingCompanyHeadquarter"), Gui.ImageSize.Small);
        }
        else
        {
            TradingCompanyStructure tradingCompanyStructure = this.departmentOfCommerce.GetTradingCompanySubsidiaryAtNodePosition(this.StarSystemNode.NodePosition);
            if (tradingCompanyStructure != null)
            {
                this.TradeInfrastructuremage.Visible = true;
                this.TradeInfrastructuremage.AgeTransform.AgeTooltip.Content = Gui.Localize("%StarSystemSideSubsidiaryDescription");
                this.TradeInfrastructuremage.Image = Gui.GetTexture(new StaticString("TradingCompanySubsidiary"), Gui.ImageSize.Small);
            }
        }

        this.SystemTitleLabel.Text = this.StarSystemNode.LocalizedName;

        // These sections each read the bound system and set their own visibility, so they can run
        // in any order after the guards above.
        this.RefreshExploited();
        this.RefreshSecurityAndUpkeep();
        this.RefreshMilitaryStatusAndOwnership();

        this.FidsiEnumerator.Refresh(this.ColonizedStarSystem.SimulationObject);

        // Renaming needs all three: a system in the Colony state, owned by the player's empire,
        // while the client state is ready. The tooltip then explains either how to rename or why
        // it is not possible.
        bool isRenameButtonEnabled = this.ColonizedStarSystem.State == StarSystemState.Colony && this.ColonizedStarSystem.Empire == Gui.PlayerEmpire && Gui.GuiGameWindowService.IsCurrentClientStateReady();
        this.RenameButton.AgeTransform.Enable = isRenameButtonEnabled;
        this.RenameButton.AgeTransform.AgeTooltip.Content = isRenameButtonEnabled ? "%StarSystemSideRenameDescription" : "%StarSystemSideNoRenameDescription";

        this.RefreshSpecialFeatures();
        this.RefreshPolicy();

        this.RefreshTemporaryEffects();

        // Runs last so the banner's Refreshed handler can work out the panel height after every
        // section above has settled its visibility.
        this.ResourcesBanner.RefreshNow();
    }

    private void RefreshSecurityAndUpkeep()
    {
        // Security, troops and upkeep are shown only for systems in the Colony state. The tooltip
        // gets both the GUI defense wrapper and the simulation object, and the upkeep value is
        // prefixed with the "[upkeepColored]" tag.
        this.SecurityAndUpkeepGroup.Visible = this.ColonizedStarSystem.State == StarSystemState.Colony;
        if (this.SecurityAndUpkeepGroup.Visible)
        {
            this.SecurityValue.Text = this.GuiColonizedStarSystem.DefenseRatio.ToString(0, true, false);
            this.TroopsBreakdownValue.Text = this.GuiColonizedStarSystem.FormatTroops();
            this.SecurityAndTroopsTooltip.Content = this.GuiSystemDefense.Name;
            this.SecurityAndTroopsTooltip.Class = this.GuiSystemDefense.TooltipClass;
            this.SecurityAndTroopsTooltip.Target = this.GuiSystemDefense;
            this.SecurityAndTroopsTooltip.Context = this.ColonizedStarSystem.SimulationObject;
            this.UpkeepLabel.Text = string.Concat("[upkeepColored]", this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemMoneyUpkeep).ToString(0, false, false));
        }
    }

    private void RefreshMilitaryStatusAndOwnership()
    {
        string trackedTag = null;

        // Only the first matching status is shown, in this order: time-locked node, invasion,
        // conversion, siege, blockade. A system both invaded and blockaded shows only the
        // invasion. Each branch sets the label, icon and tooltip effect from the same key and
        // records the tutorial tag for that status.
        if (this.ColonizedStarSystem.Node.IsLocked)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.TimeBubbleFreezeTime);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.TimeBubbleFreezeTime, Gui.ImageSize.Small); ;
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.TimeBubbleFreezeTime, StarSystemLabel.FrozenColonizedStarSystem, "ClassStarSystem");
            trackedTag = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.TimeBubbleFreezeTime);
        }
        else if (this.ColonizedStarSystem.IsBeingInvaded)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.InvadedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.InvadedStarSystem, Gui.ImageSize.Small); ;
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.InvadedStarSystem, StarSystemLabel.GroundBattleInProgressTag, "ClassStarSystem");
            trackedTag = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.InvadedStarSystem);
        }
        else if (this.ColonizedStarSystem.IsBeingConverted)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.ConvertedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.ConvertedStarSystem, Gui.ImageSize.Small); ;
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.ConvertedStarSystem, string.Empty, "ClassStarSystem");
            trackedTag = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.ConvertedStarSystem);
        }
        else if (this.ColonizedStarSystem.IsUnderSiege)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.BesiegedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.BesiegedStarSystem, Gui.ImageSize.Small); ;
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.BesiegedStarSystem, SiegeStarSystemActionDefinition.BesiegedSystemTag, "ClassStarSystem");
            trackedTag = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.BesiegedStarSystem);
        }
        else if (this.ColonizedStarSystem.IsBeingBlockaded)
        {
            this.SystemMilitaryStatusGroup.Visible = true;
            this.SystemMilitaryStatusLabel.Text = Gui.GetTitle(ColonyInfoSidePanel.BlockadedStarSystem);
            this.SystemMilitaryStatusIcon.Image = Gui.GetTexture(ColonyInfoSidePanel.BlockadedStarSystem, Gui.ImageSize.Small); ;
            this.SystemMilitaryStatusGroup.AgeTooltip.Target = new GuiDescriptorEffect(ColonyInfoSidePanel.BlockadedStarSystem, StarSystemLabel.BlockadedColonizedStarSystem, "ClassStarSystem");
            trackedTag = string.Format("StarSystemManagementStatus_{0}", ColonyInfoSidePanel.BlockadedStarSystem);
        }
        else
        {
            this.SystemMilitaryStatusGroup.Visible = false;
            trackedTag = null;
        }

        // The tutorial key is swapped only when the status changes, and the old key is removed
        // before the new one is added. At most one military-status key is registered at any time,
        // and clearing the status removes it without adding another.
        if (trackedTag != this.militaryStatusTutorialKey)
        {
            if (!string.IsNullOrEmpty(this.militaryStatusTutorialKey))
            {
                ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(tutorialManagementService);

                tutorialManagementService.RemoveKey(this.militaryStatusTutorialKey);
                this.militaryStatusTutorialKey = null;
            }
            this.militaryStatusTutorialKey = trackedTag;
            if (!string.IsNullOrEmpty(this.militaryStatusTutorialKey))
            {
                ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();
                Gui.AssertNotNull(tutorialManagementService);
                tutorialManagementService.AddKey(this.militaryStatusTutorialKey);
            }
        }

        // The ownership group appears only while ownership is partial. The tooltip target is
        // released when ownership is full, so no old star-system wrapper stays referenced. The
        // parent group is hidden when neither the status nor the ownership row is shown.
        if (this.ColonizedStarSystem.HasFullOwnership() == false)
        {
            float ownership = this.ColonizedStarSystem.GetOwnership();
            GuiStarSystem guiStarSystem = new GuiStarSystem(this.StarSystemNode, this.ColonizedStarSystem);
            this.OwnershipTooltip.Content = guiStarSystem.Name;
            this.OwnershipTooltip.Target = guiStarSystem;

            this.OwnershipGroup.Visible = true;
            this.OwnershipLabel.Text = ownership.ToString(0, true, false);
        }
        else
        {
            this.OwnershipGroup.Visible = false;
            this.OwnershipTooltip.ReleaseData();
        }
        this.MilitaryStatusAndOwnershipGroup.Visible = this.SystemMilitaryStatusGroup.Visible || this.OwnershipGroup.Visible;
    }

    private void RefreshExploited()
    {
        // Shown only for a Colony-state system that has a mothership attached. CanDetach fills
        // failureInfo with the reasons detaching is blocked, and those reasons are formatted into
        // the button tooltip next to its description.
        this.MothershipGroup.Visible = this.ColonizedStarSystem.State == StarSystemState.Colony && this.ExploitedStarSystem != null;
        if (this.MothershipGroup.Visible)
        {
            GuiShip guiShip = new GuiShip(this.ExploitedStarSystem.Mothership);
            this.MothershipNameLabel.Text = guiShip.Title;
            AgeTooltip ageTooltip = this.MothershipNameLabel.AgeTransform.AgeTooltip;
            if (ageTooltip != null)
            {
                ageTooltip.Class = guiShip.TooltipClass;
                ageTooltip.Target = guiShip;
            }
            List<FailureInfo> failureInfo = new List<FailureInfo>();
            this.DetachButton.Enable = this.ExploitedStarSystem.Mothership.CanDetach(failureInfo);
            this.DetachButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos("%StarSystemSideDetachMothershipDescription", failureInfo);
        }
    }

    /// <summary>
    /// The droplist index is the position of the supervisor's definition name in itemNames. A
    /// missing supervisor, or one whose name was skipped in Load, falls back to index 0, the "none"
    /// entry. Choosing a policy is allowed only while the client state is ready.
    /// </summary>
    private void RefreshPolicy()
    {
        this.PolicyGroup.Visible = this.ColonizedStarSystem.State == StarSystemState.Colony;
        if (this.PolicyGroup.Visible)
        {
            if (this.ColonizedStarSystem.Supervisor != null && this.itemNames.Contains(this.ColonizedStarSystem.Supervisor.Definition.Name))
                this.PolicyDroplist.SelectedItem = this.itemNames.IndexOf(this.ColonizedStarSystem.Supervisor.Definition.Name);
            else
                this.PolicyDroplist.SelectedItem = 0;
            this.PolicyDroplist.AgeTransform.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
    }

    /// <summary>
    /// The table is visible only for Colony-state systems, and only while one of its child groups
    /// is visible. With no wrecked motherships it is hidden again even in the Colony state. The
    /// tooltip shows the first wrecked mothership on the node, and the assert checks that the
    /// node's list agrees with the count property.
    /// </summary>
    private void RefreshSpecialFeatures()
    {
        this.SpecialFeaturesTable.Visible = this.ColonizedStarSystem.State == StarSystemState.Colony;
        if (this.SpecialFeaturesTable.Visible)
        {
            float wreckedMothershipCount = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.WreckedMothershipCount);
            this.MothershipsGroup.Visible = wreckedMothershipCount > 0f;
            if (this.MothershipsGroup.Visible)
            {
                this.MothershipsLabel.Text = wreckedMothershipCount.ToString();
                Game.Assert(this.ColonizedStarSystem.Node.WreckedMotherships.Count > 0);
                this.MothershipsTooltip.Target = new GuiWreckedMothership(WreckedMothershipLabelWindow.ReclaimMothershipActionDefinition, this.ColonizedStarSystem.Node.WreckedMotherships[0].Mothership, Gui.PlayerGuiEmpire);
                this.MothershipsTooltip.Context = this.ColonizedStarSystem;
            }

            if (this.MothershipsGroup.Visible)
            {
                this.SpecialFeaturesTable.ArrangeChildren();
            }
            else
            {
                this.SpecialFeaturesTable.Visible = false;
            }
        }
    }

    /// <summary>
    /// The list from the development department replaces the field. For a non-empty list the table
    /// reserves one prefab row per effect and fills each row through RefreshTemporaryEffectLine.
    /// The content group is arranged again because the table's height changes with the number of
    /// rows.
    /// </summary>
    void RefreshTemporaryEffects()
    {
        temporaryEffects.Clear();
        SimulationObject simulationObject = this.ColonizedStarSystem.SimulationObject;

        this.temporaryEffects = this.departmentOfDevelopment.GetVisibleTemporaryEffectsOnSimulationObject(simulationObject);

        if (this.temporaryEffects.Count > 0)
        {
            this.TemporaryEffectsTable.Visible = true;
            this.TemporaryEffectsTable.ReserveChildren(this.temporaryEffects.Count, this.TemporaryEffectLinePrefab, "TemporaryEffectLine");

            this.TemporaryEffectsTable.RefreshChildrenIList<TemporaryEffect>(this.temporaryEffects, this.RefreshTemporaryEffectLine);
            this.TemporaryEffectsTable.ArrangeChildren();
            this.ContentGroup.ArrangeChildren();
        }
        else
        {
            this.TemporaryEffectsTable.Visible = false;
        }
    }

    /// <summary>
    /// Rows without a TemporaryEffectLine component are left as they are. Each line lays out its
    /// own children after being filled, so the table can then arrange rows of different heights.
    /// </summary>
    private void RefreshTemporaryEffectLine(AgeTransform tableItem, TemporaryEffect temporaryEffect, int index)
    {
        TemporaryEffectLine temporaryEffectLine = tableItem.GetComponent<TemporaryEffectLine>();
        if (temporaryEffectLine != null)
        {
            temporaryEffectLine.Refresh(temporaryEffect, this.ColonizedStarSystem.Empire, this.AgeTransform, AgeTooltipAnchorMode.BottomLeft);
            temporaryEffectLine.AgeTransform.ArrangeChildren();
        }
    }

    /// <summary>
    /// The panel height is the laid-out content height plus one vertical spacing, scaled by the
    /// current upscale factor. With content 300, spacing 10 and a factor of 2, the height is 300 +
    /// 10 × 2 = 320.
    /// </summary>
    private void ComputeHeight()
    {
        this.ContentGroup.ArrangeChildren();
        this.AgeTransform.Height = this.ContentGroup.Height + this.ContentGroup.VerticalSpacing * AgeUtils.CurrentUpscaleFactor();
    }
    #endregion

    #region UI callback Methods
    /// <summary>
    /// Works only when the GUI is in god mode, and posts a transfer of 100 local manpower to the
    /// bound system.
    /// </summary>
    private void OnClickManPowerCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            OrderTransferLocalManpower order = new OrderTransferLocalManpower(this.ColonizedStarSystem.GUID, 100.0F);
            this.ColonizedStarSystem.Empire.PlayerControllers.Client.PostOrder(order);
        }
    }

    /// <summary>
    /// The window's system is set before it is shown, so it opens on this panel's system.
    /// </summary>
    private void OnImprovementsCb()
    {
        ImprovementsManagementModalWindow window = Gui.GuiService.GetWindow<ImprovementsManagementModalWindow>();
        window.ColonizedStarSystem = this.ColonizedStarSystem;
        Gui.GuiService.ShowWindow(window);
    }

    /// <summary>
    /// The selected index is looked up in itemNames, which was built in the same order as the
    /// droplist icons. Index 0 posts an empty supervisor name for the "none" entry.
    /// </summary>
    private void OnEntrySelectedCb(GameObject obj)
    {
        int index = this.PolicyDroplist.SelectedItem;
        StaticString systemSupervisorName = this.itemNames[index];
        Order order = new OrderSetSystemSupervisor(Gui.PlayerEmpire.Index, this.ColonizedStarSystem.GUID, systemSupervisorName);
        Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
    }

    /// <summary>
    /// In god mode the system is forced to the Lost state. Otherwise the method looks for the
    /// player's AttachMothershipFleetAction initiated by the mothership's fleet. It moves the
    /// camera to the system, selects that fleet once the view is ready and posts an order to cancel
    /// the action. It stops at the first match, and if no action matches, nothing happens. Actions
    /// without an initiator are skipped.
    /// </summary>
    private void OnDetachCb()
    {
        Gui.AssertNotNull(this.ExploitedStarSystem);
        Gui.AssertNotNull(this.ExploitedStarSystem.Mothership);
        Gui.AssertNotNull(this.ExploitedStarSystem.Mothership.Garrison);

        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            Order order = new OrderChangeStarSystemState(this.ExploitedStarSystem.Empire.Index, this.ExploitedStarSystem.GUID, StarSystemState.Lost);
            Gui.GetActivePlayerController().PostOrder(order);
        }
        else
        {
            Fleet fleet = this.ExploitedStarSystem.Mothership.Garrison as Fleet;
            Gui.AssertNotNull(fleet);
            DepartmentOfLabour departmentOfLabour = this.ExploitedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
            for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
            {
                EntityAction entityAction = departmentOfLabour.EntityActions[i];
                if (entityAction.Initiator == null)
                {
                    continue;
                }

                if (entityAction.Initiator.GUID == fleet.GUID && entityAction is AttachMothershipFleetAction)
                {
                    Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(this.ExploitedStarSystem.Node.GalaxyPosition);
                    FleetsScreen fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>();
                    Gui.AssertNotNull(fleetsScreen);
                    UnityCoroutine.StartCoroutine(fleetsScreen, fleetsScreen.SelectFleetWhenViewReady(fleet), null);

                    IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                    Order order = new OrderCancelEntityAction(playerControllerRepositoryService.ActivePlayerController.Empire.Index, entityAction.Id, false);
                    playerControllerRepositoryService.ActivePlayerController.PostOrder(order);
                    return;
                }
            }
        }
    }

    private void OnRenameCb()
    {
        Gui.GuiService.RequestNewName(Gui.Localize("%StarSystemSideRenameInputDescription", this.ColonizedStarSystem.LocalizedName), this.ColonizedStarSystem.LocalizedName, MaxChars, this.OnSystemRenameInputChanged, this.OnSystemRenameInputValidated);
    }

    /// <summary>
    /// Rejects an empty name, and any name another galaxy node already uses. The comparison ignores
    /// case through ToUpper, so "SOL" clashes with an existing "Sol". The bound node is excluded,
    /// so keeping the current name with different casing is allowed.
    /// </summary>
    private bool OnSystemRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }

        GameNode[] gameNodes = Gui.Game.Galaxy.GameNodes;
        for (int i = 0; i < gameNodes.Length; i++)
        {
            if (gameNodes[i] != this.StarSystemNode && gameNodes[i].LocalizedName.ToUpper() == newName.ToUpper())
            {
                failureDescription = "RenameAlreadyUsed";
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The rename goes through an order with a ticket, and OnOrderComplete runs once that ticket is
    /// raised.
    /// </summary>
    private void OnSystemRenameInputValidated(string newName)
    {
        PlayerController activePlayerController = Gui.GetActivePlayerController();
        Order order = new OrderRenameStarSystem(activePlayerController.Empire.Index, this.ColonizedStarSystem.Node, newName);
        Ticket ticket;
        activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
    }

    /// <summary>
    /// Shared by both rename orders. It sets the panel enabled and marks it dirty, so the new name
    /// is read back on the next refresh.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.AgeTransform.Enable = true;
        this.Dirty = true;
    }

    /// <summary>
    /// Hides the resources banner when its item table has no height, and recomputes the panel
    /// height whether it is shown or hidden.
    /// </summary>
    private void ResourcesBanner_Refresh(object sender, EventArgs e)
    {
        this.ResourcesBanner.AgeTransform.Visible = (this.ResourcesBanner.ResourceItemsTable.Height > 0.0f);
        ComputeHeight();
    }

    /// <summary>
    /// This and the following simulation, queue, garrison, turn and effect handlers only set Dirty,
    /// so several events in one frame lead to one rebuild.
    /// </summary>
    private void StarSystemNode_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void ColonizedStarSystem_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// Refreshes at once rather than setting Dirty, so the banner already shows the new level image
    /// when its effects start.
    /// </summary>
    private void ColonizedStarSystem_OnLevelUp(object sender, EventArgs e)
    {
        this.RefreshNow();

        //play level up ageFX
        this.SystemBanner.AgeTransform.StartAllModifiers();
    }

    private void Queue_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void Garrison_CompositionChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void Garrison_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    private void Garrison_DescriptorCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// A god-mode tool that steps the base ownership by 0.2, or down by 0.2 with left shift held,
    /// clamped to the range 0 to 1. From 0.9 it goes to 1.1 and is clamped to 1.0; with shift from
    /// 0.1 it goes to -0.1 and is clamped to 0. The system is then refreshed so its computed values
    /// pick up the new base.
    /// </summary>
    private void OnOwnershipGroupCb(GameObject obj = null)
    {
        if (GodGalaxyCursor.IsGuiInGodMode())
        {
            float ownership = this.ColonizedStarSystem.SimulationObject.GetPropertyBaseValue(SimulationProperties.StarSystem.Ownership);
            int dx = Input.GetKey(KeyCode.LeftShift) == true ? -1 : 1;
            ownership += 0.2f * dx;
            ownership = Mathf.Clamp01(ownership);
            this.ColonizedStarSystem.SimulationObject.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, ownership);
            this.ColonizedStarSystem.Refresh(false);
        }
    }

    /// <summary>
    /// Opens the empire screen on the systems list. The clicking control's interaction is reset so
    /// the button does not stay in a pressed state.
    /// </summary>
    private void OnSystemBannerClickCb(GameObject obj = null)
    {
        EmpireScreen empireScreen = Gui.GuiService.GetWindow<EmpireScreen>();
        empireScreen.CurrentTabName = EmpireScreen.TabName.SystemsList;
        Gui.GuiService.ShowWindow(empireScreen);

        if (obj != null)
        {
            AgeControl button = obj.GetComponent<AgeControl>();
            if (button != null)
            {
                button.OnResetInteraction();
            }
        }
    }

    private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Only the main turn state and the finished-and-locked state mark the panel dirty. This
        // matters because rename and policy enabling depend on whether the client state is ready.
        if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked) || e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.Dirty = true;
        }
    }

    private void OnMothershipRenameCb(GameObject sender = null)
    {
        // The mothership is null when the bound system has none, and the current name is taken
        // from GuiShip.GetTitle of that value.
        Mothership mothership = (this.ExploitedStarSystem != null) ? this.ExploitedStarSystem.Mothership : null;

        string currentName = GuiShip.GetTitle(mothership);

        Gui.GuiService.RequestNewName(Gui.Localize("%StarSystemSideRenameMothershipInputDescription", currentName), currentName, MaxChars, this.OnMothershipRenameInputChanged, this.OnMothershipRenameInputValidated);
    }

    /// <summary>
    /// Unlike the star system check, this comparison is case-sensitive. It covers the titles of
    /// motherships in the player's exploited colonies and in each of the player's fleets. A missing
    /// department or collection skips its part of the check instead of failing.
    /// </summary>
    private bool OnMothershipRenameInputChanged(string previousName, string newName, ref string failureDescription)
    {
        if (string.IsNullOrEmpty(newName))
        {
            failureDescription = "RenameEmpty";
            return false;
        }

        DepartmentOfTheInterior departmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
        var colonies = (departmentOfTheInterior != null) ? departmentOfTheInterior.ColonizedStarSystems : null;
        if (colonies != null)
        {
            for (int index = 0; index < colonies.Count; index++)
            {
                ExploitedStarSystem colonizedStarSystem = colonies[index] as ExploitedStarSystem;
                if (colonizedStarSystem != null && GuiShip.GetTitle(colonizedStarSystem.Mothership) == newName)
                {
                    failureDescription = "RenameAlreadyUsed";
                    return false;
                }
            }
        }

        DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
        var fleets = (departmentOfDefense != null) ? departmentOfDefense.Fleets : null;
        if (fleets != null)
        {
            for (int index = 0; index < fleets.Count; index++)
            {
                Mothership mothership = Mothership.GetMothershipInFleet(fleets[index]);
                if (mothership != null && GuiShip.GetTitle(mothership) == newName)
                {
                    failureDescription = "RenameAlreadyUsed";
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Posts the rename for the bound system's mothership, so ExploitedStarSystem must still be set
    /// when the player confirms the name.
    /// </summary>
    private void OnMothershipRenameInputValidated(string newName)
    {
        PlayerController activePlayerController = Gui.GetActivePlayerController();
        Order order = new OrderRenameShip(activePlayerController.Empire.Index, this.ExploitedStarSystem.Mothership, newName);
        Ticket ticket;
        activePlayerController.PostOrder(order, out ticket, this.OnOrderComplete);
    }
    #endregion

    private void DepartmentOfDevelopment_OnTemporaryEffectCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    #region Variables
    public AgePrimitiveImage SystemBanner;
    public AgeTransform LevelGroup;
    public AgePrimitiveLabel LevelLabel;
    public AgePrimitiveImage HomeSystemImage;
    public AgePrimitiveImage TradeInfrastructuremage;
    public AgeControlButton RenameButton;
    public AgePrimitiveLabel SystemTitleLabel;

    public AgeTransform MothershipGroup;
    public AgePrimitiveLabel MothershipNameLabel;
    public AgeControlButton DetachButton;

    public AgeTransform SecurityAndUpkeepGroup;
    public AgeTooltip SecurityAndTroopsTooltip;
    public AgePrimitiveLabel SecurityValue;
    public AgePrimitiveLabel TroopsBreakdownValue;
    public AgePrimitiveLabel UpkeepLabel;

    public AgeTransform MilitaryStatusAndOwnershipGroup;
    public AgeTransform SystemMilitaryStatusGroup;
    public AgePrimitiveLabel SystemMilitaryStatusLabel;
    public AgePrimitiveImage SystemMilitaryStatusIcon;

    public AgeTransform OwnershipGroup;
    public AgeTooltip OwnershipTooltip;
    public AgePrimitiveLabel OwnershipLabel;

    public FidsiEnumerator FidsiEnumerator;

    public ResourcesPanel ResourcesBanner;

    public AgeTransform SpecialFeaturesTable;

    public AgeTransform MothershipsGroup;
    public AgePrimitiveLabel MothershipsLabel;
    public AgeTooltip MothershipsTooltip;

    public AgeTransform PolicyGroup;
    public AgeControlDropList PolicyDroplist;

    public AgeTransform TemporaryEffectsTable;
    public Transform TemporaryEffectLinePrefab;

    /// <summary>
    /// Holds the effects last shown by RefreshTemporaryEffects and is replaced on every refresh.
    /// </summary>
    private List<TemporaryEffect> temporaryEffects = new List<TemporaryEffect>();

    /// <summary>
    /// Parallel lists filled in Load: the supervisor name, icon and description at each index
    /// belong together, and index 0 is the "none" entry.
    /// </summary>
    private List<StaticString> itemNames = new List<StaticString>();
    private List<Texture2D> itemIcons = new List<Texture2D>();
    private List<string> itemDescriptions = new List<string>();

    private StarSystemNode privateStarSystemNode;
    private ColonizedStarSystem privateColonizedStarSystem;
    private DepartmentOfCommerce departmentOfCommerce;
    private ExploitedStarSystem privateExploitedStarSystem;
    private DepartmentOfDevelopment departmentOfDevelopment;
    /// <summary>
    /// The tutorial keys the panel currently holds with the tutorial service. A null value means
    /// none is registered; OnBeginShow and RefreshMilitaryStatusAndOwnership set them, and
    /// OnEndHide removes and clears them.
    /// </summary>
    private string systemStateTutorialKey;
    private string militaryStatusTutorialKey;
    private IEndTurnService privateEndTurnService;
    #endregion
}
