/*
 * Renders a set of AnimatedPortrait objects through a camera of its own. The portraits are kept as
 * children on a portrait layer. Output goes either into one shared render texture, with one column
 * per portrait, or straight to the camera's target. Portraits come in through AddPortrait and
 * SpawnPortrait, which give each one a GUID, an Index equal to its list slot, the active preset
 * and a property block. RemovePortraitAt keeps the Index values dense. Render shows one portrait
 * at a time and moves the camera's pixel rect to that portrait's column. DrawPortrait and
 * SetMaterialProperties later map that column onto a screen quad. Showing strips both portrait
 * layers from the main camera, and hiding removes every portrait.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;
using UnityEngine;
using Application = UnityEngine.Application;
using UnityEngine.Serialization;

public partial class AnimatedPortraitRenderer : MonoBehaviour
{
	public enum Mode
	{
		Play,
		Editor
	}

	public enum RenderMode
	{
		Direct,
		RenderTarget
	}

	public delegate void RenderTextureChangeCallback(AnimatedPortraitRenderer renderer, Texture newTexture);

	public delegate void PortraitListChangeCallback(AnimatedPortraitRenderer renderer, AnimatedPortrait portrait);

	/// <summary>
	/// Layer every added portrait is moved to; Init makes the render camera cull everything except
	/// this layer.
	/// </summary>
	public int LayerIndex = 1;

	/// <summary>
	/// In this class this layer is only ever cleared from the main camera's culling mask.
	/// </summary>
	public int InactiveLayerIndex = 14;

	public RenderMode Rendering = RenderMode.RenderTarget;

	public Camera DrawCamera;

	[FormerlySerializedAs("DrawMat")]
	public Material FallbackMaterial;

	public AnimatedPortraitPresetCollection PresetCollection;

	[HideInInspector]
	[SerializeField]
	private string activePresetName = "Default";

	/// <summary>
	/// Serialized portrait list; each entry's Index must match its position here, which AddPortrait
	/// and RemovePortraitAt maintain.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private List<AnimatedPortrait> portraits = new List<AnimatedPortrait>();

	public bool AllowDepthSort;

	public RenderTextureChangeCallback OnTextureChange;

	public PortraitListChangeCallback OnAddPortrait;

	public PortraitListChangeCallback OnRemovePortrait;

	private static Stack<AnimatedPortraitRenderer> rendererStack;

	/// <summary>
	/// True between InternalShow and InternalHide; it gates the show and hide transitions so they
	/// run only on a change.
	/// </summary>
	private bool isShown;

	private AnimatedPortraitManager manager;

	private Mesh quadMesh;

	private RenderTexture renderTexture;

	private Camera renderCamera;

	/// <summary>
	/// Column and row counts of the render texture layout, set by CheckRenderTexture; heightCount
	/// is always 1 there and widthCount is at least 1.
	/// </summary>
	private int widthCount;

	private int heightCount;

	public int PortraitCount => portraits.Count;

	public int WidthCount => widthCount;

	public RenderTexture RenderTexture => renderTexture;

	public string ActivePresetName
	{
		get
		{
			return activePresetName;
		}
		set
		{
			SetActivePreset(value);
		}
	}

	public AnimatedPortraitManager Manager
	{
		get
		{
			// Looked up once; later calls reuse the cached service while it stays non-null.
			if (manager == null)
			{
				manager = Services.GetService<AnimatedPortraitManager>();
			}
			return manager;
		}
	}

	public AnimatedPortraitPreset ActivePreset
	{
		get;
		private set;
	}

	public Vector2 ViewportSize
	{
		get
		{
			// With no preset loaded, a 16 by 16 fallback is used so texture sizing still gets a
			// non-zero size.
			if (ActivePreset == null)
			{
				return new Vector2(16f, 16f);
			}
			return AgeUtils.CurrentUpscaleFactor() * ActivePreset.ViewportSize;
		}
	}

	public Camera RenderCamera
	{
		get
		{
			if (renderCamera == null)
			{
				renderCamera = GetComponent<Camera>();
				if (renderCamera == null)
				{
					throw new MissingComponentException("AnimatedPortraitRenderer requires a Camera Component");
				}
			}
			return renderCamera;
		}
	}

	private Stack<AnimatedPortraitRenderer> RendererStack
	{
		get
		{
			if (rendererStack == null)
			{
				rendererStack = new Stack<AnimatedPortraitRenderer>();
			}
			return rendererStack;
		}
	}

	/// <summary>
	/// Out-of-range indices give null instead of throwing.
	/// </summary>
	public AnimatedPortrait GetPortrait(int idx)
	{
		if (idx < 0 || idx >= portraits.Count)
		{
			return null;
		}
		return portraits[idx];
	}

	public void AddChildPortrait()
	{
		// Rebuilds the list from the children; each child with an AnimatedPortrait gets its child
		// index as GUID, so children without one leave gaps (children 0 and 2 give GUIDs 0 and 2).
		portraits.Clear();
		for (int i = 0; i < base.transform.childCount; i++)
		{
			AnimatedPortrait component = base.transform.GetChild(i).GetComponent<AnimatedPortrait>();
			if (component != null)
			{
				GameEntityGUID characterGUID = (GameEntityGUID)(ulong)i;
				// duplicate false uses the child's own component instead of asking the manager for
				// a copy.
				AddPortrait(characterGUID, component.gameObject, null, duplicate: false);
			}
		}
	}

	public void DebugInit()
	{
	}

	public void DisableDrawLayerOnMainCamera()
	{
		ICameraService cameraService = Services.GetService<ICameraService>();
		if (cameraService != null)
		{
			Camera cam = cameraService.Camera;
			// With LayerIndex 1 the mask is 2 (binary 10); the test checks whether that bit is set
			// before it is cleared below.
			int activeLayerMask = 1 << LayerIndex;
			int inactiveLayerMask = 1 << InactiveLayerIndex;
			if ((cam.cullingMask & activeLayerMask) == activeLayerMask)
			{
				Diagnostics.Log("Default camera renders active portrait layer (index: {0}). Renderer will disable this layer!!!", new object[1]
				{
					LayerIndex
				});
			}
			if ((cam.cullingMask & inactiveLayerMask) == inactiveLayerMask)
			{
				Diagnostics.Log("Default camera renders inactive portrait layer (index: {0}). Renderer will disable this layer!!!", new object[1]
				{
					InactiveLayerIndex
				});
			}
			cam.cullingMask &= ~(1 << LayerIndex);
			cam.cullingMask &= ~(1 << InactiveLayerIndex);
		}
	}

	public AnimatedPortrait AddPortrait(GameObject portraitObject, IAnimationDataProvider dataProvider, bool duplicate = true)
	{
		// Next GUID is the last list entry's GUID plus one, or 0 for an empty list; if the last
		// portrait has GUID 5 the new one gets 6, whatever GUIDs earlier entries hold.
		GameEntityGUID characterGUID = (GameEntityGUID)(ulong)((portraits.Count == 0) ? 0L : ((long)(ulong)portraits[portraits.Count - 1].CharacterGUID + 1));
		return AddPortrait(characterGUID, portraitObject, dataProvider, duplicate);
	}

	public AnimatedPortrait AddPortrait(GameEntityGUID characterGUID, GameObject portraitObject, IAnimationDataProvider dataProvider, bool duplicate = true)
	{
		// Prunes destroyed entries and loads the stored preset first, so SpawnPortrait's GUID
		// lookup and the preset handed to the portrait are current.
		CheckActivePreset();
		AnimatedPortrait animatedPortrait = SpawnPortrait(characterGUID, portraitObject, dataProvider, duplicate);
		AddPortrait(animatedPortrait);
		return animatedPortrait;
	}

	public void AddPortrait(AnimatedPortrait portrait)
	{
		bool portraitAdded = false;
		if (portrait != null)
		{
			// Parents the portrait with an identity local transform and moves it to the portrait
			// layer, so only the render camera sees it.
			portrait.transform.parent = base.transform;
			portrait.transform.localPosition = Vector3.zero;
			portrait.transform.localRotation = Quaternion.identity;
			portrait.transform.localScale = Vector3.one;
			portrait.gameObject.SetLayerRecursively(LayerIndex);
			if (Application.isPlaying)
			{
				portrait.gameObject.SetActive(value: true);
			}
			// Adding a portrait that is already listed does not duplicate it, but it still resets
			// its renderer, preset and property block, and OnAddPortrait fires only for new
			// entries.
			if (!portraits.Contains(portrait))
			{
				portraits.Add(portrait);
				portrait.Index = portraits.Count - 1;
				portraitAdded = true;
			}
			portrait.Renderer = this;
			portrait.ActivateRendering(activate: true);
			portrait.SetActivePreset(ActivePreset);
			portrait.Properties = new MaterialPropertyBlock();
			// The first shown portrait makes the whole renderer visible.
			if (portrait.IsShown && !isShown)
			{
				InternalShow();
			}
		}
		if (portraitAdded && OnAddPortrait != null)
		{
			OnAddPortrait(this, portrait);
		}
	}

	public AnimatedPortrait SpawnPortrait(GameEntityGUID characterGUID, GameObject portraitObject, IAnimationDataProvider dataProvider, bool duplicate = true)
	{
		// An existing GUID wins: the caller's object is ignored and the listed portrait is
		// reattached and returned.
		AnimatedPortrait animatedPortrait = GetPortraitWithGUID(characterGUID);
		if (animatedPortrait != null)
		{
			Diagnostics.LogWarning("Try to add a portrait with GUID: {0} which is already in the list", characterGUID);
			animatedPortrait.Renderer = this;
			animatedPortrait.ActivateRendering(activate: true);
			return animatedPortrait;
		}
		// With duplicate set, the manager supplies the portrait for the given object; otherwise
		// the object's own component is used as is.
		animatedPortrait = ((!duplicate) ? portraitObject.GetComponent<AnimatedPortrait>() : Manager.GetOrCreateAnimatedPortait(portraitObject));
		animatedPortrait.CharacterGUID = characterGUID;
		if (dataProvider != null)
		{
			animatedPortrait.AnimationDataReceiver.Bind(dataProvider);
		}
		return animatedPortrait;
	}

	public void RemovePortrait(AnimatedPortrait portrait, bool forbidHide = false)
	{
		int index = portraits.IndexOf(portrait);
		if (index >= 0)
		{
			RemovePortraitAt(index, dontDestroy: false, forbidHide);
		}
	}

	public void RemovePortraitAt(int idx, bool dontDestroy = false, bool forbidHide = false)
	{
		AnimatedPortrait animatedPortrait = portraits[idx];
		if (animatedPortrait != null)
		{
			// Detaches the display and renderer before removal, so neither keeps pointing at this
			// renderer.
			if (animatedPortrait.Display != null)
			{
				animatedPortrait.Display.UnbindRenderer();
			}
			animatedPortrait.Renderer = null;
		}
		portraits.RemoveAt(idx);
		if (!dontDestroy && animatedPortrait != null && animatedPortrait.gameObject != null)
		{
			Manager.DestroyAnimatedPortrait(animatedPortrait);
		}
		// Shifts later indices down: removing index 1 of four turns the old indices 2 and 3 into 1
		// and 2.
		for (int i = idx; i < portraits.Count; i++)
		{
			portraits[i].Index = i;
		}
		// forbidHide lets a caller remove the last visible portrait without hiding and emptying
		// the renderer.
		if (!forbidHide && isShown && CountVisiblePortrait() == 0)
		{
			InternalHide();
		}
		// The callback fires even when the slot held a null portrait, passing that null.
		if (OnRemovePortrait != null)
		{
			OnRemovePortrait(this, animatedPortrait);
		}
	}

	public AnimatedPortrait GetPortraitWithGUID(GameEntityGUID guid)
	{
		for (int i = 0; i < portraits.Count; i++)
		{
			if (portraits[i].CharacterGUID == guid)
			{
				return portraits[i];
			}
		}
		return null;
	}

	public void OnShowPortrait(AnimatedPortrait portrait)
	{
		if (!isShown && CountVisiblePortrait() > 0)
		{
			InternalShow();
		}
	}

	public void OnHidePortrait(AnimatedPortrait portrait)
	{
		if (isShown && CountVisiblePortrait() == 0)
		{
			InternalHide();
		}
	}

	public virtual void DestroyChildren()
	{
		for (int i = 0; i < base.transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(base.transform.GetChild(i).gameObject);
		}
		portraits.Clear();
	}

	public virtual void Render()
	{
		// Expects the renderCamera field to be set already, as Init does.
		ActivateAllPortaits(active: false);
		CheckRenderTexture();
		for (int i = 0; i < portraits.Count; i++)
		{
			// Only the current portrait renders in each pass, so the camera captures one portrait
			// per column; with a 128-wide viewport, portrait 2 goes to x 256.
			if (i > 0)
			{
				portraits[i - 1].ActivateRendering(activate: false);
			}
			Vector2 viewportSize = ViewportSize;
			renderCamera.pixelRect = new Rect(i * viewportSize.x, 0f, viewportSize.x, viewportSize.y);
			portraits[i].ActivateRendering(activate: true);
			renderCamera.Render();
		}
		// Leaves every portrait inactive after the passes, so nothing shows outside Render.
		ActivateAllPortaits(active: false);
	}

	public virtual void ActivateAllPortaits(bool active)
	{
		for (int i = 0; i < portraits.Count; i++)
		{
			portraits[i].ActivateRendering(active);
		}
	}

	public void DrawPortrait(Vector2 screenPos, int index)
	{
		Vector2 viewportSize = ViewportSize;
		Rect screenRect = new Rect(screenPos.x, screenPos.y, viewportSize.x, viewportSize.y);
		DrawPortrait(screenRect, index);
	}

	/// <summary>
	/// Requires the portrait to have a property block, which AddPortrait creates; the quad mesh is
	/// built on first use and reused.
	/// </summary>
	public void DrawPortrait(Rect screenRect, int index)
	{
		if (quadMesh == null)
		{
			quadMesh = CreateQuadMesh();
		}
		SetMaterialProperties(portraits[index].Properties, screenRect, index);
		Graphics.DrawMesh(quadMesh, Matrix4x4.identity, FallbackMaterial, 0, DrawCamera, 0, portraits[index].Properties);
	}

	public void SetMaterialProperties(MaterialPropertyBlock propertyBlock, Rect screenRect, int index)
	{
		ComputeProperties(screenRect, index, out Vector4 screenPos, out Vector4 portraitSize);
		propertyBlock.SetVector("_ScreenPos", screenPos);
		propertyBlock.SetVector("_PortraitSize", portraitSize);
	}

	public void SetMaterialProperties(Material material, Rect screenRect, int index)
	{
		ComputeProperties(screenRect, index, out Vector4 screenPos, out Vector4 portraitSize);
		material.SetVector("_ScreenPos", screenPos);
		material.SetVector("_PortraitSize", portraitSize);
	}

	/// <summary>
	/// screenPos is the quad's centre and size on screen, in screen fractions (0 to 1). portraitSize
	/// is the part of the render texture that holds the portrait: each portrait has its own column,
	/// so with 4 portraits portrait 2 starts at u 0.5 and is 0.25 wide.
	/// </summary>
	private void ComputeProperties(Rect screenRect, int index, out Vector4 screenPos, out Vector4 portraitSize)
	{
		float screenWidth = Mathf.Max(1, Screen.width);
		float screenHeight = Mathf.Max(1, Screen.height);
		screenPos = new Vector4(screenRect.center.x / screenWidth, screenRect.center.y / screenHeight, screenRect.width / screenWidth, screenRect.height / screenHeight);
		float columnWidth = 1f / Mathf.Max(1, widthCount);
		portraitSize = new Vector4(index * columnWidth, 0f, columnWidth, 1f / Mathf.Max(1, heightCount));
	}

	public void SetActivePreset(string name)
	{
		// A missing collection or an unknown name leaves the current preset and stored name
		// unchanged.
		if (PresetCollection == null)
		{
			return;
		}
		AnimatedPortraitPreset preset = PresetCollection.GetPresetNamed(name);
		if (preset == null)
		{
			return;
		}
		ActivePreset = preset;
		if (ActivePreset != null)
		{
			activePresetName = ActivePreset.Name;
		}
		// Pushes the new projection to the camera, then the preset to every listed portrait.
		UpdatePreset();
		for (int i = 0; i < PortraitCount; i++)
		{
			portraits[i].SetActivePreset(ActivePreset);
		}
	}

	public void UpdatePreset()
	{
		// Needs a non-null ActivePreset; both the FOV and the orthographic size are copied,
		// whichever projection is chosen.
		RenderCamera.orthographic = ActivePreset.CameraProjection == AnimatedPortraitPreset.Projection.Orthographic;
		RenderCamera.fieldOfView = ActivePreset.CameraFOV;
		RenderCamera.orthographicSize = ActivePreset.CameraOrthographicSize;
		RenderCamera.nearClipPlane = ActivePreset.CameraNear;
		RenderCamera.farClipPlane = ActivePreset.CameraFar;
	}

	public void CheckActivePreset()
	{
		CheckPortraits();
		// Resolves the serialized name lazily, only while no preset object is loaded yet.
		if (ActivePreset == null)
		{
			SetActivePreset(activePresetName);
		}
	}

	protected void InternalShow()
	{
		base.gameObject.SetActive(value: true);
		// Takes the portrait layers off the main camera so portraits appear only through this
		// renderer's output.
		DisableDrawLayerOnMainCamera();
		isShown = true;
	}

	protected virtual void Start()
	{
		Init();
	}

	protected virtual void Init()
	{
		CheckPortraits();
		AddChildPortrait();
		// The camera is culled to the portrait layer and disabled, so it draws only when Render
		// calls it by hand; the texture is sized before the preset is applied.
		renderCamera = GetComponent<Camera>();
		renderCamera.cullingMask = 1 << LayerIndex;
		renderCamera.enabled = false;
		CheckRenderTexture();
		SetActivePreset(activePresetName);
		DebugInit();
	}

	protected void RemoveAllPortraits()
	{
		if (portraits.Count <= 0)
		{
			return;
		}
		// Walks backwards so removals do not shift slots not yet visited.
		for (int i = portraits.Count - 1; i >= 0; i--)
		{
			// A removal can hide the renderer, which runs RemoveAllPortraits again and empties the
			// list; this check stops the outer loop then.
			if (portraits.Count <= 0)
			{
				break;
			}
			RemovePortraitAt(i, dontDestroy: false, forbidHide: false);
		}
	}

	private static Mesh CreateQuadMesh()
	{
		int[] triangles = new int[6];
		Vector3[] vertices = new Vector3[4];
		Vector2[] uv = new Vector2[4];
		// Unit quad centred on the origin: vertex 0 bottom-left, 1 top-left, 2 bottom-right and 3
		// top-right, each with the matching corner UV.
		vertices[0] = new Vector3(-0.5f, -0.5f, 0f);
		vertices[1] = new Vector3(-0.5f, 0.5f, 0f);
		vertices[2] = new Vector3(0.5f, -0.5f, 0f);
		vertices[3] = new Vector3(0.5f, 0.5f, 0f);
		uv[0] = new Vector2(0f, 0f);
		uv[1] = new Vector2(0f, 1f);
		uv[2] = new Vector2(1f, 0f);
		uv[3] = new Vector2(1f, 1f);
		// Two triangles (0,1,3) and (0,3,2) share the 0 to 3 diagonal and cover the quad.
		triangles[0] = 0;
		triangles[1] = 1;
		triangles[2] = 3;
		triangles[3] = 0;
		triangles[4] = 3;
		triangles[5] = 2;
		return new Mesh
		{
			vertices = vertices,
			triangles = triangles,
			uv = uv
		};
	}

	private void InternalHide()
	{
		// Hiding also removes and destroys every portrait; isShown is cleared last.
		RemoveAllPortraits();
		base.gameObject.SetActive(value: false);
		isShown = false;
	}

	private int CountVisiblePortrait()
	{
		int visibleCount = 0;
		for (int i = 0; i < portraits.Count; i++)
		{
			if (portraits[i].IsShown)
			{
				visibleCount++;
			}
		}
		return visibleCount;
	}

	private void CheckPortraits()
	{
		int i = 0;
		// The index only advances when nothing was removed, so runs of consecutive nulls are all
		// removed; Unity's null test also catches destroyed objects.
		while (i < portraits.Count)
		{
			if (portraits[i] == null)
			{
				portraits.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	private void CheckRenderTexture()
	{
		CheckActivePreset();
		int portraitCount = ((portraits == null) ? 0 : portraits.Count);
		// Texture is one viewport tall and one viewport wide per portrait: three portraits with a
		// 128 by 96 viewport give 384 by 96.
		widthCount = Mathf.Max(1, portraitCount);
		heightCount = 1;
		int textureWidth = 16;
		int textureHeight = 16;
		Vector2 viewportSize = ViewportSize;
		if (ActivePreset != null)
		{
			textureWidth = (int)(widthCount * viewportSize.x);
			textureHeight = (int)(heightCount * viewportSize.y);
		}
		if (Rendering == RenderMode.RenderTarget)
		{
			// The texture is rebuilt only when its size differs; an existing one is resized in
			// place, so holders of the reference keep the same object.
			if (renderTexture == null || renderTexture.width != textureWidth || renderTexture.height != textureHeight)
			{
				// The camera's target is cleared before the texture is released and set again once
				// it is recreated.
				renderCamera.targetTexture = null;
				if (renderTexture != null)
				{
					renderTexture.Release();
					renderTexture.width = textureWidth;
					renderTexture.height = textureHeight;
					renderTexture.Create();
				}
				else
				{
					renderTexture = new RenderTexture(textureWidth, textureHeight, 16);
					renderTexture.name = "Cyrotor.AnimatedPortraitRT";
					renderTexture.Create();
				}
				renderCamera.targetTexture = renderTexture;
				if (OnTextureChange != null)
				{
					// Listeners are told after every create or resize, so displays can rebind the
					// texture.
					OnTextureChange(this, renderTexture);
				}
			}
		}
		else
		{
			// Catches enum values outside the two defined modes.
			if (Rendering != RenderMode.Direct)
			{
				Diagnostics.LogError("Unsupported rendering mode");
				return;
			}
			// Direct mode frees any texture left over from render-target mode and detaches it from
			// the camera first.
			if (renderTexture != null)
			{
				if (renderCamera != null && renderCamera.targetTexture == renderTexture)
				{
					renderCamera.targetTexture = null;
				}
				renderTexture.Release();
				UnityEngine.Object.Destroy(renderTexture);
				renderTexture = null;
			}
		}
	}
}
