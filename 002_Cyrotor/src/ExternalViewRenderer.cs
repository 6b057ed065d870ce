/*
 * Instantiates an external view prefab under this object and finds its main, background and
 * reflection cameras by the context index on each camera's pre-render hook. It then points those
 * cameras either at one shared render texture or at the back buffer. Callers use the registered
 * IExternalViewRendererService: SetViewSize or SetRenderTextureAsBackBuffer turn the view on in
 * one mode, CaptureMainCameraRender copies the rendered viewport elsewhere, and Deactivate or
 * Disable turn it off. Load must have run before the service methods that touch mainCamera, and
 * Start runs it. Unload tears everything down and clears the loaded flag so that LoadIFN can build
 * it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class ExternalViewRenderer : HxFxBehaviour, IExternalViewRendererService, IService
{
	/// <summary>
	/// A named group of component types, resolved from their names by Load and then enabled or
	/// disabled together on the world camera of the context chosen by RendererContextIndex.
	/// </summary>
	[Serializable]
	public class PostProcessSetting
	{
		public string Name = "Undefined";

		public RendererContextIndex RendererContextIndex;

		public string[] ComponentTypesNames;

		/// <summary>
		/// Filled by Load with the same length as ComponentTypesNames, so Load must run before
		/// Activate or Deactivate. An entry is null where its name was empty or could not be
		/// resolved.
		/// </summary>
		private Type[] componentTypes;

		public PostProcessSetting()
		{
		}

		public void Load()
		{
			if (Name == "Undefined" || Name == "invalid")
			{
				Diagnostics.LogError("Please choose a better name than [{0}] for the {1}", Name, GetType());
			}
			componentTypes = new Type[ComponentTypesNames.Length];
			for (int i = 0; i < ComponentTypesNames.Length; i++)
			{
				string text = ComponentTypesNames[i];
				if (text == null || text.Length <= 0)
				{
					continue;
				}
				// Type.GetType only finds assembly-qualified names or types in the calling
				// assembly and mscorlib, so a failed lookup falls back to scanning every loaded
				// assembly, and the first match wins.
				Type type = Type.GetType(text);
				if (type == null)
				{
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					foreach (Assembly assembly in assemblies)
					{
						Type foundType = assembly.GetType(text, false);
						if (foundType != null)
						{
							type = foundType;
							break;
						}
					}
				}
				if (type == null)
				{
					Diagnostics.LogError(string.Format("Unable to find component type {0}", text));
				}
				// An unresolved name is stored as null, which keeps the indices aligned with
				// ComponentTypesNames.
				componentTypes[i] = type;
			}
		}

		public void Activate()
		{
			ActivateDeactivateComponent(true);
		}

		public void Deactivate()
		{
			ActivateDeactivateComponent(false);
		}

		private void ActivateDeactivateComponent(bool enabled)
		{
			// The hook handler is looked up by the context index cast to int. If there is no
			// handler or no world camera, nothing is toggled and nothing is logged.
			CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)RendererContextIndex);
			if (!(cameraPreRenderHookHandler != null))
			{
				return;
			}
			Camera worldCamera = cameraPreRenderHookHandler.WorldCamera;
			if (worldCamera != null)
			{
				int i = 0;
				for (int typeCount = componentTypes.Length; i < typeCount; i++)
				{
					// The result is cast with as MonoBehaviour, so a component that is missing, or
					// is not a MonoBehaviour, is reported as not found rather than toggled.
					MonoBehaviour monoBehaviour = worldCamera.GetComponent(componentTypes[i]) as MonoBehaviour;
					if (monoBehaviour != null)
					{
						monoBehaviour.enabled = enabled;
					}
					else
					{
						Diagnostics.LogError(string.Format("Unable to find a component of type {0} in {1}", componentTypes[i], worldCamera.name));
					}
				}
			}
		}
	}

	public PostProcessSetting[] PostProcessSettings;

	[SerializeField]
	private GameObject externalViewPrefab;

	[SerializeField]
	private GameObject fxSystemPrefab;

	private bool serviceIsRegistered;

	private GameObject externalViewGameObject;

	/// <summary>
	/// True while the cameras draw to the screen with a target texture of null and a full-screen
	/// rect. False while they draw into mainRenderTexture.
	/// </summary>
	private bool viewUseBackBuffer;

	private RenderTexture mainRenderTexture;

	private Camera mainCamera;

	private AudioReceiver mainAudioReceiver;

	private Camera backgroundCamera;

	private Camera reflectionCamera;

	private ShipDesignRendererReflection reflectionComponent;

	private GameObject fxSystemInstance;

	private IHxFxSystem fxSystem;

	/// <summary>
	/// Begins as "invalid", a name Load warns against. The first switch therefore normally has no
	/// previous setting to deactivate.
	/// </summary>
	private string currentPostProcessSettingName = "invalid";

	/// <summary>
	/// View and texture sizes start at 128 and survive Unload, so a reload creates the texture at
	/// the last size used.
	/// </summary>
	private int viewWidth = 128;

	private int viewHeight = 128;

	private int renderTextureWidth = 128;

	private int renderTextureHeight = 128;

	private bool useReflection;

	private bool useBackground;

	private Vector3 reflectionPlanePos = Vector3.zero;

	/// <summary>
	/// Does nothing if the name is unchanged. Otherwise it deactivates every setting with the old
	/// name, then activates every setting with the new one, matching names exactly. An unknown name
	/// only turns off the current setting.
	/// </summary>
	public void SetPostProcessSetting(string postProcessSettingName)
	{
		if (!(postProcessSettingName == currentPostProcessSettingName))
		{
			for (int i = 0; i < PostProcessSettings.Length; i++)
			{
				if (PostProcessSettings[i].Name == currentPostProcessSettingName)
				{
					PostProcessSettings[i].Deactivate();
				}
			}
			currentPostProcessSettingName = postProcessSettingName;
			for (int j = 0; j < PostProcessSettings.Length; j++)
			{
				if (PostProcessSettings[j].Name == currentPostProcessSettingName)
				{
					PostProcessSettings[j].Activate();
				}
			}
		}
	}

	private void LoadPostProcessSettings()
	{
		for (int i = 0; i < PostProcessSettings.Length; i++)
		{
			PostProcessSettings[i].Load();
		}
	}

	Camera IExternalViewRendererService.MainCamera => mainCamera;

	AudioReceiver IExternalViewRendererService.MainAudioReceiver => mainAudioReceiver;

	IHxFxSystem IExternalViewRendererService.HxFxSystem => fxSystem;

	Vector3 IExternalViewRendererService.ReflectionPlanePos
	{
		get
		{
			return reflectionPlanePos;
		}
		set
		{
			// The value is stored even when there is no reflection component. It is forwarded to
			// the component only on a change made here, and Load does not push it.
			if (value != reflectionPlanePos)
			{
				reflectionPlanePos = value;
				if (reflectionComponent != null)
				{
					reflectionComponent.PlanePos = reflectionPlanePos;
				}
			}
		}
	}

	float IExternalViewRendererService.ReflectionClipPlaneOffset
	{
		get
		{
			if (reflectionComponent != null)
			{
				return reflectionComponent.ClipPlaneOffset;
			}
			return 0f;
		}
	}

	/// <summary>
	/// Switches the cameras off but keeps them and the texture, so SetViewSize can re-enable them
	/// without reloading. It also kills all live particles.
	/// </summary>
	void IExternalViewRendererService.Deactivate()
	{
		if (mainCamera != null)
		{
			mainCamera.enabled = false;
		}
		if (reflectionCamera != null)
		{
			reflectionCamera.enabled = false;
		}
		if (backgroundCamera != null)
		{
			backgroundCamera.enabled = false;
		}
		DisableSpecificComponentInFxSystemToSavePerformance(killAllParticles: true);
	}

	/// <summary>
	/// A partial unload that leaves the service registered, so a caller can rebuild the view later
	/// through LoadIFN.
	/// </summary>
	void IExternalViewRendererService.Disable()
	{
		Unload(fullUnload: false);
	}

	void IExternalViewRendererService.LoadIFN()
	{
		if (!loaded)
		{
			Load();
		}
	}

	void IExternalViewRendererService.SetViewSize(int viewWidth, int viewHeight, bool useReflection, bool useBackground)
	{
		// The texture is rebuilt only on a size change or when leaving back-buffer mode. For
		// example, going from back buffer at 128x128 to a 128x128 view still resets, because the
		// flag is true. The flag must be cleared before ResetRenderTexture so that the cameras are
		// re-targeted to the texture. ApplyCameraAspect then computes the rect from the new size.
		if (viewWidth != this.viewWidth || viewHeight != this.viewHeight || viewUseBackBuffer)
		{
			this.viewWidth = viewWidth;
			this.viewHeight = viewHeight;
			renderTextureWidth = viewWidth;
			renderTextureHeight = viewHeight;
			viewUseBackBuffer = false;
			ResetRenderTexture();
			ApplyCameraAspect();
		}
		// mainCamera is used without a null check, so the view must already be loaded.
		mainCamera.enabled = true;
		ApplyUseReflectionAndUseBackgroundStatus(useReflection, useBackground);
		EnableSpecificComponentInFxSystem();
	}

	void IExternalViewRendererService.SetFOV(float fov)
	{
		if (mainCamera != null)
		{
			mainCamera.fieldOfView = fov;
		}
		if (backgroundCamera != null)
		{
			backgroundCamera.fieldOfView = fov;
		}
		if (reflectionCamera != null)
		{
			reflectionCamera.fieldOfView = fov;
		}
	}

	void IExternalViewRendererService.SetRenderTextureAsBackBuffer(bool useReflection, bool useBackground)
	{
		// The cameras are detached first. ResetRenderTexture then sees the flag set and does not
		// re-attach them, while the now-unused texture shrinks to 128x128.
		if (!viewUseBackBuffer)
		{
			viewUseBackBuffer = true;
			ApplyRenderTextureToCameras();
			int backBufferSize = 128;
			if (viewWidth != backBufferSize || viewHeight != backBufferSize)
			{
				viewWidth = 128;
				viewHeight = 128;
				renderTextureWidth = viewWidth;
				renderTextureHeight = viewHeight;
				ResetRenderTexture();
			}
		}
		mainCamera.enabled = true;
		ApplyUseReflectionAndUseBackgroundStatus(useReflection, useBackground);
		EnableSpecificComponentInFxSystem();
	}

	/// <summary>
	/// Works only in texture mode; in back-buffer mode destRenderTexture is left untouched. The
	/// camera's viewport sub-rect of its target texture is drawn over the whole destination through
	/// resolveMat. The pixel matrix puts the origin at the top left. The previously active render
	/// texture is restored afterwards.
	/// </summary>
	void IExternalViewRendererService.CaptureMainCameraRender(RenderTexture destRenderTexture, Material resolveMat)
	{
		RenderTexture active = RenderTexture.active;
		if (!viewUseBackBuffer)
		{
			RenderTexture.active = destRenderTexture;
			GL.PushMatrix();
			GL.LoadPixelMatrix(0f, destRenderTexture.width, destRenderTexture.height, 0f);
			Rect pixels = new Rect(0f, 0f, destRenderTexture.width, destRenderTexture.height);
			Rect rect = mainCamera.rect;
			Graphics.DrawTexture(pixels, mainCamera.targetTexture, rect, 0, 0, 0, 0, resolveMat);
			GL.PopMatrix();
			RenderTexture.active = active;
		}
	}

	protected virtual void Start()
	{
		Load();
	}

	protected virtual void OnDestroy()
	{
		Unload(fullUnload: true);
		if (serviceIsRegistered)
		{
			Cyrotor.Unity.Framework.Services.RemoveService<IExternalViewRendererService>();
			serviceIsRegistered = false;
		}
	}

	protected virtual void Update()
	{
	}

	private void LoadIFN()
	{
		if (!loaded)
		{
			Load();
		}
	}

	/// <summary>
	/// Requires the prefab. Without it, this behaviour is disabled and loaded stays false.
	/// </summary>
	private void Load()
	{
		if (externalViewPrefab == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Graphics, "[{0}] In {1} externalViewPrefab is not defined.", GetType(), base.name);
			base.enabled = false;
			return;
		}
		// The instance is spawned at this object's pose and then parented to it. It is kept
		// inactive until its cameras have been targeted, and activated further down.
		externalViewGameObject = UnityEngine.Object.Instantiate(externalViewPrefab, base.transform.position, base.transform.rotation);
		if (externalViewGameObject.activeInHierarchy)
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Graphics, "In {0} ExternalViewPrefab {1}, the top game object should ne be enabled.", base.name, externalViewPrefab);
		}
		externalViewGameObject.transform.parent = base.transform;
		Camera[] cameras = externalViewGameObject.GetComponentsInChildren<Camera>(includeInactive: true);
		if (cameras == null || cameras.Length == 0)
		{
			Diagnostics.LogError(Diagnostics.Flags.Graphics, "In {0} externalViewPrefab {1}, should contains a camera objet in his hierarchy.", base.name, externalViewPrefab);
		}
		for (int i = 0; i < cameras.Length; i++)
		{
			CameraPreRenderHookHandler component = cameras[i].GetComponent<CameraPreRenderHookHandler>();
			if (!(component != null))
			{
				continue;
			}
			// Other context indices are ignored. A later camera with the same index replaces an
			// earlier one.
			switch ((RendererContextIndex)component.RendererContextIndex)
			{
			case RendererContextIndex.Battle:
				mainCamera = cameras[i];
				mainAudioReceiver = mainCamera.GetComponentInChildren<AudioReceiver>();
				break;
			case RendererContextIndex.BattleBackground:
				backgroundCamera = cameras[i];
				break;
			case RendererContextIndex.ShipDesignReflection:
				reflectionCamera = cameras[i];
				reflectionComponent = reflectionCamera.GetComponent<ShipDesignRendererReflection>();
				break;
			}
		}
		if (reflectionCamera != null)
		{
			ShipDesignRendererReflection cameraReflection = reflectionCamera.GetComponent<ShipDesignRendererReflection>();
			if (cameraReflection != null)
			{
				// The reflection camera is given the main camera as the source it reflects.
				cameraReflection.SetOriginalCamera(mainCamera);
			}
		}
		// The texture must exist before ApplyRenderTextureToCameras, because ApplyCameraAspect
		// reads its width and height.
		ResetRenderTexture();
		ApplyRenderTextureToCameras();
		LoadPostProcessSettings();
		externalViewGameObject.SetActive(value: true);
		LoadFxSystem();
		// Audio readback and the light manager stay off until SetViewSize or
		// SetRenderTextureAsBackBuffer switches them back on.
		DisableSpecificComponentInFxSystemToSavePerformance();
		// Ancillaries load in a coroutine, so Load returns, registers the service and sets loaded
		// before they finish.
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, LoadGalaxyViewTechniqueAncillary(), null);
		if (!serviceIsRegistered)
		{
			Cyrotor.Unity.Framework.Services.AddService<IExternalViewRendererService>(this);
			serviceIsRegistered = true;
		}
		loaded = true;
	}

	private void LoadFxSystem()
	{
		// fxSystemPrefab must contain an IHxFxSystem in its hierarchy, because the result of the
		// lookup is used without a check.
		fxSystemInstance = UnityEngine.Object.Instantiate(fxSystemPrefab);
		fxSystemInstance.transform.parent = base.gameObject.transform;
		fxSystem = fxSystemInstance.GetComponentInChildren<IHxFxSystem>();
		fxSystem.LoadIFN();
	}

	private void UnloadFxSystem()
	{
		if (!(fxSystemInstance != null))
		{
			return;
		}
		if (fxSystem != null)
		{
			fxSystem.Unload();
		}
		UnityEngine.Object.DestroyImmediate(fxSystemInstance);
		fxSystemInstance = null;
		fxSystem = null;
	}

	/// <summary>
	/// Particles are killed only when Deactivate asks for it. The call from Load only mutes
	/// readback and disables lights.
	/// </summary>
	private void DisableSpecificComponentInFxSystemToSavePerformance(bool killAllParticles = false)
	{
		if (fxSystem == null)
		{
			return;
		}
		HxFxSystemComponentAudioManager hxFxSystemComponent = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentAudioManager>();
		if (hxFxSystemComponent != null)
		{
			hxFxSystemComponent.DisableSoundReadback = true;
		}
		HxFxSystemComponentLightManager lightManager = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentLightManager>();
		if (lightManager != null)
		{
			lightManager.enabled = false;
		}
		if (killAllParticles)
		{
			fxSystem.KillAllParticle();
		}
	}

	private void EnableSpecificComponentInFxSystem()
	{
		// fxSystem is used without a null check, unlike in the disable path, so this requires a
		// loaded view.
		HxFxSystemComponentAudioManager hxFxSystemComponent = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentAudioManager>();
		if (hxFxSystemComponent != null)
		{
			hxFxSystemComponent.DisableSoundReadback = false;
		}
		HxFxSystemComponentLightManager lightManager = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentLightManager>();
		if (lightManager != null)
		{
			lightManager.enabled = true;
		}
	}

	private void UnloadGalaxyViewTechniqueAncillary()
	{
		// Searches children of this object, which covers both the external view instance and the
		// effects instance parented here.
		GalaxyViewTechniqueAncillary[] galaxyViewTechniqueAncillaries = GetComponentsInChildren<GalaxyViewTechniqueAncillary>();
		int ancillaryCount = ((galaxyViewTechniqueAncillaries != null) ? galaxyViewTechniqueAncillaries.Length : 0);
		for (int i = 0; i < ancillaryCount; i++)
		{
			galaxyViewTechniqueAncillaries[i].Unload();
		}
	}

	private IEnumerator LoadGalaxyViewTechniqueAncillary()
	{
		GalaxyViewTechniqueAncillary[] galaxyViewTechniqueAncillaries = GetComponentsInChildren<GalaxyViewTechniqueAncillary>();
		int galaxyViewTechniqueAncillariesCount = ((galaxyViewTechniqueAncillaries != null) ? galaxyViewTechniqueAncillaries.Length : 0);
		for (int i = 0; i < galaxyViewTechniqueAncillariesCount; i++)
		{
			DateTime timeStamp = DateTime.Now;
			int beforeLoadFrameIndex = Time.frameCount;
			// Each Load is yielded in turn, so ancillaries load one after another. If the frame
			// count did not change across the yield, wall-clock seconds are logged. Otherwise the
			// frame difference is logged; for example, 100 before and 103 after logs 3 frames.
			yield return galaxyViewTechniqueAncillaries[i].Load();
			int afterLoadFrameIndex = Time.frameCount;
			if (beforeLoadFrameIndex == afterLoadFrameIndex)
			{
				Diagnostics.Log(string.Format("In ExternalViewRenderer {0}, the ancillary service '{1}' has been loaded in {2} second(s).", gameObject.name, galaxyViewTechniqueAncillaries[i].GetType(), (DateTime.Now - timeStamp).TotalSeconds));
			}
			else
			{
				Diagnostics.Log(string.Format("In ExternalViewRenderer {0}, the ancillary service '{1}' has been loaded in {2} frames(s).", gameObject.name, galaxyViewTechniqueAncillaries[i].GetType(), afterLoadFrameIndex - beforeLoadFrameIndex));
			}
		}
	}

	private void ApplyUseReflectionAndUseBackgroundStatus(bool useReflection, bool useBackground)
	{
		this.useReflection = useReflection;
		this.useBackground = useBackground;
		if (reflectionCamera != null)
		{
			reflectionCamera.enabled = this.useReflection;
		}
		if (reflectionComponent != null)
		{
			reflectionComponent.DoBlur = this.useReflection;
		}
		if (backgroundCamera != null)
		{
			backgroundCamera.enabled = this.useBackground;
		}
		// A flag counts only when its camera exists. For example, with useReflection true, no
		// reflection camera and useBackground false, both values are false and the main camera
		// clears to a solid colour.
		bool hasReflection = this.useReflection && reflectionCamera != null;
		bool hasBackground = this.useBackground && backgroundCamera != null;
		// Only depth is cleared when an enabled reflection or background camera exists;
		// otherwise the main camera clears to a solid color.
		mainCamera.clearFlags = ((hasReflection || hasBackground) ? CameraClearFlags.Depth : CameraClearFlags.SolidColor);
	}

	private void ResetRenderTexture()
	{
		// The first call creates a 24-bit depth, bilinear, clamped texture without mipmaps. Later
		// calls resize the same object in place.
		if (mainRenderTexture == null)
		{
			mainRenderTexture = new RenderTexture(renderTextureWidth, renderTextureHeight, 24);
			mainRenderTexture.antiAliasing = GetAntialiasingFromResolution(renderTextureWidth, renderTextureHeight);
			mainRenderTexture.filterMode = FilterMode.Bilinear;
			mainRenderTexture.wrapMode = TextureWrapMode.Clamp;
			mainRenderTexture.useMipMap = false;
			mainRenderTexture.name = GetType()?.ToString() + ".MainRenderTexture";
			mainRenderTexture.Create();
		}
		else
		{
			// Cameras are detached before Release and re-attached only in texture mode. In
			// back-buffer mode they stay on the screen. mainCamera is dereferenced here, so it
			// must exist.
			if (mainCamera.targetTexture == mainRenderTexture)
			{
				mainCamera.targetTexture = null;
				if (reflectionCamera != null)
				{
					reflectionCamera.targetTexture = null;
				}
				if (backgroundCamera != null)
				{
					backgroundCamera.targetTexture = null;
				}
			}
			mainRenderTexture.Release();
			mainRenderTexture.width = renderTextureWidth;
			mainRenderTexture.height = renderTextureHeight;
			mainRenderTexture.antiAliasing = GetAntialiasingFromResolution(renderTextureWidth, renderTextureHeight);
			mainRenderTexture.Create();
			if (!viewUseBackBuffer)
			{
				mainCamera.targetTexture = mainRenderTexture;
				if (reflectionCamera != null)
				{
					reflectionCamera.targetTexture = mainRenderTexture;
				}
				if (backgroundCamera != null)
				{
					backgroundCamera.targetTexture = mainRenderTexture;
				}
			}
		}
	}

	private int GetAntialiasingFromResolution(int width, int height)
	{
		// Returns 4x anti-aliasing whatever the width and height passed in.
		return 4;
	}

	private void ApplyRenderTextureToCameras()
	{
		if (viewUseBackBuffer)
		{
			if (mainCamera != null)
			{
				mainCamera.targetTexture = null;
			}
			if (reflectionCamera != null)
			{
				reflectionCamera.targetTexture = null;
			}
			if (backgroundCamera != null)
			{
				backgroundCamera.targetTexture = null;
			}
		}
		else
		{
			if (mainCamera != null)
			{
				mainCamera.targetTexture = mainRenderTexture;
			}
			if (reflectionCamera != null)
			{
				reflectionCamera.targetTexture = mainRenderTexture;
			}
			if (backgroundCamera != null)
			{
				backgroundCamera.targetTexture = mainRenderTexture;
			}
		}
		ApplyCameraAspect();
	}

	private void ApplyCameraAspect()
	{
		// In back-buffer mode every camera gets the full-screen rect, and its aspect is reset to
		// follow the screen.
		if (viewUseBackBuffer)
		{
			Rect rect = new Rect(0f, 0f, 1f, 1f);
			mainCamera.rect = rect;
			mainCamera.ResetAspect();
			if (reflectionCamera != null)
			{
				reflectionCamera.rect = rect;
				reflectionCamera.ResetAspect();
			}
			if (backgroundCamera != null)
			{
				backgroundCamera.rect = rect;
				backgroundCamera.ResetAspect();
			}
			return;
		}
		int width = mainRenderTexture.width;
		int height = mainRenderTexture.height;
		// The viewport is the fraction of the texture the view covers, capped at 1. For example, a
		// 100x50 view in a 128x128 texture gives a rect of 0.78125 by 0.390625 with aspect 2.
		// Normally SetViewSize makes the texture match the view, so the rect is 1 by 1.
		float w = Math.Min(1f, viewWidth / (float)width);
		float h = Math.Min(1f, viewHeight / (float)height);
		Rect viewportRect = new Rect(0f, 0f, w, h);
		mainCamera.rect = viewportRect;
		mainCamera.aspect = viewWidth / (float)viewHeight;
		if (reflectionCamera != null)
		{
			reflectionCamera.rect = viewportRect;
			reflectionCamera.aspect = viewWidth / (float)viewHeight;
		}
		if (backgroundCamera != null)
		{
			backgroundCamera.rect = viewportRect;
			backgroundCamera.aspect = viewWidth / (float)viewHeight;
		}
	}

	/// <summary>
	/// Removes the service only on a full unload. Ancillaries and effects go first, then the
	/// cameras are detached, disabled and forgotten. The texture and the view instance are
	/// destroyed after that. The sizes and viewUseBackBuffer are kept.
	/// </summary>
	private void Unload(bool fullUnload)
	{
		if (fullUnload && serviceIsRegistered)
		{
			Cyrotor.Unity.Framework.Services.RemoveService<IExternalViewRendererService>();
			serviceIsRegistered = false;
		}
		UnloadGalaxyViewTechniqueAncillary();
		UnloadFxSystem();
		if (mainCamera != null)
		{
			mainCamera.targetTexture = null;
			mainCamera.enabled = false;
			mainCamera = null;
		}
		if (reflectionCamera != null)
		{
			reflectionCamera.targetTexture = null;
			reflectionCamera.enabled = false;
			reflectionCamera = null;
		}
		if (backgroundCamera != null)
		{
			backgroundCamera.targetTexture = null;
			backgroundCamera.enabled = false;
			backgroundCamera = null;
		}
		if (mainRenderTexture != null)
		{
			mainRenderTexture.Release();
			UnityEngine.Object.DestroyImmediate(mainRenderTexture);
			mainRenderTexture = null;
		}
		if (externalViewGameObject != null)
		{
			// Any effects system inside the view instance is unloaded before the instance is
			// destroyed. This is separate from fxSystemInstance, which is parented to this object.
			IHxFxSystem effectsSystem = externalViewGameObject.GetComponentInChildren<IHxFxSystem>();
			if (effectsSystem != null)
			{
				effectsSystem.Unload();
				effectsSystem = null;
			}
			UnityEngine.Object.DestroyImmediate(externalViewGameObject);
			externalViewGameObject = null;
		}
		loaded = false;
	}
}
