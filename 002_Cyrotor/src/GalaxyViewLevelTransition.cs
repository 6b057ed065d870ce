/*
 * Moves the galaxy view from one level to another over a fixed duration, using the GameObject's
 * active state as the running flag. Awake collects the child instructions and deactivates the
 * object. BeginTransitionAsync resets the instructions, unfocuses and deactivates Source,
 * activates Target and starts the clock. While active, Update advances time and runs every
 * instruction, and LateUpdate ends the transition once the remaining time drops below zero.
 * EndTransition focuses Target, notifies both levels, shows Target's screen and raises
 * TransitionEnded. PostBeginTransition is a separate call that triggers the levels'
 * BeginTransition hooks.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Game;

/// <summary>
/// Base class for all galaxy level transition.
/// </summary>
public class GalaxyViewLevelTransition : Cyrotor.Unity.Framework.Behaviour
{
    #region Public Members

    public GalaxyViewLevel Source;
    public GalaxyViewLevel Target;
    public float Duration;

    #endregion

    #region Protected Members

    protected float transitionElapsedTime;
    protected GalaxyViewLevelTransitionInstruction[] instructions;
    /// <summary>
    /// Starts at -1, but Update and LateUpdate only run on an active object, so this value is never
    /// checked until BeginTransitionAsync sets it to Duration.
    /// </summary>
    protected float remainingDuration = -1f;

    #endregion

    #region Public Events

    public event EventHandler TransitionEnded;

    #endregion

    #region Public Properties

    /// <summary>
    /// Reading and writing this toggles the whole GameObject, which switches the Update and
    /// LateUpdate loop on and off; the setter skips SetActive when the state already matches.
    /// </summary>
    public bool IsRunning
    {
        get
        {
            return this.gameObject.activeSelf;
        }
        protected set
        {
            if (this.gameObject.activeSelf != value)
            {
                this.gameObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Elapsed time divided by Duration; with Duration 2, one second in gives 0.5. It can go past 1
    /// on the last frame.
    /// </summary>
    public float ElapsedTimeRatio { get; private set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Starts the transition from the source level to the target level.
    /// </summary>
    public virtual IEnumerator BeginTransitionAsync(params object[] parameters)
    {
        // Instructions are reset before anything else, so Finished instructions from an earlier
        // run can start again.
        this.ElapsedTimeRatio = 0f;

        // Reset the instructions
        for (int i = 0; i < this.instructions.Length; i++)
        {
            this.instructions[i].Reset();
        }

        this.Source.Focus(false);

        yield return this.Source.ActivateAsync(false);
        yield return Target.ActivateAsync(true, parameters);

        // The clock only starts once both level activations have finished.
        this.remainingDuration = this.Duration;

        this.IsRunning = true;

        this.transitionElapsedTime = 0f;
    }

    public virtual void PostBeginTransition()
    {
        this.Source.BeginTransition(this.Source, this.Target, this.Duration);
        this.Target.BeginTransition(this.Source, this.Target, this.Duration);
    }

    /// <summary>
    /// Only running instructions get an end step; any that have not started stay Inactive, and the
    /// transition then ends at once.
    /// </summary>
    public virtual void InterruptTransition()
    {
        for (int i = 0; i < this.instructions.Length; i++)
        {
            this.instructions[i].Interrupt();
        }

        this.EndTransition();
    }

    #endregion

    #region Protected Methods

    protected override void Awake()
    {
        base.Awake();

        this.IsRunning = false;
        this.instructions = this.GetComponentsInChildren<GalaxyViewLevelTransitionInstruction>(true);
    }

    /// <summary>
    /// Target is focused first, which applies its camera controller and layer. The object is then
    /// deactivated, so no more instructions run.
    /// </summary>
    protected virtual void EndTransition()
    {
        Target.Focus(true);
        this.IsRunning = false;

        this.Source.EndTransition(this.Source, Target);
        this.Target.EndTransition(this.Source, Target);

        this.Target.ApplyLayer();
        // A duration of 0 shows Target's screen at once.
        this.Target.ShowRelatedScreen(0);

        this.OnTransitionEnded();
    }

    protected void Update()
    {
        // Instructions run in Update and the end check runs in LateUpdate, so on the last frame
        // every instruction gets one more Run before EndTransition.
        this.remainingDuration -= Time.smoothDeltaTime;

        this.transitionElapsedTime += Time.smoothDeltaTime;
        this.ElapsedTimeRatio = this.transitionElapsedTime / this.Duration;

        for (int i = 0; i < this.instructions.Length; i++)
        {
            this.instructions[i].Run();
        }
    }

    protected void LateUpdate()
    {
        this.UpdateTransition();
    }

    protected virtual void UpdateTransition()
    {
        // Duration 1 ends on the first frame where the summed smoothDeltaTime goes past 1 second.
        if (this.remainingDuration < 0f)
        {
            this.EndTransition();
        }
    }

    #endregion

    #region Private Methods

    private void OnTransitionEnded()
    {
        if (this.TransitionEnded != null)
        {
            this.TransitionEnded(this, EventArgs.Empty);
        }
    }

    #endregion
}
