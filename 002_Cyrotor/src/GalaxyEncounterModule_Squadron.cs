/*
 * Drives one squadron in a galaxy encounter. Ignite derives a unit count from the health ratio,
 * creates that many unit objects, registers each unit's motion follower with one motion
 * controller, and loads the weapon and particle assets. The controller's leader follower carries
 * the squadron's path, which GoToPosition, FollowTrajectory or the static BuildPath helpers build
 * as Bezier curves; the squadron's own Position and Rotation ease toward that follower each frame.
 * A squadron can register in, join and leave a meta formation led by another entity, which sets a
 * scaled offset around the leader and the internal pattern that gives each unit a slot. Each
 * frame, PreUpdateEntity advances the controller before UpdateEntity moves the transform and the
 * active units.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Math;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class GalaxyEncounterModule_Squadron : GalaxyEncounterModule, IMotionControllerHolder, ISquadronMotionTarget, IGuiBattleCardHolder, ISquadron, IGalaxyEncounterObstacleProvider, IEncounterEntityWithPositionAtTime
{
    /// <summary>
    /// Rates passed to Slerp in UpdatePositionAndRotation, multiplied by the smoothed frame time
    /// and the alteration time scale. At 0.02 s per frame and scale 1, rotation covers 6% of the
    /// remaining gap per frame and position covers 7%.
    /// </summary>
    private const float rotationSlerpFactor = 3;
    private const float positionSlerpFactor = 3.5f;
    /// <summary>
    /// Resources path of the visual that Ignite instantiates for each turret that has none yet.
    /// </summary>
    private const string weaponPrefabPath = "Prefabs/Game/Weapons/MDL_Wpn_Fighters_Bombers_Tiny_01";

    private SquadronMetaFormationDefinition associatedMetaFormationDefinition;
    #region private SquadronMetaFormation MetaFormationToFollow
    private SquadronMetaFormation metaFormationToFollow; 
    #endregion

    /// <summary>
    /// Snapshot of this squadron's membership in another entity's meta formation, replaced as a
    /// whole on every change. Its default value has status Inactive, the enum's zero, so IsValid
    /// stays false until RegisterInMetaFormation succeeds.
    /// </summary>
    private MetaFormationParameters currentMetaFormationToFollow;

    /// <summary>
    /// Number of active units, recomputed from the health ratio. After losses it can be lower than
    /// squadronUnits.Count, and most loops stop at this value rather than at the list length.
    /// </summary>
    private int squadronUnitsCount;

    /// <summary>
    /// Filled side by side in Ignite: the units, then every IGalaxyModule and every turret found
    /// under each unit.
    /// </summary>
    private List<GalaxyEncounterModule_SquadronUnit> squadronUnits = new List<GalaxyEncounterModule_SquadronUnit>();
    private List<IGalaxyModule> unitVisuals = new List<IGalaxyModule>();
    private List<GalaxyModuleTurret> turrets = new List<GalaxyModuleTurret>();
    private GalaxyWeaponDefinition galaxyWeaponDefinition;
    private GalaxyWeaponDefinition flakGalaxyWeaponDefinition;

    private HxFxSystemComponentShurikenNewParticle particleAdder;
    public event EventHandler<GuiBattleCardHolderDockedEventArgs> Docked;
    /// <summary>
    /// Centroid id given to flak particles; it stays -1 until Ignite reads it from the
    /// HxFxCollider.
    /// </summary>
    private int colliderParameterIndex = -1;

    public Empire Empire { get; private set; }

    /// <summary>
    /// Setting null also resets the internal formation definition. Non-null values only pass
    /// through to the base.
    /// </summary>
    public override SquadronMetaFormation OwnedMetaFormation
    {
        get
        {
            return base.OwnedMetaFormation;
        }

        set
        {
            base.OwnedMetaFormation = value;

            if (value == null)
            {
                Formation.ResetFormationDefinition(false);
            }
        }
    }

    public SquadronFormation Formation { get; private set; }

    #region public SquadronMetaFormation MetaFormationToFollow
    public SquadronMetaFormation MetaFormationToFollow
    { 
        get { return this.metaFormationToFollow; }
        set { this.metaFormationToFollow = value; }
    }
    #endregion

    public PrerequisiteContext FormationPrerequisiteContext
    {
        get
        {
            return EncounterEntity.PrerequisiteContext;
        }
    }

    public override bool CanPositionBeAnticipatedByDirector { get { return false; } }

    /// <summary>
    /// Offsets the target's predicted pose by this squadron's arrangement offset, but only when the
    /// target leads the meta formation this squadron is registered in. Otherwise the offset is zero
    /// and the target's own pose comes back. Example: an arrangement offset of (10, 0, -5) with
    /// BattleScale 2 gives (20, 0, -10).
    /// </summary>
    public void GetPositionAndRotationAtTimeAroundTarget(IGalaxyEncounterEntity target, double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0)
    {
        Vector3 offset = Vector3.zero;

        if (currentMetaFormationToFollow.IsValid && currentMetaFormationToFollow.MetaFormationLeader == target)
        {
            SquadronFormationArrangementDefinition arrangement = currentMetaFormationToFollow.ArrangementInMetaFormation;
            offset = (Vector3)arrangement.Offset;
            offset *= Encounter.BattleScale;
        }


        target.GetPositionAndRotationAtTimeWithOffset(time, offset, out position, out rotation);
    }

    /// <summary>
    /// The MotionController => Leader describe the path followed by the leader of the squadron.
    /// </summary>
    public EncounterEntityMotionController MotionController { get; private set; }

    /// <summary>
    /// The controller's leader follower, which carries the squadron's path; it is null until Ignite
    /// creates the controller.
    /// </summary>
    public EncounterEntityMotionFollower MotionFollower
    {
        get
        {
            if (MotionController != null)
            {
                return MotionController.Leader;
            }

            return null;
        }
    }

    /// <summary>
    /// Moves this squadron's leader follower under the follower the target reports, or back under
    /// its own controller when the target is this squadron. It then applies the meta formation
    /// offset and snaps Position and Rotation to the follower. A null target does nothing.
    /// </summary>
    public void FollowMotionControllerHolder(ISquadronMotionTarget motionTarget)
    {
        if (motionTarget != null)
        {
            EncounterEntityMotionFollower entityToFollow = motionTarget.MotionFollower.GetEntityToFollow();

            EncounterEntityMotionFollower unitMotionFollower = this.MotionFollower.Parent;

            // Already following that entity, so the same follower is not unregistered and
            // registered again.
            if (unitMotionFollower == entityToFollow)
            {
                return;
            }

            if (unitMotionFollower != null)
            {
                unitMotionFollower.UnregisterFollower(MotionFollower);
            }
            
            // Following itself means the leader takes its motion from the squadron's own
            // controller, so stale motion parameters are cleared first.
            if (motionTarget != ((System.Object)this))
            {
                entityToFollow.RegisterFollower(MotionFollower, true);
            }
            else
            {
                MotionController.ClearMotionParameters();

                MotionFollower.SetMotionController(MotionController, true);
            }

            Vector3 offset = GetOffsetAroundEntity(motionTarget);

            MotionFollower.SetFormationOffset(offset, true);

            // Snapping here stops UpdatePositionAndRotation from slowly easing across the jump the
            // follower has just made.
            this.Position = MotionFollower.Position;
            this.Rotation = MotionFollower.Rotation;

            // Only units whose position was never initialized are reset; the others keep their
            // current pose.
            for (int i = 0; i < squadronUnitsCount; ++i)
            {
                if (!squadronUnits[i].HasPositionBeenInitialized)
                {
                    squadronUnits[i].ResetPosition();
                }
            }
        }
    }

    /// <summary>
    /// Registers with a meta formation under a role, leaving any other current one first;
    /// registering again with the same formation and role returns at once. If AddFollower returns
    /// no arrangement the parameters are not updated, so after a leave they stay Inactive. With
    /// initialMetaFormation set, the internal formation switches right away.
    /// </summary>
    public void RegisterInMetaFormation(SquadronMetaFormation formationToFollow, SquadronMetaFormationRole role, bool initialMetaFormation)
    {
        if (formationToFollow == null)
        {
            return;
        }

        if (currentMetaFormationToFollow.IsValid)
        {
            if (currentMetaFormationToFollow.MetaFormation == formationToFollow && currentMetaFormationToFollow.Role == role)
            {
                return;
            }

            LeaveMetaFormation();
        }

        SquadronFormationArrangementDefinition arrangementInMetaFormation = formationToFollow.AddFollower(this, role);
        if (arrangementInMetaFormation != null)
        {
            currentMetaFormationToFollow = new MetaFormationParameters(formationToFollow, arrangementInMetaFormation, MetaFormationParameters.RegistrationStatus.Registered, initialMetaFormation);
        }

        if (initialMetaFormation)
        {
            ApplyMetaFormationArrangement();
        }
    }

    /// <summary>
    /// Copies the arrangement's formation definition into Formation and passes the stored initial
    /// flag as the second argument. It does nothing while the squadron is not registered.
    /// </summary>
    public void ApplyMetaFormationArrangement()
    {
        if (currentMetaFormationToFollow.IsValid)
        {
            this.Formation.SetFormationDefinition(currentMetaFormationToFollow.ArrangementInMetaFormation.FormationDefinition, currentMetaFormationToFollow.InitialMetaFormation);
        }
    }

    /// <summary>
    /// Moves the status from Registered to Joined. CanBeJoined is false once Joined, so a second
    /// call returns false and the Escort docking event fires only once per membership, with the
    /// leader as dock holder and the current position.
    /// </summary>
    public bool JoinCurrentMetaFormation()
    {
        if (currentMetaFormationToFollow.CanBeJoined)
        {
            currentMetaFormationToFollow = new MetaFormationParameters(currentMetaFormationToFollow.MetaFormation, currentMetaFormationToFollow.ArrangementInMetaFormation, MetaFormationParameters.RegistrationStatus.Joined, currentMetaFormationToFollow.InitialMetaFormation);

            if (currentMetaFormationToFollow.Role == SquadronMetaFormationRole.Escort)
            {
                OnDocked(true, GuiBattleCardHolderDockingRole.Escort, currentMetaFormationToFollow.MetaFormationLeader as IGuiBattleCardHolder, Position, GameEntityGUID.Zero);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Joins only when the target is the current meta formation leader and the join succeeds. It
    /// then follows the target if the target can serve as a motion target.
    /// </summary>
    public void JoinTargetMetaFormation(IGalaxyEncounterEntity target)
    {
        if (currentMetaFormationToFollow.MetaFormationLeader == target && JoinCurrentMetaFormation())
        {
            ISquadronMotionTarget motionTarget = target as ISquadronMotionTarget;
            if (motionTarget != null)
            {
                FollowMotionControllerHolder(motionTarget);
            }
        }
    }

    /// <summary>
    /// The leader is read before the reset because Inactive holds no meta formation, so its leader
    /// would be null. The role comes from RemoveFollower, and an Escort raises the matching
    /// undocking event.
    /// </summary>
    public void LeaveMetaFormation()
    {
        if (currentMetaFormationToFollow.IsValid)
        {
            IGalaxyEncounterEntity leader = currentMetaFormationToFollow.MetaFormationLeader;
            SquadronMetaFormationRole role = currentMetaFormationToFollow.MetaFormation.RemoveFollower(this);
            currentMetaFormationToFollow = MetaFormationParameters.Inactive;

            if (role == SquadronMetaFormationRole.Escort)
            {
                OnDocked(false, GuiBattleCardHolderDockingRole.Escort, leader as IGuiBattleCardHolder, Position, GameEntityGUID.Zero);
            }
        }
    }

    /// <summary>
    /// Same scaled offset rule as GetPositionAndRotationAtTimeAroundTarget, applied to a motion
    /// target.
    /// </summary>
    private Vector3 GetOffsetAroundEntity(ISquadronMotionTarget target)
    {
        Vector3 result = Vector3.zero;

        if (currentMetaFormationToFollow.IsValid && currentMetaFormationToFollow.MetaFormationLeader == target)
        {
            SquadronFormationArrangementDefinition arrangement = currentMetaFormationToFollow.ArrangementInMetaFormation;
			result = (Vector3)arrangement.Offset * Encounter.BattleScale;
        }

        return result;
    }

    /// <summary>
    /// Picks the first meta formation definition, in database order, whose prerequisites hold for
    /// this entity's context, and creates an owned meta formation from it. With no match,
    /// OwnedMetaFormation is left unchanged. Ignite calls this before Formation exists, and only
    /// non-null values are assigned here, so the setter's reset branch is not reached.
    /// </summary>
    private void InitAssociatedMetaFormation()
    {
        IDatabase<SquadronMetaFormationDefinition> database = Databases.GetDatabase<SquadronMetaFormationDefinition>(false);
        SquadronMetaFormationDefinition[] formationDefinitions = database.GetValues();
        for (int i = 0; i < formationDefinitions.Length; i++)
        {
            if (formationDefinitions[i].IsValid(this.FormationPrerequisiteContext))
            {
                this.associatedMetaFormationDefinition = formationDefinitions[i];
                break;
            }
        }

        if (this.associatedMetaFormationDefinition != null)
        {
            this.OwnedMetaFormation = new SquadronMetaFormation(this.associatedMetaFormationDefinition, this);
        }
    }

    /// <summary>
    /// Gives unit i slot i of the new pattern and gives every unit the largest absolute horizontal
    /// slot offset. A null pattern is ignored. A pattern with fewer slots than active units is
    /// logged and ignored, so the old slots stay. Example: slot X offsets of -3, 0 and 4 give all
    /// three units 4.
    /// </summary>
    private void Formation_PatternDefinitionChanged(object sender, SquadronFormationPatternDefinitionChangedEventArgs args)
    {
        SquadronFormationPatternDefinition newFormationPatternDefinition = args.NewFormationPatternDefinition;
        if (newFormationPatternDefinition == null)
        {
            return;
        }

        if (newFormationPatternDefinition.Slots.Length < squadronUnitsCount)
        {
            Encounter.LogWarning("The formation {0} does not fit with the amount of unit in the squadron (count={1})", args.FormationDefinition.Name, squadronUnitsCount);
            return;
        }

        float maximumHorizontalFormationOffset = 0f;
        for (int i = 0; i < squadronUnitsCount; ++i)
        {
            squadronUnits[i].SetFormationSlot(newFormationPatternDefinition.Slots[i], Vector3.zero, args.InstantTransition);
            float absHorizontalOffset = Mathf.Abs(newFormationPatternDefinition.Slots[i].Offset.X);
            if (absHorizontalOffset > maximumHorizontalFormationOffset)
            {
                maximumHorizontalFormationOffset = absHorizontalOffset;
            }
        }

        for (int i = 0; i < squadronUnitsCount; ++i)
        {
            squadronUnits[i].FormationHorizontalOffsetMax = maximumHorizontalFormationOffset;
        }
    }

    public List<IGalaxyModule> UnitVisuals
    {
        get { return unitVisuals; }
    }

    /// <summary>
    /// Builds a three point curve: the start, a point 35% of the straight line distance ahead along
    /// the start heading, and the final position, which faces from the middle point toward the end.
    /// Example: a target 100 units away puts the middle point 35 units straight ahead, so the path
    /// leaves along the current heading before it turns.
    /// </summary>
    public static BezierPathDetailed BuildPath(Vector3 initialPosition, Quaternion initialRotation, Vector3 finalPosition)
    {
        BezierPathDetailed path = new BezierPathDetailed();

        Quaternion localRot = initialRotation;
        Vector3 localPos = initialPosition;

        path.AddControlPoint(localPos, localRot);

        Vector3 dir = finalPosition - localPos;
        float distance = dir.magnitude;

        float squadDistance = distance * 0.35f;
        localPos = initialPosition + localRot * Vector3.forward * squadDistance;

        path.AddControlPoint(localPos, localRot);

        localRot = Quaternion.LookRotation(finalPosition - localPos);

        path.AddControlPoint(finalPosition, localRot);

        path.SetConstructionParameters(1e-2f, initialRotation, localRot);

        path.SetTurnSpeedConstraint(15f, 0.75f);

        path.BuildCurve();

        return path;
    }

    /// <summary>
    /// The overload that takes a final rotation delegates to BuildPathES1.
    /// </summary>
    public static BezierPathDetailed BuildPath(Vector3 initialPosition, Quaternion initialRotation, Vector3 finalPosition, Quaternion finalRotation)
    {
        return BuildPathES1(initialPosition, initialRotation, finalPosition, finalRotation);
    }


    /// <summary>
    /// Places control points from both ends inward. The left side steps forward from the current
    /// position, and the right side steps back from the target against its heading, each step
    /// discreteJump long. The first step of each side follows the heading and later steps go
    /// sideways. The case analysis below only chooses the point count and the step length.
    /// </summary>
    public static BezierPathDetailed BuildPathES1(Vector3 currentPosition, Quaternion currentRotation, Vector3 targetPosition, Quaternion targetRotation)
    {
        BezierPathDetailed path = new BezierPathDetailed();

        // Current and target direction
        Vector3 currentDir = currentRotation * Vector3.forward;
        Vector3 targetDir = targetRotation * Vector3.forward;

        int numPoints = 0;
        // Empty until numPoints is known; replaced before any point is written.
        var points = new Vector3[numPoints];

        Vector3 dir = targetPosition - currentPosition;
        float cToDist = dir.magnitude;
        dir = Vector3.Normalize(dir);

        // Get dot product between "point in the way" and current forward dir
        float dotCD = Vector3.Dot(currentDir, dir);

        Vector3 sideCDir = Vector3.zero;
        Vector3 sideTDir = Vector3.zero;
        bool hadDiscretPoint = true;
        bool isinitialAngleCalculation = true;
        float discreteJump = 20f;

        // If angle under 90°, current is facing toward
        if (dotCD > 0f)
        {
            // By the vector triple product this is the part of dir perpendicular to the current
            // heading, normalized: the sideways direction toward the target. It is zero when the
            // target lies straight ahead or behind.
            sideCDir = Vector3.Normalize(Vector3.Cross(currentDir, Vector3.Cross(dir, currentDir)));
            sideTDir = -sideCDir;

            // Get target direction
            if (targetDir.magnitude > 0.00001f)
            {
                // Same construction relative to the target heading, negated so the right side
                // steps away from the target's approach line.
                sideTDir = -Vector3.Normalize(Vector3.Cross(targetDir, Vector3.Cross(dir, targetDir)));
                float dotCT = Vector3.Dot(currentDir, targetDir);

                // Both are facing same direction
                if (dotCT > 0f)
                {
                    // We check if we don't need more control point for the angle calculation
                    float scaledDotCD = Vector3.Dot(currentDir, dir * cToDist);

                    // scaledDotCD is the distance to the target measured along the current
                    // heading. When half of it is under 20, the step shrinks to 40% of it.
                    // Example: a target 30 units straight ahead gives 15 < 20, so steps become 12.
                    if (isinitialAngleCalculation && scaledDotCD / 2f < discreteJump)
                    {
                        discreteJump = scaledDotCD * 0.4f;
                    }

                    // With isinitialAngleCalculation set to true above, this test is false, so
                    // targets facing the same way get four points: the start, one step from each
                    // end, and the target.
                    if (!isinitialAngleCalculation && dotCT < 0.8f)
                    {
                        numPoints = 6;
                    }
                    else
                    {
                        numPoints = 4;
                    }
                }
                else
                {
                    // Opposed headings get six points, which adds a sideways step at each end.
                    numPoints = 6;
                }
            }
            else
            {
                // Target dir is zero
                hadDiscretPoint = false;

                float scaledDotCD = Vector3.Dot(currentDir, dir * cToDist);
                if (isinitialAngleCalculation && scaledDotCD / 2f < discreteJump)
                {
                    discreteJump = scaledDotCD * 0.4f;
                }

                numPoints = 3;
            }
        }
        else
        {
            // Target beside or behind the current heading; discreteJump stays 20 in this branch.
            sideCDir = Vector3.Normalize(Vector3.Cross(currentDir, Vector3.Cross(dir, currentDir)));
 
            if (targetDir.magnitude > 0.00001f)
            {
                float dotCT = Vector3.Dot(currentDir, targetDir);
                if (dotCT > 0f)
                {
                    numPoints = 6;
                }
                else if(cToDist > discreteJump)
                {
                    numPoints = 6;
                }
                else
                {
                    numPoints = 4;
                }
                sideTDir = -Vector3.Normalize(Vector3.Cross(targetDir, Vector3.Cross(dir, targetDir)));
            }
            else
            {
                // Four points built from the left side only: one step along the heading, then one
                // sideways step.
                hadDiscretPoint = false;
                numPoints = 4;
            }
        }

        // Create new array
        points = new Vector3[numPoints];

        int currentNumOfPoint = 0;

        int leftPointIndex = 0;
        int rightPointIndex = numPoints - 1;
        int pairPointIndex = 0;

        Vector3 lastCurrentDirection = currentDir;
        Vector3 lastTargetDirection = -targetDir;

        // Original point
        points[leftPointIndex++] = currentPosition;
        points[rightPointIndex--] = targetPosition;

        currentNumOfPoint += 2;

        // Each pass adds one left point and, when hadDiscretPoint is set, one right point. Example
        // with six points: pass one writes points 1 and 4 one step from each end along the
        // headings; pass two writes points 2 and 3 sideways, because pairPointIndex is then 2.
        while (currentNumOfPoint < numPoints)
        {
            Vector3 lastPoint = points[leftPointIndex - 1];

            Vector3 direction = lastCurrentDirection;
            if (pairPointIndex > 0)
            {
                direction = sideCDir;
                direction = Vector3.Normalize(direction);
            }

            // Compute next left
            Vector3 newPoint = lastPoint + (direction * discreteJump);

            points[leftPointIndex++] = newPoint;
            lastCurrentDirection = Vector3.Normalize(newPoint - lastPoint);

            // Compute next right if valid
            if (hadDiscretPoint)
            {
                lastPoint = points[rightPointIndex + 1];
                direction = lastTargetDirection;
                if (pairPointIndex > 0)
                {
                    direction = sideTDir;
                    direction = Vector3.Normalize(direction);
                }

                newPoint = lastPoint + (direction * discreteJump);

                points[rightPointIndex--] = newPoint;
                lastTargetDirection = Vector3.Normalize(newPoint - lastPoint);

                pairPointIndex += 2;
                currentNumOfPoint += 2;
            }
            else
            {
                // Single-sided passes count one point, so the sideways direction is used from the
                // second pass on.
                pairPointIndex++;
                currentNumOfPoint++;
            }
        }

        // Only the first control point takes the current rotation; all the others take the target
        // rotation.
        for (int i = 0; i < points.Length; ++i)
        {
            if (i == 0)
            {
                path.AddControlPoint(points[i], currentRotation);
            }
            else
            {
                path.AddControlPoint(points[i], targetRotation);
            }
        }

        path.SetConstructionParameters(1e-2f, currentRotation, targetRotation);

        path.SetTurnSpeedConstraint(15, 0.75f);

        path.BuildCurve();

        return path;
    }

    public float GuiBattleCardScaleFactor
    {
        get
        {
            // Unlike the visibility distances below, this getter falls back to 1 when no encounter
            // module is set.
            var squadronModule = encounterModule;
            if (squadronModule != null)
            {
                return squadronModule.GetPropertyValue(SimulationProperties.EncounterModule_Squadron.GuiBattleCardScaleFactor);
            }

            return 1f;
        }
    }

    public bool CheckOcclusionForGuiBattleCard { get { return true; } }

    public bool CanOccludeOtherGuiBattleCards { get { return false; } }

    public bool IsActive
    {
        get
        {
            return Status == EncounterEntityStatus.Alive;
        }
    }

    public float VisibilityDistanceMin
    {
        get { return encounterModule.GetPropertyValue(SimulationProperties.EncounterModule_Squadron.GuiBattleCardDistanceMin); }
    }

    public float VisibilityDistanceMax
    {
        get { return encounterModule.GetPropertyValue(SimulationProperties.EncounterModule_Squadron.GuiBattleCardDistanceMax); }
    }

    public float VisibilityDistanceSimplified
    {
        get { return encounterModule.GetPropertyValue(SimulationProperties.EncounterModule_Squadron.GuiBattleCardDistanceSimplified); }
    }

    public IEnumerable<IGalaxyEncounterObstacle> Obstacles
    {
        get
        {
            // Lazy iterator: it yields the first squadronUnitsCount units as counted at
            // enumeration time, so units beyond a health loss are left out.
            for (int indexSquadronUnit = 0; indexSquadronUnit < squadronUnitsCount; ++indexSquadronUnit)
            {
                yield return squadronUnits[indexSquadronUnit];
            }
        }
    }

	/// <summary>
    /// Entity ignite method, will load prefab and create visual objects.
    /// </summary>
    public override IEnumerator Ignite(EncounterModule encounterModule, GalaxyEncounterShipSection parentSection, IGalaxyEncounterEntityRepository entityRepository)
    {
        yield return base.Ignite(encounterModule, parentSection, entityRepository);

        // isIgnited stays false until the end so UpdateEntity skips this squadron while units and
        // assets are still being built. An early exit below leaves it false.
        isIgnited = false;

        // Example: 50 of 100 health with 5 base units gives ceil(2.5) = 3 units. Any positive
        // health keeps at least one unit when there is at least one base unit.
        float healthRatio = this.encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Squadron.Health) / this.encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Squadron.MaximumHealth);
        squadronUnitsCount = Mathf.CeilToInt(healthRatio * this.encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Squadron.BaseUnitsCount));

        // Context passed to each unit's Ignite. It holds the squadron type and, when there is a
        // parent ship, its faction suffix and custom skin name.
        InterpreterContext unitMappingContext = new InterpreterContext();

        SquadronModuleDefinition squadronDefinition = null;
        if (encounterModule.ModuleDefinition is SquadronModuleDefinition)
        {
            squadronDefinition = encounterModule.ModuleDefinition as SquadronModuleDefinition;
            unitMappingContext.Register("SquadronType", squadronDefinition.Type.ToString());
        }
        else
        {
            Encounter.LogError("Trying to create a GalaxyEncounterModule_Squadron, without valid SquadronModuleDefinition");
        }

        GalaxyEncounterShip ship = parentSection.GalaxyEncounterShip;

        Vector3 defaultPosition = Vector3.zero;
        Quaternion defaultRotation = Quaternion.identity;
        
        if (ship != null)
        {
            string shipFactionDescriptorName = (string)ship.EncounterShip.Ship.GetDescriptorNameFromType("ShipFaction");
            string shipFactionPrefix = "ShipFaction";
            // The faction descriptor name must start with "ShipFaction"; only the remainder after
            // that prefix is registered.
            View.Assert(shipFactionDescriptorName.StartsWith(shipFactionPrefix));
            unitMappingContext.Register("ShortAffinityMapping", shipFactionDescriptorName.Substring(shipFactionPrefix.Length));
            unitMappingContext.Register("SpecialType", ship.EncounterShip.Ship.ShipDesign.CustomSkinName);

            defaultPosition = ship.Position;
            defaultRotation = ship.Rotation;
            // The ship learns of this squadron, and the squadron takes the ship's empire.
            ship.RegisterSquadron(this);

            this.Empire = ship.Empire;
        }

        // Created before the units so each unit's follower can be registered with it in the loop
        // below.
        MotionController = new EncounterEntityMotionController(this.EncounterEntity.Name, null);

        for (int i = 0; i < squadronUnitsCount; ++i)
        {
            GameObject unitGameObject = new GameObject(name + "(#" + EncounterEntityGUID + ")" + "Unit#" + i);
            GalaxyEncounterModule_SquadronUnit squadronUnit = null;

            squadronUnit = unitGameObject.AddComponent<GalaxyEncounterModule_SquadronUnit>();

            // Units become siblings of this object under the same parent, placed at that parent's
            // local origin.
            squadronUnit.transform.parent = myTransform.parent;

            squadronUnit.transform.localPosition = Vector3.zero;
            squadronUnit.transform.localRotation = Quaternion.identity;

            yield return squadronUnit.Ignite(this, unitMappingContext, entityRepository);
            squadronUnits.Add(squadronUnit);

            unitVisuals.AddRange(squadronUnit.GetComponentsInChildren<IGalaxyModule>());
            turrets.AddRange(squadronUnit.GetComponentsInChildren<GalaxyModuleTurret>());

            // Index i is valid here because the unit was added to the list just above.
            MotionController.RegisterFollower(squadronUnits[i].MotionFollower, false);
        }

#region Meta Formation
        InitAssociatedMetaFormation();
#endregion

        if (MotionController != null)
        {
            // Release removes this subscription again.
            MotionController.MotionReseted += new EventHandler(MotionController_MotionReseted);
        }

        // Created after the units exist, so the pattern change handler can assign their slots.
        Formation = new SquadronFormation(this);
        Formation.FormationPatternDefinitionChanged += this.Formation_PatternDefinitionChanged;

        GameObject weaponVisualPrefab = Resources.Load<GameObject>(GalaxyEncounterModule_Squadron.weaponPrefabPath);
        if (weaponVisualPrefab == null)
        {
            Encounter.LogWarning("The prefab {0} could not be found", GalaxyEncounterModule_Squadron.weaponPrefabPath);
        }
        else
        {
            // Only turrets that have no instance yet receive one, so an existing visual is kept.
            for (int indexTurrent = 0; indexTurrent < turrets.Count; indexTurrent++)
            {
                GalaxyModuleTurret galaxyModuleTurret = turrets[indexTurrent];
                if (galaxyModuleTurret.InstanciedTurret == null)
                {
                    galaxyModuleTurret.InstanciedTurret = UnityEngine.Object.Instantiate(weaponVisualPrefab);
                }
            }

            string projectilePrefabName = GetProjectilePrefabName();
            GameObject projectilePrefab = Resources.Load(projectilePrefabName) as GameObject;
            if (projectilePrefab != null)
            {
                this.galaxyWeaponDefinition = projectilePrefab.GetComponent<GalaxyWeaponDefinition>();
                Encounter.AssertNotNull(this.galaxyWeaponDefinition);
            }
            else
            {
                Encounter.LogError("The prefab '{0}' couldn't be found.", projectilePrefabName);
                // A missing projectile prefab ends Ignite here. A missing flak prefab does the
                // same, so the particle adder and collider index stay unset and isIgnited stays
                // false.
                yield break;
            }

            string flakProjectilePrefabName = GetFlakProjectilePrefabName();
            GameObject flakProjectilePrefab = Resources.Load(flakProjectilePrefabName) as GameObject;
            if (flakProjectilePrefab != null)
            {
                this.flakGalaxyWeaponDefinition = flakProjectilePrefab.GetComponent<GalaxyWeaponDefinition>();
                Encounter.AssertNotNull(this.flakGalaxyWeaponDefinition);
            }
            else
            {
                Encounter.LogWarning("The prefab '{0}' couldn't be found.", flakProjectilePrefabName);
                yield break;
            }
        }

        // OnBeingAttacked relies on the particle adder and collider index read here.
        IHxFxSystem hxFxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(1);

        this.particleAdder = hxFxSystem.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();

        HxFxCollider collider = GetComponent<HxFxCollider>();
        this.colliderParameterIndex = collider.ParameterIndex;

        isIgnited = true;
    }

    public EncounterEntityMotionFollower GetFollowerInFrontOfCurrentFormation()
    {
        return MotionFollower.GetFollowerInFrontOfCurrentFormation();
    }

    public void OnDocked(bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID)
    {
        if (this.Docked != null)
        {
            this.Docked(this, new GuiBattleCardHolderDockedEventArgs(this, docked, role, dockHolder, dockInitialPosition, matchGUID));
        }
    }
	/// <summary>
	/// Gives each turret one shoot order. Adding the shooting duration to the start and hit times
	/// gives the detonation and final hit times. Each turret then adds its own random delay of 0 to
	/// 0.3 to all four times. Example: start 10, hit 12, duration 2 and delay 0.1 give 10.1, 12.1,
	/// 12.1 and 14.1.
	/// </summary>
	public void LaunchAttack(IGalaxyEncounterEntity target, double startTime, double hitTime)
    {
        int totalProjectilesCount = Mathf.RoundToInt(encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Squadron.ProjectilesCount));
        float shootingDuration = encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Squadron.ShootingDuration);

        double attackDetonationTime = startTime + shootingDuration;
        double attackHitTime = hitTime + shootingDuration;

        for (int i = 0; i < turrets.Count; ++i)
        {
            IGalaxyModuleSection targetSection = null;
            IGalaxyTarget galaxyTarget = target;

            // Against a squadron, each turret picks its own random unit and section; against a
            // ship it aims at the section named "Back". For any other target, or when the section
            // is missing, that turret is skipped with a warning.
            if (target is GalaxyEncounterModule_Squadron)
            {
                GalaxyEncounterModule_Squadron targetSqua = target as GalaxyEncounterModule_Squadron;
                GalaxyEncounterModule_SquadronUnit unitAttacked = targetSqua.GetUnitToAttack();

                galaxyTarget = unitAttacked;
                targetSection = unitAttacked.GetRandomSectionVisual();
            }
            else if (target is GalaxyEncounterShip)
            {
                GalaxyEncounterShip targetShip = target as GalaxyEncounterShip;
                targetSection = targetShip.GetSectionVisualByName("Back");
            }

            if (targetSection == null)
            {
                Encounter.LogWarning("The squadron target {0} does not have any IGalaxyModuleSection", ((IEncounterEntity)target).Name);
                continue;
            }

            float penalty = UnityEngine.Random.Range(0f, 0.3f);

            // Each dispersion component is drawn from the range 0 to 1.
            Vector3 startRandomDispersion = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
            Vector3 endRandomDispersion = new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
            TurretShootOrder shootOrder = new TurretShootOrder(galaxyTarget, targetSection, galaxyWeaponDefinition, (float)startTime + penalty, startRandomDispersion, (float)hitTime + penalty, (float)attackDetonationTime + penalty, endRandomDispersion, (float)attackHitTime + penalty, totalProjectilesCount, 0, 0, 0, 0, 0);

            turrets[i].AddTurretShootOrder(shootOrder);
        }
    }

    /// <summary>
    /// Recomputes the active count from the new ratio and calls Destruction on units past it, from
    /// the end downward. Example: 6 base units at ratio 0.4 give ceil(2.4) = 3, so units 5, 4 and 3
    /// are destroyed. They stay in squadronUnits, and loops bounded by squadronUnitsCount skip
    /// them.
    /// </summary>
    public override void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
    {
        base.OnUpdateHealth(newHealth, deltaHealth, newHealthRatio);

        this.squadronUnitsCount = Mathf.CeilToInt(newHealthRatio * encounterModule.GetPropertyValue(SimulationProperties.ShipModule_Squadron.BaseUnitsCount));

		if (this.squadronUnitsCount < squadronUnits.Count && this.squadronUnitsCount < squadronUnits.Count)
		{
			for (int i = (squadronUnits.Count - 1); i >= this.squadronUnitsCount; --i)
			{
				squadronUnits[i].Destruction();
			}
		}
    }

    /// <summary>
    /// Position and Rotation getter
    /// </summary>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0u)
    {
        // Without a leader follower the current smoothed pose is returned.
        position = Position;
        rotation = Rotation;
        EncounterEntityMotionFollower followerInFrontOfCurrentFormation = MotionFollower;

        if (followerInFrontOfCurrentFormation != null)
        {
            followerInFrontOfCurrentFormation.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
        }
    }

    /// <summary>
    /// Same as GetPositionAndRotationAtTime, but the follower applies the offset to its predicted
    /// pose.
    /// </summary>
    public override void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation)
    {
        position = this.Position;
        rotation = this.Rotation;

        EncounterEntityMotionFollower followerInFrontOfCurrentFormation = this.MotionFollower;
        if (followerInFrontOfCurrentFormation != null)
        {
            followerInFrontOfCurrentFormation.GetPositionAndRotationAtTime(time, offset, out position, out rotation);
        }
    }

    /// <summary>
    /// Returns an empty string when the module definition is not a squadron definition.
    /// </summary>
    public string GetProjectilePrefabName()
    {
		var squadronModuleDefinition = this.encounterModule.ModuleDefinition as SquadronModuleDefinition;
		if (squadronModuleDefinition != null)
        {
            return squadronModuleDefinition.ProjectilePrefabPath;
        }

        return string.Empty;
    }

    public string GetFlakProjectilePrefabName()
    {
		var squadronModuleDefinition = this.encounterModule.ModuleDefinition as SquadronModuleDefinition;
        if (squadronModuleDefinition != null)
        {
            return squadronModuleDefinition.FlakProjectilePrefabPath;
        }

        return string.Empty;
    }
    
    /// <summary>
    /// Called by framework before updating dependant interface.
    /// </summary>
    public void UpdateMotionController(double currentTime)
    {
        if (MotionController != null)
        {
            MotionController.Update(currentTime);
        }
    }

    /// <summary>
    /// Apply time scale changed on the squadron units
    /// </summary>
    public override void OnTimeScaleChanged(float timeScaleFactor)
    {
        // Reaches every unit in the list, including those past the active count.
        base.OnTimeScaleChanged(timeScaleFactor);

        for (int i = 0; i < squadronUnits.Count; ++i)
        {
            squadronUnits[i].OnTimeScaleChanged(timeScaleFactor);
        }
    }

    /// <summary>
    /// Applies the definition's default formation with the instant flag set.
    /// </summary>
    public void OnPrepareArrival()
    {
		var squadronModuleDefinition = this.encounterModule.ModuleDefinition as SquadronModuleDefinition;
        if (squadronModuleDefinition != null)
        {
            this.Formation.SetDefaultFormationDefinition(squadronModuleDefinition.DefaultFormationDefinition, true);
        }
    }

    /// <summary>
    /// Notifies the active units, then deploys every turret with zero delay.
    /// </summary>
    public void OnArrived()
    {
        for (int i = 0; i < squadronUnitsCount; ++i)
        {
            squadronUnits[i].OnArrived();
        }

        for (int i = 0; i < turrets.Count; ++i)
        {
            turrets[i].DeployIn(0f);
        }
    }

    /// <summary>
    /// Spawns one local flak particle on this squadron's collider. The squadron's own flak
    /// definition is used when it is loaded; otherwise the attacker's weapon definition is used. It
    /// requires Ignite to have set the particle adder and collider index.
    /// </summary>
    public void OnBeingAttacked(GalaxyWeaponDefinition galaxyWeaponDefinition)
    {
        GalaxyWeaponDefinition flakProjectileDefinition = this.flakGalaxyWeaponDefinition != null ? this.flakGalaxyWeaponDefinition : galaxyWeaponDefinition;

        HxShurikenNewParticle hxShurikenParticle = HxShurikenNewParticle.CreateDefaultHxShurikenNewParticle();
        hxShurikenParticle.EvolverMaterialIndex = flakProjectileDefinition.ProjectileMaterial.Index;
        hxShurikenParticle.UniqueId = this.particleAdder.GetNewParticleUniqueId();
        hxShurikenParticle.CentroidId = this.colliderParameterIndex;

        hxShurikenParticle.Flag |= HxShurikenNewParticle.LocalParticleFlag;

        this.particleAdder.AddParticle(hxShurikenParticle, 0f, flakProjectileDefinition.ProjectileMaterial.Evolver);
    }

    /// <summary>
    /// During a match, each active unit ignores the opponent as an obstacle; OnMatchEnded removes
    /// it from the same lists.
    /// </summary>
    public void OnMatchStarted(IGalaxyEncounterEntity target)
    {
        IGalaxyEncounterObstacle obstacle = target as IGalaxyEncounterObstacle;
        if (obstacle != null)
        {
            for (int i = 0; i < squadronUnitsCount; ++i)
            {
                squadronUnits[i].AddObstacleToIgnoreList(obstacle);
            }
        }
    }

    public void OnMatchEnded(IGalaxyEncounterEntity target)
    {
        IGalaxyEncounterObstacle obstacle = target as IGalaxyEncounterObstacle;
        if (obstacle != null)
        {
            for (int i = 0; i < squadronUnitsCount; ++i)
            {
                squadronUnits[i].RemoveObstacleFromIgnoreList(obstacle);
            }
        }
    }

    /// <summary>
    /// Entity release method, will free memory.
    /// </summary>
    public override void Release()
    {
        // The controller is unsubscribed and disposed first. Units are then released and
        // destroyed, and the formation handler is detached before Formation is disposed. The base
        // release runs last.
        if (MotionController != null)
        {
            MotionController.MotionReseted -= new EventHandler(MotionController_MotionReseted);
            MotionController.Dispose();
        }

        unitVisuals.Clear();
        turrets.Clear();

        galaxyWeaponDefinition = null;

        for (int i = 0; i < squadronUnits.Count; ++i)
        {
            squadronUnits[i].Release();
            DestroyImmediate(squadronUnits[i].gameObject);
        }
        squadronUnits.Clear();

        if (Formation != null)
        {
            Formation.FormationPatternDefinitionChanged -= this.Formation_PatternDefinitionChanged;
            Formation.Dispose();
            Formation = null;
        }

        base.Release();
    }

    public override void PreUpdateEntity(double currentTime)
    {
        // Advancing the controller here lets UpdateEntity and UpdatePositionAndRotation read
        // follower poses already moved to this frame's time.
        UpdateMotionController(currentTime);
    }

    /// <summary>
    /// Update method, have to be overrided by every entity.
    /// </summary>
    public override void UpdateEntity(double currentTime)
    {
        // The base update runs even before ignition completes; the squadron's own work waits for
        // isIgnited.
        base.UpdateEntity(currentTime);

		if (!isIgnited)
		{
			return;
        }

        if(this.myTransform != default(Transform))
        {
            this.myTransform.position = this.Position;
            this.myTransform.rotation = this.Rotation;
        }

        // Only active units are updated; units past the count after a health loss are skipped.
        for (int i = 0; i < squadronUnitsCount; i++)
        {
            squadronUnits[i].UpdateUnit();
        }
    }

    /// <summary>
    /// Update method, have to be overrided by every entity.
    /// </summary>
    public override void UpdatePositionAndRotation(double currentTime)
    {
        // Eases toward the leader follower instead of snapping, so the rendered squadron trails
        // its path slightly.
        Position = Vector3.Slerp(Position, MotionFollower.Position, positionSlerpFactor * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate * this.AlterationController.DeltaTimeScaleFactor);
        Rotation = Quaternion.Slerp(Rotation, MotionFollower.Rotation, rotationSlerpFactor * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate * this.AlterationController.DeltaTimeScaleFactor);
    }

    /// <summary>
    /// Builds the path from the follower currently in front of the formation, and FollowPath
    /// decides whether a link path is needed first.
    /// </summary>
    public bool GoToPosition(Vector3 targetPosition, double motionStartTime, double motionEndTime)
    {
        EncounterEntityMotionFollower followerInFrontOfCurrentFormation = GetFollowerInFrontOfCurrentFormation();

        BezierPathDetailed path = BuildPath(followerInFrontOfCurrentFormation.Position, followerInFrontOfCurrentFormation.Rotation, targetPosition);

        if (path == null)
        {
            return false;
        }

        FollowPath(path, followerInFrontOfCurrentFormation, motionStartTime, motionEndTime);
        
        return true;
    }

    public bool GoToPosition(Vector3 targetPosition, Quaternion targetRotation, double motionStartTime, double motionEndTime)
    {
        EncounterEntityMotionFollower followerInFrontOfCurrentFormation = GetFollowerInFrontOfCurrentFormation();

        BezierPathDetailed path = BuildPath(followerInFrontOfCurrentFormation.Position, followerInFrontOfCurrentFormation.Rotation, targetPosition, targetRotation);

        if (path == null)
        {
            return false;
        }

        FollowPath(path, followerInFrontOfCurrentFormation, motionStartTime, motionEndTime);

        return true;
    }

    /// <summary>
    /// The trajectory builds the path from the front follower's pose; a null path returns false and
    /// leaves motion unchanged.
    /// </summary>
    public bool FollowTrajectory(GalaxySquadronMatchTrajectory trajectory, double motionStartTime, double motionEndTime)
    {
        EncounterEntityMotionFollower followerInFrontOfCurrentFormation = GetFollowerInFrontOfCurrentFormation();

        BezierPathDetailed path = trajectory.BuildPath(followerInFrontOfCurrentFormation.Position, followerInFrontOfCurrentFormation.Rotation);

        if (path == null)
        {
            return false;
        }

        FollowPath(path, followerInFrontOfCurrentFormation, motionStartTime, motionEndTime);

        return true;
    }

    /// <summary>
    /// The squadron alterations are added after the base ones, in the order listed.
    /// </summary>
    protected override void BuildAlterations()
    {
        base.BuildAlterations();

        // Arrival phase
        AlterationController.AddAlteration(new Alteration_SquadronArrival());

        // Deployment phase
        AlterationController.AddAlteration(new Alteration_SquadronFormation());

        // Combat phase
        AlterationController.AddAlteration(new Alteration_SquadronMotion());
        AlterationController.AddAlteration(new Alteration_SquadronAttack());
        AlterationController.AddAlteration(new Alteration_UpdateProperty());
        AlterationController.AddAlteration(new Alteration_UpdateHealth());

        // Leaving
        AlterationController.AddAlteration(new Alteration_Destruction());
    }

    private GalaxyEncounterModule_SquadronUnit GetUnitToAttack()
    {
        // The integer Range excludes its upper bound, so any active unit can be picked with equal
        // chance.
        int unitAttackedIndex = UnityEngine.Random.Range(0, squadronUnitsCount);
        return squadronUnits[unitAttackedIndex];
    }

    /// <summary>
    /// When the leader is this squadron's own follower, the path is registered as is. Otherwise a
    /// link path to the leader is added first, with a duration that keeps the main path's speed,
    /// and the main path is shifted by that duration. Example: a 200 long path over 10 s runs at 20
    /// per second, so a 40 long link path takes 2 s, and the main path runs from start + 2 to end +
    /// 2.
    /// </summary>
    private void FollowPath(BezierPathDetailed path, EncounterEntityMotionFollower motionFollowerLeader, double motionStartTime, double motionEndTime)
    {
        if (motionFollowerLeader == MotionFollower)
        {
            MotionController.RegisterMotionData(path, motionStartTime, motionEndTime);
        }
        else
        {
            BezierPathDetailed followingPath = BuildPath(Position, Rotation, motionFollowerLeader.Position, motionFollowerLeader.Rotation);

            float accurateSpeed = (float)(motionEndTime - motionStartTime);
            float pathSpeed = path.CurveLength / accurateSpeed;
            float followingSpeed = followingPath.CurveLength / pathSpeed;

            MotionController.RegisterMotionData(followingPath, motionStartTime, motionStartTime + followingSpeed);
            MotionController.RegisterMotionData(path, motionStartTime + followingSpeed, motionEndTime + followingSpeed);
        }
    }

    private void MotionController_MotionReseted(object sender, EventArgs args)
    {
        // Forwards the controller's reset notice to OnMotionReseted.
        OnMotionReseted();
    }

    /// <summary>
    /// Immutable record of one meta formation membership. Each change builds a new value instead of
    /// changing fields.
    /// </summary>
    public struct MetaFormationParameters
    {
        public enum RegistrationStatus
        {
            Inactive,
            Registered,
            Joined,
        };

        /// <summary>
        /// Shared value with no formation and status Inactive; it is used after leaving.
        /// </summary>
        public static MetaFormationParameters Inactive = new MetaFormationParameters(null, null, RegistrationStatus.Inactive, true);

        private SquadronMetaFormation metaFormation;
        private SquadronFormationArrangementDefinition arrangementInMetaFormation;
        private RegistrationStatus registrationStatus;
        private bool initialMetaFormation;

        /// <summary>
        /// The fourth argument is stored as the initial meta formation flag.
        /// </summary>
        public MetaFormationParameters(SquadronMetaFormation metaFormation, SquadronFormationArrangementDefinition arrangementInMetaFormation, RegistrationStatus registrationStatus, bool instantInternalFormationTransition)
        {
            this.metaFormation = metaFormation;
            this.arrangementInMetaFormation = arrangementInMetaFormation;
            this.registrationStatus = registrationStatus;
            this.initialMetaFormation = instantInternalFormationTransition;
        }

        public bool CanBeJoined
        {
            get
            {
                // True only while the membership is valid and still in Registered status.
                return IsValid && this.registrationStatus != RegistrationStatus.Joined;
            }
        }

        public bool IsValid
        {
            get
            {
                // All three checks must pass, so a membership missing its formation or arrangement
                // counts as invalid whatever its status is.
                return this.metaFormation != null
                    && this.arrangementInMetaFormation != null
                    && this.registrationStatus != RegistrationStatus.Inactive;
            }
        }

        public SquadronMetaFormation MetaFormation
        {
            get { return metaFormation; }
        }

        public SquadronFormationArrangementDefinition ArrangementInMetaFormation
        {
            get { return arrangementInMetaFormation; }
        }

        public SquadronMetaFormationRole Role
        {
            get
            {
                // Without an arrangement the role is Undefined.
                if (this.arrangementInMetaFormation != null)
                {
                    return this.arrangementInMetaFormation.Role;
                }

                return SquadronMetaFormationRole.Undefined;
            }
        }

        public IGalaxyEncounterEntity MetaFormationLeader
        {
            get
            {
                // Null when there is no meta formation, as in Inactive.
                if (metaFormation != null)
                {
                    return metaFormation.Leader;
                }

                return null;
            }
        }

        public bool InitialMetaFormation
        {
            get { return initialMetaFormation; }
        }
    }
}
