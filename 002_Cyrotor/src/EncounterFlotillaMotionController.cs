/*
 * Adapts the motion controller for a flotilla moving along one interpolated path made of
 * sub-curves, each travelled in its own duration. The constructor requires such a path and uses
 * the single entry the base constructor registers as the leader's motion data. After
 * SetPathStepDurations, the distance at a given time is computed sub-curve by sub-curve instead of
 * arc by arc. ComputeDistanceOffsetFromFollowers shifts the leader back by its children's average
 * z.
 */
using System;

using Cyrotor.Math;

using UnityEngine;

public class EncounterFlotillaMotionController : EncounterEntityMotionController
{
    #region Constructors and Destructor

    public EncounterFlotillaMotionController(BezierPathDetailed path)
        : base(path)
    {
        // Checked after the base constructor, which has already skipped registering a null path.
        if (path == null)
        {
            throw new ArgumentNullException("path");
        }

        this.pathInterpolation = path as BezierPathDetailedInterpolation;
        if (this.pathInterpolation == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The given path must be of type BezierPathDetailedInterpolation");
        }
        if (this.pathInterpolation.SubCurves.Length == 0)
        {
            throw new Cyrotor.Diagnostics.Exception("The flotilla's trajectory is empty.");
        }
        // Index 0 is the entry the base constructor registered at times 0 to 0.
        this.LeaderMotionData = this.motionDatas[0];
    }
    #endregion

    #region Properties

    public BezierPathDetailedInterpolation PathInterpolation
    {
        get
        {
            return this.pathInterpolation;
        }
    }

    public double[] PathStepsDuration { get; private set; }
    #endregion

    #region Public Methods

    public void SetPathStepDurations(double[] pathStepDurations)
    {
        this.PathStepsDuration = pathStepDurations;

        // EndTime becomes the sum of the step durations and the arc timing is refreshed, while
        // StartTime stays 0. Example: [2, 3] gives an EndTime of 5.
        this.LeaderMotionData.EndTime = 0.0;

        for (int i = 0; i < this.PathStepsDuration.Length; ++i)
        {
            this.LeaderMotionData.EndTime += this.PathStepsDuration[i];
        }
        this.LeaderMotionData.RefreshArcDuration();
    }

    public void ComputeDistanceOffsetFromFollowers()
    {
        this.leaderOffset = this.leader.GetTrajectoryOffsetFromChildren();
        this.leader.ParentOffset = this.leaderOffset;
    }

    public override float GetDistanceTraveledAtTime(double time, out MotionData motionData)
    {
        // Before SetPathStepDurations this returns 0. The motion data returned is always the
        // leader's entry, so the base Update never sees the entry change.
        float result = 0.0f;

        motionData = this.LeaderMotionData;
        if (this.PathStepsDuration != null)
        {
            float distanceTillNow = 0.0f;
            double tmp = 0.0;
            int index = -1;

            double indexTmpBefore = 0.0;

            for (int i = 0; i < this.pathInterpolation.SubCurves.Length; ++i)
            {
                // PathStepsDuration needs one value per sub-curve. Example: durations [2, 3],
                // lengths [10, 30], time 3.5: sub-curve 1 starts at 2, the ratio is 1.5/3 = 0.5,
                // and the result is 10 + 15 = 25.
                double subCurveDuration = this.PathStepsDuration[i];
                
                if ((tmp + subCurveDuration) > time)
                {
                    index = i;
                    indexTmpBefore = tmp;
                    break;
                }
                tmp += subCurveDuration;
                distanceTillNow += this.pathInterpolation.SubCurves[i].CurveLength;
            }

            if (index >= 0)
            {
                time -= indexTmpBefore;
                float currentRatio = Mathf.Clamp01((float)(time / this.PathStepsDuration[index]));
                result = this.pathInterpolation.SubCurves[index].CurveLength * currentRatio;
                result += distanceTillNow;
            }
            else
            {
                // Past the final step, the whole path length is returned.
                result = this.LeaderPath.CurveLength;
            }
        }
        return result;
    }
    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
        if (this.disposed == true)
        {
            return;
        }

        base.Dispose(disposing);

        if (disposing == true)
        {
            this.PathStepsDuration = null;
        }
    }

    protected override void DisposePath()
    {
        // Clears the entries without disposing them, so this controller does not dispose its path.
        this.motionDatas.Clear();
    }
    #endregion

    #region Fields

    private BezierPathDetailedInterpolation pathInterpolation;

    #endregion
}
