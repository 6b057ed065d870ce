using UnityEngine;

/// <summary>
/// An extension of the AgeObject class for a horizontal or vertical slider.
/// </summary>
[ExecuteInEditMode]
public class AgeControlSlider : AgeControl
{
    /// <summary>
    /// Determines whether an object, circle of galaxy, is armed.
    /// </summary>
    /// <value><c>true</c> if this instance is armed; otherwise, <c>false</c>.</value>
    public bool Armed
    {
        get
        {
            // The armed state is the On flag of the shared interaction state that is passed to
            // NotifyChange.
            return this.interactionState.On;
        }

        private set
        {
            if (this.interactionState.On != value)
            {
                this.interactionState.On = value;
            }
        }
    }

    /// <summary>
    /// Determines whether an object, circle of galaxy, is hovered.
    /// </summary>
    /// <value><c>true</c> if this instance is hovered; otherwise, <c>false</c>.</value>
    public bool Hovered
    {
        get
        {
            return this.interactionState.Hover;
        }

        private set
        {
            if (this.interactionState.Hover != value)
            {
                this.interactionState.Hover = value;
            }
        }
    }

    /// <summary>
    /// The current value of the slider.
    /// </summary>
    [SerializeField]
    protected float currentValue;

    /// <summary>
    /// Stores interaction State.
    /// </summary>
    private AgeControl.AgeControlInteractionState interactionState;

    /// <summary>
    /// A public setter/getter to change the value of the slider.
    /// </summary>
    public virtual float CurrentValue
    {
        get
        {
            return this.currentValue;
        }

        set
        {
            // Clamping happens after the equality check, and ApplyValue only runs when the
            // incoming value differs from the stored one. Changing MinValue or MaxValue does not
            // re-clamp or reposition the slider.
            if (this.currentValue != value)
            {
                this.currentValue = value;

                // Make sure our current value is within a valid range
                if (this.currentValue < this.MinValue)
                {
                    this.currentValue = this.MinValue;
                }
                else if (this.currentValue > this.MaxValue)
                {
                    this.currentValue = this.MaxValue;
                }

                this.ApplyValue();
            }
        }
    }

    /// <summary>
    /// Whether decimals are hidden.
    /// </summary>
    [SerializeField]
    private bool hideDecimals;

    /// <summary>
    /// Gets or sets a value indicating whether [hide decimals].
    /// </summary>
    /// <value><c>true</c> if [hide decimals]; otherwise, <c>false</c>.</value>
    public bool HideDecimals
    {
        get { return this.hideDecimals; }
        set
        {
            if (this.hideDecimals != value)
            {
                this.hideDecimals = value;
                this.ApplyValue();
            }
        }
    }

    /// <summary>
    /// If not zero, rounds current value to nearest multiple of the increment.
    /// </summary>
    [SerializeField]
    private float increment;

    /// <summary>
    /// Gets or sets the increment.
    /// </summary>
    public float Increment
    {
        get { return this.increment; }
        set
        {
            if (this.increment != value)
            {
                this.increment = value;
            }
        }
    }

    /// <summary>
    /// The min value the slider will allow.
    /// </summary>
    [SerializeField]
    private float minValue;

    /// <summary>
    /// Gets or sets the min value.
    /// </summary>
    public float MinValue
    {
        get { return this.minValue; }
        set
        {
            if (this.minValue != value)
            {
                this.minValue = value;
            }
        }
    }

    /// <summary>
    /// The max value the slider will allow.
    /// </summary>
    [SerializeField]
    private float maxValue;

    /// <summary>
    /// Gets or sets the max value.
    /// </summary>
    public float MaxValue
    {
        get { return this.maxValue; }
        set
        {
            if (this.maxValue != value)
            {
                this.maxValue = value;
            }
        }
    }


    /// <summary>
    /// Used to apply text to the text area
    /// </summary>
    [SerializeField]
    private string valueFormat;

    /// <summary>
    /// Gets or sets the value format.
    /// </summary>
    public string ValueFormat
    {
        get { return this.valueFormat; }
        set
        {
            if (this.valueFormat != value)
            {
                this.valueFormat = value;
            }
        }
    }

    /// <summary>
    /// Inits this instance.
    /// </summary>
    public override void Init()
    {
        if (!this.initialized)
        {
            base.Init();
            // ApplyValue runs once on first initialization so the thumb position and the text
            // match the serialized value.
            this.ApplyValue();
        }
    }

    /// <summary>
    /// Determines whether defined game object is hovered or left. Called when the mouse pointer enters the Collider of El GameObject.
    /// </summary>
    /// <param name="cursor">The cursor position.</param>
    public override void MouseEnter(Vector2 cursor)
    {
        if (!this.Hovered)
        {
            this.Hovered = true;
            this.NotifyChange(this.interactionState);
        }

        base.MouseEnter(cursor);
    }

    /// <summary>
    /// Called when the rollover state of the object has changed.
    /// </summary>
    /// <param name="cursor">The cursor position.</param>
    public override void MouseLeave(Vector2 cursor)
    {
        if (this.Hovered)
        {
            this.Hovered = false;
            this.NotifyChange(this.interactionState);
        }

        base.MouseLeave(cursor);
    }

    /// <summary>
    /// Called when the node is clicked.
    /// </summary>
    /// <param name="mouseEventData">The mouse event data.</param>
    public override void MouseDown(AgeMouseEventData mouseEventData)
    {
        // The slider only arms when it is hovered with the left button, so a press that starts
        // elsewhere does not grab it.
        if (mouseEventData.MouseButtonIndex == 0 && this.Hovered)
        {
            if (this.UseArmCallback && this.OnArmObject && !string.IsNullOrEmpty(this.OnArmMethod))
            {
                // RequireReceiver makes Unity report an error when the target has no such method.
                this.OnArmObject.SendMessage(this.OnArmMethod, this.gameObject, SendMessageOptions.RequireReceiver);
            }

            this.Armed = true;
            this.NotifyChange(this.interactionState);
        }
    }

    /// <summary>
    /// Called when the node is released.
    /// </summary>
    /// <param name="mouseEventData">The mouse event data.</param>
    public override void MouseUp(AgeMouseEventData mouseEventData)
    {
        if (mouseEventData.MouseButtonIndex == 0)
        {
            if (this.increment > 0)
            {
                // On release the value is snapped to MinValue plus a whole number of increments.
                // For example, min 0, increment 5 and value 12.6 become 15. The setter then clamps
                // the result to MaxValue.
                this.CurrentValue = this.MinValue + this.Increment * Mathf.Round((this.CurrentValue - this.MinValue) / this.Increment);
            }

            if (this.UseReleaseCallback && this.OnReleaseObject && !string.IsNullOrEmpty(this.OnReleaseMethod))
            {
                this.OnReleaseObject.SendMessage(this.OnReleaseMethod, this.gameObject, SendMessageOptions.RequireReceiver);
            }

            // The slider is disarmed on any left-button release, even one that did not start on
            // it.
            this.Armed = false;
            this.NotifyChange(this.interactionState);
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
            // The thumb follows the raw horizontal drag. The setter below then repositions it from
            // the clamped value.
            this.AgeTransform.X += offset.x;

            // The value comes from the thumb's centre as a fraction of the parent width. For
            // example, parent 200, X 40 and width 20 give a centre at 50, which is 0.25 of the
            // range.
            this.CurrentValue = this.MinValue + ((this.AgeTransform.X + 0.5f * this.AgeTransform.Width) / this.AgeTransform.Parent.Width) * (this.MaxValue - this.MinValue);

            if (this.UseDragCallback && this.OnDragObject && !string.IsNullOrEmpty(this.OnDragMethod))
            {
                this.OnDragObject.SendMessage(this.OnDragMethod, offset, SendMessageOptions.RequireReceiver);
            }
        }
    }

    /// <summary>
    /// Called in the editor to render the visual state of the object.
    /// </summary>
    /// <param name="renderInfo">The render info.</param>
    /// <param name="alpha">Alpha from 0-1.</param>
    /// <param name="z">Z position in viewport.</param>
    /// <param name="zBias">Z bias with offset.</param>
    public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
    {
        if (!Application.isPlaying)
        {
            // In the editor the visual state is renotified on every render so changes in the
            // inspector show immediately.
            this.NotifyChange(this.interactionState);
        }
    }

    /// <summary>
    /// Executed when all interactions are reset.
    /// </summary>
    public override void OnResetInteraction()
    {
        // Both flags are cleared before a single notification, so listeners see one combined state
        // change.
        this.Hovered = false;
        this.Armed = false;
        this.NotifyChange(this.interactionState);
    }

    /// <summary>
    /// Applies the value.
    /// </summary>
    protected virtual void ApplyValue()
    {
        // This is the inverse of MouseDrag: the thumb's centre sits at the value's fraction of the
        // parent width.
        this.AgeTransform.X = (((this.currentValue - this.MinValue) / (this.MaxValue - this.MinValue)) * this.AgeTransform.Parent.Width) - (0.5f * this.AgeTransform.Width);

        float newCurrentValue = this.currentValue;

        if (this.Increment > 0)
        {
            // The displayed text is snapped to the increment while the stored value stays
            // unsnapped until MouseUp.
            newCurrentValue = this.MinValue + (this.Increment * Mathf.Round((this.currentValue - this.MinValue) / this.Increment));
        }

        // In play mode the text goes to the children known to AgeTransform. In the editor it goes
        // to every child of the Unity transform.
        if (Application.isPlaying)
        {
            for (int i = 0; i < this.AgeTransform.Children.Count; i++)
            {
                if (string.IsNullOrEmpty(this.ValueFormat))
                {
                    // The format "######0" shows an integer with at least one digit.
                    this.AgeTransform.Children[i].gameObject.SendMessage("OnApplyText", this.hideDecimals ? newCurrentValue.ToString("######0") : newCurrentValue.ToString(), SendMessageOptions.DontRequireReceiver);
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
                    child.SendMessage("OnApplyText", this.hideDecimals ? newCurrentValue.ToString("######0") : newCurrentValue.ToString(), SendMessageOptions.DontRequireReceiver);
                }
                else
                {
                    child.SendMessage("OnApplyText", newCurrentValue.ToString(this.ValueFormat), SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    /// <summary>
    /// Used when adding drag data on SWF component
    /// </summary>
    /// <param name="callbackData">The callback data.</param>
    private void OnApplyActivateData(string callbackData)
    {
        this.OnArmData = callbackData;
    }

    /// <summary>
    /// Used when adding drag data on SWF component
    /// </summary>
    /// <param name="dragData">The drag data.</param>
    private void OnApplyDragData(string dragData)
    {
        this.OnDragData = dragData;
    }

    /// <summary>
    /// The object receiving the object.
    /// </summary>
    public GameObject OnArmObject;

    /// <summary>
    /// Whether the arm callback should be used.
    /// </summary>
    public bool UseArmCallback;

    /// <summary>
    /// The method called.
    /// </summary>
    public string OnArmMethod = string.Empty;

    /// <summary>
    /// Additional data that can be passed in the OnArm function (1.03.6 version).
    /// </summary>
    public string OnArmData = string.Empty;

    /// <summary>
    /// Arm callback data object.
    /// </summary>
    public System.Object OnArmDataObject;

    /// <summary>
    /// The object receiving the release.
    /// </summary>
    public GameObject OnReleaseObject;

    /// <summary>
    /// Whether the release callback should be used.
    /// </summary>
    public bool UseReleaseCallback;

    /// <summary>
    /// Release callback data object.
    /// </summary>
    public System.Object OnReleaseDataObject;

    /// <summary>
    /// The method called.
    /// </summary>
    public string OnReleaseMethod = string.Empty;

    /// <summary>
    /// Additional data that can be passed in the OnRelease function (1.03.6 version).
    /// </summary>
    public string OnReleaseData = string.Empty;

    /// <summary>
    /// The object receiving the drag.
    /// </summary>
    public GameObject OnDragObject;

    /// <summary>
    /// Whether the drag callback should be used.
    /// </summary>
    public bool UseDragCallback;

    /// <summary>
    /// Drag callback data object.
    /// </summary>
    public System.Object OnDragDataObject;

    /// <summary>
    /// The method called.
    /// </summary>
    public string OnDragMethod = string.Empty;

    /// <summary>
    /// Additional data that can be passed in the OnDrag function (1.03.6 version).
    /// </summary>
    public string OnDragData = string.Empty;
}
