using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Video;
using Cyrotor.Unity.View;
using UnityEngine;
using Services = Cyrotor.Unity.Framework.Services;

/// <summary>
/// Keeps a 512x512 lookup texture for the fog of war: red holds a signed distance to the fog edge,
/// green holds a glow fading out past that edge. Each frame it is published to shaders as global
/// properties.
/// </summary>
public class FOWRendererService : GalaxyViewTechniqueAncillary, IFOWRendererService
{
	public FOWRendererService()
	{
	}
	public bool Loaded
	{
		get
		{
			return this.loaded;
		}
	}
	public bool Verbose
	{
		get
		{
			return this.verbose;
		}
	}
	/// <summary>
	/// All zero means red encodes the full negative range and green no glow, so every texel reads
	/// as fogged.
	/// </summary>
	public void ClearAll()
	{
		Color32 fillColor = new Color32(0, 0, 0, 0);
		this.distanceToFOWLimitLookupTextureHandler.Fill(fillColor);
		this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
	}
	/// <summary>
	/// Reveals a disc, writing the same red and green encoding as RefreshFogOfWarFromGameplayData.
	/// </summary>
	public void AddCircle(Vector2 center, float radius)
	{
		// Texels up to the wider of the two falloffs outside the radius still get nonzero values,
		// so the scan box is grown by that margin.
		float num = Math.Max(this.glowRange, this.distanceFieldRange);
		Color32[] colorBuffer = this.distanceToFOWLimitLookupTextureHandler.ColorBuffer;
		// Texel (j, i) samples its centre, so the grid origin is half a cell in from the galaxy
		// minimum.
		Vector2 a = new Vector2(this.boundingBoxMin.x, this.boundingBoxMin.z) + this.caseSize * 0.5f;
		Vector2 a2 = center;
		Vector2 vector = new Vector2(1f, 1f);
		float num2 = radius + num;
		Vector2 a3 = a2 - vector * num2 - a;
		Vector2 a4 = center;
		Vector2 vector2 = new Vector2(1f, 1f);
		float num3 = radius + num;
		Vector2 a5 = a4 + vector2 * num3 - a;
		float x = a3.x;
		Vector2 vector3 = this.caseSize;
		// Floor and Ceiling make an exclusive range; clamping to 0 and 512 keeps shapes near or
		// beyond the galaxy edge inside the buffer.
		int item = Math.Max(0, (int)Math.Floor((double)(x / vector3.x)));
		float x2 = a5.x;
		Vector2 vector4 = this.caseSize;
		int num4 = Math.Min(512, (int)Math.Ceiling((double)(x2 / vector4.x)));
		float y = a3.y;
		Vector2 vector5 = this.caseSize;
		int num5 = Math.Max(0, (int)Math.Floor((double)(y / vector5.y)));
		float y2 = a5.y;
		Vector2 vector6 = this.caseSize;
		int num6 = Math.Min(512, (int)Math.Ceiling((double)(y2 / vector6.y)));
		bool flag = false;
		for (int i = num5; i < num6; i++)
		{
			for (int j = item; j < num4; j++)
			{
				Vector2 a6 = new Vector2(this.caseSize.x * (float)j, this.caseSize.y * (float)i) + a;
				float num7 = radius - (a6 - center).magnitude;
				// Positive inside the disc. Edge maps to 0.5 (red 127), one distanceFieldRange
				// inside to 255, one range outside to 0.
				float num8 = 0.5f * num7 / this.distanceFieldRange + 0.5f;
				byte b = (byte)Math.Max(0, Math.Min(255, (int)(num8 * 255f)));
				// Saturates at the edge and inside. With glowRange 4, a texel 2 units outside gets
				// 0.5, so green 127.
				float num9 = 1f + num7 / this.glowRange;
				byte b2 = (byte)Math.Max(0, Math.Min(255, (int)(num9 * 255f)));
				int num10 = j + i * 512;
				Color32 color = colorBuffer[num10];
				// Texels are rewritten only when a channel grows, so overlapping reveals
				// accumulate. The texture is marked dirty only if something changed.
				if (b > color.r || b2 > color.g)
				{
					colorBuffer[num10] = new Color32(b, b2, 0, 0);
					flag = true;
				}
			}
		}
		if (flag)
		{
			this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
		}
	}
	/// <summary>
	/// Same as AddCircle, with distance measured to the segment between the two centres instead of
	/// to one point.
	/// </summary>
	public void AddCapsule(Vector2 center0, Vector2 center1, float radius)
	{
		float num = Math.Max(this.glowRange, this.distanceFieldRange);
		Color32[] colorBuffer = this.distanceToFOWLimitLookupTextureHandler.ColorBuffer;
		Vector2 a = new Vector2(this.boundingBoxMin.x, this.boundingBoxMin.z) + this.caseSize * 0.5f;
		Vector2 a2 = center1 - center0;
		float magnitude = a2.magnitude;
		float num2 = magnitude * 0.5f;
		// Coincident centres would divide by zero. Any axis works there, since the capsule is then
		// a disc.
		Vector2 normalized = (magnitude > 0f) ? (a2 / magnitude) : new Vector2(1f, 0f);
		Vector2 normalized2 = new Vector2(-normalized.y, normalized.x);
		Vector2 a3 = (center1 + center0) * 0.5f;
		Vector2 vector = new Vector2(Math.Min(center0.x, center1.x), Math.Min(center0.y, center1.y));
		Vector2 vector2 = new Vector2(Math.Max(center0.x, center1.x), Math.Max(center0.y, center1.y));
		Vector2 a4 = vector - new Vector2(1f, 1f) * (radius + num) - a;
		Vector2 a5 = vector2 + new Vector2(1f, 1f) * (radius + num) - a;
		float x = a4.x;
		Vector2 vector3 = this.caseSize;
		int item = Math.Max(0, (int)Math.Floor((double)(x / vector3.x)));
		float x2 = a5.x;
		Vector2 vector4 = this.caseSize;
		int num3 = Math.Min(512, (int)Math.Ceiling((double)(x2 / vector4.x)));
		float y = a4.y;
		Vector2 vector5 = this.caseSize;
		int num4 = Math.Max(0, (int)Math.Floor((double)(y / vector5.y)));
		float y2 = a5.y;
		Vector2 vector6 = this.caseSize;
		int num5 = Math.Min(512, (int)Math.Ceiling((double)(y2 / vector6.y)));
		bool flag = false;
		for (int i = num4; i < num5; i++)
		{
			for (int j = item; j < num3; j++)
			{
				Vector2 a6 = new Vector2(this.caseSize.x * (float)j, this.caseSize.y * (float)i) + a;
				Vector2 a7 = a6 - a3;
				float num6 = Vector2.Dot(a7, normalized);
				float num7 = Vector2.Dot(a7, normalized2);
				// Along the axis, only the part beyond the half-length counts. Combined with the
				// perpendicular offset this gives the distance to the segment.
				float num8 = Math.Max(0f, Math.Abs(num6) - num2);
				float magnitude2 = new Vector2(num8, num7).magnitude;
				float num9 = radius - magnitude2;
				float num10 = 0.5f * num9 / this.distanceFieldRange + 0.5f;
				byte b = (byte)Math.Max(0, Math.Min(255, (int)(num10 * 255f)));
				float num11 = 1f + num9 / this.glowRange;
				byte b2 = (byte)Math.Max(0, Math.Min(255, (int)(num11 * 255f)));
				int num12 = j + i * 512;
				Color32 color = colorBuffer[num12];
				if (b > color.r || b2 > color.g)
				{
					colorBuffer[num12] = new Color32(b, b2, 0, 0);
					flag = true;
				}
			}
		}
		if (flag)
		{
			this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
		}
	}
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		if (this.serviceRegistered)
		{
			Services.RemoveService<IFOWRendererService>();
			this.serviceRegistered = false;
		}
	}
	public override IEnumerator Load()
	{
		yield return base.Load();
		this.visibilityService = Services.GetServiceWeakRef<IVisibilityService>();
		View.AssertNotNull(this.visibilityService.Target);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
		this.cameraService = Services.GetService<ICameraService>();
		// The hook exists before the texture handler is created below. OnPreCullHook relies on the
		// loaded flag to skip until Load finishes.
		CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
		if (cameraPreRenderHookHandler != null)
		{
			cameraPreRenderHookHandler.OnPreCullHook += this.OnPreCullHook;
			this.cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
		}
		this.videoStateService = Services.GetService<IVideoStateService>();
		this.distanceToFOWLimitLookupTextureHandler = new LookupTextureHandler(string.Empty, FOWRendererService.DistanceToFOWLookupTextureResolution, FOWRendererService.DistanceToFOWLookupTextureResolution, TextureWrapMode.Clamp, FilterMode.Bilinear);
		Color32 fillColor = new Color32(0, 0, 0, 0);
		this.distanceToFOWLimitLookupTextureHandler.Fill(fillColor);
		// A render texture is added only when an update material is set; OnPreCullHook falls back
		// to the plain texture otherwise.
		if (this.updateMaterial != null)
		{
			string[] additionalMaterialProperties = null;
			this.distanceToFOWLimitLookupTextureHandler.AddARenderLookupRenderTexture(string.Empty, FOWRendererService.DistanceToFOWLookupTextureResolution, FOWRendererService.DistanceToFOWLookupTextureResolution, additionalMaterialProperties, FilterMode.Bilinear, true);
		}
		// Property ids are static and resolved once, with -1 marking "not yet looked up".
		if (FOWRendererService.distanceToFOWTextureMaterialPropertyId == -1)
		{
			FOWRendererService.distanceToFOWTextureMaterialPropertyId = HxGlobalShaderState.PropertyToId(FOWRendererService.DistanceToFOWTextureMaterialPropertyName);
			FOWRendererService.distanceToFOWTexelInfoMaterialPropertyId = HxGlobalShaderState.PropertyToId(FOWRendererService.DistanceToFOWTexelInfoMaterialPropertyName);
			FOWRendererService.distanceFieldRangeMaterialPropertyId = HxGlobalShaderState.PropertyToId(FOWRendererService.DistanceFieldRangeMaterialPropertyName);
			FOWRendererService.minBBoxShaderParameterId = HxGlobalShaderState.PropertyToId(FOWRendererService.MinBBoxShaderParameterName);
			FOWRendererService.maxBBoxShaderParameterId = HxGlobalShaderState.PropertyToId(FOWRendererService.MaxBBoxShaderParameterName);
		}
		this.boundingBoxMin = new Vector4(this.visibilityService.Target.GalaxyBounds.xMin, 0f, this.visibilityService.Target.GalaxyBounds.yMin, 0f);
		this.boundingBoxMax = new Vector4(this.visibilityService.Target.GalaxyBounds.xMax, 0f, this.visibilityService.Target.GalaxyBounds.yMax, this.distanceFieldRange);
		// One texel's world size. A 1024x1024 galaxy gives 2x2 per texel.
		this.caseSize = new Vector2(this.boundingBoxMax.x - this.boundingBoxMin.x, this.boundingBoxMax.z - this.boundingBoxMin.z) / (float)FOWRendererService.DistanceToFOWLookupTextureResolution;
		// The distance field spans one texel diagonal, about 2.83 for the cell above. It must be
		// set before the refresh below, which decodes with it.
		this.distanceFieldRange = this.caseSize.magnitude;
		// Needs boundingBoxMin, caseSize and distanceFieldRange already set.
		this.RefreshFogOfWarFromGameplayData(playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		if (!this.serviceRegistered)
		{
			Services.AddService<IFOWRendererService>(this);
			this.serviceRegistered = true;
		}
		this.loaded = true;
		yield break;
	}
	public override void Unload()
	{
		if (this.serviceRegistered)
		{
			Services.RemoveService<IFOWRendererService>();
			this.serviceRegistered = false;
		}
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		if (service != null)
		{
			service.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
		}
		this.loaded = false;
		base.Unload();
		if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
		{
			this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= this.OnPreCullHook;
		}
		this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;
		if (this.distanceToFOWLimitLookupTextureHandler != null)
		{
			this.distanceToFOWLimitLookupTextureHandler.Unload();
			this.distanceToFOWLimitLookupTextureHandler = null;
		}
		HxGlobalShaderState.ResetGlobalTexture(FOWRendererService.distanceToFOWTextureMaterialPropertyId);
	}
	/// <summary>
	/// Rebuilds the texture from the empire's byte field, read with the same row-major 512x512
	/// indexing as the colour buffer.
	/// </summary>
	public void RefreshFogOfWarFromGameplayData(Empire empire)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}
		View.AssertNotNull(this.visibilityService);
		View.Assert(this.visibilityService.IsAlive);
		byte[] fogOfWarDistanceField = this.visibilityService.Target.GetFogOfWarDistanceField(empire);
		View.AssertNotNull(fogOfWarDistanceField);
		// Clearing first drops glow left from a previous empire, since the loop below only raises
		// green.
		this.distanceToFOWLimitLookupTextureHandler.Fill(new Color32(0, 0, 0, 0));
		Color32[] colorBuffer = this.distanceToFOWLimitLookupTextureHandler.ColorBuffer;
		Vector2 a = new Vector2(this.boundingBoxMin.x, this.boundingBoxMin.z) + this.caseSize * 0.5f;
		for (int i = 0; i < FOWRendererService.DistanceToFOWLookupTextureResolution; i++)
		{
			for (int j = 0; j < FOWRendererService.DistanceToFOWLookupTextureResolution; j++)
			{
				Vector2 a2 = new Vector2(this.caseSize.x * (float)j, this.caseSize.y * (float)i) + a;
				int num = j + i * FOWRendererService.DistanceToFOWLookupTextureResolution;
				byte b = fogOfWarDistanceField[num];
				// Decodes the byte to a signed distance: 0 is -range, 255 is +range, 128 is just
				// inside the edge.
				float num2 = ((float)b / 255f * 2f - 1f) * this.distanceFieldRange;
				byte b2 = b;
				// Visible texels get full glow.
				if (b >= 128)
				{
					colorBuffer[num] = new Color32(b2, byte.MaxValue, 0, 0);
				}
				else
				{
					// Green is kept here because border texels processed earlier may already have
					// spread glow into this one.
					colorBuffer[num] = new Color32(b2, colorBuffer[num].g, 0, 0);
				}
				// Only border texels (neither saturated end) carry a usable distance, so only they
				// spread glow to their neighbours.
				if (b > 0 && b < 255)
				{
					float num3 = Math.Max(this.glowRange, this.distanceFieldRange);
					Vector2 a3 = a2 - new Vector2(1f, 1f) * num3 - a;
					Vector2 a4 = a2 + new Vector2(1f, 1f) * num3 - a;
					float x = a3.x;
					Vector2 vector = this.caseSize;
					int num4 = Math.Max(0, (int)Math.Floor((double)(x / vector.x)));
					float x2 = a4.x;
					Vector2 vector2 = this.caseSize;
					int num5 = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(x2 / vector2.x)));
					float y = a3.y;
					Vector2 vector3 = this.caseSize;
					int num6 = Math.Max(0, (int)Math.Floor((double)(y / vector3.y)));
					float y2 = a4.y;
					Vector2 vector4 = this.caseSize;
					int num7 = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(y2 / vector4.y)));
					for (int k = num6; k < num7; k++)
					{
						for (int l = num4; l < num5; l++)
						{
							Vector2 a5 = new Vector2(this.caseSize.x * (float)l, this.caseSize.y * (float)k) + a;
							// The neighbour's distance is estimated from this texel's distance
							// minus the offset between them.
							float num8 = num2 - (a5 - a2).magnitude;
							float num9 = 1f + num8 / this.glowRange;
							byte b3 = (byte)Math.Max(0, Math.Min(255, (int)(num9 * 255f)));
							int num10 = l + k * FOWRendererService.DistanceToFOWLookupTextureResolution;
							Color32 color = colorBuffer[num10];
							// Green is only raised, so the nearest border wins where spreads
							// overlap.
							if (b3 > color.g)
							{
								colorBuffer[num10] = new Color32(color.r, b3, 0, 0);
							}
						}
					}
				}
			}
		}
		this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
	}
	protected virtual void OnPreCullHook(Camera camera)
	{
		// Before Load completes the texture handler may not exist yet.
		if (!this.loaded)
		{
			return;
		}
		this.distanceToFOWLimitLookupTextureHandler.Update(this.videoStateService, true);
		if (this.updateMaterial != null)
		{
			this.distanceToFOWLimitLookupTextureHandler.ApplyMaterial(this.updateMaterial);
		}
		Texture texture = null;
		int num = 0;
		int num2 = 0;
		// The render texture takes precedence when present, and the texel info follows whichever
		// texture is bound.
		if (this.distanceToFOWLimitLookupTextureHandler.RenderTexture != null)
		{
			RenderTexture renderTexture = this.distanceToFOWLimitLookupTextureHandler.RenderTexture;
			texture = renderTexture;
			num = renderTexture.width;
			num2 = renderTexture.height;
		}
		else
		{
			Texture2D texture2D = this.distanceToFOWLimitLookupTextureHandler.Texture;
			texture = texture2D;
			num = texture2D.width;
			num2 = texture2D.height;
		}
		HxGlobalShaderState.SetGlobalTexture(FOWRendererService.distanceToFOWTextureMaterialPropertyId, texture);
		// For 512 texels this is (1/512, 1/512, 512, 512).
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.distanceToFOWTexelInfoMaterialPropertyId, new Vector4(1f / (float)num, 1f / (float)num2, (float)num, (float)num2));
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.distanceFieldRangeMaterialPropertyId, new Vector4(this.distanceFieldRange, this.glowRange, 0f, 0f));
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.minBBoxShaderParameterId, this.boundingBoxMin);
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.maxBBoxShaderParameterId, this.boundingBoxMax);
	}
	private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		this.RefreshFogOfWarFromGameplayData(e.ActivePlayerController.Empire as Empire);
	}
	[NonSerialized]
	public int ShowTextureCurrentStatus;
	[NonSerialized]
	public float TestUnitaireRadius = 1f;
	[NonSerialized]
	public bool TestUnitaire;
	[NonSerialized]
	public Vector2 TestUnitaireLastClick;
	[SerializeField]
	private bool verbose;
	[SerializeField]
	private Material updateMaterial;
	private const int DistanceToFOWLookupTextureResolution = 512;
	private static readonly string DistanceToFOWTextureMaterialPropertyName = "_DistanceToFOW";
	private static readonly string DistanceToFOWTexelInfoMaterialPropertyName = "_DistanceToFOW_TexelInfo";
	private static readonly string DistanceFieldRangeMaterialPropertyName = "_DistanceToFOWFieldRange";
	private static readonly string MinBBoxShaderParameterName = "_DistanceToFOWMinBBox";
	private static readonly string MaxBBoxShaderParameterName = "_DistanceToFOWMaxBBox";
	private static int distanceToFOWTextureMaterialPropertyId = -1;
	private static int distanceToFOWTexelInfoMaterialPropertyId = -1;
	private static int distanceFieldRangeMaterialPropertyId = -1;
	private static int minBBoxShaderParameterId = -1;
	private static int maxBBoxShaderParameterId = -1;
	private Vector4 boundingBoxMin;
	private Vector4 boundingBoxMax;
	private float distanceFieldRange;
	private Vector2 caseSize;
	private ICameraService cameraService;
	private IVideoStateService videoStateService;
	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;
	[SerializeField]
	private float glowRange = 4f;
	private bool loaded;
	private bool serviceRegistered;
	private LookupTextureHandler distanceToFOWLimitLookupTextureHandler;
	private global::Cyrotor.WeakReference<IVisibilityService> visibilityService;
}
