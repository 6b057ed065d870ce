/*
 * Clickable on/off control. A left click flips State, passes interactionState to NotifyChange and
 * sends OnSwitchMethod to OnSwitchObject. Right and middle clicks send their own method names to
 * that same object. When UseDoubleClick is set, a second left click within DoubleClickDelay
 * seconds sends the double-click message instead of switching. ReactOnMouseUp and
 * WindowsExplorerLike choose whether press or release handles the click.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class AgeControlToggle : AgeControl {

    public GameObject OnSwitchObject;
    public string OnSwitchMethod = string.Empty;
    public string OnRightClickMethod = string.Empty;
    public string OnMiddleClickMethod = string.Empty;
    public string OnSwitchData = string.Empty;
    public object OnSwitchDataObject;

    public bool UseDoubleClick;
    public GameObject OnDoubleClickObject;
    public string OnDoubleClickMethod = string.Empty;
    public string OnDoubleClickData = string.Empty;
    public object OnDoubleClickDataObject;

    /// <summary>
    /// Seconds allowed between two left clicks for them to count as a double click.
    /// </summary>
    public float DoubleClickDelay = 0.3f;

    public GameObject OnMouseEnterObject;
    public string OnMouseEnterMethod = string.Empty;
    public GameObject OnMouseLeaveObject;
    public string OnMouseLeaveMethod = string.Empty;
	
	/// <summary>
	/// When set, the click is handled on release, and only if the pointer is still over the
	/// control.
	/// </summary>
	public bool ReactOnMouseUp;
	/// <summary>
	/// Overrides ReactOnMouseUp. An off toggle switches on at press, and an on toggle switches off
	/// at release. ignoreNextMouseUp keeps the release of that same press from switching it
	/// straight back.
	/// </summary>
	public bool WindowsExplorerLike;

    private DateTime timeSinceLastClick = DateTime.MinValue;
	private bool ignoreNextMouseUp;

    [SerializeField]
    private bool state;
    private AgeControlInteractionState interactionState;

    public bool Visible {
        get {
            return AgeTransform.Visible;
        }
        set {
            AgeTransform.Visible = value;
        }
    }

    public bool Enable {
        get {
            return AgeTransform.Enable;
        }
        set {
            AgeTransform.Enable = value;
        }
    }

    /// <summary>
    /// Keeps interactionState.On in step with the stored value and notifies only when the value
    /// actually changes.
    /// </summary>
    public bool State {
        get {
            return this.state;
        }
        set {
            if (this.state != value) {
                this.state = value;
                this.interactionState.On = value;
                this.NotifyChange(this.interactionState);
            }
        }
    }

    public bool Hovered {
        get {
            return this.interactionState.Hover;
        }
        private set {
            if (this.interactionState.Hover != value) {
                this.interactionState.Hover = value;
            }
        }
    }

    /// <summary>
    /// Copies the serialized state into interactionState once, before base initialization.
    /// </summary>
    public override void Init() {
        if (this.initialized == false) {
            this.interactionState.On = State;            
        
	        base.Init();
	    }
    }
	
	public override void MouseEnter(Vector2 cursor) {
		if (this.Hovered == false) {
			this.Hovered = true;
            this.NotifyChange(this.interactionState);

            if (OnMouseEnterObject && !string.IsNullOrEmpty(OnMouseEnterMethod)) {
                OnMouseEnterObject.SendMessage(OnMouseEnterMethod, gameObject, SendMessageOptions.RequireReceiver);
            }
        }

		base.MouseEnter(cursor);
	}
	
	public override void MouseLeave(Vector2 cursor) {
		if (this.Hovered == true) {
			this.Hovered = false;
            this.NotifyChange(this.interactionState);

            if (OnMouseLeaveObject && !string.IsNullOrEmpty(OnMouseLeaveMethod)) {
                OnMouseLeaveObject.SendMessage(OnMouseLeaveMethod, gameObject, SendMessageOptions.RequireReceiver);
            }
        }

		base.MouseLeave(cursor);
	}

	public override void MouseDown(AgeMouseEventData mouseEventData) {
		if (WindowsExplorerLike) {
			if (State == false) {
				ignoreNextMouseUp = true;
				this.HandleMouseUpOrDown(mouseEventData);
			}
		} else if (!ReactOnMouseUp) {
			HandleMouseUpOrDown(mouseEventData);
		}
		base.MouseDown(mouseEventData);
	}

	public override void MouseUp(AgeMouseEventData mouseEventData) {
		if (WindowsExplorerLike) {
			if (State && !ignoreNextMouseUp) {
				this.HandleMouseUpOrDown(mouseEventData);
			}
			ignoreNextMouseUp = false;
		} else if (ReactOnMouseUp && Hovered) {
			HandleMouseUpOrDown(mouseEventData);
        }
		base.MouseUp(mouseEventData);
	}

    /// <summary>
    /// Outside play mode this only pushes the current interaction state, so the editor shows the
    /// serialized State.
    /// </summary>
    public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias) {
        if (Application.isPlaying == false) {
            NotifyChange(this.interactionState);
        }
    }

    public override void OnResetInteraction() {
		this.Hovered = false;
        this.timeSinceLastClick = DateTime.MinValue;   
        this.NotifyChange(this.interactionState);
    }

	private void HandleMouseUpOrDown(AgeMouseEventData mouseEventData) {
        switch (mouseEventData.MouseButtonIndex) {
            case 0:
                DateTime now = DateTime.Now;
                TimeSpan elapsed = now - this.timeSinceLastClick;
                // Sums only the Minutes, Seconds and Milliseconds components, so a gap of 1 min
                // 2.5 s gives 62.5.
                float time = elapsed.Minutes * 60 + elapsed.Seconds + elapsed.Milliseconds * 0.001f;
                if (this.UseDoubleClick == true && this.OnDoubleClickObject != null && string.IsNullOrEmpty(this.OnDoubleClickMethod) == false && time < this.DoubleClickDelay) {
                    this.OnDoubleClickObject.SendMessage(this.OnDoubleClickMethod, this.gameObject, SendMessageOptions.RequireReceiver);
                    // Resetting the last-click time keeps a third quick click from counting as
                    // another double click.
                    this.timeSinceLastClick = DateTime.MinValue; 
                } else {
                    this.State = !this.State;

                    if (OnSwitchObject && !string.IsNullOrEmpty(OnSwitchMethod)) {
                        OnSwitchObject.SendMessage(OnSwitchMethod, gameObject, SendMessageOptions.RequireReceiver);
                    }

                    this.timeSinceLastClick = now;

                    this.NotifyChange(this.interactionState);
                    
                }
                break;

            case 1:
                if (OnSwitchObject && !string.IsNullOrEmpty(OnRightClickMethod)) {
                    OnSwitchObject.SendMessage(OnRightClickMethod, gameObject, SendMessageOptions.RequireReceiver);
                }
                break;

            case 2:
                if (OnSwitchObject && !string.IsNullOrEmpty(OnMiddleClickMethod)) {
                    OnSwitchObject.SendMessage(OnMiddleClickMethod, gameObject, SendMessageOptions.RequireReceiver);
                }
                break;
        }
    }
}
