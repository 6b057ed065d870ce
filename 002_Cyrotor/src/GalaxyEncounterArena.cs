/*
 * Builds and tears down the visual side of one encounter arena. Ignite is a coroutine: it binds
 * the simulation arena, hands rendering from the camera service's camera to the arena cameras,
 * creates a background and initialises it from the arena's orbit, waits for the child technique
 * loader to finish, and then spawns one effect-area view for each EncounterEffectArea among the
 * arena's additional entities. Release reverses those steps in the same areas: it restores the
 * service camera, releases and destroys the background, and releases and destroys every spawned
 * effect area. Awake caches the two camera controllers found among the children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class GalaxyEncounterArena : GalaxyEncounterEntity
{
    /// <summary>
    /// Simulation arena bound by Ignite and cleared by Release, so EncounterEntity reads null after
    /// Release.
    /// </summary>
    private EncounterArena encounterArena;

    [SerializeField]
    private Transform cameraAnchor;

    [SerializeField]
    private Camera[] arenaCameras;

    [SerializeField]
    private GameObject arenaBackgroundPrefab;

    private GameObject arenaBackgroundGameObject;
    private GalaxyEncounterArenaBackgroundController arenaBackgroundController;
    private EncounterFreeCameraController cameraFPSController;
    private EncounterCameraOverviewController cameraOverviewController;
    /// <summary>
    /// Effect-area views created by Ignite and owned here; Release releases and destroys each one,
    /// then empties the list.
    /// </summary>
    private List<GalaxyEncounterEntity> additionalEntities = new List<GalaxyEncounterEntity>();

    public override EncounterEntity EncounterEntity => encounterArena;

    public Transform CameraAnchor => cameraAnchor;

    public Camera[] ArenaCameras => arenaCameras;

    public EncounterFreeCameraController CameraFPSController => cameraFPSController;

    public EncounterCameraOverviewController CameraOverviewController => cameraOverviewController;

    /// <summary>
    /// Runs as a coroutine, so nothing after the loader wait or an effect-area Ignite happens until
    /// the caller keeps iterating it.
    /// </summary>
    public IEnumerator Ignite(EncounterArena encounterArena, IGalaxyEncounterEntityRepository entityRepository)
    {
        this.encounterArena = encounterArena;
        // The swap happens only when the arena has cameras and a camera service exists; otherwise
        // the service camera keeps rendering.
        if (ArenaCameras != null && ArenaCameras.Length > 0)
        {
            ICameraService cameraService = Services.GetService<ICameraService>();
            if (cameraService != null)
            {
                Camera camera = cameraService.Camera;
                camera.enabled = false;
                for (int i = 0; i < ArenaCameras.Length; i++)
                {
                    ArenaCameras[i].enabled = true;
                }
            }
        }

        IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        // Fallback path: with no mapping service or no arena, the serialized prefab is used, and
        // if that is also null no background is created and the setup block below is skipped.
        if (galaxyEntityMappingService == null || this.encounterArena == null)
        {
            if (arenaBackgroundPrefab != null)
            {
                arenaBackgroundGameObject = UnityEngine.Object.Instantiate(arenaBackgroundPrefab);
            }
        }
        else
        {
            InterpreterContext interpreterContext = null;
            // The context stays null when the orbit or its prerequisite context is missing, and is
            // passed to Instantiate as null.
            if (this.encounterArena.Orbit != null && this.encounterArena.Orbit.EncounterArenaSelectionPrerequisiteContext != null)
            {
                interpreterContext = this.encounterArena.Orbit.EncounterArenaSelectionPrerequisiteContext.InterpreterContext;
            }

            arenaBackgroundGameObject = galaxyEntityMappingService.Instantiate("EncounterArenaBackground", null, interpreterContext);
        }

        if (arenaBackgroundGameObject != null)
        {
            Transform obj = arenaBackgroundGameObject.transform;
            // Parents the background to the arena with an identity local transform, so it sits at
            // the arena's origin with the arena's orientation and scale.
            obj.parent = base.transform;
            obj.localPosition = Vector3.zero;
            obj.localRotation = Quaternion.identity;
            obj.localScale = Vector3.one;
            arenaBackgroundController = arenaBackgroundGameObject.GetComponent<GalaxyEncounterArenaBackgroundController>();
            // Needs both a controller component and a bound arena; Orbit may still be null, and
            // the background controllers here return early in that case.
            if (arenaBackgroundController != null && this.encounterArena != null)
            {
                arenaBackgroundController.InitBackgroundFromOrbit(this.encounterArena.Orbit);
            }
        }

        GalaxyViewTechniqueLoaderComponent galaxyViewTechniqueLoaderComponent = GetComponentInChildren<GalaxyViewTechniqueLoaderComponent>();
        if (galaxyViewTechniqueLoaderComponent != null)
        {
            // Polls once per frame; if Loaded never turns true, the effect areas below are never
            // created.
            while (!galaxyViewTechniqueLoaderComponent.Loaded)
            {
                yield return null;
            }
        }

        if (encounterArena != null)
        {
            for (int i = 0; i < encounterArena.AdditionalEntities.Count; i++)
            {
                // Only EncounterEffectArea entries get a view; any other additional entity is
                // skipped.
                EncounterEffectArea encounterEffectArea = encounterArena.AdditionalEntities[i] as EncounterEffectArea;
                if (encounterEffectArea != null)
                {
                    GameObject gameObject = new GameObject("EffectArea#" + encounterEffectArea.EncounterEntityGUID);
                    GalaxyEncounterEffectArea galaxyEncounterEffectArea = gameObject.AddComponent<GalaxyEncounterEffectArea>();
                    if (galaxyEncounterEffectArea != null)
                    {
                        // myTransform is cached in the base Awake. Position is set in world space
                        // from the simulation value after parenting.
                        galaxyEncounterEffectArea.transform.parent = myTransform;
                        galaxyEncounterEffectArea.transform.position = encounterEffectArea.Position;
                        // The effect area's Ignite is yielded, so registration and the list add
                        // happen only after it has finished. An exception thrown inside it stops
                        // the rest of this loop.
                        yield return galaxyEncounterEffectArea.Ignite(encounterEffectArea);
                        if (entityRepository != null)
                        {
                            entityRepository.Register(galaxyEncounterEffectArea);
                        }

                        additionalEntities.Add(galaxyEncounterEffectArea);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mirrors Ignite: arena cameras are disabled before the service camera is re-enabled, and only
    /// under the same has-cameras and has-service condition.
    /// </summary>
    public override void Release()
    {
        encounterArena = null;
        if (ArenaCameras != null && ArenaCameras.Length > 0)
        {
            ICameraService cameraService = Services.GetService<ICameraService>();
            if (cameraService != null)
            {
                Camera camera = cameraService.Camera;
                for (int i = 0; i < ArenaCameras.Length; i++)
                {
                    ArenaCameras[i].enabled = false;
                }

                camera.enabled = true;
            }
        }

        if (arenaBackgroundController != null)
        {
            // Releasing the controller first lets its anchors destroy their attached pieces before
            // the background root itself is destroyed.
            arenaBackgroundController.Release();
            arenaBackgroundController = null;
        }

        // DestroyImmediate removes the background now rather than at the end of the frame.
        UnityEngine.Object.DestroyImmediate(arenaBackgroundGameObject);
        arenaBackgroundGameObject = null;
        for (int i = 0; i < additionalEntities.Count; i++)
        {
            // Each view is released before its GameObject is destroyed. Clearing afterwards means
            // a later Ignite starts with an empty list.
            additionalEntities[i].Release();
            UnityEngine.Object.DestroyImmediate(additionalEntities[i].gameObject);
        }

        additionalEntities.Clear();
    }

    protected override void Awake()
    {
        // base.Awake runs first so myTransform is cached before Ignite uses it. Either controller
        // is null when no such child exists.
        base.Awake();
        cameraFPSController = GetComponentInChildren<EncounterFreeCameraController>();
        cameraOverviewController = GetComponentInChildren<EncounterCameraOverviewController>();
    }
}
