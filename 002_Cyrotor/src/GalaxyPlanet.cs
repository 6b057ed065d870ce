/*
 * Drives the galaxy-map view of one planet. It builds an orbit object that carries the planet
 * around its star, and it swaps in the planet's body and anomaly models once the active player has
 * explored the system. It also animates the planet's revolution, self-rotation, orbit distance and
 * scale. Ignite hooks simulation events (terraforming, destruction, anomaly changes, exploration,
 * colonization, active-player change) to the regeneration methods, and Release unhooks them and
 * frees the colour slot, the diplomatic line, the galaxy-life registrations and the anomaly
 * objects. Each frame Update advances the lerps, scales distance and size by global shader values,
 * and refreshes anomalies, orbital stations, the pirate lair and the diplomatic line. Much of it
 * depends on the body object: anomaly models are parented under it and the planetoid renderer is
 * taken from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;
using Services = Cyrotor.Unity.Framework.Services;

public class GalaxyPlanet : AbstractGalaxyPlanet
{
    /// <summary>
    /// Descriptor type whose descriptor names on the planet each yield one anomaly model; it is
    /// passed to FillDescriptorNameListFromType.
    /// </summary>
    public static readonly string PlanetAnomalyDescriptorType = "PlanetAnomaly";

    /// <summary>
    /// Shader parameter name that picks, from the galaxy view technique's ancillaries, the
    /// controller reporting the interpolated layer index.
    /// </summary>
    private static readonly string LayerIndexShaderParamName = "_LayerIndex";

    /// <summary>
    /// Anomaly models are active only while the interpolated layer value is at most this: a value
    /// of 3.0 shows them, 3.5 hides them.
    /// </summary>
    private static readonly float MaxLayerAnomalyVisibility = 3.01f;

    /// <summary>
    /// Material index given both when the diplomatic curve is created and each time it is
    /// re-initialised.
    /// </summary>
    private static readonly int CurvedLineRendererMaterialIndex = 0;

    private static readonly float OffsetFromStarSystemCenterMultiplier = 2.0f;

    /// <summary>
    /// Length factor of the curve's start tangent, applied to the sideways direction computed in
    /// UpdateScanViewLinePos.
    /// </summary>
    private static readonly float BezierLineStartWeight = 0.28f;

    /// <summary>
    /// Length factor of the curve's end tangent, applied to the same sideways direction as the
    /// start tangent.
    /// </summary>
    private static readonly float BezierLineEndWeight = 0.18f;

    /// <summary>
    /// Shared by all planets and filled once from the registry; row n-1 holds the n angles used
    /// when a star system has n planets.
    /// </summary>
    private static readonly List<float[]> PlanetSpreadAngles = new List<float[]>();

    /// <summary>
    /// Scratch list shared by every planet; it is cleared before and after each use, so it carries
    /// nothing between calls.
    /// </summary>
    private static List<StaticString> planetAnomalyDescriptorNames;

    /// <summary>
    /// Cached for all instances on the first Awake; -1 means the id has not been looked up yet.
    /// </summary>
    private static int layerIndexPropertyId = -1;

    private static int scanViewIntensityPropertyId = -1;

    /// <summary>
    /// When false, the planetoid keeps its pose: Update skips self-rotation and rotation lerps, and
    /// CreateOrbit sets no random tilt or spin speed.
    /// </summary>
    [SerializeField]
    private bool allowRotationAnimation = true;

    /// <summary>
    /// Slot in the GPU colour evolution service, registered once in OnGalaxyStarSystemSetted and
    /// freed in Release; -1 while none is held.
    /// </summary>
    private int orbitColorIndex = -1;

    /// <summary>
    /// One entry per anomaly descriptor, in descriptor order; null until an anomaly is built and
    /// again after DestroyAnomalyGameObjects.
    /// </summary>
    private List<AnomalyPrefabAndObject> anomalies = null;

    /// <summary>
    /// Found lazily from the current galaxy view; its CurrentValue.x is the interpolated layer
    /// index that gates anomaly visibility.
    /// </summary>
    private LayerDependantShaderValueController layerIndexInterpolated;

    private Material preDestructionPlanetMaterial;

    /// <summary>
    /// Distance from the orbit pivot to the planet along the orbit's forward axis; orbit lerps
    /// write it, and Update's visibility pass scales it before placing the planet.
    /// </summary>
    public override float OrbitDistance { get; set; }

    /// <summary>
    /// Full-size local scale captured in Ignite and changed only by scale lerps; Update shrinks a
    /// copy of it by the visibility factor each frame.
    /// </summary>
    public Vector3 Scale { get; private set; }

    /// <summary>
    /// When true and no revolution lerp is running, Update turns the orbit by the revolution speed
    /// each frame.
    /// </summary>
    public bool PlayRevolutionAnimation
    {
        get
        {
            return this.playRevolutionAnimation;
        }
        set
        {
            this.playRevolutionAnimation = value;
        }
    }

    public override GalaxyStarSystem GalaxyStarSystem
    {
        get
        {
            return base.GalaxyStarSystem;
        }
        set
        {
            if (this.GalaxyStarSystem != null && this.GalaxyStarSystem.StarSystemNode != null)
            {
                this.GalaxyStarSystem.StarSystemNode.Exploration.OnStateChanged -= this.EntityExploration_OnStateChanged;
                this.GalaxyStarSystem.StarSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
            }

            // The base setter runs between the two blocks, so the first block unsubscribes from
            // the previous node and the second subscribes to the new one.
            base.GalaxyStarSystem = value;

            if (this.GalaxyStarSystem != null && this.GalaxyStarSystem.StarSystemNode != null)
            {
                this.GalaxyStarSystem.StarSystemNode.Exploration.OnStateChanged += this.EntityExploration_OnStateChanged;
                this.GalaxyStarSystem.StarSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
            }
        }
    }

    /// <summary>
    /// Cached in Ignite and cleared in Release; CreateOrbit, Update and the lerps dereference it,
    /// so they must run between those two.
    /// </summary>
    private Transform Transform { get; set; }

    private Transform OrbitTransform { get; set; }

    /// <summary>
    /// Assigning it also caches or clears OrbitTransform, so the two are always set together.
    /// </summary>
    private GameObject Orbit
    {
        get { return this.orbit; }
        set
        {
            this.orbit = value;
            if (value != null)
            {
                this.OrbitTransform = value.transform;
            }
            else
            {
                this.OrbitTransform = null;
            }
        }
    }

    /// <summary>
    /// Builds, swaps or drops anomaly models so there is one instance per anomaly descriptor, each
    /// under the body object. Entries whose prefab is unchanged keep their instance; only changed
    /// ones are rebuilt. Nothing happens until the active player has explored the system and the
    /// body object exists.
    /// </summary>
    protected void CreateOrRegenerateAnomalyObjectIFN(IGalaxyEntityMappingService mappingService, MajorEmpire playerEmpire)
    {
        GameObject prefab = null;

        // Exploration must be at least PartiallyRevealed in the enum's order; without a star
        // system the planet counts as unexplored.
        bool planetExplored =  this.GalaxyStarSystem != null ? this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire] >= EntityExploration.State.PartiallyRevealed : false;

        // The user preference turns anomaly visuals off by treating the planet as unexplored.
        if (Cyrotor.Unity.Framework.Application.Preferences.DisableVisualAnomaly)
        {
            planetExplored = false;
        }
        
        // Only the body object's existence is tested here; anomaly instances are parented under
        // it, so none can be built without it.
        bool planetIsColonized = planetTypeObject != null;
        if (planetExplored && planetIsColonized)
        {
            // The list is static, so it is created once and shared; clearing it first removes
            // anything left by a failed earlier call.
            if(planetAnomalyDescriptorNames == null)
                planetAnomalyDescriptorNames = new List<StaticString>();

            planetAnomalyDescriptorNames.Clear();

            this.Planet.FillDescriptorNameListFromType(GalaxyPlanet.PlanetAnomalyDescriptorType, ref planetAnomalyDescriptorNames);

            // With zero descriptors this block is skipped, so anomaly objects already built stay
            // as they are.
            int nbAnomalyTotal = planetAnomalyDescriptorNames.Count;
            if (nbAnomalyTotal > 0)
            {
                var updatedInterpreterContext = new InterpreterContext();

                if (anomalies == null) {
                    anomalies = new List<AnomalyPrefabAndObject>();
                }
                // The interpreter context is refilled for each descriptor so the mapping service
                // resolves the prefab for that anomaly on this planet.
                for (int anomalyIndex = 0; anomalyIndex < nbAnomalyTotal; ++anomalyIndex)
                {
                    updatedInterpreterContext.Register("Planet", Planet.SimulationObject);
                    updatedInterpreterContext.Register("PlanetAnomaly", planetAnomalyDescriptorNames[anomalyIndex]);
                    prefab = mappingService.GetPrefab(this.Planet, "ClassPlanet.Anomaly", updatedInterpreterContext);
    
                    // Cleared right after the lookup so the next descriptor registers into an
                    // empty context.
                    updatedInterpreterContext.Clear();
                    // Pads the list with empty entries so the index is valid: with one stored
                    // entry and anomalyIndex 2, two empty entries are added.
                    while (anomalies.Count <= anomalyIndex)
                    {
                        anomalies.Add(new AnomalyPrefabAndObject { AnomalyPrefab = null, AnomalyGameObject = null });
                    }
                    // A null prefab differs from a stored prefab, so it also tears down the old
                    // instance and leaves an empty entry.
                    if (anomalies[anomalyIndex].AnomalyPrefab != prefab)
                    {
                        // AnomalyPrefabAndObject is a struct, so anomalyEntry is a copy and must be written
                        // back below.
                        AnomalyPrefabAndObject anomalyEntry = anomalies[anomalyIndex];
                        if (anomalyEntry.AnomalyGameObject != null)
                        {
                            GameObject.DestroyImmediate(anomalyEntry.AnomalyGameObject);
                            anomalyEntry.AnomalyGameObject = null;
                        }
                        anomalyEntry.AnomalyPrefab = prefab;
                        if (prefab != null)
                        {
                            // Deactivating the prefab asset makes the new copy start inactive;
                            // UpdateAnomalyGameObjectState below activates it only if the layer
                            // allows.
                            if (prefab.activeSelf)
                            {
                                prefab.SetActive(false);
                            }
                            anomalyEntry.AnomalyGameObject = UnityEngine.Object.Instantiate(prefab);
                            anomalyEntry.AnomalyGameObject.name = mappingService.LastInstanciedObjectAssetName;
                            // Placed at the body object's origin at unit scale, keeping the
                            // prefab's own local rotation.
                            anomalyEntry.AnomalyGameObject.transform.parent = this.planetTypeObject.transform;
                            anomalyEntry.AnomalyGameObject.transform.localPosition = Vector3.zero;
                            anomalyEntry.AnomalyGameObject.transform.localScale = Vector3.one;
                            anomalyEntry.AnomalyGameObject.transform.localRotation = prefab.transform.localRotation;
                        }
                        anomalies[anomalyIndex] = anomalyEntry;
                    }
                }
                // Entries past the descriptor count are destroyed and then removed: with 3 entries
                // and 2 descriptors, entry 2 goes.
                for (int k = nbAnomalyTotal; k < anomalies.Count; ++k)
                {
                    if (anomalies[k].AnomalyGameObject != null)
                    {
                        GameObject.DestroyImmediate(anomalies[k].AnomalyGameObject);
                    }
                }
                if (nbAnomalyTotal < anomalies.Count)
                {
                    anomalies.RemoveRange(nbAnomalyTotal, anomalies.Count - nbAnomalyTotal);
                }
                if (anomalies.Count == 0) {
                    anomalies = null;
                }
                // Applies the layer-based visibility to every entry, including any just
                // instantiated inactive.
                UpdateAnomalyGameObjectState();
            }
            // Leaves the shared scratch list empty for the next planet.
            planetAnomalyDescriptorNames.Clear();
        }
    }

    /// <summary>
    /// Shows or hides every anomaly instance according to the interpolated layer index. It runs
    /// from Update and from the quality-level setters.
    /// </summary>
    protected void UpdateAnomalyGameObjectState()
    {
        if (anomalies != null)
        {
            if (layerIndexInterpolated == null)
            {
                // The lookup is retried on each call until a matching controller is found.
                this.FindLayerIndexInterpolated();
            }
            // With no controller found, every anomaly is hidden.
            bool isVisible = this.layerIndexInterpolated != null && this.layerIndexInterpolated.CurrentValue.x <= MaxLayerAnomalyVisibility;

            int count = anomalies.Count;
            for (int i = 0; i < count; ++i)
            {
                var go = anomalies[i].AnomalyGameObject;
                // SetActive is called only when the state must change.
                if (go != null && go.activeSelf != isVisible)
                {
                    go.SetActive(isVisible);
                }
            }
        }
    }

    /// <summary>
    /// Scans the current galaxy view technique's ancillaries for the first
    /// LayerDependantShaderValueController whose ShaderParamName is the layer index name. The
    /// current view is cast to GalaxyView and used directly.
    /// </summary>
    private void FindLayerIndexInterpolated()
    {
        var viewService = Services.GetService<IViewService>();
        GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
        GalaxyViewTechnique galaxyViewTechnique = galaxyView.CurrentGalaxyViewTechnique;
        for (int i = 0, imax = galaxyViewTechnique.Ancillaries.Length; i < imax; ++i)
        {
            var ancillary = galaxyViewTechnique.Ancillaries[i] as LayerDependantShaderValueController;
            if (ancillary != null && ancillary.ShaderParamName == GalaxyPlanet.LayerIndexShaderParamName)
            {
                this.layerIndexInterpolated = ancillary;
                return;
            }
        }
        // Reached only when no ancillary matched; the field stays null and the next call searches
        // again.
        Cyrotor.Diagnostics.LogWarning("Unable to find a ancilliary of type [{0}] with ShaderParamName = |{1}]", typeof(LayerDependantShaderValueController), LayerIndexShaderParamName);
    }

    /// <summary>
    /// Drops the entries without destroying anything. DestroyPlanetType calls it after destroying
    /// the body object, whose children include the anomaly instances.
    /// </summary>
    private void ForgetAnomalyGameObjects()
    {
        if (this.anomalies != null) {
            this.anomalies.Clear();
        }
    }

    /// <summary>
    /// Destroys each anomaly instance immediately and discards the list, so the next regeneration
    /// starts from nothing.
    /// </summary>
    private void DestroyAnomalyGameObjects()
    {
        if (this.anomalies != null)
        {
            int count = this.anomalies.Count;
            for (int i = 0; i < count; ++i)
            {
                var go = anomalies[i].AnomalyGameObject;
                if (go != null) GameObject.DestroyImmediate(go);
            }
            this.anomalies.Clear();
            this.anomalies = null;
        }
    }

    /// <summary>
    /// Rebuilds anomaly models when the planet's anomaly collection changes, using the active
    /// player's empire for the exploration check.
    /// </summary>
    private void Planet_AnomaliesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // A removal tears everything down first so the rebuild starts empty; other changes only
        // replace entries whose prefab changed.
        if (e.Action == CollectionChangeAction.Remove)
        {
            this.DestroyAnomalyGameObjects();
        }

        var playerEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        this.CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);
    }

    public Material PreDestructionPlanetMaterial
    {
        get
        {
            return this.preDestructionPlanetMaterial;
        }
    }

    /// <summary>
    /// Keeps the renderer's current material before OnPlanetTypeChange swaps the planet's look;
    /// without a planetoid renderer nothing happens.
    /// </summary>
    private void Planet_OnPlanetDestroyed(object sender, EventArgs e)
    {
        if (this.planetoidRenderer != null)
        {
            this.preDestructionPlanetMaterial = this.planetoidRenderer.Material;
            this.OnPlanetTypeChange();
        }
    }

    /// <summary>
    /// Graphics service that draws ships around the planet; fetched once in LoadGalaxyLife.
    /// </summary>
    private GalaxyLifeRendererManager galaxyLifeRendererManager;

    /// <summary>
    /// Ids returned by RegisterShipCommand, kept so ClearGalaxyLife can unregister each one.
    /// </summary>
    private List<int> registeredShips;

    /// <summary>
    /// Set once LoadGalaxyLife has fetched the manager; later calls return early.
    /// </summary>
    private bool galaxyLifeLoaded;

    /// <summary>
    /// Whether InitGalaxyLife has run since the last clear; UpdateGalaxyLife acts only when this
    /// differs from the wanted state.
    /// </summary>
    private bool galaxyLifeIsOn;

    /// <summary>
    /// Anchor id from RegisterAnchor; -1 when no anchor is registered.
    /// </summary>
    private int anchorIndex = -1;
    
    /// <summary>
    /// Fetches the renderer manager and creates the ship-id list once; the 0 passed to GetService
    /// is kept as is.
    /// </summary>
    protected void LoadGalaxyLife()
    {
        if (this.galaxyLifeLoaded)
        {
            return;
        }

        this.registeredShips = new List<int>();
        this.galaxyLifeRendererManager = Cyrotor.Unity.Graphics.Services.GetService<GalaxyLifeRendererManager>(0);
        this.galaxyLifeLoaded = true;
    }
    
    /// <summary>
    /// Unregisters everything, then drops the manager and the id list.
    /// </summary>
    protected void ReleaseGalaxyLife()
    {
        this.ClearGalaxyLife();
        this.registeredShips = null;
        this.galaxyLifeRendererManager = null;
    }

    /// <summary>
    /// Galaxy life is wanted when either quality level is above zero. Only a change between on and
    /// off does any work, so calling this repeatedly is cheap.
    /// </summary>
    protected void UpdateGalaxyLife()
    {
        bool expectedIsOn = this.internalPlanetoidQualityLevel > 0 || this.starSystemPlanetoidQualityLevel > 0;

        if (expectedIsOn != this.galaxyLifeIsOn)
        {
            if (expectedIsOn)
            {
                if (!this.galaxyLifeLoaded)
                {
                    this.LoadGalaxyLife();
                }

                this.InitGalaxyLife();
            }
            else
            {
                this.ClearGalaxyLife();
            }
        }
    }

    /// <summary>
    /// Unregisters every ship command and the anchor, but only while the manager exists and reports
    /// Loaded.
    /// </summary>
    private void ClearGalaxyLife()
    {
        if (this.galaxyLifeRendererManager != null && this.galaxyLifeRendererManager.Loaded)
        {
            var l = this.registeredShips.Count;
            for (var i = 0; i < l; i++)
            {
                this.galaxyLifeRendererManager.UnregisterShipCommand(this.registeredShips[i]);
            }

            this.registeredShips.Clear();

            if (this.anchorIndex >= 0)
            {
                this.galaxyLifeRendererManager.UnregisterAnchor(this.anchorIndex);
                this.anchorIndex = -1;
            }
        }

        // The flag is cleared even when the manager is absent, so the next rise in quality calls
        // InitGalaxyLife again.
        this.galaxyLifeIsOn = false;
    }

    /// <summary>
    /// Registers an anchor at the planetoid with its scaled radius and orbit index, then one ship
    /// command per population unit. A population of 3 gives three commands, each of
    /// ShipCountPerShipCommand ships.
    /// </summary>
    private void InitGalaxyLife()
    {
        if (this.Planet.ColonizedPlanet != null && this.planetoidRenderer != null)
        {
            var orbit = this.Planet.Orbit;
            var populationCount = Planet.ColonizedPlanet.PopulationCount;

            this.anchorIndex = this.galaxyLifeRendererManager.RegisterAnchor(this.planetoidRenderer.transform, this.planetoidRenderer.ScaledRadius, orbit);
            for (var i = 0; i < populationCount; i++)
            {
                var shipIndex = this.galaxyLifeRendererManager.RegisterShipCommand(this.anchorIndex, this.galaxyLifeRendererManager.ShipCountPerShipCommand);
                this.registeredShips.Add(shipIndex);
            }
        }

        // The flag is set even when nothing was registered, so registration is only retried after
        // the next off-to-on change.
        this.galaxyLifeIsOn = true;
    }

    /// <summary>
    /// Moons of this planet, forwarded the alignment and focus calls; null when there are none.
    /// </summary>
    private GalaxyMoon[] galaxyMoons;

    /// <summary>
    /// Grows the array by one and stores the moon in the last slot; the first moon creates a
    /// one-slot array.
    /// </summary>
    public void AddMoon(GalaxyMoon galaxyMoon)
    {
        if (this.galaxyMoons == null)
        {
            this.galaxyMoons = new GalaxyMoon[1];
        }
        else
        {
            GalaxyMoon[] newArray = new GalaxyMoon[this.galaxyMoons.Length + 1];
            this.galaxyMoons.CopyTo(newArray, 0);
            this.galaxyMoons = newArray;
        }

        this.galaxyMoons[this.galaxyMoons.Length - 1] = galaxyMoon;
    }

    /// <summary>
    /// Expects the moon to be present once: the new array is one slot shorter and every entry equal
    /// to the moon is skipped. A one-moon array becomes null.
    /// </summary>
    public void RemoveMoon(GalaxyMoon galaxyMoon)
    {
        if (this.galaxyMoons.Length == 1)
        {
            this.galaxyMoons = null;
        }
        else
        {
            GalaxyMoon[] newArray = new GalaxyMoon[galaxyMoons.Length - 1];
            int index = 0;
            for (int i = 0; i < this.galaxyMoons.Length; i++)
            {
                if (this.galaxyMoons[i] != galaxyMoon)
                {
                    newArray[index] = this.galaxyMoons[i];
                    index++;
                }

            }
            this.galaxyMoons = newArray;
        }
    }

    /// <summary>
    /// Population times stations per population, rounded with Mathf.RoundToInt (half to even): 7 ×
    /// 0.3 = 2.1 gives 2, and 5 × 0.5 = 2.5 gives 2. Uncolonized planets need none.
    /// </summary>
    private int OrbitalStationNeededCount()
    {
        if (this.Planet.IsColonized)
        {
            var count = this.Planet.ColonizedPlanet.PopulationCount;
            return Mathf.RoundToInt(count * this.orbitalStationConfiguration.InstanceCountPerPopulation);
        }

        return 0;
    }

    /// <summary>
    /// Runtime state of one orbiting station: its anchor object and the parameters that place it
    /// each frame.
    /// </summary>
    private class OrbitalStation
    {
        public GameObject GameObject;

        public float OrbitAltitude;

        public Vector3 RotationAxis;

        public float RotationSpeed;
    }

    /// <summary>
    /// A struct, so an element read from the list is a copy and changes must be written back into
    /// the list.
    /// </summary>
    private struct AnomalyPrefabAndObject
    {
        public GameObject AnomalyGameObject;

        public GameObject AnomalyPrefab;
    }

    /// <summary>
    /// Inspector settings for orbital stations; the speeds are in degrees per second, as used by
    /// Quaternion.AngleAxis.
    /// </summary>
    [Serializable]
    private struct OrbitalStationConfiguration
    {
        public float MinRotationSpeed;

        public float MaxRotationSpeed;

        public bool LookAtPlanet;

        public float Altitude;

        public float InstanceCountPerPopulation;

        public float Scale;
    }

    [SerializeField]
    private OrbitalStationConfiguration orbitalStationConfiguration;

    /// <summary>
    /// Ordered by creation; station i orbits at altitude 1 + (i + 1) × Altitude, and removal takes
    /// the last, highest one.
    /// </summary>
    private List<OrbitalStation> orbitalStations = new List<OrbitalStation>();

    /// <summary>
    /// Instantiates one station model for the colony owner's faction and records its orbit
    /// parameters. It needs a colonized planet and a planetoid renderer.
    /// </summary>
    private void AddOrbitalStation(IGalaxyEntityMappingService mappingService)
    {
        Empire planetColonyOwner = Planet.ColonizedPlanet.Empire;

        string affinityDescriptorType = "AffinityMapping";
        string affinityDescriptorName = planetColonyOwner.GetDescriptorNameFromType(affinityDescriptorType);
        // Cuts the type name from the front of the descriptor name and keeps the rest as the
        // faction name, which assumes the descriptor name starts with the type name.
        string affinityName = affinityDescriptorName.Substring(affinityDescriptorType.Length);

        var context = new InterpreterContext();
        context.Register("Faction", affinityName);
        GameObject prefab = mappingService.Instantiate("ClassPlanet.OrbitalStation", null, context);

        var planetoidRenderer = this.planetoidRenderer;

        var orbitalStation = new OrbitalStation();
        // Each station sits one Altitude step above the previous: with Altitude 0.2, the first is
        // at 1.2 and the second at 1.4.
        orbitalStation.OrbitAltitude = 1.0f + (this.orbitalStations.Count + 1) * this.orbitalStationConfiguration.Altitude;
        orbitalStation.RotationAxis = UnityEngine.Random.onUnitSphere;
        orbitalStation.RotationSpeed = UnityEngine.Random.Range(orbitalStationConfiguration.MinRotationSpeed, orbitalStationConfiguration.MaxRotationSpeed);
        // The station is recorded even without a prefab, so it still counts towards the required
        // number and is not retried.
        this.orbitalStations.Add(orbitalStation);

        // The anchor is parented to the planetoid renderer so the station moves with the planet;
        // the model hangs under the anchor at the configured scale.
        if (prefab)
        {
            GameObject anchor = new GameObject("SpaceStationAnchor");
            anchor.transform.SetParent(planetoidRenderer.transform, false);
            orbitalStation.GameObject = anchor;

            prefab.transform.SetParent(anchor.transform, false);
            prefab.transform.localScale = this.orbitalStationConfiguration.Scale * Vector3.one;
        }
    }

    /// <summary>
    /// Removes the newest, highest station and destroys its anchor together with the model beneath
    /// it.
    /// </summary>
    private void RemoveOrbitalStation()
    {
        OrbitalStation station = this.orbitalStations[this.orbitalStations.Count - 1];
        Destroy(station.GameObject);
        this.orbitalStations.RemoveAt(this.orbitalStations.Count - 1);
    }

    /// <summary>
    /// Brings the station count to what the population requires, moves each station along its
    /// tilted circle, and shows or hides them all with the quality levels. It does nothing without
    /// a planetoid renderer.
    /// </summary>
    private void UpdateOrbitalStations()
    {
        if (this.planetoidRenderer == null)
        {
            return;
        }

        // The same test as galaxy life: stations show when either quality level is above zero.
        bool show = (this.internalPlanetoidQualityLevel > 0 || this.starSystemPlanetoidQualityLevel > 0);
        if (show)
        {
            int requiredCount = this.OrbitalStationNeededCount();
            if (requiredCount != this.orbitalStations.Count)
            {
                if (requiredCount > this.orbitalStations.Count)
                {
                    var mappingService = Services.GetService<IGalaxyEntityMappingService>();
                    int toAdd = requiredCount - this.orbitalStations.Count;
                    for (int i = 0; i < toAdd; i++)
                    {
                        this.AddOrbitalStation(mappingService);
                    }
                }
                else
                {
                    int toRemove = this.orbitalStations.Count - requiredCount;
                    for (int i = 0; i < toRemove; i++)
                    {
                        this.RemoveOrbitalStation();
                    }
                }
            }

            // Stations without an anchor are skipped; the others are placed in the planetoid
            // renderer's local space.
            foreach (var orbitalStation in this.orbitalStations)
            {
                if (orbitalStation.GameObject != null)
                {
                    // Angle in degrees grows with time: at a speed of 30 the station completes a
                    // turn every 12 seconds.
                    var angle = Time.time * orbitalStation.RotationSpeed;

                    // The circle is traced in the local XZ plane around Y, then turned by
                    // LookRotation of the station's random axis, giving each station its own tilt.
                    var tiltRotation = Quaternion.LookRotation(orbitalStation.RotationAxis);
                    var orbitRotation = Quaternion.AngleAxis(angle, Vector3.up);
                    Vector4 pos = Vector3.forward * orbitalStation.OrbitAltitude;
                    pos = tiltRotation * orbitRotation * (Vector3)pos;
                    orbitalStation.GameObject.transform.localPosition = (Vector3)pos;
                    if (orbitalStationConfiguration.LookAtPlanet)
                    {
                        // Uses Vector3.right as the up hint, so the station faces the planet's
                        // object.
                        orbitalStation.GameObject.transform.LookAt(this.gameObject.transform, Vector3.right);
                    }
                }
            }
        }

        // Runs on both branches, so hiding happens even when positions were not updated this
        // frame.
        foreach (var orbitalStation in this.orbitalStations)
        {
            if (orbitalStation.GameObject)
            {
                orbitalStation.GameObject.SetActive(show);
            }
        }
    }

    /// <summary>
    /// Editor context-menu action: destroys every station so the next Update rebuilds them from
    /// scratch.
    /// </summary>
    [ContextMenu("InvalidateOrbitalStations")]
    private void InvalidateOrbitalStations()
    {
        foreach (var orbitalStation in this.orbitalStations)
        {
            Destroy(orbitalStation.GameObject);
        }
        this.orbitalStations.Clear();
    }

    /// <summary>
    /// Prefab for the pirate lair, resolved when the lair is first shown.
    /// </summary>
    [SerializeField, ResourceReference(typeof(GameObject))]
    private ResourceReferencePath pirateLairsPrefabPath;

    /// <summary>
    /// Whether the lair objects currently exist; the lair methods use it to guard access to them.
    /// </summary>
    private bool pirateLairsSpawned;

    private GameObject pirateLairsAnchor;

    private GameObject pirateLairsObject;

    /// <summary>
    /// Creates or destroys the pirate lair only when the wanted state differs from the current one.
    /// The lair hangs under the orbit and so revolves with the planet.
    /// </summary>
    public void UpdatePirateLairs(bool pirateLairsShouldBeVisible)
    {
        
        if (pirateLairsShouldBeVisible != pirateLairsSpawned)
        {
            if (pirateLairsShouldBeVisible)
            {
                // The prefab is resolved each time the lair is shown.
                GameObject OriginalpirateLait = pirateLairsPrefabPath.Resolve<GameObject>();
                // First, create the Pirate Anchor
                pirateLairsAnchor = new GameObject("PirateLairsAnchor");
                // Assign the anchor in the Right Direction

                this.pirateLairsAnchor.transform.rotation = Quaternion.Euler(0f, -25f, 0f);
                // Attach the Anchor to the planet's orbit
                this.pirateLairsAnchor.transform.SetParent(this.OrbitTransform, false);
             
                
                // Create the pirate Station
                this.pirateLairsObject = GameObject.Instantiate(OriginalpirateLait, this.pirateLairsAnchor.transform, false);


                // Move the pirate Lairs Station at the right position
                this.pirateLairsSpawned = true;
                // The flag is set first because UpdatePirateLairsPosition does nothing while it is
                // false.
                UpdatePirateLairsPosition(this.OrbitDistance);

                // Just like the Diplomacy Arc, must be hidden when out of exploration
                MajorEmpire playerEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
                ShowOrHidePirateLairAccordingToExploration(playerEmpire);

            }
            else
            {
                // Delete what have been created
                GameObject.Destroy(this.pirateLairsAnchor);
                GameObject.Destroy(this.pirateLairsObject);

                // Reset the references to those GameObjects
                this.pirateLairsObject = null;
                this.pirateLairsAnchor = null;
            }

            // Records the new state for both branches; the show branch already set it.
            this.pirateLairsSpawned = pirateLairsShouldBeVisible;
        }
    }

    /// <summary>
    /// Activates the lair's anchor only when the player has at least partially revealed the system;
    /// without a star system it is hidden.
    /// </summary>
    private void ShowOrHidePirateLairAccordingToExploration(MajorEmpire playerEmpire)
    {
        bool planetExplored = this.GalaxyStarSystem != null ? this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire] >= EntityExploration.State.PartiallyRevealed : false;

        if (this.pirateLairsSpawned)
        {
            this.pirateLairsAnchor.SetActive(planetExplored);
        }
    }

    /// <summary>
    /// Sets the lair's local Z to the given distance. Its anchor is turned -25° about Y under the
    /// orbit, so the lair sits 25° around the orbit from the planet at the same radius. Update
    /// passes the visibility-scaled distance.
    /// </summary>
    private void UpdatePirateLairsPosition(float orbitDistance)
    {
        if (this.pirateLairsSpawned)
        {
            Vector3 pirateLairsPosition = this.pirateLairsObject.transform.localPosition;
            pirateLairsPosition.z = orbitDistance;
            this.pirateLairsObject.transform.localPosition = pirateLairsPosition;
        }
    }

    private const string scanViewTexturePropertyName = "_ScanView";
    private const string scanViewPlanetMaskTexturePropertyName = "_ScanViewPlanetMask";
    /// <summary>
    /// Fetched lazily in UpdateScanView and used to create, show, hide and release the diplomatic
    /// curve.
    /// </summary>
    private ICurvedLineRendererService curvedLineRendererService;
    /// <summary>
    /// The curve from this planet towards its owner's known position; null until first needed and
    /// after release.
    /// </summary>
    private CurvedLineToRender diplomaticCurvedLineToRender;
    /// <summary>
    /// Galaxy position of the owning empire as the player's intelligence reports it; reset to zero
    /// before each colonized system is checked.
    /// </summary>
    private Vector3 empireDiplomaticCenter;
    /// <summary>
    /// Per-instance ids for the scan-view textures, looked up on first use in SetupScanViewObject;
    /// -1 until then.
    /// </summary>
    private int scanViewPlanetMaskTexturePropertyId = -1;
    private int scanViewTexturePropertyId = -1;
    /// <summary>
    /// Set by event handlers so that the next Update runs a full UpdateScanView instead of only
    /// moving the line.
    /// </summary>
    private bool scanViewDirty;

    /// <summary>
    /// The intelligence agency whose EmpirePositionChanged is subscribed, kept so the same instance
    /// can be unsubscribed.
    /// </summary>
    private DepartmentOfIntelligence departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered;

    private GameObject scanViewObject;

    private HxFxParticleShooter scanViewObjectParticleShooter;

    private HxFxCollider scanViewObjectCollider;

    /// <summary>
    /// Releases the diplomatic curve and drops the position-change subscription; it is safe to call
    /// when neither exists.
    /// </summary>
    private void ReleaseScanView()
    {
        if (this.curvedLineRendererService != null && this.diplomaticCurvedLineToRender != null)
        {
            this.curvedLineRendererService.ReleaseLine(this.diplomaticCurvedLineToRender);
            this.diplomaticCurvedLineToRender = null;
        }

        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != null)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged -= this.EmpirePositionChanged;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = null;
        }
    }

    /// <summary>
    /// Any change in known empire positions re-runs the full diplomatic line update.
    /// </summary>
    private void EmpirePositionChanged(object sender, EventArgs args)
    {
        this.UpdateScanView();
    }

    /// <summary>
    /// Recomputes the curve's endpoints, tangents and colour from current positions; it only runs
    /// while the curve exists and is visible.
    /// </summary>
    private void UpdateScanViewLinePos()
    {
        if (this.diplomaticCurvedLineToRender != null && this.diplomaticCurvedLineToRender.Visible)
        {
            Vector3 from = this.transform.position;
            Vector3 center = this.GalaxyStarSystem.transform.position;

            // Example: star at the origin and planet at (3, 0, 4) give a start point of (6, 0, 8).
            Vector3 offsetFrom = center + (from - center) * OffsetFromStarSystemCenterMultiplier;

            Vector3 directionEmpire = this.empireDiplomaticCenter - offsetFrom;
            // Turns the horizontal direction 90° about Y: a direction of (1, 0, 0) gives a tangent
            // of (0, 0, 1), so the curve bows sideways.
            Vector3 directionEmpireP1Line = new Vector3(-directionEmpire.z, directionEmpire.y, directionEmpire.x);

            // encode status color index in red and green of the source point color
            int lowByteMask = 0xff;
            int highByteMask = 0xff00;
            int statusIndex = this.GalaxyStarSystem.StatusColorIndex;
            // Status index 258 splits into red 2 and green 1; blue and alpha stay zero.
            Color32 renderColor = new Color32((byte)(statusIndex & lowByteMask), (byte)((statusIndex & highByteMask) >> 8), 0, 0);
            this.diplomaticCurvedLineToRender.Init(
                offsetFrom, directionEmpireP1Line * BezierLineStartWeight,
                this.empireDiplomaticCenter, directionEmpireP1Line * BezierLineEndWeight,
                1.0f, renderColor, Color.white, CurvedLineRendererMaterialIndex);
        }
    }

    /// <summary>
    /// Keeps the diplomatic curve between a colonized planet and its owner's known position in step
    /// with colonization, exploration and intelligence. Unmet conditions release or hide the curve
    /// and return early.
    /// </summary>
    private void UpdateScanView()
    {
        if (this.GalaxyStarSystem == null || this.GalaxyStarSystem.StarSystemNode == null)
        {
            return;
        }

        if (!this.Planet.IsColonized)
        {
            if (this.diplomaticCurvedLineToRender != null)
            {
                this.ReleaseScanView();
            }

            return;
        }

        if (this.curvedLineRendererService == null)
        {
            this.curvedLineRendererService = Services.GetService<ICurvedLineRendererService>();
        }

        // The player's intelligence supplies the owner's position, so the curve reflects what the
        // active player knows.
        Empire player = this.playerControllerRepository.Target.ActivePlayerController.Empire as Empire;

        EntityExploration.State starSystemExploration = this.GalaxyStarSystem.Node.Exploration.GetState(player);
        // Below PartiallyRevealed the curve is released entirely, not just hidden.
        if (starSystemExploration < EntityExploration.State.PartiallyRevealed)
        {
            if (this.diplomaticCurvedLineToRender != null)
            {
                this.ReleaseScanView();
            }

            return;
        }

        // When the active player changed, the old agency subscription is dropped before the new
        // player's agency is subscribed below.
        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != null && this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.Empire != player)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged -= this.EmpirePositionChanged;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = null;
        }

        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered == null)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = player.GetAgency<DepartmentOfIntelligence>();
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged += this.EmpirePositionChanged;
        }

        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.Assert(colonizedStarSystemRepositoryService != null);

        // Only colonized systems at this star system's node are scanned, and only one whose empire
        // matches the planet owner's index is used.
        IEnumerable<ColonizedStarSystem> starColonizedSystems = colonizedStarSystemRepositoryService.GetValues(this.GalaxyStarSystem.StarSystemNode.NodePosition);
        foreach (ColonizedStarSystem starColonizedSystem in starColonizedSystems)
        {
            this.empireDiplomaticCenter = Vector3.zero;
            if (starColonizedSystem.Empire == null)
            {
                continue;
            }

            Empire empire = starColonizedSystem.Empire;

            if (this.Planet.ColonizedPlanet.Empire.Index != empire.Index)
            {
                continue;
            }

            DepartmentOfIntelligence departmentOfIntelligence = player.GetAgency<DepartmentOfIntelligence>();
            EmpirePosition empirePosition = departmentOfIntelligence.GetEmpirePosition(empire);
            // An unknown or null position gets no link. A shown one is hidden until the position
            // is known.
            if (empirePosition == null || !empirePosition.Known)
            {
                if (this.diplomaticCurvedLineToRender != null && this.diplomaticCurvedLineToRender.Visible)
                {
                    this.curvedLineRendererService.HideLine(this.diplomaticCurvedLineToRender);
                }

                break;
            }

            // The position is known here; it becomes the curve's end point.
            this.empireDiplomaticCenter = (Vector3)empirePosition.GalaxyPosition;

            bool isSameAsHome = false;
            DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            ColonizedStarSystem empireHomeSystem = departmentOfTheInterior.HomeSystem;
            if (empireHomeSystem != null)
            {
                GalaxyPosition currentGalaxyPosition = this.GalaxyStarSystem.StarSystemNode.GalaxyPosition;
                GalaxyPosition empireHomeGalaxyPosition = empireHomeSystem.GalaxyPosition;
                // The curve is not shown when this system is the owner's home system, by matching
                // galaxy X and Y.
                isSameAsHome = empireHomeGalaxyPosition.X == currentGalaxyPosition.X && empireHomeGalaxyPosition.Y == currentGalaxyPosition.Y;
            }

            // The curve is created once with zero points and reused, its shape being set by
            // UpdateScanViewLinePos.
            if (this.diplomaticCurvedLineToRender == null)
            {
                CurvedLineToRender curvedLine = curvedLineRendererService.CreateLine(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, 0, Color.white, Color.white, CurvedLineRendererMaterialIndex);
                this.diplomaticCurvedLineToRender = curvedLine;
            }
            this.UpdateScanViewLinePos();

            if (!this.diplomaticCurvedLineToRender.Visible && !isSameAsHome)
            {
                curvedLineRendererService.ShowLine(this.diplomaticCurvedLineToRender);
            }

            // Only the first matching system is handled.
            break;
        }
    }

    /// <summary>
    /// Seconds of terraforming morph, counted in time steps capped per frame by
    /// ApplyTerraformation.
    /// </summary>
    private float terraformationDuration = 10.0f;

    /// <summary>
    /// Morph time left; OnPlanetTypeChange sets it to the full duration, or to zero when no
    /// terraforming asset is found.
    /// </summary>
    private float terraformationRemainingDuration = 10.0f;

    /// <summary>
    /// When focused, spawns the scan-view effect under the planetoid, publishes the planet's scan
    /// mask as a global shader texture and sizes particles to the planet's radius. When unfocused,
    /// it flags the effect to die, resets the mask to black and destroys the effect after 0.5
    /// seconds.
    /// </summary>
    private void SetupScanViewObject(bool focused)
    {
        if (this.planetoidRenderer == null)
        {
            return;
        }

        if (this.scanViewPlanetMaskTexturePropertyId == -1)
        {
            this.scanViewPlanetMaskTexturePropertyId = HxGlobalShaderState.PropertyToId(GalaxyPlanet.scanViewPlanetMaskTexturePropertyName);
            this.scanViewTexturePropertyId = HxGlobalShaderState.PropertyToId(GalaxyPlanet.scanViewTexturePropertyName);
        }

        if (focused)
        {
            this.scanViewObject = GameObject.Instantiate(this.planetScanViewPrefab) as GameObject;
            this.scanViewObjectParticleShooter = this.scanViewObject.GetComponentInChildren<HxFxParticleShooter>();
            this.scanViewObjectCollider = this.scanViewObject.GetComponentInChildren<HxFxCollider>();
            this.scanViewObject.name = this.Transform.name + GalaxyPlanet.scanViewTexturePropertyName;
            this.scanViewObject.transform.SetParent(this.planetoidRenderer.transform, false);

            Material material = this.planetoidRenderer.Material;
            // The planet material's _ScanView texture becomes the global mask; without one a black
            // texture is used.
            Texture mask = material.GetTexture(this.scanViewTexturePropertyId);
            if (mask)
            {
                HxGlobalShaderState.SetGlobalTexture(this.scanViewPlanetMaskTexturePropertyId, mask);
            }
            else
            {
                HxGlobalShaderState.SetGlobalTexture(this.scanViewPlanetMaskTexturePropertyId, Texture2D.blackTexture);
            }

            this.scanViewObjectParticleShooter.SizeMultiplier = this.planetoidRenderer.ScaledRadius;
        }
        else
        {
            this.scanViewObjectCollider.AddFlags(HxFxCollider.Flags.DieAtTheEndOfIteration);
            HxGlobalShaderState.SetGlobalTexture(this.scanViewPlanetMaskTexturePropertyId, Texture2D.blackTexture);
            GameObject.DestroyObject(this.scanViewObject, 0.5f);
            this.scanViewObject = null;
        }
    }

    private void Planet_OnTerraformed(object sender, PlanetTerraformationEventArgs e)
    {
        this.OnPlanetTypeChange();
    }

    /// <summary>
    /// Hold time in seconds after a GUI notification closes before the morph continues.
    /// </summary>
    private float timeRemainingAfterNotification = 0.0f;
    /// <summary>
    /// Starts the visual change to the planet's new type: it looks up terraformation assets for the
    /// type, gives the planetoid renderer the first one that loads as a PlanetoidAnomaly at zero
    /// strength, and starts the coroutine that ramps it up.
    /// </summary>
    private void OnPlanetTypeChange()
    {
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);

        List<string> assetList = new List<string>();

        var updatedInterpreterContext = new InterpreterContext();
        updatedInterpreterContext.Register("Type", this.Planet.Type);
        mappingService.FillAssetPath(this.Planet, "ClassPlanet.Terraformation", updatedInterpreterContext, assetList);

        PlanetoidAnomaly planetAnomaly = null;
        // Assets are tried in order and the first one that loads as a PlanetoidAnomaly wins.
        for (int i = 0; i < assetList.Count; i++)
        {
            ResourceRequest request = ResourceManager.LoadAsync(assetList[i]);
            planetAnomaly = request.Asset as PlanetoidAnomaly;
            if (planetAnomaly != null)
            {
                break;
            }
        }

        assetList.Clear();

        // With no asset the morph has zero length, so the new body appears once the hold time has
        // passed.
        if (planetAnomaly == null)
        {
            Cyrotor.Diagnostics.LogWarning("Planet terraformation to {0} not found.", this.Planet.Type);
            this.terraformationRemainingDuration = 0.0f;
        }
        else
        {
            this.terraformationRemainingDuration = this.terraformationDuration;
        }
        // Every change starts with a two-second hold.
        this.timeRemainingAfterNotification = 2.0f;

        if (this.planetoidRenderer != null)
        {
            this.planetoidRenderer.AnomalyStrength = 0.0f;
            this.planetoidRenderer.Anomaly = planetAnomaly;
        }

        this.StartCoroutine(this.ApplyTerraformationCoroutine());
    }

    /// <summary>
    /// Calls ApplyTerraformation once per frame until it returns false.
    /// </summary>
    private IEnumerator ApplyTerraformationCoroutine()
    {
        while (this.ApplyTerraformation())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Advances the terraforming morph by one frame and returns false once it has finished and the
    /// new body is built. Progress waits while a GUI notification is current and for two seconds
    /// after it.
    /// </summary>
    private bool ApplyTerraformation()
    {
        // Caps each step at 0.05 s: at 10 fps the 10-second morph advances 0.05 per frame and
        // takes about 20 seconds of real time.
        float timeToProcess = Math.Min(0.05f, Time.deltaTime);
        if (Gui.GuiNotificationService.CurrentGuiNotification != null)
        {
            this.timeRemainingAfterNotification = 2.0f;
        }
        else if (this.timeRemainingAfterNotification > 0.0f)
        {
            this.timeRemainingAfterNotification -= timeToProcess;
        }
        else
        {
            this.terraformationRemainingDuration -= timeToProcess;
        }

        // Finishing clears the effect, rebuilds body and anomalies for the new type, and gives the
        // new body the old body's rotation so the swap does not jump.
        if (this.terraformationRemainingDuration < 0)
        {
            if (this.planetoidRenderer != null)
            {
                this.planetoidRenderer.AnomalyStrength = 0.0f;
                this.planetoidRenderer.Anomaly = null;
            }

            Quaternion rotation = Quaternion.identity;
            if (this.planetTypeObject != null)
            {
                rotation = this.planetTypeObject.transform.rotation;
            }

            var mappingService = Services.GetService<IGalaxyEntityMappingService>();
            Game.AssertNotNull(mappingService);

            var playerEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
            this.CreateOrRegeneratePlanetTypeIFN(mappingService, playerEmpire);
            this.CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);

            if (this.planetTypeObject != null)
            {
                this.planetTypeObject.transform.rotation = rotation;
            }

            return false;
        }

        // Ratio of the morph done: with duration 10 and 7.5 left, strength is 0.25.
        float ratio = 1.0f - this.terraformationRemainingDuration / this.terraformationDuration;
        if (this.planetoidRenderer != null)
        {
            this.planetoidRenderer.AnomalyStrength = ratio;
        }

        return true;
    }

    /// <summary>
    /// Sets the self-rotation speed in degrees per second used by Update when no rotation lerp
    /// runs.
    /// </summary>
    public void SetRotationSpeed(float speed)
    {
        this.rotationSpeedRY = speed;
    }

    /// <summary>
    /// Lerps the orbit to the given rotation and radius over duration seconds. The rotation held
    /// before the first override is saved, taking a running lerp's target as the current value, so
    /// StopAlignment can return to it. The distance is saved on every call.
    /// </summary>
    public void SetCustomRevolution(float duration, Vector3 eulerAngles, float orbitRadius)
    {
        if (!this.isPositionOverriden)
        {
            if (this.revolutionLerpInfo.Enabled)
            {
                this.lastRevolutionRotation = this.revolutionLerpInfo.To;
            }
            else
            {
                this.lastRevolutionRotation = this.Orbit.transform.rotation;
            }
        }

        // Speed is the inverse of the duration: 0.5 seconds gives 2, so the lerp factor reaches 1
        // after 0.5 seconds.
        this.LerpRevolution(Quaternion.Euler(eulerAngles), 1.0f / duration);

        if (this.orbitDistanceLerpInfo.Enabled)
        {
            this.lastOrbitDistance = this.orbitDistanceLerpInfo.To;
        }
        else
        {
            this.lastOrbitDistance = this.OrbitDistance;
        }

        this.LerpOrbitDistance(orbitRadius, 1.0f / duration);

        this.isPositionOverriden = true;
    }

    /// <summary>
    /// Lerps the planet's scale to the given value over duration seconds, first saving the current
    /// scale, or a running lerp's target, for StopAlignment.
    /// </summary>
    public void SetCustomScale(float duration, Vector3 scale)
    {
        if (this.scaleLerpInfo.Enabled)
        {
            this.lastScale = this.scaleLerpInfo.To;
        }
        else
        {
            this.lastScale = this.Scale;
        }

        this.LerpScale(scale, 1.0f / duration);
    }

    /// <summary>
    /// Lines the planet up for system management: orbit at 270° about Y at its initial distance,
    /// initial scale, a random tilt, slow spin and no revolution. Moons align too.
    /// </summary>
    public override void StartAlignment(float duration)
    {
        this.SetCustomRevolution(duration, Vector3.up * 270.0f, InitialOrbitDistance);

        this.SetCustomScale(duration, this.initialScale);

        // Both arguments are integers, so Random.Range returns a whole number of degrees from 0 to
        // 359.
        float rz = UnityEngine.Random.Range(0, 360);
        this.LerpRotation(Quaternion.Euler(rz, 0f, 270f), 1.0f / duration);

        this.playRevolutionAnimation = false;
        this.SetRotationSpeed(this.initialRotationSpeedRY * RotSpeedFactorSystemManagement);

        int moonCount = this.galaxyMoons != null ? this.galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; ++i)
        {
            this.galaxyMoons[i].StartAlignment(duration);
        }
    }

    /// <summary>
    /// Lerps the orbit back to the saved rotation and distance and restores scale and pose. It then
    /// resumes revolution, rotation and the initial spin speed for the planet and its moons.
    /// </summary>
    public override void StopAlignment(float duration)
    {
        this.LerpRevolution(this.lastRevolutionRotation, 1.0f / duration);
        this.circleRenderer.Width = 0.02f;
        this.LerpOrbitDistance(this.lastOrbitDistance, 1.0f / duration);

        this.SetCustomScale(duration, this.lastScale);

        if (this.allowRotationAnimation)
        {
            this.LerpRotation(this.initialRotation, 1.0f / duration);
        }

        this.playRevolutionAnimation = true;
        this.playRotationAnimation = true;
        this.rotationSpeedRY = this.initialRotationSpeedRY;

        int moonCount = this.galaxyMoons != null ? this.galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; ++i)
        {
            this.galaxyMoons[i].StopAlignment(duration);
        }

        this.isPositionOverriden = false;
    }

    /// <summary>
    /// Spreads a system's planets around their orbits: each planet takes the angle for its position
    /// from the registry row for the system's planet count. Example: with 3 planets, the second
    /// uses PlanetSpreadAngles[2][1].
    /// </summary>
    public override void SpreadAlignment(float duration)
    {
        this.RetrievePlanetSpreadAnglesIFN();

        // Holds the number of planets, not an index; it selects the angle row, and the loop finds
        // this planet's position in the list.
        int selectedPlanetIndex = this.Planet.StarSystemNode.Planets.Count;
        int currentPlanetIndex = 0;
        for (int i = 0; i < selectedPlanetIndex; i++)
        {
            if (this.Planet.StarSystemNode.Planets[i] == this.Planet)
            {
                currentPlanetIndex = i;
            }
        }

        if (this.allowRotationAnimation)
        {
            this.LerpRotation(this.initialRotation, 1.0f / duration);
        }

        // These asserts check that the registry provided a row for this planet count and an angle
        // for this position.
        View.Assert(GalaxyPlanet.PlanetSpreadAngles.Count >= selectedPlanetIndex, "Not enough Planet Spread alignment angles in Registry");
        View.Assert(GalaxyPlanet.PlanetSpreadAngles[selectedPlanetIndex - 1].Length > currentPlanetIndex, "Not enough Planet Spread alignment angles in Registry");

        float angle = GalaxyPlanet.PlanetSpreadAngles[selectedPlanetIndex - 1][currentPlanetIndex];

        this.SetCustomRevolution(duration, Vector3.up * angle, InitialOrbitDistance);

        this.SetCustomScale(duration, this.initialScale);

        this.playRevolutionAnimation = false;
        this.playRotationAnimation = true;
        this.SetRotationSpeed(this.initialRotationSpeedRY * RotSpeedFactorSystemManagement);

        int moonCount = this.galaxyMoons != null ? this.galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; ++i)
        {
            this.galaxyMoons[i].StartAlignment(duration);
        }

        this.isPositionOverriden = true;
    }

    /// <summary>
    /// Slows spin to a quarter when focused and multiplies by 4 when unfocused, so a matched pair
    /// restores the speed (9 becomes 2.25, then 9). It also forwards focus to moons and toggles the
    /// scan-view effect.
    /// </summary>
    public override void OnPlanetFocused(bool focused)
    {
        if (focused)
        {
            this.rotationSpeedRY *= RotSpeedFactorPlanetOverview;
        }
        else
        {
            this.rotationSpeedRY *= 4.0f;
        }

        int moonCount = this.galaxyMoons != null ? this.galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; ++i)
        {
            this.galaxyMoons[i].OnMoonFocused(focused);
        }

        this.SetupScanViewObject(focused);
    }

    /// <summary>
    /// Splits the flat registry array into rows of 1, 2, 3 and so on, once for all planets.
    /// </summary>
    private void RetrievePlanetSpreadAnglesIFN()
    {
        if (GalaxyPlanet.PlanetSpreadAngles.Count > 0)
        {
            return;
        }

        float[] angles = Cyrotor.Unity.Runtime.Runtime.Registry.GetArrayValue<float>("View/Galaxy/StarSystemOverview/PlanetAngles", "0");

        // Six values give rows [a0], [a1, a2] and [a3, a4, a5]; a seventh value would be ignored,
        // because a fourth row needs four.
        for (int elementsCount = 1, arrayIndex = 0; angles.Length - arrayIndex >= elementsCount; arrayIndex += elementsCount, elementsCount++)
        {
            float[] anglesForPlanetsCount = new float[elementsCount];
            PlanetSpreadAngles.Add(anglesForPlanetsCount);

            for (int i = 0; i < elementsCount; i++)
            {
                anglesForPlanetsCount[i] = angles[arrayIndex + i];
            }
        }
    }

    private const float RotSpeedFactorSystemManagement = 0.2f;

    private const float RotSpeedFactorPlanetOverview = 0.25f;

    /// <summary>
    /// Orbit rotation before the current override; StopAlignment lerps back to it.
    /// </summary>
    private Quaternion lastRevolutionRotation = new Quaternion();

    /// <summary>
    /// Orbit distance and scale saved by SetCustomRevolution and SetCustomScale for StopAlignment.
    /// </summary>
    private float lastOrbitDistance = 0f;
    private Vector3 lastScale = Vector3.zero;
    /// <summary>
    /// True while an alignment holds the orbit; it stops SetCustomRevolution from overwriting the
    /// saved rotation.
    /// </summary>
    private bool isPositionOverriden = false;

    /// <summary>
    /// Prefab of the orbit object; CreateOrbit throws if it is unset and needs it to carry a
    /// CircleRenderer.
    /// </summary>
    [SerializeField]
    private UnityEngine.Object planetOrbitPrefab;

    [SerializeField]
    private UnityEngine.Object planetScanViewPrefab;

    private bool playRevolutionAnimation = false;

    private bool playRotationAnimation = false;

    /// <summary>
    /// Degrees per second of revolution, derived from orbit distance in RefreshOrbit.
    /// </summary>
    private float revolutionSpeedRY = 0.0f;

    private float rotationSpeedRY = 0.0f;

    /// <summary>
    /// Spin speed chosen in CreateOrbit; alignment scales it and StopAlignment restores it.
    /// </summary>
    private float initialRotationSpeedRY = 0.0f;

    /// <summary>
    /// Each lerp stores From, To, start time and Speed; Update applies it until elapsed time
    /// exceeds 1 / Speed, then disables it.
    /// </summary>
    private LerpInfo<Quaternion> revolutionLerpInfo;

    private LerpInfo<Quaternion> rotationLerpInfo;

    private LerpInfo<float> orbitDistanceLerpInfo;

    private LerpInfo<Vector3> scaleLerpInfo;

    private GameObject orbit = null;

    private CircleRenderer circleRenderer = null;

    /// <summary>
    /// First found among the planet's children in Ignite, then replaced by the one inside each new
    /// body object.
    /// </summary>
    private PlanetoidRenderer planetoidRenderer = null;

    private IGPUColorEvolutionService colorEvolutionService;

    /// <summary>
    /// Body model built for the planet's type; its prefab is kept to detect when a rebuild is
    /// needed.
    /// </summary>
    private GameObject planetTypeObject;

    private GameObject planetTypePrefab;

    /// <summary>
    /// Quality levels from the star system and from this planet's own setting; the renderer uses
    /// the higher one, and either above zero turns on galaxy life and stations.
    /// </summary>
    private int starSystemPlanetoidQualityLevel;

    private int internalPlanetoidQualityLevel;

    /// <summary>
    /// Camera anchor object and the prefab it came from, rebuilt only when the mapped prefab
    /// changes.
    /// </summary>
    private GameObject cameraAnchorsObject = null;

    private GameObject cameraAnchorsPrefab = null;

    /// <summary>
    /// Weak reference set in Ignite and cleared in Release; handlers read the active player's
    /// empire through it.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

    /// <summary>
    /// Scale and planetoid tilt restored by the alignment methods.
    /// </summary>
    private Vector3 initialScale;

    private Quaternion initialRotation;

    /// <summary>
    /// Looks up the shader property ids once for all instances.
    /// </summary>
    protected override void Awake()
    {
        if (layerIndexPropertyId == -1)
        {
            layerIndexPropertyId = HxGlobalShaderState.PropertyToId("_LayerIndex");
            scanViewIntensityPropertyId = HxGlobalShaderState.PropertyToId("_ScanViewIntensity");
        }
    }

    /// <summary>
    /// Packs the orbit colour slot into red and green and the star system status index into blue
    /// and alpha, low byte first. Example: slot 300 gives red 44 and green 1. While no slot is held
    /// (-1) both come out as 255.
    /// </summary>
    public UnityEngine.Color32 GetEncodedInfoColor()
    {
        int statusIndex = this.GalaxyStarSystem != null ? this.GalaxyStarSystem.StatusColorIndex : 0;
        int lowByteMask = 0xff;
        int highByteMask = 0xff00;
        var encodedInfo = new UnityEngine.Color32((byte)(this.orbitColorIndex & lowByteMask), (byte)((this.orbitColorIndex & highByteMask) >> 8), (byte)(statusIndex & lowByteMask), (byte)((statusIndex & highByteMask) >> 8));

        return encodedInfo;
    }

    /// <summary>
    /// Coroutine that finishes setup after the base Ignite: it caches transform and scale, gets
    /// services, subscribes to planet and player events, builds the orbit, then body, anomalies and
    /// camera anchors, and starts the diplomatic line.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);
        this.Transform = this.transform;
        this.Scale = this.Transform.localScale;
        this.initialScale = this.Scale;
        this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);

        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);

        this.playerControllerRepository.Target.ActivePlayerControllerChange += this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;

        this.planetoidRenderer = this.Transform.GetComponentInChildren<PlanetoidRenderer>();

        var planet = this.Planet;
        View.AssertNotNull(planet);
        planet.OnTerraformed += new EventHandler<PlanetTerraformationEventArgs>(this.Planet_OnTerraformed);
        planet.OnPlanetDestroyed += new EventHandler(this.Planet_OnPlanetDestroyed);
        planet.AnomaliesCollectionChanged += new CollectionChangeEventHandler(this.Planet_AnomaliesCollectionChanged);

        // CreateOrbit needs Transform cached above, and must run before the body is built, which
        // parents objects under the planet.
        this.CreateOrbit();

        this.playRevolutionAnimation = true;
        this.playRotationAnimation = true;
        var playerEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);
        // The body must be built before anomalies, which are parented under it.
        this.CreateOrRegeneratePlanetTypeIFN(mappingService, playerEmpire);
        this.CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);
        this.CreateOrRegeneratePlanetCameraAnchorsIFN();

        this.UpdateScanView();
    }

    /// <summary>
    /// Undoes Ignite: unsubscribes handlers, frees the colour slot, releases the diplomatic line,
    /// galaxy life and anomalies, and destroys the orbit object.
    /// </summary>
    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        if (this.GalaxyStarSystem != null && this.GalaxyStarSystem.StarSystemNode != null)
        {
            this.GalaxyStarSystem.StarSystemNode.Exploration.OnStateChanged -= this.EntityExploration_OnStateChanged;
        }

        var planet = this.Planet;
        if (planet != null)
        {
            planet.OnTerraformed -= this.Planet_OnTerraformed;
            planet.OnPlanetDestroyed -= this.Planet_OnPlanetDestroyed;
            planet.AnomaliesCollectionChanged -= this.Planet_AnomaliesCollectionChanged;
        }

        // The player repository is unsubscribed after the base release and only if it is still
        // alive.
        base.Release(unbindType);

        if (this.playerControllerRepository.IsAlive)
        {
            this.playerControllerRepository.Target.ActivePlayerControllerChange -= this.IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        }

        this.playerControllerRepository = null;

        if (this.orbitColorIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.orbitColorIndex);
        }

        this.ReleaseScanView();
        this.ReleaseGalaxyLife();
        this.DestroyAnomalyGameObjects();

        this.colorEvolutionService = null;
        this.circleRenderer = null;

        if (this.Orbit != null)
        {
            GameObject.Destroy(this.Orbit);
            this.Orbit = null;
        }

        this.galaxyMoons = null;
        this.Transform = null;
    }

    /// <summary>
    /// Places the planet at the orbit distance, redraws the orbit circle, and sets revolution speed
    /// to 1 / distance^1.5 degrees per second. Example: distance 4 gives 1 / 8 = 0.125.
    /// </summary>
    public override void RefreshOrbit()
    {
        this.Transform.localPosition = Vector3.forward * this.OrbitDistance;
        this.circleRenderer.Draw(Vector3.zero, this.OrbitDistance);

        // At distance zero the previous revolution speed is kept.
        if (OrbitDistance > 0)
        {
            revolutionSpeedRY = 1.0f / (float)Math.Pow(OrbitDistance, 1.5);
        }
    }

    /// <summary>
    /// Stores the star system's level, then updates the renderer quality, galaxy life and anomaly
    /// visibility that depend on it.
    /// </summary>
    public override void SetStarSystemQualityLevel(int qualityLevel)
    {
        base.SetStarSystemQualityLevel(qualityLevel);
        this.starSystemPlanetoidQualityLevel = qualityLevel;
        this.UpdatePlanetoidToRender();
        this.UpdateGalaxyLife();
        this.UpdateAnomalyGameObjectState();
    }

    /// <summary>
    /// Same as the star system setter, for this planet's own quality level.
    /// </summary>
    public override void SetInternalQualityLevel(int qualityLevel)
    {
        base.SetInternalQualityLevel(qualityLevel);
        this.internalPlanetoidQualityLevel = qualityLevel;
        this.UpdatePlanetoidToRender();
        this.UpdateGalaxyLife();
        this.UpdateAnomalyGameObjectState();
    }

    /// <summary>
    /// Hides the planetoid and its orbit circle when the star system is culled.
    /// </summary>
    public override void SetStarSystemCullingVisibility(bool visibility)
    {
        if (this.planetoidRenderer != null)
        {
            this.planetoidRenderer.Hidden = !visibility;
        }

        if (this.circleRenderer != null)
        {
            this.circleRenderer.Hidden = !visibility;
        }
    }

    /// <summary>
    /// Runs when the planet gets its star system, and again each time a new body is built. It
    /// registers the colour slot once, moves the orbit under the star system, takes its quality
    /// level and refreshes visuals and the diplomatic line.
    /// </summary>
    protected override void OnGalaxyStarSystemSetted()
    {
        if (this.orbitColorIndex == -1)
        {
            this.orbitColorIndex = this.colorEvolutionService.RegisterColorSlot(new Color(0f, 0f, 0f, 0f));
        }

        // Reparenting keeps world scale, so the orbit's local scale is restored afterwards to make
        // it follow the star system's scale.
        var localScale = this.OrbitTransform.localScale;
        this.OrbitTransform.parent = this.GalaxyStarSystem.transform;
        this.OrbitTransform.localScale = localScale;

        this.starSystemPlanetoidQualityLevel = this.GalaxyStarSystem.PlanetoidQualityLevel;
        this.UpdatePlanetoidToRender();

        var orbitColor = GetEncodedInfoColor();

        if (this.circleRenderer != null)
        {
            this.circleRenderer.Color = orbitColor;
        }

        MajorEmpire playerEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;

        // Every known exploration state passes; only an unknown value throws.
        switch (this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire])
        {
            case EntityExploration.State.Unrevealed:
                break;

            case EntityExploration.State.Localized:
            case EntityExploration.State.Identified:
            case EntityExploration.State.PartiallyRevealed:
            case EntityExploration.State.Revealed:
            case EntityExploration.State.Owned:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        this.UpdateVisualAccordingToExplorationAndLayer();
        this.UpdateScanView();
    }

    /// <summary>
    /// Instantiates the orbit object and puts it between the planet and its former parent at the
    /// star system's position. It gives the orbit a random tilt and heading, picks a spin speed and
    /// tilt, and places the planet at its distance.
    /// </summary>
    private void CreateOrbit()
    {
        if (this.planetOrbitPrefab == null)
        {
            throw new NullReferenceException("planetOrbitPrefab");
        }

        this.Orbit = Instantiate(this.planetOrbitPrefab) as GameObject;
        this.Orbit.name = this.Transform.name + "_Orbit";
        // The orbit takes the planet's parent, then the planet becomes the orbit's child, so
        // turning the orbit makes the planet revolve.
        this.OrbitTransform.parent = this.Transform.parent;
        this.Transform.parent = this.OrbitTransform;
        this.OrbitTransform.position = (Vector3)this.Planet.StarSystemNode.GalaxyPosition;
        this.circleRenderer = this.Orbit.GetComponent<CircleRenderer>();
        if (this.circleRenderer == null)
        {
            throw new MissingComponentException("circleRenderer");
        }

        this.OrbitTransform.rotation = Quaternion.Euler(
            UnityEngine.Random.Range(-5f, 5f),
            UnityEngine.Random.Range(0f, 360f),
            UnityEngine.Random.Range(-5f, -5f));
        if (this.allowRotationAnimation)
        {
            // Outer orbits spin faster: orbit 3 gives (1.2 + 0.6) × 5 = 9, plus a random 0 to 1.5
            // degrees per second.
            this.rotationSpeedRY = (1.2f + this.Planet.Orbit * RotSpeedFactorSystemManagement) * 5.0f + UnityEngine.Random.Range(0, 1.5f);
            this.initialRotationSpeedRY = this.rotationSpeedRY;

            if (this.planetoidRenderer != null)
            {
                this.initialRotation = Quaternion.Euler(UnityEngine.Random.Range(-15f, 15f), 0, UnityEngine.Random.Range(-15f, 15f));
                this.planetoidRenderer.transform.localRotation = initialRotation;
            }
        }
        this.UpdatePlanetoidToRender();

        this.RefreshOrbit();
    }

    /// <summary>
    /// Per frame it advances lerps or free motion, scales the planet's distance and size by
    /// visibility from shader globals, then refreshes anomalies, the diplomatic line, orbital
    /// stations and the pirate lair.
    /// </summary>
    private void Update()
    {
        // A running revolution lerp takes precedence; free revolution resumes once it ends.
        if (this.revolutionLerpInfo.Enabled && this.OrbitTransform != null)
        {
            float elapsedTime = Time.time - this.revolutionLerpInfo.StartTime;
            // Slerp clamps the factor to 1, so the last frames past the end hold the target.
            this.OrbitTransform.rotation = Quaternion.Slerp(this.revolutionLerpInfo.From, this.revolutionLerpInfo.To, elapsedTime * this.revolutionLerpInfo.Speed);
            if (elapsedTime > 1.0f / this.revolutionLerpInfo.Speed)
            {
                this.revolutionLerpInfo.Enabled = false;
            }
        }
        else if (this.playRevolutionAnimation && this.GalaxyStarSystem != null)
        {
            // Free revolution turns about the orbit's own up axis, scaled by the star system's
            // multiplier.
            this.OrbitTransform.Rotate(Vector3.up * this.revolutionSpeedRY * this.GalaxyStarSystem.PlanetRevolutionSpeedMultiplier * Time.deltaTime);
        }

        if (this.allowRotationAnimation)
        {
            if (this.rotationLerpInfo.Enabled)
            {
                float elapsedTime = Time.time - this.rotationLerpInfo.StartTime;
                if (this.planetoidRenderer != null)
                {
                    this.planetoidRenderer.transform.localRotation = Quaternion.Slerp(this.rotationLerpInfo.From, this.rotationLerpInfo.To, elapsedTime * this.rotationLerpInfo.Speed);
                }
                if (elapsedTime > 1.0f / this.rotationLerpInfo.Speed)
                {
                    this.rotationLerpInfo.Enabled = false;
                }
            }
            else if (this.playRotationAnimation && this.planetoidRenderer != null)
            {
                this.planetoidRenderer.transform.Rotate(Vector3.up * this.rotationSpeedRY * Time.deltaTime);
            }
        }

        // The distance lerp updates OrbitDistance and redraws the circle; the planet position set
        // here is replaced by the visibility pass below.
        if (this.orbitDistanceLerpInfo.Enabled)
        {
            float elapsedTime = Time.time - this.orbitDistanceLerpInfo.StartTime;
            this.OrbitDistance = Mathf.Lerp(this.orbitDistanceLerpInfo.From, this.orbitDistanceLerpInfo.To, elapsedTime * this.orbitDistanceLerpInfo.Speed);
            this.Transform.localPosition = Vector3.forward * this.OrbitDistance;
            this.circleRenderer.Draw(Vector3.zero, this.OrbitDistance);

            if (elapsedTime > 1.0f / this.orbitDistanceLerpInfo.Speed)
            {
                this.orbitDistanceLerpInfo.Enabled = false;
            }
        }
        if (this.scaleLerpInfo.Enabled)
        {
            float elapsedTime = Time.time - this.scaleLerpInfo.StartTime;
            this.Scale = Vector3.Lerp(this.scaleLerpInfo.From, this.scaleLerpInfo.To, elapsedTime * this.scaleLerpInfo.Speed);
            this.Transform.localScale = this.Scale;

            if (elapsedTime > 1.0f / this.scaleLerpInfo.Speed)
            {
                this.scaleLerpInfo.Enabled = false;
            }
        }

        // update visibility
        // x = current interpolated layer value
        float currentOrbitDistance = this.OrbitDistance;
        var layerIndexVec4 = HxGlobalShaderState.GetGlobalVector(layerIndexPropertyId, true);
        float scanViewIntensity = HxGlobalShaderState.GetGlobalFloat(scanViewIntensityPropertyId, true);
        // Visible from layer -1.01 up to 4.99: at 0 the factor is 1, at 4.5 it is 0.49 and at 5 it
        // is 0. The star-system version fades out between layers 1 and 2.
        float galaxyVisible = Mathf.Clamp01(layerIndexVec4.x + 1.01f) * Mathf.Clamp01(4.99f - layerIndexVec4.x);
        float starSystemVisible = Mathf.Clamp01(layerIndexVec4.x + 1.01f) * Mathf.Clamp01(2.0f - layerIndexVec4.x);
        // The scan-view intensity picks between the galaxy and star-system visibility curves.
        float totalVisiblePlanet = Mathf.Lerp(galaxyVisible, starSystemVisible, scanViewIntensity);
        currentOrbitDistance = Mathf.Lerp(0.0f, this.OrbitDistance, totalVisiblePlanet);
        // These writes override the lerped position and scale every frame, shrinking the planet
        // towards the orbit centre as visibility drops.
        this.Transform.localPosition = Vector3.forward * currentOrbitDistance;
        this.Transform.localScale = Vector3.Lerp(Vector3.zero, this.Scale, totalVisiblePlanet);
        this.UpdatePlanetoidToRender();

        if (this.anomalies != null)
        {
            this.UpdateAnomalyGameObjectState();
        }

        // A pending full update replaces this frame's endpoint refresh.
        if (this.scanViewDirty) 
        {
            this.UpdateScanView();
            this.scanViewDirty = false;
        }
        else
        {
            this.UpdateScanViewLinePos();
        }

        this.UpdateOrbitalStations();
        // The lair uses the visibility-scaled distance, so it shrinks inwards with the planet.
        this.UpdatePirateLairsPosition(currentOrbitDistance);
    }

    /// <summary>
    /// The lerp starts from the current value, so starting one mid-lerp continues without a jump;
    /// the default speed of 2 finishes in half a second.
    /// </summary>
    private void LerpScale(Vector3 to, float speed = 2.0f)
    {
        this.scaleLerpInfo.To = to;
        this.scaleLerpInfo.From = this.Scale;
        this.scaleLerpInfo.StartTime = Time.time;
        this.scaleLerpInfo.Speed = speed;
        this.scaleLerpInfo.Enabled = true;
    }

    private void LerpOrbitDistance(float to, float speed = 2.0f)
    {
        this.orbitDistanceLerpInfo.To = to;
        this.orbitDistanceLerpInfo.From = this.OrbitDistance;
        this.orbitDistanceLerpInfo.StartTime = Time.time;
        this.orbitDistanceLerpInfo.Speed = speed;
        this.orbitDistanceLerpInfo.Enabled = true;
    }

    /// <summary>
    /// Starts from the orbit's current rotation; OrbitTransform must exist.
    /// </summary>
    private void LerpRevolution(Quaternion to, float speed = 2.0f)
    {
        this.revolutionLerpInfo.To = to;
        this.revolutionLerpInfo.From = this.OrbitTransform.rotation;
        this.revolutionLerpInfo.StartTime = Time.time;
        this.revolutionLerpInfo.Speed = speed;
        this.revolutionLerpInfo.Enabled = true;
    }

    /// <summary>
    /// Without a planetoid renderer the lerp starts from identity.
    /// </summary>
    private void LerpRotation(Quaternion to, float speed = 2.0f)
    {
        this.rotationLerpInfo.To = to;
        if (this.planetoidRenderer != null)
        {
            this.rotationLerpInfo.From = this.planetoidRenderer.transform.localRotation;
        }
        else
        {
            this.rotationLerpInfo.From = Quaternion.identity;
        }
        this.rotationLerpInfo.StartTime = Time.time;
        this.rotationLerpInfo.Speed = speed;
        this.rotationLerpInfo.Enabled = true;
    }

    /// <summary>
    /// Pushes population fill, quality level, encoded info colour and sun lighting into the
    /// planetoid renderer.
    /// </summary>
    private void UpdatePlanetoidToRender()
    {
        if (this.planetoidRenderer != null)
        {
            if (this.Planet.ColonizedPlanet != null)
            {
                // The floor of 0.1 avoids dividing by zero; population 3 of 12 gives 0.25, and the
                // ratio never exceeds 1.
                float max = Math.Max(0.1f, this.Planet.ColonizedPlanet.MaxPopulation);
                float count = this.Planet.ColonizedPlanet.PopulationCount;
                float popholdRatio = Math.Min(1.0f, count / max);

                this.planetoidRenderer.PopulationRatio = popholdRatio;
            }
            else
            {
                this.planetoidRenderer.PopulationRatio = 0f;
            }

            // The renderer uses the higher of the two quality levels.
            this.planetoidRenderer.QualityLevel = Math.Max(this.internalPlanetoidQualityLevel, this.starSystemPlanetoidQualityLevel);

            int lowByteMask = 0xff;
            int highByteMask = 0xff00;
            var statusIndex = this.GalaxyStarSystem != null ? this.GalaxyStarSystem.StatusColorIndex : 0;
            // Same packing as GetEncodedInfoColor.
            Color32 encodedInfo = new Color32((byte)(this.orbitColorIndex & lowByteMask), (byte)((this.orbitColorIndex & highByteMask) >> 8), (byte)(statusIndex & lowByteMask), (byte)((statusIndex & highByteMask) >> 8));
            this.planetoidRenderer.EncodedInfoColor = encodedInfo;

            if (this.GalaxyStarSystem != null)
            {
                this.planetoidRenderer.SunPosition = this.GalaxyStarSystem.Position;
                this.planetoidRenderer.SunColor = this.GalaxyStarSystem.SunColor;
                this.planetoidRenderer.SunIntensity = this.GalaxyStarSystem.SunIntensity;
            }
        }
    }

    /// <summary>
    /// Builds the camera anchor object for this planet from the mapped prefab, replacing an older
    /// one only when the prefab changes. It is not gated on exploration.
    /// </summary>
    private void CreateOrRegeneratePlanetCameraAnchorsIFN()
    {
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);

        GameObject prefab = mappingService.GetPrefab(this.Planet, "ClassPlanet.CameraAnchors", null);

        // Matching prefabs, including both null, mean nothing to do.
        if (this.cameraAnchorsPrefab == prefab)
        {
            return;
        }

        if (this.cameraAnchorsObject != null)
        {
            this.DestroyPlanetCameraAnchors();
            Game.Assert(this.cameraAnchorsObject == null);
            Game.Assert(this.cameraAnchorsPrefab == null);
        }

        if (prefab == null)
        {
            return;
        }

        this.cameraAnchorsPrefab = prefab;
        this.cameraAnchorsObject = UnityEngine.Object.Instantiate(this.cameraAnchorsPrefab);
        Game.AssertNotNull(this.cameraAnchorsObject);
        this.cameraAnchorsObject.name = mappingService.LastInstanciedObjectAssetName;

        // Parented at the planet's origin with no rotation.
        this.cameraAnchorsObject.transform.parent = this.Transform;
        this.cameraAnchorsObject.transform.localPosition = Vector3.zero;
        this.cameraAnchorsObject.transform.localRotation = Quaternion.identity;
    }

    private void DestroyPlanetCameraAnchors()
    {
        if (this.cameraAnchorsObject != null)
        {
            GameObject.DestroyImmediate(this.cameraAnchorsObject);
            this.cameraAnchorsObject = null;
            this.cameraAnchorsPrefab = null;
        }
    }

    /// <summary>
    /// Builds the body model when the system is explored, or removes it when not. A new body
    /// supplies a new planetoid renderer with a random tilt and re-runs OnGalaxyStarSystemSetted.
    /// </summary>
    private void CreateOrRegeneratePlanetTypeIFN(IGalaxyEntityMappingService mappingService, MajorEmpire playerEmpire)
    {
        bool planetExplored = this.GalaxyStarSystem != null ? this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire] >= EntityExploration.State.PartiallyRevealed : false;
        // Unexplored planets map to no prefab, so an existing body is destroyed below.
        GameObject prefab = planetExplored ? mappingService.GetPrefab(this.Planet, "ClassPlanet.Body", null) : null;
        if (prefab == this.planetTypePrefab)
        {
            return;
        }

        if (this.planetTypePrefab != null)
        {
            this.DestroyPlanetType();
            Game.Assert(this.planetTypeObject == null);
            Game.Assert(this.planetTypePrefab == null);
        }

        if (prefab == null)
        {
            return;
        }

        // The prefab is stored before the re-run of OnGalaxyStarSystemSetted, which calls back
        // into this method; the match makes that nested call return early.
        this.planetTypePrefab = prefab;
        this.planetTypeObject = UnityEngine.Object.Instantiate(this.planetTypePrefab);
        Game.AssertNotNull(this.planetTypeObject);
        this.planetTypeObject.name = this.Planet.ToString();
        Transform planetTypeTransform = this.planetTypeObject.transform;
        planetTypeTransform.parent = this.Transform;
        planetTypeTransform.localPosition = Vector3.zero;
        planetTypeTransform.localScale = Vector3.one;

        // The body's renderer replaces the previous one, so later renderer updates act on the new
        // body.
        this.planetoidRenderer = this.planetTypeObject.transform.GetComponentInChildren<PlanetoidRenderer>();
        if (this.planetoidRenderer != null)
        {
            this.planetoidRenderer.transform.localRotation = Quaternion.Euler(UnityEngine.Random.Range(-15f, 15f), 0, UnityEngine.Random.Range(-15f, 15f));
        }

        this.UpdatePlanetoidToRender();

        if (this.GalaxyStarSystem != null)
        {
            this.OnGalaxyStarSystemSetted();
        }

        // The diplomatic line is rebuilt on the next Update.
        this.scanViewDirty = true;
    }

    /// <summary>
    /// Destroys the body object immediately along with its children and clears the references that
    /// point into it.
    /// </summary>
    private void DestroyPlanetType()
    {
        if (this.planetTypeObject != null)
        {
            GameObject.DestroyImmediate(this.planetTypeObject);
            this.planetTypeObject = null;
            this.planetTypePrefab = null;
            this.planetoidRenderer = null;
            // The anomaly instances were children of the body and are already gone, so their
            // entries are only dropped.
            this.ForgetAnomalyGameObjects();
            this.orbitalStations.Clear();
        }
    }

    /// <summary>
    /// Colonization changes mark the diplomatic line for a full update on the next frame.
    /// </summary>
    private void StarSystemNode_OnColonizationChanged(object sender)
    {
        this.scanViewDirty = true;
    }

    /// <summary>
    /// Only exploration changes for the active player's empire trigger a visual update.
    /// </summary>
    private void EntityExploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        MajorEmpire localPlayer = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        if (e.Empire != localPlayer)
        {
            return;
        }

        this.UpdateVisualAccordingToExplorationAndLayer();
        this.scanViewDirty = true;
    }

    /// <summary>
    /// A new active player changes what is explored and known, so visuals and the diplomatic line
    /// update at once.
    /// </summary>
    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.UpdateVisualAccordingToExplorationAndLayer();
        this.UpdateScanView();
    }

    /// <summary>
    /// Rebuilds body and anomalies, shows or hides the pirate lair, and fades the orbit colour to
    /// transparent unless the player has Revealed or Owned the system. It needs a star system.
    /// </summary>
    private void UpdateVisualAccordingToExplorationAndLayer()
    {
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);
        MajorEmpire playerEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        this.CreateOrRegeneratePlanetTypeIFN(mappingService, playerEmpire);
        this.CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);

        // Pirate Lairs must be visible only when the planet is explored;
        ShowOrHidePirateLairAccordingToExploration(playerEmpire);

        // Orbit colour is visible only for Revealed and Owned; the lower states set alpha to zero.
        bool colorActive = true;
        switch (this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire])
        {
            case EntityExploration.State.Unrevealed:
            case EntityExploration.State.Localized:
            case EntityExploration.State.Identified:
            case EntityExploration.State.PartiallyRevealed:
                colorActive = false;
                break;

            case EntityExploration.State.Revealed:
            case EntityExploration.State.Owned:
                break;
        }

        Color orbitColor = this.GalaxyStarSystem.OrbitColor;
        if (!colorActive)
        {
            orbitColor.a = 0;
        }

        // The colour slot is moved to the new colour; 0.05 is passed as given.
        this.colorEvolutionService.ChangeColorSlot(this.orbitColorIndex, orbitColor, 0.05f);
        // Re-places the planet and redraws the orbit circle with the current distance.
        this.RefreshOrbit();
    }
}
