using UnityEngine;

/// <summary>
/// An extension of the AgeObject class for a radial slider control. An AgeControlSlider_Radial GameObject displays a movable thumb in a radius they are dragged around a specified point.
/// </summary>
[ExecuteInEditMode]
public class AgeControlSliderRadial : AgeControlSlider
{
    /// <summary>
    /// The angle for the radial slider to be placed at (in degrees, from 0 to 360).
    /// </summary>
    [SerializeField]
    private float angle;

    /// <summary>
    /// Gets or sets the angle.
    /// </summary>
    public float Angle
    {
        get
        {
            return this.angle;
        }

        set
        {
            if (this.angle != value)
            {
                this.angle = value;
            }
        }
    }

    /// <summary>
    /// Maximum extent of the radius the radial slider can be dragged (0-1 percent).
    /// </summary>
    [SerializeField]
    private float privateMaxRadius = 0.8f;

    /// <summary>
    /// Gets or sets the max radius.
    /// </summary>
    public float MaxRadius
    {
        get
        {
            return this.privateMaxRadius;
        }

        set
        {
            if (this.privateMaxRadius != value)
            {
                this.privateMaxRadius = value;
            }
        }
    }

    /// <summary>
    /// Minimum extent of the radius the radial slider can be dragged (0-1 percent).
    /// </summary>
    [SerializeField]
    private float privateMinRadius = 0.7f;

    /// <summary>
    /// Gets or sets the min radius.
    /// </summary>
    public float MinRadius
    {
        get
        {
            return this.privateMinRadius;
        }

        set
        {
            if (this.privateMinRadius != value)
            {
                this.privateMinRadius = value;
            }
        }
    }

    /// <summary>
    /// Called when a node is dragged from one position to another.
    /// </summary>
    /// <param name="offset">Difference between the new position of the node and its previous position.</param>
    public override void MouseDrag(Vector2 offset)
    {
        if (this.Armed)
        {
            float parentCenterX = 0.5f * this.AgeTransform.Parent.Width;
            float parentCenterY = 0.5f * this.AgeTransform.Parent.Height;

            // The thumb's centre is normalized against the parent's half-size, so the parent's
            // edge is radius 1.
            float normalizedX = (this.AgeTransform.X - parentCenterX + (0.5f * this.AgeTransform.Width)) / parentCenterX;
            float normalizedY = (this.AgeTransform.Y - parentCenterY + (0.5f * this.AgeTransform.Height)) / parentCenterY;

            float currentRadius = Mathf.Sqrt(normalizedX * normalizedX + normalizedY * normalizedY);

            offset.x /= parentCenterX;
            offset.y /= parentCenterY;
            // The drag is projected onto the slider's direction. At Angle 0 this gives -offset.y,
            // so dragging up grows the radius. At Angle 90 it gives offset.x.
            float dragDelta = offset.x * Mathf.Cos(Mathf.Deg2Rad * (90 - this.Angle))
                            - offset.y * Mathf.Sin(Mathf.Deg2Rad * (90 - this.Angle));

            currentRadius += dragDelta;

            // MinRadius maps to MinValue and MaxRadius maps to MaxValue. For example, with radii
            // 0.7 to 0.8, a radius of 0.75 is the middle of the range. The setter clamps values
            // beyond the ends.
            this.CurrentValue = this.MinValue + ((currentRadius - this.MinRadius) / (this.MaxRadius - this.MinRadius)) * (this.MaxValue - this.MinValue);

            // Unlike the straight slider, this does not check UseDragCallback, and it sends this
            // object rather than the offset.
            if (this.OnDragObject && !string.IsNullOrEmpty(this.OnDragMethod))
            {
                this.OnDragObject.SendMessage(this.OnDragMethod, this.gameObject, SendMessageOptions.RequireReceiver);
            }
        }
    }
    #region IgeAgeControlSlider Overrides

    /// <summary>
    /// Applies the value.
    /// </summary>
    protected override void ApplyValue()
    {
        // This is the inverse of MouseDrag: the value is turned back into a radius between
        // MinRadius and MaxRadius.
        float drawRadius = ((this.CurrentValue - this.MinValue) / (this.MaxValue - this.MinValue)) * (this.MaxRadius - this.MinRadius) + this.MinRadius;
        float parentCenterX = 0.5f * this.AgeTransform.Parent.Width;
        float parentCenterY = 0.5f * this.AgeTransform.Parent.Height;
        // At Angle 0 the thumb sits straight above the centre, because Y decreases. Angle grows
        // toward positive X.
        this.AgeTransform.X = parentCenterX + (parentCenterX * drawRadius) * Mathf.Cos(Mathf.Deg2Rad * (90 - this.Angle)) - 0.5f * this.AgeTransform.Width;
        this.AgeTransform.Y = parentCenterY - (parentCenterY * drawRadius) * Mathf.Sin(Mathf.Deg2Rad * (90 - this.Angle)) - 0.5f * this.AgeTransform.Height;

        float newCurrentValue = this.CurrentValue;

        if (this.Increment > 0)
        {
            // The displayed text is snapped to the increment in the same way as in the straight
            // slider.
            newCurrentValue = this.MinValue + this.Increment * Mathf.Round((this.CurrentValue - this.MinValue) / this.Increment);
        }

        if (Application.isPlaying)
        {
            for (int i = 0; i < this.AgeTransform.Children.Count; i++)
            {
                if (string.IsNullOrEmpty(this.ValueFormat))
                {
                    this.AgeTransform.Children[i].gameObject.SendMessage("OnApplyText", this.HideDecimals ? newCurrentValue.ToString("######0") : newCurrentValue.ToString(), SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    this.AgeTransform.Children[i].gameObject.SendMessage("OnApplyText", newCurrentValue.ToString(this.ValueFormat), SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else
        {
            foreach (Transform child in this.transform)
            {
                if (string.IsNullOrEmpty(this.ValueFormat))
                {
                    child.SendMessage("OnApplyText", this.HideDecimals ? newCurrentValue.ToString("######0") : newCurrentValue.ToString(), SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    child.SendMessage("OnApplyText", newCurrentValue.ToString(this.ValueFormat), SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    #endregion
}
