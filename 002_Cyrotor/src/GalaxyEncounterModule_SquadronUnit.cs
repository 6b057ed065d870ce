/*
 * Drives one squadron unit in an encounter. Ignite builds its visual, bounds and avoidance
 * collider, then UpdateUnit splits each frame's time into bounded steps for MotionTick. Each tick
 * pulls the unit toward the pose its MotionFollower reports. Once OnArrived has run, a tick also
 * adds a steering speed away from nearby obstacles taken from the entity repository, then derives
 * heading and roll from the actual move. The resulting Position and Rotation are written to the
 * cached transform and are exposed to other units as obstacle data. ResetPosition snaps the unit
 * onto its follower and is the only way HasPositionBeenInitialized becomes true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;

using UnityEngine;

using Time = Cyrotor.Unity.Time;

public class GalaxyEncounterModule_SquadronUnit : global::Cyrotor.Unity.Framework.Behaviour, IGalaxyTarget, IGalaxyEncounterObstacle
{
    #region Variables

    private float destructionDuration = 2.0f;

    /// <summary>
    /// Set by Destruction; while true, the unit drops out of avoidance both as an obstacle and as
    /// an avoider, through ConsiderForAvoidance.
    /// </summary>
    private bool isBeingDestroyed;

    private bool hasBeenDestroyed;

    private float destructionElapsedDuration;

    private Vector3 offsetAlterationWanted;

    private Vector3 offsetAlterationDampingVelocity;

    private Bounds innerBounds;

    private Bounds outerBounds;

    /// <summary>
    /// Stays 0 until InitGalaxyTarget reads a positive index from the GalaxyTarget child.
    /// </summary>
    private int hxFxColliderIndex;

    /// <summary>
    /// Transform of the GalaxyTarget child; GetPredictedPositionInfo uses its offset from this
    /// unit's transform.
    /// </summary>
    private Transform colliderTransform;

    /// <summary>
    /// Name of the direct child of the instantiated visual whose CapsuleCollider becomes
    /// AvoidanceCollider.
    /// </summary>
    private const string AvoidanceColliderObjectName = "AvoidanceCollider";

    /// <summary>
    /// Margin multiplier that widens both the coarse distance cull and the ellipsoid avoidance
    /// radius in MotionTick.
    /// </summary>
    private const float SafetyFactor = 1.2f;

    #endregion Variables

    #region IGalaxyEncounterObstacle Implementation

    /// <summary>
    /// Ignite leaves this false; only ResetPosition sets it to true.
    /// </summary>
    public bool HasPositionBeenInitialized
    {
        get;
        private set;
    }

    public float FormationHorizontalOffsetMax
    {
        get;
        set;
    }

    public Vector3 Position
    {
        get;
        private set;
    }

    /// <summary>
    /// World displacement of the most recent tick that actually moved; a tick with no movement
    /// keeps the previous value. Other units read it for their relative-speed test.
    /// </summary>
    public Vector3 LastMove
    {
        get;
        private set;
    }

    /// <summary>
    /// Once motion alterations are on, this faces along the last move with a damped roll, rather
    /// than copying MotionFollower.Rotation.
    /// </summary>
    public Quaternion Rotation
    {
        get;
        private set;
    }

    /// <summary>
    /// Created in Ignite; it supplies the wanted pose for every tick and the pose used for
    /// prediction.
    /// </summary>
    public EncounterEntityMotionFollower MotionFollower
    {
        get;
        private set;
    }

    /// <summary>
    /// Taken from a child BoundsHolder if one exists, else from a child SkinnedMeshRenderer. When
    /// neither exists it stays the default Bounds, which gives zero extents in avoidance.
    /// </summary>
    public Bounds LocalBounds
    {
        get;
        private set;
    }

    /// <summary>
    /// Null when the visual has no AvoidanceCollider child. Obstacles that have one are treated as
    /// capsules; the others are treated as ellipsoids built from LocalBounds.
    /// </summary>
    public CapsuleCollider AvoidanceCollider
    {
        get;
        private set;
    }

    public bool ConsiderForAvoidance
    {
        get
        {
            return isBeingDestroyed == false;
        }
    }

    #endregion IGalaxyEncounterObstacle Implementation

    #region Methods

    public void Destruction()
    {
        // Repeated calls are ignored once destruction has started.
        if (this.hasBeenDestroyed || this.isBeingDestroyed)
        {
            return;
        }

        this.isBeingDestroyed = true;
        this.destructionElapsedDuration = 0.0f;

        // Force Section to Hide and Visual to play dead.

        for (int i = 0; i < this.sections.Count; i++)
        {
            // Zero health on every section and an immediate leave on every visual hand the death
            // presentation over to the visuals.
            this.sections[i].HealthProportion = 0.0f;
        }

        for (int i = 0; i < this.unitVisuals.Count; i++)
        {
            this.unitVisuals[i].LeaveIn(0.0f);
        }
    }

    private void UpdateDestruction(float deltaTime)
    {
        // It is now managed by the Visual.
    }

    #endregion Methods

    #region IGalaxyEncounterObstacle implement

    /// <summary>
    /// Returns bounds copied from the GalaxyTarget child at time 0 during InitGalaxyTarget; the
    /// time argument does not change the result.
    /// </summary>
    public Bounds GetInnerBounds(float time)
    {
        return this.innerBounds;
    }

    public Bounds GetOuterBounds(float time)
    {
        return this.outerBounds;
    }

    /// <summary>
    /// Predicts the world matrix of the GalaxyTarget collider at absoluteTime by combining the
    /// follower's predicted pose with the collider's fixed offset inside this unit.
    /// </summary>
    public Matrix4x4 GetPredictedPositionInfo(float absoluteTime, float relativeTime)
    {
        Quaternion rotation;
        Vector3 p;

        // Collider pose expressed in this unit's local space, taken from the current transforms.
        Matrix4x4 inverseThis = this.myTransform.worldToLocalMatrix * this.colliderTransform.localToWorldMatrix;

        this.MotionFollower.GetPositionAndRotationAtTime((double)absoluteTime, out p, out rotation, false);

        Matrix4x4 mformation = Matrix4x4.TRS(p, rotation, new Vector3(1, 1, 1));

        // The follower pose is applied after the local collider offset, so the offset turns with
        // the predicted rotation.
        return mformation * inverseThis;
    }

    public IGalaxyModuleSection GetSection(int sectionId)
    {
        return null;
    }

    public int HxFxColliderIndex()
    {
        return this.hxFxColliderIndex;
    }

    public int GetSectionId(string sectionName)
    {
        return (-2);
    }

    /// <summary>
    /// Reports alive for any time.
    /// </summary>
    public bool StillAlive(float time)
    {
        return true;
    }

    #endregion IGalaxyEncounterObstacle implement

    #region IGalaxyModule implement

    public IGalaxyModuleSection GetRandomSectionVisual()
    {

        // Returns null when no sections have been collected yet, or after Release has cleared
        // them.
        if (this.sections.Count == 0)
        {
            return null;
        }

        // The integer overload excludes the upper bound, so the index is always within the list.
        int randomIndex = UnityEngine.Random.Range(0, this.sections.Count);
        return this.sections[randomIndex];
    }

    #endregion IGalaxyModule

    #region Coroutines

    /// <summary>
    /// Coroutine that initializes the main inner and outer collision bounds and obtains the index for hit effect instances.
    /// </summary>
    protected IEnumerator InitGalaxyTarget()
    {
        // Takes the first GalaxyTarget found on this object or its children.
        GalaxyTarget componentModel = this.GetComponentInChildren<GalaxyTarget>();
        IGalaxyTarget model = componentModel;

        if (model != null)
        {
            this.colliderTransform = componentModel.transform;
            this.innerBounds = model.GetInnerBounds(0.0f);
            this.outerBounds = model.GetOuterBounds(0.0f);

            // Polls once per frame until the target reports a positive index; the coroutine does
            // not finish before that.
            while (this.hxFxColliderIndex <= 0)
            {
                this.hxFxColliderIndex = model.HxFxColliderIndex();
                yield return null;
            }
        }
        else
        {
            Diagnostics.LogWarning("GalaxyTarget component not found in {0}", this.gameObject.name);
        }
    }

    public IEnumerator Ignite(GalaxyEncounterModule_Squadron parentSquadron, InterpreterContext unitMappingContext, IGalaxyEncounterEntityRepository entityRepository)
    {
        this.parentSquadron = parentSquadron;
        this.entityRepository = entityRepository;

        // Null unless the repository is a GalaxyEncounter; UpdateUnit and MotionTick read tuning
        // values from it on every step.
        this.encounter = this.entityRepository as GalaxyEncounter;

        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        // The visual is created from the parent squadron's simulation object and the given mapping
        // context, then attached at this unit's origin.
        GameObject unitVisual = mappingService.Instantiate("SquadronModule", parentSquadron.EncounterModule.SimulationObject, unitMappingContext);
        if (unitVisual != null)
        {
            unitVisual.transform.parent = this.transform;
            unitVisual.transform.localPosition = Vector3.zero;
            unitVisual.transform.localRotation = Quaternion.identity;

            // The bounds search covers this object and all its children, not only the new visual.
            BoundsHolder boundsHolder = GetComponentInChildren<BoundsHolder>();
            if (boundsHolder != null)
            {
                this.LocalBounds = boundsHolder.Bounds;
            }
            else
            {
                SkinnedMeshRenderer smr = GetComponentInChildren<SkinnedMeshRenderer>();
                if (smr != null)
                {
                    this.LocalBounds = smr.localBounds;
                }
            }

            // Only a direct child of the visual with exactly that name is found.
            Transform avoidanceColliderTransform = unitVisual.transform.FindChild(AvoidanceColliderObjectName);
            if (avoidanceColliderTransform != null)
            {
                this.AvoidanceCollider = avoidanceColliderTransform.GetComponent<CapsuleCollider>();
            }
        }

        this.MotionFollower = new EncounterEntityMotionFollower(Vector3.zero, 1);

        // The unit ignores itself when it scans the repository's obstacles.
        AddObstacleToIgnoreList(this);

        // Until this is cached, ResetPosition and MotionTick skip writing to the transform.
        this.myTransform = this.transform;
        this.unitVisuals.AddRange(this.GetComponentsInChildren<IGalaxyModule>());
        this.sections.AddRange(this.GetComponentsInChildren<IGalaxyModuleSection>());
        // Waits for InitGalaxyTarget, which can span several frames, before continuing.
        yield return InitGalaxyTarget();

        // Position stays uninitialized until a caller runs ResetPosition.
        this.HasPositionBeenInitialized = false;
    }

    public void OnArrived()
    {
        // Before this call MotionTick copies the follower pose directly; afterwards it uses damped
        // following, avoidance and roll.
        this.motionAlterationsEnabled = true;
    }


    public void SetFormationSlot(SquadronFormationSlotDefinition slotDefinition, Vector3 formationGlobalOffset, bool instant = false)
    {
        if (this.MotionFollower != null)
        {
            // The slot offset plus the shared formation offset, scaled by the battle scale; the
            // call is ignored before Ignite creates the follower.
            this.MotionFollower.SetFormationOffset((slotDefinition.Offset + formationGlobalOffset) * Encounter.BattleScale, instant);
        }
    }

    public void AddObstacleToIgnoreList(IGalaxyEncounterObstacle obstacle)
    {
        // Keeps the list free of duplicates, so the single Remove call below clears an entry
        // completely.
        if (!this.ignoredObstacles.Contains(obstacle))
        {
            this.ignoredObstacles.Add(obstacle);
        }
    }

    public void RemoveObstacleFromIgnoreList(IGalaxyEncounterObstacle obstacle)
    {
        this.ignoredObstacles.Remove(obstacle);
    }

    /// <summary>
    /// Resets this squadron's position, rotation and roll to match the <see cref="MotionFollower"/> exactly.
    /// </summary>
    public void ResetPosition()
    {
        this.positionWanted = this.Position = this.MotionFollower.Position;
        this.rotationWanted = this.Rotation = this.MotionFollower.Rotation;
        this.positionDampingVelocity = Vector3.zero;

        if (this.myTransform != null)
        {
            this.myTransform.position = this.Position;
            this.myTransform.rotation = this.Rotation;
        }

        // Roll restarts level with no damping velocity, so the first tick after a reset does not
        // inherit an old bank.
        this.rollCurrent = 0f;
        this.rollDampingVelocity = 0f;

        this.HasPositionBeenInitialized = true;
    }

    #endregion

    #region Framework Methods

    public void UpdateUnit()
    {
        // Frame time is scaled by the factor from OnTimeScaleChanged; a zero or negative result
        // runs no tick.
        float deltaTime = Time.SmoothDeltaTimeOrFixedFramerate * this.timeScaleFactor;

        while (deltaTime > 0f)
        {
            // The step size is read on each iteration and floored at 0.001, so the loop always
            // ends.
            float maxDT = this.encounter.SquadronUnitMotionMaxDT;
            if (maxDT < 0.001f)
            {
                maxDT = 0.001f;
            }

            // Example: 0.05 of frame time with a maxDT of 0.02 runs ticks of 0.02, 0.02 and 0.01.
            float step = Mathf.Min(deltaTime, maxDT);
            MotionTick(step);
            deltaTime -= step;
        }
    }

    public void OnTimeScaleChanged(float timeScaleFactor)
    {
        this.timeScaleFactor = timeScaleFactor;
    }

    public void Release()
    {
        this.parentSquadron = null;
        this.entityRepository = null;

        this.ignoredObstacles.Clear();

        // MotionFollower is created in Ignite, so Release expects Ignite to have run.
        this.MotionFollower.Dispose();

        this.unitVisuals.Clear();
        this.sections.Clear();
    }

    #endregion Framework Methods

    #region Private Methods

    private void MotionTick(float deltaTime)
    {
        // Kept so LastMove and the move direction can be derived after integration.
        Vector3 previousPosition = this.Position;

        this.UpdateDestruction(deltaTime);

        // Calculate the wanted motion.
        this.positionWanted = this.MotionFollower.Position;
        this.rotationWanted = this.MotionFollower.Rotation;
        
        // Before OnArrived the unit sits exactly on the follower pose, with no avoidance, LastMove
        // or roll update.
        if (this.motionAlterationsEnabled == false)
        {
            this.Position = this.positionWanted;
            this.Rotation = this.rotationWanted;
        }
        else
        {
            // Calculate the speed of motion following.
            Vector3 followingSpeed = (this.positionWanted - this.Position) * this.encounter.FollowTargetFactor;

            // followingSpeed is the gap to the wanted position times FollowTargetFactor, so the
            // unit slows as it nears the target. Its magnitude also scales every avoidance push
            // below.
            float followingSpeedMagnitude = followingSpeed.magnitude;

            Vector3 avoidanceSpeed = Vector3.zero;

            // Avoidance runs only while this unit is not being destroyed, the encounter enables it
            // and a repository exists.
            if (this.ConsiderForAvoidance && this.encounter.ConsiderAvoidance && this.entityRepository != null)
            {
                int count = this.entityRepository.Obstacles.Count;

                // Intended direction of travel, compared later with the direction to each obstacle
                // in the facing test.
                Vector3 followingDirection = (this.positionWanted - this.Position);
                followingDirection.Normalize();

                List<IGalaxyEncounterObstacle> obstacles = this.entityRepository.Obstacles;
                for (int i = 0; i < count; i++)
                {
                    IGalaxyEncounterObstacle obstacle = obstacles[i];
                    if (obstacle.ConsiderForAvoidance == false)
                    {
                        continue;
                    }

                    // Ignore Obstacles in the Ignore obstacles list.
                    bool doSkip = false;
                    // Interface == compares references, so only the same object instance is
                    // skipped.
                    for (int j = 0; j < this.ignoredObstacles.Count; j++)
                    {
                        if (this.ignoredObstacles[j] == obstacle)
                        {
                            doSkip = true;
                            break;
                        }
                    }

                    if (doSkip)
                    {
                        continue;
                    }

                    // Find its symmetry radius.
                    Vector3 distanceToObstacle = this.Position - obstacle.Position;
                    Vector3 halfObstacleSize = obstacle.LocalBounds.extents;

                    // The largest half extent of the obstacle's bounds, used as a bounding-sphere
                    // radius for the coarse cull.
                    float obstacleSymmetryRadius = halfObstacleSize.x;
                    if (obstacleSymmetryRadius < halfObstacleSize.y)
                    {
                        obstacleSymmetryRadius = halfObstacleSize.y;
                    }

                    if (obstacleSymmetryRadius < halfObstacleSize.z)
                    {
                        obstacleSymmetryRadius = halfObstacleSize.z;
                    }

                    // Example: extents of (3,1,2) give a radius of 3, so obstacles farther than
                    // 3.6 plus AvoidanceRangeMaxMax are skipped without further work.
                    float avoidingMaxDistanceConcentric = SafetyFactor * obstacleSymmetryRadius + this.encounter.AvoidanceRangeMaxMax;
                    
                    if (distanceToObstacle.sqrMagnitude > avoidingMaxDistanceConcentric * avoidingMaxDistanceConcentric)
                    {
                        continue;
                    }

                    // Obstacle is close enough, handle its avoidance.

                    Vector3 collisionPosition, collisionHalfSize;
                    Quaternion obstacleRotation;
                    Quaternion inverseObstacleRotation;
                    float avoidingRange;

                    // Handle Case of Capsule obstacle in the Inverse obstacle Colliders space.
                    if (obstacle.AvoidanceCollider != null)
                    {
                        // Only the x component of the lossy scale is applied, and it scales the
                        // radius, height and center alike.
                        float avoidanceColliderScale = obstacle.AvoidanceCollider.transform.lossyScale[0];
                        float radius = obstacle.AvoidanceCollider.radius * avoidanceColliderScale;

                        avoidingRange = radius;

                        collisionHalfSize = Vector3.zero;

                        // This unit's position is moved into the collider's rotated frame and made
                        // relative to its scaled center, so it lines up with the capsule's own
                        // axes.
                        collisionPosition = this.Position - obstacle.AvoidanceCollider.transform.position;
                        obstacleRotation = obstacle.AvoidanceCollider.transform.rotation;
                        inverseObstacleRotation = Quaternion.Inverse(obstacleRotation);
                        collisionPosition = inverseObstacleRotation * collisionPosition;
                        collisionPosition -= obstacle.AvoidanceCollider.center * avoidanceColliderScale;

                        // Half length of the capsule's inner segment, which is half the height
                        // minus the radius; it is zero when the capsule is a sphere or shorter.
                        float clampDiffAbs = obstacle.AvoidanceCollider.height * avoidanceColliderScale / 2 - radius;
                        if (clampDiffAbs < 0)
                        {
                            clampDiffAbs = 0;
                        }

                        // Clamping the local coordinate along the capsule axis (direction 0, 1 or
                        // 2 for x, y, z) gives the closest point on the inner segment, stored in
                        // collisionHalfSize.
                        collisionHalfSize[obstacle.AvoidanceCollider.direction] = Mathf.Clamp(collisionPosition[obstacle.AvoidanceCollider.direction], -clampDiffAbs, clampDiffAbs);
                    }
                    // Handle Case of ellipsoid obstacle in the Inverse obstacle Colliders space.
                    else
                    {
                        // The bounds are treated as a capsule in the obstacle's rotated frame,
                        // centered on LocalBounds.center.
                        collisionPosition = this.Position - obstacle.Position;
                        obstacleRotation = obstacle.Rotation;
                        inverseObstacleRotation = Quaternion.Inverse(obstacleRotation);
                        collisionPosition = inverseObstacleRotation * collisionPosition;
                        collisionPosition -= obstacle.LocalBounds.center;

                        int iMaxLength = 0;
                        int iSecondLength = 1;

                        // Finds the axis with the largest half extent and then the largest of the
                        // other two; ties keep the lower axis. With all extents at zero, the
                        // defaults x and y stand.
                        if (obstacleSymmetryRadius > 0)
                        {
                            float maxLength = -1.0f;
                            for (int j = 0; j < 3; j++)
                            {
                                float boundLength = halfObstacleSize[j];
                                if (boundLength > maxLength)
                                {
                                    iMaxLength = j;
                                    maxLength = boundLength;
                                }
                            }

                            maxLength = -1.0f;

                            for (int j = 0; j < 3; j++)
                            {
                                if (j == iMaxLength)
                                {
                                    continue;
                                }

                                float boundLength = halfObstacleSize[j];
                                if (boundLength > maxLength)
                                {
                                    iSecondLength = j;
                                    maxLength = boundLength;
                                }
                            }
                        }

                        // Example: extents of (5,2,1) pick x and then y, giving a radius of 2, a
                        // segment half length of 3 and an avoidingRange of 2.4.
                        float overRadius = halfObstacleSize[iSecondLength];
                        float halfDiffAbs = ((float)halfObstacleSize[iMaxLength] - overRadius);

                        avoidingRange = overRadius * SafetyFactor;

                        collisionHalfSize = Vector3.zero;
                        // The closest point on the segment along the longest axis, as in the
                        // capsule case.
                        collisionHalfSize[iMaxLength] = Mathf.Clamp(collisionPosition[iMaxLength], -halfDiffAbs, halfDiffAbs);
                    }

                    // Calculate overall maximum danger range.
                    GalaxyEncounterModule_SquadronUnit smallSquadron = (obstacle as GalaxyEncounterModule_SquadronUnit);
                    float dangerMaxDistance;
                    // Other squadron units use a fixed danger distance; other obstacles scale the
                    // danger distance with their avoidance radius.
                    if (smallSquadron != null)
                    {
                        dangerMaxDistance = this.encounter.SquadronUnitAvoidanceSafety;
                    }
                    else
                    {
                        // avoidingRange is mapped between ObstacleSizeMin and ObstacleSizeMax to a
                        // clamped 0..1 blend between AvoidanceRangeMaxMin and
                        // AvoidanceRangeMaxMax. It uses the obstacle's range before this unit's
                        // own radius is added.
                        float dangerCalibration = Mathf.InverseLerp(this.encounter.ObstacleSizeMin, this.encounter.ObstacleSizeMax, avoidingRange);
                        dangerMaxDistance = Mathf.Lerp(this.encounter.AvoidanceRangeMaxMin, this.encounter.AvoidanceRangeMaxMax, dangerCalibration);
                    }

                    // This unit's own capsule radius widens the contact distance, so the two
                    // shapes are kept apart rather than just their centers.
                    if (this.AvoidanceCollider != null)
                    {
                        float avoidanceColliderScale = this.AvoidanceCollider.transform.lossyScale[0];
                        avoidingRange += this.AvoidanceCollider.radius * avoidanceColliderScale;
                    }

                    // Offset from the closest segment point to this unit, in obstacle space;
                    // wantedDangerDirection points from this unit toward the obstacle.
                    Vector3 centeredCollisionPosition = collisionPosition - collisionHalfSize;
                    Vector3 obstacleCollisionDirection = centeredCollisionPosition;
                    obstacleCollisionDirection.Normalize();
                    Vector3 wantedDangerDirection = -obstacleCollisionDirection;

                    // The intended travel direction is turned into obstacle space so that both
                    // vectors share one frame.
                    Vector3 obstacleReferenceWantedDirection = inverseObstacleRotation * followingDirection;

                    // Inside means this unit is already within the contact radius of the segment;
                    // such obstacles bypass the facing and speed filters.
                    bool isInside = centeredCollisionPosition.sqrMagnitude < avoidingRange * avoidingRange;
                    
                    float facingCoefficient = 1.0f;
                    if (this.encounter.ConsiderFacing)
                    {
                        float cos = Vector3.Dot(wantedDangerDirection, obstacleReferenceWantedDirection);
                        // The cosine between travel and the obstacle direction is mapped from
                        // AvoidanceMinCos..1 to 0..1; obstacles outside that cone that are not
                        // touching are skipped.
                        facingCoefficient = Mathf.InverseLerp(this.encounter.AvoidanceMinCos, 1.0f, cos);
                        if (facingCoefficient == 0.0f && isInside == false)
                        {
                            continue;
                        }
                    }

                    float relativeSpeedCoefficient = 1.0f;
                    // Needs both units to have moved at least once, since LastMove starts at zero.
                    if (this.encounter.ConsiderRelativeSpeed
                        && obstacle.LastMove != Vector3.zero && this.LastMove != Vector3.zero)
                    {
                        // This unit's expected move for this step minus the obstacle's last move
                        // approximates how fast the two are closing.
                        Vector3 relativeSpeed = followingSpeed * deltaTime - obstacle.LastMove;
                        Vector3 obstacleReferenceRelativeSpeed = inverseObstacleRotation * relativeSpeed;
                        obstacleReferenceRelativeSpeed.Normalize();

                        float speedCos = Vector3.Dot(obstacleReferenceRelativeSpeed, wantedDangerDirection);
                        // Example: a cosine of 0.2 gives 0.6, any cosine of one third or more
                        // gives full weight, and moving apart gives 0.
                        relativeSpeedCoefficient = Mathf.Clamp01(3 * speedCos);
                        if (relativeSpeedCoefficient == 0.0f && isInside == false)
                        {
                            continue;
                        }
                    }

                    // Point on the contact surface along the obstacle direction;
                    // dangerDiffPosition is the gap from that point to this unit.
                    Vector3 inertialDangerRadiusPosition = (collisionHalfSize + avoidingRange * obstacleCollisionDirection); // Inside the collider.
                    Vector3 dangerDiffPosition = (collisionPosition - inertialDangerRadiusPosition);   // Outside the collider.

                    float dangerDistanceRaw;
                    if (isInside)
                    {
                        dangerDistanceRaw = 0f;
                    }
                    else
                    {
                        dangerDistanceRaw = dangerDiffPosition.sqrMagnitude;
                    }

                    // The squared gap is compared with the squared danger distance. Inside units
                    // count as a zero gap and pass whenever dangerMaxDistance is nonzero.
                    if (dangerDistanceRaw < dangerMaxDistance * dangerMaxDistance)
                    {
                        float dangerDistance = Mathf.Sqrt(dangerDistanceRaw);

                        Vector3 awayDirectionForObstacle = (collisionPosition - collisionHalfSize);
                        // Push direction away from the closest segment point, turned back into
                        // world space.
                        Vector3 wantedDirectionForSelf = obstacleRotation * awayDirectionForObstacle;
                        wantedDirectionForSelf.Normalize();

                        // The weight falls linearly from 1 at contact to 0 at dangerMaxDistance;
                        // for example, a maximum of 10 and a gap of 4 give 0.6.
                        float avoidanceCoefficient = Mathf.InverseLerp(dangerMaxDistance, 0, dangerDistance);
                        // The push is scaled by the following speed, so a unit already at its
                        // wanted position gets no avoidance push.
                        float avoidanceFactor = this.encounter.AvoidanceFactor * followingSpeedMagnitude * facingCoefficient * relativeSpeedCoefficient * avoidanceCoefficient;
                        avoidanceSpeed += wantedDirectionForSelf * avoidanceFactor;
                    }
                }
            }

            // Update position.
            Vector3 targetSpeed = Vector3.zero;
            targetSpeed += followingSpeed;
            targetSpeed += avoidanceSpeed;

            // Following and avoidance speeds are added and then integrated over the step length.
            this.Position += targetSpeed * deltaTime;
            
            // Heading and roll update only on real movement, which also avoids normalizing a zero
            // vector.
            if (this.Position != previousPosition)
            {
                this.LastMove = this.Position - previousPosition;

                // Sideways part of the move along the current right axis, clamped to -1..1. It
                // uses the raw displacement, so small steps give only a small bank.
                float sineRoll = Vector3.Dot(this.LastMove, this.Rotation * Vector3.right);
                sineRoll = Mathf.Clamp(sineRoll, -1.0f, 1.0f);

                Vector3 moveDirection = (this.Position - previousPosition);
                moveDirection.Normalize();
                Quaternion moveRotation = Quaternion.LookRotation(moveDirection);

                // The bank opposes the sideways move, is smoothed over RollDampingDuration with no
                // speed limit, and is then clamped to 80 degrees either way.
                float wantedRoll = -this.encounter.RollFactor * sineRoll;
                this.rollCurrent = Mathf.SmoothDamp(
                    this.rollCurrent,
                    wantedRoll,
                    ref this.rollDampingVelocity,
                    this.encounter.RollDampingDuration,
                    float.PositiveInfinity,
                    deltaTime);

                this.rollCurrent = Mathf.Clamp(this.rollCurrent, -80.0f, 80.0f);

                Vector3 euler = moveRotation.eulerAngles;
                // The heading comes from the move direction, and the roll replaces its z angle.
                euler.z = this.rollCurrent;

                this.Rotation = Quaternion.Euler(euler);
            }
        }
        
        // Written on every tick, including the direct-copy path used before OnArrived.
        if (this.myTransform != null)
        {
            this.myTransform.position = this.Position;
            this.myTransform.rotation = this.Rotation;
        }
    }

    #endregion Private Methods

    #region Serialize Fields
    
    private static string hullSectionVisualName = "Hull";

    #endregion Serialize Fields

    #region Fields

    /// <summary>
    /// Filled from children in Ignite and cleared in Release; Destruction and
    /// GetRandomSectionVisual also read it.
    /// </summary>
    private List<IGalaxyModuleSection> sections = new List<IGalaxyModuleSection>();

    private float timeScaleFactor = 1f;

    private List<IGalaxyModule> unitVisuals = new List<IGalaxyModule>();

    private Vector3 positionDampingVelocity;

    private float rollCurrent;

    private float rollDampingVelocity;

    /// <summary>
    /// Off until OnArrived; it chooses between direct copying and steered motion in MotionTick.
    /// </summary>
    private bool motionAlterationsEnabled;

    private List<IGalaxyEncounterObstacle> ignoredObstacles = new List<IGalaxyEncounterObstacle>();

    private Transform myTransform;

    private Vector3 positionWanted;

    private Quaternion rotationWanted;

    private IGalaxyEncounterEntityRepository entityRepository;

    private GalaxyEncounter encounter;

    private GalaxyEncounterModule_Squadron parentSquadron;

    #endregion Fields
}
