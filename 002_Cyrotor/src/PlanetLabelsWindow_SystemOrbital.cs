/*
 * Shows the planet labels of one star system in orbital view, together with the player fleets at
 * the focused star system that can colonize, super-colonize, send an expedition or destroy a
 * planet. Load resolves the four fleet action definitions into static properties and Unload clears
 * them. RefreshInitiatorFleets needs those definitions, so Load has to run before the window is
 * shown or refreshed. The chosen fleets are copied into each PlanetLabel_SystemOrbital when it is
 * bound, and again for the expedition fleet on every Refresh. OnBeginShow sets up the star tooltip
 * and caches the star's scene component so that SpecificUpdate can keep the tooltip over the star
 * each frame. The planet action handlers post orders through the active player controller, and a
 * raised ticket marks the window dirty.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System.Collections;
using System.ComponentModel;
using UnityEngine;

public class PlanetLabelsWindow_SystemOrbital : PlanetLabelsWindow
{
    /// <summary>
    /// Its content and target are set in OnBeginShow, it is moved onto the star in SpecificUpdate,
    /// and its data is released in OnEndHide.
    /// </summary>
    public AgeTooltip StarTooltip;

    /// <summary>
    /// Scene component of the shown star. It is null while hidden and stays null if the entity
    /// lookup in OnBeginShow fails, and SpecificUpdate only moves the tooltip when it is set.
    /// </summary>
    private GalaxyStarSystem galaxyStarSystem;

    /// <summary>
    /// These definitions are static, so every instance shares them. Load sets them and Unload
    /// clears them for all instances at once.
    /// </summary>
    public static ColonizeFleetActionDefinition ColonizeActionDefinition { get; private set; }

    public static SuperColonizeFleetActionDefinition SuperColonizeActionDefinition { get; private set; }

    public static ExpeditionFleetActionDefinition ExpeditionActionDefinition { get; private set; }

    public static DestroyPlanetFleetActionDefinition DestroyPlanetActionDefinition { get; private set; }
    /// <summary>
    /// Candidate fleet for each action, filled by RefreshInitiatorFleets. OnColonizePlanet treats a
    /// null fleet as meaning no fleet can act, while the destroy and expedition handlers assert a
    /// fleet is present.
    /// </summary>
    public Fleet ColonizeFleet { get; set; }

    public Fleet SuperColonizeFleet { get; set; }

    public Fleet ExpeditionFleet { get; set; }

    public Fleet DestructionFleet { get; set; }

    /// <summary>
    /// Reference names that Load uses to look up the matching action definitions.
    /// </summary>
    public StaticString ColonizeActionDefinitionName
    {
        get
        {
            return ColonizeFleetAction.ActionDefinitionReference;
        }
    }

    public StaticString SuperColonizeActionDefinitionName
    {
        get
        {
            return SuperColonizeFleetAction.ActionDefinitionReference;
        }
    }

    public StaticString ExpeditionActionDefinitionName
    {
        get
        {
            return ExpeditionFleetActionDefinition.ActionDefinitionReference;
        }
    }

    public StaticString DestroyPlanetActionDefinitionName
    {
        get
        {
            return DestroyPlanetFleetActionDefinition.ActionDefinitionReference;
        }
    }

    protected override void BindPlanetLabel(PlanetLabel planetLabel, Planet planet)
    {
        // Labels given to this window must be PlanetLabel_SystemOrbital. With any other type the
        // as cast yields null and the next line throws.
        PlanetLabel_SystemOrbital planetLabelSystemOrbital = planetLabel as PlanetLabel_SystemOrbital;
        planetLabelSystemOrbital.ColonizeFleet = this.ColonizeFleet;
        planetLabelSystemOrbital.SuperColonizeFleet = this.SuperColonizeFleet;
        planetLabelSystemOrbital.ExpeditionFleet = this.ExpeditionFleet;
        planetLabelSystemOrbital.DestructionFleet = this.DestructionFleet;
        base.BindPlanetLabel(planetLabel, planet);
    }

    protected override void OnBeginShow(bool instant)
    {
        // Fleets are refreshed before the base show step, so they are current if labels get bound
        // during it.
        this.RefreshInitiatorFleets();
        base.OnBeginShow(instant);
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        ColonizedStarSystem colonizedStarSystem = null;
        // The boolean result is ignored. When the player has no colony here, colonizedStarSystem
        // stays null and the GUI star system is built with it.
        colonizedStarSystemRepositoryService.TryGetValue(Gui.PlayerEmpire, this.StarSystemNode.NodePosition, out colonizedStarSystem);
        var guiStarSystem = new GuiStarSystem(this.StarSystemNode, colonizedStarSystem);
        StarTooltip.Class = guiStarSystem.TooltipClass;
        StarTooltip.Content = (string)guiStarSystem.Name;
        StarTooltip.Target = guiStarSystem;
        StarTooltip.Context = guiStarSystem;

        GameObject gameObject;
        IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
        Gui.Assert(!object.ReferenceEquals(galaxyEntityFactoryService, null));

        // On failure galaxyStarSystem stays null, because OnEndHide cleared it, so the tooltip is
        // not repositioned while this show lasts.
        if (!galaxyEntityFactoryService.TryGetValue(this.StarSystemNode.GUID, out gameObject))
        {
            Gui.LogError("GalaxyEntity(StarSystem) #{0} Not Found.", this.StarSystemNode.GUID);
            return;
        }

        this.galaxyStarSystem = gameObject.GetComponent<GalaxyStarSystem>();
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.galaxyStarSystem = null;
        StarTooltip.ReleaseData();
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        // Base loading finishes first. Each lookup uses an as cast, so a definition of an
        // unexpected type becomes null and trips the assertion that follows.
        PlanetLabelsWindow_SystemOrbital.ColonizeActionDefinition = (EntityActionDefinition.GetEntityActionDefinition(this.ColonizeActionDefinitionName) as ColonizeFleetActionDefinition);
        Gui.AssertNotNull(PlanetLabelsWindow_SystemOrbital.ColonizeActionDefinition);
        PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition = (EntityActionDefinition.GetEntityActionDefinition(this.SuperColonizeActionDefinitionName) as SuperColonizeFleetActionDefinition);
        Gui.AssertNotNull(PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition);
        PlanetLabelsWindow_SystemOrbital.ExpeditionActionDefinition = (EntityActionDefinition.GetEntityActionDefinition(this.ExpeditionActionDefinitionName) as ExpeditionFleetActionDefinition);
        Gui.AssertNotNull(PlanetLabelsWindow_SystemOrbital.ExpeditionActionDefinition);
        PlanetLabelsWindow_SystemOrbital.DestroyPlanetActionDefinition = (EntityActionDefinition.GetEntityActionDefinition(this.DestroyPlanetActionDefinitionName) as DestroyPlanetFleetActionDefinition);
        Gui.AssertNotNull(PlanetLabelsWindow_SystemOrbital.DestroyPlanetActionDefinition);
    }

    protected override void Unload()
    {
        PlanetLabelsWindow_SystemOrbital.ExpeditionActionDefinition = null;
        PlanetLabelsWindow_SystemOrbital.ColonizeActionDefinition = null;
        PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition = null;
        PlanetLabelsWindow_SystemOrbital.DestroyPlanetActionDefinition = null;

        this.ColonizeFleet = null;
        this.SuperColonizeFleet = null;
        this.ExpeditionFleet = null;
        this.DestructionFleet = null;
        base.Unload();
    }

    protected override void Refresh()
    {
        base.Refresh();
        // Fleets must be recomputed before RefreshPlanetExpeditions, which copies ExpeditionFleet
        // into the labels.
        this.RefreshInitiatorFleets();
        this.RefreshPlanetExpeditions();
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();
        if (galaxyStarSystem != null)
        {
            // Projects the star's world position into GUI space every frame, so the tooltip stays
            // centred on the star as the camera moves.
            var guiPoint = this.cameraService.Target.Camera.WorldToGuiPoint(galaxyStarSystem.transform.position);
            StarTooltip.AgeTransform.CenterX = guiPoint.x;
            StarTooltip.AgeTransform.CenterY = guiPoint.y;
        }
    }

    /// <summary>
    /// If the player's empire now holds a colony in this system, the galaxy view switches to system
    /// management for this star and the window hides. Otherwise only the base handling runs.
    /// </summary>
    protected override void StarSystemNodeOnColonizationChanged(object sender)
    {
        base.StarSystemNodeOnColonizationChanged(sender);
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Gui.AssertNotNull(colonizedStarSystemRepositoryService);

        ColonizedStarSystem colonizedStarSystem;
        if (colonizedStarSystemRepositoryService.TryGetValue(Gui.GetActivePlayerController().Empire as Empire, this.StarSystemNode.NodePosition, out colonizedStarSystem))
        {
            IViewService viewService = Services.GetService<IViewService>();
            GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
            Gui.AssertNotNull(galaxyView);
            Gui.AssertNotNull(viewService);
            Gui.AssertNotNull(viewService.CurrentView);

            IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
            Gui.AssertNotNull(galaxyEntityFactoryService);

            GameObject gameObject = null;
            if (!galaxyEntityFactoryService.TryGetValue(this.StarSystemNode.GUID, out gameObject))
            {
                // When the star entity is missing, the method returns without changing the view,
                // and the window stays open.
                return;
            }

            GalaxyStarSystem component = gameObject.GetComponent<GalaxyStarSystem>();
            Gui.AssertNotNull(component);
            galaxyView.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), new object[]
            {
                component
            });
            Gui.GuiService.HideWindow(this, false);
        }
    }
    
    /// <summary>
    /// Only works while the window is visible. The fleets are recomputed right away, and the labels
    /// are left for the next refresh through Dirty.
    /// </summary>
    private void SelectedGarrisonsService_GarrisonCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (this.Visible)
        {
            this.RefreshInitiatorFleets();
            this.Dirty = true;
        }
    }

    private void RefreshInitiatorFleets()
    {
        // Uses the focused star system node of the game window service, not this.StarSystemNode.
        // When it is null, all four fleets keep their previous values.
        StarSystemNode starSystemNode = Gui.GuiGameWindowService.FocusedStarSystemNode;
        if (starSystemNode != null)
        {
            this.ExpeditionFleet = FleetsScreen.GetAnyInitiatorFleetForAction(PlanetLabelsWindow_SystemOrbital.ExpeditionActionDefinition, starSystemNode);
            this.ColonizeFleet = FleetsScreen.GetAnyInitiatorFleetForAction(PlanetLabelsWindow_SystemOrbital.ColonizeActionDefinition, starSystemNode);
            this.SuperColonizeFleet = FleetsScreen.GetAnyInitiatorFleetForAction(PlanetLabelsWindow_SystemOrbital.SuperColonizeActionDefinition, starSystemNode);
            this.DestructionFleet = FleetsScreen.GetAnyInitiatorFleetForAction(PlanetLabelsWindow_SystemOrbital.DestroyPlanetActionDefinition, starSystemNode);
        }
    }

    /// <summary>
    /// Only ExpeditionFleet is pushed to existing labels here. The other fleets reach labels only
    /// through BindPlanetLabel.
    /// </summary>
    private void RefreshPlanetExpeditions()
    {
        for (int i = 0; i < this.planetLabels.Count; i++)
        {
            PlanetLabel_SystemOrbital planetLabelSystemOrbital = this.planetLabels[i] as PlanetLabel_SystemOrbital;
            Gui.AssertNotNull(planetLabelSystemOrbital);
            planetLabelSystemOrbital.ExpeditionFleet = this.ExpeditionFleet;
            planetLabelSystemOrbital.Dirty = true;
        }
    }

    /// <summary>
    /// The options are tried in strict priority: root colonization when the planet allows it for
    /// the player, then the super-colonize fleet if its empire has a super colonizer, then the
    /// plain colonize fleet. Only the first branch that applies is tried. For example, with both
    /// fleets present and a super colonizer available, a failing CanBeExecuted posts nothing and
    /// never falls back to the plain colonize fleet. A null action context also exits silently.
    /// </summary>
    private void OnColonizePlanet(Planet planet)
    {
        if (planet.CanBeRootColonized(Gui.PlayerEmpire, true, null, null))
        {
            var orderColonizeWithRoots = new OrderColonizeWithRoots(Gui.PlayerEmpire.Index, planet.GUID);
            Gui.GetActivePlayerController().PostOrder(orderColonizeWithRoots);
        }
        else if (this.SuperColonizeFleet != null && this.SuperColonizeFleet.Empire.HasSuperColonizer)
        {
            EntityActionContext entityActionContext = SuperColonizeActionDefinition.BuildEntityActionContext(this.SuperColonizeFleet, planet);
            if (entityActionContext == null)
            {
                return;
            }

            if (SuperColonizeActionDefinition.CanBeExecuted(this.SuperColonizeFleet, entityActionContext, null))
            {
                var orderEntityAction = new OrderEntityAction(this.SuperColonizeFleet.Empire.Index, SuperColonizeActionDefinition, this.SuperColonizeFleet, entityActionContext);
                Gui.GetActivePlayerController().PostOrder(orderEntityAction);
            }
        }
        else if (this.ColonizeFleet != null)
        {
            EntityActionContext entityActionContext = ColonizeActionDefinition.BuildEntityActionContext(this.ColonizeFleet, planet);
            if (entityActionContext == null)
            {
                return;
            }

            if (ColonizeActionDefinition.CanBeExecuted(this.ColonizeFleet, entityActionContext, null))
            {
                var orderEntityAction = new OrderEntityAction(this.ColonizeFleet.Empire.Index, PlanetLabelsWindow_SystemOrbital.ColonizeActionDefinition, this.ColonizeFleet, entityActionContext);
                Gui.GetActivePlayerController().PostOrder(orderEntityAction);
            }
        }
    }

    /// <summary>
    /// Posts the dust colonization order for the player's empire without any local check.
    /// </summary>
    private void OnBuyOutpost(Planet planet)
    {
        var orderColonizeWithDust = new OrderColonizeWithDust(Gui.PlayerEmpire.Index, planet.GUID);
        Gui.GetActivePlayerController().PostOrder(orderColonizeWithDust);
    }

    /// <summary>
    /// Requires DestructionFleet to be set. The posted order's raised ticket marks the window dirty
    /// so the labels redraw.
    /// </summary>
    private void OnDestroyPlanet(Planet planet)
    {
        Gui.AssertNotNull(this.DestructionFleet);
        EntityActionContext entityActionContext = DestroyPlanetActionDefinition.BuildEntityActionContext(this.DestructionFleet, planet);
        Game.AssertNotNull(entityActionContext);
        var orderEntityAction = new OrderEntityAction(this.DestructionFleet.Empire.Index, DestroyPlanetActionDefinition, this.DestructionFleet, entityActionContext);
        Ticket ticket;
        Gui.GetActivePlayerController().PostOrder(orderEntityAction, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OrderEntityAction_TicketRaised));
    }

    /// <summary>
    /// The expedition fleet must exist and not be destroyed. The action context is built from the
    /// curiosity of the clicked item.
    /// </summary>
    private void OnExploreCuriosity(PlanetCuriosityItem planetCuriosityItem)
    {
        Curiosity curiosity = planetCuriosityItem.GuiCuriosity.Curiosity;
        Gui.AssertNotNull(curiosity);
        Gui.Assert(this.ExpeditionFleet != null && !this.ExpeditionFleet.Destroyed, "Invalid fleet", new object[0]);
        EntityActionContext entityActionContext = ExpeditionActionDefinition.BuildEntityActionContext(this.ExpeditionFleet, new object[]
        {
            curiosity
        });
        Gui.AssertNotNull(entityActionContext);
        var orderEntityAction = new OrderEntityAction(this.ExpeditionFleet.Empire.Index, ExpeditionActionDefinition, this.ExpeditionFleet, entityActionContext);
        Ticket ticket;
        Gui.GetActivePlayerController().PostOrder(orderEntityAction, out ticket, new System.EventHandler<TicketRaisedEventArgs>(this.OrderEntityAction_TicketRaised));
    }

    /// <summary>
    /// Binds the diplomacy modal to the minor empire that owns the planet and to the planet's node,
    /// then shows it.
    /// </summary>
    private void OnMinorFaction(ColonizedPlanet colonizedPlanet)
    {
        MinorFactionDiplomacyModalWindow guiWindow = Gui.GuiService.GetWindow<MinorFactionDiplomacyModalWindow>(true);
        guiWindow.Bind(colonizedPlanet.Empire as MinorEmpire, colonizedPlanet.Planet.GetNode());
        Gui.GuiService.ShowWindow(guiWindow, false);
    }

    /// <summary>
    /// Any raised ticket from a posted destroy or expedition order only flags the window for a
    /// refresh.
    /// </summary>
    private void OrderEntityAction_TicketRaised(object sender, TicketRaisedEventArgs args)
    {
        this.Dirty = true;
    }
}
