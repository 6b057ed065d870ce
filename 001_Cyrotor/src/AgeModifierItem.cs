/*
 * Drives one property on one component of a GameObject by keeping a table of values for that
 * property and writing one entry, or a blend of two, to it over time. The target is named by class
 * and property name strings; once both are set, the table is sized by the modifier mode and filled
 * from the property's current value. Init binds the item to a GameObject and builds a typed
 * RuntimeProperty whose setter delegate writes straight to the component; without one, writes go
 * through static per-class caches of reflected getters and setters. Callers start, reverse or
 * reset playback, then call UpdateModifier each frame. It advances the clock, turns it into a 0..1
 * ratio and writes the resulting value. Float and int values are scaled up by the current upscale
 * factor on write and scaled down on read when the property is marked scale dependant.
 */
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq;
using Cyrotor;
using UnityEngine;

/// <summary>
/// This class keeps track of one target of a modifier
/// A modifier is allowed to handle multiple targets
/// </summary>
[Serializable]
public class AgeModifierItem
{
    /// <summary>
    /// Used only in Array mode: when true, UpdateModifier blends the two entries around the ratio;
    /// when false it steps to the entry at floor(ratio * NumValues).
    /// </summary>
    [SerializeField]
    private bool interpolateBetweenValues = false;
    /// <summary>
    /// Evaluated only when AnimationMode is CURVE. It receives the linear 0..1 progress and returns
    /// the ratio that is used.
    /// </summary>
    [SerializeField]
    private AnimationCurve animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
    /// <summary>
    /// Selects the easing formula that EvaluateTimeRatio applies to the linear progress.
    /// </summary>
    [SerializeField]
    private AgeInterpolationMode animationMode;
    /// <summary>
    /// When true, Reset and ResetToEnd leave the item running instead of stopped. Writing the field
    /// directly, as serialization does, skips the property setter's start or reset.
    /// </summary>
    [SerializeField]
    private bool autoTrigger = false;
    /// <summary>
    /// Length of one pass in the same units as the deltas added in UpdateModifier. When it is zero
    /// or below, EvaluateTimeRatio always returns 0 and OnUpdateInteraction applies values at once
    /// instead of animating.
    /// </summary>
    [SerializeField]
    private float duration = 1f;
    /// <summary>
    /// ResetToEnd puts the clock this far past Duration, so reverse playback holds the ratio at 1
    /// for this long before it moves.
    /// </summary>
    [SerializeField]
    private float reverseStartDelay = 0f;
    /// <summary>
    /// Reset puts the clock at minus this value, so forward playback holds the ratio at 0 for this
    /// long before it moves.
    /// </summary>
    [SerializeField]
    private float startDelay = 0f;
    /// <summary>
    /// True uses AgeManager's Unity delta time per step; false measures real time between steps and
    /// multiplies it by AgeManager's time scale.
    /// </summary>
    [SerializeField]
    private bool timeScaleDependant = false;
    /// <summary>
    /// Restarts a pass that reached its end, but only in Interpolation and Array modes.
    /// </summary>
    [SerializeField]
    private bool repeating = false;

    // Fields that define the state of an animation
    private bool started = false;
    /// <summary>
    /// Set when the clock reaches Duration going forward or 0 going backward; UpdateModifier does
    /// nothing while it is set, so the last written value stays on the target.
    /// </summary>
    private bool completed = false;
    /// <summary>
    /// Set only by PauseAnimation. It is cleared only by the start methods, by
    /// CopyInterpolationState, and by Reset or ResetToEnd when AutoTrigger is on.
    /// </summary>
    private bool paused = false;
    /// <summary>
    /// Playback clock. It is negative during the forward start delay and above Duration during the
    /// reverse start delay; UpdateModifier clamps it to 0..Duration only when a pass ends.
    /// </summary>
    private float currentTime = 0;
    /// <summary>
    /// Direction of the clock. Set by the start and reset methods and flipped by ReverseAnimation.
    /// </summary>
    private bool reverse = false;
    /// <summary>
    /// Real time of the previous step, used only when TimeScaleDependant is false. Reset and
    /// ResetToEnd refresh it so time that passed before a start is not counted.
    /// </summary>
    private float previousTimeSinceStartup;

    /// <summary>
    /// This flag indicates whether array values are interpolated between two consecutive entries
    /// </summary>
    /// 
    public bool InterpolateBetweenValues
    {
        get { return this.interpolateBetweenValues; }
        set { this.interpolateBetweenValues = value; }
    }

    public AgeInterpolationMode AnimationMode
    {
        get { return this.animationMode; }
        set { this.animationMode = value; }
    }

    public AnimationCurve AnimationCurve
    {
        get { return this.animationCurve; }
        set { this.animationCurve = value; }
    }

    /// <summary>
    /// This flag indicates the item must start running its animation
    /// </summary>
    /// 
    public bool AutoTrigger
    {
        get { return this.autoTrigger; }
        set
        {
            // Acts only on a change. Turning it on starts forward playback from the beginning.
            // Turning it off calls Reset, which now finds AutoTrigger false, so the item is
            // rewound and left stopped without writing a value.
            if (autoTrigger != value)
            {
                autoTrigger = value;

                if (autoTrigger)
                {
                    StartAnimation();
                }
                else
                {
                    Reset();
                }
            }
        }
    }

    /// <summary>
    /// This is the elpased time for the animation
    /// </summary>
    public float CurrentTime
    {
        get { return this.currentTime; }
        // Written raw with no clamping. The next UpdateModifier step clamps it only if it crosses
        // the end it is moving toward.
        set { this.currentTime = value; }
    }

    /// <summary>
    /// This is the duration of the animation
    /// </summary>
    public float Duration
    {
        get { return this.duration; }
        set
        {
            // Changing the duration does not rescale CurrentTime, so the ratio of a running
            // animation jumps to CurrentTime over the new duration.
            if (this.duration != value)
            {
                this.duration = value;
            }
        }
    }

    /// <summary>
    /// This flag indicates if the animation must loop
    /// </summary>
    public bool Repeating
    {
        get { return this.repeating; }
        set { this.repeating = value; }
    }

    /// <summary>
    /// This is the delay before the animation starts when played in reverse mode
    /// </summary>
    public float ReverseStartDelay
    {
        get { return this.reverseStartDelay; }
        set { this.reverseStartDelay = value; }
    }

    /// <summary>
    /// This is the delay before the animation starts when played in forward mode
    /// </summary>
    public float StartDelay
    {
        get { return this.startDelay; }
        set { this.startDelay = value; }
    }

    /// <summary>
    /// This flag indicates the item shoulld track Time.timeScale
    /// </summary>
    public bool TimeScaleDependant
    {
        get { return this.timeScaleDependant; }
        set { this.timeScaleDependant = value; }
    }

    /// <summary>
    /// Compares the raw clock, so it is false during the forward start delay. Going backward it
    /// stays true until the clock falls below half.
    /// </summary>
    public bool IsHalfComplete { get { return currentTime >= (0.5f * Duration); } }

    public bool IsForward { get { return !reverse; } }

    public bool IsReverse { get { return reverse; } }

    /// <summary>
    /// True from a start until an end is reached, including while paused or waiting out a start
    /// delay.
    /// </summary>
    public bool IsRunning { get { return this.started && !this.completed; } }

    /// <summary>
    /// Moves the target to the value stored for an interaction state, whose integer value is used
    /// as the table rank. With a positive duration during play it animates by overwriting entry 0
    /// with the property's current unscaled value and entry 1 with the state's entry, then
    /// starting. Interpolation and InteractionSwitch both blend entries 0 and 1, so the property
    /// moves from where it is to the state's value.
    /// </summary>
    public void OnUpdateInteraction(AgeInteractionState interactionState)
    {
        if (Application.isPlaying && this.Duration > 0) // only for non static modifier && init phase
        {
            this.SetValue(0, this.GetTargetValue());
            this.SetValue(1, this.GetValue((int)interactionState)); // force reset time...

            this.StartAnimation();
        }
        else if (this.runtimeProperty != null)
        {
            // Without a duration, the state's entry is written at once through the setter
            // delegate, which applies scaling for float and int.
            this.runtimeProperty.ApplyValue((int)interactionState);
        }
        else
        {
            // Before Init has built a runtime property, the same entry goes through the reflection
            // path, which applies the same scaling.
            this.SetTargetValue(this.GetValue((int)interactionState));
        }
    }

    /// <summary>
    /// Rewinds to the forward start with the clock at minus StartDelay. For example StartDelay 0.5
    /// sets the clock to -0.5, and the ratio stays 0 until 0.5 has elapsed. Without AutoTrigger the
    /// item is left stopped and the direction is not changed. With applyValue it also writes the
    /// start value: entry 0 in Interpolation and Array modes and entry 2 in InteractionSwitch mode.
    /// In Static mode, and in any other mode, nothing is written.
    /// </summary>
    public void Reset(bool applyValue = false)
    {
        this.previousTimeSinceStartup = Time.realtimeSinceStartup;
        this.currentTime = -this.StartDelay;
        this.completed = false;
        this.started = false;

        if (this.AutoTrigger)
        {
            this.reverse = false;
            this.started = true;
            this.paused = false;
        }

        if (applyValue)
        {
            // Prefers the setter delegate built by Init; before Init the reflection path is used.
            if (this.runtimeProperty != null)
            {
                if (this.ModifierMode == AgeModifierMode.Interpolation)
                {
                    this.runtimeProperty.ApplyValue(0);
                }
                else if (this.ModifierMode == AgeModifierMode.InteractionSwitch)
                {
                    this.runtimeProperty.ApplyValue(2);
                }
                else if (this.ModifierMode == AgeModifierMode.Array)
                {
                    this.runtimeProperty.ApplyValue(0);
                }
            }
            else
            {
                if (this.ModifierMode == AgeModifierMode.Interpolation)
                {
                    this.SetTargetValue(this.GetValue(0));
                }
                else if (this.ModifierMode == AgeModifierMode.InteractionSwitch)
                {
                    this.SetTargetValue(this.GetValue(2));
                }
                else if (this.ModifierMode == AgeModifierMode.Array)
                {
                    this.SetTargetValue(this.GetValue(0));
                }
            }
        }
    }

    /// <summary>
    /// Rewinds to the reverse start with the clock at Duration plus ReverseStartDelay. For example
    /// Duration 1 and ReverseStartDelay 0.25 give 1.25, and EvaluateTimeRatio clamps that to ratio
    /// 1 for 0.25. With applyValue it writes the end value: entry 1 in Interpolation mode, entry 2
    /// in InteractionSwitch mode and the last entry in Array mode.
    /// </summary>
    public void ResetToEnd(bool applyValue = false)
    {
        this.previousTimeSinceStartup = Time.realtimeSinceStartup;
        this.currentTime = Duration + this.ReverseStartDelay;
        this.completed = false;
        this.started = false;

        if (this.AutoTrigger)
        {
            this.reverse = true;
            this.started = true;
            this.paused = false;
        }

        if (applyValue)
        {
            if (this.runtimeProperty != null)
            {
                if (this.ModifierMode == AgeModifierMode.Interpolation)
                {
                    this.runtimeProperty.ApplyValue(1);
                }
                else if (this.ModifierMode == AgeModifierMode.InteractionSwitch)
                {
                    this.runtimeProperty.ApplyValue(2);
                }
                else if (this.ModifierMode == AgeModifierMode.Array)
                {
                    // An empty array would make NumValues - 1 equal -1, so nothing is written
                    // then.
                    if (this.NumValues > 0)
                    {
                        this.runtimeProperty.ApplyValue(this.NumValues - 1);
                    }
                }
            }
            else
            {
                if (this.ModifierMode == AgeModifierMode.Interpolation)
                {
                    this.SetTargetValue(this.GetValue(1));
                }
                else if (this.ModifierMode == AgeModifierMode.InteractionSwitch)
                {
                    this.SetTargetValue(this.GetValue(2));
                }
                else if (this.ModifierMode == AgeModifierMode.Array)
                {
                    if (this.NumValues > 0)
                    {
                        this.SetTargetValue(this.GetValue(this.NumValues - 1));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses the animation
    /// </summary>
    public void ReverseAnimation()
    {
        // Flips direction from the current clock position. It does not clear completed, so after a
        // pass has ended a start method is needed to play again.
        this.reverse = !this.reverse;
    }

    /// <summary>
    /// Rewinds without writing a value, forces forward running state and then runs one step at
    /// once, so the start value reaches the target in the same frame. In real-time mode that step
    /// adds almost nothing, because Reset has just refreshed the reference time. In time-scale mode
    /// it already adds one Unity delta.
    /// </summary>
    public void StartAnimation()
    {
        this.Reset();

        this.reverse = false;
        this.completed = false;
        this.started = true;
        this.paused = false;

        this.UpdateModifier();
    }

    /// <summary>
    /// Mirror of StartAnimation: rewinds to Duration plus ReverseStartDelay, forces reverse running
    /// state and runs one step at once, so the end value is written right away.
    /// </summary>
    public void StartAnimationReverse()
    {
        this.ResetToEnd();

        this.reverse = true;
        this.completed = false;
        this.started = true;
        this.paused = false;

        this.UpdateModifier();
    }

    public void PauseAnimation()
    {
        // Only sets the flag; the clock stays where it is. Resuming goes through a start method or
        // CopyInterpolationState, and both reset or copy the clock.
        this.paused = true;
    }

    /// <summary>
    /// Per-frame step. It advances the clock, handles the end of a pass and repeats, turns the
    /// clock into a ratio and writes the matching value. It returns at once outside play mode or
    /// when the item is stopped, paused or complete, leaving the target untouched.
    /// </summary>
    public void UpdateModifier()
    {
        if (!Application.isPlaying || !this.started || this.paused || this.completed)
        {
            return;
        }

        // Elapsed time
        float deltaTime;
        if (this.TimeScaleDependant)
        {
            deltaTime = AgeManager.Time.UnityDeltaTime;
        }
        else
        {
            // Scaled real time. For example a time scale of 0.5 and 0.04 seconds of real time
            // since the last step add 0.02 to the clock.
            deltaTime = AgeManager.Time.TimeScale * (Time.realtimeSinceStartup - this.previousTimeSinceStartup);

            this.previousTimeSinceStartup = Time.realtimeSinceStartup;
        }

        if (this.started && !this.completed)
        {
            if (!this.reverse)
            {
                // Forward: reaching Duration clamps the clock there and marks the pass complete,
                // so the final ratio is written once more below.
                this.currentTime += deltaTime;

                if (this.currentTime >= Duration)
                {
                    this.currentTime = Duration;
                    this.started = false;
                    this.completed = true;
                }

                // StartAnimation rewinds to minus StartDelay and runs a nested step. Adding
                // StartDelay back puts the clock near 0, so repeated passes begin at once and only
                // the first one waits out the delay.
                if (this.Repeating && this.completed)
                {
                    if (((this.ModifierMode == AgeModifierMode.Interpolation) || (this.ModifierMode == AgeModifierMode.Array)))
                    {
                        this.StartAnimation();
                        this.currentTime += this.StartDelay;
                    }
                }
            }
            else
            {
                // Backward: reaching 0 clamps the clock there and marks the pass complete.
                this.currentTime -= deltaTime;

                if (this.currentTime <= 0)
                {
                    this.currentTime = 0;
                    this.started = false;
                    this.completed = true;
                }

                // StartAnimationReverse sets the clock to Duration plus ReverseStartDelay.
                // Subtracting the delay leaves it at Duration, so repeated reverse passes skip the
                // reverse delay.
                if (this.Repeating && this.completed)
                {
                    if (((this.ModifierMode == AgeModifierMode.Interpolation) || (this.ModifierMode == AgeModifierMode.Array)))
                    {
                        this.StartAnimationReverse();
                        this.currentTime -= this.ReverseStartDelay;
                    }
                }
            }
        }

        // This ratio reflects the clock after any end clamp or repeat, so a pass that just
        // finished writes exactly its final value.
        float ratio = this.EvaluateTimeRatio();
        // Both modes blend entries 0 and 1. Through a runtime property only the bool, float, int,
        // Color and Texture2D variants override this blend; the others throw
        // InvalidOperationException from the base class.
        if ((this.ModifierMode == AgeModifierMode.InteractionSwitch) || (this.ModifierMode == AgeModifierMode.Interpolation))
        {
            // Optimasation: When possible, interpolate directly in the terget object.
            if (this.runtimeProperty != null)
            {
                this.runtimeProperty.InterpolateValue(ratio);
            }
            else
            {
                this.SetTargetValue(this.InterpolateValue(ratio));
            }
        }
        else if (this.ModifierMode == AgeModifierMode.Array)
        {
            // special case, built in interpolation.
            bool set = true;

            // The stored name is assembly qualified, so it resolves to the property's type here.
            // It is looked up again on every step.
            Type type = Type.GetType(this.targetPropertyTypeName);
            if (this.InterpolateBetweenValues)
            {
                // With NumValues entries the ratio spans NumValues - 1 intervals, so lowerIndex and
                // upperIndex are the entries on either side of the current point. Example: five
                // entries and ratio 0.6 give 0.6 * 4 = 2.4, so lowerIndex 2 and upperIndex 3. At an exact
                // entry, such as ratio 0.5 giving 2.0, both are equal and the single-value branch
                // below applies that entry.
                int lowerIndex = Mathf.FloorToInt(ratio * (this.NumValues - 1.0f));
                int upperIndex = Mathf.CeilToInt(ratio * (this.NumValues - 1.0f));

                // compute ratio local to the interval
                float intervalDuration = 1.0f / (this.NumValues - 1.0f);
                float localRatio = (ratio - intervalDuration * lowerIndex) / intervalDuration;

                // Blending needs two distinct entries that both exist in the table. Runtime
                // properties return false once they have written, which skips the stepped
                // selection. Reflection handles only float, int and Color here; any other type
                // leaves set true.
                if ((lowerIndex != upperIndex) && (upperIndex < this.NumValues))
                {
                    // Interpolation possible
                    if (this.runtimeProperty != null)
                    {
                        set = this.runtimeProperty.InterpolateValue(lowerIndex, upperIndex, localRatio);
                    }
                    else if (type == typeof(float))
                    {
                        set = false;
                        this.SetTargetValue(Mathf.Lerp(this.valuesFloat[lowerIndex], this.valuesFloat[upperIndex], localRatio));
                    }
                    else if (type == typeof(int))
                    {
                        set = false;
                        this.SetTargetValue(Mathf.RoundToInt(Mathf.Lerp(this.valuesInt[lowerIndex], this.valuesInt[upperIndex], localRatio)));
                    }
                    else if (type == typeof(Color))
                    {
                        set = false;
                        this.SetTargetValue(Color.Lerp(this.valuesColor[lowerIndex], this.valuesColor[upperIndex], localRatio));
                    }
                }
                else
                {
                    // A CURVE mode curve can return more than 1. For example ratio 1.5 with three
                    // entries gives index 3, which is pulled back to 2 so the last entry is
                    // written.
                    if (lowerIndex == this.NumValues)
                    {
                        lowerIndex = this.NumValues - 1;
                    }

                    // Writes the single entry through the setter delegate; this path works for
                    // every runtime property type.
                    if (this.runtimeProperty != null)
                    {
                        // Optimasation: When possible, interpolate directly in the terget object.
                        set = false;
                        this.runtimeProperty.ApplyValue(lowerIndex);
                    }
                    else if (type == typeof(float))
                    {
                        set = false;
                        this.SetTargetValue(this.valuesFloat[lowerIndex]);
                    }
                    else if (type == typeof(int))
                    {
                        set = false;
                        this.SetTargetValue(this.valuesInt[lowerIndex]);
                    }
                    else if (type == typeof(Color))
                    {
                        set = false;
                        this.SetTargetValue(this.valuesColor[lowerIndex]);
                    }
                }
            }

            if (set)
            {
                // Rough switch
                int index = Mathf.FloorToInt(ratio * this.NumValues);
                if ((index >= 0) && (index < this.NumValues))
                {
                    if (this.runtimeProperty != null)
                    {
                        this.runtimeProperty.ApplyValue(index);
                    }
                    else
                    {
                        this.SetTargetValue(this.GetValue(index));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reflection-path blend between entries 0 and 1. Numbers and colours are interpolated, and
    /// Mathf.Lerp and Color.Lerp clamp the ratio to 0..1. Bool, string, Texture2D and AgeFont
    /// values switch from entry 0 to entry 1 at ratio 0.5. Other types log an error and return
    /// null.
    /// </summary>
    private object InterpolateValue(float ratio)
    {
        Type type = Type.GetType(this.targetPropertyTypeName);

        if (type == typeof(bool))
        {
            return ratio < 0.5f ? this.valuesBool[0] : this.valuesBool[1];
        }
        else if (type == typeof(int))
        {
            // Ints blend as floats and are rounded once. For example entries 10 and 20 at ratio
            // 0.3 give 13.
            float from = this.valuesInt[0];
            float to = this.valuesInt[1];
            return Mathf.RoundToInt(Mathf.Lerp(from, to, ratio));
        }
        else if (type == typeof(float))
        {
            return Mathf.Lerp(this.valuesFloat[0], this.valuesFloat[1], ratio);
        }
        else if (type == typeof(Color))
        {
            return Color.Lerp(this.valuesColor[0], this.valuesColor[1], ratio);
        }
        else if (type == typeof(string))
        {
            return ratio < 0.5f ? this.valuesString[0] : this.valuesString[1];
        }
        else if (type == typeof(Texture2D))
        {
            return ratio < 0.5f ? this.valuesTexture2D[0] : this.valuesTexture2D[1];
        }
        else if (type == typeof(AgeFont))
        {
            return ratio < 0.5f ? this.valuesAgeFont[0] : this.valuesAgeFont[1];
        }
        else
        {
            Age.LogError("Unsupport value type" + type + " in AgeModifierItem.InterpolateValue", new object[] { });
            return null;
        }
    }

    /// <summary>
    /// Turns the clock into a ratio. During the forward start delay the clock is treated as 0, and
    /// during the reverse start delay as Duration. For example Duration 2 and elapsed 1 give LINEAR
    /// 0.5, SQUARE 0.25, SQUARE_ROOT about 0.707, and CURVE the curve's value at 0.5. With no
    /// positive duration, or a mode not listed, the ratio is 0.
    /// </summary>
    private float EvaluateTimeRatio()
    {
        float ratio = 0;

        if (Duration > 0)
        {
            float elapsedTime = this.currentTime;

            if (!this.reverse)
            {
                if (currentTime < 0)
                {
                    elapsedTime = 0;
                }
            }
            else
            {
                if (this.currentTime > this.Duration)
                    elapsedTime = this.Duration;
            }

            switch (AnimationMode)
            {
                case AgeInterpolationMode.LINEAR:
                    ratio = elapsedTime / Duration;
                    break;

                case AgeInterpolationMode.SQUARE:
                    ratio = (elapsedTime / Duration) * (elapsedTime / Duration);
                    break;

                case AgeInterpolationMode.SQUARE_ROOT:
                    ratio = Mathf.Sqrt(elapsedTime / Duration);
                    break;

                case AgeInterpolationMode.CURVE:
                    ratio = AnimationCurve.Evaluate(elapsedTime / Duration);
                    break;
            }
        }

        return ratio;
    }

    /// <summary>
    /// Resolved with Type.GetType, so it must name a type that call can find from here. It is also
    /// the key into the static reflection caches shared by all items.
    /// </summary>
    [SerializeField]
    private string targetClassName;
    [SerializeField]
    private string targetPropertyName = string.Empty;
    /// <summary>
    /// Assembly-qualified name of the target property's type. The TargetPropertyName setter records
    /// it, and it decides which values array is in use.
    /// </summary>
    [SerializeField]
    private string targetPropertyTypeName = string.Empty;

    /// <summary>
    /// This is the mode used to change the value
    /// </summary>
    public AgeModifierMode ModifierMode
    {
        // A real change with both target names present rebuilds the table at the size the new mode
        // uses and refills every entry from the property's current value, so authored entries are
        // lost. Array mode is rebuilt with one entry; ResizeArray grows it afterwards.
        get { return this.modifierMode; }
        set
        {
            if (this.modifierMode != value)
            {
                this.modifierMode = value;

                if (!(string.IsNullOrEmpty(this.targetClassName) || string.IsNullOrEmpty(this.targetPropertyName)))
                {
                    // target has been set
                    this.BuildValuesTable();
                    this.SetDefaultValues();
                }
            }

            this.modifierMode = value;
        }
    }

    /// <summary>
    /// Count of usable entries. GetValue and SetValue ignore ranks at or above it, and
    /// BuildValuesTable is the only place that changes the backing field.
    /// </summary>
    public int NumValues
    {
        get { return this.numValues; }
        private set { }// Work around corrupted prefab values
    }

    [SerializeField]
    private AgeModifierMode modifierMode = AgeModifierMode.Static;

    /// <summary>
    /// Entries per mode: Static 1, InteractionSwitch 6, Interpolation 2, InteractionPropagator 1,
    /// Array any size given to BuildValuesTable.
    /// </summary>
    [SerializeField]
    private int numValues;
    /// <summary>
    /// BuildValuesTable allocates only the array that matches the property type and sets the others
    /// to null. Enum properties are stored as ints in valuesInt.
    /// </summary>
    [SerializeField]
    private bool[] valuesBool;
    [SerializeField]
    private int[] valuesInt;
    [SerializeField]
    private float[] valuesFloat;
    [SerializeField]
    private Color[] valuesColor;
    [SerializeField]
    private string[] valuesString;
    [SerializeField]
    private Texture2D[] valuesTexture2D;
    [SerializeField]
    private AgeFont[] valuesAgeFont;
    [SerializeField]
    private Vector2[] valuesVector2;
    [SerializeField]
    private RectOffset[] valuesRectOffset;

    /// <summary>
    /// Private and without SerializeField, so Unity does not serialize it; it stays false until
    /// Init or the Scalable setter sets it. When true, float and int values are multiplied by the
    /// upscale factor on write and divided by it on read.
    /// </summary>
    private bool isScalable;

    /// <summary>
    /// This is the name of the targeted class. Its full name (namespace + class)
    /// </summary>
    public string TargetClassName
    {
        get { return this.targetClassName; }
        set
        {
            // Any change clears the cached component so the next access looks it up under the new
            // type. Clearing the class name also clears the property name, but the values table
            // and the recorded property type are left as they are.
            if (this.targetClassName != value)
            {
                this.targetClassName = value;
                this.privateTargetComponent = null;
                if (string.IsNullOrEmpty(this.targetClassName))
                {
                    this.targetPropertyName = string.Empty;
                }
            }
        }
    }
    /// <summary>
    /// This is the target object
    /// </summary>
    public GameObject TargetGameObject { get; set; }
    /// <summary>
    /// This is the targeted property
    /// </summary>
    public string TargetPropertyName
    {
        get { return this.targetPropertyName; }
        set
        {
            // With both names present, the property is looked up on the component, so
            // TargetGameObject and the class name must already be set. Its type name is then
            // recorded and the table is rebuilt and filled from the property's current value.
            if (this.targetPropertyName != value)
            {
                this.targetPropertyName = value;
                this.privateTargetComponent = null;
                if (!(string.IsNullOrEmpty(this.targetClassName) || string.IsNullOrEmpty(this.targetPropertyName)))
                {
                    // target has been set
                    PropertyInfo propertyInfo = this.GetPropertyInfo();
                    this.targetPropertyTypeName = propertyInfo.PropertyType.AssemblyQualifiedName;
                    this.BuildValuesTable();
                    this.SetDefaultValues();
                }
            }
        }
    }

    /// <summary>
    /// Cache for TargetComponent, cleared whenever either target name changes.
    /// </summary>
    private Component privateTargetComponent;
    public Component TargetComponent
    {
        get
        {
            // Unity's overloaded equality also treats a destroyed component as null, so a
            // destroyed cache entry is looked up again.
            if ((this.privateTargetComponent == null) && (this.TargetGameObject != null) &&
                !string.IsNullOrEmpty(this.TargetClassName))
            {
                Type type = Type.GetType(this.TargetClassName);
                this.privateTargetComponent = this.TargetGameObject.GetComponent(type);
            }

            return this.privateTargetComponent;
        }
    }

    /// <summary>
    /// Indicate if property is scalable or not (if it is scale dependant)
    /// </summary>
    public bool Scalable { get { return this.isScalable; } set { this.isScalable = value; } }

    /// <summary>
    /// True when both names and the GameObject are present. Otherwise it returns false and clears
    /// TargetClassName, which through that setter also clears the property name, so a failed check
    /// erases the target description.
    /// </summary>
    public bool CheckValidity()
    {
        bool valid = false;

        if (!string.IsNullOrEmpty(this.TargetClassName) &&
            !string.IsNullOrEmpty(this.TargetPropertyName) &&
            this.TargetGameObject != null)
        {
            return true;
        }

        if (!valid)
        {
            this.TargetClassName = null;
        }

        return valid;
    }

    /// <summary>
    /// Copies the target description, mode, values and timing settings. The value arrays are new
    /// arrays, but Texture2D, AgeFont and RectOffset elements are shared references. Play state,
    /// the bound GameObject, the runtime property and the scale flag are not copied, so the clone
    /// needs Init before it drives anything.
    /// </summary>
    public AgeModifierItem Clone()
    {
        AgeModifierItem item = new AgeModifierItem
        {
            targetClassName = this.targetClassName,
            targetPropertyName = this.targetPropertyName,
            targetPropertyTypeName = this.targetPropertyTypeName,
            modifierMode = this.modifierMode,
            numValues = this.numValues,
            valuesBool = this.valuesBool == null ? null : (this.valuesBool.Clone() as bool[]),
            valuesInt = this.valuesInt == null ? null : (this.valuesInt.Clone() as int[]),
            valuesFloat = this.valuesFloat == null ? null : (this.valuesFloat.Clone() as float[]),
            valuesColor = this.valuesColor == null ? null : (this.valuesColor.Clone() as Color[]),
            valuesString = this.valuesString == null ? null : (this.valuesString.Clone() as string[]),
            valuesTexture2D = this.valuesTexture2D == null ? null : (this.valuesTexture2D.Clone() as Texture2D[]),
            valuesAgeFont = this.valuesAgeFont == null ? null : (this.valuesAgeFont.Clone() as AgeFont[]),
            valuesVector2 = this.valuesVector2 == null ? null : (this.valuesVector2.Clone() as Vector2[]),
            valuesRectOffset = this.valuesRectOffset == null ? null : (this.valuesRectOffset.Clone() as RectOffset[]),
            animationMode = this.animationMode,
            animationCurve = this.animationCurve,
            autoTrigger = this.autoTrigger,
            duration = this.duration,
            repeating = this.repeating,
            reverseStartDelay = this.reverseStartDelay,
            startDelay = this.startDelay,
            timeScaleDependant = this.timeScaleDependant
        };

        return item;
    }

    /// <summary>
    /// Returns the entry at a rank from the array that matches the property type, boxed. Enum
    /// properties come back as a boxed int, not as the enum. Ranks at or above NumValues return
    /// null.
    /// </summary>
    public object GetValue(int rank)
    {
        if (rank < this.NumValues)
        {
            Type type = Type.GetType(this.targetPropertyTypeName);
            if (type == typeof(bool))
            {
                return valuesBool[rank];
            }
            else if (type == typeof(int) || type.BaseType == typeof(System.Enum))
            {
                return valuesInt[rank];
            }
            else if (type == typeof(float))
            {
                return valuesFloat[rank];
            }
            else if (type == typeof(Color))
            {
                return valuesColor[rank];
            }
            else if (type == typeof(string))
            {
                return valuesString[rank];
            }
            else if (type == typeof(Texture2D))
            {
                return valuesTexture2D[rank];
            }
            else if (type == typeof(AgeFont))
            {
                return valuesAgeFont[rank];
            }
            else if (type == typeof(Vector2))
            {
                return valuesVector2[rank];
            }
            else if (type == typeof(RectOffset))
            {
                return valuesRectOffset[rank];
            }
            else
            {
                Age.LogError("Unsupport value type" + type + " in AgeModifierItem.GetValue", new object[] { });
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Binds the item to a GameObject and builds the runtime property that writes through a setter
    /// delegate. Each generic variant is closed over the component's actual type. Non-enum variants
    /// receive the item's own values array, so both see the same storage. Enum variants receive a
    /// converted copy, which SetValue keeps in step through SetValueData. The scale flag is
    /// computed first because the runtime property captures it when it is built.
    /// </summary>
    public void Init(GameObject target)
    {
        this.TargetGameObject = target;
        if (this.CheckValidity()) // This check is redundant here
        {
            this.isScalable = IsScalable(this.targetClassName, this.targetPropertyName);

            Type type = Type.GetType(this.TargetClassName);
            Type propType = Type.GetType(this.targetPropertyTypeName);
            // Looked up on the type named by the class name, including non-public properties. The
            // runtime property later takes its delegate from this property's public setter.
            PropertyInfo pi = type.GetProperty(this.TargetPropertyName, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));

            if (propType == typeof(AgeFont))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofAgeFont<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesAgeFont });
            }
            else if (propType == typeof(AgePivotMode))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofAgePivotMode<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesInt.Cast<AgePivotMode>().ToArray<AgePivotMode>() });
            }
            else if (propType == typeof(AgeTableSortOrder))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofAgeTableSortOrder<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesInt.Cast<AgeTableSortOrder>().ToArray<AgeTableSortOrder>() });
            }
            else if (propType == typeof(AgeTableArrangement))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofAgeTableArrangement<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesInt.Cast<AgeTableArrangement>().ToArray<AgeTableArrangement>() });
            }
            else if (propType == typeof(AgeImageStretchMode))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofAgeImageStretchMode<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesInt.Cast<AgeImageStretchMode>().ToArray<AgeImageStretchMode>() });
            }
            else if (propType == typeof(AgeTextAnchor))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofAgeTextAnchor<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesInt.Cast<AgeTextAnchor>().ToArray<AgeTextAnchor>() });
            }
            else if (propType == typeof(AgeSectorMappingMode))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofAgeSectorMappingMode<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesInt.Cast<AgeSectorMappingMode>().ToArray<AgeSectorMappingMode>() });
            }
            else if (propType == typeof(bool))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofBoolean<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesBool });
            }
            else if (propType == typeof(float))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofSingle<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesFloat });
            }
            else if (propType == typeof(int))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofInt32<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesInt });
            }
            else if (propType == typeof(string))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofString<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesString });
            }
            else if (propType == typeof(Color))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofColor<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesColor });
            }
            else if (propType == typeof(RectOffset))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofRectOffset<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesRectOffset });
            }
            else if (propType == typeof(Texture2D))
            {
                this.runtimeProperty = (AgeModifierItem.RuntimeProperty)Activator.CreateInstance(typeof(RuntimePropertyTypeofTexture2D<>).MakeGenericType(new Type[] { this.TargetComponent.GetType() }), new object[] { this.TargetComponent, type, pi, this.isScalable, this.valuesTexture2D });
            }
            else
            {
                Debug.LogError("unhandled property type of 'RuntimePropertyTypeof+" + propType.Name + "'.");
            }
            
            // Init its corresponding runtime pure value
            if (this.ModifierMode == AgeModifierMode.Static)
            {
                // Static mode holds one entry and InteractionSwitch starts from entry 2. These are
                // written once here through the reflection path, with scaling applied.
                SetTargetValue(GetValue(0));
            }
            else if (this.ModifierMode == AgeModifierMode.InteractionSwitch)
            {
                this.SetTargetValue(this.GetValue(2));
            }
        }
    }

    /// <summary>
    /// Array mode only. It saves the current entries, rebuilds the table at the new size and copies
    /// them back. New slots take the property's current unscaled value. For example growing from 3
    /// to 5 keeps entries 0 to 2 and fills 3 and 4 with the current value; shrinking drops trailing
    /// entries.
    /// </summary>
    public void ResizeArray(int newSize)
    {
        if (this.ModifierMode == AgeModifierMode.Array)
        {
            List<object> objects = new List<object>();
            for (int i = 0; i < this.NumValues; i++)
            {
                objects.Add(this.GetValue(i));
            }

            this.BuildValuesTable(newSize);

            for (int i = 0; i < this.NumValues; ++i)
            {
                if (i < objects.Count)
                {
                    this.SetValue(i, objects[i]);
                }
                else
                {
                    this.SetValue(i, this.GetTargetValue());
                }
            }
        }
    }

    /// <summary>
    /// Writes a value to the target property through the cached setter, first scaling a boxed float
    /// or int when the property is scale dependant. For example factor 2 turns 10 into 20. Without
    /// both names and a GameObject it does nothing.
    /// </summary>
    public void SetTargetValue(object value)
    {
        // property
        if (!string.IsNullOrEmpty(this.TargetClassName) &&
            !string.IsNullOrEmpty(this.TargetPropertyName) &&
            this.TargetGameObject != null)
        {
            if (this.isScalable)
            {
                if (value is float)
                {
                    float scaledValue = (float)value * AgeUtils.CurrentUpscaleFactor();
                    value = scaledValue;
                }
                else if (value is int)
                {
                    int intValue = (int)value;
                    value = Mathf.RoundToInt(AgeUtils.CurrentUpscaleFactor() * intValue);
                }
            }

            this.SetPropertyValue(value);
        }
    }

    /// <summary>
    /// Stores a value at a rank both in the runtime property's store, when there is one, and in the
    /// item's array. The casts unbox, so the boxed value must match the stored type exactly; enums
    /// must come as a boxed int. Ranks at or above NumValues are ignored.
    /// </summary>
    public void SetValue(int rank, object value)
    {
        if (rank < this.NumValues)
        {
            if (this.runtimeProperty != null)
            {
                this.runtimeProperty.SetValueData(rank, value);
            }

            Type type = Type.GetType(this.targetPropertyTypeName);
            if (type == typeof(bool))
            {
                this.valuesBool[rank] = (bool)value;
            }
            else if (type == typeof(int) || type.BaseType == typeof(System.Enum))
            {
                this.valuesInt[rank] = (int)value;
            }
            else if (type == typeof(float))
            {
                this.valuesFloat[rank] = (float)value;
            }
            else if (type == typeof(Color))
            {
                this.valuesColor[rank] = (Color)value;
            }
            else if (type == typeof(string))
            {
                this.valuesString[rank] = (string)value;
            }
            else if (type == typeof(Texture2D))
            {
                this.valuesTexture2D[rank] = (Texture2D)value;
            }
            else if (type == typeof(AgeFont))
            {
                this.valuesAgeFont[rank] = (AgeFont)value;
            }
            else if (type == typeof(Vector2))
            {
                this.valuesVector2[rank] = (Vector2)value;
            }
            else if (type == typeof(RectOffset))
            {
                this.valuesRectOffset[rank] = (RectOffset)value;
            }
            else
            {
                Age.LogError("Unsupport value type" + type + " in AgeModifierItem.SetValue", new object[] { });
            }
        }
    }

    public void ValueField(int rank)
    {
    }

    /// <summary>
    /// Interpolation mode only. Stores startValue and endValue as entries 0 and 1; their boxes are
    /// floats, so SetValue's casts need a float property. With instant it jumps to the end and
    /// writes entry 1, leaving the item stopped unless AutoTrigger is on; otherwise it plays from
    /// the start.
    /// </summary>
    public void Animate(float startValue, float endValue, bool instant = false)
    {
        Age.Assert(!float.IsNaN(startValue));
        Age.Assert(!float.IsNaN(endValue));

        if (this.ModifierMode != AgeModifierMode.Interpolation)
        {
            Age.LogWarning("Animate() can only be called in interpolation mode.");
            return;
        }

        this.SetValue(0, startValue);
        this.SetValue(1, endValue);

        if (instant)
        {
            this.ResetToEnd(true);
        }
        else
        {
            this.StartAnimation();
        }
    }

    /// <summary>
    /// Like Animate, but entry 0 is the property's current value read back without scaling, so the
    /// motion starts from where the target is now.
    /// </summary>
    public void AnimateTo(float endValue, bool instant = false)
    {
        if (this.ModifierMode != AgeModifierMode.Interpolation)
        {
            Age.LogWarning("AnimateTo() can only be called in interpolation mode.");
            return;
        }

        Age.Assert(!float.IsNaN(endValue));

        this.SetValue(0, this.GetTargetValue());
        this.SetValue(1, endValue);

        if (instant)
        {
            this.ResetToEnd(true);
        }
        else
        {
            this.StartAnimation();
        }
    }

    /// <summary>
    /// Makes this item continue another item's animation. It copies both endpoints, the clock, the
    /// direction and the reference time, then runs one step so the matching value is written at
    /// once. Duration, easing and delays are not copied, so the ratio comes from this item's own
    /// settings.
    /// </summary>
    public void CopyInterpolationState(AgeModifierItem other)
    {
        if ((this.ModifierMode != AgeModifierMode.Interpolation) || (other.ModifierMode != AgeModifierMode.Interpolation))
        {
            Age.LogWarning("CopyInterpolationState() can only be called in interpolation mode.");
            return;
        }

        this.SetValue(0, other.GetValue(0));
        this.SetValue(1, other.GetValue(1));

        this.previousTimeSinceStartup = other.previousTimeSinceStartup;

        this.currentTime = other.currentTime;
        this.reverse = other.reverse;
        this.started = true;
        this.paused = false;
        this.completed = false;

        this.UpdateModifier();
    }

    /// <summary>
    /// Per-class table of the PropertyInfo of every public instance property marked
    /// AgeModifierTargetAttribute, shared by all items and filled the first time a class is read.
    /// </summary>
    private static Dictionary<string, Dictionary<string, PropertyInfo>> cacheOfAgeModifierTargetProperties = new Dictionary<string, Dictionary<string, PropertyInfo>>();

    /// <summary>
    /// Keeps track of scale dependancy of targeted properties
    /// </summary>
    private static Dictionary<string, Dictionary<string, bool>> cacheOfAgeScaleDependantAttributes = new Dictionary<string, Dictionary<string, bool>>();
    /// <summary>
    /// On first use of a class it records, for every public instance property, whether it carries
    /// AgeScaleDependantAttribute, inherited attributes included. The lookup throws
    /// KeyNotFoundException when the name is not a public instance property of that type.
    /// </summary>
    private static bool IsScalable(string targetClassName, string targetPropertyName)
    {
        Type type = Type.GetType(targetClassName);
        Dictionary<string, bool> prop;
        if (!cacheOfAgeScaleDependantAttributes.TryGetValue(targetClassName, out prop))
        {
            prop = new Dictionary<string, bool>();
            cacheOfAgeScaleDependantAttributes.Add(targetClassName, prop);
            Age.Log("Caching reflection information for target class '{0}' (issued from: IsScalable).", targetClassName);
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                object[] attributes = pi.GetCustomAttributes(typeof(AgeScaleDependantAttribute), true);
                if ((attributes != null) && (attributes.Length > 0))
                {
                    // Unique. Hence AddOnly
                    prop.Add(pi.Name, true);
                }
                else
                {
                    prop.Add(pi.Name, false);
                }
            }
        }

        return prop[targetPropertyName];
    }

    /// <summary>
    /// Reads the target property through the cached PropertyInfo. Only properties marked
    /// AgeModifierTargetAttribute are in the table; any other name throws KeyNotFoundException.
    /// </summary>
    private object GetPropertyValue()
    {
        Dictionary<string, PropertyInfo> prop;
        if (!cacheOfAgeModifierTargetProperties.TryGetValue(this.targetClassName, out prop))
        {
            prop = new Dictionary<string, PropertyInfo>();
            cacheOfAgeModifierTargetProperties.Add(this.targetClassName, prop);
            Age.Log("Caching reflection information for target class '{0}' (issued from: GetPropertyInfo).", this.targetClassName);
            Type type = Type.GetType(this.TargetClassName);
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                object[] attributes = pi.GetCustomAttributes(typeof(AgeModifierTargetAttribute), true);
                if ((attributes != null) && (attributes.Length > 0))
                {
                    // Unique. Hence AddOnly
                    prop.Add(pi.Name, pi);
                }
            }
        }

        return prop[this.targetPropertyName].GetValue(this.TargetComponent, null);
    }

    /// <summary>
    /// Non-generic handle for a typed setter delegate, so the setter cache can hold setters of any
    /// target and value type and call them without reflection on each write.
    /// </summary>
    internal abstract class Setter
    {
        protected Setter()
        {
        }

        /// <summary>
        /// Needs a public setter with exactly one parameter; otherwise it returns null. The
        /// delegate type is closed over the declaring type passed in and the property's own type.
        /// </summary>
        public static Setter MakeSetterDelegate(Type type, PropertyInfo property)
        {
            MethodInfo setter = property.GetSetMethod();
            if (setter != null && setter.GetParameters().Length == 1)
            {
                return (Setter)Activator.CreateInstance(
                        typeof(Setter<,>).MakeGenericType(type, property.PropertyType),
                        setter);
            }
            return null;
        }

        public abstract void Set(object component, object value);
    }

    /// <summary>
    /// Wraps an open-instance delegate to the property setter. Set unboxes the value, so it must be
    /// exactly TValue; for example a boxed int passed for a float property throws
    /// InvalidCastException.
    /// </summary>
    internal class Setter<TTarget, TValue> : Setter
    {
        private readonly Action<TTarget, TValue> action;

        public Setter(MethodInfo method)
        {
            this.action = (Action<TTarget, TValue>)Delegate.CreateDelegate(typeof(Action<TTarget, TValue>), method);
        }

        public override void Set(object component, object value)
        {
            this.action((TTarget)component, (TValue)value);
        }
    }

    /// <summary>
    /// Per-class table of setters for properties marked AgeModifierTargetAttribute, shared by all
    /// items and filled on first write to a class.
    /// </summary>
    private static Dictionary<string, Dictionary<string, Setter>> cacheOfAgeModifierTargetSetters = new Dictionary<string, Dictionary<string, Setter>>();

    /// <summary>
    /// Fills the class's setter table on first use, then writes the value to the current target
    /// component through the setter for the property name.
    /// </summary>
    private void SetPropertyValue(object value)
    {
        Dictionary<string, Setter> prop;
        if (!cacheOfAgeModifierTargetSetters.TryGetValue(this.TargetClassName, out prop))
        {
            prop = new Dictionary<string, Setter>();
            cacheOfAgeModifierTargetSetters.Add(this.TargetClassName, prop);
            Age.Log("Caching reflection information for target class '{0}' (issued from: SetPropertyValue).", this.targetClassName);
            Type type = Type.GetType(this.TargetClassName);
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                object[] attributes = pi.GetCustomAttributes(typeof(AgeModifierTargetAttribute), true);

                if ((attributes != null) && (attributes.Length > 0))
                {
                    // Unique. Hence AddOnly
                    prop.Add(pi.Name, Setter.MakeSetterDelegate(type, pi));
                }
            }
        }

        prop[this.targetPropertyName].Set(this.TargetComponent, value);
    }

    /// <summary>
    /// Sets numValues from the mode and allocates a fresh, default-filled array for the property
    /// type only, setting the others to null, so all previous entries are discarded. specificSize
    /// is used only in Array mode.
    /// </summary>
    private void BuildValuesTable(int specificSize = 1)
    {
        switch (this.ModifierMode)
        {
            case AgeModifierMode.Static:
                this.numValues = 1;
                break;
            case AgeModifierMode.InteractionSwitch:
                this.numValues = 6;
                break;
            case AgeModifierMode.InteractionPropagator:
                this.numValues = 1;
                break;
            case AgeModifierMode.Interpolation:
                this.numValues = 2;
                break;
            case AgeModifierMode.Array:
                this.numValues = specificSize;
                break;
            default:
                this.numValues = 1;
                break;
        }

        Type type = Type.GetType(this.targetPropertyTypeName);
        this.valuesBool = (type == typeof(bool)) ? new bool[this.numValues] : null;
        this.valuesInt = (type == typeof(int) || type.BaseType == typeof(System.Enum)) ? new int[this.numValues] : null;
        this.valuesFloat = (type == typeof(float)) ? new float[this.numValues] : null;
        this.valuesColor = (type == typeof(Color)) ? new Color[this.numValues] : null;
        this.valuesString = (type == typeof(string)) ? new string[this.numValues] : null;
        this.valuesTexture2D = (type == typeof(Texture2D)) ? new Texture2D[this.numValues] : null;
        this.valuesAgeFont = (type == typeof(AgeFont)) ? new AgeFont[this.numValues] : null;
        this.valuesVector2 = (type == typeof(Vector2)) ? new Vector2[this.numValues] : null;
        this.valuesRectOffset = (type == typeof(RectOffset)) ? new RectOffset[this.numValues] : null;
    }

    /// <summary>
    /// Looks the name up on the component's actual type among public instance members and returns
    /// the first match when it is a property, or null otherwise. Without both names and a
    /// GameObject it returns null.
    /// </summary>
    private PropertyInfo GetPropertyInfo()
    {
        PropertyInfo propertyInfo = null;

        if (!string.IsNullOrEmpty(this.targetClassName) && !string.IsNullOrEmpty(this.targetPropertyName) && this.TargetGameObject != null)
        {
            Type type = Type.GetType(this.targetClassName);
            var component = this.TargetGameObject.GetComponent(type);
            if (component == null)
            {
                Age.LogError("Cannot access component '{0}' for member '{1}' in game object '{2}'", this.targetClassName, this.targetPropertyName, this.TargetGameObject.name);
            }

            MemberInfo[] infos = component.GetType().GetMember(this.targetPropertyName, BindingFlags.Instance | BindingFlags.Public);
            if (infos.Length > 0)
            {
                propertyInfo = infos[0] as PropertyInfo;
            }
        }

        return propertyInfo;
    }

    /// <summary>
    /// Reads the target property and, for scale-dependant properties, divides a float or int by the
    /// upscale factor, undoing SetTargetValue's scaling. For example factor 2 turns 30 back into
    /// 15. Without both names and a GameObject it returns null.
    /// </summary>
    private object GetTargetValue()
    {
        // property
        if (!string.IsNullOrEmpty(this.TargetClassName) &&
            !string.IsNullOrEmpty(this.TargetPropertyName) &&
            this.TargetGameObject != null)
        {
            object value = this.GetPropertyValue();
            if (this.isScalable)
            {
                if (value is float)
                {
                    float unscaledValue = (float)value / AgeUtils.CurrentUpscaleFactor();
                    value = unscaledValue;
                }
                else if (value is int)
                {
                    int intValue = (int)value;
                    int unscaledIntValue = Mathf.RoundToInt(intValue / AgeUtils.CurrentUpscaleFactor());
                    value = unscaledIntValue;
                }
            }
            return value;
        }

        return null;
    }

    /// <summary>
    /// Fills every entry of the active array with the property's current unscaled value, so each
    /// state or keyframe starts equal to what the target shows. It does nothing without a
    /// GameObject. The type comes from the PropertyInfo found on the component.
    /// </summary>
    private void SetDefaultValues()
    {
        if (this.TargetGameObject != null)
        {
            PropertyInfo propertyInfo = this.GetPropertyInfo();

            object value = this.GetTargetValue();

            if (propertyInfo.PropertyType == typeof(bool))
            {
                for (int i = 0; i < this.valuesBool.Length; ++i)
                {
                    this.valuesBool[i] = (bool)value;
                }
            }
            else if (propertyInfo.PropertyType == typeof(int) || propertyInfo.PropertyType.BaseType == typeof(System.Enum))
            {
                for (int i = 0; i < this.valuesInt.Length; ++i)
                {
                    this.valuesInt[i] = (int)value;
                }
            }
            else if (propertyInfo.PropertyType == typeof(float))
            {
                for (int i = 0; i < this.valuesFloat.Length; ++i)
                {
                    this.valuesFloat[i] = (float)value;
                }
            }
            else if (propertyInfo.PropertyType == typeof(Color))
            {
                for (int i = 0; i < this.valuesColor.Length; ++i)
                {
                    this.valuesColor[i] = (Color)value;
                }
            }
            else if (propertyInfo.PropertyType == typeof(string))
            {
                for (int i = 0; i < this.valuesString.Length; ++i)
                {
                    this.valuesString[i] = value as string;
                }
            }
            else if (propertyInfo.PropertyType == typeof(Texture2D))
            {
                for (int i = 0; i < this.valuesTexture2D.Length; ++i)
                {
                    this.valuesTexture2D[i] = value as Texture2D;
                }
            }
            else if (propertyInfo.PropertyType == typeof(AgeFont))
            {
                for (int i = 0; i < this.valuesAgeFont.Length; ++i)
                {
                    this.valuesAgeFont[i] = value as AgeFont;
                }
            }
            else if (propertyInfo.PropertyType == typeof(Vector2))
            {
                for (int i = 0; i < this.valuesVector2.Length; ++i)
                {
                    this.valuesVector2[i] = (Vector2)value;
                }
            }
            else if (propertyInfo.PropertyType == typeof(RectOffset))
            {
                for (int i = 0; i < this.valuesRectOffset.Length; ++i)
                {
                    this.valuesRectOffset[i] = (RectOffset)value;
                }
            }
            else
            {
                Age.LogError("Unsupport value type" + propertyInfo.PropertyType + " in AgeModifierItem.SetDefaultValues", new object[] { });
            }
        }
    }




    /// <summary>
    /// Built by Init. When present, value writes and interpolation go through its setter delegate
    /// instead of the reflection caches.
    /// </summary>
    private RuntimeProperty runtimeProperty;

    /// <summary>
    /// Typed writer bound to one component. ApplyValue writes one entry, InterpolateValue(t) blends
    /// entries 0 and 1, and the two-index overload blends any two entries, returning false once it
    /// has written. SetValueData updates the stored entries.
    /// </summary>
    private abstract class RuntimeProperty
    {
        protected RuntimeProperty()
        {
        }

        public abstract void ApplyValue(int index);

        public abstract void InterpolateValue(float t);

        public abstract bool InterpolateValue(int fromIndex, int toIndex, float t);

        public abstract void SetValueData(int index, object value);
    }

    /// <summary>
    /// Holds the entry array, the bound component, the scale flag and a delegate to the property's
    /// public setter. Its ApplyValue writes an entry without scaling, and both interpolation
    /// methods throw InvalidOperationException naming the concrete type. Blending therefore works
    /// only in subclasses that override them.
    /// </summary>
    private class RuntimeProperty<TTarget, TValue> : RuntimeProperty
    {
        protected readonly System.Action<TTarget, TValue> Action;
        protected readonly TValue[] StaticValues;
        protected readonly TTarget TargetObject;
        protected readonly bool IsScalable;


        protected RuntimeProperty(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params TValue[] staticValues)
        {
            this.StaticValues = staticValues;
            this.TargetObject = targetObject;
            this.IsScalable = scalable;

            // GetSetMethod returns only a public setter, and the delegate is open instance: the
            // component is passed on each call.
            MethodInfo methodSetter = property.GetSetMethod();
            this.Action = (Action<TTarget, TValue>)Delegate.CreateDelegate(typeof(Action<TTarget, TValue>), methodSetter);
        }

        public override void ApplyValue(int index)
        {
            TValue value = this.StaticValues[index];
            this.Action(this.TargetObject, value);
        }

        public override void SetValueData(int index, object value)
        {
            this.StaticValues[index] = (TValue)value;
        }


        public override void InterpolateValue(float t)
        {
            throw new InvalidOperationException(base.GetType().FullName);
        }

        public override bool InterpolateValue(int fromIndex, int toIndex, float t)
        {
            throw new InvalidOperationException(base.GetType().FullName);
        }
    }

    /// <summary>
    /// Supports writing single entries only; any blend throws from the base class.
    /// </summary>
    private class RuntimePropertyTypeofAgeFont<TTarget> : RuntimeProperty<TTarget, AgeFont>
    {
        public RuntimePropertyTypeofAgeFont(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params AgeFont[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }
    }

    /// <summary>
    /// Enum variants write the stored enum value unscaled, as the base class does. Their array is
    /// the enum copy built in Init.
    /// </summary>
    private class RuntimePropertyTypeofAgePivotMode<TTarget> : RuntimeProperty<TTarget, AgePivotMode>
    {
        public RuntimePropertyTypeofAgePivotMode(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params AgePivotMode[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            AgePivotMode value = this.StaticValues[index];
            this.Action(this.TargetObject, value);
        }
    }

    private class RuntimePropertyTypeofAgeTableSortOrder<TTarget> : RuntimeProperty<TTarget, AgeTableSortOrder>
    {
        public RuntimePropertyTypeofAgeTableSortOrder(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params AgeTableSortOrder[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            AgeTableSortOrder value = this.StaticValues[index];
            this.Action(this.TargetObject, value);
        }
    }

    private class RuntimePropertyTypeofAgeTableArrangement<TTarget> : RuntimeProperty<TTarget, AgeTableArrangement>
    {
        public RuntimePropertyTypeofAgeTableArrangement(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params AgeTableArrangement[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            AgeTableArrangement value = this.StaticValues[index];
            this.Action(this.TargetObject, value);
        }
    }

    private class RuntimePropertyTypeofAgeImageStretchMode<TTarget> : RuntimeProperty<TTarget, AgeImageStretchMode>
    {
        public RuntimePropertyTypeofAgeImageStretchMode(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params AgeImageStretchMode[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            AgeImageStretchMode value = this.StaticValues[index];
            this.Action(this.TargetObject, value);
        }
    }

    private class RuntimePropertyTypeofAgeTextAnchor<TTarget> : RuntimeProperty<TTarget, AgeTextAnchor>
    {
        public RuntimePropertyTypeofAgeTextAnchor(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params AgeTextAnchor[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            AgeTextAnchor value = this.StaticValues[index];
            this.Action(this.TargetObject, value);
        }
    }

    private class RuntimePropertyTypeofAgeSectorMappingMode<TTarget> : RuntimeProperty<TTarget, AgeSectorMappingMode>
    {
        public RuntimePropertyTypeofAgeSectorMappingMode(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params AgeSectorMappingMode[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            AgeSectorMappingMode value = this.StaticValues[index];
            this.Action(this.TargetObject, value);
        }
    }

    /// <summary>
    /// Overrides only the ratio blend between entries 0 and 1; blending two chosen entries falls
    /// back to the base class, which throws.
    /// </summary>
    private class RuntimePropertyTypeofBoolean<TTarget> : RuntimeProperty<TTarget, bool>
    {
        public RuntimePropertyTypeofBoolean(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params bool[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void InterpolateValue(float t)
        {
            // Bools switch at the midpoint. Below 0.5 the first stored value is used, and from 0.5
            // the second.
            this.Action(this.TargetObject, t < 0.5f ? this.StaticValues[0] : this.StaticValues[1]);
        }
    }

    /// <summary>
    /// Floats are scaled after blending. For example entries 10 and 20 at t 0.5 with factor 1.5
    /// give 15 and then 22.5.
    /// </summary>
    private class RuntimePropertyTypeofSingle<TTarget> : RuntimeProperty<TTarget, float>
    {
        public RuntimePropertyTypeofSingle(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params float[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            float value = this.StaticValues[index];
            if (this.IsScalable)
            {
                value *= AgeUtils.CurrentUpscaleFactor();
            }

            this.Action(this.TargetObject, value);
        }

        public override void InterpolateValue(float t)
        {
            float fromValue = this.StaticValues[0];
            float toValue = this.StaticValues[1];
            float valueResult = Mathf.Lerp(fromValue, toValue, t);
            if (this.IsScalable)
            {
                valueResult *= AgeUtils.CurrentUpscaleFactor();
            }

            this.Action(this.TargetObject, valueResult);
        }

        public override bool InterpolateValue(int fromIndex, int toIndex, float t)
        {
            float fromValue = this.StaticValues[fromIndex];
            float toValue = this.StaticValues[toIndex];
            float valueResult = Mathf.Lerp(fromValue, toValue, t);
            if (this.IsScalable)
            {
                valueResult *= AgeUtils.CurrentUpscaleFactor();
            }

            this.Action(this.TargetObject, valueResult);
            // False tells the Array branch of UpdateModifier that a value was written, so it skips
            // the stepped selection.
            return false;
        }
    }

    private class RuntimePropertyTypeofString<TTarget> : RuntimeProperty<TTarget, string>
    {
        public RuntimePropertyTypeofString(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params string[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }
    }

    /// <summary>
    /// Ints blend in float, are scaled, and are rounded once at the end. For example entries 3 and
    /// 4 at t 0.5 with factor 2 give 3.5, then 7.
    /// </summary>
    private class RuntimePropertyTypeofInt32<TTarget> : RuntimeProperty<TTarget, int>
    {
        public RuntimePropertyTypeofInt32(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params int[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void ApplyValue(int index)
        {
            int value = this.StaticValues[index];
            if (this.IsScalable)
            {
                value = Mathf.RoundToInt(value * AgeUtils.CurrentUpscaleFactor());
            }

            this.Action(this.TargetObject, value);
        }

        public override void InterpolateValue(float t)
        {
            int fromValue = this.StaticValues[0];
            int toValue = this.StaticValues[1];
            float valueResult = Mathf.Lerp(fromValue, toValue, t);
            if (this.IsScalable)
            {
                valueResult *= AgeUtils.CurrentUpscaleFactor();
            }

            this.Action(this.TargetObject, Mathf.RoundToInt(valueResult));
        }

        public override bool InterpolateValue(int fromIndex, int toIndex, float t)
        {
            int fromValue = this.StaticValues[fromIndex];
            int toValue = this.StaticValues[toIndex];
            float valueResult = Mathf.Lerp(fromValue, toValue, t);
            if (this.IsScalable)
            {
                valueResult *= AgeUtils.CurrentUpscaleFactor();
            }

            this.Action(this.TargetObject, Mathf.RoundToInt(valueResult));
            return false;
        }
    }

    /// <summary>
    /// Colours are blended but never scaled, whatever the scale flag says.
    /// </summary>
    private class RuntimePropertyTypeofColor<TTarget> : RuntimeProperty<TTarget, Color>
    {
        public RuntimePropertyTypeofColor(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params Color[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void InterpolateValue(float t)
        {
            Color fromValue = this.StaticValues[0];
            Color toValue = this.StaticValues[1];
            this.Action(this.TargetObject, Color.Lerp(fromValue, toValue, t));
        }

        public override bool InterpolateValue(int fromIndex, int toIndex, float t)
        {
            Color fromValue = this.StaticValues[fromIndex];
            Color toValue = this.StaticValues[toIndex];
            this.Action(this.TargetObject, Color.Lerp(fromValue, toValue, t));
            return false;
        }
    }

    /// <summary>
    /// Supports writing single entries only; any blend throws from the base class.
    /// </summary>
    private class RuntimePropertyTypeofRectOffset<TTarget> : RuntimeProperty<TTarget, RectOffset>
    {
        public RuntimePropertyTypeofRectOffset(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params RectOffset[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }
    }

    /// <summary>
    /// Switches from entry 0 to entry 1 at t 0.5. Blending two chosen entries is not overridden and
    /// throws from the base class.
    /// </summary>
    private class RuntimePropertyTypeofTexture2D<TTarget> : RuntimeProperty<TTarget, Texture2D>
    {
        public RuntimePropertyTypeofTexture2D(TTarget targetObject, Type type, PropertyInfo property, bool scalable, params Texture2D[] staticValues)
            : base(targetObject, type, property, scalable, staticValues)
        {
        }

        public override void InterpolateValue(float t)
        {
            if (t >= 0.5f)
            {
                Texture2D texture = this.StaticValues[1];
                this.Action(this.TargetObject, texture);
            }
            else
            {
                Texture2D texture = this.StaticValues[0];
                this.Action(this.TargetObject, texture);
            }
        }
    }
}
