/*
 * Moves an entity along a time-ordered list of MotionData entries, each tying a Bezier path to a
 * start and end time. Update picks the entry active at the current time and turns time into
 * distance on its path. It stores the resulting Position and Rotation, then steps the formation
 * leader with the elapsed time so the whole follower tree is placed again. Followers register on
 * the MotionData they sample, and Update disposes an entry only once its end time has passed and
 * no follower still uses it. RegisterMotionData appends entries, shortens the previous one where
 * they overlap, and raises MotionReseted.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Math;

using UnityEngine;

public class EncounterEntityMotionController : IDisposable
{
    #region Constructors and Destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="EncounterEntityMotionController"/> class.
    /// </summary>
    /// <param name="path">The path to follow.</param>
    public EncounterEntityMotionController(string debugName, BezierPathDetailed path)
        : this(path)
    {
        // Read only by ToString, so a controller can be told apart while debugging.
        this.debugName = debugName;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EncounterEntityMotionController"/> class.
    /// </summary>
    /// <param name="path">The path to follow.</param>
    public EncounterEntityMotionController(BezierPathDetailed path)
    {
        // A null path leaves the list empty. The entry registered here spans 0 to 0, so its
        // zero-length window reports a distance of 0 until its EndTime is extended.
        if (path != null)
        {
            this.RegisterMotionData(path, 0, 0);
        }
        // The leader sits at zero offset and is bound to this controller. Every follower
        // registered through this controller becomes a child or slave of the leader and inherits
        // the controller from it.
        this.leader = new EncounterEntityMotionFollower(Vector3.zero);
        this.leader.SetMotionController(this);
    }

    #endregion

    #region Events

    /// <summary>
    /// Raised with null event args each time RegisterMotionData appends an entry.
    /// </summary>
    public event EventHandler MotionReseted;

    #endregion

    #region Properties

    /// <summary>Gets whether the motion controller may be used to compute an enitity's position.</summary>
    public bool IsValid
    {
        get
        {
            // Depends on LeaderMotionData, which this class assigns only in Update. After the base
            // constructor this stays false until the first Update, even when a path was given.
            return (this.LeaderPath != null);
        }
    }

    /// <summary>Gets the distance traveled by the entity since its creation.</summary>
    public float DistanceTraveled
    {
        get
        {
            // Distance along LeaderPath from the last Update. It is reset to 0 on the update where
            // the active entry changes.
            return this.distanceTraveled;
        }
    }

    /// <summary>Gets the leader of the formation. Each subentity will follow it.</summary>
    public EncounterEntityMotionFollower Leader
    {
        get
        {
            return this.leader;
        }
    }

    /// <summary>Gets the position offset to be applied on this controller's position to get the formation leader's position.</summary>
    public Vector3 LeaderOffset
    {
        get
        {
            // Passed to the leader as its parent offset on every Update, and read by followers
            // without a parent in ResetParentOffset. It stays zero unless a subclass assigns the
            // protected field.
            return this.leaderOffset;
        }
    }

    /// <summary>Gets the position of the entity in the Unity world.</summary>
    public Vector3 Position { get; private set; }

    /// <summary>Gets the rotation of the entity in the Unity world.</summary>
    public Quaternion Rotation { get; private set; }

    /// <summary>Gets the current motion data in use.</summary>
    public virtual MotionData LeaderMotionData { get; protected set; }

    /// <summary>Gets the current path being used.</summary>
    public virtual BezierPathDetailed LeaderPath
    {
        get
        {
            if (this.LeaderMotionData != null)
            {
                return this.LeaderMotionData.Path;
            }
            return null;
        }
    }

    #endregion

    #region Public Methods

    public int GetPathCount()
    {
        // Counts the entries still held; the count shrinks as Update disposes finished entries
        // that no follower uses.
        return this.motionDatas.Count;
    }

    public void Dispose()
    {
        this.Dispose(true);
    }

    /// <summary>
    /// Registers the specified follower.
    /// </summary>
    /// <param name="follower">The follower.</param>
    public void RegisterFollower(EncounterEntityMotionFollower follower, bool isSlave = false)
    {
        // Forwards to the leader, so the leader becomes the follower's parent, and through
        // SetParent the follower takes this controller.
        this.leader.RegisterFollower(follower, isSlave);
    }
    
    /// <summary>
    /// Unregisters the specified follower.
    /// </summary>
    /// <param name="follower">The follower to be unregistered.</param>
    public void UnregisterFollower(EncounterEntityMotionFollower follower)
    {
        this.leader.UnregisterFollower(follower);
    }

    public virtual float GetDistanceTraveledAtTime(double time, out MotionData motionDataAtTime)
    {
        // Picks the entry for the given time and asks it for the distance. With no entry it
        // returns 0 and a null motionDataAtTime. Subclasses override this to use their own timing.
        motionDataAtTime = this.GetMotionDataAtTime(time);
        if (motionDataAtTime == null)
        {
            return 0.0f;
        }   
        return motionDataAtTime.GetDistanceTraveledAtTime(time);
    }

    /// <summary>Gets a location along the path for a given time.</summary>
    /// <param name="time">The time from which to get the location.</param>
    /// <param name="position">Gets the position at the given time.</param>
    public void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlteration = false)
    {
        // If no entry exists for that time, the current Position and Rotation come back unchanged.
        position = this.Position;
        rotation = this.Rotation;

        MotionData motionDataAtTime = this.GetMotionDataAtTime(time);
        if (motionDataAtTime == null)
        {
            return;
        }

        motionDataAtTime.GetPositionAndRotationAtTime(time, out position, out rotation);
    }

    public void Update(double currentTime)
    {
        // These defaults keep the previous pose when neither branch below gives a new one.
        Vector3 position = this.Position;
        Quaternion rotation = this.Rotation;

        // When the leader has been attached under another follower, this controller copies that
        // follower's pose instead of evaluating its own paths. In that case it also does not step
        // the leader below.
        if (this.leader.Parent != null)
        {
            position = this.leader.Position;
            rotation = this.leader.Rotation;
        }
        else
        {
            MotionData motionData;
            this.distanceTraveled = this.GetDistanceTraveledAtTime(currentTime, out motionData);

            // Switching to another entry restarts the distance at 0 for this update. It also moves
            // the leader's registration onto the new entry, so the old entry can be removed once
            // no other follower holds it.
            if (this.LeaderMotionData != motionData)
            {
                this.LeaderMotionData = motionData;
                this.distanceTraveled = 0.0f;
                this.leader.CurrentMotionData = this.LeaderMotionData;
            }

            if (this.IsValid == true)
            {
                // Samples the current path at the stored distance. With no valid path, Position
                // and Rotation keep their previous values.
                this.LeaderPath.GetCurvePositionAndRotation(this.distanceTraveled, out position, out rotation);
            }
        }

        this.Position = position;
        this.Rotation = rotation; 

        if (this.leader.Parent == null)
        {
            // updateLastTime starts at 0, so the first delta equals currentTime itself. For
            // example, a first call at 3.0 advances offset transitions by 3.0.
            double deltaTime = currentTime - this.updateLastTime;
            leader.Update(deltaTime, this.leaderOffset);
            this.updateLastTime = currentTime;
        }

        // The index steps back after RemoveAt so the element shifted into slot i is not skipped.
        // An entry still registered by a follower (IsBeingUsed) survives past its EndTime.
        for (int i = 0; i < this.motionDatas.Count; ++i)
        {
            if (this.motionDatas[i].EndTime < currentTime && this.motionDatas[i].IsBeingUsed == false)
            {
                this.motionDatas[i].Dispose();
                this.motionDatas.RemoveAt(i);
                --i;
            }
        }
    }

    public void ClearMotionParameters()
    {
        // Disposes every entry, and with it every path, then drops the current entry, so IsValid
        // is false afterwards.
        for (int i = 0; i < this.motionDatas.Count; ++i)
        {
            this.motionDatas[i].Dispose();
        }
        this.motionDatas.Clear();
        this.LeaderMotionData = null;
    }

    /// <summary>
    /// Entries are appended without sorting, and GetMotionDataAtTime scans from the last one, so
    /// later registrations win for any time after their start.
    /// </summary>
    public void RegisterMotionData(BezierPathDetailed path, double motionStartTime, double motionEndTime)
    {
        MotionData motion = new MotionData(path, motionStartTime, motionEndTime);
        if (this.motionDatas.Count > 0)
        {
            MotionData endMotion = this.motionDatas[this.motionDatas.Count - 1];
            // If the previous entry would still be running when the new one starts, its PathLength
            // is cut to the distance reached at that start. Example: previous covers 100 units
            // over 0 to 10 at a uniform pace and the new one starts at 4, so PathLength becomes
            // 40. GetRealMotionDataToFollow then carries any distance past 40 onto the new entry.
            if (endMotion.EndTime > motionStartTime)
            {
                float currentDistanceTraveled = endMotion.GetDistanceTraveledAtTime(motionStartTime);
                endMotion.PathLength = currentDistanceTraveled;
            }
        }

        this.motionDatas.Add(motion);

        if (this.MotionReseted != null)
        {
            this.MotionReseted(this, null);
        }
    }

    /// <summary>
    /// Maps a distance that overshoots the source entry onto neighbouring entries, treating
    /// consecutive entries as one chained track. distanceAlongSourcePath is rewritten relative to
    /// the entry returned. A null source returns null and leaves the distance as it was.
    /// </summary>
    public MotionData GetRealMotionDataToFollow(MotionData source, ref float distanceAlongSourcePath)
    {
        MotionData motionData = null;

        if (source == null)
        {
            return null;
        }

        int motionDataIndex = this.motionDatas.IndexOf(source);
        motionData = source;
        // A negative distance walks backwards, adding each earlier entry's PathLength until the
        // value is no longer negative. Example: -3 on the source with a previous entry of length
        // 10 returns that entry at distance 7. If entries run out, the last one reached is
        // returned with the distance still negative.
        if (distanceAlongSourcePath < 0.0f)
        {
            while (true)
            {
                MotionData sourceInPath = this.GetMotionDataAt(--motionDataIndex);
                if (sourceInPath == null)
                {
                    break;
                }

                distanceAlongSourcePath += sourceInPath.PathLength;
                motionData = sourceInPath;   
                if (distanceAlongSourcePath >= 0.0f)
                {
                    break;
                }
            }
        }
        else
        {
            // Going forward, a distance inside the source's PathLength stays on the source;
            // otherwise each step subtracts the length of the entry being left. Example: source
            // length 40, distance 45 and next length 60 give the next entry at distance 5. Past
            // the final entry the distance is left beyond its length.
            if (distanceAlongSourcePath < source.PathLength)
            {
                return source;
            }

            while (true)
            {
                MotionData sourceInPath = this.GetMotionDataAt(++motionDataIndex);
                if (sourceInPath == null)
                {
                    break;
                }
                
                distanceAlongSourcePath -= motionData.PathLength;
                motionData = sourceInPath;
                if (distanceAlongSourcePath <= motionData.PathLength)
                {
                    break;
                }
            }
        }

        return motionData;
    }

    public MotionData GetMotionDataAt(int pathIndex)
    {
        // Out-of-range indices, including -1, return null, which is how GetRealMotionDataToFollow
        // stops walking at either end.
        if (0 <= pathIndex && pathIndex < this.motionDatas.Count)
        {
            return this.motionDatas[pathIndex];
        }
        return null;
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

    #region Protected Methods

    protected MotionData GetMotionDataAtTime(double time)
    {
        // Scans from the newest entry and returns the first whose StartTime or EndTime is strictly
        // before time, else the oldest entry. Example with entries [0,10] and [5,20]: time 7 gives
        // the second, time 3 gives the first, and time 0 falls through to the first.
        if (this.motionDatas.Count == 0)
        {
            return null;
        }

        for (int i = this.motionDatas.Count - 1; i >= 0; --i)
        {
            MotionData motionData = this.motionDatas[i];
            if (motionData.EndTime < time)
            {
                return motionData;
            }
            if (motionData.StartTime < time)
            {
                return motionData;
            }
        }
        return this.motionDatas[0];
    }

    protected virtual void Dispose(bool disposing)
    {
       
        // Disposes the leader, which detaches its followers, then the entries through DisposePath,
        // which a subclass may override.
        if (this.disposed == true)
        {
            return;
        }

        if (disposing == true)
        {
            this.leader.Dispose();
            this.leader = null;
            this.DisposePath();

            this.disposed = true;
        }
    }

    protected virtual void DisposePath()
    {
        // The base version disposes every entry and the BezierPathDetailed inside it, so paths
        // handed to this controller are disposed with it.
        for (int i = 0; i < this.motionDatas.Count; ++i)
        {
            this.motionDatas[i].Dispose();
        }
        this.motionDatas.Clear();
        this.LeaderMotionData = null;
    }
    #endregion

    #region Fields

    protected bool disposed;
    protected EncounterEntityMotionFollower leader;
    protected float distanceTraveled;
    protected Vector3 leaderOffset = Vector3.zero;
    protected List<MotionData> motionDatas = new List<MotionData>();
    /// <summary>
    /// Time of the previous Update that stepped the leader; it is used to derive the leader's
    /// deltaTime.
    /// </summary>
    private double updateLastTime;
    private string debugName;

    #endregion

    /// <summary>
    /// One timed leg of the motion: a path, the time window over which it is travelled, and the
    /// followers currently sampling it.
    /// </summary>
    public class MotionData : IDisposable
    {
        #region Constructors

        public MotionData(BezierPathDetailed path)
            : this(path, 0.0, 0.0)
        {           
        }

        public MotionData(BezierPathDetailed path, double startTime, double endTime)
        {
            this.path = path;
            this.motionStartTime = startTime;
            this.motionEndTime = endTime;
            if (this.path != null)
            {
                // PathLength starts as the full curve length, but RegisterMotionData may cut it
                // later. It is the value used when distance is chained across entries.
                this.PathLength = this.path.CurveLength;
            }
            else
            {
                this.PathLength = 0.0f;
            }

            this.RefreshArcDuration();
        }
        #endregion

        #region Properties

        public BezierPathDetailed Path
        {
            get
            {
                return this.path;
            }
        }

        public bool IsBeingUsed
        {
            get
            {
                // Followers register through CurrentMotionData, and the controller's Update keeps
                // an expired entry while this is true.
                return this.followers.Count > 0;
            }
        }

        public double StartTime
        {
            get
            {
                return this.motionStartTime;
            }
        }

        public double EndTime
        {
            get
            {
                return this.motionEndTime;
            }
            set
            {
                this.motionEndTime = value;
            }
        }

        public float PathLength { get; set;}
        public float DistanceTraveled { get; private set; }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            this.Dispose(true);
        }

        public void RefreshArcDuration()
        {
            // Base duration of one arc at speed factor 1: the window length split evenly over the
            // arcs, then divided by RequestedTimeFactor. Example: a 10 s window, 5 arcs and a
            // factor of 2 give 1 s per arc. It must run again after EndTime changes, as the
            // flotilla controller does.
            if (this.path != null)
            {
                double motionDuration = (this.motionEndTime - this.motionStartTime);
                arcDuration = motionDuration / (this.path.GetArcsCount()) / this.path.RequestedTimeFactor;
            }
        }

        public void RegisterFollower(EncounterEntityMotionFollower follower)
        {
            if (this.followers.Contains(follower) == false)
            {
                this.followers.Add(follower);
            }
        }

        public void UnregisterFollower(EncounterEntityMotionFollower follower)
        {
            this.followers.Remove(follower);
        }

        public void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;

            // Once the path is gone, for example after Dispose, the origin and identity rotation
            // are returned.
            if (this.path == null)
            {
                return;
            }
            float distanceTraveled = this.GetDistanceTraveledAtTime(time);
            this.path.GetCurvePositionAndRotation(distanceTraveled, out position, out rotation);
        }

        public float GetDistanceTraveledAtTime(double time)
        {
            if (this.path == null)
            {
                return 0.0f;
            }

            double motionDuration = (this.motionEndTime - this.motionStartTime);
            // A zero-length window, such as the 0 to 0 entry made by the controller's constructor,
            // always reports 0.
            if (motionDuration == 0.0)
            {
                return 0.0f;
            }

            int arcsCount = this.path.GetArcsCount();
            if (arcsCount == 0)
            {
                return 0.0f;
            }

            // Past EndTime the distance is extrapolated linearly over the whole curve length
            // instead of arc by arc. Example: window 0 to 10, curve 100, time 15 gives 150.
            if (time > this.motionEndTime)
            {
                double timeRatio = time - this.motionStartTime;
                float ratio = (float)(timeRatio / motionDuration);
                return this.path.CurveLength * ratio;
            }
            else
            {
                // Inside the window, time is made relative to StartTime and arcs are used in
                // order, each lasting arcDuration divided by its SpeedFactor. Arcs of length
                // 0.00001 or less are skipped and take no time.
                time -= this.motionStartTime;

                double arcStartTime = 0.0;
                float distanceTraveled = 0.0f;
                for (int i = 0; i < arcsCount; ++i)
                {
                    BezierPathDetailed.ArcData arcData = this.path.GetArcByIndex(i);

                    if (arcData.Length <= 0.00001f)
                    {
                        continue;
                    }

                    double currentArcDuration = this.arcDuration / arcData.SpeedFactor;

                    // The arc that contains the time adds a proportional share. Example:
                    // arcDuration 2, arc A of length 10 at speed 1 (2 s), arc B of length 20 at
                    // speed 2 (1 s), time 2.5: A is passed (10) and B is half done (+10), giving
                    // 20.
                    if ((arcStartTime + currentArcDuration) >= time)
                    {
                        double timeRatio = (time - arcStartTime);
                        float ratio = (float)(timeRatio / currentArcDuration);
                        distanceTraveled += arcData.Length * ratio;
                        break;
                    }
                    else
                    {
                        arcStartTime += currentArcDuration;
                        distanceTraveled += arcData.Length;
                    }
                }
                // If the time lies beyond all arcs, for instance because a RequestedTimeFactor
                // above 1 shortens them, the sum of all arc lengths is returned.
                return distanceTraveled;
            }
        }

        #endregion

        #region Private Methods

        private void Dispose(bool disposing)
        {
            if (this.disposed == true)
            {
                return;
            }
            if (disposing == true)
            {
                // The path is disposed along with the entry. Path then returns null, which the
                // distance and pose methods treat as no motion.
                if (this.path != null)
                {
                    this.path.Dispose();
                    this.path = null;
                }

                this.followers.Clear();
                this.disposed = true;
            }
        }
        #endregion

        #region Fields

        List<EncounterEntityMotionFollower> followers = new List<EncounterEntityMotionFollower>();

        private double arcDuration;
        private bool disposed;
        private BezierPathDetailed path;
        private double motionStartTime;
        private double motionEndTime;

        #endregion
    }
}
