using UnityEngine;
using UnityEngine.Rendering;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Debug;
using Cyrotor.Unity.Graphics;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps the list of visible disks and encodes it each frame into a GPU buffer. It runs the
/// collision, count, repack and optional filter passes over a grid of diskMapUpscaledSubdivision
/// squared cells, then draws the result on plane meshes from the camera's pre-cull hook.
/// </summary>
public class DiskRendererManager : GalaxyViewTechniqueAncillary
{
	/// <summary>
	///   Gets the merged disk to render list used for debug.
	/// </summary>
	public List<DiskToRender> MergedDiskToRenderDebugs
	{
		get
		{
			return this.mergedDiskToRenderDebugs;
		}
	}

	/// <summary>
	/// The number of disks created (not used anymore)
	/// </summary>
	[System.NonSerialized]
	public int DebugDiskCount = 1;

	/// <summary>
	/// The current texture display status
	/// </summary>
	[System.NonSerialized]
	public int ShowTextureCurrentStatus = 0;

	/// <summary>
	/// bool to ease hide texture tests
	/// </summary>
	[System.NonSerialized]
	public bool HideTextureCurrent = false;

	/// <summary>
	/// The x debug position of the inspect square
	/// </summary>
	[System.NonSerialized]
	public int TextureDebugPosX;

	/// <summary>
	/// The y debug position of the inspect square
	/// </summary>
	[System.NonSerialized]
	public int TextureDebugPosY;

	/// <summary>
	/// The debug texture
	/// </summary>
	[System.NonSerialized]
	public Texture2D TextureDebug;

	/// <summary>
	/// The current displayed disk
	/// </summary>
	[System.NonSerialized]
	public int CurrentInspectedDiskIndex;

	/// <summary>
	/// The debug material vertex count (when using a debug material)
	/// We must be carreful => only using the first return data buffer for debugging, it cannot exceed 65535
	/// </summary>
	[SerializeField]
	private uint debugMaterialVertexCount = ushort.MaxValue;

	/// <summary>
	/// The merged disk to render debugs
	/// </summary>
	private List<DiskToRender> mergedDiskToRenderDebugs = new List<DiskToRender>();


	/// <summary>
	/// bool to multiple test on different disk index
	/// </summary>
	[System.NonSerialized]
	public bool TestUnitaire = false;

	/// <summary>
	/// The debug parameters
	/// </summary>
	[System.NonSerialized]
	public DebugTextureParameters DebugParameters;

	/// <summary>
	/// The previous value of TestUnitaire
	/// </summary>
	private bool previousTestUnitaire = false;




	/// <summary>
	/// filterPerCell sizes the filter dispatch from the grid. filterAgnostic uses the pass block
	/// size directly.
	/// </summary>
	public enum FilterMethod
	{
		filterPerCell,
		filterAgnostic
	}




	#region Serialized fields
	#region Debug parameters

	/// <summary>
	/// If true, we will be alowed to use the debug key/removing use of UnityEditor.
	/// </summary>
	[SerializeField]
	private bool allowDebugKey = false;

	/// <summary>
	/// The debug material used to display the debug textures/only update when ShowDebugMaterial is true
	/// </summary>
	[SerializeField]
	private Material debugMaterial;

	/// <summary>
	/// If true, the debug material will be displayed/only update when ShowDebugMaterial is true
	/// </summary>
	[System.NonSerialized]
	public bool ShowDebugMaterial = false;

	/// <summary>
	/// If true, the debug material will freeze the display
	/// </summary>
	[System.NonSerialized]
	public bool FreezeUpdate = false;

	/// <summary>
	/// If true, we don't filter for cross checking in the system when debugging/removing use of UnityEditor.
	/// </summary>
	[System.NonSerialized]
	public bool DoNotFilter = false;

	/// <summary>
	/// If true, we don't render for plane display when debugging/removing use of UnityEditor.
	/// </summary>
	[System.NonSerialized]
	public bool DoNotRender = false;

	#endregion

	/// <summary>
	/// The debug command buffer used to invoke debug shader drawing
	/// </summary>
	private CommandBuffer debugCommandBuffer;

	/// <summary>
	/// The debug material property block used to invoke debug shader drawing
	/// </summary>
	private MaterialPropertyBlock debugMaterialPropertyBlock;




	/// <summary>
	/// The rendererContextIndex for galaxy camera where this is hooked
	/// </summary>
	[SerializeField]
	private RendererContextIndex rendererContextIndex;

	/// <summary>
	/// The index in the scnene for multiple instance debugging
	/// </summary>
	[SerializeField]
	private int managerIndex = 0;

	/// <summary>
	/// If true, we will log each call of this script
	/// </summary>
	[SerializeField]
	private bool verbose = false;

	/// <summary>
	/// The disk rendering materials
	/// </summary>
	[SerializeField]
	private Material[] renderMaterials;

	/// <summary>
	/// The test disk expanding command from collision layer
	/// </summary>
	[SerializeField]
	private HxFxSystemManager.EvolvePart CollisionPass;

	/// <summary>
	/// The test disk expanding command from count layer
	/// </summary>
	[SerializeField]
	private HxFxSystemManager.EvolvePart CountPass;

	/// <summary>
	/// the test disk expanding command for repack from collisions layers
	/// </summary>
	[SerializeField]
	private HxFxSystemManager.EvolvePart RepackPass;

	/// <summary>
	/// the test disk filtering command for removing disk based on neighbours
	/// </summary>
	[SerializeField]
	private HxFxSystemManager.EvolvePart FilterPass;

	[SerializeField]
	private FilterMethod filterMethod;


	[SerializeField]
	private bool autoLoadAtStart;
	#endregion

	#region temp cpu part
	[SerializeField]
	private int maxDiskCount = 256;

	[SerializeField]
	private float maxDiskRadius = 100.0f;

	[SerializeField]
	private float maxDiskWidth = 10.0f;

	[SerializeField]
	private int diskMapUpscaledSubdivision = 64;

	[SerializeField]
	private Vector4 boundingBoxMin = new Vector4(-1000.0f, -10.0f, -1000.0f, 0.0f);

	[SerializeField]
	private Vector4 boundingBoxMax = new Vector4(1000.0f, 10.0f, 1000.0f, 500.0f);

	[SerializeField]
	private int collisionCount = 8192;

	#endregion

	private IPrimitiveMaskFilterService primitiveMaskFilterService;

	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

	public void DebugLoad()
	{
		return;
	}

	public void DebugUnload()
	{
		if (TextureDebug)
		{
			// The true flag lets DestroyImmediate destroy the texture even if it is an asset.
			Object.DestroyImmediate(TextureDebug, true);
			TextureDebug = null;
		}
	}

	#region Monobehaviour overrides
	protected void Update()
	{
		// Keys are only read when allowDebugKey is set: F8 toggles the debug material, F6 freeze,
		// F5 rendering and F4 filtering. Each press flips the flag.
		if (this.allowDebugKey)
		{
			if (Input.GetKeyDown(KeyCode.F8))
			{
				this.ShowDebugMaterial = !this.ShowDebugMaterial;
			}

			if (Input.GetKeyDown(KeyCode.F6))
			{
				this.FreezeUpdate = !this.FreezeUpdate;
			}

			if (Input.GetKeyDown(KeyCode.F5))
			{
				this.DoNotRender = !this.DoNotRender;
			}

			if (Input.GetKeyDown(KeyCode.F4))
			{
				this.DoNotFilter = !this.DoNotFilter;
			}
		}
	}

	private void OnPreCullHookDebug(Camera camera)
	{
		// Manage debugging material
		if (this.ShowDebugMaterial && this.debugMaterial != null)
		{
			// Created on the first frame the debug material is shown and attached to the camera
			// after forward alpha. It is detached and released when the debug view is turned off
			// or the material is missing.
			if (this.debugCommandBuffer == null)
			{
				this.debugCommandBuffer = new CommandBuffer();
				this.UsedCamera.AddCommandBuffer(CameraEvent.AfterForwardAlpha, this.debugCommandBuffer);
				this.debugMaterialPropertyBlock = new MaterialPropertyBlock();
			}

			this.debugCommandBuffer.Clear();

			this.encodedDiskBufferuint.AddToMaterialPropertyBlock(encodedDiskMaterialPropertyId, this.debugMaterialPropertyBlock); // Encoded disk data => for each disk will copy position, radius, width and alpha channel
			this.collisionBuffer.AddToMaterialPropertyBlock(inputCollisionBufferMaterialPropertyId, this.debugMaterialPropertyBlock); // Collision buffer => for each sector/region will write disk index
			this.countBuffer.AddToMaterialPropertyBlock(inputCountBufferMaterialPropertyId, this.debugMaterialPropertyBlock); // Count buffer => for each sector/region will write disk count with a small acumulator sum and sector offset state in second image

			this.debugMaterialPropertyBlock.SetVector(maxDiskValueMaterialPropertyId, this.maxDiskValues);
			this.debugMaterialPropertyBlock.SetVector(minBBoxShaderMaterialPropertyId, this.boundingBoxMin);
			this.debugMaterialPropertyBlock.SetVector(maxBBoxShaderMaterialPropertyId, this.boundingBoxMax);

			this.debugMaterialPropertyBlock.SetFloat(discCountMaterialPropertyId, this.diskToRenders.Count);
			this.debugMaterialPropertyBlock.SetFloat(collisionBufferSizeMaterialPropertyId, this.collisionBuffer.Size);
			this.debugMaterialPropertyBlock.SetVector(subDivisionMaterialPropertyId, new Vector4(
				this.diskMapUpscaledSubdivision, this.diskMapUpscaledSubdivision, 0.0f, 0.0f));

			// Draws debugMaterialVertexCount vertices with no mesh, so the shader alone places
			// them.
			this.debugCommandBuffer.DrawProcedural(Matrix4x4.identity, this.debugMaterial, 0, MeshTopology.Triangles,
				(int)this.debugMaterialVertexCount, 1, this.debugMaterialPropertyBlock);
		}
		else if (this.debugCommandBuffer != null)
		{
			this.UsedCamera.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, this.debugCommandBuffer);
			this.debugCommandBuffer.Release();
			this.debugCommandBuffer = null;
			this.debugMaterialPropertyBlock = null;
		}
	}
	#endregion

	#region Material property naming
	private static readonly string EncodedDiskBufferMaterialPropertyName = "_EncodedDisk";
	private static readonly string DiscCountMaterialPropertyName = "_DiskCount";

	private static readonly string MaxDiskValueMaterialPropertyName = "_MaxDiskValues";
	private static readonly string SubDivisionMaterialPropertyName = "_SubDivision";

	private static readonly string MinBBoxShaderParameterName = "_MinBBox";
	private static readonly string MaxBBoxShaderParameterName = "_MaxBBox";

	private static readonly string OutputCollisionBufferPropertyName = "_OutputCollision";
	private static readonly string CollisionBufferSizePropertyName = "_CollisionSize";
	private static readonly string InputCollisionBufferPropertyName = "_InputCollision";
	private static readonly string OutputCountBufferPropertyName = "_OutputCount";
	private static readonly string InputCountBufferPropertyName = "_InputCount";

	private static int encodedDiskMaterialPropertyId = -1;
	private static int discCountMaterialPropertyId = -1;
	private static int maxDiskValueMaterialPropertyId = -1;
	private static int subDivisionMaterialPropertyId = -1;
	private static int minBBoxShaderMaterialPropertyId = -1;
	private static int maxBBoxShaderMaterialPropertyId = -1;
	private static int inputCollisionBufferMaterialPropertyId = -1;
	private static int collisionBufferSizeMaterialPropertyId = -1;
	private static int inputCountBufferMaterialPropertyId = -1;

	private static int encodedDiskCSPropertyId = -1;
	private static int discCountMaterialCSPropertyId = -1;
	private static int maxDiskValueCSPropertyId = -1;
	private static int subDivisionCSPropertyId = -1;
	private static int minBBoxShaderCSPropertyId = -1;
	private static int maxBBoxShaderCSPropertyId = -1;
	private static int outputCollisionBufferCSPropertyId = -1;
	private static int collisionBufferSizeCSPropertyId = -1;
	private static int inputCollisionBufferCSPropertyId = -1;
	private static int outputCountBufferCSPropertyId = -1;
	private static int inputCountBufferCSPropertyId = -1;

	// Debug
	private static readonly int EncodedDiskPixelCount = 4;
	private static readonly int BufferCompatibilityTextureWidth = 64;

	private void InitParameterId()
	{
		// Property ids are static and shared by all instances. The first instance to load resolves
		// them, and -1 means not yet resolved. Material ids come from HxGlobalShaderState and
		// compute ids from EvolvePart, so each property has one of each, and the passes also
		// receive its name.
		if (DiskRendererManager.encodedDiskMaterialPropertyId == -1)
		{
			DiskRendererManager.encodedDiskMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.EncodedDiskBufferMaterialPropertyName);
			DiskRendererManager.discCountMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.DiscCountMaterialPropertyName);
			DiskRendererManager.maxDiskValueMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.MaxDiskValueMaterialPropertyName);
			DiskRendererManager.subDivisionMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.SubDivisionMaterialPropertyName);
			DiskRendererManager.minBBoxShaderMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.MinBBoxShaderParameterName);
			DiskRendererManager.maxBBoxShaderMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.MaxBBoxShaderParameterName);
			DiskRendererManager.inputCollisionBufferMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.InputCollisionBufferPropertyName);
			DiskRendererManager.collisionBufferSizeMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.CollisionBufferSizePropertyName);
			DiskRendererManager.inputCountBufferMaterialPropertyId = HxGlobalShaderState.PropertyToId(DiskRendererManager.InputCountBufferPropertyName);

			
			DiskRendererManager.encodedDiskCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.EncodedDiskBufferMaterialPropertyName);
			DiskRendererManager.discCountMaterialCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.DiscCountMaterialPropertyName);
			DiskRendererManager.maxDiskValueCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.MaxDiskValueMaterialPropertyName);
			DiskRendererManager.subDivisionCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.SubDivisionMaterialPropertyName);
			DiskRendererManager.minBBoxShaderCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.MinBBoxShaderParameterName);
			DiskRendererManager.maxBBoxShaderCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.MaxBBoxShaderParameterName);
			DiskRendererManager.outputCollisionBufferCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.OutputCollisionBufferPropertyName);
			DiskRendererManager.collisionBufferSizeCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.CollisionBufferSizePropertyName);
			DiskRendererManager.inputCollisionBufferCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.InputCollisionBufferPropertyName);
			DiskRendererManager.outputCountBufferCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.OutputCountBufferPropertyName);
			DiskRendererManager.inputCountBufferCSPropertyId = HxFxSystemManager.EvolvePart.GetStringId(DiskRendererManager.InputCountBufferPropertyName);
		}
	}

	#endregion

	#region Runtime data
	/// <summary>
	/// Gets a value indicating whether the disk renderer manager has been loaded or not
	/// </summary>
	public bool Loaded
	{
		get
		{
			return loaded;
		}
	}


	/// <summary>
	/// Gets the manager index.
	/// </summary>
	/// <value>The index of manager.</value>
	public int ManagerIndex
	{
		get
		{
			return this.managerIndex;
		}
	}

	/// <summary>
	/// Gets the used camera.
	/// </summary>
	/// <value>The used camera. Refer to rendererContextIndex set in Editor</value>
	public Camera UsedCamera
	{
		get
		{
			// Null before the hook is registered and after Unload.
			return (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null) ? this.cameraPreRenderHookHandlerWhereHookIsRegistered.WorldCamera : null;
		}
	}

	/// <summary>
	/// Whether the load method has been called
	/// </summary>
	private bool loaded;

	/// <summary>
	/// The encoded disk buffer (only uint version is supported because it's a more natural fit)
	/// </summary>
	private HxFxRWBuffer<uint> encodedDiskBufferuint;

	#endregion

	#region Temp CPU Render while testing
	/// <summary>
	/// The disk to render list that will be filled by either disk render manager
	/// </summary>
	private List<DiskToRender> diskToRenders = new List<DiskToRender>();

	/// <summary>
	/// The unused disk to render list that will be filled when releaseDisk
	/// </summary>
	private List<DiskToRender> unusedDiskToRenders = new List<DiskToRender>();

	/// <summary>
	/// The disk renderer list that will be filled by IDiskRenderer type elements
	/// </summary>
	private InplaceLinkedList<IDiskRenderer> diskRenderers = new InplaceLinkedList<IDiskRenderer>();

	/// <summary>
	/// The count buffer
	/// </summary>
	private HxFxRWBuffer<uint> countBuffer;

	/// <summary>
	/// The collision buffer
	/// </summary>
	private HxFxRWBuffer<uint> collisionBuffer;

	/// <summary>
	/// The filtered count buffer
	/// </summary>
	private HxFxRWBuffer<uint> filteredCountBuffer;

	/// <summary>
	/// The filtered collision buffer
	/// </summary>
	private HxFxRWBuffer<uint> filteredCollisionBuffer;

	/// <summary>
	/// The plane meshes used for tmp debugging
	/// </summary>
	private Mesh[] planeMeshes;

	/// <summary>
	/// used for tmp debugging of DoCountPass and DoRepackPass
	/// </summary>
	private MaterialPropertyBlock materialPropertyBlock;

	/// <summary>
	/// Used for optimized bounding box usage on computeShader sided code => remap [0-1]
	/// </summary>
	private Vector4 maxDiskValues;

	/// <summary>
	/// Used for optimized bounding box usage on computeShader sided code => remap [0-1] 16 and 8bit
	/// </summary>
	private Vector4 max16And8BitValueOverDiskValues;
	#endregion

	#region Disk request

	/// <summary>
	/// Creates a disk.
	/// </summary>
	/// <returns>The disk.</returns>
	/// <param name="position">Position.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="width">Width.</param>
	/// <param name="color">Color.</param>
	public DiskToRender CreateDisk(Vector2 position, float radius, float width, Color32 color)
	{
		// Reuses the most recently released disk and reinitialises it, so steady create/release
		// cycles allocate nothing. The disk is not rendered until ShowDisk adds it.
		if (this.unusedDiskToRenders.Count > 0)
		{
			DiskToRender lDiskToRender = this.unusedDiskToRenders[this.unusedDiskToRenders.Count - 1];
			this.unusedDiskToRenders.RemoveAt(this.unusedDiskToRenders.Count - 1);
			lDiskToRender.Init(this.managerIndex, position, radius, width, color);
			return lDiskToRender;
		}
		else
		{
			return new DiskToRender(this.managerIndex, position, radius, width, color);
		}
	}

	/// <summary>
	/// Releases the disk.
	/// </summary>
	/// <param name="diskToRender">Disk to render.</param>
	public void ReleaseDisk(DiskToRender diskToRender)
	{
		// Hiding first keeps diskToRenders free of pooled disks. The same disk must not be
		// released twice, or CreateDisk could hand it out twice.
		if (diskToRender.Visible)
		{
			this.HideDisk(diskToRender);
		}

		this.unusedDiskToRenders.Add(diskToRender);
	}

	/// <summary>
	/// Shows the disk.
	/// </summary>
	/// <param name="diskToRender">Disk to render.</param>
	public void ShowDisk(DiskToRender diskToRender)
	{
		this.diskToRenders.Add(diskToRender);
		// InternalIndex must stay equal to the disk's position in diskToRenders, since HideDisk
		// relies on it. A disk that is already visible must not be shown again, or it is listed
		// twice and only one entry is removed on hide.
		diskToRender.InternalIndex = this.diskToRenders.Count - 1;
		diskToRender.Visible = true;
	}

	/// <summary>
	/// Hides the disk.
	/// </summary>
	/// <param name="diskToRender">Disk to render.</param>
	public void HideDisk(DiskToRender diskToRender)
	{
		int lIndex = diskToRender.InternalIndex;
		// Swap-remove: the last visible disk moves into the hidden disk's slot and takes its
		// index. Removal is constant time, but the order of the list is not kept. Hiding the last
		// disk copies it onto itself before RemoveAt. The disk must currently be shown by this
		// manager, because with InternalIndex -1 the indexer throws.
		this.diskToRenders[lIndex] = this.diskToRenders[this.diskToRenders.Count - 1];
		this.diskToRenders[lIndex].InternalIndex = lIndex;

		this.diskToRenders.RemoveAt(this.diskToRenders.Count - 1);
		diskToRender.InternalIndex = -1;
		diskToRender.Visible = false;
	}
	#endregion

	#region Hook disk renderers

	/// <summary>
	/// Adds an hook.
	/// </summary>
	/// <param name="hookedObject">Hooked object.</param>
	public void AddHook(IDiskRenderer hookedObject)
	{
		// Registered renderers get OnPreRender from OnPreCullHook each frame while loaded.
		this.diskRenderers.Register(hookedObject, true);
	}

	/// <summary>
	/// Removes an hook.
	/// </summary>
	/// <param name="hookedObject">Hooked object.</param>
	public void RemoveHook(IDiskRenderer hookedObject)
	{
		this.diskRenderers.Unregister(hookedObject);
	}

	#endregion

	#region Load HxFx specialization for disks, including rendering material
	/// <summary>
	/// Loads the disk renderer manager without coroutine
	/// </summary>
	/// <remarks>
	/// This method do not use coroutine, it just returns true if loading was succesful
	/// </remarks>
	/// <returns>True if loaded</returns>
	public bool LoadNoCoroutine()
	{
		if (this.loaded)
		{
			return true;
		}

		CameraPreRenderHookHandler cameraPreRenderHookHandler = null;
		// Runs at most once: a missing handler returns false so the caller can retry later.
		while (cameraPreRenderHookHandler == null)
		{
			cameraPreRenderHookHandler = Services.GetService<CameraPreRenderHookHandler>((int)this.rendererContextIndex);
			if (cameraPreRenderHookHandler == null)
			{
				return false;
			}
		}

		// The hook is registered before the buffers exist. OnPreCullHook only uses them once
		// loaded is set at the end of this method.
		cameraPreRenderHookHandler.OnPreCullHook += this.OnPreCullHook;
		this.cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;

		InitUnityMesh();

		// Compute values later used in bounding box for disk map extraction
		this.maxDiskValues = new Vector4(
			this.maxDiskRadius, this.maxDiskWidth, 0.0f, 0.0f);

		// Scales that map disk radius and width to 16 and 8 bits. With radius 100 and width 10
		// they are 655.35, 6553.5, 2.55 and 25.5. maxDiskRadius and maxDiskWidth must be nonzero.
		this.max16And8BitValueOverDiskValues = new Vector4(
			ushort.MaxValue / this.maxDiskValues.x,
			ushort.MaxValue / this.maxDiskValues.y,
			byte.MaxValue / this.maxDiskValues.x, 
			byte.MaxValue / this.maxDiskValues.y);
	

		// Initialize str id
		this.InitParameterId();

		HxFxSystemManager.EvolvePart.LoadIFP(this.CollisionPass, false);
		HxFxSystemManager.EvolvePart.LoadIFP(this.CountPass, false);
		HxFxSystemManager.EvolvePart.LoadIFP(this.RepackPass, false);
		HxFxSystemManager.EvolvePart.LoadIFP(this.FilterPass, false);

		// Without the collision, count and repack passes no buffers are created. The manager still
		// counts as loaded below, so retrying stops and the buffers stay null.
		if (this.CollisionPass.IsValid && this.CountPass.IsValid && this.RepackPass.IsValid)
		{
			HxFxRwBufferOption lExtraOptionToRegister = HxFxRwBufferOption.CreateAsRenderTexture |
				HxFxRwBufferOption.DisableAutoMipMap | HxFxRwBufferOption.RenderTextureForceFilterModePoint;
			if (HxFxPlugin.DefaultSupportHxFxPlugin)
			{
				lExtraOptionToRegister |= HxFxRwBufferOption.ForceOneRenderTextureInRWBuffer;
			}

			// Four uints per disk slot: 256 disks give 1024 uints, laid out 64 wide.
			this.encodedDiskBufferuint = new HxFxRWBuffer<uint>("" + this.GetType() + ".encodedDiskBufferuint",
				this.maxDiskCount * DiskRendererManager.EncodedDiskPixelCount, 0, lExtraOptionToRegister,
				DiskRendererManager.BufferCompatibilityTextureWidth);
			this.encodedDiskBufferuint.Create(true);


			int lSubDivision = this.diskMapUpscaledSubdivision * this.diskMapUpscaledSubdivision;
			HxFxRwBufferOption lCountBufferRWOptions = HxFxRwBufferOption.CreateAsRenderTexture |
				HxFxRwBufferOption.DisableAutoMipMap | HxFxRwBufferOption.FloatingPointComponents;
			if (HxFxPlugin.DefaultSupportHxFxPlugin)
			{
				lCountBufferRWOptions |= HxFxRwBufferOption.ForceOneRenderTextureInRWBuffer;
			}

			// For 64 subdivisions this is 4096 * 2 + 2 + 64 + 4 = 8262 entries.
			int lCountImageSize = lSubDivision * 2 + 2 + this.diskMapUpscaledSubdivision + 4;
			this.countBuffer = new HxFxRWBuffer<uint>("" + this.GetType() + ".countBuffer", lCountImageSize, 0, lCountBufferRWOptions,
				DiskRendererManager.BufferCompatibilityTextureWidth);
			this.countBuffer.Create(true);

			// Holds collisionCount entries, 8192 by default. Its Size is passed to the shaders as
			// _CollisionSize.
			this.collisionBuffer = new HxFxRWBuffer<uint>("" + this.GetType() + ".collisionBuffer", this.collisionCount, 0,
				lCountBufferRWOptions, DiskRendererManager.BufferCompatibilityTextureWidth);
			this.collisionBuffer.Create(true);

			if (this.FilterPass.IsValid)
			{
				this.filteredCountBuffer = new HxFxRWBuffer<uint>("" + this.GetType() + ".filteredCountBuffer", lCountImageSize, 0, lCountBufferRWOptions,
					DiskRendererManager.BufferCompatibilityTextureWidth);
				this.filteredCountBuffer.Create(true);

				this.filteredCollisionBuffer = new HxFxRWBuffer<uint>("" + this.GetType() + ".filteredCollisionBuffer", this.collisionCount, 0,
					lCountBufferRWOptions, DiskRendererManager.BufferCompatibilityTextureWidth);
				this.filteredCollisionBuffer.Create(true);
			}
		}
		else
		{
			Cyrotor.Unity.Graphics.Diagnostics.LogError("Unable to load {0} {1} because compute pass are not defined", this.GetType(), this.gameObject.name);
		}

		this.loaded = true;
		this.DebugLoad();
		return true;
	}

	#endregion

	#region GalaxyViewTechniqueAncillary
	/// <summary>
	/// Only calls the base Awake when the manager is not loaded automatically at start
	/// </summary>
	protected override void Awake()
	{
		// When loading at start, OnEnable loads instead and the base Awake is skipped.
		if (!this.autoLoadAtStart)
		{
			base.Awake();
		}
	}

	/// <summary>
	/// Loads the manager when enabled if it is loaded automatically at start
	/// </summary>
	protected void OnEnable()
	{
		if (this.autoLoadAtStart)
		{
			// Loads synchronously when the camera hook is already available. Otherwise a coroutine
			// retries every frame.
			if (!this.LoadNoCoroutine())
			{
				this.StartCoroutine(this.Load());
			}
		}
	}
	#endregion
	#region IEnumerator Load
	/// <summary>
	/// Load the disk renderer manager
	/// </summary>
	/// <returns>The enunumerator</returns>
	public override IEnumerator Load()
	{
		// keep trying to load until succesful
		while (!this.LoadNoCoroutine())
		{
			// Retries each frame until the camera hook handler service is found.
			yield return null;
		}

		// yield load coroutine
		yield return this.StartCoroutine(base.Load());
	}
	#endregion

	#region Unload

	/// <summary>
	/// Tries the unload to free memory
	/// </summary>
	public override void Unload()
	{
		// unload
		this.DebugUnload();

		// Cleared before the hook is removed and the buffers are released.
		this.loaded = false;
		base.Unload();

		// Remove the hook from pre cull event
		if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= this.OnPreCullHook;
		}

		// UsedCamera returns null from here on.
		this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;

		// Release own mesh
		if (this.planeMeshes != null)
		{
			for (int i = 0; i < this.planeMeshes.Length; ++i)
			{
				Object.DestroyImmediate(this.planeMeshes[i]);
				this.planeMeshes[i] = null;
			}

			this.planeMeshes = null;
			this.materialPropertyBlock.Clear();
			this.materialPropertyBlock = null;
		}

		// Release buffers
		if (this.encodedDiskBufferuint != null)
		{
			this.encodedDiskBufferuint.Release();
			this.encodedDiskBufferuint = null;
		}

		if (this.countBuffer != null)
		{
			this.countBuffer.Release();
			this.countBuffer = null;
		}

		if (this.collisionBuffer != null)
		{
			this.collisionBuffer.Release();
			this.collisionBuffer = null;
		}

		if (this.filteredCountBuffer != null)
		{
			this.filteredCountBuffer.Release();
			this.filteredCountBuffer = null;
		}

		if(this.filteredCollisionBuffer != null)
		{
			this.filteredCollisionBuffer.Release();
			this.filteredCollisionBuffer = null;
		}

		this.primitiveMaskFilterService = null;
	}

	#endregion 

	#region OnPreCullHook main startup function called for expanding command buffers and rendering materials on planeMesh
	/// <summary>
	/// Function mostly called from where we register OnPreCullHook event hook.
	/// </summary>
	/// <remarks>
	/// <para>We do all the disk rendering when OnPreCullHook event invoke is registered</para>
	/// </remarks>
	/// <param name="camera">Camera.</param>
	protected void OnPreCullHook(Camera camera)
	{
		// While not loaded, only the debug material code below runs.
		if (this.loaded)
		{
			// Manage disc renderers
			this.diskRenderers.Start();
			// Every registered renderer is walked before encoding, so disks shown or hidden in
			// OnPreRender are in this frame's data. Next returns null after the last one, and End
			// must follow the walk.
			while (true)
			{
				IDiskRenderer lTmp = this.diskRenderers.Next();
				if (lTmp == null)
				{
					break;
				}

				lTmp.OnPreRender(camera);
			}

			this.diskRenderers.End();

			// Check if this magic effect can render to this mask
			ulong lMask = GameManager.Preferences.GameGraphicSettings.PrimitiveLayerMask;
			if (this.primitiveMaskFilterService == null)
			{
				// Looked up again every frame until found. Until then only the preference mask
				// applies.
				this.primitiveMaskFilterService = Services.GetService<IPrimitiveMaskFilterService>((int)this.rendererContextIndex);
			}

			if (this.primitiveMaskFilterService != null)
			{
				lMask &= this.primitiveMaskFilterService.GetCurrentPrimitiveMask();
			}

			// Rendering only continues if the value 512 is set in the preference mask and also in
			// the filter service's current mask when that service is found. The disk renderers
			// above have already been called even when this returns.
			if ((lMask & 512ul) == 0ul)
			{
				return;//No need to render, not registered in the mask
			}

			// Update ?
			if (!this.FreezeUpdate)
			{
				this.FillDiskData();
				if (this.CountPass.IsValid && this.RepackPass.IsValid && this.CollisionPass.IsValid)
				{
					// Each pass below reads through SetBackBuffer and writes through
					// SetFrontBuffer, so the Switch calls between passes choose which side the
					// next pass reads. Per update the collision buffer is switched an even number
					// of times (two, or four with filtering) and the count buffer an odd number
					// (three, or five). Moving or dropping one changes what the shaders and the
					// drawing read.
					this.collisionBuffer.Switch();
					this.countBuffer.Apply();
					this.countBuffer.ApplyToBack();
					int lDiskCount = this.diskToRenders.Count;

					this.CollisionPass.SetVector(DiskRendererManager.maxDiskValueCSPropertyId, DiskRendererManager.MaxDiskValueMaterialPropertyName, this.maxDiskValues, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
					this.CollisionPass.SetVector(DiskRendererManager.minBBoxShaderCSPropertyId, DiskRendererManager.MinBBoxShaderParameterName, this.boundingBoxMin, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
					this.CollisionPass.SetVector(DiskRendererManager.maxBBoxShaderCSPropertyId, DiskRendererManager.MaxBBoxShaderParameterName, this.boundingBoxMax, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
					this.CollisionPass.SetVector(DiskRendererManager.subDivisionCSPropertyId, DiskRendererManager.SubDivisionMaterialPropertyName, new Vector4(this.diskMapUpscaledSubdivision, this.diskMapUpscaledSubdivision, 0.0f, 0.0f), HxFxSystemManager.EvolvePart.SetUniformOptions.None);

					this.CollisionPass.SetInt(DiskRendererManager.discCountMaterialCSPropertyId, DiskRendererManager.DiscCountMaterialPropertyName, lDiskCount, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
					this.CollisionPass.SetInt(DiskRendererManager.collisionBufferSizeCSPropertyId, DiskRendererManager.CollisionBufferSizePropertyName, this.collisionBuffer.Size, HxFxSystemManager.EvolvePart.SetUniformOptions.None);

					this.CollisionPass.SetFrontBuffer(DiskRendererManager.encodedDiskCSPropertyId, DiskRendererManager.EncodedDiskBufferMaterialPropertyName, this.encodedDiskBufferuint, HxFxSystemManager.EvolvePart.SetUniformOptions.UseEvolveMaterial | HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
					this.CollisionPass.SetFrontBuffer(DiskRendererManager.outputCollisionBufferCSPropertyId, DiskRendererManager.OutputCollisionBufferPropertyName, this.collisionBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
					this.CollisionPass.SetFrontBuffer(DiskRendererManager.outputCountBufferCSPropertyId, DiskRendererManager.OutputCountBufferPropertyName, this.countBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);

					// With no disks the collision dispatch is skipped, since it would have zero
					// groups. The count and repack passes still run.
					if (lDiskCount > 0)
					{
						// Rounds disk count over threads per group up. With 8 x 8 blocks and 200
						// disks, 200 / 64 = 3, and 3 * 64 = 192 < 200, so 4 groups.
						int lGroupCount = this.CollisionPass.BlockWidth * this.CollisionPass.BlockHeight;
						int lZCount = lDiskCount / lGroupCount;
						if (lZCount * lGroupCount < lDiskCount)
						{
							++lZCount;
						}

						this.CollisionPass.Dispatch(1, lZCount, 1);
					}

					// The count pass reads the count data the collision pass just wrote.
					this.countBuffer.Switch();
					this.DoCountPass();

					// Repack reads the collision output and the count pass output.
					this.collisionBuffer.Switch();
					this.countBuffer.Switch();
					this.DoRepackPass();

					// Filter pass
					if (!this.DoNotFilter && this.FilterPass.IsValid)
					{
						// Set backbuffers
						this.collisionBuffer.Switch();
						this.countBuffer.Apply();

						this.FilterPass.SetVector(DiskRendererManager.maxDiskValueCSPropertyId, DiskRendererManager.MaxDiskValueMaterialPropertyName, this.maxDiskValues, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
						this.FilterPass.SetVector(DiskRendererManager.minBBoxShaderCSPropertyId, DiskRendererManager.MinBBoxShaderParameterName, this.boundingBoxMin, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
						this.FilterPass.SetVector(DiskRendererManager.maxBBoxShaderCSPropertyId, DiskRendererManager.MaxBBoxShaderParameterName, this.boundingBoxMax, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
						this.FilterPass.SetVector(DiskRendererManager.subDivisionCSPropertyId, DiskRendererManager.SubDivisionMaterialPropertyName, new Vector4(this.diskMapUpscaledSubdivision, this.diskMapUpscaledSubdivision, 0.0f, 0.0f), HxFxSystemManager.EvolvePart.SetUniformOptions.None);

						this.FilterPass.SetInt(DiskRendererManager.discCountMaterialCSPropertyId, DiskRendererManager.DiscCountMaterialPropertyName, lDiskCount, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
						this.FilterPass.SetInt(DiskRendererManager.collisionBufferSizeCSPropertyId, DiskRendererManager.CollisionBufferSizePropertyName, this.collisionBuffer.Size, HxFxSystemManager.EvolvePart.SetUniformOptions.None);

						this.FilterPass.SetFrontBuffer(DiskRendererManager.encodedDiskCSPropertyId, DiskRendererManager.EncodedDiskBufferMaterialPropertyName, this.encodedDiskBufferuint, HxFxSystemManager.EvolvePart.SetUniformOptions.UseEvolveMaterial | HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);

						this.FilterPass.SetBackBuffer(DiskRendererManager.inputCountBufferCSPropertyId, DiskRendererManager.InputCountBufferPropertyName, this.countBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseEvolveMaterial | HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
						this.FilterPass.SetFrontBuffer(DiskRendererManager.outputCountBufferCSPropertyId, DiskRendererManager.OutputCountBufferPropertyName, this.countBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);

						this.FilterPass.SetBackBuffer(DiskRendererManager.inputCollisionBufferCSPropertyId, DiskRendererManager.InputCollisionBufferPropertyName, this.collisionBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseEvolveMaterial | HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
						this.FilterPass.SetFrontBuffer(DiskRendererManager.outputCollisionBufferCSPropertyId, DiskRendererManager.OutputCollisionBufferPropertyName, this.collisionBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
						int lThreadNumberForFilter = this.FilterPass.BlockWidth;
						int lBlockVerticalNumberForFilter = this.FilterPass.BlockHeight;

						// Group per cell
						if (this.filterMethod == FilterMethod.filterPerCell)
						{
							lThreadNumberForFilter = this.diskMapUpscaledSubdivision / this.FilterPass.BlockWidth;
							lBlockVerticalNumberForFilter = this.diskMapUpscaledSubdivision / this.FilterPass.BlockHeight;
							if (lThreadNumberForFilter * this.FilterPass.BlockWidth < this.diskMapUpscaledSubdivision)
							{
								++lThreadNumberForFilter;
							}

							if (lBlockVerticalNumberForFilter * this.FilterPass.BlockHeight < this.diskMapUpscaledSubdivision)
							{
								++lBlockVerticalNumberForFilter;
							}
						}

						this.FilterPass.Dispatch(lThreadNumberForFilter, lBlockVerticalNumberForFilter, 1);

						this.countBuffer.Switch();
						this.countBuffer.Apply();

						this.DoCountPass();

						this.collisionBuffer.Switch();
					
						this.countBuffer.Switch();

						this.DoRepackPass();
					}

					// Move back current front buffer to front for rendering and next iteration
					this.countBuffer.Switch();
				}

				// Skipped while frozen, so drawing reuses the last values. Buffers are bound only
				// if the encoded buffer was created.
				this.materialPropertyBlock.SetVector(DiskRendererManager.maxDiskValueMaterialPropertyId, this.maxDiskValues);
				this.materialPropertyBlock.SetVector(DiskRendererManager.minBBoxShaderMaterialPropertyId, this.boundingBoxMin);
				this.materialPropertyBlock.SetVector(DiskRendererManager.maxBBoxShaderMaterialPropertyId, this.boundingBoxMax);
				this.materialPropertyBlock.SetVector(DiskRendererManager.subDivisionMaterialPropertyId, new Vector4(this.diskMapUpscaledSubdivision, this.diskMapUpscaledSubdivision, 0.0f, 0.0f));
				if(this.encodedDiskBufferuint != null)
				{
					this.collisionBuffer.AddToMaterialPropertyBlock(DiskRendererManager.inputCollisionBufferMaterialPropertyId, this.materialPropertyBlock); // Collision buffer
					this.countBuffer.AddToMaterialPropertyBlock(DiskRendererManager.inputCountBufferMaterialPropertyId, this.materialPropertyBlock); // Count buffer
					this.encodedDiskBufferuint.AddToMaterialPropertyBlock(DiskRendererManager.encodedDiskMaterialPropertyId, this.materialPropertyBlock); // Encoded disk
					this.materialPropertyBlock.SetFloat(DiskRendererManager.collisionBufferSizeMaterialPropertyId, this.collisionBuffer.Size);
				}
			}

			// DRAW PART
			if (!this.DoNotRender)
			{
				// Every material is drawn on every plane mesh with the same property block. These
				// draws still happen while frozen.
				for (int j = 0; j < this.renderMaterials.Length; ++j)
				{
					for (int i = 0; i < this.planeMeshes.Length; ++i)
					{
						Graphics.DrawMesh(this.planeMeshes[i], Matrix4x4.identity, this.renderMaterials[j], 0, camera, 0, this.materialPropertyBlock);
					}
				}
			}
		} //End loaded

		// Manage debugging material
		this.OnPreCullHookDebug(camera);
	}

	/// <summary>
	/// Hxfx dispatch compute shader integrating hit over each ray per cell
	/// </summary>
	private void DoCountPass()
	{
		this.CountPass.SetBackBuffer(DiskRendererManager.inputCountBufferCSPropertyId, DiskRendererManager.InputCountBufferPropertyName, this.countBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseEvolveMaterial | HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
		this.CountPass.SetFrontBuffer(DiskRendererManager.outputCountBufferCSPropertyId, DiskRendererManager.OutputCountBufferPropertyName, this.countBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
		this.CountPass.SetVector(DiskRendererManager.subDivisionCSPropertyId, DiskRendererManager.SubDivisionMaterialPropertyName, new Vector4(this.diskMapUpscaledSubdivision, this.diskMapUpscaledSubdivision, 0.0f, 0.0f), HxFxSystemManager.EvolvePart.SetUniformOptions.None);

		int lGroupCount = this.CountPass.BlockWidth * this.CountPass.BlockHeight;
		// Same rounding up over the grid size: 64 subdivisions over 8 x 8 = 64 threads gives one
		// group.
		int lZCount = this.diskMapUpscaledSubdivision / lGroupCount;
		if (lZCount * lGroupCount < this.diskMapUpscaledSubdivision)
		{
			++lZCount;
		}

		this.CountPass.Dispatch(1, lZCount, 1);
	}

	/// <summary>
	/// Dispatch for Repacking the remaining disk to render for the next iteration
	/// </summary>
	/// <remarks>
	/// This shader must be executed 64 times in order to avoid memory race or conflict in bufffer
	///  we need to load the starId (16bit) followed by the position (16bit)
	/// We know that there is 8x8= 64 writer
	/// We will write at the start of the texture a "static disk offset state" to represent the state of the array across the 8x8 bock id
	/// in adding at the same time if > then the nb disk to write than stop
	/// </remarks>
	private void DoRepackPass()
	{
		// Set backbuffers full disk data image
		int lDiskCount = this.diskToRenders.Count;

		this.RepackPass.SetBackBuffer(DiskRendererManager.inputCountBufferCSPropertyId, DiskRendererManager.InputCountBufferPropertyName, this.countBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseEvolveMaterial | HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
		this.RepackPass.SetFrontBuffer(DiskRendererManager.outputCountBufferCSPropertyId, DiskRendererManager.OutputCountBufferPropertyName, this.countBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
		this.RepackPass.SetBackBuffer(DiskRendererManager.inputCollisionBufferCSPropertyId, DiskRendererManager.InputCollisionBufferPropertyName, this.collisionBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseEvolveMaterial | HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
		this.RepackPass.SetFrontBuffer(DiskRendererManager.outputCollisionBufferCSPropertyId, DiskRendererManager.OutputCollisionBufferPropertyName, this.collisionBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.UseMaterial);
		this.RepackPass.SetInt(DiskRendererManager.discCountMaterialCSPropertyId, DiskRendererManager.DiscCountMaterialPropertyName, lDiskCount, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
		this.RepackPass.SetVector(DiskRendererManager.subDivisionCSPropertyId, DiskRendererManager.SubDivisionMaterialPropertyName, new Vector4(this.diskMapUpscaledSubdivision, this.diskMapUpscaledSubdivision, 0.0f, 0.0f), HxFxSystemManager.EvolvePart.SetUniformOptions.None);
		// Fixed at 8 x 8 groups whatever the disk count, matching the 64 writers in the remarks
		// above.
		this.RepackPass.Dispatch(8, 8, 1);
	}

	#endregion

	#region CPU debug
	/// <summary>
	/// Inits the unity Disk rendering meshed =>
	/// Note that we split the view into several planes in order to stay under the vertex limit of a mesh
	/// </summary>
	private void InitUnityMesh()
	{
		List<Mesh> lPlanes = new List<Mesh>();
		int lcurrSector = 0;
		int lTargetSector = 0;
		int lMaxVertCount = (65000);
		while (lTargetSector < this.diskMapUpscaledSubdivision)
		{
			// Grows the band one row at a time while the rows with the next one added, times
			// subdivision, times 4 vertices stay under 65000. Each band spans the full width. With 64
			// subdivisions, 64 rows take 16384 vertices, so one mesh holds the whole grid. The
			// subdivision must stay under 16250, or no row fits and the outer loop never advances.
			for (; ((lTargetSector - lcurrSector + 1) * this.diskMapUpscaledSubdivision * 4) < lMaxVertCount && lTargetSector < this.diskMapUpscaledSubdivision; ++lTargetSector) ;

			lPlanes.Add(this.CreateUnityMesh(0, lcurrSector, this.diskMapUpscaledSubdivision, lTargetSector));
			lcurrSector = lTargetSector;
		}

		this.planeMeshes = lPlanes.ToArray();
		lPlanes.Clear();
	}

	/// <summary>
	/// Creates the unity mesh.
	/// </summary>
	/// <returns>The unity mesh.</returns>
	/// <param name="startSectorX">Start sector x.</param>
	/// <param name="startSectorY">Start sector y.</param>
	/// <param name="endSectorX">End sector x.</param>
	/// <param name="endSectorY">End sector y.</param>
	private Mesh CreateUnityMesh(int startSectorX, int startSectorY, int endSectorX, int endSectorY)
	{
		if (this.verbose)
		{
			Cyrotor.Diagnostics.Log("DiskRendererManager.Creating Mesh {0}-{1} to {2}-{3}", startSectorX, startSectorY, endSectorX, endSectorY);
		}

		Mesh lPlaneMesh = new Mesh();
		lPlaneMesh.name = "DiskRendererManager.planeMesh";
		// A new block is created for every mesh. The one made last is kept and shared by all
		// draws.
		this.materialPropertyBlock = new MaterialPropertyBlock();

		int lDiskSector = this.diskMapUpscaledSubdivision;

		int lWidth = endSectorX - startSectorX;
		int lHeight = endSectorY - startSectorY;

		int lVertexCount = 4 * lWidth * lHeight;
		int lIndexCount = 6 * lWidth * lHeight;

		Vector3[] vertices = new Vector3[lVertexCount];
		Vector2[] uvs = new Vector2[lVertexCount];
		Color32[] colors = new Color32[lVertexCount];
		int[] indices = new int[lIndexCount];

		int lHighByte = 255;
		int lLowByte = 65280;
		for (int y = 0; y < lHeight; ++y)
		{
			for (int x = 0; x < lWidth; ++x)
			{
				int lStartVertexIndex = (x + y * lWidth) * 4;
				int lStartIndicesIndex = (x + y * lWidth) * 6;
				int lSectorX = x + startSectorX;
				int lSectorY = y + startSectorY;
				// Each cell's vertex colour carries its sector coordinates: r and g are the low
				// and high byte of x, b and a the same for y. Sector x 300 gives r 44, g 1.
				Color32 lColor = new Color32((byte)((lSectorX & lHighByte)), (byte)((lSectorX & lLowByte) >> 8), (byte)((lSectorY & lHighByte)), (byte)((lSectorY & lLowByte) >> 8));
				for (int i = 0; i < 4; ++i)
				{
					// Vertices lie in the unit square on XZ, with cell corners at sector /
					// subdivision. i = 0..3 gives corners (0,0), (1,0), (0,1), (1,1).
					vertices[lStartVertexIndex + i] = new Vector3((lSectorX + i % 2) / (float)lDiskSector, 0.0f, (lSectorY + i / 2) / (float)lDiskSector);
					uvs[lStartVertexIndex + i] = new Vector2(i % 2, i / 2);
					colors[lStartVertexIndex + i] = lColor;
				}

				// Two triangles per cell, 0-1-3 and 0-3-2.
				indices[lStartIndicesIndex] = lStartVertexIndex;
				indices[lStartIndicesIndex + 1] = lStartVertexIndex + 1;
				indices[lStartIndicesIndex + 2] = lStartVertexIndex + 3;
				indices[lStartIndicesIndex + 3] = lStartVertexIndex;
				indices[lStartIndicesIndex + 4] = lStartVertexIndex + 3;
				indices[lStartIndicesIndex + 5] = lStartVertexIndex + 2;
			}
		}

		lPlaneMesh.vertices = vertices;
		lPlaneMesh.colors32 = colors;
		lPlaneMesh.uv = uvs;
		lPlaneMesh.SetIndices(indices, MeshTopology.Triangles, 0);

		// Set after the vertices, since assigning vertices recalculates the bounds. These fixed
		// bounds are what culling uses.
		lPlaneMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
		return lPlaneMesh;
	}
	#endregion
	#region FillMap

	/// <summary>
	/// Fills the disk texture
	/// </summary>
	private void FillDiskData()
	{
		if(this.encodedDiskBufferuint != null)
		{
			// Filled before Apply, and this runs before the collision pass reads the buffer.
			uint[] lUintBuffer = this.encodedDiskBufferuint.WriteContent;
			this.FillDiskData(lUintBuffer);
			this.encodedDiskBufferuint.Apply();
		}
	}

	/// <summary>
	/// Fills the disk data into the given uint buffer
	/// </summary>
	/// <param name="uintBuffer">The buffer we will write the disk data into</param>
	private void FillDiskData(uint[] uintBuffer)
	{
		Vector4 lMinBBox = this.boundingBoxMin;
		Vector4 lMaxMinBBox = this.boundingBoxMax - this.boundingBoxMin;
		float f16BitMax = ushort.MaxValue;
		int i16BitMax = System.UInt16.MaxValue;
		Vector4 lDiskMapBoundMultiplier = new Vector4(
			f16BitMax / lMaxMinBBox.x, f16BitMax / lMaxMinBBox.y, f16BitMax / lMaxMinBBox.z, f16BitMax / lMaxMinBBox.w);

		int lDiskCount = this.diskToRenders.Count;
		//Check if we are not exeeding the parameters for this implementation
		int lMaxPixelCountAvailable = uintBuffer.Length / DiskRendererManager.EncodedDiskPixelCount - 1;

		// Capacity is one slot less than the buffer holds because slot 0 is skipped. With
		// maxDiskCount 256 the buffer has 1024 uints, which is 256 slots, so at most 255 disks are
		// encoded. Disks beyond that are not written.
		int lLength = lDiskCount < lMaxPixelCountAvailable ? lDiskCount : lMaxPixelCountAvailable;

		Vector4 lMultiplier16 = lDiskMapBoundMultiplier;
		Vector4 lMultiplier18 = this.max16And8BitValueOverDiskValues;
		for (int planetIndex = 0; planetIndex < lLength; ++planetIndex)
		{
			DiskToRender lDebugDisk = this.diskToRenders[planetIndex];
			// Disk i goes to slot i + 1, four uints per slot starting at uint (i + 1) * 4. Slot 0
			// is never written here.
			int lOffsetIndex = planetIndex + 1;
			// Positions are remapped from the bounding box to 0..65535 and clamped. With the
			// default box x -1000..1000 the multiplier is 65535 / 2000 = 32.7675, so x = 0 gives
			// (0 + 1000) * 32.7675 = 32767. The disk's 2D y is measured against the box's z range.
			// The box must be wider than zero on x and z, or the multiplier is infinite.
			int x = (int)((lDebugDisk.Position.x - lMinBBox.x) * lMultiplier16.x);
			x = x > 0 ? (x < i16BitMax ? x : i16BitMax) : (0);
			int z = (int)((lDebugDisk.Position.y - lMinBBox.z) * lMultiplier16.z);
			z = z > 0 ? (z < i16BitMax ? z : i16BitMax) : (0);
			// Radius and Radius2 share the scale 65535 / maxDiskRadius. With 100, a radius of 50
			// gives 32767, anything at or above maxDiskRadius clamps to 65535, and negatives clamp
			// to 0.
			int r = (int)(lDebugDisk.Radius * lMultiplier18.x);
			r = r > 0 ? (r < i16BitMax ? r : i16BitMax) : (0);
			int r2 = (int)(lDebugDisk.Radius2 * lMultiplier18.x);
			r2 = r2 > 0 ? (r2 < i16BitMax ? r2 : i16BitMax) : (0);
			// Width uses 65535 / maxDiskWidth. With 10, a width of 5 gives 32767.
			int w = (int)(lDebugDisk.Width * lMultiplier18.y);
			w = w > 0 ? (w < i16BitMax ? w : i16BitMax) : (0);

			int lUintIndex = lOffsetIndex * DiskRendererManager.EncodedDiskPixelCount;
			// The low 16 bits hold x and the high 16 bits hold z.
			uintBuffer[lUintIndex] = (uint)x | (uint)z << 16; // Position
			uintBuffer[lUintIndex + 1] = (uint)r | (uint)r2 << 16; // Radius and exterior radius
			uintBuffer[lUintIndex + 2] = (uint)w << 16; // Width + format not used + system sector/zone id
			// Byte order from low to high is r, g, b, a.
			uintBuffer[lUintIndex + 3] = lDebugDisk.Color.r | (uint)lDebugDisk.Color.g << 8 | (uint)lDebugDisk.Color.b << 16 | (uint)lDebugDisk.Color.a << 24; // R+G+B+A
		}
	}
	#endregion
}
