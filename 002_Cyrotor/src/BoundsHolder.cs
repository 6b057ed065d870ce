/*
 * Holds a Bounds value and, when the object is selected, draws it as a wire box in the Scene view,
 * in the object's local space.
 */
using UnityEngine;

public class BoundsHolder : MonoBehaviour
{
	public Bounds Bounds;

	public void OnDrawGizmosSelected()
	{
		Camera renderingCamera = Camera.current;
		if (renderingCamera.name != "SceneCamera")
		{
			return;
		}
		Gizmos.color = new Color(0f, 0.5f, 1f, 1f);
		// Using the local-to-world matrix makes the box follow the object's position, rotation and
		// scale.
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.DrawWireCube(this.Bounds.center, this.Bounds.size);
	}
}
