/*
 * Renders a grid through its own copy of the base material and drives two animated values through
 * a GPU color-evolution service. A transition slot fades to white on Show and to clear on Hide,
 * and a cursor slot carries the normalized cursor position. Slots are registered lazily, and their
 * two indices are packed into one color for the shader. Changes only mark the material properties
 * dirty, and UpdateGUI writes them to the copy before the base update runs.
 */
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;

public class GuiGrid : AgePrimitiveTexture
{
	private static readonly string ShaderPropertyGridSize = "_GridSize";

	private static readonly string ShaderPropertyGridShowCursor = "_GridShowCursor";

	private static readonly string ShaderPropertyGridAnimationAndCursorIndices = "_GridAnimationAndCursorIndices";

	private static readonly string ShaderEnableGPUColorEvolveKeyword = "GRID_ENABLE_GPU_COLOR_EVOLVE";

	public int RendererContextIndex;

	public float TransitionSpeed = 0.01f;

	public float CursorTransitionSpeed = 0.1f;

	/// <summary>
	/// These property IDs are static, shared by all grids, and resolved once in the first InitGUI
	/// that finds them unset.
	/// </summary>
	private static int shaderPropertyGridSize = -1;

	private static int shaderPropertyGridShowCursorHash = -1;

	private static int shaderPropertyGridAnimationAndCursorIndicesHash = -1;

	public bool Animated;

	private IGPUColorEvolutionService colorEvolutionService;

	private Material materialCopy;

	/// <summary>
	/// Starts dirty, so the first UpdateGUI writes all properties.
	/// </summary>
	private bool materialPropertiesDirty = true;

	/// <summary>
	/// -1 means no slot is registered; CheckSlots registers both when either one is negative.
	/// </summary>
	private int transitionSlot = -1;

	private int cursorPositionSlot = -1;

	private bool showCursor;

	private Vector4 cursorPos;

	public IGPUColorEvolutionService ColorEvolutionService
	{
		get
		{
			if (this.colorEvolutionService == null)
			{
				this.GetColorEvolutionService();
			}
			return this.colorEvolutionService;
		}
	}

	public override Material MainMaterial
	{
		get
		{
			// Returns the per-grid copy, creating it on demand, and null while the base material
			// is null.
			if (this.materialCopy == null && base.MainMaterial != null)
			{
				this.CheckMaterialCopy();
			}
			return this.materialCopy;
		}
	}

	public override void InitGUI()
	{
		base.InitGUI();
		this.CheckSlots();
		if (GuiGrid.shaderPropertyGridShowCursorHash == -1)
		{
			GuiGrid.shaderPropertyGridSize = Shader.PropertyToID(GuiGrid.ShaderPropertyGridSize);
			GuiGrid.shaderPropertyGridShowCursorHash = Shader.PropertyToID(GuiGrid.ShaderPropertyGridShowCursor);
			GuiGrid.shaderPropertyGridAnimationAndCursorIndicesHash = Shader.PropertyToID(GuiGrid.ShaderPropertyGridAnimationAndCursorIndices);
		}
	}

	public override void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.All)
	{
		base.CleanGUI(cleanFlags);
		// Slots are freed only for cleanups that include Flag3.
		if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.Flag3))
		{
			this.UnregisterSlots();
		}
	}

	public override void UpdateGUI()
	{
		if (this.materialPropertiesDirty)
		{
			this.ApplyMaterialProperties();
		}
		base.UpdateGUI();
	}

	[ContextMenu("Show Grid")]
	public void EditorShow()
	{
		this.Show(false);
	}

	[ContextMenu("Hide Grid")]
	public void EditorHide()
	{
		this.Hide(false);
	}

	public void Show(bool instant = false)
	{
		this.CheckSlots();
		if (this.IsColorEvolutionServiceAvailable(true))
		{
			// An instant change uses speed 1; otherwise TransitionSpeed is used.
			float speed = (!instant) ? this.TransitionSpeed : 1f;
			this.ColorEvolutionService.ChangeColorSlot(this.transitionSlot, Color.white, speed);
		}
	}

	[ContextMenu("Clear Grid")]
	public void Clear()
	{
		// Forgets the slots and the service without freeing the slots, unlike UnregisterSlots; the
		// next CheckSlots registers new ones.
		this.cursorPositionSlot = -1;
		this.transitionSlot = -1;
		this.colorEvolutionService = null;
	}

	public void Hide(bool instant = false)
	{
		// Hide does not fetch the service, so it does nothing until the service has been fetched
		// elsewhere and is loaded.
		if (this.colorEvolutionService != null && this.colorEvolutionService.Loaded)
		{
			float speed = (!instant) ? this.TransitionSpeed : 1f;
			this.ColorEvolutionService.ChangeColorSlot(this.transitionSlot, Color.clear, speed);
		}
	}

	public void ShowCursor()
	{
		if (!this.showCursor)
		{
			this.showCursor = true;
			this.materialPropertiesDirty = true;
		}
	}

	public void HideCursor()
	{
		if (this.showCursor)
		{
			this.showCursor = false;
			this.materialPropertiesDirty = true;
		}
	}

	public void MoveCursorTo(Vector2 cursorPosition)
	{
		this.CheckSlots();
		if (this.IsColorEvolutionServiceAvailable(true))
		{
			// The position is divided by the grid rect size and clamped to 0..1: (150, 50) in a
			// 300 by 100 rect gives (0.5, 0.5).
			this.cursorPos = new Vector4(Mathf.Clamp01(cursorPosition.x / base.AgeTransform.Position.width), Mathf.Clamp01(cursorPosition.y / base.AgeTransform.Position.height), 0f, 0f);
			this.ColorEvolutionService.ChangeColorSlot(this.cursorPositionSlot, this.cursorPos, this.CursorTransitionSpeed);
			// The value is also set directly on the copy while the cursor slot animates toward it
			// at CursorTransitionSpeed; reading MainMaterial here creates the copy if needed.
			if (this.MainMaterial != null)
			{
				this.materialCopy.SetVector("_GridCursorPos", this.cursorPos);
			}
			this.materialPropertiesDirty = true;
		}
	}

	protected void CheckSlots()
	{
		if (this.transitionSlot < 0 || this.cursorPositionSlot < 0)
		{
			this.RegisterSlots();
		}
	}

	protected void RegisterSlots()
	{
		if (this.IsColorEvolutionServiceAvailable(true))
		{
			// Both slots start clear, so a new grid stays hidden until Show; grids that are not
			// Animated are shown at once.
			this.transitionSlot = this.colorEvolutionService.RegisterColorSlot(Color.clear);
			this.cursorPositionSlot = this.colorEvolutionService.RegisterColorSlot(Color.clear);
			this.materialPropertiesDirty = true;
			if (!this.Animated)
			{
				this.Show(true);
			}
		}
	}

	protected void UnregisterSlots()
	{
		if (this.IsColorEvolutionServiceAvailable(false))
		{
			// forceFetch is false, so freeing never fetches the service; the indices return to -1
			// either way.
			this.colorEvolutionService.FreeColorSlot(this.transitionSlot);
			this.colorEvolutionService.FreeColorSlot(this.cursorPositionSlot);
		}
		this.transitionSlot = -1;
		this.cursorPositionSlot = -1;
	}

	private static Color32 EncodeIndex(int idx1, int idx2)
	{
		// Keeps the low 16 bits of each index, low byte first: indices 300 and -1 give bytes 44,
		// 1, 255, 255.
		return new Color32((byte)(idx1 & 255), (byte)((idx1 & 65280) >> 8), (byte)(idx2 & 255), (byte)((idx2 & 65280) >> 8));
	}

	private void ApplyMaterialProperties()
	{
		this.CheckMaterialCopy();
		if (this.materialCopy != null)
		{
			if (this.Animated)
			{
				this.materialCopy.EnableKeyword(GuiGrid.ShaderEnableGPUColorEvolveKeyword);
			}
			else
			{
				this.materialCopy.DisableKeyword(GuiGrid.ShaderEnableGPUColorEvolveKeyword);
			}
			// The size is written from the grid rect's size passed through XY00.
			this.materialCopy.SetVector(GuiGrid.shaderPropertyGridSize, base.AgeTransform.Position.size.XY00());
			this.materialCopy.SetFloat(GuiGrid.shaderPropertyGridShowCursorHash, (!this.showCursor) ? 0f : 1f);
			// The Color32 becomes a Color when passed here, so each byte reaches the shader
			// divided by 255.
			this.materialCopy.SetColor(GuiGrid.shaderPropertyGridAnimationAndCursorIndicesHash, GuiGrid.EncodeIndex(this.transitionSlot, this.cursorPositionSlot));
		}
		// The flag is cleared even when there is no copy yet; creating the copy later marks the
		// properties dirty again.
		this.materialPropertiesDirty = false;
	}

	private void CheckMaterialCopy()
	{
		// A new copy is made when none exists or the base material's shader has changed, and
		// properties are marked dirty so they are re-applied to it.
		if (base.MainMaterial != null && (this.materialCopy == null || this.materialCopy.shader != base.MainMaterial.shader))
		{
			this.materialCopy = new Material(base.MainMaterial);
			this.materialCopy.name = MainMaterial.name + "-" + base.name;
			this.materialPropertiesDirty = true;
		}
	}

	private void GetColorEvolutionService()
	{
		if (this.colorEvolutionService != null)
		{
			return;
		}
		this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
	}

	private bool IsColorEvolutionServiceAvailable(bool forceFetch)
	{
		if (this.colorEvolutionService == null && forceFetch)
		{
			this.GetColorEvolutionService();
		}
		// The service counts as available only when it has been fetched and is Loaded; callers
		// that check this do nothing otherwise.
		return this.colorEvolutionService != null && this.colorEvolutionService.Loaded;
	}
}
