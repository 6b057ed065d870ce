/*
 * Each follower is one node in a formation tree, with an optional parent and two lists of attached
 * followers, children and slaves, which inherit its motion controller and its accumulated offset.
 * Update is called down the tree from the controller's leader. On each call a follower advances
 * any offset transition and places itself on the controller's path, using its offset's z as
 * distance ahead or behind and x and y sideways. It then updates the followers attached to it.
 * Slaves and children are handled alike, except that GetFollowerInFrontOfCurrentFormation looks
 * only at slaves and GetTrajectoryOffsetFromChildren only at children.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class EncounterEntityMotionFollower : IDisposable
{
    #region Constructors and Destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="EncounterEntityMotionFollower"/> class.
    /// </summary>
    /// <param name="offset">The relative offset of this follower in the formation.</param>
    public EncounterEntityMotionFollower(Vector3 offset, double offsetTransitionPreferredDuration = 0.0)
    {
        // Current and wanted offsets start equal, so no transition is running. The preferred
        // duration is what SetFormationOffset uses for changes that are not instant.
        this.offsetCurrent = this.offsetWanted = offset;
        this.offsetTransitionPreferredDuration = offsetTransitionPreferredDuration;
    }

    public EncounterEntityMotionFollower(string debugName, Vector3 offset, double offsetTransitionPreferredDuration = 0.0)
        : this(offset, offsetTransitionPreferredDuration)
    {
        // Used only by ToString.
        this.debugName = debugName;
    }

    #endregion

    #region Properties

    /// <summary>Gets the move controller of the main entity in the formation.</summary>
    public EncounterEntityMotionController MotionController
    {
        get
        {
            return this.motionController;
        }
    }

    /// <summary>Gets the entity whose move controller is being used.</summary>
    public EncounterEntityMotionFollower Parent 
    {
        get
        {
            return this.parent;
        }
    }

    /// <summary>Gets this follower's relative offset to the formation leader.</summary>
    public Vector3 Offset
    {
        get
        {
            // This is the current, possibly mid-transition offset, not the target; parents
            // averaging or summing offsets read this one.
            return this.offsetCurrent;
        }
    }
    
    /// <summary>Gets or set a temporary alteration to the entity's offset.</summary>
    public Vector3 OffsetAlteration { get; set; }

    /// <summary>Gets the position of the follower in the Unity world.</summary>
    public Vector3 Position { get; private set; }

    /// <summary>Gets the position of the follower on the computed trajectory (without any offset).</summary>
    public Vector3 PositionOnPath { get; private set; }

    /// <summary>Gets the rotation of the follower in the Unity world.</summary>
    public Quaternion Rotation { get; private set; }

    /// <summary>Gets or sets the offset inherited from the parent.</summary>
    public Vector3 ParentOffset
    {
        get
        {
            return this.parentOffset;
        }
        // Setting it does not move the follower. The next Update replaces it with the value passed
        // in, and ResetParentOffset recomputes it from the parent.
        set
        {
            this.parentOffset = value;
        }
    }

    /// <summary>Gets the last path used to compute a new position.</summary>
    public EncounterEntityMotionController.MotionData CurrentMotionData
    {
        get
        {
            return this.currentPathData;
        }
        set
        {
            // Moves this follower's registration from the old MotionData to the new one, which is
            // what MotionData.IsBeingUsed counts. Setting the same value again does nothing.
            if (this.currentPathData == value)
            {
                return;
            }

            if (this.currentPathData != null)
            {
                this.currentPathData.UnregisterFollower(this);
            }

            this.currentPathData = value;
            if (this.currentPathData != null)
            {
                this.currentPathData.RegisterFollower(this);
            }
        }
    }

    #endregion

    #region Public Methods

    public void Dispose()
    {
        this.Dispose(true);
    }

    public Vector3 GetOffsetForChildren()
    {
        // Sum of this follower's current offset, its inherited offset and its alteration. Attached
        // followers use it as their parent offset, so offsets add up down the tree.
        return this.offsetCurrent + this.parentOffset + this.OffsetAlteration;
    }

    public Vector3 GetTrajectoryOffsetFromChildren()
    {
        // Averages the children's offsets, slaves excluded, and keeps only the negated z. Example:
        // children at z 2 and 4 give (0, 0, -3). As a leader's parent offset this puts the
        // children at -1 and +1, so their average sits on the controller's distance.
        Vector3 result = Vector3.zero;

        for (int i = 0; i < this.children.Count; ++i)
        {
            result += this.children[i].Offset;
        }
        result /= this.children.Count;
        result = new Vector3(0.0f, 0.0f, -result.z);
        return result;
    }

    public EncounterEntityMotionFollower GetEntityToFollow()
    {
        return this;
    }

    public EncounterEntityMotionFollower GetFollowerInFrontOfCurrentFormation()
    {
        // Looks at slaves only: it picks the one whose offset plus alteration has the largest z
        // above 0.0001, then repeats from it. The result is the deepest such slave, or this
        // follower when none lies ahead.
        EncounterEntityMotionFollower result = null;
        float maxZOffset = 0.0001f;
        for (int i = 0; i < this.slaves.Count; ++i)
        {
            Vector3 currentFollowerOffset = this.slaves[i].Offset + this.slaves[i].OffsetAlteration;

            if (currentFollowerOffset.z > maxZOffset)
            {
                maxZOffset = currentFollowerOffset.z;
                result = this.slaves[i];
            }
        }

        if (result == null)
        {
            return this;
        }

        return result.GetFollowerInFrontOfCurrentFormation();
    }

    /// <summary>
    /// Registers the specified follower.
    /// </summary>
    /// <param name="follower">The follower to be registered.</param>
    public void RegisterFollower(EncounterEntityMotionFollower follower, bool isSlave = false)
    {
        // There is no duplicate check, so registering the same follower twice lists it twice.
        if (isSlave == true)
        {
            this.slaves.Add(follower);
        }
        else
        {
            this.children.Add(follower);
        }

        // SetParent passes on this follower's controller and recomputes the new follower's offset
        // and position. Its motion data is then cleared until its next refresh.
        follower.SetParent(this);

        follower.CurrentMotionData = null;
    }

    /// <summary>
    /// Unregisters the specified follower.
    /// </summary>
    /// <param name="follower">The follower to be unregistered.</param>
    public void UnregisterFollower(EncounterEntityMotionFollower follower)
    {
        // Slaves are tried first, and the || skips the children list once a match is found. A
        // follower found in neither list is left as it was.
        if (this.slaves.Remove(follower) == true || this.children.Remove(follower) == true)
        {
            follower.CurrentMotionData = null;
            follower.SetParent(null);
        }
    }

    /// <summary>Defines this follower's parent. When valid, this follower will take the move controller of the follower's parent.</summary>
    /// <param name="parent">The new parent.</param>
    public void SetParent(EncounterEntityMotionFollower parent)
    {
        // Detaching clears the controller for this follower and its whole subtree, and attaching
        // copies the parent's controller down the subtree. Either way, ResetParentOffset then
        // applies the offsets again.
        if (parent == null)
        {
            this.parent = null;
            this.SetMotionController(null);
        }
        else
        {
            this.parent = parent;
            this.SetMotionController(this.parent.MotionController);
        }
        this.ResetParentOffset();
    }

    public void ResetParentOffset()
    {
        // The inherited offset comes from the parent, else from the controller's LeaderOffset,
        // else it is zero. After repositioning, the same runs for every attached follower, so a
        // change spreads through the subtree.
        if (this.parent != null)
        {
            this.parentOffset = this.parent.GetOffsetForChildren();
        }
        else if (this.motionController != null)
        {
            this.parentOffset = this.motionController.LeaderOffset;
        }
        else
        {
            this.parentOffset = Vector3.zero;
        }

        this.RefreshPosition();

        for (int i = 0; i < this.children.Count; ++i)
        {
            this.children[i].ResetParentOffset();
        }

        for (int i = 0; i < this.slaves.Count; ++i)
        {
            this.slaves[i].ResetParentOffset();
        }
    }

    public void RequestMotionController(EncounterEntityMotionController motionController)
    {
        // Only stored here. Update applies it only on a pass where CurrentMotionData ends up null,
        // which RefreshPosition does when the current controller has no valid path.
        this.pendingMotionController = motionController;
    }

    /// <summary>Sets the motion controller to be used.</summary>
    public void SetMotionController(EncounterEntityMotionController motionController, bool resetParentOffset = false)
    {
        // Passes the controller down the subtree without resetting offsets there; only the top
        // call may reset, and its ResetParentOffset recurses by itself.
        this.motionController = motionController;

        for (int i = 0; i < this.children.Count; ++i)
        {
            this.children[i].SetMotionController(motionController, false);
        }
        for (int i = 0; i < this.slaves.Count; ++i)
        {
            this.slaves[i].SetMotionController(motionController, false);
        }
        if (resetParentOffset == true)
        {
            this.ResetParentOffset();
        }
    }

    public void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false)
    {
        this.GetPositionAndRotationAtTime(time, Vector3.zero, out position, out rotation, ignoreAlterations);
    }

    /// <summary>Gets a location along the path for a given time.</summary>
    /// <param name="time">The time from which to get the location.</param>
    /// <param name="position">Gets the position at the given time.</param>
    public void GetPositionAndRotationAtTime(double time, Vector3 additionalOffset, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false)
    {
        // Queries the pose at any time without changing stored state. With no controller, the
        // current pose is returned.
        position = this.Position;
        rotation = this.Rotation;

        if (this.motionController != null)
        {
            EncounterEntityMotionController.MotionData motionDataAtTime;
            Vector3 positionOnPath;

            float distanceTraveled = this.motionController.GetDistanceTraveledAtTime(time, out motionDataAtTime);
            this.GetPositionAndRotationFromDistance(distanceTraveled, 
                                                    additionalOffset, 
                                                    ref motionDataAtTime,
                                                    out position, out rotation, out positionOnPath, ignoreAlterations);
        }
    }

    public void SetFormationOffset(Vector3 newOffset, bool instant = false)
    {
        // Instant changes apply at once and reposition the subtree; otherwise a transition starts
        // over the preferred duration. With a preferred duration of 0 the transition ends on the
        // next Update, since any elapsed time reaches 0.
        double transitionDuration = this.offsetTransitionPreferredDuration;
        if (instant == true)
        {
            this.offsetCurrent = this.offsetWanted = newOffset;
            this.isInOffsetTransition = false;
            this.RefreshPosition();
            for (int i = 0; i < this.children.Count; ++i)
            {
                this.children[i].ResetParentOffset();
            }

            for (int i = 0; i < this.slaves.Count; ++i)
            {
                this.slaves[i].ResetParentOffset();
            }
        }
        else
        {
            this.StartOffsetTransition(newOffset, transitionDuration);
        }
    }

    /// <summary>Updates this follower position along the path.</summary>
    public void Update(double deltaTime, Vector3 parentOffset)
    {
        // A follower without a controller also skips its subtree, and any pending controller stays
        // pending.
        if (this.motionController == null)
        {
            return;
        }

        // The inherited offset passed by the caller replaces the stored one on every frame.
        this.parentOffset = parentOffset;

        this.UpdateOffset(deltaTime);

        // RefreshPosition returns this follower's accumulated offset, which becomes the parent
        // offset of each attached follower.
        Vector3 currentOffset = this.RefreshPosition();

        for (int i = 0; i < this.children.Count; ++i)
        {
            this.children[i].Update(deltaTime, currentOffset);
        }

        for (int i = 0; i < this.slaves.Count; ++i)
        {
            this.slaves[i].Update(deltaTime, currentOffset);
        }
        if (this.CurrentMotionData == null && this.pendingMotionController != null)
        {
            EncounterEntityMotionController requestedController = this.pendingMotionController;
            this.pendingMotionController = null;
            this.SetMotionController(requestedController, true);
        }
    }

    public override string ToString()
    {
        if (string.IsNullOrEmpty(this.debugName) == false)
        {
            return this.debugName;
        }
        return base.ToString();
    }

    #endregion

    #region Private Methods

    private Vector3 RefreshPosition()
    {
        // Places this follower at the controller's current distance on its active path when that
        // path is valid; otherwise it takes the controller's pose and applies the offset in that
        // frame.
        Vector3 position = this.Position;
        Quaternion rotation = this.Rotation;
        Vector3 positionOnPath = this.PositionOnPath;

        // This is returned as the offset for attached followers, even when there is no controller.
        Vector3 offset = this.offsetCurrent + this.parentOffset + this.OffsetAlteration;

        if (this.motionController == null)
        {
            this.CurrentMotionData = null;
            return offset;
        }

        if (this.motionController.IsValid == true)
        {
            EncounterEntityMotionController.MotionData motionData = this.motionController.LeaderMotionData;

            // Starts from the controller's LeaderMotionData. The call may move to a neighbouring
            // entry when the offset overshoots, and that entry becomes CurrentMotionData.
            this.GetPositionAndRotationFromDistance(this.motionController.DistanceTraveled, Vector3.zero, ref motionData, out position, out rotation, out positionOnPath, false);

            this.CurrentMotionData = motionData;
        }
        else
        {
            this.CurrentMotionData = null;
            
            // Without a valid path the offset is applied in the controller's frame: the on-path
            // point uses only z, while the full position uses x, y and z.
            positionOnPath = this.motionController.Position + (this.motionController.Rotation * new Vector3(0.0f, 0.0f, offset.z));
            position = this.motionController.Position + (this.motionController.Rotation * offset);
        }

        this.Rotation = rotation;
        this.Position = position;
        this.PositionOnPath = positionOnPath;

        return offset;
    }

    private void GetPositionAndRotationFromDistance(float distanceTraveled, 
                                                    Vector3 additionalOffset,
                                                    ref EncounterEntityMotionController.MotionData motionData,
                                                    out Vector3 position,
                                                    out Quaternion rotation, 
                                                    out Vector3 positionOnPath,
                                                    bool ignoreAlterations = false)
    {
        // Turns a path distance plus this follower's offset into a pose: z moves along the chained
        // entries, and x and y shift sideways in the path frame at that point.
        position = this.Position;
        rotation = this.Rotation;
        positionOnPath = this.PositionOnPath;

        Vector3 offset = Vector3.zero;
        // During a transition the target offset is used here, not the interpolated one.
        if (this.isInOffsetTransition == true)
        {
            offset = this.offsetWanted + this.parentOffset + additionalOffset;
        }
        else
        {
            offset = this.offsetCurrent + this.parentOffset + additionalOffset;
        }

        if (ignoreAlterations == false)
        {
            offset += this.OffsetAlteration;
        }

        // Example: distance 50 with offset (2, 0, -5) samples the curve at 45, then moves 2 units
        // along the rotated x axis. A negative result or an overshoot is carried to an adjacent
        // entry by GetRealMotionDataToFollow.
        distanceTraveled += offset.z;
        motionData = this.motionController.GetRealMotionDataToFollow(motionData, ref distanceTraveled);

        // With no entry or no path, the outputs keep the follower's current pose.
        if (motionData == null || motionData.Path == null)
        {
            return;
        }
        motionData.Path.GetCurvePositionAndRotation(distanceTraveled, out position, out rotation);

        positionOnPath = position;

        position = position + rotation * new Vector3(offset.x, offset.y, 0.0f);
    }

    private void StartOffsetTransition(Vector3 newOffset, double transitionDuration)
    {
        this.offsetWanted = newOffset;

        this.offsetTransitionDuration = transitionDuration;
        this.offsetTransitionElapsedDuration = 0.0;

        // The starting offset is recorded so UpdateOffset can interpolate from it. A new request
        // restarts from wherever the offset is now.
        this.offsetAtTransitionStartTime = this.offsetCurrent;
        this.isInOffsetTransition = true;
    }

    private void UpdateOffset(double deltaTime)
    {
        if (this.isInOffsetTransition == false)
        {
            return;
        }

        this.offsetTransitionElapsedDuration += deltaTime;
        if (this.offsetTransitionElapsedDuration >= this.offsetTransitionDuration)
        {
            this.offsetCurrent = this.offsetWanted;
            this.isInOffsetTransition = false;
        }
        else
        {
            // Example: duration 2 and elapsed 0.5 give progression 0.25, a quarter of the way to
            // the target.
            float progression = Mathf.Clamp01((float)(this.offsetTransitionElapsedDuration / this.offsetTransitionDuration));

            this.offsetCurrent = Vector3.Lerp(this.offsetAtTransitionStartTime, this.offsetWanted, progression);
        }
    }

    private void Dispose(bool disposing)
    {
        if (this.disposed == true)
        {
            return;
        }
        if (disposing == true)
        {
            this.disposed = true;
            if (this.parent != null)
            {
                // The parent clears this follower's motion data and detaches it, which also clears
                // the controller down this follower's subtree.
                this.parent.UnregisterFollower(this);
            }
            this.CurrentMotionData = null;
            this.motionController = null;
            this.parent = null;

            // Iterates backwards because UnregisterFollower removes from the list being walked.
            // Each detached follower keeps its own subtree but loses its controller.
            for (int i = this.slaves.Count - 1; i >= 0; --i)
            {
                this.UnregisterFollower(this.slaves[i]);
            }
            this.slaves.Clear();

            for (int i = this.children.Count - 1; i >= 0; --i)
            {
                this.UnregisterFollower(this.children[i]);
            }
            this.children.Clear();
        }
    }

    #endregion

    #region Fields

    private bool disposed;
    private EncounterEntityMotionController motionController;
    /// <summary>
    /// Controller requested through RequestMotionController, waiting for Update to apply it.
    /// </summary>
    private EncounterEntityMotionController pendingMotionController;
    private List<EncounterEntityMotionFollower> slaves = new List<EncounterEntityMotionFollower>();
    private List<EncounterEntityMotionFollower> children = new List<EncounterEntityMotionFollower>();

    private double offsetTransitionPreferredDuration;
    private double offsetTransitionDuration;
    private double offsetTransitionElapsedDuration;
    private Vector3 offsetAtTransitionStartTime;
    private bool isInOffsetTransition;

    /// <summary>
    /// Target of the current transition; it equals offsetCurrent when none is running.
    /// </summary>
    Vector3 offsetWanted;
    /// <summary>
    /// Interpolated offset, moved toward offsetWanted by UpdateOffset.
    /// </summary>
    Vector3 offsetCurrent;

    private EncounterEntityMotionFollower parent;
    private Vector3 parentOffset;
    private EncounterEntityMotionController.MotionData currentPathData;
    private string debugName;

    #endregion
}
