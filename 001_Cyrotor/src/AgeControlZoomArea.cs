using UnityEngine;

/// <summary>
/// The AgeControlZoomArea is helper that allows to easily specify what happens when 
/// the mouse wheel is scrolled up or down.
/// 
/// Use it as you would with an AgePrimitiveButton. You can call a method 
/// respectively on zoom in or zoom out.
/// </summary>
[ExecuteInEditMode] // makes debugging components in editor mode
public class AgeControlZoomArea : AgeControl
{
	// Class members
	/// <summary>
    /// Object handling zoom in events.
    /// </summary>
	public GameObject OnZoomInObject;
	
	/// <summary>
    /// Method called when a zoom in event occurs.
    /// </summary>
	public string OnZoomInMethod = string.Empty;
	
	/// <summary>
	/// OBSOLETE DO NOT USE !
	/// </summary>
	public object OnZoomInDataObject;
	/// <summary>
	/// OBSOLETE DO NOT USE !
	/// </summary>
	public string OnZoomInData = string.Empty;
	
	/// <summary>
    /// Object handling zoom out events.
    /// </summary>
	public GameObject OnZoomOutObject;
	
	/// <summary>
	/// Method called when a zoom out event occurs.
	/// </summary>	
	public string OnZoomOutMethod = string.Empty;
	
	/// <summary>
	/// OBSOLETE DO NOT USE !
	/// </summary>
	public object OnZoomOutDataObject;
	/// <summary>
	/// OBSOLETE DO NOT USE !
	/// </summary>
	public string OnZoomOutData = string.Empty;

	[SerializeField]
	private float incrementTrigger = 0.1f;

	// Properties
	/// <summary>
	/// The zoom threshold. Only values above (for zoom in) or under (for zoom out)
	/// the increment trigger value will result in a call to the respective methods.
	/// </summary>
	/// <value>The increment trigger value.</value>
	public float IncrementTrigger
	{
		get { return incrementTrigger; }
		set { incrementTrigger = value; }
	}
	
	public override void MouseWheel(float increment)
	{
		// A zero increment takes this branch and fires zoom in only when IncrementTrigger is zero
		// or less.
		if (increment >= 0.0f)
		{
			if (increment >= IncrementTrigger)
			{
				// The GameObject truth test is also false for a destroyed object, so a deleted
				// target is skipped.
				if (OnZoomInObject && !string.IsNullOrEmpty(OnZoomInMethod))
				{
					OnZoomInObject.SendMessage(OnZoomInMethod, gameObject);	
				}
			}
		}
		else
		{
			// Negated so one positive trigger covers both directions: with the default 0.1, -0.05
			// does nothing and -0.1 zooms out.
			if (increment <= -IncrementTrigger)
			{
				if (OnZoomOutObject && !string.IsNullOrEmpty(OnZoomOutMethod))
				{
					OnZoomOutObject.SendMessage(OnZoomOutMethod, gameObject);	
				}	
			}
		}
	}	
}
