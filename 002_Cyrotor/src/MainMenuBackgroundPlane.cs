using System.Collections;
using UnityEngine;
using Application = UnityEngine.Application;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.View;
using Diagnostics = Cyrotor.Diagnostics;

[ExecuteInEditMode()]
public class MainMenuBackgroundPlane : Cyrotor.Unity.Framework.Behaviour
{
	public void Update()
	{
		// In the editor the bounds are re-read every frame so mesh edits show at once. In play
		// mode nothing is fitted until Start has found both the camera and the mesh.
		if (!Application.isPlaying)
		{
			MeshFilter meshFilter = base.transform.GetComponent<MeshFilter>();
			this.meshBox = meshFilter.sharedMesh.bounds;
		}
		else if (!this.loaded)
		{
			return;
		}
		if (this.mainCamera == null)
		{
			return;
		}
		float num = (float)Screen.width;
		float num2 = (float)Screen.height;
		Ray ray = this.mainCamera.ScreenPointToRay(new Vector3(num * 0.5f, num2 * 0.5f, 1f));
		Ray ray2 = this.mainCamera.ScreenPointToRay(new Vector3(0f, num2 * 0.5f, 1f));
		Ray ray3 = this.mainCamera.ScreenPointToRay(new Vector3(num * 0.5f, 0f, 1f));
		// These dot products are the cosines of the angles between the centre ray and the edge
		// rays. Dividing cameraZ by them gives the length an edge ray needs to reach the plane at
		// depth cameraZ. Example: a 30° half-angle gives cos ≈ 0.866, so cameraZ 10 becomes about
		// 11.55.
		float num3 = Vector3.Dot(ray.direction, ray2.direction);
		float num4 = Vector3.Dot(ray.direction, ray3.direction);
		Vector3 vector = this.mainCamera.transform.position + ray.direction * this.cameraZ;
		Vector3 vector2 = this.mainCamera.transform.position + ray2.direction * this.cameraZ / num3;
		Vector3 vector3 = this.mainCamera.transform.position + ray3.direction * this.cameraZ / num4;
		base.transform.rotation = this.mainCamera.transform.rotation;
		base.transform.position = vector;
		// Half the view width at that depth, divided by the mesh's half-extent, makes the plane
		// exactly cover the screen.
		float x = (vector2 - vector).magnitude / this.meshBox.extents.x;
		float y = (vector3 - vector).magnitude / this.meshBox.extents.y;
		base.transform.localScale = new Vector3(x, y, 1f);
	}

	/// <summary>
	/// Waits one frame at a time for the camera hook service. The warning interval doubles, so
	/// warnings come at 100, 200, 400, 800… iterations.
	/// </summary>
	protected override IEnumerator Start()
	{
		int warningCounter = 0;
		int warnLoopWarning = 100;
		if (this.mainCamera == null)
		{
			CameraPreRenderHookHandler cameraPreRenderHookHandler;
			warningCounter = 0;
			while (true)
			{
				cameraPreRenderHookHandler = global::Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
				if (cameraPreRenderHookHandler != null)
				{
					break;
				}
				warningCounter++;
				if (warningCounter % warnLoopWarning == 0)
				{
					warnLoopWarning *= 2;
					Diagnostics.LogWarning("Still waiting service {0} for {1} iterations.", new object[]
					{
						typeof(CameraPreRenderHookHandler).ToString(),
						warningCounter
					});
				}
				yield return null;
			}
			this.mainCamera = cameraPreRenderHookHandler.WorldCamera;
		}
		MeshFilter meshFilter = base.transform.GetComponent<MeshFilter>();
		if (meshFilter != null)
		{
			this.meshBox = meshFilter.sharedMesh.bounds;
			this.loaded = true;
		}
		else
		{
			Diagnostics.LogError("In {0} component {1} should be present.", new object[]
			{
				base.name,
				typeof(MeshFilter).ToString()
			});
		}
		yield break;
	}

	[SerializeField]
	private float cameraZ;

	[SerializeField]
	private Camera mainCamera;

	[SerializeField]
	[HideInInspector]
	private int rendererContextIndex = 2;

	private Bounds meshBox;

	private bool loaded;
}
