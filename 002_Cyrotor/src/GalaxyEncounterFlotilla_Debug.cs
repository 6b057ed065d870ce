/*
 * Adds to the base entity a formation of ship slots and a trajectory-driven motion controller.
 * Ignite builds the formation from FlotillaDefinition and creates a positioning controller over
 * alive ships. RefreshFormation or AddShipInFormation then gives each ship a slot offset.
 * Assigning Trajectory rebuilds the motion controller and registers each ship child as a follower
 * built from that offset. The pose query prefers the positioning controller, then the motion
 * controller, then the last stored pose, and Update writes the computed pose onto VisualTransform.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using UnityEngine;
public class GalaxyEncounterFlotilla_Debug : GalaxyEncounterEntity_Debug
{
    public EditorEncounterFlotillaDefinition FlotillaDefinition { get; set; }

    public EncounterFormation Formation { get; private set; }

    public EncounterFlotillaMotionController CurrentMotionBehaviourController { get; private set; }

    public override TrajectoryBuilder Trajectory
    {
        get
        {
            return this.trajectory;
        }
        set
        {
            // The old trajectory is detached before the new one is attached, so only one builder
            // points at this flotilla. A null value clears the motion controller.
            if (this.trajectory != null)
            {
                this.trajectory.AssignedEntity = null;
            }
            this.trajectory = value;
            if (this.trajectory != null)
            {
                this.trajectory.AssignedEntity = this;
                this.ResetMotionBehaviour(this.trajectory.TrajectoryDefinition);
            }
            else
            {
                this.ResetMotionBehaviour(null);
            }
        }
    }

    public string GetGroupShortName()
    {
        if (this.parent == null)
        {
            return string.Empty;
        }
        GalaxyEncounterGroup_Debug galaxyEncounterGroup_Debug = this.parent as GalaxyEncounterGroup_Debug;
        if (galaxyEncounterGroup_Debug != null)
        {
            return string.Format("({0})", galaxyEncounterGroup_Debug.ShortName);
        }
        return string.Empty;
    }

    public void ResetMotionBehaviour(EncounterFlotillaTrajectoryDefinition trajectoryDefinition)
    {
        // The old controller is disposed first, so a missing definition, a missing path or an
        // invalid path leaves the flotilla with no controller at all.
        if (this.CurrentMotionBehaviourController != null)
        {
            this.CurrentMotionBehaviourController.Dispose();
            this.CurrentMotionBehaviourController = null;
        }
        if (trajectoryDefinition == null || trajectoryDefinition.BezierPath == null || !trajectoryDefinition.BezierPath.IsValid)
        {
            return;
        }
        this.Name = trajectoryDefinition.Name;
        this.CurrentMotionBehaviourController = new EncounterFlotillaMotionController(trajectoryDefinition.BezierPath);
        // Each ship's follower is rebuilt from its current FormationPosition, so slots must be
        // assigned before the trajectory is set if ships are to follow at their offsets. Children
        // that are not ships are skipped.
        for (int i = 0; i < this.subEntities.Count; i++)
        {
            GalaxyEncounterShip_Debug galaxyEncounterShip_Debug = this.subEntities[i] as GalaxyEncounterShip_Debug;
            if (!(galaxyEncounterShip_Debug == null))
            {
                galaxyEncounterShip_Debug.ResetMotionBehaviourData();
                this.CurrentMotionBehaviourController.RegisterFollower(galaxyEncounterShip_Debug.MotionBehaviourData, false);
            }
        }
    }

    public void UpdateMotionBehaviour(double currentTime)
    {
        if (this.CurrentMotionBehaviourController != null)
        {
            this.CurrentMotionBehaviourController.Update(currentTime);
        }
    }

    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false, uint actionId = 0u)
    {
        // Once Ignite has run, the positioning controller takes precedence over the trajectory.
        if (this.positioningController != null)
        {
            this.positioningController.ComputePositionAndRotationAtTime(time, out position, out rotation);
        }
        else if (this.CurrentMotionBehaviourController != null)
        {
            this.CurrentMotionBehaviourController.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlteration);
        }
        else
        {
            base.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlteration, 0u);
        }
    }

    public void AddShipInFormation(GalaxyEncounterShip_Debug ship)
    {
        if (ship != null)
        {
            // Needs Formation from Ignite. When no free slot fits the ship's size, the ship stays
            // where it is and keeps its old FormationPosition.
            EncounterFormationSlot freeSlotForShipSize = this.Formation.GetFreeSlotForShipSize(ship.ShipSize);
            if (freeSlotForShipSize != null)
            {
                // Slot positions are scaled by 20, so a slot at (1, 0, 0) gives an offset of (20,
                // 0, 0). That offset is then rotated by the flotilla's transform to place the
                // ship.
                ship.FormationPosition = freeSlotForShipSize.Position * 20f;
                ship.transform.position = base.transform.position + base.transform.rotation * ship.FormationPosition;
                ship.transform.rotation = this.Rotation;
                // Marking the slot as used keeps later ships of the same size from taking it.
                freeSlotForShipSize.IsUsed = true;
            }
        }
    }

    public void RefreshFormation()
    {
        List<GalaxyEncounterEntity_Debug> list = new List<GalaxyEncounterEntity_Debug>(this.subEntities);
        // Children are ordered by the formation definition's comparison of their simulation
        // objects, so ships claim free slots in that order. The child list itself is not
        // reordered.
        list.Sort((GalaxyEncounterEntity_Debug left, GalaxyEncounterEntity_Debug right) => this.Formation.Definition.CompareSimulationObject(left.SimulationObject, right.SimulationObject));
        for (int i = 0; i < list.Count; i++)
        {
            GalaxyEncounterShip_Debug galaxyEncounterShip_Debug = list[i] as GalaxyEncounterShip_Debug;
            if (!(galaxyEncounterShip_Debug == null))
            {
                this.AddShipInFormation(galaxyEncounterShip_Debug);
            }
        }
    }

    public void Ignite()
    {
        this.BuildFormation();
        // The positioning controller considers only ships tagged as alive.
        this.positioningController = new GalaxyEncounterEntityPositioningController(this, new EncounterEntityFilterDefinition(EncounterEntityType.Ship, EncounterEntityTags.Alive));
    }

    protected override void Awake()
    {
        base.Awake();
        this.subEntityTypes.Add(EncounterEntityType.Ship);
    }

    protected override void Update()
    {
        // Needs Ignite to have run first, because the controller is used without a null check.
        // When the computation fails, the previous pose is kept and still pushed to
        // VisualTransform.
        this.positioningController.RefreshSubEntitiesUsedForPositionning();
        Vector3 computedPosition;
        Quaternion quaternion;
        if (this.positioningController.ComputePositionAndRotation(out computedPosition, out quaternion))
        {
            this.Position = computedPosition;
            this.Rotation = quaternion;
        }
        this.VisualTransform.position = this.Position;
        this.VisualTransform.rotation = this.Rotation;
    }

    private void BuildFormation()
    {
        EncounterFormationDefinition formationDefinition = this.FlotillaDefinition.GetFormationDefinition();
        // A flotilla definition without a formation definition stops Ignite with an exception
        // before the positioning controller is created.
        if (formationDefinition == null)
        {
            throw new NullReferenceException("formationDefinition");
        }
        this.Formation = new EncounterFormation(formationDefinition);
        if (this.Formation == null)
        {
            throw new NullReferenceException("Formation");
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Draws the flotilla's local axes as 10-unit lines: up in green, forward in blue and right
        // in red.
        UnityEngine.Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.up * 10f, Color.green);
        UnityEngine.Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.forward * 10f, Color.blue);
        UnityEngine.Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.right * 10f, Color.red);
    }

    private GalaxyEncounterEntityPositioningController positioningController;

    private TrajectoryBuilder trajectory;
}
