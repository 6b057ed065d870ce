/*
 * Spins its GameObject about one axis. Awake picks the X, Y or Z unit axis and can add a random
 * starting angle. Update then turns the transform by RotationSpeed degrees per second in the
 * chosen Space.
 */
using UnityEngine;

public class AxisRotation : MonoBehaviour {
	
	public enum Axis {X, Y, Z };

	public Axis RotationAxis = Axis.Y;	
	public float RotationSpeed = 3f;	
	public Space Space;		
	public bool RandomAngle = true;

	private Vector3 axis;
	
	public void InitializeRandomAngle()
	{
		transform.Rotate(axis, Random.Range(0f, 360f), Space);
	}
	
	public void InitializeRandomAxis() {
		// Each component lies in [0, 1] and the vector is not normalised. This replaces the axis
		// that Awake chose.
		axis = new Vector3 (Random.value, Random.value, Random.value);
	}
	
	public void Awake ()
	{
		switch (RotationAxis) {
		case Axis.X:
			axis = new Vector3(1,0,0);
			break;
		case Axis.Y:
			axis = new Vector3(0,1,0);
			break;
		case Axis.Z:
			axis = new Vector3(0,0,1);
			break;
		}

		if (RandomAngle) {
			InitializeRandomAngle ();
		}
	}
	
	public void Update (){
		float rotation = Time.deltaTime * RotationSpeed;

	    transform.Rotate (axis, rotation, Space);
	}
}
