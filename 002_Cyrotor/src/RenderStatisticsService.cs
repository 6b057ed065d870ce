/*
 * Estimates, before the galaxy camera culls each frame, what share of the on-screen star-system
 * nodes are unexplored, neutral or colonized by each empire. Load subscribes OnPreCullHook on the
 * galaxy context's CameraPreRenderHookHandler, takes weak references to the repositories and sizes
 * the per-empire array from the game's empire count; Unload undoes all of this. The hook counts
 * on-screen nodes up to systemCountThreshold and divides each tally by the number counted, so
 * every output is a fraction from 0 to 1.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RenderStatisticsService : GalaxyViewTechniqueAncillary, IRenderStatisticsService, IService
{
    /// <summary>
    /// Kept so that Unload unsubscribes from the same handler instance it subscribed to.
    /// </summary>
    private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

    // Outputs
    public float[] ScreenOccupationPercentByEmpireIndex { get; private set; }
    /// <summary>
    /// Despite the name, holds a fraction; for example, 5 unexplored out of 20 counted nodes gives
    /// 0.25.
    /// </summary>
    public float UnexploredScreenOccupationPercent { get; private set; }
    public float NeutralScreenOccupationPercent { get; private set; }

    // Services
    private WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepositoryService;
    private WeakReference<IPlayerControllerRepositoryService> playerControllerRepositoryService;

    // MonoBehaviour
    [SerializeField]
    private int systemCountThreshold = 20;

    public bool IsLoaded
    {
        get;
        private set;
    }

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        // Registered after the base bindings, under the interface that consumers look up.
        serviceContainer.AddService<IRenderStatisticsService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);

        serviceContainer.RemoveService<IRenderStatisticsService>();
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)RendererContextIndex.Galaxy);
        if (cameraPreRenderHookHandler != null)
        {
            cameraPreRenderHookHandler.OnPreCullHook += this.OnPreCullHook;
            cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
        }

        this.colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
        this.playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();

        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game game = gameService.Game as Game;

        // Indexed by Empire.Index in the hook, and recreated on every Load.
        this.ScreenOccupationPercentByEmpireIndex = new float[game.Empires.Length];

        this.IsLoaded = true;
    }

    public override void Unload()
    {
        base.Unload();

        this.IsLoaded = false;

        if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
        {
            this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= this.OnPreCullHook;
        }
        this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;

        this.colonizedStarSystemRepositoryService = null;
        this.playerControllerRepositoryService = null;
        this.ScreenOccupationPercentByEmpireIndex = null;
    }

    private void OnPreCullHook(Camera camera)
    {
        // Skips the update while the repository reference is missing or no longer alive, leaving
        // the previous values in place.
        if (this.colonizedStarSystemRepositoryService == null || this.colonizedStarSystemRepositoryService.Target == null)
        {
            return;
        }

        using (Cyrotor.Unity.Debug.UnityProfilerSample profile = new Cyrotor.Unity.Debug.UnityProfilerSample("RenderStatisticsService"))
        {
            View.AssertNotNull(playerControllerRepositoryService);
            View.AssertNotNull(playerControllerRepositoryService.Target);
            MajorEmpire localEmpire = playerControllerRepositoryService.Target.ActivePlayerController.Empire as MajorEmpire;
            View.AssertNotNull(localEmpire);

            // All tallies reset on each call, so the outputs reflect only the latest camera that
            // culled.
            this.UnexploredScreenOccupationPercent = 0;
            this.NeutralScreenOccupationPercent = 0;
            for (int i = 0, length = ScreenOccupationPercentByEmpireIndex.Length; i < length; i++)
            {
                ScreenOccupationPercentByEmpireIndex[i] = 0;
            }

            float totalGameNodesScreenOccupation = 0;

            IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            Galaxy galaxy = (gameService.Game as Game).Galaxy;
            GameNode[] gameNodes = galaxy.GameNodes;

            for (int i = 0, length = (gameNodes == null) ? 0 : gameNodes.Length; i < length; i++)
            {
                GameNode gameNode = gameNodes[i];

                Vector3 viewportPoint = camera.WorldToViewportPoint(gameNode.GalaxyPosition);
                // Nodes whose viewport x or y falls outside 0 to 1 are off screen and are not
                // counted.
                if (viewportPoint.x < 0 || viewportPoint.x > 1 || viewportPoint.y < 0 || viewportPoint.y > 1)
                {
                    continue;
                }

                // Checked after the viewport test, so counting stops at the first
                // systemCountThreshold on-screen nodes in GameNodes order, 20 by default.
                if (totalGameNodesScreenOccupation >= this.systemCountThreshold)
                {
                    break;
                }

                totalGameNodesScreenOccupation++;

                // Any node not fully visible to the local player's empire counts as unexplored and
                // is not checked for owners.
                if (gameNode.Visibility[localEmpire] != EntityVisibility.Layer.Visible)
                {
                    this.UnexploredScreenOccupationPercent++;
                    continue;
                }

                ColonizedStarSystemRepository colonizedStarSystemRepository = this.colonizedStarSystemRepositoryService.Target as ColonizedStarSystemRepository;
                List<ColonizedStarSystem> colonizedStarSystemList = colonizedStarSystemRepository.GetValuesAsAList(gameNode.NodePosition);
                int listLength = colonizedStarSystemList == null ? 0 : colonizedStarSystemList.Count;

                if (listLength > 0)
                {
                    // The first system in the Colony state decides the owner; a node whose systems
                    // are all in other states, or which has none, counts as neutral.
                    ColonizedStarSystem colonizedStarSystem = null;
                    for (int systemIndex = 0; systemIndex < listLength; systemIndex++)
                    {
                        ColonizedStarSystem currentStarSystem = colonizedStarSystemList[systemIndex];
                        if (currentStarSystem.State == StarSystemState.Colony)
                        {
                            colonizedStarSystem = currentStarSystem;
                            break;
                        }
                    }

                    if (colonizedStarSystem != null)
                    {
                        ScreenOccupationPercentByEmpireIndex[colonizedStarSystem.Empire.Index]++;
                    }
                    else
                    {
                        this.NeutralScreenOccupationPercent++;
                    }
                }
                else
                {
                    this.NeutralScreenOccupationPercent++;
                }
            }

            // With no on-screen nodes, every output is set to zero instead of dividing by zero.
            // For example, 20 counted nodes with 5 unexplored, 9 neutral and 6 for one empire give
            // 0.25, 0.45 and 0.3.
            if (totalGameNodesScreenOccupation <= float.Epsilon)
            {
                this.UnexploredScreenOccupationPercent = 0;
                this.NeutralScreenOccupationPercent = 0;
            }
            else
            {
                this.UnexploredScreenOccupationPercent /= totalGameNodesScreenOccupation;
                this.NeutralScreenOccupationPercent /= totalGameNodesScreenOccupation;
            }

            for (int i = 0; i < ScreenOccupationPercentByEmpireIndex.Length; i++)
            {
                if (totalGameNodesScreenOccupation <= float.Epsilon)
                {
                    ScreenOccupationPercentByEmpireIndex[i] = 0;
                }
                else
                {
                    ScreenOccupationPercentByEmpireIndex[i] /= totalGameNodesScreenOccupation;
                }
            }
        }
    }
}
