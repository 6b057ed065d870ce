/*
 * Moves a set of squadron units along a trajectory in a formation pattern. Ignite reads the
 * pattern from SquadronDefinition, and AddSquadronUnit and RefreshFormation give each unit the
 * offset of the slot at its index. Assigning Trajectory builds a motion controller and registers
 * one follower per unit. UpdateMotionBehaviour advances the controller and copies its pose onto
 * the squadron, and Update pushes that pose to the squadron's transform. Units are kept in their
 * own list, not as encounter sub-entities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GalaxyEncounterSquadron_Debug : GalaxyEncounterEntity_Debug
{
    public EditorEncounterSquadronDefinition SquadronDefinition { get; set; }

    public EncounterFlotillaMotionController CurrentMotionBehaviourController { get; private set; }

    public override TrajectoryBuilder Trajectory
    {
        get
        {
            return this.trajectory;
        }
        set
        {
            // Only one builder stays attached to the squadron. A null value removes the motion
            // controller.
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
        // The squadron takes its starting pose from the new controller straight away.
        this.Position = this.CurrentMotionBehaviourController.Position;
        this.Rotation = this.CurrentMotionBehaviourController.Rotation;
        // Each unit's follower is rebuilt from its FormationOffset and registered, so offsets must
        // be set before the trajectory is assigned.
        for (int i = 0; i < this.units.Count; i++)
        {
            this.units[i].ResetMotionFollower();
            this.CurrentMotionBehaviourController.RegisterFollower(this.units[i].MotionFollower, false);
        }
    }

    public void UpdateMotionBehaviour(double currentTime)
    {
        if (this.CurrentMotionBehaviourController != null)
        {
            this.CurrentMotionBehaviourController.Update(currentTime);
            // The stored pose follows the controller only while one exists; otherwise it stays
            // where it was.
            this.Position = this.CurrentMotionBehaviourController.Position;
            this.Rotation = this.CurrentMotionBehaviourController.Rotation;
        }
    }

    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false, uint actionId = 0u)
    {
        if (this.CurrentMotionBehaviourController != null)
        {
            this.CurrentMotionBehaviourController.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlteration);
        }
        else
        {
            base.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlteration, 0u);
        }
    }

    public void AddSquadronUnit(GalaxyEncounterSquadronUnit_Debug unit)
    {
        if (unit == null)
        {
            return;
        }
        // A unit that is already listed is not added again, but it is placed again at its existing
        // index.
        if (!this.units.Contains(unit))
        {
            this.units.Add(unit);
        }
        this.AddSquadronUnitInFormation(unit, this.units.IndexOf(unit));
    }

    public void RefreshFormation()
    {
        for (int i = 0; i < this.units.Count; i++)
        {
            // Index order decides which slot each unit takes.
            this.AddSquadronUnitInFormation(this.units[i], i);
        }
    }

    public void Ignite()
    {
        this.BuildFormation();
    }

    protected override void Update()
    {
        // Writes to this object's own transform, not to VisualTransform.
        base.transform.position = this.Position;
        base.transform.rotation = this.Rotation;
    }

    private void BuildFormation()
    {
        this.formationPatternDefinition = this.SquadronDefinition.GetFormationPatternDefinition();
    }

    private void AddSquadronUnitInFormation(GalaxyEncounterSquadronUnit_Debug unit, int unitIndexInFormation)
    {
        if (unit != null)
        {
            // Needs formationPatternDefinition from Ignite. An index past the last slot falls back
            // to slot 0 instead of wrapping, so with three slots, indices 3 and 4 both use slot 0.
            if (unitIndexInFormation >= this.formationPatternDefinition.Slots.Length)
            {
                unitIndexInFormation = 0;
            }
            SquadronFormationSlotDefinition squadronFormationSlotDefinition = this.formationPatternDefinition.Slots[unitIndexInFormation];
            if (squadronFormationSlotDefinition != null)
            {
                // The slot offset is scaled by 20, rotated by the squadron's transform and added
                // to the squadron's position to place the unit.
                unit.FormationOffset = (Vector3)squadronFormationSlotDefinition.Offset * 20f;
                unit.transform.position = base.transform.position + base.transform.rotation * unit.FormationOffset;
                unit.transform.rotation = this.Rotation;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.up * 10f, Color.green);
        Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.forward * 10f, Color.blue);
        Debug.DrawLine(this.Position, this.Position + this.Rotation * Vector3.right * 10f, Color.red);
    }

    private TrajectoryBuilder trajectory;

    private SquadronFormationPatternDefinition formationPatternDefinition;

    /// <summary>
    /// Units in the order they were added. Each unit's index decides its slot.
    /// </summary>
    private List<GalaxyEncounterSquadronUnit_Debug> units = new List<GalaxyEncounterSquadronUnit_Debug>();
}
