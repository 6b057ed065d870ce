/*
 * Shows a number on its label, optionally followed by a signed delta. When the shown text would
 * change, it animates from the previous values to the target values. SetValueAndDelta, also
 * reached through the TargetValue and TargetDelta setters, records targets and starts
 * UpdateCoroutine, which calls UpdateValue each frame. UpdateValue turns elapsed time into
 * progress by the interpolation mode, interpolates, formats, and tints the text toward a gain or
 * loss color mid-animation. Formatting uses the Custom decimals, percent and sign options, or
 * Gui.FormatAmount for any other mode. Static mode skips animation, and a separate delta label,
 * when assigned, receives the delta text.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor;
using static Cyrotor.Extensions.FloatExtensions;

[ExecuteInEditMode]
[RequireComponent(typeof(AgeTransform))]
[RequireComponent(typeof(AgePrimitiveLabel))]
public class GuiValueField : GuiBehaviour
{
    public const float StandardAnimationDuration = 1f;

    /// <summary>
    /// Custom formats with the decimals, percent and sign settings. Any other mode goes through
    /// Gui.FormatAmount.
    /// </summary>
    [SerializeField]
    private ValueModeEnum valueMode;

    [SerializeField]
    private Color valueColor = Color.white;

    [SerializeField]
    private bool valueForceFloor;

    [SerializeField]
    private int valueDecimals;

    [SerializeField]
    private bool valuePercent;

    [SerializeField]
    private bool valueSigned;

    [SerializeField]
    private bool displayDelta;

    /// <summary>
    /// Color.clear means the delta text gets no color markup.
    /// </summary>
    [SerializeField]
    private Color deltaColor = Color.clear;

    [SerializeField]
    private bool deltaForceFloor;

    [SerializeField]
    private int deltaDecimals;

    [SerializeField]
    private bool deltaPercent;

    /// <summary>
    /// When set, the delta goes here and the main label shows only the value.
    /// </summary>
    [SerializeField]
    private AgePrimitiveLabel deltaLabel;

    /// <summary>
    /// UpdateValue divides elapsed time by this to get progress.
    /// </summary>
    [SerializeField]
    private float duration = 1f;

    [SerializeField]
    private AgeInterpolationMode animationMode;

    [SerializeField]
    private AnimationCurve animationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    [SerializeField]
    private bool tintGainAndLoss = true;

    [SerializeField]
    private bool handleHighAmount = true;

    /// <summary>
    /// The animation interpolates from the previous values to the target values. Once it completes,
    /// the previous values are set equal to the targets.
    /// </summary>
    private float targetValue;

    private float previousValue;

    private float targetDelta;

    private float previousDelta;

    /// <summary>
    /// Animation clock in seconds. It is reset to 0 at each animation start, in static mode, and by
    /// Reset.
    /// </summary>
    private float currentTime;

    /// <summary>
    /// Non-null exactly while an animation runs. AnimationInProgress reads it.
    /// </summary>
    private IEnumerator animationCoroutine;

    private AgePrimitiveLabel label;

    private bool staticMode;

    /// <summary>
    /// Tint toward which the text leans mid-animation: this one for a rise, negativeColor for a
    /// fall.
    /// </summary>
    private Color positiveColor = new Color(0.4f, 0.8f, 0.4f, 1f);

    private Color negativeColor = new Color(0.8f, 0.4f, 0.4f, 1f);

    /// <summary>
    /// Raised after an animation finishes, or at once on each static-mode update.
    /// </summary>
    public event System.Action OnAnimationCompleted;

    public ValueModeEnum ValueMode
    {
        get
        {
            return this.valueMode;
        }
        set
        {
            this.valueMode = value;
        }
    }

    /// <summary>
    /// Goes through SetValueAndDelta with the current delta, so assigning it can start an
    /// animation.
    /// </summary>
    public float TargetValue
    {
        get
        {
            return this.targetValue;
        }
        set
        {
            this.SetValueAndDelta(value, this.targetDelta);
        }
    }

    public float PreviousValue
    {
        get
        {
            return this.previousValue;
        }
    }

    public float TargetDelta
    {
        get
        {
            return this.targetDelta;
        }
        set
        {
            this.SetValueAndDelta(this.targetValue, value);
        }
    }

    public float PreviousDelta
    {
        get
        {
            return this.previousDelta;
        }
    }

    public bool AnimationInProgress
    {
        get
        {
            return this.animationCoroutine != null;
        }
    }

    public bool ValueForceFloor
    {
        get
        {
            return this.valueForceFloor;
        }
        set
        {
            this.valueForceFloor = value;
        }
    }

    public int ValueDecimals
    {
        get
        {
            return this.valueDecimals;
        }
        set
        {
            this.valueDecimals = value;
        }
    }

    public bool ValuePercent
    {
        get
        {
            return this.valuePercent;
        }
        set
        {
            this.valuePercent = value;
        }
    }

    public bool ValueSigned
    {
        get { return this.valueSigned; }
        set { this.valueSigned = value; }
    }

    public UnityEngine.Color ValueColor
    {
        get
        {
            return this.valueColor;
        }
        set
        {
            this.valueColor = value;
        }
    }

    public bool DisplayDelta
    {
        get
        {
            return this.displayDelta;
        }
        set
        {
            this.displayDelta = value;
        }
    }

    public int DeltaDecimals
    {
        get
        {
            return this.deltaDecimals;
        }
        set
        {
            this.deltaDecimals = value;
        }
    }

    public bool DeltaForceFloor
    {
        get
        {
            return this.deltaForceFloor;
        }
        set
        {
            this.deltaForceFloor = value;
        }
    }

    public bool DeltaPercent
    {
        get
        {
            return this.deltaPercent;
        }
        set
        {
            this.deltaPercent = value;
        }
    }

    public UnityEngine.Color DeltaColor
    {
        get
        {
            return this.deltaColor;
        }
        set
        {
            this.deltaColor = value;
        }
    }

    public AgePrimitiveLabel DeltaLabel
    {
        get
        {
            return this.deltaLabel;
        }
        set
        {
            this.deltaLabel = value;
        }
    }

    public bool HandleHighAmount
    {
        get
        {
            return this.handleHighAmount;
        }
        set
        {
            this.handleHighAmount = value;
        }
    }

    public float Duration
    {
        get
        {
            return this.duration;
        }
        set
        {
            this.duration = value;
        }
    }

    public AgeInterpolationMode AnimationMode
    {
        get
        {
            return this.animationMode;
        }
        set
        {
            this.animationMode = value;
        }
    }

    public AnimationCurve AnimationCurve
    {
        get
        {
            return this.animationCurve;
        }
        set
        {
            this.animationCurve = value;
        }
    }

    public bool TintGainAndLoss
    {
        get
        {
            return this.tintGainAndLoss;
        }
        set
        {
            this.tintGainAndLoss = value;
        }
    }

    public float CurrentTime
    {
        get
        {
            return this.currentTime;
        }
    }

    /// <summary>
    /// Looked up once on first use, then cached.
    /// </summary>
    public AgePrimitiveLabel Label
    {
        get
        {
            return this.label ?? (this.label = base.GetComponent<AgePrimitiveLabel>());
        }
    }

    /// <summary>
    /// Zeroes values and deltas and stops any animation without raising the completion event. It
    /// then redraws, which shows 0.
    /// </summary>
    public void Reset()
    {
        this.targetValue = 0f;
        this.previousValue = 0f;
        this.targetDelta = 0f;
        this.previousDelta = 0f;
        if (this.AnimationInProgress)
        {
            base.StopCoroutine(this.animationCoroutine);
            this.animationCoroutine = null;
        }
        this.currentTime = 0f;
        this.UpdateValue();
    }

    /// <summary>
    /// Affects only later SetValueAndDelta calls. It does not stop a running animation.
    /// </summary>
    public void SetStaticMode(bool mode)
    {
        this.staticMode = mode;
    }

    /// <summary>
    /// In static mode, previous equals target, so the label jumps with no animation and the
    /// completion event fires at once. Otherwise an
    /// animation starts only when the formatted text differs. For example, 1.02 to 1.04 with 0
    /// decimals reads "1" both times, so it is just redrawn.
    /// </summary>
    public void SetValueAndDelta(float value, float delta)
    {
        if (this.staticMode)
        {
            this.previousValue = value;
            this.previousDelta = delta;
            this.targetValue = value;
            this.targetDelta = delta;
            this.currentTime = 0f;
            this.UpdateValue();
            if (this.OnAnimationCompleted != null)
            {
                this.OnAnimationCompleted();
            }
        }
        else
        {
            bool textChanged = false;
            // Previous and target values change only when the value itself changes. For example, 5
            // to 5 leaves both untouched.
            if (targetValue != value)
            {
                previousValue = targetValue;
                targetValue = value;
                string previousText;
                string targetText;
                if (ValueMode == ValueModeEnum.Custom)
                {
                    previousText = global::Cyrotor.Extensions.FloatExtensions.ToString(previousValue,
                        ValueDecimals, ValuePercent, valueSigned);
                    targetText = global::Cyrotor.Extensions.FloatExtensions.ToString(targetValue,
                        ValueDecimals, ValuePercent, valueSigned);
                }
                else
                {
                    previousText = Gui.FormatAmount(previousValue, HandleHighAmount, ValueForceFloor, ValueSigned);
                    targetText = Gui.FormatAmount(targetValue, HandleHighAmount, ValueForceFloor, ValueSigned);
                }
                textChanged = (previousText != targetText);
            }
            if (targetDelta != delta)
            {
                previousDelta = targetDelta;
                targetDelta = delta;
                string previousDeltaText;
                string targetDeltaText;
                if (ValueMode == ValueModeEnum.Custom)
                {
                    previousDeltaText = global::Cyrotor.Extensions.FloatExtensions.ToString(previousDelta,
                        ValueDecimals, ValuePercent, valueSigned);
                    targetDeltaText = global::Cyrotor.Extensions.FloatExtensions.ToString(targetDelta,
                        ValueDecimals, ValuePercent, valueSigned);
                }
                else
                {
                    previousDeltaText = Gui.FormatAmount(previousDelta, HandleHighAmount, ValueForceFloor, ValueSigned);
                    targetDeltaText = Gui.FormatAmount(targetDelta, HandleHighAmount, ValueForceFloor, ValueSigned);
                }
                textChanged |= (previousDeltaText != targetDeltaText);
            }
            else if (textChanged)
            {
                targetDelta = delta;
                previousDelta = delta;
            }
            // If an animation is already running, only an immediate redraw happens. The running
            // coroutine reads the new targets each frame, and its clock is not reset.
            if (textChanged && !AnimationInProgress)
            {
                this.animationCoroutine = UpdateCoroutine(this.duration);
                base.StartCoroutine(this.animationCoroutine);
            }
            else
            {
                this.UpdateValue();
            }
        }
    }

    /// <summary>
    /// Steps by frame time until the duration is reached. The final draw runs with time at or past
    /// the duration, so the factor clamps to 1 and the exact target shows. Previous values then
    /// catch up to the targets, and the completion event fires once.
    /// </summary>
    private IEnumerator UpdateCoroutine(float updateDuration)
    {
        // The loop draws before advancing the clock by the frame time, so the first frame shows
        // progress 0.
        this.currentTime = 0f;
        while (currentTime < updateDuration)
        {
            this.UpdateValue();
            this.currentTime += Time.deltaTime;
            yield return null;
        }

        this.UpdateValue();
        this.previousValue = this.targetValue;
        this.previousDelta = this.targetDelta;
        this.animationCoroutine = null;
        if (this.OnAnimationCompleted != null)
        {
            this.OnAnimationCompleted();
        }
    }

    /// <summary>
    /// Progress t is time divided by duration. Linear uses t, QuadraticIn uses t squared,
    /// QuadraticOut uses its square root, and Curve evaluates the curve; any other mode stays at 0.
    /// With duration 1 and time 0.25, these give 0.25, 0.0625 and 0.5. The result is clamped to
    /// 0..1.
    /// </summary>
    private void UpdateValue()
    {
        float inverseDuration = 1f / this.Duration;
        string valueText = string.Empty;
        float progress = 0f;
        if (this.AnimationMode == AgeInterpolationMode.Linear)
        {
            progress = this.currentTime * inverseDuration;
        }
        else if (this.AnimationMode == AgeInterpolationMode.QuadraticIn)
        {
            progress = this.currentTime * inverseDuration;
            progress *= progress;
        }
        else if (this.AnimationMode == AgeInterpolationMode.QuadraticOut)
        {
            progress = Mathf.Sqrt(this.currentTime * inverseDuration);
        }
        else if (this.AnimationMode == AgeInterpolationMode.Curve)
        {
            progress = this.AnimationCurve.Evaluate(this.currentTime * inverseDuration);
        }
        progress = Mathf.Clamp(progress, 0f, 1f);
        float displayedValue = Mathf.Lerp(this.PreviousValue, this.TargetValue, progress);
        if (this.ValueMode == ValueModeEnum.Custom)
        {
            valueText = global::Cyrotor.Extensions.FloatExtensions.ToString(displayedValue,
                this.ValueDecimals, this.ValuePercent, this.valueSigned);
        }
        else
        {
            valueText = Gui.FormatAmount(displayedValue, this.HandleHighAmount, this.ValueForceFloor, this.ValueSigned);
        }
        // Away from the ends, the tint weight is (2·|0.5−p|)². It is 0 at p = 0.5, so the gain or
        // loss color shows fully there. At p = 0.25 it is 0.25, which leans toward the gain or
        // loss color and only a quarter toward the value color.
        if (progress == 0f || progress == 1f || !this.TintGainAndLoss || this.PreviousValue == this.TargetValue)
        {
            this.Label.TintColor = this.ValueColor;
        }
        else
        {
            bool isGain = this.TargetValue > this.PreviousValue;
            float tintWeight = 2f * Mathf.Abs(0.5f - progress);
            tintWeight *= tintWeight;
            this.Label.TintColor = Color.Lerp(isGain ? this.positiveColor : this.negativeColor, this.ValueColor, tintWeight);
        }
        string deltaText = string.Empty;
        if (this.displayDelta)
        {
            // A leading space separates the delta from the value when both share one label.
            deltaText = " ";
            float displayedDelta = Mathf.Lerp(this.PreviousDelta, this.TargetDelta, progress);
            // Color markup is added only when a delta color is set, and the closing "#REVERT#" is
            // added under the same condition.
            if (this.DeltaColor != Color.clear)
            {
                deltaText += AgeUtils.ColorToHexaKey(this.deltaColor);
                if (progress == 0f || progress == 1f || !this.TintGainAndLoss || this.PreviousDelta == this.TargetDelta)
                {
                    deltaText += AgeUtils.ColorToHexaKey(this.deltaColor);
                }
                else
                {
                    bool isDeltaGain = this.TargetDelta > this.PreviousDelta;
                    float deltaTintWeight = 2f * Mathf.Abs(0.5f - progress);
                    deltaTintWeight *= deltaTintWeight;
                    deltaText += AgeUtils.ColorToHexaKey(Color.Lerp(isDeltaGain ? this.positiveColor : this.negativeColor, this.deltaColor, deltaTintWeight));
                }
            }
            // The delta is always formatted with a sign, whatever ValueSigned holds.
            if (this.ValueMode == ValueModeEnum.Custom)
            {
                deltaText += global::Cyrotor.Extensions.FloatExtensions.ToString(displayedDelta,
                    this.DeltaDecimals, this.DeltaPercent, true);
            }
            else
            {
                deltaText += Gui.FormatAmount(displayedDelta, this.HandleHighAmount, this.DeltaForceFloor, true);
            }
            if (this.DeltaColor != Color.clear)
            {
                deltaText += "#REVERT#";
            }
        }
        // With a delta label, each text goes to its own label. Otherwise they are joined on the
        // main label.
        if (this.deltaLabel != null)
        {
            this.Label.Text = valueText;
            this.deltaLabel.Text = deltaText;
        }
        else
        {
            this.Label.Text = valueText + deltaText;
        }
    }
}
