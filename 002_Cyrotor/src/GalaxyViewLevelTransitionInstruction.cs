/*
 * Holds one step of a level transition as a small state machine that goes from Inactive to Running
 * to Finished. The parent transition calls Run every frame. A step starts once the transition's
 * elapsed ratio reaches startTimeRatio, and subclasses add their effect in BeginInstruction.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;

/// <summary>
/// Base class for all galaxy view level transition instructions.
/// </summary>
public class GalaxyViewLevelTransitionInstruction : Cyrotor.Unity.Framework.Behaviour
{
    #region Public Types

    public enum InstructionState
    {
        Inactive,
        Running,
        Finished,
    }

    #endregion

    #region Public Members

    public GalaxyViewLevelTransition Transition { get; private set; }

    public InstructionState State { get; private set; }

    #endregion

    #region Protected Members

    /// <summary>
    /// Fraction of the transition's duration to wait before starting; 0.5 with Duration 2 starts
    /// after one second.
    /// </summary>
    [SerializeField]
    protected float startTimeRatio;

    #endregion

    #region Public Methods

    /// <summary>
    /// Reset is the only way back to Inactive, so a Finished instruction never restarts within the
    /// same run.
    /// </summary>
    public virtual void Reset()
    {
        this.State = GalaxyViewLevelTransitionInstruction.InstructionState.Inactive;
    }

    public virtual void Interrupt()
    {
        if (this.State == InstructionState.Running)
        {
            this.EndInstruction();
        }
    }

    public virtual void Run()
    {
        // Does nothing when no parent transition was found or the transition object is inactive.
        if (this.Transition == null || !this.Transition.IsRunning)
        {
            return;
        }

        if (this.State == InstructionState.Running)
        {
            this.UpdateInstruction();
        }
        else
        {
            if (this.CanBeStarted())
            {
                this.BeginInstruction();
            }
        }
    }

    #endregion

    #region Protected Methods

    protected override void Awake()
    {
        base.Awake();

        // The search starts on this GameObject and goes up its parents, so the instruction must
        // sit at or below a transition.
        this.Transition = this.GetComponentInParent<GalaxyViewLevelTransition>();
    }

    protected virtual void BeginInstruction()
    {
        this.State = InstructionState.Running;
    }

    /// <summary>
    /// By default the instruction finishes on the first frame after it began.
    /// </summary>
    protected virtual void UpdateInstruction()
    {
        this.EndInstruction();
    }

    protected virtual void EndInstruction()
    {
        this.State = InstructionState.Finished;
    }

    #endregion

    #region Private Methods

    private bool CanBeStarted()
    {
        return this.State == InstructionState.Inactive && this.Transition.ElapsedTimeRatio >= this.startTimeRatio;
    }

    #endregion
}
