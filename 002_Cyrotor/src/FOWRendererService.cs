/*
 * Maintains a 512×512 lookup texture covering the galaxy's bounding rectangle and publishes it to
 * shaders before each camera culls. Each texel holds a signed distance to the fog-of-war limit in
 * red and a glow falloff in green. Load builds the texture and derives texel size and distance
 * range from the visibility service's galaxy bounds. It then fills the texture from the active
 * empire's distance field and registers the instance as IFOWRendererService.
 * RefreshFogOfWarFromGameplayData rebuilds the whole buffer, while AddCircle and AddCapsule raise
 * texels in place and flag the handler dirty. OnPreCullHook pushes the result to global shader
 * state, and Unload undoes Load.
 */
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
/// Texel (column j, row i) sits at world position boundingBoxMin.xz + caseSize*(j+0.5, i+0.5) and
/// is stored at index j + i*512; every method here uses this same mapping.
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
	/// Zeroes both channels, which decodes as farthest outside with no glow, then flags the handler
	/// dirty like the other writers do.
	/// </summary>
	public void ClearAll()
	{
		Color32 fillColor = new Color32(0, 0, 0, 0);
		this.distanceToFOWLimitLookupTextureHandler.Fill(fillColor);
		this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
	}
	/// <summary>
	/// Stamps a disc into the existing buffer without clearing it. Red encodes the signed distance
	/// d (positive inside) as 0.5*d/distanceFieldRange+0.5 scaled to a byte, and green encodes it
	/// as 1+d/glowRange. With distanceFieldRange 2 and glowRange 4, a texel 1 unit outside the edge
	/// gets d=-1, red 0.25→63 and green 0.75→191.
	/// </summary>
	public void AddCircle(Vector2 center, float radius)
	{
		// Beyond this distance outside the edge both channels clamp to zero, so the scan box only
		// needs to grow by the larger of the two ranges.
		float falloffMargin = Math.Max(this.glowRange, this.distanceFieldRange);
		Color32[] colorBuffer = this.distanceToFOWLimitLookupTextureHandler.ColorBuffer;
		// Half-texel offset: grid coordinates are measured from the first texel centre, not from
		// the bounds corner.
		Vector2 gridOrigin = new Vector2(this.boundingBoxMin.x, this.boundingBoxMin.z) + this.caseSize * 0.5f;
		Vector2 lowCenter = center;
		Vector2 lowDiagonal = new Vector2(1f, 1f);
		float lowReach = radius + falloffMargin;
		Vector2 boxMin = lowCenter - lowDiagonal * lowReach - gridOrigin;
		Vector2 highCenter = center;
		Vector2 highDiagonal = new Vector2(1f, 1f);
		float highReach = radius + falloffMargin;
		Vector2 boxMax = highCenter + highDiagonal * highReach - gridOrigin;
		// Box edges become texel indices, rounded outward and clamped to [0,512] with the upper
		// bound exclusive. A disc entirely off the grid gives an empty range, and the loops then
		// do nothing.
		int minColumn = Math.Max(0, (int)Math.Floor((double)(boxMin.x / this.caseSize.x)));
		int maxColumn = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(boxMax.x / this.caseSize.x)));
		int minRow = Math.Max(0, (int)Math.Floor((double)(boxMin.y / this.caseSize.y)));
		int maxRow = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(boxMax.y / this.caseSize.y)));
		bool changed = false;
		for (int i = minRow; i < maxRow; i++)
		{
			for (int j = minColumn; j < maxColumn; j++)
			{
				Vector2 texelPosition = new Vector2(this.caseSize.x * j, this.caseSize.y * i) + gridOrigin;
				float signedDistance = radius - (texelPosition - center).magnitude;
				float distanceValue = 0.5f * signedDistance / this.distanceFieldRange + 0.5f;
				// Clamped to 0–255, so texels deeper inside than distanceFieldRange all store 255.
				byte distanceByte = (byte)Math.Max(0, Math.Min(255, (int)(distanceValue * 255f)));
				float glowValue = 1f + signedDistance / this.glowRange;
				byte glowByte = (byte)Math.Max(0, Math.Min(255, (int)(glowValue * 255f)));
				int texelIndex = j + i * FOWRendererService.DistanceToFOWLookupTextureResolution;
				Color32 color = colorBuffer[texelIndex];
				// A texel is written only when either new byte exceeds the stored one. A stamp
				// therefore leaves untouched any texel whose bytes are both already at least as
				// large.
				if (distanceByte > color.r || glowByte > color.g)
				{
					colorBuffer[texelIndex] = new Color32(distanceByte, glowByte, 0, 0);
					changed = true;
				}
			}
		}
		// Skipped when no texel changed.
		if (changed)
		{
			this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
		}
	}
	/// <summary>
	/// Same encoding and merge as AddCircle, but the distance is measured to the segment from
	/// center0 to center1, giving a rounded-end strip of the given radius around it.
	/// </summary>
	public void AddCapsule(Vector2 center0, Vector2 center1, float radius)
	{
		float falloffMargin = Math.Max(this.glowRange, this.distanceFieldRange);
		Color32[] colorBuffer = this.distanceToFOWLimitLookupTextureHandler.ColorBuffer;
		Vector2 gridOrigin = new Vector2(this.boundingBoxMin.x, this.boundingBoxMin.z) + this.caseSize * 0.5f;
		Vector2 axis = center1 - center0;
		float magnitude = axis.magnitude;
		float halfLength = magnitude * 0.5f;
		// Coincident centres give zero length. The fallback axis keeps the maths finite, and with
		// halfLength 0 the capsule reduces to a circle.
		Vector2 normalized = (magnitude > 0f) ? (axis / magnitude) : new Vector2(1f, 0f);
		Vector2 perpendicular = new Vector2(-normalized.y, normalized.x);
		Vector2 midpoint = (center1 + center0) * 0.5f;
		Vector2 centersMin = new Vector2(Math.Min(center0.x, center1.x), Math.Min(center0.y, center1.y));
		Vector2 centersMax = new Vector2(Math.Max(center0.x, center1.x), Math.Max(center0.y, center1.y));
		// Scan box is the axis-aligned box of both centres, grown by radius plus the falloff
		// margin.
		Vector2 boxMin = centersMin - new Vector2(1f, 1f) * (radius + falloffMargin) - gridOrigin;
		Vector2 boxMax = centersMax + new Vector2(1f, 1f) * (radius + falloffMargin) - gridOrigin;
		int minColumn = Math.Max(0, (int)Math.Floor((double)(boxMin.x / this.caseSize.x)));
		int maxColumn = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(boxMax.x / this.caseSize.x)));
		int minRow = Math.Max(0, (int)Math.Floor((double)(boxMin.y / this.caseSize.y)));
		int maxRow = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(boxMax.y / this.caseSize.y)));
		bool changed = false;
		for (int i = minRow; i < maxRow; i++)
		{
			for (int j = minColumn; j < maxColumn; j++)
			{
				Vector2 texelPosition = new Vector2(this.caseSize.x * j, this.caseSize.y * i) + gridOrigin;
				// Distance to the segment in its own frame: along the axis only the part past
				// either end counts, across it all counts. For halfLength 3, a texel at along 5,
				// across 4 gives beyondSegment 2 and distance sqrt(4+16)≈4.47.
				Vector2 offset = texelPosition - midpoint;
				float alongAxis = Vector2.Dot(offset, normalized);
				float acrossAxis = Vector2.Dot(offset, perpendicular);
				float beyondSegment = Math.Max(0f, Math.Abs(alongAxis) - halfLength);
				float segmentDistance = new Vector2(beyondSegment, acrossAxis).magnitude;
				float signedDistance = radius - segmentDistance;
				float distanceValue = 0.5f * signedDistance / this.distanceFieldRange + 0.5f;
				byte distanceByte = (byte)Math.Max(0, Math.Min(255, (int)(distanceValue * 255f)));
				float glowValue = 1f + signedDistance / this.glowRange;
				byte glowByte = (byte)Math.Max(0, Math.Min(255, (int)(glowValue * 255f)));
				int texelIndex = j + i * FOWRendererService.DistanceToFOWLookupTextureResolution;
				Color32 color = colorBuffer[texelIndex];
				if (distanceByte > color.r || glowByte > color.g)
				{
					colorBuffer[texelIndex] = new Color32(distanceByte, glowByte, 0, 0);
					changed = true;
				}
			}
		}
		if (changed)
		{
			this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
		}
	}
	/// <summary>
	/// The serviceRegistered flag keeps this method and Unload from removing the registration
	/// twice.
	/// </summary>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		if (this.serviceRegistered)
		{
			Services.RemoveService<IFOWRendererService>();
			this.serviceRegistered = false;
		}
	}
	/// <summary>
	/// Coroutine that waits for base.Load before any service lookups. Bounds and caseSize must
	/// exist before RefreshFogOfWarFromGameplayData runs. loaded is set last because OnPreCullHook
	/// returns early until then.
	/// </summary>
	public override IEnumerator Load()
	{
		yield return base.Load();
		this.visibilityService = Services.GetServiceWeakRef<IVisibilityService>();
		// Later steps read GalaxyBounds and the distance field through this weak reference.
		View.AssertNotNull(this.visibilityService.Target);
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
		this.cameraService = Services.GetService<ICameraService>();
		// The handler that received the hook is remembered so Unload removes it from the same
		// instance; when none exists the hook stays unregistered.
		CameraPreRenderHookHandler cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);
		if (cameraPreRenderHookHandler != null)
		{
			cameraPreRenderHookHandler.OnPreCullHook += this.OnPreCullHook;
			this.cameraPreRenderHookHandlerWhereHookIsRegistered = cameraPreRenderHookHandler;
		}
		this.videoStateService = Services.GetService<IVideoStateService>();
		// 512×512, clamped at the edges and bilinearly filtered, then zero-filled so every texel
		// starts outside with no glow.
		this.distanceToFOWLimitLookupTextureHandler = new LookupTextureHandler(string.Empty, FOWRendererService.DistanceToFOWLookupTextureResolution, FOWRendererService.DistanceToFOWLookupTextureResolution, TextureWrapMode.Clamp, FilterMode.Bilinear);
		Color32 fillColor = new Color32(0, 0, 0, 0);
		this.distanceToFOWLimitLookupTextureHandler.Fill(fillColor);
		// A render texture is added only when an update material is assigned; OnPreCullHook then
		// prefers it over the plain Texture2D.
		if (this.updateMaterial != null)
		{
			string[] additionalMaterialProperties = null;
			this.distanceToFOWLimitLookupTextureHandler.AddARenderLookupRenderTexture(string.Empty, FOWRendererService.DistanceToFOWLookupTextureResolution, FOWRendererService.DistanceToFOWLookupTextureResolution, additionalMaterialProperties, FilterMode.Bilinear, true);
		}
		// Property ids are static and resolved once for all instances. -1 marks them unresolved,
		// and only the first is checked because all five are set together.
		if (FOWRendererService.distanceToFOWTextureMaterialPropertyId == -1)
		{
			FOWRendererService.distanceToFOWTextureMaterialPropertyId = HxGlobalShaderState.PropertyToId(FOWRendererService.DistanceToFOWTextureMaterialPropertyName);
			FOWRendererService.distanceToFOWTexelInfoMaterialPropertyId = HxGlobalShaderState.PropertyToId(FOWRendererService.DistanceToFOWTexelInfoMaterialPropertyName);
			FOWRendererService.distanceFieldRangeMaterialPropertyId = HxGlobalShaderState.PropertyToId(FOWRendererService.DistanceFieldRangeMaterialPropertyName);
			FOWRendererService.minBBoxShaderParameterId = HxGlobalShaderState.PropertyToId(FOWRendererService.MinBBoxShaderParameterName);
			FOWRendererService.maxBBoxShaderParameterId = HxGlobalShaderState.PropertyToId(FOWRendererService.MaxBBoxShaderParameterName);
		}
		// The galaxy's 2D rectangle is mapped onto the XZ plane, with y kept at 0.
		this.boundingBoxMin = new Vector4(this.visibilityService.Target.GalaxyBounds.xMin, 0f, this.visibilityService.Target.GalaxyBounds.yMin, 0f);
		this.boundingBoxMax = new Vector4(this.visibilityService.Target.GalaxyBounds.xMax, 0f, this.visibilityService.Target.GalaxyBounds.yMax, this.distanceFieldRange);
		// World size of one texel. A 1024×512 galaxy gives caseSize (2,1) and distanceFieldRange
		// sqrt(5)≈2.24, so the red channel spans about one texel diagonal either side of the
		// limit.
		this.caseSize = new Vector2(this.boundingBoxMax.x - this.boundingBoxMin.x, this.boundingBoxMax.z - this.boundingBoxMin.z) / DistanceToFOWLookupTextureResolution;
		this.distanceFieldRange = this.caseSize.magnitude;
		// The cast yields null for any other empire type, which RefreshFogOfWarFromGameplayData
		// rejects with ArgumentNullException.
		this.RefreshFogOfWarFromGameplayData(playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		if (!this.serviceRegistered)
		{
			Services.AddService<IFOWRendererService>(this);
			this.serviceRegistered = true;
		}
		this.loaded = true;
		yield break;
	}
	/// <summary>
	/// Reverses Load. loaded is cleared before the texture handler is released, so a late pre-cull
	/// call returns early instead of touching it.
	/// </summary>
	public override void Unload()
	{
		if (this.serviceRegistered)
		{
			Services.RemoveService<IFOWRendererService>();
			this.serviceRegistered = false;
		}
		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService != null)
		{
			playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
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
	/// Rebuilds the whole texture from the empire's byte distance field. The field is read with the
	/// same j + i*512 indexing, so it must hold at least 512*512 entries. Red copies each byte
	/// directly. Green is full inside; outside it comes from glow spread by boundary texels.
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
		this.distanceToFOWLimitLookupTextureHandler.Fill(new Color32(0, 0, 0, 0));
		Color32[] colorBuffer = this.distanceToFOWLimitLookupTextureHandler.ColorBuffer;
		Vector2 gridOrigin = new Vector2(this.boundingBoxMin.x, this.boundingBoxMin.z) + this.caseSize * 0.5f;
		for (int i = 0; i < FOWRendererService.DistanceToFOWLookupTextureResolution; i++)
		{
			for (int j = 0; j < FOWRendererService.DistanceToFOWLookupTextureResolution; j++)
			{
				Vector2 texelPosition = new Vector2(this.caseSize.x * j, this.caseSize.y * i) + gridOrigin;
				int texelIndex = j + i * FOWRendererService.DistanceToFOWLookupTextureResolution;
				byte distanceByte = fogOfWarDistanceField[texelIndex];
				// Inverts the red encoding: 0 → -distanceFieldRange, 255 → +distanceFieldRange,
				// 128 → just above zero.
				float signedDistance = (distanceByte / 255f * 2f - 1f) * this.distanceFieldRange;
				byte distanceRed = distanceByte;
				// Bytes of 128 and up count as inside and get full glow. Outside texels keep their
				// current green, since a boundary texel visited earlier may already have raised
				// it.
				if (distanceByte >= 128)
				{
					colorBuffer[texelIndex] = new Color32(distanceRed, byte.MaxValue, 0, 0);
				}
				else
				{
					colorBuffer[texelIndex] = new Color32(distanceRed, colorBuffer[texelIndex].g, 0, 0);
				}
				// Only texels strictly between the clamped extremes spread glow to their
				// neighbours.
				if (distanceByte > 0 && distanceByte < 255)
				{
					float falloffMargin = Math.Max(this.glowRange, this.distanceFieldRange);
					Vector2 boxMin = texelPosition - new Vector2(1f, 1f) * falloffMargin - gridOrigin;
					Vector2 boxMax = texelPosition + new Vector2(1f, 1f) * falloffMargin - gridOrigin;
					int minColumn = Math.Max(0, (int)Math.Floor((double)(boxMin.x / this.caseSize.x)));
					int maxColumn = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(boxMax.x / this.caseSize.x)));
					int minRow = Math.Max(0, (int)Math.Floor((double)(boxMin.y / this.caseSize.y)));
					int maxRow = Math.Min(FOWRendererService.DistanceToFOWLookupTextureResolution, (int)Math.Ceiling((double)(boxMax.y / this.caseSize.y)));
					for (int k = minRow; k < maxRow; k++)
					{
						for (int l = minColumn; l < maxColumn; l++)
						{
							Vector2 neighbourPosition = new Vector2(this.caseSize.x * l, this.caseSize.y * k) + gridOrigin;
							// Glow at the neighbour is this texel's signed distance minus the
							// distance between the two centres, encoded as in AddCircle. It is
							// stored only when larger than the neighbour's current green, so each
							// texel ends with the maximum over all boundary texels whatever the
							// visiting order.
							float neighbourDistance = signedDistance - (neighbourPosition - texelPosition).magnitude;
							float glowValue = 1f + neighbourDistance / this.glowRange;
							byte glowByte = (byte)Math.Max(0, Math.Min(255, (int)(glowValue * 255f)));
							int neighbourIndex = l + k * FOWRendererService.DistanceToFOWLookupTextureResolution;
							Color32 color = colorBuffer[neighbourIndex];
							if (glowByte > color.g)
							{
								colorBuffer[neighbourIndex] = new Color32(color.r, glowByte, 0, 0);
							}
						}
					}
				}
			}
		}
		// Flagged dirty once after the full rebuild.
		this.distanceToFOWLimitLookupTextureHandler.MarkAsDirty();
	}
	/// <summary>
	/// Called before each camera culls once registered. It does nothing until Load finishes. After
	/// that it updates the handler and publishes the texture and its decoding parameters as global
	/// shader state.
	/// </summary>
	protected virtual void OnPreCullHook(Camera camera)
	{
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
		int width = 0;
		int height = 0;
		// The render texture, added only when updateMaterial is set, takes precedence over the
		// CPU-filled Texture2D.
		if (this.distanceToFOWLimitLookupTextureHandler.RenderTexture != null)
		{
			RenderTexture renderTexture = this.distanceToFOWLimitLookupTextureHandler.RenderTexture;
			texture = renderTexture;
			width = renderTexture.width;
			height = renderTexture.height;
		}
		else
		{
			Texture2D texture2D = this.distanceToFOWLimitLookupTextureHandler.Texture;
			texture = texture2D;
			width = texture2D.width;
			height = texture2D.height;
		}
		HxGlobalShaderState.SetGlobalTexture(FOWRendererService.distanceToFOWTextureMaterialPropertyId, texture);
		// Packs reciprocal size and size; a 512×512 texture gives (1/512, 1/512, 512, 512).
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.distanceToFOWTexelInfoMaterialPropertyId, new Vector4(1f / width, 1f / height, width, height));
		// x carries distanceFieldRange and y glowRange, the scales that decode red and green.
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.distanceFieldRangeMaterialPropertyId, new Vector4(this.distanceFieldRange, this.glowRange, 0f, 0f));
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.minBBoxShaderParameterId, this.boundingBoxMin);
		HxGlobalShaderState.SetGlobalVector(FOWRendererService.maxBBoxShaderParameterId, this.boundingBoxMax);
	}
	/// <summary>
	/// Rebuilds the texture from the new controller's empire whenever the active player controller
	/// changes.
	/// </summary>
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
	/// <summary>
	/// Optional; when set, Load adds a render texture and OnPreCullHook applies this material each
	/// call.
	/// </summary>
	[SerializeField]
	private Material updateMaterial;
	/// <summary>
	/// Width and height of the lookup texture, and the row stride used to index both it and the
	/// gameplay distance field.
	/// </summary>
	private const int DistanceToFOWLookupTextureResolution = 512;
	private static readonly string DistanceToFOWTextureMaterialPropertyName = "_DistanceToFOW";
	private static readonly string DistanceToFOWTexelInfoMaterialPropertyName = "_DistanceToFOW_TexelInfo";
	private static readonly string DistanceFieldRangeMaterialPropertyName = "_DistanceToFOWFieldRange";
	private static readonly string MinBBoxShaderParameterName = "_DistanceToFOWMinBBox";
	private static readonly string MaxBBoxShaderParameterName = "_DistanceToFOWMaxBBox";
	/// <summary>
	/// Shared shader property ids, -1 until the first Load resolves them.
	/// </summary>
	private static int distanceToFOWTextureMaterialPropertyId = -1;
	private static int distanceToFOWTexelInfoMaterialPropertyId = -1;
	private static int distanceFieldRangeMaterialPropertyId = -1;
	private static int minBBoxShaderParameterId = -1;
	private static int maxBBoxShaderParameterId = -1;
	private Vector4 boundingBoxMin;
	private Vector4 boundingBoxMax;
	/// <summary>
	/// Signed distance that maps to red 0 or 255; Load sets it to one texel diagonal.
	/// </summary>
	private float distanceFieldRange;
	/// <summary>
	/// World size of one texel along x and z.
	/// </summary>
	private Vector2 caseSize;
	private ICameraService cameraService;
	private IVideoStateService videoStateService;
	private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;
	/// <summary>
	/// Distance outside the limit over which green falls from 255 to 0.
	/// </summary>
	[SerializeField]
	private float glowRange = 4f;
	private bool loaded;
	private bool serviceRegistered;
	private LookupTextureHandler distanceToFOWLimitLookupTextureHandler;
	private global::Cyrotor.WeakReference<IVisibilityService> visibilityService;
}
