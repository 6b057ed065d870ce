/*
 * Turns the pointer events that AgeControl routes into button behaviour. It tracks hover and armed
 * (left button held) state, pushes each change to child modifiers through NotifyChange, and
 * dispatches clicks by calling SendMessage on configured target objects with the button's own
 * GameObject as the argument. Clicks fire on mouse down when ReactOnMouseDown is set; otherwise
 * they fire on mouse up, and only if the cursor is still over the button. A left click that comes
 * within DoubleClickDelay seconds of the previous one sends the double-click message instead.
 * While the button is the manager's active control and stays armed, UpdateFocused repeats the
 * click message after an initial delay. The mouse overrides end by calling the base version, which
 * may pass the event on to a parent control.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class AgeControlButton : AgeControl
{
    #region public properties

    public bool Visible { get { return this.AgeTransform.Visible; } set { this.AgeTransform.Visible = value; } }
    public bool Enable { get { return this.AgeTransform.Enable; } set { this.AgeTransform.Enable = value; } }

    public bool RepeatingButton
    {
        get { return this.repeatingButton; }
        set
        {
            if (this.repeatingButton != value)
            {
                this.repeatingButton = value;
            }
        }
    }

    public float RepeatingStartDelay
    {
        get { return this.repeatingStartDelay; }
        set
        {
            if (this.repeatingStartDelay != value)
            {
                this.repeatingStartDelay = value;
            }
        }
    }

    public float RepeatingPeriod
    {
        get { return this.repeatingPeriod; }
        set
        {
            if (this.repeatingPeriod != value)
            {
                this.repeatingPeriod = value;
            }
        }
    }

    public float DoubleClickDelay
    {
        get { return this.doubleClickDelay; }
        set
        {
            if (this.doubleClickDelay != value)
            {
                this.doubleClickDelay = value;
            }
        }
    }

    /// <summary>
    /// Hovered and Armed read and write the interactionState struct that NotifyChange hands to
    /// modifiers. Their setters are private, so only this class's handlers change them.
    /// </summary>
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

    public bool Armed
    {
        get
        {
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

    // left click button settings
    public bool UseLeftClick = true;
    public GameObject OnActivateObject;
    public string OnActivateMethod = string.Empty;
    public object OnActivateDataObject;
    public string OnActivateData = string.Empty;

    // double click button settings
    public bool UseDoubleClick = false;
    public GameObject OnDoubleClickObject;
    public string OnDoubleClickMethod = string.Empty;
    public object OnDoubleClickDataObject;
    public string OnDoubleClickData = string.Empty;

    // right click button settings
    public bool UseRightClick = false;
    public GameObject OnRightClickObject;
    public string OnRightClickMethod = string.Empty;
    public string OnRightClickData = string.Empty;

    // middle click button settings
    public bool UseMiddleClick = false;
    public GameObject OnMiddleClickObject;
    public string OnMiddleClickMethod = string.Empty;
    public string OnMiddleClickData = string.Empty;

    // hovering settings
    public bool UseMouseEnter = false;
    public GameObject OnMouseEnterObject;
    public string OnMouseEnterMethod = string.Empty;
    public object OnMouseEnterDataObject;
    public string OnMouseEnterData = string.Empty;
    public bool UseMouseLeave = false;
    public GameObject OnMouseLeaveObject;
    public string OnMouseLeaveMethod = string.Empty;
    public object OnMouseLeaveDataObject;
    public string OnMouseLeaveData = string.Empty;

    /// <summary>
    /// When true, clicks are dispatched from MouseDown and MouseUp skips dispatching; when false,
    /// dispatch waits for MouseUp.
    /// </summary>
    public bool ReactOnMouseDown;
    #endregion
    #region fields

    [SerializeField] private bool repeatingButton;
    [SerializeField] private float repeatingStartDelay = 1f;
    [SerializeField] private float repeatingPeriod = 0.1f;
    [SerializeField] private float doubleClickDelay = 0.3f;
    
    private AgeControlInteractionState interactionState;
    
    /// <summary>
    /// These accumulate Time.deltaTime in UpdateFocused. MouseUp and MouseLeave zero them, so a new
    /// hold restarts the initial delay.
    /// </summary>
    private float repeatingStartCounter = 0.0f;
    private float repeatingPeriodCounter = 0.0f;
    
    /// <summary>
    /// DateTime.MinValue marks "no previous click". The gap it produces is huge, so the next left
    /// click is never taken as a double click.
    /// </summary>
    private DateTime timeSinceLastClick = DateTime.MinValue;
    
    #endregion

    #region public

    public override void MouseEnter(Vector2 cursor)
    {
        // The guard makes repeated MouseEnter calls while already hovered send no second
        // notification or enter message.
        if (!this.Hovered)
        {
            this.Hovered = true;
            this.NotifyChange(this.interactionState);

            if (this.UseMouseEnter && (null != this.OnMouseEnterObject) && !string.IsNullOrEmpty(this.OnMouseEnterMethod))
            {
                // The target receives the button's GameObject; the data fields are not passed
                // along.
                this.OnMouseEnterObject.SendMessage(this.OnMouseEnterMethod, this.gameObject);
            }
        }
        base.MouseEnter(cursor);
    }

    public override void MouseLeave(Vector2 cursor)
    {
        if (this.Hovered)
        {
            this.Hovered = false;
            this.NotifyChange(this.interactionState);

            if (this.UseMouseLeave && (null != this.OnMouseLeaveObject) && !string.IsNullOrEmpty(this.OnMouseLeaveMethod))
            {
                this.OnMouseLeaveObject.SendMessage(this.OnMouseLeaveMethod, this.gameObject);
            }
        }
        // Armed is not cleared here. A press that is still held and active therefore restarts its
        // initial delay instead of stopping the repeat.
        if (this.RepeatingButton)
        {
            this.repeatingStartCounter = 0.0f;
            this.repeatingPeriodCounter = 0.0f;
        }
        // The base version forwards the leave to the parent only when the cursor is outside the
        // parent's global rectangle.
        base.MouseLeave(cursor);
    }

    public override void MouseDown(AgeMouseEventData mouseEventData)
    {
        if (this.ReactOnMouseDown)
        {
            this.HandleMouseUpOrDown(mouseEventData);
        }
        
        // Only the left button arms the button; right and middle presses never change Armed.
        if (mouseEventData.MouseButtonIndex == 0)
        {
            this.Armed = true;
            this.NotifyChange(this.interactionState);
        }
        base.MouseDown(mouseEventData);
    }

    private void HandleMouseUpOrDown(AgeMouseEventData mouseEventData)
    {
        if (mouseEventData.MouseButtonIndex == 0)
        {
            DateTime timeNow = DateTime.Now;
            // Example with the default 0.3 s delay: a click at 10.00 s sends activate, and a click
            // at 10.25 s gives 0.25 < 0.3, so it sends the double-click message. The first click
            // of the pair has already sent activate.
            TimeSpan deltaTime = timeNow - this.timeSinceLastClick;
            float deltaSeconds = (float)deltaTime.TotalSeconds;

            // If double-click is not fully configured, fast second clicks fall through to activate
            // and still update the timestamp.
            if (this.UseDoubleClick && (null != this.OnDoubleClickObject) && !string.IsNullOrEmpty(this.OnDoubleClickMethod) && (deltaSeconds < this.DoubleClickDelay))
            {
                this.OnDoubleClickObject.SendMessage(this.OnDoubleClickMethod, this.gameObject);
                // Resetting the timestamp here means a third quick click is a single activate, not
                // a second double click.
                this.timeSinceLastClick = DateTime.MinValue;
            }
            else
            {
                if (this.UseLeftClick && (null != this.OnActivateObject) && !string.IsNullOrEmpty(this.OnActivateMethod))
                {
                    this.OnActivateObject.SendMessage(this.OnActivateMethod, this.gameObject);
                }
                this.timeSinceLastClick = timeNow;
            }
        }
        else if (mouseEventData.MouseButtonIndex == 1)
        {
            if (this.UseRightClick && (null != this.OnRightClickObject) && !string.IsNullOrEmpty(this.OnRightClickMethod))
            {
                this.OnRightClickObject.SendMessage(this.OnRightClickMethod, this.gameObject);
            }
        }
        else if (mouseEventData.MouseButtonIndex == 2)
        {
            if (this.UseMiddleClick && (null != this.OnMiddleClickObject) && !string.IsNullOrEmpty(this.OnMiddleClickMethod))
            {
                this.OnMiddleClickObject.SendMessage(this.OnMiddleClickMethod, this.gameObject);
            }
        }
    }

    public override void MouseUp(AgeMouseEventData mouseEventData)
    {
        if (this.RepeatingButton)
        {
            this.repeatingStartCounter = 0.0f;
            this.repeatingPeriodCounter = 0.0f;
        }
        
        // With ReactOnMouseDown set, MouseDown has already dispatched, so this call only resets
        // the counters and disarms.
        if (!this.ReactOnMouseDown)
        {
            if (mouseEventData.MouseButtonIndex == 0)
            {
                // A left click needs both flags, meaning the press started on this button and the
                // release happens over it. Other buttons only need Hovered.
                if (this.Hovered && this.Armed)
                {
                    HandleMouseUpOrDown(mouseEventData);
                }
            }
            else
            {
                if (this.Hovered)
                {
                    HandleMouseUpOrDown(mouseEventData);
                }
            }
        }

        // Disarming comes after dispatch because the check above needs Armed still true.
        if (mouseEventData.MouseButtonIndex == 0)
        {
            this.Armed = false;
            this.NotifyChange(this.interactionState);
        }
        base.MouseUp(mouseEventData);
    }

    /// <summary>
    /// Reached once through Init. It sends modifiers a neutral state, and the MinValue timestamp
    /// rules out a double click right after the reset.
    /// </summary>
    public override void OnResetInteraction()
    {
        this.Hovered = false;
        this.Armed = false;
        
        this.timeSinceLastClick = DateTime.MinValue;
        this.NotifyChange(this.interactionState);


    }

    public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
    {
			// In edit mode this pushes the current state on every editor render so modifiers can
			// show it. NotifyChange then walks the Unity child transforms directly.
			if (!Application.isPlaying)
	            this.NotifyChange(this.interactionState);
    }

    public override void UpdateFocused()
    {
        base.UpdateFocused();

        // Repeating runs only when all three hold: this is AgeManager's active control, the left
        // press has armed it, and RepeatingButton is set.
        if (this == AgeManager.Instance.ActiveControl && this.Armed && this.RepeatingButton)
        {
            // Example with the defaults (1 s delay, 0.1 s period): the start counter climbs to at
            // least 1 s, then the period counter to at least 0.1 s. The next call fires and zeroes
            // the period counter, so repeats come about every 0.1 s plus one frame.
            if (this.repeatingStartCounter < this.RepeatingStartDelay)
            {
                this.repeatingStartCounter += Time.deltaTime;
            }
            else if (this.repeatingPeriodCounter < this.RepeatingPeriod)
            {
                this.repeatingPeriodCounter += Time.deltaTime;
            }
            else
            {
                // Unity's raw button state is read here. The order gives the left button priority
                // when several are held.
                if (Input.GetMouseButton(0) && this.UseLeftClick && (null != this.OnActivateObject) && !string.IsNullOrEmpty(this.OnActivateMethod))
                {
                    this.OnActivateObject.SendMessage(this.OnActivateMethod, this.gameObject);
                }
                else if (Input.GetMouseButton(1) && this.UseRightClick && (null != this.OnRightClickObject) && !string.IsNullOrEmpty(this.OnRightClickMethod))
                {
                    this.OnRightClickObject.SendMessage(this.OnRightClickMethod, this.gameObject);
                }
                else if (Input.GetMouseButton(2) && this.UseMiddleClick && (null != this.OnMiddleClickObject) && !string.IsNullOrEmpty(this.OnMiddleClickMethod))
                {
                    this.OnMiddleClickObject.SendMessage(this.OnMiddleClickMethod, this.gameObject);
                }

                // The period counter is reset even when no message was sent, so the cycle
                // continues while the button stays armed.
                this.repeatingPeriodCounter = 0.0f;
            }

        }
    }


    #endregion

    #region private



    /// <summary>
    /// Unity's SendMessage can invoke private methods by name, so other objects can set
    /// OnActivateData this way.
    /// </summary>
    private void OnApplyActivateData(string callbackData)
    {
        OnActivateData = callbackData;
    }

    #endregion
}
