using UnityEngine;

// Copies the rotation when enabled, then restores it in the Update loop.
[ExecuteInEditMode]
public class LockRotation : MonoBehaviour
{
	private Quaternion startRotation;

	protected void OnEnable()
	{
		this.startRotation = this.gameObject.transform.rotation;
	}

	/// <summary>
	/// Also runs in edit mode, so the rotation stays pinned while editing.
	/// </summary>
	protected void Update()
	{
		this.gameObject.transform.rotation = this.startRotation;
	}
}
