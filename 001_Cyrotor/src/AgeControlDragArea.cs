using UnityEngine;

// -- AgeControlDragArea ---------------------
/// <summary>
/// AgeControlDragArea is an AgeControl which simplify the process of dragging things with precisions.
//  It monitors the mouse drag interaction with the object and recompute various event for its owner.
/// One behaviours is mandatory : dragging the entire object.
/// </summary>
[ExecuteInEditMode]
public class AgeControlDragArea : AgeControl 
{		
	// ----------------------------------------------------------------
	// Members
	// ----------------------------------------------------------------
	public float DragThreshold = 3.0f;
	/// <summary>
	/// While a drag is in progress, the control moves itself by each drag offset.
	/// </summary>
	public bool  AutoMove = true;
	public bool UseDragStarted = false;
	public string OnDragStartedMethod = string.Empty;	
	public GameObject OnDragStartedObject;
	public string OnDragStartedData = string.Empty;	// If set, this "string" is sent along with the notification.
	public object OnDragStartedDataObject;			// If set, this object is sent along with the notification.
	public bool UseDragMoved = false;
	public string OnDragMovedMethod = string.Empty;	
	public GameObject OnDragMovedObject;
	public string OnDragMovedData = string.Empty;	// If set, this "string" is sent along with the notification.
	public object OnDragMovedDataObject;			// If set, this object is sent along with the notification.
	public bool UseDragCompleted = false;
	public string OnDragCompletedMethod = string.Empty;	
	public GameObject OnDragCompletedObject;
	public string OnDragCompletedData = string.Empty;	// If set, this "string" is sent along with the notification.
	public object OnDragCompletedDataObject;			// If set, this object is sent along with the notification.
	public bool UseMouseEnter = false;
	public string OnMouseEnterMethod = string.Empty;	
	public GameObject OnMouseEnterObject;
	public string OnMouseEnterData = string.Empty;	// If set, this "string" is sent along with the notification.
	public object OnMouseEnterDataObject;			// If set, this object is sent along with the notification.
	public bool UseMouseLeave = false;
	public string OnMouseLeaveMethod = string.Empty;	
	public GameObject OnMouseLeaveObject;
	public string OnMouseLeaveData = string.Empty;	// If set, this "string" is sent along with the notification.
	public object OnMouseLeaveDataObject;			// If set, this object is sent along with the notification.
	/// <summary>
	/// Hover and On (armed) are sent together to listeners through NotifyChange.
	/// </summary>
	protected AgeControl.AgeControlInteractionState interactionState;
	//
	bool dragging = false;
	//
	Vector2 distanceSinceArming = Vector2.zero;
	//
	Rect oldPosition;
	// ----------------------------------------------------------------
	// Properties
	// ----------------------------------------------------------------
	public bool Hovered
	{
		get { return interactionState.Hover; }
		
		protected set
		{
			if (interactionState.Hover != value) 
			{ 
				interactionState.Hover = value;
			}
		}
	}
	//
	public bool Armed
	{
		get { return interactionState.On; }
		private set
		{
			if (interactionState.On != value) 
			{
				interactionState.On = value;
				// Cleared on every change of the armed state, so the threshold is measured from
				// the press that armed the control.
				distanceSinceArming = Vector2.zero;
			}
		}
	}		
	//
	public bool Dragging
	{
		get { return dragging; }
		private set
		{
			if (dragging != value) 
			{
				dragging = value;
				// Drag notifications fire only while armed. MouseUp clears Dragging before Armed,
				// so it sends the completed notification. CancelDrag and OnResetInteraction clear
				// Armed first, so ending a drag through them sends none.
				if (dragging && Armed)
				{
					if (UseDragStarted && OnDragStartedObject != null && !string.IsNullOrEmpty(OnDragStartedMethod))
					{						
						OnDragStartedObject.SendMessage(OnDragStartedMethod, gameObject, SendMessageOptions.RequireReceiver);
					}
				}
				else if (!dragging && Armed)
				{
					if (UseDragCompleted && OnDragCompletedObject != null && !string.IsNullOrEmpty(OnDragCompletedMethod))
					{						
						OnDragCompletedObject.SendMessage(OnDragCompletedMethod, gameObject, SendMessageOptions.RequireReceiver);
					}
				}
			}
		}
	}		
	// ----------------------------------------------------------------
	// Methodes
	// ----------------------------------------------------------------
	public override void MouseDown(AgeMouseEventData mouseEventData) 
	{ 
		base.MouseDown(mouseEventData);
		// Only the left button arms, and only when the press lands while hovered.
		if (mouseEventData.MouseButtonIndex == 0)
		{
			if (Hovered)
			{
				Armed = true;				
				NotifyChange(interactionState);
			}
		}
	}
	//
	public override void MouseUp(AgeMouseEventData mouseEventData) 
	{ 
		if (mouseEventData.MouseButtonIndex == 0)
		{
			if (Armed && Dragging)
			{
				Dragging = false;
			}
			Armed = false;
			NotifyChange(interactionState);
		}
	}
	//
	public override void MouseDrag(Vector2 offset) 
	{ 
		// Offsets add up as a vector, so moving back and forth cancels out. Example: with a
		// threshold of 3, moves of (2,0) then (2,0) give a length of 4 and start the drag on the
		// second move.
		if (Armed && !Dragging)
		{
			distanceSinceArming += offset;
			if (distanceSinceArming.magnitude > DragThreshold)
			{				
				Dragging = true;
			}
		}
		// The move that crosses the threshold is itself reported and applied.
		if (Dragging)
		{
			if (UseDragMoved && OnDragMovedObject != null && !string.IsNullOrEmpty(OnDragMovedMethod))
			{						
				OnDragMovedObject.SendMessage(OnDragMovedMethod, offset, SendMessageOptions.RequireReceiver);
			}
			if (AutoMove)
			{
				// An anchored control attached to the left or right edge only moves vertically.
				// One attached to the top or bottom only moves horizontally. Left and right are
				// checked first.
				if (AgeTransform.Anchored)
				{
					if (AgeTransform.AttachLeft || AgeTransform.AttachRight)
					{
						offset.x = 0.0f;
					}
					else if (AgeTransform.AttachTop || AgeTransform.AttachBottom)
					{
						offset.y = 0.0f;
					}
				}
				AgeTransform.X		+= offset.x;
				AgeTransform.Y		+= offset.y;
			}
		}
	}
	//
	public override void MouseEnter(Vector2 cursor)
	{
		if (!Hovered)
		{
			Hovered = true;			
			NotifyChange(interactionState);			
			if (UseMouseEnter && OnMouseEnterObject != null && !string.IsNullOrEmpty(OnMouseEnterMethod))
			{						
				OnMouseEnterObject.SendMessage(OnMouseEnterMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
		base.MouseEnter(cursor);
	}
	//
	public override void MouseLeave(Vector2 cursor)
	{
		if (Hovered)
		{
			Hovered = false;		
			NotifyChange(interactionState);
			if (UseMouseLeave && OnMouseLeaveObject != null && !string.IsNullOrEmpty(OnMouseLeaveMethod))
			{						
				OnMouseLeaveObject.SendMessage(OnMouseLeaveMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
		base.MouseLeave(cursor);
	}

	//
	public override void OnPositionRecomputed() 
	{ 
		base.OnPositionRecomputed(); 
	
		// The parent is told only when the rectangle has actually changed, and only while playing.
		// The stored rectangle is updated in the editor too.
		if (oldPosition != AgeTransform.Position)
		{
			if (Application.isPlaying)
			{
				AgeTransform.Parent.SendMessage("OnChildPositionRecomputed", SendMessageOptions.DontRequireReceiver);
			}
			oldPosition = AgeTransform.Position;
		}
	}
	//
	public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (!Application.isPlaying)
		{
			// Outside play mode the state is re-sent on every editor render.
			NotifyChange(interactionState);
		}
	}
	//
	public void CancelDrag()
	{
		Armed = false;
		Dragging = false;
		NotifyChange(interactionState);
	}
	//
	public override void OnResetInteraction()
	{
		Hovered = false;
		Armed = false;
		Dragging = false;
		NotifyChange(interactionState);
	}
};
