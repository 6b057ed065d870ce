/*
 * Records a Unity CommandBuffer that blurs either the full camera frame or one screen rectangle.
 * The buffer grabs the frame, downscales it into the first of two ping-pong render textures, then
 * runs the preset's blur passes, alternating between the two textures. The final texture is
 * exposed as BlurTexture and set as a global shader texture. RefreshCommandBuffer always records
 * the steps in this order: size the textures, grab, downscale, blur. It reruns when Preset or
 * BlurZone change or when the preset reports a content change. Apply only queues the already
 * recorded buffer onto an AgeCommandBuffer layer.
 */
using System;

using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;
using UnityEngine.Rendering;


public class GuiBlur
{
	[Serializable]
	public struct BlurData
	{
		public string Name;

		public Shader BlurShader;

		public GuiBlurQualityPreset Preset;

		public bool IsFullscreen { get; set; }
	}

	/// <summary>
	/// Pass indexes used as the shaderPass argument of DrawMesh, so each value selects that pass of
	/// BlurShader by position.
	/// </summary>
	public static int GrabPass = 0;

	public static int DownScalePass = 1;

	public static int HBlurPass = 2;

	public static int VBlurPass = 3;

	public static int UpscaleDrawPass = 4;

	public static string GrabBlurTextureSizeShaderParam = "_GrabBlurSize";

	public static string BlurTextureSizeShaderParam = "_GuiBlurTexSize";

	public static string BlurSettingsShaderParam = "_GuiBlurSettings";

	public static string BlurRenderTextureName = "_GuiBlurTex";

	/// <summary>
	/// Filled from the names above in Init. They are static, so every instance rewrites them with
	/// the same ids.
	/// </summary>
	public static int GrabBlurTextureSizeShaderParamId;

	public static int BlurTextureSizeShaderParamId;

	public static int BlurSettingsShaderParamId;

	public static int BlurRTNameId;

	private BlurData data;

	private Rect blurZone;

	/// <summary>
	/// Index of the render texture the next draw targets; SwitchRT flips it between 0 and 1.
	/// </summary>
	private int currentRTIndex;

	private RenderTexture[] renderTextures;

	private RenderTargetIdentifier[] renderTextureIds;

	private Mesh quadMesh;

	private Material blurMaterial;

	private Camera overrideCamera;

	private MaterialPropertyBlock propertyBlock;

	private CommandBuffer commandBuffer;

	/// <summary>
	/// The preset-changed subscription moves from the old preset to the new one before rebuilding.
	/// Assigning the same preset unsubscribes, resubscribes and still rebuilds.
	/// </summary>
	public GuiBlurQualityPreset Preset
	{
		get
		{
			return this.data.Preset;
		}
		set
		{
			if (data.Preset != null)
			{
				data.Preset.OnPresetChanged -= OnPresetContentChanged;
			}
			this.data.Preset = value;
			if (data.Preset != null)
			{
				data.Preset.OnPresetChanged += OnPresetContentChanged;
			}
			this.RefreshCommandBuffer();
		}
	}

	public Rect BlurZone
	{
		get
		{
			return this.blurZone;
		}
		set
		{
			// Rebuilds only on a real change, since the zone drives texture size and the grab
			// rectangle recorded in the buffer.
			if (this.blurZone != value)
			{
				this.blurZone = value;
				this.RefreshCommandBuffer();
			}
		}
	}

	/// <summary>
	/// Set by SwitchRT to the texture the last recorded draw wrote.
	/// </summary>
	public RenderTargetIdentifier BlurTextureId { get; set; }

	public CommandBuffer CommandBuffer
	{
		get
		{
			return this.commandBuffer;
		}
	}

	public RenderTexture BlurTexture { get; private set; }

	public Camera Camera
	{
		get
		{
			// Falls back to the render manager's default camera when none was passed to the
			// constructor.
			return this.overrideCamera != null ? this.overrideCamera : AgeRenderManager.Instance.DefaultUnityCamera;
		}
	}

	private RenderTargetIdentifier MainRenderTextureId
	{
		get
		{
			return this.renderTextureIds[this.currentRTIndex];
		}
	}

	private RenderTexture MainRenderTexture
	{
		get
		{
			return this.renderTextures[this.currentRTIndex];
		}
	}

	private Material BlurMaterial
	{
		get
		{
			if (this.blurMaterial == null)
			{
				this.blurMaterial = new Material(this.data.BlurShader);
			}
			return this.blurMaterial;
		}
	}

	private Mesh QuadMesh
	{
		get
		{
			if (this.quadMesh == null)
			{
				this.CreateQuadMesh();
			}
			return this.quadMesh;
		}
	}

	/// <summary>
	/// Init runs immediately, so with a preset in data the textures and buffer are built during
	/// construction.
	/// </summary>
	public GuiBlur(BlurData data, Camera overrideCamera = null)
	{
		this.data = data;
		this.overrideCamera = overrideCamera;
		this.Init();
	}

	~GuiBlur()
	{
		if (this.Preset != null)
		{
			this.Preset.OnPresetChanged -= OnPresetContentChanged;
		}
	}

	/// <summary>
	/// Uses the zone size, or the camera's pixel size when fullscreen, then scales it by
	/// DownscaleCoef when downscaling is on. A 1920x1080 camera with coefficient 0.5 gives 960x540.
	/// Preset is dereferenced, and RefreshCommandBuffer reaches this only after its null check.
	/// </summary>
	public Vector2 GetTextureSize()
	{
		Vector2 size = BlurZone.size;
		if (data.IsFullscreen)
		{
			Camera camera = this.Camera;
			size.x = camera.pixelWidth;
			size.y = camera.pixelHeight;
		}
		if (Preset.UseDownscale)
		{
			size = Preset.DownscaleCoef * size;
		}
		return size;
	}

	/// <summary>
	/// Returns the zone as x, y, width, height divided by the camera pixel size. For example, zone
	/// (480, 270, 960, 540) on a 1920x1080 camera gives (0.25, 0.25, 0.5, 0.5).
	/// </summary>
	public Vector4 GetGrabTextureZone()
	{
		if (data.IsFullscreen)
		{
			return new Vector4(0f, 0f, 1f, 1f);
		}
		Camera camera = this.Camera;
		return new Vector4(this.BlurZone.x / camera.pixelWidth, this.BlurZone.y / camera.pixelHeight, this.BlurZone.width / camera.pixelWidth, this.BlurZone.height / camera.pixelHeight);
	}

	/// <summary>
	/// Maps a screen rect into the blur zone's unit space using the zone size before downscaling.
	/// For example, zone (100, 100, 200, 100) inside blur zone (0, 0, 400, 200) gives (0.25, 0.5,
	/// 0.5, 0.5).
	/// </summary>
	public Rect GetTextureCoordinates(Rect zone)
	{
		Vector2 textureSize = this.BlurZone.size;
		Rect result = new Rect((zone.x - this.BlurZone.x) / textureSize.x, (zone.y - this.BlurZone.y) / textureSize.y, zone.width / textureSize.x, zone.height / textureSize.y);
		return result;
	}

	public virtual void Init()
	{
		GuiBlur.GrabBlurTextureSizeShaderParamId = Shader.PropertyToID(GrabBlurTextureSizeShaderParam);
		GuiBlur.BlurTextureSizeShaderParamId = Shader.PropertyToID(BlurTextureSizeShaderParam);
		GuiBlur.BlurSettingsShaderParamId = Shader.PropertyToID(BlurSettingsShaderParam);
		GuiBlur.BlurRTNameId = Shader.PropertyToID(BlurRenderTextureName);
		// Forces texture creation on the first build.
		this.RefreshCommandBuffer(true);
		if (this.Preset != null)
		{
			this.Preset.OnPresetChanged += OnPresetContentChanged;
		}
	}

	public virtual void Apply(AgeCommandBuffer ageCommandBuffer, uint layerIndex = 1u)
	{
		AgeRenderDataId packetId = ageCommandBuffer.ExecuteCommandBuffer(this.commandBuffer, layerIndex);
	}

	public void ForceRefresh()
	{
		this.RefreshCommandBuffer(false);
	}

	/// <summary>
	/// Nothing is recorded until a preset exists. The buffer is cleared and fully re-recorded, and
	/// the textures are sized first because the later steps record their ids.
	/// </summary>
	protected virtual void RefreshCommandBuffer(bool forceCreateRT = false)
	{
		if (this.Preset == null)
		{
			return;
		}
		if (this.commandBuffer == null)
		{
			this.commandBuffer = new CommandBuffer();
			this.commandBuffer.name = "GuiBlur";
		}
		this.commandBuffer.Clear();
		this.CheckRenderTextures(this.commandBuffer, forceCreateRT);
		this.GrabFrame(this.commandBuffer);
		this.Downscale(this.commandBuffer);
		this.DoBlur(this.commandBuffer);
	}

	protected virtual void CheckRenderTextures(CommandBuffer commandBuffer, bool forceCreateRT = false)
	{
		// Sizes are truncated and clamped to at least 1 pixel, so 960.7 becomes 960 and 0.4
		// becomes 1. Only the texture at currentRTIndex is checked against the new size, but both
		// are resized together.
		Vector2 textureSize = this.GetTextureSize();
		int width = Math.Max(1, (int)textureSize.x);
		int height = Math.Max(1, (int)textureSize.y);
		if (forceCreateRT || this.renderTextures == null || this.renderTextures.Length != 2 || this.MainRenderTexture == null || this.MainRenderTexture.width != width || this.MainRenderTexture.height != height)
		{
			if (this.renderTextures == null || this.renderTextures.Length != 2)
			{
				this.renderTextures = new RenderTexture[2];
				this.renderTextureIds = new RenderTargetIdentifier[2];
			}
			for (int i = 0; i < this.renderTextures.Length; i++)
			{
				if (this.renderTextures[i] == null)
				{
					this.renderTextures[i] = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
					this.renderTextures[i].name = "GuiBlur.RT" + i;
					this.renderTextures[i].Create();
					this.renderTextureIds[i] = new RenderTargetIdentifier(this.renderTextures[i]);
				}
				else
				{
					this.renderTextures[i].Release();
					this.renderTextures[i].width = width;
					this.renderTextures[i].height = height;
					this.renderTextures[i].Create();
				}
			}
		}
	}

	protected virtual void GrabFrame(CommandBuffer commandBuffer)
	{
		// No render target is set before this draw, so it renders into whatever target is active
		// when the buffer executes.
		commandBuffer.DrawMesh(this.QuadMesh, Matrix4x4.identity, this.BlurMaterial, 0, GuiBlur.GrabPass);
	}

	protected virtual void Downscale(CommandBuffer commandBuffer)
	{
		// Restarting at index 0 makes every rebuild write the downscaled frame into the first
		// texture.
		this.currentRTIndex = 0;
		commandBuffer.SetGlobalVector(GuiBlur.GrabBlurTextureSizeShaderParamId, this.GetGrabTextureZone());
		commandBuffer.SetRenderTarget(this.MainRenderTextureId);
		commandBuffer.DrawMesh(this.QuadMesh, Matrix4x4.identity, this.BlurMaterial, 0, GuiBlur.DownScalePass);
	}

	/// <summary>
	/// Each preset entry records a horizontal draw and, when HasSeperatedKernel is set, a vertical
	/// one. Every draw calls SwitchRT first, so it reads the texture just written and writes the
	/// other one. Settings hold the technique in x, the kernel size in y and a running draw count
	/// in z. Trace with two entries, the first separated: H writes RT1 from RT0 (z = 0), V writes
	/// RT0 from RT1 (z = 1), H writes RT1 from RT0 (z = 2). The final SwitchRT then publishes RT1.
	/// With an empty pass array, the downscaled RT0 is published. A null array returns before any
	/// global texture is set.
	/// </summary>
	protected virtual void DoBlur(CommandBuffer commandBuffer)
	{
		if (this.Preset.BlurPasses == null)
		{
			return;
		}
		if (this.propertyBlock == null)
		{
			this.propertyBlock = new MaterialPropertyBlock();
		}
		int blurSettingsZ = 0;
		Vector4 blurSettings = Vector4.zero;
		commandBuffer.SetGlobalVector(GuiBlur.BlurTextureSizeShaderParamId, new Vector4(this.MainRenderTexture.width, this.MainRenderTexture.height, 0f, 0f));
		for (uint i = 0u; i < this.Preset.BlurPasses.Length; i += 1u)
		{
			blurSettings.x = (float)this.Preset.BlurPasses[i].Technique;
			blurSettings.y = this.Preset.BlurPasses[i].KernelSize;
			this.SwitchRT();
			blurSettings.z = blurSettingsZ;
			commandBuffer.SetRenderTarget(this.MainRenderTextureId);
			this.propertyBlock.SetVector(GuiBlur.BlurSettingsShaderParamId, blurSettings);
			this.propertyBlock.SetTexture(GuiBlur.BlurRTNameId, this.BlurTexture);
			commandBuffer.DrawMesh(this.QuadMesh, Matrix4x4.identity, this.BlurMaterial, 0, GuiBlur.HBlurPass, this.propertyBlock);
			blurSettingsZ++;
			if (this.Preset.BlurPasses[i].HasSeperatedKernel)
			{
				this.SwitchRT();
				blurSettings.z = blurSettingsZ;
				commandBuffer.SetRenderTarget(this.MainRenderTextureId);
				this.propertyBlock.SetVector(GuiBlur.BlurSettingsShaderParamId, blurSettings);
				this.propertyBlock.SetTexture(GuiBlur.BlurRTNameId, this.BlurTexture);
				commandBuffer.DrawMesh(this.QuadMesh, Matrix4x4.identity, this.BlurMaterial, 0, GuiBlur.VBlurPass, this.propertyBlock);
				blurSettingsZ++;
			}
		}
		this.SwitchRT();
		commandBuffer.SetGlobalTexture(GuiBlur.BlurRTNameId, this.BlurTexture);
	}

	/// <summary>
	/// Records the current texture as the source, then advances the index to the other texture.
	/// </summary>
	private void SwitchRT()
	{
		this.BlurTexture = this.MainRenderTexture;
		this.BlurTextureId = this.MainRenderTextureId;
		this.currentRTIndex = (this.currentRTIndex + 1) % this.renderTextures.Length;
	}

	private void OnPresetContentChanged(GuiBlurQualityPreset preset)
	{
		this.RefreshCommandBuffer();
	}

	private void CreateQuadMesh()
	{
		// Builds a unit quad with vertex index i + 2j, giving 0 = (0,0), 1 = (1,0), 2 = (0,1), 3 =
		// (1,1). Triangles are (0,3,1) and (0,2,3), and UVs match the positions. Bounds are a
		// fixed 1000-unit cube around the origin rather than computed from the vertices.
		this.quadMesh = new Mesh();
		this.quadMesh.name = "GuiBlur.QuadMesh";
		int numVertices = 4;
		Vector3[] vertices = new Vector3[numVertices];
		Vector2[] uv = new Vector2[numVertices];
		int[] triangles = new int[6];
		for (int j = 0; j < 2; j += 1)
		{
			for (int i = 0; i < 2; i += 1)
			{
				vertices[i + j * 2] = new Vector3(i, j, 0f);
				uv[i + j * 2] = new Vector2(i, j);
			}
		}
		triangles[0] = 0;
		triangles[1] = 3;
		triangles[2] = 1;
		triangles[3] = 0;
		triangles[4] = 2;
		triangles[5] = 3;
		this.quadMesh.vertices = vertices;
		this.quadMesh.uv = uv;
		this.quadMesh.SetIndices(triangles, MeshTopology.Triangles, 0);
		this.quadMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000f);
	}
}
