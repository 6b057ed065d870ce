/*
 * A base component for timed animations. It keeps a clock, currentTime, that runs forward from
 * -StartDelay up to Duration, or in reverse from Duration+ReverseStartDelay down to 0. Subclasses
 * turn that clock into property values by calling EvaluateValue inside SpecificUpdate.
 * UpdateModifier is the per-tick entry point: while in play mode and started but not completed, it
 * advances the clock with UpdateTiming and then calls SpecificUpdate. Awake caches the sibling
 * components, Start calls Init, and both start methods run Init first if it has not yet run.
 */
using UnityEngine;

public class AgeModifier : AgeComponent
{
	protected bool started;

	protected bool completed;

	protected bool initialized;

	public bool Repeating;

	public float Duration = 1f;

	public float StartDelay;

	public float ReverseStartDelay;

	[SerializeField]
	private bool privateAutoTrigger;

	public bool TimeScaleDependant;

	public AgeInterpolationMode AnimationMode;

	public AnimationCurve AnimationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	private AgeTransform privateTransform;

	private AgeControl privateControl;

	private AgePrimitive privatePrimitive;

	private float currentTime;

	private bool reverse;

	private float previousTimeSinceStartup;

	/// <summary>
	/// In play mode this returns the reference cached in Awake. In edit mode it calls GetComponent
	/// on every access. The setter does nothing, and the other two component getters follow the
	/// same pattern.
	/// </summary>
	public AgeTransform AgeTransform
	{
		get
		{
			if (Application.isPlaying)
			{
				return this.privateTransform;
			}
			return base.GetComponent<AgeTransform>();
		}
		private set
		{
		}
	}

	public AgeControl AgeControl
	{
		get
		{
			if (Application.isPlaying)
			{
				return this.privateControl;
			}
			return base.GetComponent<AgeControl>();
		}
		private set
		{
		}
	}

	public AgePrimitive AgePrimitive
	{
		get
		{
			if (Application.isPlaying)
			{
				return this.privatePrimitive;
			}
			return base.GetComponent<AgePrimitive>();
		}
		private set
		{
		}
	}

	/// <summary>
	/// Only a change of value has an effect. Switching it on restarts the animation forward from
	/// the beginning. Switching it off resets the clock to -StartDelay and leaves the animation
	/// stopped.
	/// </summary>
	public bool AutoTrigger
	{
		get
		{
			return this.privateAutoTrigger;
		}
		set
		{
			if (this.privateAutoTrigger != value)
			{
				this.privateAutoTrigger = value;
				if (this.privateAutoTrigger)
				{
					this.StartAnimation();
				}
				else
				{
					this.Reset();
				}
			}
		}
	}

	public float CurrentTime
	{
		get
		{
			return this.currentTime;
		}
		set
		{
			this.currentTime = value;
		}
	}

	/// <summary>
	/// This compares the raw clock, so it stays false during a start delay, where the clock is
	/// negative. For example, with Duration 2 it becomes true once the clock reaches 1.
	/// </summary>
	public bool IsHalfComplete
	{
		get
		{
			return this.currentTime >= 0.5f * this.Duration;
		}
	}

	public bool IsComplete
	{
		get
		{
			return this.completed;
		}
	}

	public bool IsForward
	{
		get
		{
			return !this.reverse;
		}
	}

	public bool IsReverse
	{
		get
		{
			return this.reverse;
		}
	}

	public bool IsRunning
	{
		get
		{
			return this.started && !this.completed;
		}
	}

	/// <summary>
	/// Reset runs only on the first call, while UpdateModifier runs on every call. A running
	/// animation therefore advances and applies one step each time Init is called.
	/// </summary>
	public virtual void Init()
	{
		if (!this.initialized)
		{
			this.initialized = true;
			this.Reset();
		}
		this.UpdateModifier();
	}

	public virtual void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
	{
	}

	public virtual void OnVisible(bool visible)
	{
	}

	/// <summary>
	/// The clock starts at -StartDelay, so the delay is used up before the value leaves its start.
	/// The real-time baseline is refreshed so that the next unscaled delta does not count idle
	/// time. With AutoTrigger on, the animation starts running forward at once.
	/// </summary>
	public void Reset()
	{
		this.previousTimeSinceStartup = Time.realtimeSinceStartup;
		this.currentTime = -this.StartDelay;
		this.completed = false;
		this.started = false;
		if (this.AutoTrigger)
		{
			this.reverse = false;
			this.started = true;
		}
	}

	public void ResetAndUpdate()
	{
		this.Reset();
		this.SpecificUpdate();
	}

	/// <summary>
	/// This mirrors Reset for reverse playback: the clock starts above Duration by
	/// ReverseStartDelay, so that delay passes before the value moves back toward the start.
	/// </summary>
	public void ResetToEnd()
	{
		this.previousTimeSinceStartup = Time.realtimeSinceStartup;
		this.currentTime = this.Duration + this.ReverseStartDelay;
		this.completed = false;
		this.started = false;
		if (this.AutoTrigger)
		{
			this.reverse = true;
			this.started = true;
		}
	}

	public void ResetToEndAndUpdate()
	{
		this.ResetToEnd();
		this.SpecificUpdate();
	}

	/// <summary>
	/// Init may already have called Reset. This method resets again in any case, then forces
	/// forward running even when AutoTrigger is off.
	/// </summary>
	public virtual void StartAnimation()
	{
		if (!this.initialized)
		{
			this.Init();
		}
		this.Reset();
		this.reverse = false;
		this.completed = false;
		this.started = true;
	}

	public virtual void StartAnimationReverse()
	{
		if (!this.initialized)
		{
			this.Init();
		}
		this.ResetToEnd();
		this.reverse = true;
		this.completed = false;
		this.started = true;
	}

	/// <summary>
	/// This flips only the direction and keeps the clock as it is, so a running animation turns
	/// around midway. It does not restart an animation that has completed.
	/// </summary>
	public virtual void ReverseAnimation()
	{
		this.reverse = !this.reverse;
	}

	public void UpdateModifier()
	{
		if (Application.isPlaying && this.started && !this.completed)
		{
			this.UpdateTiming();
			this.SpecificUpdate();
		}
	}

	/// <summary>
	/// The delta comes from one of two clocks. With TimeScaleDependant set it uses AgeManager's
	/// Unity delta. Otherwise it measures the real time since the last call and multiplies it by
	/// AgeManager's TimeScale; for example, 0.1 s of real time at TimeScale 0.5 advances the clock
	/// by 0.05.
	/// </summary>
	protected void UpdateTiming()
	{
		float deltaTime;
		if (this.TimeScaleDependant)
		{
			deltaTime = AgeManager.Time.UnityDeltaTime;
		}
		else
		{
			deltaTime = AgeManager.Time.TimeScale * (Time.realtimeSinceStartup - this.previousTimeSinceStartup);
			this.previousTimeSinceStartup = Time.realtimeSinceStartup;
		}
		if (this.started && !this.completed)
		{
			if (!this.reverse)
			{
				this.currentTime += deltaTime;
				if (this.currentTime >= this.Duration)
				{
					this.currentTime = this.Duration;
					this.started = false;
					this.completed = true;
				}
				// StartAnimation sets the clock to -StartDelay, and adding StartDelay back gives
				// 0. Repeats therefore skip the start delay, and any overshoot past Duration is
				// dropped.
				if (this.Repeating && this.completed)
				{
					this.StartAnimation();
					this.currentTime += this.StartDelay;
				}
			}
			else
			{
				this.currentTime -= deltaTime;
				if (this.currentTime <= 0f)
				{
					this.currentTime = 0f;
					this.started = false;
					this.completed = true;
				}
				// ResetToEnd sets the clock to Duration+ReverseStartDelay, and subtracting
				// ReverseStartDelay gives exactly Duration, so reverse repeats also skip their
				// delay.
				if (this.Repeating && this.completed)
				{
					this.StartAnimationReverse();
					this.currentTime -= this.ReverseStartDelay;
				}
			}
		}
	}

	protected virtual void SpecificUpdate()
	{
	}

	/// <summary>
	/// The clock is clamped only on the starting side of the current direction: forward clamps a
	/// negative delay time to 0, and reverse clamps values above Duration. For example, with
	/// Duration 2, clock 1, min 0 and max 10, the modes give LINEAR 5, SQUARE 2.5 and SQUARE_ROOT
	/// about 7.07. A Duration of 0 or less returns max without dividing, and an unlisted mode
	/// returns min.
	/// </summary>
	protected float EvaluateValue(float min, float max)
	{
		float result = min;
		if (this.Duration > 0f)
		{
			float clampedTime = this.currentTime;
			if (!this.reverse)
			{
				if (this.currentTime < 0f)
				{
					clampedTime = 0f;
				}
			}
			else if (this.currentTime > this.Duration)
			{
				clampedTime = this.Duration;
			}
			if (this.AnimationMode == AgeInterpolationMode.LINEAR)
			{
				result = clampedTime / this.Duration * (max - min) + min;
			}
			else if (this.AnimationMode == AgeInterpolationMode.SQUARE)
			{
				result = clampedTime / this.Duration * (clampedTime / this.Duration) * (max - min) + min;
			}
			else if (this.AnimationMode == AgeInterpolationMode.SQUARE_ROOT)
			{
				result = Mathf.Sqrt(clampedTime / this.Duration) * (max - min) + min;
			}
			else if (this.AnimationMode == AgeInterpolationMode.CURVE)
			{
				result = this.AnimationCurve.Evaluate(clampedTime / this.Duration) * (max - min) + min;
			}
		}
		else if (this.Duration <= 0f)
		{
			result = max;
		}
		return result;
	}

	protected virtual void Awake()
	{
		this.privateTransform = base.GetComponent<AgeTransform>();
		this.privateControl = base.GetComponent<AgeControl>();
		this.privatePrimitive = base.GetComponent<AgePrimitive>();
	}

	protected virtual void Start()
	{
		this.Init();
	}
}
