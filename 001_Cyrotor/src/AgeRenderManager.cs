#define ENABLE_DIAGNOSTICS

using UnityEngine;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Age render manager.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(AgeParameters))]
public class AgeRenderManager : AgeComponent
{
	/// <summary>
	/// Clean event callback.
	/// </summary>
	public delegate void CleanEventCallback(AgeRenderManager renderManager, AgeCleanFlags cleanFlags);

	/// <summary>
	/// Render callaback.
	/// </summary>
	public delegate void RenderCallback(AgeRenderManager renderManager, AgeCommandBuffer commandBuffer);

	/// <summary>
	/// Render event callback.
	/// </summary>
	public delegate void RenderEventCallback(AgeRenderManager renderManager);

	/// <summary>
	/// Shader collection.
	/// </summary>
	public AgeShaderCollection[] ShaderCollections = null;

	/// <summary>
	/// Gets the current render technique used.
	/// </summary>
	/// <value>
	/// The current render technique used.
	/// </value>
	public IAgeRenderTechnique CurrentTechnique
	{
		get
		{
			if (Application.isPlaying == false)
				return this.GetComponent<AgeDefaultRenderTechnique>();

			return currentTechnique;
		}
		set
		{
			if (currentTechnique == value)
				return;

			if (currentTechnique != null)
				currentTechnique.Clear();

			currentTechnique = value;

			if (currentTechnique != null)
				currentTechnique.Init();
		}
	}

	/// <summary>
	/// GUI Projection Type.
	/// </summary>
	public enum Projection
	{
		Perspective,
		Orthographique
	}

	/// <summary>
	/// Technique rendering information.
	/// </summary>
	public struct TechniqueRenderInfo
	{
		/// <summary>
		/// The technique.
		/// </summary>
		public IAgeRenderTechnique Technique;

		/// <summary>
		/// The render hook.
		/// </summary>
		public AgeRenderHook RenderHook;

		/// <summary>
		/// The priority.
		/// </summary>
		public float Priority;
	}

	/// <summary>
	/// The GUI projection.
	/// </summary>
	public Projection GUIProjection;

	/// <summary>
	/// The on pre render callback.
	/// </summary>
	public RenderCallback OnPreRender;

	/// <summary>
	/// The on post render callback.
	/// </summary>
	public RenderCallback OnPostRender;

	/// <summary>
	/// The on start frame callback.
	/// </summary>
	public RenderEventCallback OnStartFrame;

	/// <summary>
	/// The on end frame callback.
	/// </summary>
	public RenderEventCallback OnEndFrame;

	/// <summary>
	/// The on start update callback.
	/// </summary>
	public RenderEventCallback OnStartUpdate;

	/// <summary>
	/// The on end update callback.
	/// </summary>
	public RenderEventCallback OnEndUpdate;

	/// <summary>
	/// The on clean callback.
	/// </summary>
	public CleanEventCallback OnClean;

#region private Static values
	/// <summary>
	/// The instance.
	/// </summary>
	static AgeRenderManager instance = null;
#endregion

#region private values
	/// <summary>
	/// The default unity camera to use.
	/// </summary>
	[SerializeField]
	Camera unityCamera = null;

	/// <summary>
	/// Known only if we are in standalone editor.
	/// </summary>
	[SerializeField]
	bool isInEditorMode = false;

	/// <summary>
	/// The default age camera.
	/// </summary>
	IAgeCamera defaultAgeCamera = null;

	/// <summary>
	/// The render data.
	/// </summary>
	AgeRenderData renderData = null;

	/// <summary>
	/// The asset data.
	/// </summary>
	AgeAssetData assetData = null;

	/// <summary>
	/// The command buffer container.
	/// </summary>
	AgeCommandBufferContainer commandBufferContainer = null;

	/// <summary>
	/// The main command buffer render info.
	/// </summary>
	AgeCommandBufferRenderInfo mainCommandBufferRenderInfo = null;

	/// <summary>
	/// The current technique the is being used to draw.
	/// </summary>
	IAgeRenderTechnique currentTechnique = null;

	/// <summary>
	/// The parameters.
	/// </summary>
	AgeParameters parameters = null;

	/// <summary>
	/// The default pass context data.
	/// </summary>
	AgeMaterialContextData defaultPassContextData = new AgeMaterialContextData();

	/// <summary>
	/// The age atlas identifier.
	/// </summary>
	AgeAssetDataId ageAtlasId = AgeAssetDataId.Invalid;

	/// <summary>
	/// The default rendering context identifiers.
	/// </summary>
	AgeRenderDataId defaultClippingContextId = AgeRenderDataId.Invalid;
	AgeRenderDataId defaultColorContextId = AgeRenderDataId.Invalid;
	AgeRenderDataId defaultMatrixContextId = AgeRenderDataId.Invalid;
	AgeRenderDataId defaultDepthContextId = AgeRenderDataId.Invalid;
	AgeRenderDataId defaultRenderAreaContextId = AgeRenderDataId.Invalid;
	AgeRenderDataId defaultPropertyContextId = AgeRenderDataId.Invalid;
	AgeRenderDataId defaultPassMaterialContextId = AgeRenderDataId.Invalid;
	AgeRenderDataId defaultCompositionContextId = AgeRenderDataId.Invalid;
#endregion

	//=========================================================================
	/// <summary>
	/// Dump the specified dump information the specified dump.
	/// </summary>
	/// <param name="dump">Dump.</param>
	public override void Dump(AgeDebug.Dump dump)
	{
		base.Dump(dump);

		dump.PushContext("RenderData");
		dump.DumpDebugObject("RenderData", this.renderData);
		dump.PopContext();

		dump.PushContext("AssetData");
		dump.DumpDebugObject("AssetData", this.assetData);
		dump.PopContext();
	}

	//=========================================================================
	/// <summary>
	/// Checks the internal state.
	/// </summary>
	/// <param name="recoverIFP">If set to <c>true</c> recover IF possible.</param>
	public override void CheckInternalState(bool recoverIFP = true)
	{
		base.CheckInternalState(recoverIFP);

		if (AgeDebug.Assert(this.assetData != null, this, "Asset Data must not be null"))
			this.assetData.CheckInternalState(recoverIFP);

		if (AgeDebug.Assert(this.renderData != null, this, "Asset Data must not be null"))
			this.renderData.CheckInternalState(recoverIFP);
	}

	//=========================================================================
	/// <summary>
	/// Raises the update editor event.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	void OnUpdate_Editor()
	{
#if UNITY_EDITOR
#endif
	}

	//=========================================================================
	#region GUI Event Hooks (Editor)
	[Conditional("UNITY_EDITOR")]
	void BeginGUI_Editor()
	{
#if UNITY_EDITOR
#endif
	}

	[Conditional("UNITY_EDITOR")]
	void EndGUI_Editor()
	{
#if UNITY_EDITOR
#endif
	}
	#endregion

	//=========================================================================
	#region Rendering Events
	[Conditional("UNITY_EDITOR")]
	void Init_Editor()
	{
#if UNITY_EDITOR
#endif
	}

	[Conditional("UNITY_EDITOR")]
	void Reset_Editor()
	{
#if UNITY_EDITOR
		Clean(AgeCleanFlags.AllRecursive);
#endif
	}

	void OnHierarchyChange()
	{
		// Do nothing while not in editor
		if (Application.isPlaying == true)
			return;

		CheckRenderingComponents();
		CleanGUI(AgeCleanFlags.AllRecursive);
		InitGUI();
	}

	/// <summary>
	/// Raises the destroy editor event.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	void OnDestroy_Editor()
	{
#if UNITY_EDITOR
#endif
	}
	#endregion

	//=========================================================================
	#region Public Property
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>
	/// The instance.
	/// </value>
	public static AgeRenderManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = UnityEngine.Object.FindObjectOfType<AgeRenderManager>();
			}

			return instance;
		}
	}

	/// <summary>
	/// Gets the rendering data.
	/// </summary>
	/// <value>
	/// the rendering data.
	/// </value>
	public static AgeRenderData RenderData
	{
		get
		{
			if (Instance == null)
				return null;

			if (Instance.renderData == null)
				Instance.renderData = new AgeRenderData();

			return Instance.renderData;
		}
	}

	/// <summary>
	/// Gets the asset data.
	/// </summary>
	/// <value>
	/// The asset data.
	/// </value>
	public static AgeAssetData AssetData
	{
		get
		{
			if (Instance == null)
				return null;

			if (Instance.assetData == null)
				Instance.assetData = new AgeAssetData();

			return Instance.assetData;
		}
	}

	/// <summary>
	/// Gets the command buffer container.
	/// </summary>
	/// <value>
	/// The command buffer container.
	/// </value>
	public static AgeCommandBufferContainer CommandBufferContainer
	{
		get
		{
			if (Instance == null)
				return null;

			if (Instance.commandBufferContainer == null)
				Instance.commandBufferContainer = new AgeCommandBufferContainer();

			return Instance.commandBufferContainer;
		}
	}

	/// <summary>
	/// Gets the parameters.
	/// </summary>
	/// <value>
	/// The parameters.
	/// </value>
	public static AgeParameters Parameters
	{
		get
		{
			if (Instance == null)
				return null;

			if (Instance.parameters == null)
				Instance.parameters = Instance.GetComponent<AgeParameters>();

			return Instance.parameters;
		}
	}

	/// <summary>
	/// Determines whether this instance is in editor mode.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is in editor mode.
	/// </returns>
	public static bool IsInEditorMode
	{
		get
		{
			if (Instance == null)
				return false;

			return Instance.isInEditorMode == true && Application.isPlaying == false;
		}
	}

	/// <summary>
	/// Gets or sets the default age camera.
	/// </summary>
	/// <value>
	/// The default age camera.
	/// </value>
	public IAgeCamera DefaultAgeCamera
	{
		get
		{
			if (defaultAgeCamera == null)
				defaultAgeCamera = new AgeUnityCameraWrapper(Camera);

			return defaultAgeCamera;
		}
		set
		{
			if (defaultAgeCamera != value)
				defaultAgeCamera = value;
		}
	}

	/// <summary>
	/// Gets the unity camera.
	/// </summary>
	/// <value>
	/// The unity camera.
	/// </value>
	public Camera DefaultUnityCamera
	{
		get
		{
			if (unityCamera == null)
				unityCamera = GetComponent<Camera>();

			return unityCamera;
		}
	}

	/// <summary>
	/// Gets the camera.
	/// </summary>
	/// <value>
	/// The camera.
	/// </value>
	protected Camera Camera
	{
		get
		{
			CheckCamera();

			return unityCamera;
		}
	}

	/// <summary>
	/// Should skip rendering.
	/// </summary>
	bool SkipRendering
	{
		get;
		set;
	}

	/// <summary>
	/// Gets or sets the freeze update property.
	/// </summary>
	/// <value>
	/// <c>true</c> if freeze update otherwise, <c>false</c>.
	/// </value>
	public bool FreezeUpdate
	{
		get;
		set;
	}

	/// <summary>
	/// Gets a value indicating whether this instance should override the mask atlas with the Age Atlas.
	/// </summary>
	/// <value>
	/// <c>true</c> if this instance should override the mask atlas with the Age Atlas; otherwise, <c>false</c>.
	/// </value>
	public bool UseAgeAtlasAsMaskAtlas
	{
		get
		{
			// FORCED
			return true;
		}
	}
	#endregion

	//=========================================================================
	#region Public Static Methods
	/// <summary>
	/// Gets the rendering data.
	/// </summary>
	/// <returns>The rendering data.</returns>
	/// <param name="createIFN">If set to <c>true</c> create ifn.</param>
	public static AgeRenderData GetRenderData(bool createIFN = true)
	{
		if (Instance == null)
			return null;

		if (Instance.renderData == null && createIFN)
			Instance.renderData = new AgeRenderData();

		return Instance.renderData;
	}

	/// <summary>
	/// Gets the asset data.
	/// </summary>
	/// <returns>The asset data.</returns>
	/// <param name="createIFN">If set to <c>true</c> create ifn.</param>
	public static AgeAssetData GetAssetData(bool createIFN = true)
	{
		if (Instance == null)
			return null;

		if (Instance.assetData == null && createIFN)
			Instance.assetData = new AgeAssetData();

		return Instance.assetData;
	}
	#endregion

	//=========================================================================
	#region Public Methods
	/// <summary>
	/// Init this instance.
	/// </summary>
	public void Init()
	{
		FindBestTechnique();
		RegisterAgeAtlas();

		Camera.onPreCull += OnCameraPreCull;
		Camera.onPostRender += OnCameraPostRender;

		SendMessage("OnRenderManagerInit", this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		Clean(AgeCleanFlags.AllRecursive);
		UnregisterAgeAtlas();

		Camera.onPreCull -= OnCameraPreCull;
		Camera.onPostRender -= OnCameraPostRender;

		SendMessage("OnRenderManagerReset", this, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Clean this instance.
	/// </summary>
	public void Clean(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
	{
		CleanGUI(cleanFlags);

		if (OnClean != null)
			OnClean(this, cleanFlags);
	}

	/// <summary>
	/// Screens the space point to ray.
	/// </summary>
	/// <returns>The ray.</returns>
	/// <param name="screenSpacePoint">Screen space point.</param>
	public Ray ScreenSpacePointToRay(Vector2 screenSpacePoint)
	{
		screenSpacePoint.y = Camera.pixelHeight - screenSpacePoint.y;
		return Camera.ScreenPointToRay(screenSpacePoint);
	}

	/// <summary>
	/// Viewports the point to ray.
	/// </summary>
	/// <returns>The point to ray.</returns>
	/// <param name="viewportPoint">Viewport point.</param>
	public Ray ViewportPointToRay(Vector2 viewportPoint)
	{
		viewportPoint.y = 1.0f - viewportPoint.y;
		return Camera.ViewportPointToRay(viewportPoint);
	}

	/// <summary>
	/// Renders the GUI editor.
	/// </summary>
	/// <param name="renderArea">Render area.</param>
	public void RenderGuiEditor(Rect renderArea)
	{
		// Only in Editor mode
		if (IsInEditorMode == false)
			return;
	}
	#endregion

	//=========================================================================
	#region Unity Event Hooks
	/// <summary>
	/// Start this instance.
	/// </summary>
	protected virtual void Start()
	{
	}

	/// <summary>
	/// Lates the update.
	/// </summary>
	protected virtual void LateUpdate()
	{

	}

	/// <summary>
	/// Raises the render object event.
	/// </summary>
	protected virtual void OnRenderObject()
	{
		if (IsInEditorMode == false)
			return;

		RenderWithHook(Camera, AgeRenderHook.OnCameraPostRender);
	}

	/// <summary>
	/// This function is called when the MonoBehaviour will be destroyed.
	/// </summary>
	protected virtual void OnDestroy()
	{
		Camera.onPreCull -= OnCameraPreCull;
		Camera.onPostRender -= OnCameraPostRender;

		// Clean all
		Clean(AgeCleanFlags.AllRecursive);

		if (currentTechnique != null)
		{
			currentTechnique.Clear();
			currentTechnique = null;
		}
	}

	/// <summary>
	/// AgeManager will call this method on every MonoBehaviour
	/// in the scene when it is Init.
	/// </summary>
	void OnAgeManagerInit()
	{
		Init();
	}

	/// <summary>
	/// AgeManager will call this method on every MonoBehaviour
	/// in the scene when it is Reset.
	/// </summary>
	void OnAgeManagerReset()
	{
		Reset();
	}
	#endregion
	
	//=========================================================================
	#region Graphic Manager
	/// <summary>
	/// Checks the camera.
	/// </summary>
	void CheckCamera()
	{
		if (unityCamera == null || IsInEditorMode == true)
			unityCamera = GetComponent<Camera>();
	}

	/// <summary>
	/// Checks the render data.
	/// </summary>
	void CheckRenderData()
	{
		if (RenderData.IsInitialized == false)
			RenderData.Init();

		RenderData.CheckResources();
	}

	/// <summary>
	/// Checks the asset data.
	/// </summary>
	void CheckAssetData()
	{
		if (AssetData.IsInitialized == false)
			AssetData.Init();

		AssetData.CheckResources();
	}

	/// <summary>
	/// Checks the command buffer.
	/// </summary>
	void CheckCommandBuffer()
	{
	}

	/// <summary>
	/// Checks the rendering components.
	/// </summary>
	void CheckRenderingComponents()
	{
		CheckRenderData();
		CheckAssetData();
		CheckCommandBuffer();
	}

	/// <summary>
	/// Raises the camera pre cull event.
	/// </summary>
	/// <param name="camera">Camera.</param>
	void OnCameraPreCull(Camera camera)
	{
		// Render only OnRenderObject for editor
		if (camera != Camera)
			return;

		if (IsInEditorMode == true)
			return;

		if (FreezeUpdate == false)
		{
			SetPlayRenderInfo(ref mainCommandBufferRenderInfo, camera);
			UpdateRendering(mainCommandBufferRenderInfo);
		}

		RenderWithHook(camera, AgeRenderHook.OnCameraPreCull);
	}

	/// <summary>
	/// Raises the camera post render event.
	/// </summary>
	/// <param name="camera">Camera.</param>
	void OnCameraPostRender(Camera camera)
	{
		RenderWithHook(camera, AgeRenderHook.OnCameraPostRender);
	}

	/// <summary>
	/// Begins the GU.
	/// </summary>
	void BeginGUI(AgeCommandBufferRenderInfo renderInfo)
	{
		AgeCommandBuffer commandBuffer = CommandBufferContainer.MainCommandBuffer;
		commandBuffer.Open(renderInfo, false);
		
		// Set default rendering contexts.
		defaultPassContextData.Pass = 0;
		defaultRenderAreaContextId = commandBuffer.PushRenderAreaContext(renderInfo.CameraRect);
		defaultClippingContextId = commandBuffer.PushClippingContext(renderInfo.CameraRect, false);
		defaultColorContextId = commandBuffer.PushColorContext(Color.white, false);
		defaultMatrixContextId = commandBuffer.PushMatrixContext(Matrix4x4.identity, false);
		defaultDepthContextId = commandBuffer.PushDepthContext(0.0f, false);
		defaultPropertyContextId = commandBuffer.PushPropertyContext(new AgeSmallPropertyBlock());
		defaultPassMaterialContextId = commandBuffer.PushMaterialContext(defaultPassContextData);
		defaultCompositionContextId = commandBuffer.PushCompositionContext();

	}

	/// <summary>
	/// Ends the GU.
	/// </summary>
	void EndGUI()
	{
		AgeCommandBuffer commandBuffer = CommandBufferContainer.MainCommandBuffer;

		commandBuffer.PopPropertyContext(defaultPropertyContextId);
		commandBuffer.PopDepthContext(defaultDepthContextId);
		commandBuffer.PopMatrixContext(defaultMatrixContextId);
		commandBuffer.PopColorContext(defaultColorContextId);
		commandBuffer.PopClippingContext(defaultClippingContextId);
		commandBuffer.PopRenderAreaContext(defaultRenderAreaContextId);
		commandBuffer.PopMaterialContext(defaultPassMaterialContextId);
		commandBuffer.PopCompositionContext(defaultCompositionContextId);

		commandBuffer.Close();
	}

	/// <summary>
	/// Inits the GU.
	/// </summary>
	void InitGUI()
	{
		CheckRenderingComponents();

		AgeManager.IAgeScreenEnumerator it = AgeManager.Instance.GetScreenEnumerator();
		while (it.MoveNext())
		{
			IAgeScreen screen = it.Current;

			if (screen != null && screen.IsVisible == true)
				screen.InitGUI();
			else if (screen == null)
				Age.LogError("Null screen found");
		}
	}

	/// <summary>
	/// Updates the GU.
	/// </summary>
	void UpdateGUI()
	{
		CheckRenderingComponents();

		AgeManager.IAgeScreenEnumerator it = AgeManager.Instance.GetScreenEnumerator();
		while (it.MoveNext())
		{
			IAgeScreen screen = it.Current;

			if (screen != null && screen.IsVisible == true)
				screen.UpdateGUI();
			else if (screen == null)
				Age.LogError("Null screen found");
		}
	}

	/// <summary>
	/// Cleans the GU.
	/// </summary>
	/// <param name="cleanFlags">Clean flags.</param>
	void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
	{
		AgeManager age = AgeManager.Instance;
		if (age != null)
		{
			// Clean screens
			AgeManager.IAgeScreenEnumerator it = age.GetScreenEnumerator();
			while (it.MoveNext())
			{
				IAgeScreen screen = it.Current;
				if (screen != null && screen.IsVisible == true)
					screen.CleanGUI(cleanFlags);
				else if (screen == null)
					Age.LogError("Null screen found");
			}
		}

		// Clean other
		if (renderData != null)
			renderData.Clear(false);
		if (assetData != null)
			assetData.Clear(false);

		if (commandBufferContainer != null && commandBufferContainer.MainCommandBuffer != null)
		{
			CheckCommandBuffer();

			commandBufferContainer.MainCommandBuffer.Clear(false);
		}
	}

	/// <summary>
	/// Updates the rendering.
	/// </summary>
	void UpdateRendering(AgeCommandBufferRenderInfo renderInfo)
	{
		if (SkipRendering == true)
			return;

		if (OnStartUpdate != null)
			OnStartUpdate(this);

		BeginGUI(renderInfo);
		UpdateGUI();
		EndGUI();

		if (OnEndUpdate != null)
			OnEndUpdate(this);
	}

	/// <summary>
	/// Renders the specified camera.
	/// </summary>
	/// <param name="camera">Camera.</param>
	void RenderWithHook(Camera camera, AgeRenderHook hook)
	{
		bool skip = AgeManager.Instance.ShowGui == false || IsInEditorMode == true || 
			        Camera != camera || CurrentTechnique.RenderHook != hook;
		if (skip == true)
			return;
		
		if (OnStartFrame != null)
			OnStartFrame(this);

		// Prepare glyph atlas before building the geometry
		AgeGlyphManager glyphManager = AgeManager.Instance.GlyphManager;
		if (glyphManager)
			glyphManager.PrepareGlyphs();

		Camera.targetTexture = null;
		RenderWithTechnique(CurrentTechnique);

		if (OnEndFrame != null)
			OnEndFrame(this);
	}

	/// <summary>
	/// Sets the projection.
	/// </summary>
	/// <param name="commandBuffer">Command buffer.</param>
	/// <param name="camera">Camera.</param>
	Matrix4x4 GetCameraProjection(AgeCommandBuffer commandBuffer, Camera camera)
	{
		switch (GUIProjection)
		{
			case Projection.Perspective:
				return AgeCameraUtils.GetAgePerspectiveProjectionMatrix(camera, commandBuffer.RenderInfo.CameraRect, 1000.0f);
			default:
				return AgeCameraUtils.GetAgeOrthoProjectionMatrix(camera, commandBuffer.RenderInfo.CameraRect);
		}
	}

	/// <summary>
	/// Renders the with technique.
	/// </summary>
	/// <param name="technique">Technique.</param>
	void RenderWithTechnique(IAgeRenderTechnique technique)
	{
		AgeCommandBuffer commandBuffer = CommandBufferContainer.MainCommandBuffer;

		bool isEditorMode = commandBuffer.RenderInfo.CurrentRenderMode == AgeCommandBufferRenderInfo.RenderMode.Editor;
		if (isEditorMode == true)
		{
			Rect cr = commandBuffer.RenderInfo.CameraRect;
			Matrix4x4 projection = GetCameraProjection(commandBuffer, Camera);

			GL.PushMatrix();
			GL.LoadProjectionMatrix(projection);
			GL.Viewport(cr);
			GL.Clear(true, true, AgeManager.Instance.EditorBackground);

			Shader.SetGlobalMatrix(AgeRenderingUtils.ProjectionShaderParamHash, projection);
		}

		if (OnPreRender != null)
			OnPreRender(this, commandBuffer);

		technique.Render(commandBuffer);

		if (OnPostRender != null)
			OnPostRender(this, commandBuffer);

		if (isEditorMode == true)
		{
			GL.PopMatrix();
			GL.Viewport(Rect.MinMaxRect(0, 0, Screen.width, Screen.height));
		}
	}
	#endregion

	//=========================================================================
	#region Asset data
	/// <summary>
	/// Registers the age atlas.
	/// </summary>
	void RegisterAgeAtlas()
	{
		CheckRenderingComponents();

		AgeAtlas atlas = AgeManager.Instance.Atlas;
		if (atlas == null)
			return;

		if (atlas.Initialized == false)
		{
			atlas.Init();
			atlas.Build();
		}

		// Register and bind as _MaskTex
		ageAtlasId = AssetData.RegisterAtlas(atlas);

		// Register atlas event
		atlas.OnAtlasBuild += OnAgeAtlasRebuild;

		Age.Assert(ageAtlasId.IsValid == true);
		BindMaskAtlas();
	}

	/// <summary>
	/// Unregisters the age atlas.
	/// </summary>
	void UnregisterAgeAtlas()
	{
		AgeAtlas atlas = AgeManager.Instance.Atlas;
		// No atlas, none was registered (RegisterAgeAtlas).
		if (atlas == null)
			return;

		Age.Assert(ageAtlasId.IsValid == true);
		atlas.OnAtlasBuild -= OnAgeAtlasRebuild;
		AssetData.ReleaseAtlas(ref ageAtlasId);
	}
	#endregion

	//=========================================================================
	#region Rendering
	/// <summary>
	/// Finds the best technique.
	/// </summary>
	void FindBestTechnique()
	{
		if (Application.isEditor && Application.isPlaying == false)
			SetOrCreateTechnique<AgeDefaultRenderTechnique>();
		else
			SetOrCreateTechnique<AgeSM4RenderTechnique>();
	}

	/// <summary>
	/// Sets the or create technique.
	/// </summary>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	void SetOrCreateTechnique<T>() where T : MonoBehaviour, IAgeRenderTechnique
	{
		T technique = GetComponent<T>();
		if (technique == null)
		{
			technique = gameObject.AddComponent<T>();
		}

		CurrentTechnique = technique;
	}

	/// <summary>
	/// Gets the component or create.
	/// </summary>
	/// <returns>The component or create.</returns>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	T GetComponentOrCreate<T>() where T : MonoBehaviour
	{
		T component = GetComponent<T>();
		if (component == null)
			component = gameObject.AddComponent<T>();

		return component;
	}

	/// <summary>
	/// Sets the play render info.
	/// </summary>
	/// <param name="renderInfoRef">Render info reference.</param>
	/// <param name="camera">Camera.</param>
	void SetPlayRenderInfo(ref AgeCommandBufferRenderInfo renderInfoRef, Camera camera)
	{
		if (renderInfoRef == null)
			renderInfoRef = new AgeCommandBufferRenderInfo();

		renderInfoRef.Camera = camera;
		renderInfoRef.CameraRect = new Rect(0, 0, Screen.width, Screen.height);
		renderInfoRef.CurrentRenderMode = AgeCommandBufferRenderInfo.RenderMode.Standard;
	}

	/// <summary>
	/// Sets the GUI editor render info.
	/// </summary>
	/// <param name="renderInfoRef">Render info reference.</param>
	/// <param name="renderArea">Render area.</param>
	void SetGuiEditorRenderInfo(ref AgeCommandBufferRenderInfo renderInfoRef, Camera camera, Rect renderArea)
	{
		if (renderInfoRef == null)
			renderInfoRef = new AgeCommandBufferRenderInfo();

		renderInfoRef.CameraRect = new Rect(renderArea.x, renderArea.y, 
											Mathf.Max(1.0f, renderArea.width), Mathf.Max(1.0f, renderArea.height));
		renderInfoRef.CurrentRenderMode = AgeCommandBufferRenderInfo.RenderMode.Editor;
	}
	#endregion

	//=========================================================================
	#region Age Atlas change
	/// <summary>
	/// Ons the age atlas rebuild.
	/// </summary>
	/// <param name="atlas">Atlas.</param>
	void OnAgeAtlasRebuild(AgeAtlas atlas)
	{
		if (AgeManager.Instance.Atlas != atlas)
			return;

		AssetData.OnAtlasRebuild(ageAtlasId);
		BindMaskAtlas();
	}

	/// <summary>
	/// Binds the mask atlas.
	/// </summary>
	void BindMaskAtlas()
	{
		Age.Assert(ageAtlasId.IsValid == true);
		if (UseAgeAtlasAsMaskAtlas == true)
		{
			Texture ageAtlasTexture = AssetData.GetAtlasTexture(AssetData.MainAgeAtlas);
			Age.AssertNotNull(ageAtlasTexture);

			Shader.SetGlobalTexture(AgeRenderingUtils.MaskAtlasTextureShaderParamHash, ageAtlasTexture);
		}
		else
		{
			Age.LogError("Mask Atlas not set");
		}
	}
	#endregion
}
