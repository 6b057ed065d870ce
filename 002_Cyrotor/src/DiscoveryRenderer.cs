/*
 * Builds a short camera sequence around a star system and plays it. A
 * SystemDiscoverySequenceDefinition describes the scene: a sun, planets, and optional ship or
 * academy objects are created under one holder object. Each Setup*StatusForSystem method first
 * calls CommonSetupStatusForSystem, which stores the system and definition, builds the objects
 * through the static Create* helpers, registers their camera targets with a Director and adds one
 * camera shot. The method then copies materials, sizes and anomalies from the live galaxy
 * renderers. Load, reached from Start, must run before any setup because it creates the director
 * and the camera array. After setup, StartPlayingDiscoverySequence lets Update move time forward,
 * drive the cameras and raise the end and focus callbacks, and Reset tears the scene down.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Services = Cyrotor.Unity.Framework.Services;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// Registers itself as IDiscoveryRendererService in Load and removes that registration in Unload or
/// OnDestroy.
/// </summary>
public class DiscoveryRenderer : HxFxBehaviour, IDiscoveryRendererService, IService
{
    /// <summary>
    /// Fetched in Load. If it is missing, the component disables itself. It is used for the view
    /// size, post-processing, back-buffer output and deactivation on Reset.
    /// </summary>
    private IExternalViewRendererService externalViewRendererService;
    /// <summary>
    /// Holds one camera per entry of cameraRendererContextIndices. CommonSetupStatusForSystem fills
    /// it from each context's CameraPreRenderHookHandler, Reset nulls the entries but keeps the
    /// array, and Unload drops the array.
    /// </summary>
    private Camera[] cameras;
    /// <summary>
    /// The default planet prefab is used when a planet destruction sequence is built.
    /// </summary>
    public string DefaultPlanetPrefab = "Prefabs/Game/Environment/Planet/Planet_Discovery";
    /// <summary>
    /// The is the path of the prefab used to butify the planet scan in ground battles.
    /// </summary>
    public string PlanetScanViewFxHolderPrefab = "Prefabs/Game/Environment/Planet/Planet_Discovery_ScanViewFxHolder";
    /// <summary>
    /// Resource path of the academy environment loaded by SetupAcademyDiscoveryStatusForSystem. It
    /// is replaced by one of the two paths below when the academy planet carries the matching
    /// anomaly.
    /// </summary>
    public string AcademyPrefab = "Prefabs/Game/Environment/Academy/Env_AcademyDiscovery";
    public string AcademyRestoredPrefab = "Prefabs/Game/Environment/Academy/Env_AcademyRestoredDiscovery";
    /// <summary>
    /// The destroyed anomaly is checked after the restored one, so a planet with both anomalies
    /// gets this environment.
    /// </summary>
    public string AcademyDestroyedPrefab = "Prefabs/Game/Environment/Academy/Env_AcademyDestroyedDiscovery";

    // The director that play the animations of the cameras depending of the current planet
    // and the context of discovery (destruction, colonized planet scanned in battle...)
    private Director director;

    /// <summary>
    /// Set only by StartPlayingDiscoverySequence and cleared by Reset. Update moves time forward
    /// and reports a focused planet only while it is true.
    /// </summary>
    private bool playing;
    /// <summary>
    /// Chooses what Update does past the end of the timeline: wrap around when true, or hold at the
    /// last frame when false.
    /// </summary>
    private bool looping;
    /// <summary>
    /// Position on the director timeline in seconds. It is advanced in Update and moved forward by
    /// SkipToNextSequenceStep.
    /// </summary>
    private float currentTime;
    /// <summary>
    /// Root of every object the sequence creates: sun, planets, ships, anomalies and the academy
    /// environment all end up under it, so destroying it removes the whole scene.
    /// </summary>
    private GameObject instanciedEnvironmentHolder;
    private Transform sunTransform;
    /// <summary>
    /// Planet objects in build order. They line up with PlanetTransformations, except when academy
    /// sequences skip the academy planet.
    /// </summary>
    private Transform[] sequencePlanetTransforms;
    /// <summary>
    /// Stays null unless a ship prefab (or, for the academy, the target object) is passed to the
    /// build.
    /// </summary>
    private Transform[] sequenceShipTransforms;
    /// <summary>
    /// Copy of the star system's planet array taken in CommonSetupStatusForSystem. The academy
    /// setup then rewrites it with the academy planet at index 0.
    /// </summary>
    private AbstractGalaxyPlanet[] sequencePlanets;
    /// <summary>
    /// Only the holder created for the last sequence planet is kept here. DiscoveryEvent with index
    /// 2 activates it.
    /// </summary>
    private GameObject planetScanViewFxHolder;
    /// <summary>
    /// Counts every setup that reaches shot selection and is used modulo the shot count to rotate
    /// shots. With 3 shot definitions and a counter of 4, shot 1 is used.
    /// </summary>
    private int discoverySequenceCounter;

    /// <summary>
    /// Shared by all instances. CreateSelectedSequenceSunFromMapping clears it before registering
    /// the star system type.
    /// </summary>
    private static InterpreterContext interpreterContext = new InterpreterContext();
    /// <summary>
    /// Shared scratch list for anomaly names. It is cleared before each planet fills it, so names
    /// from the previous planet do not carry over.
    /// </summary>
    private static List<StaticString> planetAnomalyDescriptorNames = new List<StaticString>();
    
    public AbstractGalaxyPlanet[] SequencePlanets { get { return this.sequencePlanets; } }

    #region Service Callbacks

    /// <summary>
    /// The length of this array sets the number of cameras. Each entry is also the key used to look
    /// up that context's camera hook and planetoid renderer service.
    /// </summary>
    [SerializeField]
    private RendererContextIndex[] cameraRendererContextIndices = new RendererContextIndex[2] { RendererContextIndex.Battle, RendererContextIndex.BattleBackground};

    /// <summary>
    /// Raised from Update on each frame where time is past the director's duration. A handler may
    /// call Reset, which Update notices because sequenceDefinition becomes null.
    /// </summary>
    public DiscoveryRendererServiceOnSequenceEnd OnSequenceEnd { get; set; }
    /// <summary>
    /// Raised from Update with the previous and new focused planet index, where -1 means no planet.
    /// </summary>
    public DiscoveryRendererServiceOnFocusedPlanetIndexChange OnFocusedPlanetIndexChange { get; set; }
    /// <summary>
    /// Called by DiscoveryEvent with the event index and its parameter.
    /// </summary>
    public DiscoveryRendererServiceOnEvent OnEvent { get; set; }

    /// <summary>
    /// The last focus index reported through OnFocusedPlanetIndexChange. -1 means none, and Reset
    /// restores that value.
    /// </summary>
    private int currentFocusedPlanetIndex = -1;
    /// <summary>
    /// Absolute timeline times in seconds of the focus alterations in the chosen shot.
    /// CommonSetupStatusForSystem appends to it, and only Reset clears it.
    /// </summary>
    private List<float> steps = new List<float>();
    /// <summary>
    /// Treated as a stack: Update reports the last element added, so the newest focus wins until it
    /// is removed.
    /// </summary>
    private List<int> focusedPlanetIndex = new List<int>();

    /// <summary>
    /// Load sets loadCalled before it can bail out. A load that fails to find the view service is
    /// therefore not tried again by later calls.
    /// </summary>
    public void LoadIFN()
    {
        if (this.loadCalled == false)
        {
            this.Load();
        }
    }

    /// <summary>
    /// Unloads only after a load that completed. A failed load leaves loaded false, so it is
    /// skipped.
    /// </summary>
    public void UnloadIFN()
    {
        if (this.loaded)
        {
            this.Unload();
        }
    }

    /// <summary>
    /// Used for a normal system discovery. Sequence planet i takes its material, anomaly strength,
    /// population ratio, size and anomaly objects from system planet i. This needs at least as many
    /// system planets as sequence planet transforms.
    /// </summary>
    public void SetupDiscoveryStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition)
    {
        this.CommonSetupStatusForSystem(starSystem, sequenceDefinition);
        // CommonSetupStatusForSystem nulls the definition when it has no camera shots; in that
        // case nothing is built and nothing is copied.
        if (this.sequenceDefinition == null)
        {
            return;
        }
        // Copies the live planet's look onto the sequence planet at the same index. It is skipped
        // when either side has no PlanetoidRenderer.
        for (int iPlanet = 0; iPlanet < this.sequencePlanetTransforms.Length; iPlanet++)
        {
            PlanetoidRenderer planetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            PlanetoidRenderer sourcePlanetoidRenderer = starSystem.Planets[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            if (sourcePlanetoidRenderer != null && planetoidRenderer != null)
            {
                planetoidRenderer.Material = sourcePlanetoidRenderer.Material;
                planetoidRenderer.AnomalyStrength = sourcePlanetoidRenderer.AnomalyStrength;
                planetoidRenderer.PopulationRatio = sourcePlanetoidRenderer.PopulationRatio;
            }
        }
        // The size table gives a scale, not a renderer radius. Radius becomes 1 and the transform
        // is scaled: a Radius of 2.5 gives localScale (2.5, 2.5, 2.5). If no size matches, the
        // scale from creation stays.
        for (int iPlanet = 0; iPlanet < this.sequencePlanetTransforms.Length; iPlanet++)
        {
            PlanetoidRenderer planetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            if (planetoidRenderer)
            {
                StaticString planetSize = starSystem.Planets[iPlanet].Planet.Size;
                for (int iPlanetSize = 0; iPlanetSize < this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes.Count; iPlanetSize++)
                {
                    if (this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes[iPlanetSize].PlanetSize == planetSize)
                    {
                        float radius = this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes[iPlanetSize].Radius;
                        planetoidRenderer.Radius = 1.0f;
                        planetoidRenderer.transform.localScale = new Vector3(radius, radius, radius);
                        break;
                    }
                }
            }
        }

        // Rebuilds the planet's anomaly visuals by asking the entity mapping for a discovery
        // prefab for each anomaly descriptor.
        IGalaxyEntityMappingService entityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        for (int iPlanet = 0; iPlanet < this.sequencePlanetTransforms.Length; iPlanet++)
        {
            PlanetoidRenderer planetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            Planet planet = starSystem.Planets[iPlanet].Planet;
            DiscoveryRenderer.planetAnomalyDescriptorNames.Clear();
            planet.FillDescriptorNameListFromType((StaticString)GalaxyPlanet.PlanetAnomalyDescriptorType, ref DiscoveryRenderer.planetAnomalyDescriptorNames);
            int anomalyDescriptorCount = DiscoveryRenderer.planetAnomalyDescriptorNames.Count;
            if (anomalyDescriptorCount > 0)
            {
                // One context per planet. The planet and the current anomaly name are registered
                // before each prefab lookup, so each lookup can resolve to a different prefab.
                InterpreterContext localInterpreterContext = new InterpreterContext();
                for (int iPlanetAnomaly = 0; iPlanetAnomaly < anomalyDescriptorCount; iPlanetAnomaly++)
                {
                    // Empty descriptor names are skipped without a lookup.
                    if (DiscoveryRenderer.planetAnomalyDescriptorNames[iPlanetAnomaly] == (StaticString)string.Empty)
                    {
                        continue;
                    }
                    localInterpreterContext.Register((StaticString)"Planet", planet.SimulationObject);
                    localInterpreterContext.Register((StaticString)"PlanetAnomaly", DiscoveryRenderer.planetAnomalyDescriptorNames[iPlanetAnomaly]);
                    GameObject planetAnomalyPrefab = entityMappingService.GetPrefab(planet, "ClassPlanet.Anomaly.Discovery", localInterpreterContext);
                    if (planetAnomalyPrefab != null)
                    {
                        GameObject plaentAnomalyGameObject = UnityEngine.Object.Instantiate<GameObject>(planetAnomalyPrefab);
                        plaentAnomalyGameObject.name = entityMappingService.LastInstanciedObjectAssetName;
                        // Parenting to the planetoid renderer makes the anomaly inherit the size
                        // scale set above, so its local scale stays at one.
                        plaentAnomalyGameObject.transform.parent = planetoidRenderer.transform;
                        plaentAnomalyGameObject.transform.localPosition = Vector3.zero;
                        plaentAnomalyGameObject.transform.localScale = Vector3.one;
                        plaentAnomalyGameObject.transform.localRotation = planetAnomalyPrefab.transform.localRotation;
                        // Replaces the asset name set just above, so the object ends up named
                        // after the anomaly descriptor.
                        plaentAnomalyGameObject.name = DiscoveryRenderer.planetAnomalyDescriptorNames[iPlanetAnomaly];
                        PlanetoidRenderer[] planetoidRenderers = plaentAnomalyGameObject.GetComponentsInChildren<PlanetoidRenderer>();
                        // Gives every planetoid renderer inside the anomaly the sequence sun, so
                        // it is lit from the same source as the planet. The sun is left unset when
                        // no sun was built.
                        for (int iPlanetAnomalyRenderer = 0, lengthPlanetAnomalyRenderer = planetoidRenderers != null ? planetoidRenderers.Length : 0; iPlanetAnomalyRenderer < lengthPlanetAnomalyRenderer; iPlanetAnomalyRenderer++)
                        {
                            if (sunTransform)
                            {
                                planetoidRenderers[iPlanetAnomalyRenderer].Sun = sunTransform.gameObject;
                            }
                        }
                        plaentAnomalyGameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The "Academy" object created here is passed as the ship prefab. A copy is therefore made for
    /// each ShipTransformation, and the academy environment is placed under the first one. Only
    /// non-academy planets are mapped onto the sequence planet transforms.
    /// </summary>
    public void SetupAcademyDiscoveryStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition)
    {
        GameObject target = new GameObject("Academy");
        target.AddComponent<DiscoveryTarget>();
        //This permits to have academy center instead all planets
        this.CommonSetupStatusForSystem(starSystem, sequenceDefinition, null, target);
        if (this.sequenceDefinition == null)
        {
            // The stand-alone target object is destroyed when setup fails, since no copy of it was
            // made.
            UnityEngine.Object.Destroy(target);
            return;
        }

        // Sized for every planet but one, the academy planet, which has no orbit spot in this
        // sequence.
        int planetCount = starSystem.Planets.Length - 1;
        AbstractGalaxyPlanet[] starSystemPlanetsWithoutRoot = new AbstractGalaxyPlanet[planetCount];
        int starSystemPlanetsWithoutRootIndex = 0;
        // Starts at 1 because slot 0 of sequencePlanets is reserved for the academy planet.
        int discoveryPlanetsIndex = 1;
        // different prefab look to choose for root environment
        string rootEnvironmentPrefab = AcademyPrefab;

        for (int iPlanet = 0; iPlanet < starSystem.Planets.Length; iPlanet++)
        {
            AbstractGalaxyPlanet planet = starSystem.Planets[iPlanet];
            if (planet.Planet.UniquePlanetName != Planet.UniquePlanetAcademy)
            {
                // planet without academy for all orbit spots of the system
                starSystemPlanetsWithoutRoot[starSystemPlanetsWithoutRootIndex] = planet;
                starSystemPlanetsWithoutRootIndex++;
                sequencePlanets[discoveryPlanetsIndex] = planet;
                discoveryPlanetsIndex++;
            }
            else
            {
                // The academy planet is the root item of the sequence planets
                sequencePlanets[0] = planet;
                // Setup environment according to the anamoly on the planet
                if (planet.Planet.GetAnomalyByName(Academy.PlanetAnomalyAcademyRestored) != null)
                {
                    rootEnvironmentPrefab = AcademyRestoredPrefab;
                }
                if (planet.Planet.GetAnomalyByName(Academy.PlanetAnomalyAcademyDestroyed) != null)
                {
                    rootEnvironmentPrefab = AcademyDestroyedPrefab;
                }
            }
        }

        // Sequence planet i pairs with the i-th non-academy planet. This matches
        // CreateSelectedSequencePlanets, which skips the academy planet for academy-category
        // sequences.
        for (int iPlanet = 0; iPlanet < planetCount; iPlanet++)
        {
            // Setup material and atmosphere on each planet object from the renderer of the matching system planet
            PlanetoidRenderer planetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            PlanetoidRenderer sourcePlanetoidRenderer = starSystemPlanetsWithoutRoot[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            if (sourcePlanetoidRenderer != null && planetoidRenderer != null)
            {
                planetoidRenderer.Material = sourcePlanetoidRenderer.Material;
                planetoidRenderer.AnomalyStrength = sourcePlanetoidRenderer.AnomalyStrength;
                planetoidRenderer.PopulationRatio = sourcePlanetoidRenderer.PopulationRatio;
            }
        }
        for (int iPlanet = 0; iPlanet < planetCount; iPlanet++)
        {
            // Apply correct size on planet object renderer related to planet size
            PlanetoidRenderer planetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            StaticString planetSize = starSystemPlanetsWithoutRoot[iPlanet].Planet.Size;
            // The first table entry whose size matches wins. With no match, the planet keeps the
            // scale it was created with.
            for (int iPlanetSize = 0; iPlanetSize < this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes.Count; iPlanetSize++)
            {
                if (this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes[iPlanetSize].PlanetSize == planetSize)
                {
                    float radius = this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes[iPlanetSize].Radius;
                    planetoidRenderer.Radius = 1.0f;
                    planetoidRenderer.transform.localScale = new Vector3(radius, radius, radius);
                    break;
                }
            }
        }

        // Rebuild anomaly on all planets of the system
        IGalaxyEntityMappingService entityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        for (int iPlanet = 0; iPlanet < planetCount; iPlanet++)
        {
            PlanetoidRenderer planetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            Planet planet = starSystemPlanetsWithoutRoot[iPlanet].Planet;
            // The shared name list is cleared for each planet, as in
            // SetupDiscoveryStatusForSystem.
            DiscoveryRenderer.planetAnomalyDescriptorNames.Clear();
            planet.FillDescriptorNameListFromType((StaticString)GalaxyPlanet.PlanetAnomalyDescriptorType, ref DiscoveryRenderer.planetAnomalyDescriptorNames);
            int anomalyDescriptorCount = DiscoveryRenderer.planetAnomalyDescriptorNames.Count;
            if (anomalyDescriptorCount > 0)
            {
                InterpreterContext localInterpreterContext = new InterpreterContext();
                for (int iPlanetAnomaly = 0; iPlanetAnomaly < anomalyDescriptorCount; iPlanetAnomaly++)
                {
                    if (DiscoveryRenderer.planetAnomalyDescriptorNames[iPlanetAnomaly] == (StaticString)string.Empty)
                    {
                        continue;
                    }
                    localInterpreterContext.Register((StaticString)"Planet", planet.SimulationObject);
                    localInterpreterContext.Register((StaticString)"PlanetAnomaly", DiscoveryRenderer.planetAnomalyDescriptorNames[iPlanetAnomaly]);
                    GameObject planetAnomalyPrefab = entityMappingService.GetPrefab(planet, "ClassPlanet.Anomaly.Discovery", localInterpreterContext);
                    if (planetAnomalyPrefab != null)
                    {
                        GameObject plaentAnomalyGameObject = UnityEngine.Object.Instantiate<GameObject>(planetAnomalyPrefab);
                        plaentAnomalyGameObject.name = entityMappingService.LastInstanciedObjectAssetName;
                        plaentAnomalyGameObject.transform.parent = planetoidRenderer.transform;
                        plaentAnomalyGameObject.transform.localPosition = Vector3.zero;
                        plaentAnomalyGameObject.transform.localScale = Vector3.one;
                        plaentAnomalyGameObject.transform.localRotation = planetAnomalyPrefab.transform.localRotation;
                        plaentAnomalyGameObject.name = DiscoveryRenderer.planetAnomalyDescriptorNames[iPlanetAnomaly];
                        PlanetoidRenderer[] planetoidRenderers = plaentAnomalyGameObject.GetComponentsInChildren<PlanetoidRenderer>();
                        for (int iPlanetAnomalyRenderer = 0, lengthPlanetAnomalyRenderer = planetoidRenderers != null ? planetoidRenderers.Length : 0; iPlanetAnomalyRenderer < lengthPlanetAnomalyRenderer; iPlanetAnomalyRenderer++)
                        {
                            if (sunTransform)
                            {
                                planetoidRenderers[iPlanetAnomalyRenderer].Sun = sunTransform.gameObject;
                            }
                        }
                        plaentAnomalyGameObject.SetActive(true);
                    }
                }
            }
        }

        //instanciate target
        int shipTransformations = this.sequenceShipTransforms.Length;
        // Loaded from Resources at the path chosen from the academy anomalies. If the asset is
        // missing, a warning is logged and the sequence runs without an academy environment.
        GameObject universeEnvironmentPrefab = Resources.Load(rootEnvironmentPrefab) as GameObject;
        if (universeEnvironmentPrefab == null)
        {
            Diagnostics.LogWarning("Prefab [{0}] not found", rootEnvironmentPrefab);
            return;
        }

        // Placed under the first ship transform with worldPositionStays false, so it takes that
        // transformation's pose. This needs at least one ShipTransformation in the definition.
        GameObject.Instantiate<GameObject>(universeEnvironmentPrefab, this.sequenceShipTransforms[0], false);
    }

    /// <summary>
    /// Used for ground battles. Every sequence planet takes the look of the system's colonized
    /// planet at the medium-size radius. Each planet also gets a hidden scan-view effect holder,
    /// which DiscoveryEvent later shows.
    /// </summary>
    public void SetupGroundBattleStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition)
    {
        this.CommonSetupStatusForSystem(starSystem, sequenceDefinition);
        if (this.sequenceDefinition == null)
        {
            return;
        }
        StarSystemNode starSystemNode = starSystem.StarSystemNode;
        int planetCount = starSystemNode.Planets.Count;
        int planetIndexInSimulation = -1;
        // Keeps the last colonized planet in node order. If planets 1 and 3 are colonized, index 3
        // is used.
        for (int iPlanet = 0; iPlanet < planetCount; iPlanet++)
        {
            Planet planet = starSystemNode.Planets[iPlanet];
            if (planet.ColonizedPlanet == null) continue;
            planetIndexInSimulation = iPlanet;
        }
        // Without a colonized planet, the scene stays built but no look is copied and no effect
        // holder is created.
        if (planetIndexInSimulation == -1) return;

        // Stays at 1 when the table has no "PlanetSizeMedium" entry.
        float planetRadius = 1.0f;
        for (int iPlanetSize = 0; iPlanetSize < this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes.Count; iPlanetSize++)
        {
            if (this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes[iPlanetSize].PlanetSize == "PlanetSizeMedium")
            {
                planetRadius = this.sequenceDefinition.PlanetoidRadiusFromPlanetSizes[iPlanetSize].Radius;
                break;
            }
        }

        GameObject planetScanViewFxHolderTemplate = Resources.Load(this.PlanetScanViewFxHolderPrefab) as GameObject;
        if (planetScanViewFxHolderTemplate == null)
        {
            Diagnostics.LogWarning("Prefab [{0}] not found", this.PlanetScanViewFxHolderPrefab);
        }
        else
        {
            // Deactivating the loaded template makes each instance start inactive, so the effect
            // stays hidden until DiscoveryEvent shows it.
            if (planetScanViewFxHolderTemplate.activeSelf)
            {
                planetScanViewFxHolderTemplate.SetActive(false);
            }
        }

        // The simulation node's planet index is used on starSystem.Planets, so both lists must be
        // in the same order.
        PlanetoidRenderer sourcePlanetoidRenderer = this.starSystem.Planets[planetIndexInSimulation].GetComponentInChildren<PlanetoidRenderer>();
        for (int iPlanet = 0; iPlanet < this.sequencePlanetTransforms.Length; iPlanet++)
        {
            PlanetoidRenderer planetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            if (sourcePlanetoidRenderer != null && planetoidRenderer != null)
            {
                planetoidRenderer.Material = sourcePlanetoidRenderer.Material;
                planetoidRenderer.Radius = planetRadius;
                planetoidRenderer.Anomaly = sourcePlanetoidRenderer.Anomaly;
                planetoidRenderer.AnomalyStrength = sourcePlanetoidRenderer.AnomalyStrength;
                planetoidRenderer.PopulationRatio = sourcePlanetoidRenderer.PopulationRatio;
            }

            if (planetScanViewFxHolderTemplate != null)
            {
                // The field is overwritten on every pass, so only the holder under the last
                // sequence planet can be activated later.
                this.planetScanViewFxHolder = GameObject.Instantiate<GameObject>(planetScanViewFxHolderTemplate, this.sequencePlanetTransforms[iPlanet]);
                this.planetScanViewFxHolder.transform.localPosition = planetScanViewFxHolderTemplate.transform.localPosition;
                this.planetScanViewFxHolder.transform.localRotation = planetScanViewFxHolderTemplate.transform.localRotation;
                this.planetScanViewFxHolder.transform.localScale = planetScanViewFxHolderTemplate.transform.localScale;

                Material material = planetoidRenderer.Material;

                // Sets a global shader texture, so the last planet processed decides the scan
                // mask. Materials without a _ScanView texture fall back to black.
                Texture scanView = material.GetTexture("_ScanView");
                if (scanView)
                {
                    HxGlobalShaderState.SetGlobalTexture("_ScanViewPlanetMask", scanView);
                }
                else
                {
                    HxGlobalShaderState.SetGlobalTexture("_ScanViewPlanetMask", Texture2D.blackTexture);
                }
            }
        }
    }

    /// <summary>
    /// Builds the scene with DefaultPlanetPrefab and the given ship prefab. Every sequence planet
    /// then gets the planet's pre-destruction material and its anomaly values. The first planet and
    /// ship transforms are handed back for the destruction effects.
    /// </summary>
    public void SetupPlanetDestructionStatusForSystem(GalaxyPlanet planet, GameObject shipPrefab, GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition, out Transform planetTransform, out Transform shipTransform)
    {
        this.CommonSetupStatusForSystem(starSystem, sequenceDefinition, DefaultPlanetPrefab, shipPrefab);
        if (this.sequenceDefinition == null)
        {
            // Both outputs must be assigned on every path; null tells the caller that nothing was
            // built.
            planetTransform = null;
            shipTransform = null;
            return;
        }

        PlanetoidRenderer planetoidRenderer = planet.GetComponentInChildren<PlanetoidRenderer>();
        for (int iPlanet = 0; iPlanet < this.sequencePlanetTransforms.Length; iPlanet++)
        {
            // Despite its name, sourcePlanetoidRenderer is the sequence planet's renderer, and it
            // is the one written to. The galaxy planet's renderer is only read.
            PlanetoidRenderer sourcePlanetoidRenderer = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<PlanetoidRenderer>();
            if (planetoidRenderer != null && sourcePlanetoidRenderer != null)
            {
                sourcePlanetoidRenderer.Material = planet.PreDestructionPlanetMaterial;
                sourcePlanetoidRenderer.Anomaly = planetoidRenderer.Anomaly;
                sourcePlanetoidRenderer.AnomalyStrength = planetoidRenderer.AnomalyStrength;
                sourcePlanetoidRenderer.PopulationRatio = planetoidRenderer.PopulationRatio;
            }
        }

        // This needs at least one planet transformation and one ship transformation, because the
        // first entry of each array is read.
        planetTransform = this.sequencePlanetTransforms[0];
        shipTransform = this.sequenceShipTransforms[0];
    }

    /// <summary>
    /// Reset the renderer to original state (BattleBackground Camera rendering)
    /// </summary>
    public void Reset()
    {
        // Nulling the definition is what Update and the setup methods check, so after this Update
        // stops driving the cameras and holds time at 0.
        this.starSystem = null;
        this.sequenceDefinition = null;
        this.director.ClearAlterations();
        this.director.Shots.Clear();
        this.director.RefreshDuration();
        this.director.AvailableTargets.Clear();
        this.steps.Clear();
        this.currentTime = 0;
        this.currentFocusedPlanetIndex = -1;
        this.playing = false;

        // Destroys immediately rather than at the end of the frame, so the whole built hierarchy
        // is gone before this call returns.
        if (this.instanciedEnvironmentHolder != null)
        {
            UnityEngine.Object.DestroyImmediate(this.instanciedEnvironmentHolder, false);
        }

        // Only the entries are cleared. The array keeps its length so the next setup can refill it
        // from the camera hooks.
        for (int iCameras = 0; iCameras < this.cameras.Length; iCameras++)
        {
            this.cameras[iCameras] = null;
        }

        this.planetScanViewFxHolder = null;
        this.sunTransform = null;
        this.sequencePlanetTransforms = null;
        this.sequenceShipTransforms = null;
        // This needs the external view service, so Unload calls Reset before releasing it.
        this.externalViewRendererService.Deactivate();
    }

    /// <summary>
    /// Besides resetting, unloads the planetoid renderer services that CommonSetupStatusForSystem
    /// loaded for each camera context.
    /// </summary>
    public void Disable()
    {
        this.Reset();

        for (int iRenderers = 0; iRenderers < this.cameraRendererContextIndices.Length; iRenderers++)
        {
            IPlanetoidRendererService planetoidRenderer = Cyrotor.Unity.Graphics.Services.GetService<IPlanetoidRendererService>((int)this.cameraRendererContextIndices[iRenderers]);
            if (planetoidRenderer != null)
            {
                planetoidRenderer.UnloadIFN();
            }
        }
    }

    public void StartWarmingDiscoverySequence()
    {
        // Switches the external view to a 128 by 128 size before the sequence starts playing.
        this.externalViewRendererService.SetViewSize(128, 128, false, true);

        this.externalViewRendererService.SetPostProcessSetting(ExternalRendererServicePostProcessSettings);
    }

    /// <summary>
    /// A non-null sequenceDefinition means a sequence is built and ready. Update moves the cameras
    /// only in that state.
    /// </summary>
    GalaxyStarSystem starSystem;
    SystemDiscoverySequenceDefinition sequenceDefinition;

    public static readonly string ExternalRendererServicePostProcessSettings = "Discovery";

    /// <summary>
    /// Restarts from time 0 and makes the external view output to the back buffer. Update then
    /// advances time every frame.
    /// </summary>
    public void StartPlayingDiscoverySequence(bool looping)
    {
        this.playing = true;
        this.looping = looping;
        this.currentTime = 0f;
        this.externalViewRendererService.SetRenderTextureAsBackBuffer(false, true);
    }

    /// <summary>
    /// Jumps to the first recorded focus step later than the current time, in list order. With
    /// steps [1.5, 4.0] and time 2.0, time becomes 4.0 and the method returns true. A second call
    /// returns false.
    /// </summary>
    public bool SkipToNextSequenceStep()
    {
        for (int i = 0; i < steps.Count; i++)
        {
            if (currentTime < steps[i])
            {
                this.currentTime = steps[i];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Duplicates are allowed, and the most recently added index is the one Update reports.
    /// </summary>
    public void AddFocusedPlanet(int focusedPlanetIndex)
    {
        this.focusedPlanetIndex.Add(focusedPlanetIndex);
    }

    /// <summary>
    /// Removes only the first matching entry, so an index added twice must be removed twice.
    /// </summary>
    public void RemoveFocusedPlanet(int focusedPlanetIndex)
    {
        for (int i = 0; i < this.focusedPlanetIndex.Count; i++)
        {
            if (this.focusedPlanetIndex[i] == focusedPlanetIndex)
            {
                this.focusedPlanetIndex.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Nothing happens without an OnEvent handler, not even the built-in reaction. With a handler,
    /// index 2 also shows the scan-view effect holder.
    /// </summary>
    public void DiscoveryEvent(int index, int paramValue)
    {
        if (this.OnEvent != null)
        {
            this.OnEvent(index, paramValue);
            switch (index)
            {
                case 2:
                    if (this.planetScanViewFxHolder != null)
                    {
                        this.planetScanViewFxHolder.SetActive(true);
                    }
                    break;
            }
        }
    }

    #endregion

    #region Static Functions

    /// <summary>
    /// Build the discovery sequence by using DiscoveryPlanetTransformations
    /// => About ground battle, need ColonizedPlanetIndex for planet index (planetToIndex)
    /// </summary>
    public static void CreateSelectedSequenceGameObjectFromMapping(SystemDiscoverySequenceDefinition sequenceDefinition, Transform anchor, string starSystemType, string planetPrefabName, Planet[] planets, GameObject shipPrefab, ref GameObject instanciedEnvironmentHolder, ref Transform sunTransform, ref Transform[] sequencePlanetTransforms, ref Transform[] sequenceShipTransforms)
    {
        // A null definition returns with the ref arguments untouched. Otherwise the previous
        // holder is destroyed and every output is cleared before the rebuild.
        if (sequenceDefinition != null)
        {
            UnityEngine.Object.DestroyImmediate(instanciedEnvironmentHolder);
            instanciedEnvironmentHolder = null;
            sequencePlanetTransforms = null;
            sequenceShipTransforms = null;
            sunTransform = null;
        }
        else
        {
            return;
        }

        // The sun is built before the planets because each planetoid renderer is given the sun as
        // its light source.
        GameObject starSystemGameObject = CreateSelectedSequenceGameObjectHoldersFrom(sequenceDefinition, anchor, ref instanciedEnvironmentHolder);
        GameObject sun = CreateSelectedSequenceSunFromMapping(sequenceDefinition, starSystemType);
        FinalizeSun(sequenceDefinition, sun, starSystemGameObject, ref sunTransform);

        // A prefab name builds every planet from that one resource. Without a name, each planet
        // comes from the entity mapping using its own simulation data.
        if (!string.IsNullOrEmpty(planetPrefabName))
        {
            CreateSelectedSequencePlanets(sequenceDefinition, planetPrefabName, starSystemGameObject, sun, ref sequencePlanetTransforms);
        }
        else
        {
            CreateSelectedSequencePlanets(sequenceDefinition, planets, starSystemGameObject, sun, ref sequencePlanetTransforms);
        }
        // Ship transforms stay null when no ship prefab is passed.
        if (shipPrefab != null)
        {
            CreateSelectedSequenceShips(sequenceDefinition, shipPrefab, starSystemGameObject, ref sequenceShipTransforms);
        }
    }

    /// <summary>
    /// Used only by Solar System discovery sequence editor
    /// </summary>
    public static void CreateSelectedSequenceGameObjectForEditor(SystemDiscoverySequenceDefinition sequenceDefinition, Transform anchor, GameObject sunPrefab, GameObject shipPrefab, string planetPrefabName, ref GameObject instanciedEnvironmentHolder, ref Transform sunTransform, ref Transform[] sequencePlanetTransforms, ref Transform[] sequenceShipTransforms)
    {
        if (sequenceDefinition != null)
        {
            UnityEngine.Object.DestroyImmediate(instanciedEnvironmentHolder);
            instanciedEnvironmentHolder = null;
            sequencePlanetTransforms = null;
            sequenceShipTransforms = null;
            sunTransform = null;
        }
        else
        {
            return;
        }

        // Same build order as the mapping version, except that the sun comes from a prefab and
        // ships are always created.
        GameObject starSystemGameObject = CreateSelectedSequenceGameObjectHoldersFrom(sequenceDefinition, anchor, ref instanciedEnvironmentHolder);
        GameObject sun = CreateSelectedSequenceSunFromPrefab(sequenceDefinition, sunPrefab);
        FinalizeSun(sequenceDefinition, sun, starSystemGameObject, ref sunTransform);
        CreateSelectedSequencePlanets(sequenceDefinition, planetPrefabName, starSystemGameObject, sun, ref sequencePlanetTransforms);
        CreateSelectedSequenceShips(sequenceDefinition, shipPrefab, starSystemGameObject, ref sequenceShipTransforms);
    }

    private static GameObject CreateSelectedSequenceGameObjectHoldersFrom(SystemDiscoverySequenceDefinition sequenceDefinition, Transform anchor, ref GameObject instanciedEnvironmentHolder)
    {
        // The holder is named after the definition and parented to the anchor. The returned
        // "StarSystem" child sits at the holder's origin and parents everything else.
        instanciedEnvironmentHolder = new GameObject("DiscoverySequence_" + sequenceDefinition.Name);
        instanciedEnvironmentHolder.transform.parent = anchor;
        Transform instanciedEnvironmentHolderTransform = instanciedEnvironmentHolder.transform;
        GameObject starSystemGameObject = new GameObject("StarSystem");
        starSystemGameObject.transform.parent = instanciedEnvironmentHolderTransform;
        starSystemGameObject.transform.localPosition = Vector3.zero;
        return starSystemGameObject;
    }

    private static GameObject CreateSelectedSequenceSunFromMapping(SystemDiscoverySequenceDefinition sequenceDefinition, string starSystemType)
    {
        GameObject sun = null;
        IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(galaxyEntityMappingService);
        // Clears the shared context so only the star system type is registered for this lookup.
        interpreterContext.Clear();
        interpreterContext.Register((StaticString)"Type", starSystemType);
        sun = galaxyEntityMappingService.Instantiate("ClassStarSystemDiscovery", null, interpreterContext);
        sun.name = "StarSystem";
        return sun;
    }

    private static GameObject CreateSelectedSequenceSunFromPrefab(SystemDiscoverySequenceDefinition sequenceDefinition, GameObject sunPrefab)
    {
        // Returns null without a prefab. FinalizeSun reads the sun's components directly, so the
        // editor path needs a sun prefab.
        GameObject sun = null;
        if (sunPrefab != null)
        {
            sun = GameObject.Instantiate<GameObject>(sunPrefab);
            sun.name = "StarSystem";
        }
        return sun;
    }

    /// <summary>
    /// Shows the sun in the background rendering context and parents it to the star system object.
    /// It then applies the definition's pose and makes sure the sun is a discovery camera target.
    /// </summary>
    private static void FinalizeSun(SystemDiscoverySequenceDefinition sequenceDefinition, GameObject sun, GameObject starSystemGameObject, ref Transform sunTransform)
    {
        SunRenderer sunRenderer = sun.GetComponent<SunRenderer>();
        if (sunRenderer != null)
        {
            sunRenderer.Hidden = false;
            sunRenderer.SetRendererContextIndex((int)RendererContextIndex.BattleBackground);
        }
        sun.transform.parent = starSystemGameObject.transform;
        if (sequenceDefinition.StarSystemTransform != null)
        {
            sun.transform.localPosition = sequenceDefinition.StarSystemTransform.Position;
            sun.transform.localEulerAngles = sequenceDefinition.StarSystemTransform.Rotation;
            // Scale is one number applied on all three axes: a Scale of 3 gives (3, 3, 3).
            sun.transform.localScale = sequenceDefinition.StarSystemTransform.Scale * Vector3.one;
        }
        else
        {
            sun.transform.localPosition = Vector3.zero;
        }
        sunTransform = sun.transform;
        if (sun.GetComponent<DiscoveryTarget>() == null)
        {
            sun.gameObject.AddComponent<DiscoveryTarget>();
        }
    }

    /// <summary>
    /// Creates one ship instance per ShipTransformation, each named after its transformation. It
    /// then registers every DiscoveryTarget inside the ship so the camera can use it.
    /// </summary>
    private static void CreateSelectedSequenceShips(SystemDiscoverySequenceDefinition sequenceDefinition, GameObject shipPrefab, GameObject starSystemGameObject, ref Transform[] sequenceShipObjects)
    {
        // Ships
        int shipTransformations = sequenceDefinition.ShipTransformations.Count;
        sequenceShipObjects = new Transform[shipTransformations];
        for (int iShipTransformation = 0; iShipTransformation < shipTransformations; iShipTransformation++)
        {
            SystemDiscoverySequenceDefinition.ShipTransformation shipTransformation = sequenceDefinition.ShipTransformations[iShipTransformation];
            GameObject shipGameObject = UnityEngine.Object.Instantiate(shipPrefab);
            shipGameObject.name = shipTransformation.Name;
            shipGameObject.transform.localPosition = shipTransformation.Position;
            shipGameObject.transform.localScale = Vector3.one;
            shipGameObject.transform.localEulerAngles = shipTransformation.Rotation;
            // worldPositionStays false keeps the values set above as local values, so the pose is
            // relative to the star system object.
            shipGameObject.transform.SetParent(starSystemGameObject.transform, false);
            sequenceShipObjects[iShipTransformation] = shipGameObject.transform;
            DiscoveryTarget[] discoveryTargets = shipGameObject.GetComponentsInChildren<DiscoveryTarget>();
            foreach (DiscoveryTarget discoveryTarget in discoveryTargets)
            {
                discoveryTarget.RegisterIFN();
            }
        }
    }

    /// <summary>
    /// Prefab version. All planets share one resource, and the renderer radius comes from each
    /// transformation. If the prefab fails to load, an error is logged and the array is left full
    /// of nulls.
    /// </summary>
    private static void CreateSelectedSequencePlanets(SystemDiscoverySequenceDefinition sequenceDefinition, string planetPrefabName, GameObject starSystemGameObject, GameObject sun, ref Transform[] sequencePlanetTransforms)
    {
        if (sequenceDefinition.PlanetTransformations != null)
        {
            sequencePlanetTransforms = new Transform[sequenceDefinition.PlanetTransformations.Count];
            GameObject planetTemplate = Resources.Load(planetPrefabName) as GameObject;
            if (planetTemplate != null)
            {
                for (int iPlanet = 0; iPlanet < sequenceDefinition.PlanetTransformations.Count; iPlanet++)
                {
                    // The anchor sits at the system origin and is turned by RevolutionAngles. With
                    // OrbitDistance 10 and RevolutionAngles (0, 90, 0), the planet ends up at (10,
                    // 0, 0) relative to the star system object.
                    GameObject orbitAnchor = new GameObject("PlanetAnchor" + iPlanet.ToString("00"));
                    orbitAnchor.transform.parent = starSystemGameObject.transform;
                    orbitAnchor.transform.localPosition = Vector3.zero;
                    orbitAnchor.transform.localRotation = Quaternion.Euler(sequenceDefinition.PlanetTransformations[iPlanet].RevolutionAngles);

                    GameObject planetGameObject = null;
                    planetGameObject = UnityEngine.Object.Instantiate<GameObject>(planetTemplate);
                    planetGameObject.name = "Planet" + iPlanet.ToString("00");
                    planetGameObject.transform.parent = orbitAnchor.transform;
                    planetGameObject.transform.localPosition = Vector3.forward * sequenceDefinition.PlanetTransformations[iPlanet].OrbitDistance;
                    // A world rotation, so the planet's own facing comes from PositionAngles
                    // whatever the anchor's revolution.
                    planetGameObject.transform.rotation = Quaternion.Euler(sequenceDefinition.PlanetTransformations[iPlanet].PositionAngles);
                    sequencePlanetTransforms[iPlanet] = planetGameObject.transform;

                    PlanetoidRenderer renderer = planetGameObject.GetComponent<PlanetoidRenderer>();
                    if (renderer != null)
                    {
                        renderer.Sun = sun;
                        renderer.QualityLevel = 3;
                        renderer.SetRendererContextIndex((int)RendererContextIndex.BattleBackground);
                        renderer.Radius = sequenceDefinition.PlanetTransformations[iPlanet].Radius;
                    }

                    if (sequencePlanetTransforms[iPlanet].GetComponent<DiscoveryTarget>() == null)
                    {
                        sequencePlanetTransforms[iPlanet].gameObject.AddComponent<DiscoveryTarget>();
                    }
                }
            }
            else
            {
                Diagnostics.LogError("Unable to load prefab {0}", planetPrefabName);
            }
        }
    }

    /// <summary>
    /// Entity-mapping version. Each planet prefab is resolved from the simulation planet. The
    /// transformation radius becomes the transform scale, and the renderer radius is set to 1.
    /// </summary>
    private static void CreateSelectedSequencePlanets(SystemDiscoverySequenceDefinition sequenceDefinition, Planet[] planets, GameObject starSystemGameObject, GameObject sun, ref Transform[] sequencePlanetTransforms)
    {
        if (sequenceDefinition.PlanetTransformations != null)
        {
            List<Transform> sequencePlanetTransformList = new List<Transform>(sequenceDefinition.PlanetTransformations.Count);
            IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
            Game.AssertNotNull(galaxyEntityMappingService);

            // For academy sequences, the academy planet gets no orbit spot, so later planets move
            // up one slot.
            bool isAcademyInclude = sequenceDefinition.Category == SystemDiscoverySequenceDefinition.CategoryDiscoveryAcademy;

            // iPlant counts the planets actually built and also picks their transformation. With
            // five transformations and the academy at index 2, planets 0, 1, 3 and 4 use slots 0
            // to 3, and slot 4 is unused. The planets array is read up to the transformation
            // count.
            int iPlant = 0;
            for (int iPlanet = 0; iPlanet < sequenceDefinition.PlanetTransformations.Count; iPlanet++)
            {
                Planet planet = planets[iPlanet];
                if (isAcademyInclude && planet.UniquePlanetName == Planet.UniquePlanetAcademy)
                {
                    // Skip that one!!
                    continue;
                }

                InterpreterContext interpreterContext;
                // The resolved context, whether or not resolution succeeded, is what the mapping
                // uses to choose the body prefab.
                planet.TryResolve(out interpreterContext);

                GameObject orbitAnchor = new GameObject("PlanetAnchor" + iPlant.ToString("00"));
                orbitAnchor.transform.parent = starSystemGameObject.transform;
                orbitAnchor.transform.localPosition = Vector3.zero;
                orbitAnchor.transform.localRotation = Quaternion.Euler(sequenceDefinition.PlanetTransformations[iPlant].RevolutionAngles);

                GameObject planetGameObject = null;
                planetGameObject = galaxyEntityMappingService.Instantiate("ClassPlanet.Body.Discovery", null, interpreterContext);
                planetGameObject.name = "Planet" + iPlant.ToString("00");
                planetGameObject.transform.parent = orbitAnchor.transform;
                planetGameObject.transform.localPosition = Vector3.forward * sequenceDefinition.PlanetTransformations[iPlant].OrbitDistance;
                planetGameObject.transform.rotation = Quaternion.Euler(sequenceDefinition.PlanetTransformations[iPlant].PositionAngles);
                planetGameObject.transform.localScale = sequenceDefinition.PlanetTransformations[iPlant].Radius * Vector3.one;
                Transform planetTransform = planetGameObject.transform;

                PlanetoidRenderer renderer = planetGameObject.GetComponent<PlanetoidRenderer>();
                if (renderer != null)
                {
                    renderer.Sun = sun;
                    renderer.QualityLevel = 3;
                    renderer.SetRendererContextIndex((int)RendererContextIndex.BattleBackground);
                    renderer.Radius = 1.0f;
                }

                if (planetTransform.GetComponent<DiscoveryTarget>() == null)
                {
                    planetTransform.gameObject.AddComponent<DiscoveryTarget>();
                }
                sequencePlanetTransformList.Add(planetTransform);

                iPlant++;
            }

            // Built from the list, so the array length equals the number of planets created, not
            // the number of transformations.
            sequencePlanetTransforms = sequencePlanetTransformList.ToArray();
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// Marks the load as attempted first and then requires the external view service. Only after
    /// that does it create the director and a camera array with one slot per rendering context,
    /// then register the service.
    /// </summary>
    private void Load()
    {
        this.loadCalled = true;

        this.externalViewRendererService = Services.GetService<IExternalViewRendererService>();
        if (null == this.externalViewRendererService)
        {
            Diagnostics.LogError(Diagnostics.Flags.Presentation, "In {0} unable to find component IExternalViewRendererService.", this.name, this.transform);
            this.enabled = false;
            return;
        }

        this.director = new Director();

        this.cameras = new Camera[this.cameraRendererContextIndices.Length];

        Services.AddService<IDiscoveryRendererService>(this);
        this.serviceRegistered = true;

        this.loaded = true;
    }

    /// <summary>
    /// Reset runs while the director and the external view service still exist, because it uses
    /// both. After that they are disposed and released.
    /// </summary>
    private void Unload()
    {
        this.loaded = false;
        this.loadCalled = false;

        this.Reset();
        this.director.Dispose();
        this.director = null;
        this.cameras = null;
        this.externalViewRendererService = null;

        if (this.serviceRegistered)
        {
            Services.RemoveService<IDiscoveryRendererService>();
            this.serviceRegistered = false;
        }
    }

    /// <summary>
    /// Turns off the ship design renderer, if one is registered, before a discovery scene is built.
    /// </summary>
    private void DisableShipDesignRenderer()
    {
        IShipDesignRendererService shipDesignRendererService = Services.GetService<IShipDesignRendererService>();
        if (shipDesignRendererService != null)
        {
            shipDesignRendererService.Disable();
        }
    }

    /// <summary>
    /// Shared first step of every setup. It needs a non-null definition and a completed Load. If
    /// the definition has no camera shots, it nulls sequenceDefinition so callers stop.
    /// </summary>
    private void CommonSetupStatusForSystem(GalaxyStarSystem starSystem, SystemDiscoverySequenceDefinition sequenceDefinition, string planetPrefabName = null, GameObject shipPrefab = null)
    {
        this.DisableShipDesignRenderer();
        this.starSystem = starSystem;
        this.sequenceDefinition = sequenceDefinition;
        if (this.sequenceDefinition.CameraShotDefinitions == null || this.sequenceDefinition.CameraShotDefinitions.Count == 0)
        {
            Diagnostics.LogWarning("Discovery sequence definition [{0}] has no cameraShotDefinition", this.sequenceDefinition.Name);
            this.sequenceDefinition = null;
            return;
        }

        int planetCount = starSystem.Planets.Length;
        this.sequencePlanets = new AbstractGalaxyPlanet[planetCount];
        // The copy lets the academy setup reorder sequencePlanets without touching the star
        // system's own array.
        starSystem.Planets.CopyTo(this.sequencePlanets, 0);
        Planet[] planets = new Planet[planetCount];
        for (int iPlanet = 0; iPlanet < planetCount; iPlanet++)
        {
            planets[iPlanet] = starSystem.Planets[iPlanet].Planet;
        }

        this.externalViewRendererService.LoadIFN();
        // Clears particles left from the previous use of the external view before the new scene is
        // built.
        this.externalViewRendererService.HxFxSystem.KillAllParticle();

        for (int iCamera = 0; iCamera < this.cameras.Length; iCamera++)
        {
            // Each camera comes from the hook handler registered for its rendering context, in the
            // order of cameraRendererContextIndices.
            CameraPreRenderHookHandler hookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)this.cameraRendererContextIndices[iCamera]);
            this.cameras[iCamera] = hookHandler.WorldCamera;
        }

        for (int iRenderers = 0; iRenderers < this.cameraRendererContextIndices.Length; iRenderers++)
        {
            IPlanetoidRendererService planetoidRenderer = Cyrotor.Unity.Graphics.Services.GetService<IPlanetoidRendererService>((int)this.cameraRendererContextIndices[iRenderers]);
            if (planetoidRenderer != null)
            {
                planetoidRenderer.LoadIFN();
            }
        }

        // The planet prefab name is null for discovery, academy and ground battle setups, so their
        // planets come from the entity mapping.
        CreateSelectedSequenceGameObjectFromMapping(this.sequenceDefinition, this.transform, (string)starSystem.StarSystemNode.Type, planetPrefabName, planets, shipPrefab, ref this.instanciedEnvironmentHolder, ref this.sunTransform, ref this.sequencePlanetTransforms, ref this.sequenceShipTransforms);

        SunRenderer sequenceSunRenderer = this.sunTransform != null ? this.sunTransform.GetComponentInChildren<SunRenderer>() : null;
        // Gives the sequence sun the same material as the live system's sun, when both exist.
        SunRenderer sourceSunRenderer = starSystem.GetComponentInChildren<SunRenderer>();
        if (sourceSunRenderer != null && sequenceSunRenderer != null)
        {
            sequenceSunRenderer.Material = sourceSunRenderer.Material;
        }

        // Clears the previous timeline before the new targets and the new shot are registered.
        this.currentTime = 0f;
        this.director.ClearAlterations();
        this.director.Shots.Clear();

        // Registers the sun, then the planets, then every target in the ships. The camera shot is
        // built from the director's AvailableTargets.
        ICameraTarget sunCameraTarget = sequenceSunRenderer != null ? sequenceSunRenderer.GetComponentInChildren<ICameraTarget>() : null;
        if (sunCameraTarget != null)
        {
            this.director.RegisterTarget(sunCameraTarget);
        }

        for (int iPlanet = 0; iPlanet < this.sequencePlanetTransforms.Length; iPlanet++)
        {
            ICameraTarget planetCameraTarget = this.sequencePlanetTransforms[iPlanet].GetComponentInChildren<ICameraTarget>();
            if (planetCameraTarget != null)
            {
                this.director.RegisterTarget(planetCameraTarget);
            }
        }

        if (this.sequenceShipTransforms != null)
        {
            for (int iShip = 0; iShip < this.sequenceShipTransforms.Length; iShip++)
            {
                ICameraTarget[] shipCameraTargets = this.sequenceShipTransforms[iShip].GetComponentsInChildren<ICameraTarget>();
                foreach (ICameraTarget shipCameraTarget in shipCameraTargets)
                {
                    this.director.RegisterTarget(shipCameraTarget);
                }
            }
        }

        // Only one shot is added per setup, chosen in turn from the definition's shot list.
        int cameraShotCount = this.sequenceDefinition.CameraShotDefinitions != null ? this.sequenceDefinition.CameraShotDefinitions.Count : 0;
        if (cameraShotCount > 0)
        {
            // Cycle through the available camera shots from one sequence to the next
            int cameraShotIndex = this.discoverySequenceCounter % cameraShotCount;
            this.discoverySequenceCounter++;
            CameraShot cameraShot = this.sequenceDefinition.CameraShotDefinitions[cameraShotIndex].BuildCameraShot(0d, 0f, this.director.AvailableTargets, new object[0]);
            // Read before the shot is added, so it is where the new shot starts on the timeline.
            float shotStartTime = (float)this.director.Duration;
            this.director.AddCameraShot(cameraShot);
            float shotDuration = (float)cameraShot.BaseDuration;
            for (int iAlteration = 0, alterationCount = cameraShot.Definition.Alterations != null ? cameraShot.Definition.Alterations.Count : 0; iAlteration < alterationCount; iAlteration++)
            {
                CameraAlterationDefinition_Focus focusAlteration = cameraShot.Definition.Alterations[iAlteration] as CameraAlterationDefinition_Focus;
                if (focusAlteration != null)
                {
                    // A step falls at the focus start ratio of the shot's length, measured from
                    // its start. A ratio of 0.25 on an 8 second shot starting at 0 gives a step at
                    // 2.0 seconds.
                    this.steps.Add(focusAlteration.StartTimeRatio * shotDuration + shotStartTime);
                }
            }
        }

        // Updates the director's duration to include the new shot before Update reads it.
        this.director.RefreshDuration();
    }

    /// <summary>
    /// loadCalled guards LoadIFN, and serviceRegistered records whether the
    /// IDiscoveryRendererService registration still has to be removed.
    /// </summary>
    bool loadCalled = false;
    bool serviceRegistered = false;

    /// <summary>
    /// Removes the service registration even when Unload was never called, so no destroyed
    /// component stays registered.
    /// </summary>
    protected void OnDestroy()
    {
        if (this.serviceRegistered)
        {
            Services.RemoveService<IDiscoveryRendererService>();
            this.serviceRegistered = false;
        }
    }

    #endregion

    #region MonoBehaviours

    /// <summary>
    /// Loads the first time the component starts, so the service exists before any setup call.
    /// </summary>
    protected virtual void Start()
    {
        this.LoadIFN();
    }

    protected virtual void Update()
    {
        // Process the camera shots
        bool playing = this.playing;

        int newFocusedPlanetIndex = -1;
        if (sequenceDefinition != null)
        {
            // Time stands still unless StartPlayingDiscoverySequence was called, but the cameras
            // are still placed at the current time.
            this.currentTime += (playing ? Time.deltaTime : 0f);
            // Set the camera shot for the current time
            if (director.Duration > 0)
            {
                // Past the end, OnSequenceEnd runs first. If the handler resets the renderer, the
                // frame ends there, before the cameras are touched.
                if (this.currentTime > director.Duration)
                {
                    if (this.OnSequenceEnd != null)
                    {
                        this.OnSequenceEnd();
                        if (sequenceDefinition == null) return;
                    }
                    if (this.looping)
                    {
                        // Subtracts whole durations until time is back in range: with a duration
                        // of 10, a time of 23 becomes 13 and then 3.
                        while (this.currentTime > director.Duration)
                        {
                            this.currentTime -= (float)director.Duration;
                        }
                    }
                    else
                    {
                        // Holds the last frame. While playing, time passes the end again on the
                        // next frame, so OnSequenceEnd is raised every frame until something stops
                        // the sequence.
                        this.currentTime = (float)director.Duration;
                    }
                }

                // Every camera gets the same field of view, position and rotation, so all
                // rendering contexts show the same shot.
                CameraParameters cameraParameters = director.GetCameraParametersAtTime(this.currentTime);
                for (int iCamera = 0; iCamera < this.cameras.Length; iCamera++)
                {
                    this.cameras[iCamera].fieldOfView = cameraParameters.FieldOfView;
                    this.cameras[iCamera].transform.position = cameraParameters.Position;
                    this.cameras[iCamera].transform.rotation = cameraParameters.Rotation;
                }

                // A focus is reported only while playing. Otherwise the new index stays -1, which
                // clears any focus.
                if (playing && this.focusedPlanetIndex.Count > 0)
                {
                    newFocusedPlanetIndex = this.focusedPlanetIndex[this.focusedPlanetIndex.Count - 1];
                }
            }
            else
            {
                // A timeline with no length keeps time at 0 and leaves the cameras untouched.
                this.currentTime = 0f;
            }
        }
        else
        {
            this.currentTime = 0f;
        }

        // The handler sees both the old and the new index. If it resets the renderer, the method
        // returns without storing the new index, keeping the -1 that Reset set.
        if (newFocusedPlanetIndex != this.currentFocusedPlanetIndex)
        {
            if (this.OnFocusedPlanetIndexChange != null)
            {
                this.OnFocusedPlanetIndexChange(this.currentFocusedPlanetIndex, newFocusedPlanetIndex);
                if (sequenceDefinition == null) return;
            }
            this.currentFocusedPlanetIndex = newFocusedPlanetIndex;
        }
    }

    #endregion
}
