/*
 * Drives the galaxy map: it switches between zoom levels (GalaxyViewLevel children) and manages
 * the render technique and galaxy prefab. Callers ask for a level with
 * RequestGalaxyViewLevelChange, which only queues a request. A coroutine started in OnEnable takes
 * one request at a time and either plays a matching GalaxyViewLevelTransition or activates the
 * level directly. When focused, the view loads the default technique by name, then the galaxy
 * prefab, and then tells every level the view is focused. Start must build the level dictionary
 * before anything reads GalaxyViewLevelsByType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Game;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Cyrotor.Unity.Audio;

public class GalaxyView : Cyrotor.Unity.View.View
{
    /// <summary>
    /// One queued level change: the target level plus the parameters passed on to its
    /// CanBeActivated and activation.
    /// </summary>
    public class GalaxyViewLevelRequest
    {
        public GalaxyViewLevel RequestedGalaxyViewLevel;
        public object[] Parameters;
    }

    #region Editor fields

    /// <summary>
    /// Level activated by ActivateAsync and ReactivateAsync, with parameters false and the local
    /// empire's main position.
    /// </summary>
    public GalaxyViewLevel DefaultGalaxyViewLevel;
    public GalaxyViewLevel TargetGalaxyViewLevel;


    #endregion

    #region Misc fields

    /// <summary>
    /// Compared by reference, so setting the same entity again does nothing.
    /// </summary>
    private IGalaxyEntityWithFocus focusedGalaxyEntity;

    /// <summary>
    /// RequestGalaxyViewLevelChange fills this queue and UpdatePendingGalaxyViewLevelRequestsAsync
    /// drains it in FIFO order while no transition is playing.
    /// </summary>
    private Queue<GalaxyViewLevelRequest> pendingGalaxyViewLevelRequests = new Queue<GalaxyViewLevelRequest>();

    #endregion

    #region Constructors and disposing

    #endregion

    #region Overrides
    /// <summary>
    /// True when the OnApplicationQuit is called.
    /// </summary>
    private bool onApplicationQuitCalled;

    #region View

    /// <summary>
    /// Null until a first level has been made current.
    /// </summary>
    public override ICameraController CameraController
    {
        get 
        {
            if (this.GalaxyViewLevelCurrent != null)
            {
                return this.GalaxyViewLevelCurrent.CameraController;
            }

            return null;
        }
    }

    #endregion

    #endregion


    /// <summary>
    /// Created by LoadGalaxyPrefab and destroyed by UnloadGalaxyPrefabIFN, following the
    /// technique's load and release.
    /// </summary>
    private GameObject galaxyGameObject;

    #region View Transition fields

    public GalaxyViewLevelTransition[] GalaxyViewLevelTransitions { get; private set; }

    public GalaxyViewLevelTransition GalaxyViewLevelTransitionCurrent { get; private set; }

    public GalaxyViewLevel GalaxyViewLevelCurrent { get; private set; }

    public Dictionary<System.Type, GalaxyViewLevel> GalaxyViewLevelsByType { get; private set; }

    /// <summary>
    /// False while a transition plays; GalaxyViewLevelTransition_TransitionEnded clears the
    /// transition and makes this true again.
    /// </summary>
    public bool CanChangeGalaxyView { get { return (GalaxyViewLevelTransitionCurrent == null); } }

    /// <summary>
    /// Only the galaxy overview level can forbid fleet orders, and it does so while its zoom is
    /// forced.
    /// </summary>
    public bool CanFleetMovementBeOrdered
    {
        get 
        {
            var galaxyViewLevelOverview = GalaxyViewLevelCurrent as GalaxyViewLevel_GalaxyOverview;
            if (galaxyViewLevelOverview != null)
            {
                return galaxyViewLevelOverview.HasZoomBeenForced == false;
            }

            return true; // Allowed by default
        }
    }

    /// <summary>
    /// Will trigger a zoom into this star system.
    /// </summary>
    /// <param name="galaxyNode"></param>
    public void SelectNode(GalaxyNode galaxyNode)
    {
        this.ZoomInOnNode(galaxyNode);
    }

    /// <summary>
    /// Finds the node's map object by GUID; if no object is mapped, nothing happens. It tries the
    /// system discovery level, and if that level refuses, it falls back to a zoom on the node.
    /// </summary>
    public void SelectGameNode(GameNode node)
    {
        IGalaxyEntityFactoryService galaxyEntityMappingService = Services.GetService<IGalaxyEntityFactoryService>();
        View.AssertNotNull(galaxyEntityMappingService);

        GameObject instanceGameObject = null;
        if (galaxyEntityMappingService.TryGetValue(node.GUID, out instanceGameObject))
        {
            GalaxyNode galaxyNode = instanceGameObject.GetComponent<GalaxyNode>();
            if (!RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemDiscovery), galaxyNode))
            {
                SelectNode(galaxyNode);
            }
        }
    }

    /// <summary>
    /// A system the active empire has colonized opens system management; the method returns even if
    /// that request is refused. Any other system tries discovery and then the zoom fallback.
    /// </summary>
    public void SelectGameNode(GalaxyNode galaxyNode)
    {
        IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepository != null)
        {
            PlayerController playerController = playerControllerRepository.ActivePlayerController;
            if (playerController != null)
            {
                Empire empire = playerController.Empire as Empire;
                IColonizedStarSystemRepositoryService colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
                NodePosition nodePosition = galaxyNode.Node.NodePosition;
                if (colonizedStarSystemRepository.GetValue(empire, nodePosition) != null)
                {
                    RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemManagement), galaxyNode);
                    return;
                }
            }
        }

        if (!RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_SystemDiscovery), galaxyNode))
        {
            SelectNode(galaxyNode);
        }
    }

    /// <summary>
    /// Gets the position of the local empire's first colonized star system, or of its mothership or strongest fleet.
    /// </summary>
    public static Vector3 GetLocalEmpireMainSystemPosition()
    {
        // Returns Vector3.zero when there is no repository, or when the empire has neither a
        // colonized system nor a fleet.
        IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();

        if (playerControllerRepository == null)
        {
            return Vector3.zero;
        }

        DepartmentOfTheInterior departmentOfTheInterior = playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>();
        // The first colonized system in the list wins over every fleet.
        if (departmentOfTheInterior != null && departmentOfTheInterior.ColonizedStarSystems.Count > 0)
        {
            return departmentOfTheInterior.ColonizedStarSystems[0].Node.GalaxyPosition;
        }

        DepartmentOfDefense departmentOfDefense = playerControllerRepository.ActivePlayerController.Empire.GetAgency<DepartmentOfDefense>();
        if (departmentOfDefense != null && departmentOfDefense.Fleets.Count > 0)
        {
            // The starting value is very low, so the first fleet checked always replaces it.
            float commandPointsMax = -2.1474836E+09f;
            Fleet moreCommandBattleFleet = null;
            for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
            {
                Fleet fleet = departmentOfDefense.Fleets[i];
                // A fleet holding the mothership is returned at once, even when a stronger fleet
                // came earlier. For fleets A (10 points), then B (mothership, 5 points), B's
                // position is returned. Because the comparison is strict, fleets with equal points
                // keep the earlier one.
                if (Mothership.FleetContainsMothership(fleet))
                {
                    return fleet.Position.GalaxyPosition;
                }
                if (fleet.CommandPoints > commandPointsMax)
                {
                    commandPointsMax = fleet.CommandPoints;
                    moreCommandBattleFleet = fleet;
                }
            }
            if (moreCommandBattleFleet != null)
            {
                return moreCommandBattleFleet.Position.GalaxyPosition;
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// If the planet destruction level refuses the planet and ship, the view only zooms in on the
    /// planet's star system.
    /// </summary>
    public void PlayPlanetDestruction(GalaxyPlanet planet, Ship destroyerShip)
    {
        if (RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_PlanetDestruction), planet, destroyerShip) == false)
        {
            GalaxyNode node = planet.GalaxyStarSystem;
            this.SelectNode(node);
        }
    }

    /// <summary>
    /// Resolves a game node to its GalaxyNode by GUID; an unmapped GUID is ignored.
    /// </summary>
    public void ZoomInOnNode(GameNode node)
    {
        IGalaxyEntityFactoryService galaxyEntityMappingService = Services.GetService<IGalaxyEntityFactoryService>();
        View.AssertNotNull(galaxyEntityMappingService);

        GameObject instanceGameObject = null;
        if (galaxyEntityMappingService.TryGetValue(node.GUID, out instanceGameObject))
        {
            this.ZoomInOnNode(instanceGameObject.GetComponent<GalaxyNode>());
        }
    }

    /// <summary>
    /// Will trigger a zoom into this star system.
    /// </summary>
    /// <param name="galaxyNode"></param>
    public void ZoomInOnNode(GalaxyNode galaxyNode)
    {
        if (galaxyNode == null)
        {
            return;
        }

        // Within the overview level the zoom is handled by that level itself. From any other
        // level, an overview request is queued with false and the node as parameters, and the
        // result is ignored.
        if (GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview)
        {
            GalaxyViewLevel_GalaxyOverview galaxyViewLevelOverview = (GalaxyViewLevel_GalaxyOverview)GalaxyViewLevelCurrent;
            galaxyViewLevelOverview.ZoomInOnNode(galaxyNode);
        }
        else
        {
            this.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), false, galaxyNode);
        }
    }

    /// <summary>
    /// Sets the focused galaxy entity.
    /// </summary>
    /// <param name="galaxyEntity"></param>
    /// 
    public void SetFocusedGalaxyEntity(IGalaxyEntityWithFocus galaxyEntity)
    {
        // Skipping the same entity also avoids replaying the focus sound.
        if (this.focusedGalaxyEntity == galaxyEntity)
        {
            return;
        }

        this.focusedGalaxyEntity = galaxyEntity;

        var node = this.focusedGalaxyEntity as GalaxyNode;
        if (node != null)
        {
            Gui.GuiGameWindowService.FocusedGameNode = node.Node;
            // The sound plays only when the new focus is a galaxy node; any other entity clears
            // the GUI's focused node.
            Gui.PlaySound(0xDA03BF5E);
        }
        else
        {
            Gui.GuiGameWindowService.FocusedGameNode = null;
        }
    }

    #endregion

    #region Fields holding the techniques

    /// <summary>
    /// Prefabs searched by GalaxyViewTechnique.Name when a technique is reloaded.
    /// </summary>
    public GameObject[] GalaxyViewTechniques;

    private GalaxyViewTechnique currentGalaxyViewTechnique;

    public event System.EventHandler<GalaxyViewTechniqueChangeEventArgs> GalaxyViewTechniqueChange;

    /// <summary>
    /// Technique loaded on every Focus(true).
    /// </summary>
    public string DefaultGalaxyViewTechniqueName = "Default";

    #endregion

    #region Request of galaxy level change

    /// <summary>
    /// True means only that the request was queued, not that the level is active: the level must be
    /// registered by its exact type and accept the parameters. GalaxyViewLevelsByType is assigned
    /// in InitAvailableGalaxyViewLevelsAsync, so it is null before Start has run that.
    /// </summary>
    public bool RequestGalaxyViewLevelChange(System.Type viewType, params object[] parameters)
    {
        GalaxyViewLevel galaxyViewLevel = null;
        if (this.GalaxyViewLevelsByType.TryGetValue(viewType, out galaxyViewLevel) && galaxyViewLevel.CanBeActivated(parameters))
        {
            GalaxyViewLevelRequest request = new GalaxyViewLevelRequest()
            {
                RequestedGalaxyViewLevel = galaxyViewLevel,
                Parameters = parameters
            };

            this.pendingGalaxyViewLevelRequests.Enqueue(request);

            return true;
        }

        return false;
    }

    #endregion

    #region Galaxy level view

    protected IEnumerator InitAvailableGalaxyViewLevelsAsync()
    {
        // The argument true includes inactive children, so disabled levels are registered too.
        GalaxyViewLevel[] viewLevels = this.GetComponentsInChildren<GalaxyViewLevel>(true);

        this.GalaxyViewLevelsByType = new Dictionary<System.Type, GalaxyViewLevel>();
        if (viewLevels != null)
        {
            for (int i = 0; i < viewLevels.Length; i++)
            {
                var viewType = viewLevels[i].GetType();
                // When two components share a type, the first one found is kept and the others are
                // only warned about.
                if (this.GalaxyViewLevelsByType.ContainsKey(viewType))
                {
                    Diagnostics.LogWarning("The galaxy view level type '{0}' is already referenced in the galaxy view. Operation ignored", viewType);
                    continue;
                }

                this.GalaxyViewLevelsByType.Add(viewType, viewLevels[i]);
                // Each registered level is deactivated at startup, one after another.
                yield return viewLevels[i].ActivateAsync(false);
            }
        }

        // Transitions are gathered after the levels, also including inactive children.
        this.GalaxyViewLevelTransitions = this.GetComponentsInChildren<GalaxyViewLevelTransition>(true);
    }

    /// <summary>
    /// Activates the specified GalaxyViewLevel.
    /// </summary>
    private IEnumerator ActivateGalaxyViewLevelAsync(GalaxyViewLevel viewLevel, params object[] parameters)
    {
        // On a switch, the old level is deactivated before the new one becomes current. Choosing
        // the level that is already current reactivates it and then runs the full activation again
        // with the new parameters.
        if (this.GalaxyViewLevelCurrent != viewLevel)
        {
            if (this.GalaxyViewLevelCurrent != null)
            {
                yield return this.GalaxyViewLevelCurrent.ActivateAsync(false);
            }

            this.GalaxyViewLevelCurrent = viewLevel;
            yield return this.PerformActivateGalaxyViewLevelAsync(this.GalaxyViewLevelCurrent, parameters);
        }
        else if (this.GalaxyViewLevelCurrent != null)
        {
            yield return this.GalaxyViewLevelCurrent.ReactivateAsync(parameters);
            yield return this.PerformActivateGalaxyViewLevelAsync(this.GalaxyViewLevelCurrent, parameters);
        }

        // The level that ends up current always receives focus last.
        this.GalaxyViewLevelCurrent.Focus(true);
    }

    private IEnumerator PerformActivateGalaxyViewLevelAsync(GalaxyViewLevel viewLevel, params object[] parameters)
    {
        if (viewLevel == null)
        {
            yield break;
        }

        // The level is activated before the camera reads its initial transform, so that transform
        // can depend on the activation parameters.
        yield return viewLevel.ActivateAsync(true, parameters);

        ICameraService cameraService = Services.GetService<ICameraService>();
        var cameraCurrent = cameraService.Camera;
        var cameraTransformCurrent = cameraCurrent.transform;

        Vector3 cameraPositionWanted;
        Quaternion cameraRotationWanted;
        float cameraFieldOfViewWanted;

        viewLevel.GetCameraInitialTransformation(cameraCurrent, out cameraPositionWanted, out cameraRotationWanted, out cameraFieldOfViewWanted);
        cameraTransformCurrent.position = cameraPositionWanted;
        cameraTransformCurrent.rotation = cameraRotationWanted;
        cameraCurrent.fieldOfView = cameraFieldOfViewWanted;

        viewLevel.ApplyLayer();

        viewLevel.ShowRelatedScreen(0.0f);
    }

    /// <summary>
    /// Matches a transition only on exact source (the current level) and target; null makes the
    /// caller activate the level directly.
    /// </summary>
    private GalaxyViewLevelTransition FindGalaxyViewLevelTransition(GalaxyViewLevel target)
    {
        for (int i = 0; i < this.GalaxyViewLevelTransitions.Length; i++)
        {
            GalaxyViewLevelTransition galaxyViewLevelTransition = this.GalaxyViewLevelTransitions[i];
            if (galaxyViewLevelTransition.Source == this.GalaxyViewLevelCurrent && galaxyViewLevelTransition.Target == target)
            {
                return galaxyViewLevelTransition;
            }
        }
        return null;
    }

    private IEnumerator UpdatePendingGalaxyViewLevelRequestsAsync()
    {
        // The loop never ends. It handles at most one request per pass and yields a frame after
        // each pass.
        while (true)
        {
            // While a transition plays, requests stay queued.
            if (this.pendingGalaxyViewLevelRequests.Count > 0 && this.CanChangeGalaxyView)
            {
                GalaxyViewLevelRequest nextRequest = this.pendingGalaxyViewLevelRequests.Dequeue();
                GalaxyViewLevelTransition transition = this.FindGalaxyViewLevelTransition(nextRequest.RequestedGalaxyViewLevel);
                if (transition != null)
                {
                    // Set before BeginTransitionAsync so that CanChangeGalaxyView blocks further
                    // requests and the end handler can recognise this transition.
                    this.GalaxyViewLevelTransitionCurrent = transition;
                    transition.TransitionEnded += this.GalaxyViewLevelTransition_TransitionEnded;

                    // GalaxyViewLevelCurrent is not changed here; only the TransitionEnded handler
                    // sets it.
                    yield return transition.BeginTransitionAsync(nextRequest.Parameters);
                    transition.PostBeginTransition();
                }
                else
                {
                    yield return this.ActivateGalaxyViewLevelAsync(nextRequest.RequestedGalaxyViewLevel, nextRequest.Parameters);
                }
            }

            yield return null;
        }
    }

    private void GalaxyViewLevelTransition_TransitionEnded(object sender, System.EventArgs args)
    {
        GalaxyViewLevelTransition galaxyViewLevelTransition = sender as GalaxyViewLevelTransition;
        // An end event from any transition other than the current one is ignored.
        if (galaxyViewLevelTransition != null && galaxyViewLevelTransition == this.GalaxyViewLevelTransitionCurrent)
        {
            galaxyViewLevelTransition.TransitionEnded -= this.GalaxyViewLevelTransition_TransitionEnded;
            // The target becomes current without going through ActivateGalaxyViewLevelAsync.
            this.GalaxyViewLevelCurrent = galaxyViewLevelTransition.Target;
            this.GalaxyViewLevelTransitionCurrent = null;
        }
    }

    /// <summary>
    /// True when the galaxy has been loaded.
    /// </summary>
    private bool loaded;

    /// <summary>
    /// True once a technique, the galaxy prefab and the levels' focus call have all completed; it
    /// becomes false as soon as a release starts.
    /// </summary>
    public bool Loaded { get { return this.loaded; } }

    #endregion

    #region Recalling properties associated with the current lensview

    /// <summary>
    /// Returns StaticString.Empty while no technique is loaded.
    /// </summary>
    public Cyrotor.StaticString CurrentGalaxyViewTechniqueName
    {
        get
        {
            if (this.currentGalaxyViewTechnique == null)
            {
                return Cyrotor.StaticString.Empty;
            }
            return this.currentGalaxyViewTechnique.Name;
        }
    }

    public GalaxyViewTechnique CurrentGalaxyViewTechnique
    {
        get
        {
            return this.currentGalaxyViewTechnique;
        }
        private set
        {
            this.currentGalaxyViewTechnique = null;
        }
    }

    #endregion

    #region Coroutines

    public override IEnumerator ActivateAsync(bool active, params object[] parameters)
    {
        yield return base.ActivateAsync(active, parameters);
        if (active)
        {
            // The parameters false and the main system position go to the default level's
            // activation.
            yield return this.ActivateGalaxyViewLevelAsync(DefaultGalaxyViewLevel, false, GetLocalEmpireMainSystemPosition());
        }
    }

    public override IEnumerator ReactivateAsync(params object[] parameters)
    {
        yield return base.ReactivateAsync(parameters);
        yield return this.ActivateGalaxyViewLevelAsync(DefaultGalaxyViewLevel, false, GetLocalEmpireMainSystemPosition());
    }

    public override void Focus(bool focused)
    {
        base.Focus(focused);

        // Every gain of focus reloads the default technique, which first releases the current one.
        if (focused)
        {
            this.ReloadCurrentGalaxyViewTechnique(DefaultGalaxyViewTechniqueName);
        }
    }

    public void ReloadCurrentGalaxyViewTechnique(Cyrotor.StaticString name)
    {
        // Only the first prefab whose technique name matches is loaded; if none matches, nothing
        // changes. Errors in that coroutine go to
        // ReloadCurrentWorldViewTechnique_ExceptionCallback.
        for (int i = 0; i < this.GalaxyViewTechniques.Length; i++)
        {
            GalaxyViewTechnique galaxyViewTechnique = this.GalaxyViewTechniques[i].GetComponent<GalaxyViewTechnique>();
            if (galaxyViewTechnique != null && galaxyViewTechnique.Name == name)
            {
                Cyrotor.Unity.UnityCoroutine.StartCoroutine(this.coroutineHolder, this.ReloadCurrentGalaxyViewTechnique(this.GalaxyViewTechniques[i]), new EventHandler<CoroutineExceptionEventArgs>(this.ReloadCurrentWorldViewTechnique_ExceptionCallback));
                break;
            }
        }
    }

    protected override IEnumerator LoadGame(IGame game)
    {
        yield return base.LoadGame(game);

        // Each level is reset after the base class has loaded the game.
        foreach (KeyValuePair<System.Type, GalaxyViewLevel> kvp in this.GalaxyViewLevelsByType)
        {
            kvp.Value.Reset();
        }
    }

    protected override IEnumerator Load()
    {
        // Levels load one after another, before the base class loads.
        foreach (KeyValuePair<System.Type, GalaxyViewLevel> kvp in this.GalaxyViewLevelsByType)
        {
            yield return kvp.Value.Load(this);
        }

        yield return base.Load();
    }

    protected override IEnumerator Start()
    {
        // The level dictionary must exist before base.Start, because later loading iterates it.
        yield return this.coroutineHolder.StartCoroutine(this.InitAvailableGalaxyViewLevelsAsync());
        yield return this.coroutineHolder.StartCoroutine(base.Start());
    }

    protected virtual void OnEnable()
    {
        // Starts the level-request loop on coroutineHolder.
        this.coroutineHolder.StartCoroutine(this.UpdatePendingGalaxyViewLevelRequestsAsync());
    }

    /// <summary>
    /// Called by Unity3D when the application is closed.
    /// </summary>
    protected void OnApplicationQuit()
    {
        // Makes UnloadGame skip its teardown while the application is quitting.
        onApplicationQuitCalled = true;
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The technique is released only if a load had completed.
        if (this.loaded)
        {
            this.ReleaseCurrentWorldViewTechnique();
        }
    }

    protected override void UnloadGame(IGame game)
    {
        if (this.onApplicationQuitCalled)
        {
            return;
        }

        // A running transition is interrupted before the technique and levels are torn down.
        if (this.GalaxyViewLevelTransitionCurrent != null)
        {
            this.GalaxyViewLevelTransitionCurrent.InterruptTransition();
        }

        Diagnostics.Log("Unloading game; destroying the world view technique...");
        this.ReleaseCurrentWorldViewTechnique();

        Diagnostics.Log("Unloading game; destroying all...");
        foreach (KeyValuePair<System.Type, GalaxyViewLevel> kvp in this.GalaxyViewLevelsByType)
        {
            kvp.Value.Unload();
        }

        base.UnloadGame(game);
    }

    private void OnFocus()
    {
        foreach (KeyValuePair<System.Type, GalaxyViewLevel> kvp in this.GalaxyViewLevelsByType)
        {
            kvp.Value.OnGalaxyViewFocus(this);
        }
    }

    /// <summary>
    /// Order: release the old technique, instantiate the new one under this view, ignite it, and
    /// load it only if it reports initialized. Then come the galaxy prefab and the levels' focus
    /// call, and loaded is set last. If the technique fails to initialize, its object is destroyed
    /// and the exception goes to the coroutine's error callback.
    /// </summary>
    private IEnumerator ReloadCurrentGalaxyViewTechnique(GameObject worldViewTechniquePrefab)
    {
        if (worldViewTechniquePrefab == null)
        {
            throw new System.ArgumentNullException("worldViewTechniquePrefab");
        }

        this.ReleaseCurrentWorldViewTechnique();

        GameObject currentWorldViewTechniqueObject = GameObject.Instantiate(worldViewTechniquePrefab);
        currentWorldViewTechniqueObject.transform.parent = this.gameObject.transform;

        GalaxyViewTechnique technique = currentWorldViewTechniqueObject.GetComponent<GalaxyViewTechnique>();

        Diagnostics.Log("Initializing the render view technique...");
        yield return technique.Ignite();

        if (technique.HasBeenInitialized)
        {
            this.currentGalaxyViewTechnique = technique;

            Diagnostics.Log("Loading the render view technique...");
            yield return this.currentGalaxyViewTechnique.Load();

            this.OnGalaxyViewTechniqueChanged(new GalaxyViewTechniqueChangeEventArgs(GalaxyViewTechniqueChangeAction.Loaded, this.currentGalaxyViewTechnique));
        }
        else
        {
            GameObject.DestroyImmediate(currentWorldViewTechniqueObject);
            throw new System.InvalidOperationException("The technique initialization has failed but no exception have been raised.");
        }

        this.LoadGalaxyPrefab();

        this.OnFocus();
        this.loaded = true;
    }

    private void ReleaseCurrentWorldViewTechnique()
    {
        if (this.currentGalaxyViewTechnique == null)
        {
            return;
        }

        Diagnostics.Log("Releasing the current world view technique...");

        // Cleared first so Loaded is false while the teardown below runs.
        this.loaded = false;

        // Listeners get Releasing while the technique still exists, then Released with a null
        // technique after it and the galaxy prefab are gone.
        this.OnGalaxyViewTechniqueChanged(new GalaxyViewTechniqueChangeEventArgs(GalaxyViewTechniqueChangeAction.Releasing, this.currentGalaxyViewTechnique));
        this.currentGalaxyViewTechnique.UnloadAncillaries();
        this.currentGalaxyViewTechnique.Unload();
        this.currentGalaxyViewTechnique.Release();
        GameObject.DestroyImmediate(this.currentGalaxyViewTechnique.gameObject);
        this.currentGalaxyViewTechnique = null;
        this.UnloadGalaxyPrefabIFN();
        this.OnGalaxyViewTechniqueChanged(new GalaxyViewTechniqueChangeEventArgs(GalaxyViewTechniqueChangeAction.Released, null));
    }

    private void ReloadCurrentWorldViewTechnique_ExceptionCallback(object sender, CoroutineExceptionEventArgs e)
    {
        // A failed technique load is logged and the runtime state machine is asked to move to
        // RuntimeState_OutGame.
        Diagnostics.LogError("An error has occurred while loading the new technique. {0}\n{1}\n", e.Exception.Message, e.Exception.StackTrace);

        Cyrotor.Unity.Runtime.IRuntimeService runtimeService = Services.GetService<Cyrotor.Unity.Runtime.IRuntimeService>();
        runtimeService.Runtime.FiniteStateMachine.PostStateChange(typeof(RuntimeState_OutGame));
    }

    private void LoadGalaxyPrefab()
    {
        // Both the shape and size settings must exist, or an exception is thrown. Their values are
        // registered as Shape and Size for instantiating the ClassGalaxy entity.
        IDatabase<GameSettingDefinition> gameSettingDefinitionDatabase = Databases.GetDatabase<GameSettingDefinition>(false);

        IGameSettingService gameSettingService = Services.GetService<IGameSettingService>();

        GameSettingDefinition galaxyShape = null;
        if (!gameSettingDefinitionDatabase.TryGetValue(GameSettingsConstants.GalaxyShape, out galaxyShape))
        {
            throw new Cyrotor.Diagnostics.Exception("The galaxy setting {0} could not be found", GameSettingsConstants.GalaxyShape);
        }
        string galaxyShapeValue = gameSettingService.GetSettingValue(galaxyShape, true);

        GameSettingDefinition galaxySize = null;
        if (!gameSettingDefinitionDatabase.TryGetValue(GameSettingsConstants.GalaxySize, out galaxySize))
        {
            throw new Cyrotor.Diagnostics.Exception("The galaxy setting {0} could not be found", GameSettingsConstants.GalaxySize);
        }
        string galaxySizeValue = gameSettingService.GetSettingValue(galaxySize, true);

        IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(galaxyEntityMappingService);

        InterpreterContext interpreterContext = new InterpreterContext();
        interpreterContext.Register("Shape", galaxyShapeValue);
        interpreterContext.Register("Size", galaxySizeValue);

        this.galaxyGameObject = galaxyEntityMappingService.Instantiate("ClassGalaxy", null, interpreterContext);
        View.AssertNotNull(this.galaxyGameObject);
        // The galaxy object is placed at this view's local origin with no rotation, and scaled by
        // the game galaxy's Scale.
        this.galaxyGameObject.transform.parent = this.transform;
        this.galaxyGameObject.transform.localPosition = Vector3.zero;
        this.galaxyGameObject.transform.localRotation = Quaternion.identity;

        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        this.galaxyGameObject.transform.localScale = game.Galaxy.Scale;
    }

    private void UnloadGalaxyPrefabIFN()
    {
        GameObject.DestroyImmediate(this.galaxyGameObject);
        this.galaxyGameObject = null;
    }

    private void OnGalaxyViewTechniqueChanged(GalaxyViewTechniqueChangeEventArgs e)
    {
        // The event is raised only when it has subscribers.
        if (this.GalaxyViewTechniqueChange != null)
        {
            this.GalaxyViewTechniqueChange(this, e);
        }
    }

    #endregion


}
