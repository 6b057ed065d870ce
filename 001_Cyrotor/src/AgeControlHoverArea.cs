using UnityEngine;

// -- AgeControlHoverArea ---------------------
/// <summary>
/// AgeControlHoverArea is an AgeControl which simplify the process of detecting when the mouse Hovers an area.
/// It doesn't trigger when the mouse is down, meaning that anything but the mouse cursor is "covering" the area.
/// </summary>
[ExecuteInEditMode]
public class AgeControlHoverArea : AgeControl 
{		
	// ----------------------------------------------------------------
	// Members
	// ----------------------------------------------------------------
	public string OnMouseEnterMethod = string.Empty;	
	public GameObject OnMouseEnterObject;
	public string OnMouseEnterData = string.Empty;	// If set, this "string" is sent along with the notification.
	public object OnMouseEnterDataObject;			// If set, this object is sent along with the notification.
	public string OnMouseLeaveMethod = string.Empty;	
	public GameObject OnMouseLeaveObject;
	public string OnMouseLeaveData = string.Empty;	// If set, this "string" is sent along with the notification.
	public object OnMouseLeaveDataObject;			// If set, this object is sent along with the notification.
	private AgeControl.AgeControlInteractionState interactionState;
	//
	Rect oldPosition;
	// ----------------------------------------------------------------
	// Properties
	// ----------------------------------------------------------------
	public bool Hovered
	{
		get { return interactionState.Hover; }
		
		private set
		{
			if (interactionState.Hover != value) 
			{ 
				interactionState.Hover = value;
			}
		}
	}
	// ----------------------------------------------------------------
	// Methodes
	// ----------------------------------------------------------------
	public override void MouseEnter(Vector2 cursor)
	{
		if (!Hovered)
		{
			Hovered = true;			
			NotifyChange(interactionState);			
			// Unlike the drag area, there is no Use flag here. A bound object and a method name
			// are enough to send the notification.
			if (OnMouseEnterObject && !string.IsNullOrEmpty(OnMouseEnterMethod))
			{						
				OnMouseEnterObject.SendMessage(OnMouseEnterMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
		// The base class is called after this control's own state change and notification.
		base.MouseEnter(cursor);
	}
	//
	public override void MouseLeave(Vector2 cursor)
	{
		if (Hovered)
		{
			Hovered = false;		
			NotifyChange(interactionState);
			if (OnMouseLeaveObject && !string.IsNullOrEmpty(OnMouseLeaveMethod))
			{						
				OnMouseLeaveObject.SendMessage(OnMouseLeaveMethod, gameObject, SendMessageOptions.RequireReceiver);
			}
		}
		base.MouseLeave(cursor);
	}
	//
	public override void EditorRender(AgeRenderInfo renderInfo, float alpha, float z, float zBias)
	{
		if (!Application.isPlaying)
		{
			NotifyChange(interactionState);
		}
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
	public override void OnResetInteraction()
	{
		Hovered = false;
		// On is never set in this class. It is still cleared here so listeners receive a fully
		// reset state.
		interactionState.On = false;
		NotifyChange(interactionState);
	}
};
