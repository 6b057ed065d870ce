/*
 * Represents one encounter flotilla in the 3D scene and keeps its pose in step with its ships.
 * Ignite, a coroutine, must run first: it builds a motion controller from the flotilla's
 * trajectory, creates and ignites one ship object per encounter ship and records their formation
 * bounds. It then sets up alterations, a positioning controller over the alive ships and a row of
 * fake area-of-effect targets sized to those bounds. From then on the pose is the positioning
 * controller's average over the ships, and the cached ship list is re-filtered after ships are
 * destroyed, but only while the director is not using the flotilla. Release tears all of it down
 * and returns the object to its un-ignited state.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;

using Cyrotor;
using Cyrotor.Math;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

using Exception = Cyrotor.Diagnostics.Exception;

public class GalaxyEncounterFlotilla : GalaxyEncounterEntity, IMotionControllerHolder, IEncounterEntityFlotilla, IGuiBattleCardHolder, IEncounterEntityGroup
{
    #region Static Fields
    private static readonly string GalaxyEncounterShipPrefabName = "Prefabs/Game/Encounter/GalaxyEncounterShip";
    private static readonly string AOEFakeTargetPrefabName = "Prefabs/Game/Encounter/AOEWeaponFakeTarget";
    #endregion

    #region Fields
    /// <summary>
    /// Set once any ship reports its destruction complete, and nothing here clears it. From then on
    /// the cached ship list is re-filtered on each UpdatePositionAndRotation and
    /// SetUsedByDirector(false) call made while the director is not using the flotilla.
    /// </summary>
    private bool positioningControllerNeedsToBeRefreshed;
    private GalaxyEncounterEntityPositioningController positioningController;

    private EncounterFlotillaMotionController flotillaMotionController;
    private bool isIgnited;
    /// <summary>
    /// One slot per encounter ship, in the same order; a slot stays null when the instantiated
    /// prefab has no GalaxyEncounterShip component.
    /// </summary>
    private GalaxyEncounterShip[] ships;
    private ReadOnlyCollection<GalaxyEncounterShip> cachedShips;
    private EncounterFlotilla encounterFlotilla;
    private GalaxyEncounterGroup galaxyEncounterGroup;
    /// <summary>
    /// Null until InitFakeTargets runs on an active flotilla, and null again after Release; kept
    /// sorted by descending z offset.
    /// </summary>
    private List<FakeGalaxyTarget> fakeGalaxyTargets;

    #endregion    

    #region Constructors
    public GalaxyEncounterFlotilla() : base()
    {
    }

    #endregion

    #region Public Properties   
    public EncounterFlotillaMotionController FlotillaMotionController
    {
        get
        {
            return flotillaMotionController;
        }
    }

    public EncounterEntityMotionController MotionController
    {
        get
        {
            return flotillaMotionController;
        }
    }

    #endregion

    #region Public Methods 
    /// <summary>
    /// Prefers the positioning controller, which exists from the end of Ignite until Release, then
    /// the motion controller, then the base pose. The positioning result is used even when no ship
    /// passes the filter at that time, and the pose is then the origin with identity rotation.
    /// </summary>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0)
    {
        if (positioningController != null)
        {
            this.positioningController.ComputePositionAndRotationAtTime(time, out position, out rotation);
        }
        else if (MotionController != null)
        {
            MotionController.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
        }
        else
        {
            base.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
        }
    }

    /// <summary>
    /// The controller is null before Ignite and after Release, so calls outside that span do
    /// nothing.
    /// </summary>
    public void UpdateMotionController(double currentTime)
    {
        if (MotionController != null)
        {
            MotionController.Update(currentTime);
        }
    }

    /// <summary>
    /// When the director lets go of the flotilla, a pending ship-list refresh is applied at once
    /// instead of waiting for the next update.
    /// </summary>
    public override void SetUsedByDirector(bool used)
    {
        base.SetUsedByDirector(used);

        if (this.isUsedByDirector == false && this.positioningControllerNeedsToBeRefreshed)
        {
            this.positioningController.RefreshSubEntitiesUsedForPositionning();
        }
    }

    /// <summary>
    /// Leaves Position and Rotation unchanged when the cached list holds no ship, so an emptied
    /// flotilla keeps its last pose.
    /// </summary>
    public override void UpdatePositionAndRotation(double currentTime)
    {
        if (this.positioningController == null)
        {
            return;
        }

        if (this.positioningControllerNeedsToBeRefreshed && this.isUsedByDirector == false)
        {
            this.positioningController.RefreshSubEntitiesUsedForPositionning();
        }

        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;

        if (this.positioningController.ComputePositionAndRotation(out position, out rotation))
        {
            Position = position;
            Rotation = rotation;
        }
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Throws when the trajectory or its Bezier path is missing or the path is not valid. Ignite
    /// calls this before building ships, so an invalid trajectory stops the whole sequence.
    /// </summary>
    private void BuildMotionController()
    {
        if (encounterFlotilla.Trajectory == null || encounterFlotilla.Trajectory.BezierPath == null || encounterFlotilla.Trajectory.BezierPath.IsValid == false)
        {
            throw new Exception("The flotilla is not linked to a valid trajectory.");
        }

        this.flotillaMotionController = new EncounterFlotillaMotionController(encounterFlotilla.Trajectory.BezierPath);
    }

    private void ReleaseMotionController()
    {
        if (flotillaMotionController != null)
        {
            flotillaMotionController.Dispose();
            flotillaMotionController = null;
        }
    }
    #endregion

    #region IEncounterEntityGroup Members

    public GalaxyEncounterGroup GalaxyEncounterGroup
    {
        get
        {
            return galaxyEncounterGroup;
        }
    }

    public EncounterFlotilla EncounterFlotilla
    {
        get
        {
            return encounterFlotilla;
        }
    }

    public override EncounterEntity EncounterEntity
    {
        get
        {
            return encounterFlotilla;
        }
    }

    public GalaxyEncounterShip[] Ships
    {
        get
        {
            return ships;
        }
    }
    #endregion

    #region IEncounterEntity Members

    public override StaticString Name
    {
        get
        {
            return this.encounterFlotilla.TrajectoryDefinition.Name;
        }
    }

    public override IEncounterEntity Parent
    {
        get
        {
            return galaxyEncounterGroup;
        }
    }

    public override IEnumerable<IEncounterEntity> SubEntities
    {
        get
        {
            return ships;
        }
    }
    #endregion

    #region IEncounterEntityFlotilla

    public GameEntityGUID FlotillaEncounterGUID
    {
        get
        {
            return EncounterEntityGUID;
        }
    }
    #endregion

    #region Public/Protected Methods
    public System.Collections.IEnumerator Ignite(EncounterFlotilla encounterFlotilla, GalaxyEncounterGroup parentGroup, IGalaxyEncounterEntityRepository entityRepository)
    {
        if (encounterFlotilla == null)
        {
            throw new ArgumentNullException("encounterFlotilla");
        }

        // Starts the bounds inverted so the first UpdateFormationBounds call replaces every
        // component with that ship's position.
        FormationBoundMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        FormationBoundMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        EncounterEntityGUID = encounterFlotilla.EncounterEntityGUID;
        this.encounterFlotilla = encounterFlotilla;
        galaxyEncounterGroup = parentGroup;
        BuildMotionController();
        LocalBounds = new Bounds();

        // BuildShips
        this.ships = new GalaxyEncounterShip[this.encounterFlotilla.Ships.Length];
        for (int shipIndex = 0; shipIndex < this.encounterFlotilla.Ships.Length; shipIndex++)
        {
            EncounterShip encounterShip = this.encounterFlotilla.Ships[shipIndex];

            GameObject galaxyEncounterShipPrefab = Resources.Load(GalaxyEncounterShipPrefabName) as GameObject;
            // Keeping the prefab inactive makes each clone start inactive, so its scripts only
            // wake after it has been parented and placed below.
            if (galaxyEncounterShipPrefab.activeSelf)
            {
                Diagnostics.LogError("The game object inside the prefab {0} should be deactivated.", galaxyEncounterShipPrefab.name);
                galaxyEncounterShipPrefab.SetActive(false);
            }

            GameObject shipGameObject = GameObject.Instantiate(galaxyEncounterShipPrefab);
            shipGameObject.name = "Ship#" + encounterShip.Ship.GUID;
            GalaxyEncounterShip galaxyShip = shipGameObject.GetComponent<GalaxyEncounterShip>();
            if (galaxyShip == null)
            {
                Diagnostics.LogError("The game object inside the prefab {0} should have a {1} component.", galaxyEncounterShipPrefab.name, typeof(GalaxyEncounterShip).ToString());
            }

            if (galaxyShip != null)
            {
                // Ships are parented to the flotilla's own parent, which makes them siblings of
                // the flotilla rather than its children, and they start with a zeroed local pose.
                shipGameObject.transform.parent = this.transform.parent;
                shipGameObject.transform.localPosition = Vector3.zero;
                shipGameObject.transform.localRotation = Quaternion.identity;
                shipGameObject.SetActive(true);

                // The ship's ignite sequence is yielded before the ship is registered, stored and
                // subscribed to.
                yield return galaxyShip.Ignite(encounterShip, this, entityRepository);

                entityRepository.Register(galaxyShip);
                this.ships[shipIndex] = galaxyShip;

                galaxyShip.DestructionComplete += this.GalaxyEncounterShip_DestructionComplete;

                // Add the encounter ship position/extents to the formation Bounds
                // We do not take in account the rotation of individual ships
                UpdateFormationBounds(encounterShip.FormationPosition, Vector3.zero);

                // Yields once more after each ship that was built; skipped ships add no yield.
                yield return null;
            }
        }

        // Compute offsets to be at an equivalent distance for each link 
        this.flotillaMotionController.ComputeDistanceOffsetFromFollowers();
        // Places the motion controller at time zero once every ship has been ignited and the
        // follower offsets have been computed.
        this.flotillaMotionController.Update(0);

        yield return this.BuildAlterationController();

        // Built after the ships so that its first refresh filters the complete set.
        this.InitPositioningController();

        // Needs the final formation bounds and the motion controller, so it comes last.
        InitFakeTargets();

        isIgnited = true;
    }

    /// <summary>
    /// Runs the base release first. Each non-null ship is then released and destroyed at once, the
    /// fake targets are destroyed and both controllers are disposed; the ship array and the target
    /// list end as null.
    /// </summary>
    public override void Release()
    {
        base.Release();
        encounterFlotilla = null;

        if (ships != null)
        {
            for (int shipIndex = 0; shipIndex < ships.Length; shipIndex++)
            {
                if (ships[shipIndex] == null)
                {
                    continue;
                }

                ships[shipIndex].Release();

                GameObject.DestroyImmediate(ships[shipIndex].gameObject);
            }

            ships = null;
        }

        if (fakeGalaxyTargets != null)
        {
            for (int fakeTargetIdx = 0; fakeTargetIdx < fakeGalaxyTargets.Count; fakeTargetIdx++)
            {
                if (fakeGalaxyTargets[fakeTargetIdx] != null)
                {
                    GameObject.DestroyImmediate(fakeGalaxyTargets[fakeTargetIdx].gameObject);
                }
            }

            fakeGalaxyTargets = null;
        }

        this.ReleaseMotionController();

        if (this.positioningController != null)
        {
            this.positioningController.Dispose();
            this.positioningController = null;
        }

        isIgnited = false;
    }

    /// <summary>
    /// Counts the path steps whose cumulative end time is strictly before currentTime, then clamps
    /// to the last step. With durations 2, 3 and 5 the end times are 2, 5 and 10: time 4 gives 1,
    /// time 2 gives 0, and time 12 gives 3, clamped to 2. Returns 0 without a motion controller and
    /// -1 when there are no path steps.
    /// </summary>
    public int GetSubCurveIndex(double currentTime)
    {
        int subCurveIndex = 0;
        if (MotionController != null)
        {
            double startPathTime = 0;
            double[] pathStepsDuration = this.flotillaMotionController.PathStepsDuration;
            for (int pathStepIndex = 0; pathStepIndex < pathStepsDuration.Length; pathStepIndex++)
            {

                startPathTime += pathStepsDuration[pathStepIndex];
                if (startPathTime < currentTime)
                {
                    subCurveIndex++;
                }
            }

            if (subCurveIndex == pathStepsDuration.Length)
            {
                --subCurveIndex;
            }
        }

        return subCurveIndex;
    }

    public void OnDocked(bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID)
    {
        // The handler is copied to a local first, so an unsubscription between the null check and
        // the call cannot leave a null delegate to invoke.
        var dockedHandler = Docked;
        if (dockedHandler != null)
        {
            dockedHandler(this, new GuiBattleCardHolderDockedEventArgs(this, docked, role, dockHolder, dockInitialPosition, matchGUID));
        }
    }

    /// <summary>
    /// Moves the motion controller forward before UpdateEntity runs for the same time.
    /// </summary>
    public override void PreUpdateEntity(double currentTime)
    {
        UpdateMotionController(currentTime);
    }

    /// <summary>
    /// Does nothing until Ignite has finished; afterwards the base update runs and the resulting
    /// pose is copied onto the transform.
    /// </summary>
    public override void UpdateEntity(double currentTime)
    {
        if (!isIgnited)
        {
            return;
        }

        base.UpdateEntity(currentTime);

        if (myTransform != null)
        {
            this.myTransform.position = Position;
            this.myTransform.rotation = Rotation;
        }
    }

    #region IGuiBattleCardHolder implementation

    /// <summary>
    /// Falls back to 1 once the flotilla data is gone, as it is after Release.
    /// </summary>
    public float GuiBattleCardScaleFactor
    {
        get
        {
            if (this.encounterFlotilla != null)
            {
                return this.encounterFlotilla.GetPropertyValue(SimulationProperties.Flotilla.GuiBattleCardScaleFactor);
            }
            else
            {
                return 1.0f;
            }
        }
    }

    public bool CheckOcclusionForGuiBattleCard
    {
        get
        {
            return true;
        }
    }

    public bool CanOccludeOtherGuiBattleCards
    {
        get
        {
            return true;
        }
    }

    public bool IsActive
    {
        get
        {
            return this.Status == EncounterEntityStatus.Alive;
        }
    }

    public float VisibilityDistanceMin
    {
        get
        {
            return this.encounterFlotilla.GetPropertyValue(SimulationProperties.Flotilla.GuiBattleCardDistanceMin);
        }
    }

    public float VisibilityDistanceMax
    {
        get
        {
            return this.encounterFlotilla.GetPropertyValue(SimulationProperties.Flotilla.GuiBattleCardDistanceMax);
        }
    }

    public float VisibilityDistanceSimplified
    {
        get
        {
            return this.encounterFlotilla.GetPropertyValue(SimulationProperties.Flotilla.GuiBattleCardDistanceSimplified);
        }
    }

    /// <summary>
    /// Every battle card of this flotilla shows the empire of its group's leader.
    /// </summary>
    public Empire Empire
    {
        get
        {
            return this.galaxyEncounterGroup.EncounterGroup.Leader.Empire;
        }
    }

    public event EventHandler<GuiBattleCardHolderDockedEventArgs> Docked;
    #endregion

    /// <summary>
    /// Because the list is sorted by descending z offset, the first target is the one with the
    /// largest z offset.
    /// </summary>
    public IGalaxyTarget GetFirstFakeTarget()
    {
        if (fakeGalaxyTargets != null && fakeGalaxyTargets.Count > 0)
        {
            return fakeGalaxyTargets[0];
        }
        else
        {
            return null;
        }
    }

    public int GetFakeTargetsCount()
    {
        if (fakeGalaxyTargets == null)
        {
            return 0;
        }
        else
        {
            return fakeGalaxyTargets.Count;
        }
    }

    /// <summary>
    /// An out-of-range index gives null, just as a missing list does, instead of throwing.
    /// </summary>
    public IGalaxyTarget GetFakeTargetAt(int index)
    {
        if (fakeGalaxyTargets == null)
        {
            return null; 
        }

        if (0 <= index && index < fakeGalaxyTargets.Count)
        {
            return fakeGalaxyTargets[index]; 
        }

        return null; 
    }

    /// <summary>
    /// Formation-space extents of the ships' formation positions. Only ships that were built
    /// contribute, and with none the bounds stay inverted.
    /// </summary>
    public Vector3 FormationBoundMin { get; private set; }
    public Vector3 FormationBoundMax { get; private set; }

    protected override void BuildAlterations()
    {
        base.BuildAlterations();
        this.AlterationController.AddAlteration(new Alteration_UpdateProperty());
    }

    /// <summary>
    /// Selects ship sub-entities tagged Alive and fills the cache straight away.
    /// </summary>
    private void InitPositioningController()
    {
        EncounterEntityFilterDefinition filter = new EncounterEntityFilterDefinition(EncounterEntityType.Ship, EncounterEntityTags.Alive);
        this.positioningController = new GalaxyEncounterEntityPositioningController(this, filter);
        this.positioningController.RefreshSubEntitiesUsedForPositionning();
    }

    private void InitFakeTargets()
    {
        if (!IsActive)
        {
            return;
        }

        GameObject fakeTargetAoE = Resources.Load(AOEFakeTargetPrefabName) as GameObject;
        Encounter.AssertNotNull(fakeTargetAoE);

        // All values are in formation space. The X and Y ranges are a quarter of the formation's
        // width and height and are used as random offsets either side of zero.
        float lenght = FormationBoundMax.z - FormationBoundMin.z;
        float centerZ = (FormationBoundMax.z + FormationBoundMin.z) / 2.0f;
        float rangeY = (FormationBoundMax.y - FormationBoundMin.y) / 4.0f;
        float rangeX = (FormationBoundMax.x - FormationBoundMin.x) / 4.0f;

        float targetOffsetZ = 75.0f;

        // A length of 200 gives ceil(200 / 75) = 3 targets; a length of zero, as with a single
        // ship, still gives 1.
        int fakeTargetsNumber = Mathf.Max(1, Mathf.CeilToInt(lenght / targetOffsetZ));
        fakeGalaxyTargets = new List<FakeGalaxyTarget>(fakeTargetsNumber);

        //Formation of fakeTargets : First, we place all the targets on the z axis.
        //Then, we add a random X and Y offset to each one.
        float startPosition = targetOffsetZ/2.0f;
        // Odd counts put one target at the centre and the rest in pairs at plus and minus 75, 150
        // and so on; even counts put pairs at plus and minus 37.5, 112.5 and so on. For 3 targets
        // the offsets are 0, +75 and -75; for 4 they are +37.5, -37.5, +112.5 and -112.5, each
        // added to centerZ.
        if (fakeTargetsNumber % 2 == 1)
        {
            startPosition = targetOffsetZ;
        }
        int offsetCorrectionIndex = 0; 
        for (int fakeTargetIdx = 0; fakeTargetIdx < fakeTargetsNumber; ++fakeTargetIdx)
        {
            GameObject fakeTargetObject = GameObject.Instantiate(fakeTargetAoE, this.transform.parent);
            FakeGalaxyTarget fakeTarget = fakeTargetObject.GetComponent<FakeGalaxyTarget>();
            Encounter.AssertNotNull(fakeTarget);

            float zOffset = 0.0f;
            if (fakeTargetsNumber % 2 == 1)
            {
                if (fakeTargetIdx == 0)
                {
                    zOffset = 0.0f;
                }
                else
                {
                    offsetCorrectionIndex = fakeTargetIdx - 1; 
                    zOffset = startPosition + (offsetCorrectionIndex/2) * targetOffsetZ;
                }
            }
            else
            {
                offsetCorrectionIndex = fakeTargetIdx; 
                zOffset = startPosition + (offsetCorrectionIndex / 2) * targetOffsetZ;
            }

            if (offsetCorrectionIndex %2 == 1)
            {
                zOffset = -zOffset; 
            }
            zOffset += centerZ;

            float yOffset = UnityEngine.Random.Range(-rangeY, rangeY);
            float xOffset = UnityEngine.Random.Range(-rangeX, rangeX);
           
            // The offset is held relative to the flotilla's motion controller, so the targets
            // follow the trajectory along with it.
            fakeTarget.InitMotionFollower(this.MotionController, new Vector3(xOffset, yOffset, zOffset));
            fakeGalaxyTargets.Add(fakeTarget);

            //Order the fakeTargets along the z axis. The back of the ship will be facing the shooter
            fakeGalaxyTargets.Sort(delegate(FakeGalaxyTarget left, FakeGalaxyTarget right)
            {
                // Targets without a motion follower compare as equal. The list is re-sorted after
                // every add and ends in descending z order.
                if (right.MotionFollower == null || left.MotionFollower == null)
                {
                    return 0; 
                }
                else
                {
                    return right.MotionFollower.Offset.z.CompareTo(left.MotionFollower.Offset.z);
                }
            });

        }

    }

    /// <summary>
    /// Grows the bounds to include a box with the given half-extents around a point. Example:
    /// bounds (0,0,0)-(10,0,20) and point (4,2,-5) with zero extents become (0,0,-5)-(10,2,20).
    /// </summary>
    private void UpdateFormationBounds(Vector3 positionInFormation, Vector3 extents)
    {
        float minx = FormationBoundMin.x;
        float miny = FormationBoundMin.y;
        float minz = FormationBoundMin.z;

        float maxx = FormationBoundMax.x;
        float maxy = FormationBoundMax.y;
        float maxz = FormationBoundMax.z;

        minx = Mathf.Min(minx, positionInFormation.x - extents.x);
        miny = Mathf.Min(miny, positionInFormation.y - extents.y);
        minz = Mathf.Min(minz, positionInFormation.z - extents.z);

        maxx = Mathf.Max(maxx, positionInFormation.x + extents.x);
        maxy = Mathf.Max(maxy, positionInFormation.y + extents.y);
        maxz = Mathf.Max(maxz, positionInFormation.z + extents.z);

        FormationBoundMin = new Vector3(minx, miny, minz);
        FormationBoundMax = new Vector3(maxx, maxy, maxz);
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// The handler removes itself, so each ship raises the refresh flag at most once through this
    /// subscription.
    /// </summary>
    private void GalaxyEncounterShip_DestructionComplete(object sender, EventArgs e)
    {
        GalaxyEncounterShip galaxyEncounterShip = sender as GalaxyEncounterShip;
        if (galaxyEncounterShip != null)
        {
            this.positioningControllerNeedsToBeRefreshed = true;
            galaxyEncounterShip.DestructionComplete -= GalaxyEncounterShip_DestructionComplete;
        }
    }
    #endregion
}
