/*
 * Tracks hover, armed and dragging state for a mouse area, pushes each change to the base control
 * through NotifyChange, and forwards mouse and drag events by SendMessage to GameObjects set in
 * the inspector. A left press while hovered arms the area. A drag while armed starts dragging. On
 * release the drag ends before the area disarms, so drag-completed is sent before mouse-up. Each
 * callback is sent only when its target object is set and its method name is non-empty.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlDalnoLixArea : AgeControl
{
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

	/// <summary>
	/// Setting this to true sends drag-started, and setting it to false sends drag-completed, but
	/// only while Armed is true. Dragging must therefore be cleared before Armed for the completed
	/// message to go out.
	/// </summary>
	public bool Dragging
	{
		get
		{
			return this.dragging;
		}
		private set
		{
			if (this.dragging != value)
			{
				this.dragging = value;
				if (this.dragging && this.Armed)
				{
					if (this.OnDragStartedObject && !string.IsNullOrEmpty(this.OnDragStartedMethod))
					{
						this.OnDragStartedObject.SendMessage(this.OnDragStartedMethod, base.gameObject);
					}
				}
				else if (!this.dragging && this.Armed && this.OnDragCompletedObject && !string.IsNullOrEmpty(this.OnDragCompletedMethod))
				{
					this.OnDragCompletedObject.SendMessage(this.OnDragCompletedMethod, base.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Enter and leave notify and call back only when Hovered actually changes, so repeated enter
	/// events send one message. The base handler runs either way.
	/// </summary>
	public override void MouseEnter(Vector2 cursor)
	{
		if (!this.Hovered)
		{
			this.Hovered = true;
			this.NotifyChange(this.interactionState);
			if (this.OnMouseEnterObject && !string.IsNullOrEmpty(this.OnMouseEnterMethod))
			{
				this.OnMouseEnterObject.SendMessage(this.OnMouseEnterMethod, base.gameObject);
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
			if (this.OnMouseLeaveObject && !string.IsNullOrEmpty(this.OnMouseLeaveMethod))
			{
				this.OnMouseLeaveObject.SendMessage(this.OnMouseLeaveMethod, base.gameObject);
			}
		}
		base.MouseLeave(cursor);
	}

	public override void MouseDown(AgeMouseEventData mouseEventData)
	{
		// Arming needs the left button (index 0), UseMouseDownCallback set, and the cursor over
		// the area. With UseMouseDownCallback off the area never arms, so it never drags or
		// reports mouse-up.
		if (mouseEventData.MouseButtonIndex == 0 && this.UseMouseDownCallback && this.Hovered)
		{
			this.Armed = true;
			this.NotifyChange(this.interactionState);
			if (this.OnMouseDownObject && !string.IsNullOrEmpty(this.OnMouseDownMethod))
			{
				this.OnMouseDownObject.SendMessage(this.OnMouseDownMethod, base.gameObject);
			}
		}
	}

	public override void MouseUp(AgeMouseEventData mouseEventData)
	{
		if (this.Armed && mouseEventData.MouseButtonIndex == 0)
		{
			if (this.Armed && this.Dragging)
			{
				// Dragging is cleared while the area is still armed so its setter sends
				// drag-completed. Armed is cleared last.
				this.Dragging = false;
			}
			if (this.OnMouseUpObject && !string.IsNullOrEmpty(this.OnMouseUpMethod))
			{
				this.OnMouseUpObject.SendMessage(this.OnMouseUpMethod, base.gameObject);
			}
			this.Armed = false;
			this.NotifyChange(this.interactionState);
		}
	}

	public override void MouseDrag(Vector2 offset)
	{
		// The first drag event after arming switches to dragging, which sends drag-started. Every
		// drag event while dragging then sends the offset itself, not the GameObject, to the
		// drag-moved method.
		if (this.Armed && !this.Dragging)
		{
			this.Dragging = true;
		}
		if (this.Dragging && this.OnDragMovedObject && !string.IsNullOrEmpty(this.OnDragMovedMethod))
		{
			this.OnDragMovedObject.SendMessage(this.OnDragMovedMethod, offset);
		}
	}

	public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		// Outside play mode the current state is pushed on every editor render, so the control's
		// look follows it in the editor.
		if (!Application.isPlaying)
		{
			this.NotifyChange(this.interactionState);
		}
	}

	public override void OnResetInteraction()
	{
		// Armed is lowered before Dragging here, so a reset in the middle of a drag sends no
		// drag-completed message.
		this.Hovered = false;
		this.Armed = false;
		this.Dragging = false;
		this.NotifyChange(this.interactionState);
	}

	public bool UseDragStartedCallback;

	public GameObject OnDragStartedObject;

	public string OnDragStartedMethod = string.Empty;

	public string OnDragStartedData = string.Empty;

	public object OnDragStartedDataObject;

	public bool UseDragMovedCallback;

	public GameObject OnDragMovedObject;

	public string OnDragMovedMethod = string.Empty;

	public string OnDragMovedData = string.Empty;

	public object OnDragMovedDataObject;

	public bool UseDragCompletedCallback;

	public GameObject OnDragCompletedObject;

	public string OnDragCompletedMethod = string.Empty;

	public string OnDragCompletedData = string.Empty;

	public object OnDragCompletedDataObject;

	public bool UseMouseEnterCallback;

	public GameObject OnMouseEnterObject;

	public string OnMouseEnterMethod = string.Empty;

	public string OnMouseEnterData = string.Empty;

	public object OnMouseEnterDataObject;

	public bool UseMouseLeaveCallback;

	public GameObject OnMouseLeaveObject;

	public string OnMouseLeaveMethod = string.Empty;

	public string OnMouseLeaveData = string.Empty;

	public object OnMouseLeaveDataObject;

	public bool UseMouseDownCallback;

	public GameObject OnMouseDownObject;

	public string OnMouseDownMethod = string.Empty;

	public string OnMouseDownData = string.Empty;

	public object OnMouseDownDataObject;

	public bool UseMouseUpCallback;

	public GameObject OnMouseUpObject;

	public string OnMouseUpMethod = string.Empty;

	public string OnMouseUpData = string.Empty;

	public object OnMouseUpDataObject;

	private AgeControl.AgeControlInteractionState interactionState;

	private bool dragging;
}
