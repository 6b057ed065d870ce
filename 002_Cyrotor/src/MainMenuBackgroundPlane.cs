/*
 * Keeps a mesh plane turned to the camera at distance cameraZ along the view centre, scaled so it
 * just fills the screen. Start is a coroutine. If no camera was assigned, it polls the render hook
 * service each frame for one, then reads the mesh bounds and sets loaded. In play mode, Update
 * does nothing until loaded is set. In the editor it rereads the bounds every frame and places the
 * plane the same way.
 */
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
		// The three rays go through the screen centre, the middle of the left edge and the middle
		// of the bottom edge.
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		Ray centerRay = this.mainCamera.ScreenPointToRay(new Vector3(screenWidth * 0.5f, screenHeight * 0.5f, 1f));
		Ray leftEdgeRay = this.mainCamera.ScreenPointToRay(new Vector3(0f, screenHeight * 0.5f, 1f));
		Ray bottomEdgeRay = this.mainCamera.ScreenPointToRay(new Vector3(screenWidth * 0.5f, 0f, 1f));
		// Ray directions are unit vectors, so each dot product is the cosine of the angle between
		// the centre ray and that edge ray.
		float leftCosine = Vector3.Dot(centerRay.direction, leftEdgeRay.direction);
		float bottomCosine = Vector3.Dot(centerRay.direction, bottomEdgeRay.direction);
		Vector3 planeCenter = this.mainCamera.transform.position + centerRay.direction * this.cameraZ;
		// Dividing by the cosine lengthens an edge ray until it reaches the plane that sits
		// cameraZ along the centre ray. Example: cameraZ 10 and a 30° angle give a ray length of
		// about 11.55, which lands 10·tan30 ≈ 5.77 from the plane centre.
		Vector3 leftEdgePoint = this.mainCamera.transform.position + leftEdgeRay.direction * this.cameraZ / leftCosine;
		Vector3 bottomEdgePoint = this.mainCamera.transform.position + bottomEdgeRay.direction * this.cameraZ / bottomCosine;
		base.transform.rotation = this.mainCamera.transform.rotation;
		base.transform.position = planeCenter;
		// Scale is the visible half-width over the mesh's half-extent. With a half-width of 5.77
		// and extents.x of 5, scaleX is about 1.15, so the mesh's x edges meet the screen edges.
		float scaleX = (leftEdgePoint - planeCenter).magnitude / this.meshBox.extents.x;
		float scaleY = (bottomEdgePoint - planeCenter).magnitude / this.meshBox.extents.y;
		base.transform.localScale = new Vector3(scaleX, scaleY, 1f);
	}

	protected override IEnumerator Start()
	{
		int warningCounter = 0;
		// The warning threshold doubles after each log, so warnings appear at 100, 200, 400, 800 …
		// frames of waiting.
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
		// Without a MeshFilter, loaded stays false and Update never positions the plane in play
		// mode.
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
