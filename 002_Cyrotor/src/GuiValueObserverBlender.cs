/*
 * Maps the observed value onto the target AgeTransform by piecewise-linear blending between
 * control points. Each ControlData pairs a ZoomFactor key with a target state. OnValueChanged
 * finds consecutive pairs whose keys bracket the value, computes the fraction between them, and
 * blends only the properties whose Blend flag is set.
 */
using UnityEngine;
using Cyrotor;

public class GuiValueObserverBlender : GuiValueObserver
{
    [SerializeField]
    private bool blendVisible;

    [SerializeField]
    private bool blendAlpha;

    [SerializeField]
    private bool blendX;

    [SerializeField]
    private bool blendY;

    [SerializeField]
    private bool blendWidth;

    [SerializeField]
    private bool blendHeight;

    /// <summary>
    /// Pairs match only where ZoomFactor ascends. A value below the first key or above the last
    /// leaves the transform unchanged.
    /// </summary>
    [SerializeField]
    private ControlData[] controlArray;

    [AgeModifierTarget]
    public bool BlendVisible
    {
        get
        {
            return this.blendVisible;
        }
        set
        {
            this.blendVisible = value;
        }
    }

    [AgeModifierTarget]
    public bool BlendAlpha
    {
        get
        {
            return this.blendAlpha;
        }
        set
        {
            this.blendAlpha = value;
        }
    }

    [AgeModifierTarget]
    public bool BlendX
    {
        get
        {
            return this.blendX;
        }
        set
        {
            this.blendX = value;
        }
    }

    [AgeModifierTarget]
    public bool BlendY
    {
        get
        {
            return this.blendY;
        }
        set
        {
            this.blendY = value;
        }
    }

    [AgeModifierTarget]
    public bool BlendWidth
    {
        get
        {
            return this.blendWidth;
        }
        set
        {
            this.blendWidth = value;
        }
    }

    [AgeModifierTarget]
    public bool BlendHeight
    {
        get
        {
            return this.blendHeight;
        }
        set
        {
            this.blendHeight = value;
        }
    }

    [AgeModifierTarget]
    public ControlData[] ControlArray
    {
        get
        {
            return this.controlArray;
        }
        set
        {
            this.controlArray = value;
        }
    }

    /// <summary>
    /// The loop does not stop at the first match. A value equal to a shared key matches two pairs,
    /// and the later pair is applied last.
    /// </summary>
    protected override void OnValueChanged(float value)
    {
        if (this.ControlArray != null && this.ControlArray.Length > 0)
        {
            for (int i = 0; i < this.ControlArray.Length; i++)
            {
                if (i < this.ControlArray.Length - 1 && value >= this.ControlArray[i].ZoomFactor && value <= this.ControlArray[i + 1].ZoomFactor)
                {
                    // Fraction between the two keys. For keys 2 and 4 and value 3, it is
                    // (3−2)/(4−2) = 0.5.
                    float t = (value - this.ControlArray[i].ZoomFactor) / (this.ControlArray[i + 1].ZoomFactor - this.ControlArray[i].ZoomFactor);
                    if (this.BlendVisible)
                    {
                        // Visibility switches at the pair's midpoint. From visible to hidden, t =
                        // 0.4 blends to 0.6 and stays visible, while t = 0.6 gives 0.4 and hides.
                        this.TargetAgeTransform.Visible = (Mathf.Lerp(this.ControlArray[i].Visible ? 1f : 0f, this.ControlArray[i + 1].Visible ? 1f : 0f, t) >= 0.5f);
                    }
                    if (this.BlendAlpha)
                    {
                        this.TargetAgeTransform.Alpha = Mathf.Lerp(this.ControlArray[i].Alpha, this.ControlArray[i + 1].Alpha, t);
                    }
                    if (this.BlendX)
                    {
                        // Position and size control values are unscaled and are multiplied by the
                        // current upscale factor. Alpha is not scaled.
                        this.TargetAgeTransform.X = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[i].X, this.ControlArray[i + 1].X, t);
                    }
                    if (this.BlendY)
                    {
                        this.TargetAgeTransform.Y = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[i].Y, this.ControlArray[i + 1].Y, t);
                    }
                    if (this.BlendWidth)
                    {
                        this.TargetAgeTransform.Width = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[i].Width, this.ControlArray[i + 1].Width, t);
                    }
                    if (this.BlendHeight)
                    {
                        this.TargetAgeTransform.Height = AgeUtils.CurrentUpscaleFactor() * Mathf.Lerp(this.ControlArray[i].Height, this.ControlArray[i + 1].Height, t);
                    }
                }
            }
        }
    }

    [System.Serializable]
    public struct ControlData
    {
        /// <summary>
        /// Key compared with the observed value. Consecutive entries form the blend intervals.
        /// </summary>
        public float ZoomFactor;

        public bool Visible;

        public float Alpha;

        public float X;

        public float Y;

        public float Width;

        public float Height;
    }
}
