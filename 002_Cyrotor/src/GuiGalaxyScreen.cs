/*
 * Screen whose camera is the world camera of the CameraPreRenderHookHandler service for
 * RendererContextIndex, and which sets GuiTechnique.DirtyMatrix every frame while DynamicScreen is
 * true.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiGalaxyScreen : AgeScreen
{
	public int RendererContextIndex;

	public bool DynamicScreen = true;

	private UnityEngine.Camera camera;

	public override IAgeCamera Camera
	{
		get
		{
			// The lookup repeats on each read until the service exists; the setter below only logs
			// an error.
			if (this.camera == null)
			{
				CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.RendererContextIndex);
				if (cameraPreRenderHookHandler != null)
				{
					this.camera = cameraPreRenderHookHandler.WorldCamera;
					base.Camera = new AgeUnityCameraWrapper(this.camera);
				}
			}
			return base.Camera;
		}
		set
		{
			Gui.LogError("GuiGalaxyScreen use Galaxy's camera and can not be set");
		}
	}

	protected virtual void Update()
	{
		if (this.DynamicScreen)
		{
			GuiTechnique.DirtyMatrix = true;
		}
	}
}
