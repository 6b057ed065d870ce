/*
 * After the base wheel handling, records the increment (readable through Increment) and sends
 * OnWheelMethod to OnWheelObject, passing this game object.
 */
using UnityEngine;

public class AgeControlWheelArea : AgeControl
{
	public GameObject OnWheelObject;
	public string OnWheelMethod;
	
	private float lastIncrement;	
	
	public float Increment
	{
		get { return lastIncrement; }
	}
	
	public override void MouseWheel(float increment)
	{
		base.MouseWheel(increment);
		
		if (OnWheelMethod != null && !string.IsNullOrEmpty(OnWheelMethod))
		{
			lastIncrement = increment;
			OnWheelObject.SendMessage(OnWheelMethod, gameObject);
		}
	}
}
