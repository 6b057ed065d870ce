/*
 * Turns a GUI element into a tutorial highlight target. It registers with the TutorialWindow's
 * highlight manager, and the interface methods build, refresh and remove a highlight object whose
 * shape and placement come from three abstract hooks. CreateHighlight calls DoCreateHighlight
 * under the given frame, or under frameOverride. When clipX or clipY is set, it wraps the
 * highlight in a clipping frame, then applies the definition and starts its modifiers. Update
 * belongs between CreateHighlight and DestroyHighlight, and compares against the highestLayer that
 * UpdateHighlightLayer sets. The highlight and the clipping frame are held through
 * Cyrotor.WeakReference, and each Target is checked before use.
 */
using System;
using System.Collections;
using Cyrotor;
using UnityEngine;
using UnityEngine.Serialization;


public abstract class GuiHighlightBaseTarget : GuiBaseTarget, IGuiHighlightTarget
{
	/// <summary>
	/// Yields null before any highlight exists, after DestroyHighlight clears the reference, and
	/// when the referenced object is gone.
	/// </summary>
	GuiHighlight IGuiHighlightTarget.Highlight
	{
		get
		{
			if (highlight != null && null != highlight.Target)
			{
				return highlight.Target;
			}
			return null;
		}
	}

	bool IGuiHighlightTarget.IsActive
	{
		get
		{
			return isActive;
		}
	}

	public override string TargetBaseName
	{
		get
		{
			return highlightBaseName;
		}
	}

	/// <summary>
	/// The serialized unique flag also acts as the auto-registration switch.
	/// </summary>
	public override bool AutoRegisterOnStart
	{
		get
		{
			return unique;
		}
	}

	/// <summary>
	/// A flag on either axis makes the target clipped, which turns on the clipping frame in create,
	/// update and destroy.
	/// </summary>
	public bool IsClipped
	{
		get
		{
			return clipX || clipY;
		}
	}

	public AgeTransform FrameOverride
	{
		get
		{
			return frameOverride;
		}
		// DestroyHighlight reads frameOverride again to choose the parent whose Children list it
		// edits. Changing it while active therefore makes that parent differ from the one
		// CreateHighlight used.
		set
		{
			frameOverride = value;
			if (isActive)
			{
				Gui.LogWarning("|Tutorial_Highlight] Modifying frameOverride of target {0} while it's activated. Errors expected...", new object[] { TargetKey });
			}
		}
	}

	/// <summary>
	/// index staggers the animations across highlights. With StartDelay 0.1, index 3 gives every
	/// modifier a StartDelay of 0.3.
	/// </summary>
	void IGuiHighlightTarget.CreateHighlight(AgeTransform frame, TutorialGuiElement.Highlight definition, int index)
	{
		AgeTransform ageTransform = ((!(frameOverride != null)) ? frame : frameOverride);
		// The clipping frame is created under the same frame as the highlight. When it exists,
		// it becomes the highlight's parent.
		AgeTransform createdClippingFrame = CreateClippingFrameIfNeeded(ageTransform);
		if (null != createdClippingFrame)
		{
			ageTransform = createdClippingFrame;
		}
		// The subclass hook builds the object under the chosen parent; everything after this
		// expects a GuiHighlight component on it.
		AgeTransform highlightTransform = DoCreateHighlight(ageTransform);
		// The highlight is created hidden; Update later passes its layer and alpha results to
		// UpdateVisibility.
		highlightTransform.Visible = false;
		GuiHighlight component = highlightTransform.GetComponent<GuiHighlight>();
		Gui.AssertNotNull(component);
		component.Apply(definition);
		highlight = new Cyrotor.WeakReference<GuiHighlight>(component);
		Gui.AssertNotNull(highlight);
		Gui.AssertNotNull(highlight.Target);
		isActive = true;
		AgeTransform activeHighlightTransform = ((IGuiHighlightTarget)this).Highlight.AgeTransform;
		AgeModifierSet ageFirstModifierSet = activeHighlightTransform.AgeFirstModifierSet;
		for (int i = 0; i < ageFirstModifierSet.ModifierItems.Length; i++)
		{
			// Only the UniformScale modifier is rescaled, to the screen width divided by the
			// target's mean side and capped at MaxUniformScale.
			if (ageFirstModifierSet.ModifierItems[i].TargetPropertyName == propertyName)
			{
				// Example: a 200 by 100 target has a mean side of 150. On a 1920-pixel-wide screen
				// the ratio is 12.8, which is capped to 5, while an 800 by 400 target gets 1920 /
				// 600 = 3.2.
				float meanSide = 0.5f * (base.AgeTransform.Width + base.AgeTransform.Height);
				float screenRatio = Screen.width / meanSide;
				ageFirstModifierSet.ModifierItems[i].SetValue(0, Mathf.Min(MaxUniformScale, screenRatio));
			}
			ageFirstModifierSet.ModifierItems[i].StartDelay = StartDelay * index;
		}
		activeHighlightTransform.StartAllModifiers(true, false);
	}

	void IGuiHighlightTarget.Update()
	{
		IGuiHighlightTarget guiHighlightTarget = this;
		// The guard repeats the assertion, so an inactive target does nothing even if the
		// assertion does not stop execution.
		Gui.Assert(guiHighlightTarget.IsActive);
		if (guiHighlightTarget.IsActive)
		{
			AgeTransform ageTransform = guiHighlightTarget.Highlight.AgeTransform;
			// The target counts as visible only when its own layer, found once in Start, is not
			// below highestLayer in RendererLayer order, and its AgeTransform is visible in the
			// hierarchy.
			bool isLayerVisible = this.layer >= this.highestLayer && base.AgeTransform.IsVisibleInHierarchy();
			float alphaInHierarchy = base.AgeTransform.GetAlphaInHierarchy();
			// float.Epsilon is the smallest positive float, so any nonzero alpha passes.
			// Visibility below is updated even when the position is not.
			if (isLayerVisible && alphaInHierarchy > float.Epsilon)
			{
				UpdateHighlight(ageTransform);
				// This must follow UpdateHighlight, because it turns the global coordinates
				// written there into coordinates relative to the clipping frame.
				UpdateFramePositionIfNeeded(ageTransform);
			}
			guiHighlightTarget.Highlight.UpdateVisibility(isLayerVisible, alphaInHierarchy);
		}
	}

	/// <summary>
	/// OnResetHighlight runs while the highlight still exists. When clipped, the clipping frame is
	/// the highlight's parent, so destroying it removes both. A second call finds nothing and only
	/// logs a warning.
	/// </summary>
	void IGuiHighlightTarget.DestroyHighlight(AgeTransform frame)
	{
		AgeTransform ageTransform = ((!(frameOverride != null)) ? frame : frameOverride);
		isActive = false;
		if (highlight != null && highlight.Target != null)
		{
			OnResetHighlight();
			AgeTransform destroyedTransform = highlight.Target.AgeTransform;
			if (IsClipped)
			{
				Gui.AssertNotNull(clippingFrame != null && clippingFrame.Target != null);
				destroyedTransform = clippingFrame.Target;
			}
			// Unity's Destroy takes effect at the end of the frame; the Children entry is removed
			// immediately on the next line.
			UnityEngine.Object.Destroy(destroyedTransform.gameObject);
			ageTransform.Children.Remove(destroyedTransform);
			highlight = null;
			clippingFrame = null;
		}
		else
		{
			Gui.LogWarning("[TutorialHighlight] Target {0} tries to destroy its Highlight but it's already gone.", new object[] { ((IGuiHighlightTarget)this).TargetKey });
		}
	}

	/// <summary>
	/// Picks the topmost kind of open window by fixed priority: modal, then notification, then
	/// screen. With a modal and a screen both open, the result is Modal; with none open, it is
	/// Default.
	/// </summary>
	void IGuiHighlightTarget.UpdateHighlightLayer(IGuiGameWindowService gameWindowService)
	{
		if (gameWindowService.IsAnyModalVisible)
		{
			highestLayer = AgeTransform.RendererLayer.Modal;
		}
		else if (gameWindowService.IsAnyNotificationVisible)
		{
			highestLayer = AgeTransform.RendererLayer.Popup;
		}
		else if (gameWindowService.IsAnyScreenVisible)
		{
			highestLayer = AgeTransform.RendererLayer.Screen;
		}
		else
		{
			highestLayer = AgeTransform.RendererLayer.Default;
		}
	}

	/// <summary>
	/// Returns null when not clipped. On an axis that is not clipped, the frame is anchored and
	/// attached to both sides, so it spans its parent on that axis. When both axes are clipped, it
	/// stays unanchored and UpdateFramePositionIfNeeded places it.
	/// </summary>
	private AgeTransform CreateClippingFrameIfNeeded(AgeTransform frameParent)
	{
		AgeTransform ageTransform = null;
		if (IsClipped)
		{
			ageTransform = frameParent.InstantiateChild(FindClippingFramePrefab(), "ClippingFrame_" + ((IGuiHighlightTarget)this).TargetKey);
			Gui.AssertNotNull(ageTransform);
			Gui.Assert(ageTransform.ClipContent);
			ageTransform.Anchored = !clipX || !clipY;
			if (!clipX)
			{
				ageTransform.AttachLeft = true;
				ageTransform.AttachRight = true;
			}
			if (!clipY)
			{
				ageTransform.AttachTop = true;
				ageTransform.AttachBottom = true;
			}
			clippingFrame = new Cyrotor.WeakReference<AgeTransform>(ageTransform);
		}
		return ageTransform;
	}

	/// <summary>
	/// On each clipped axis, the clipping frame takes the target's unclipped global rect, and then
	/// the highlight is shifted by the frame's origin. Example: a target with xMin 300 and width
	/// 120 puts the frame at X 300 with width 120, and a highlight at X 300 ends up at X 0 inside
	/// it.
	/// </summary>
	private void UpdateFramePositionIfNeeded(AgeTransform highlight)
	{
		if (IsClipped)
		{
			Rect rect = default(Rect);
			base.AgeTransform.BuildGlobalUnclippedRect(ref rect);
			AgeTransform target = clippingFrame.Target;
			Gui.AssertNotNull(target);
			if (clipX)
			{
				target.X = rect.xMin;
				target.Width = rect.xMax - rect.xMin;
			}
			if (clipY)
			{
				target.Y = rect.yMin;
				target.Height = rect.yMax - rect.yMin;
			}
			highlight.X -= target.X;
			highlight.Y -= target.Y;
		}
	}

	protected abstract AgeTransform DoCreateHighlight(AgeTransform frame);

	protected abstract void UpdateHighlight(AgeTransform highlight);

	protected abstract void OnResetHighlight();

	protected override IEnumerator Start()
	{
		layer = base.AgeTransform.FindRendererLayerRecursively();
		yield return base.Start();
	}

	/// <summary>
	/// Paths are relative to Resources and start with PrefabDirectory. A missing asset or a
	/// non-GameObject asset gives null; silent only suppresses the assertion, and the null is still
	/// returned.
	/// </summary>
	protected GameObject LoadPrefab(string fileName, bool silent = false)
	{
		GameObject gameObject = null;
		string text = PrefabDirectory + fileName;
		gameObject = Resources.Load(text) as GameObject;
		Gui.Assert(silent || null != gameObject, "[Tutorial_Highlight] Could not find prefab in Resources/{0}", new object[] { text });
		return gameObject;
	}

	protected override bool DoRegister(StaticString actualKey)
	{
		// Returns false without registering when the GUI service is unavailable.
		if (Gui.GuiServiceAvailable)
		{
			TutorialWindow window = Gui.GuiService.GetWindow<TutorialWindow>(true);
			window.HighlightManager.RegisterHighlight(this);
			return true;
		}
		return false;
	}

	protected override bool DoUnregister(StaticString actualKey)
	{
		// Unregistering also needs the GUI windows to be loaded; otherwise it returns false and
		// leaves the manager untouched.
		if (Gui.GuiServiceAvailable && Gui.GuiService.GuiWindowsLoaded)
		{
			TutorialWindow window = Gui.GuiService.GetWindow<TutorialWindow>(true);
			window.HighlightManager.UnregisterHighlight(this);
			return true;
		}
		return false;
	}

	private GameObject FindClippingFramePrefab()
	{
		// The prefab is static, so it is loaded on the first clipped highlight and then shared by
		// every target.
		if (null == clippingFramePrefab)
		{
			clippingFramePrefab = LoadPrefab(ClippingFramePrefabFile);
		}
		Gui.AssertNotNull(clippingFramePrefab);
		return clippingFramePrefab;
	}

	private const float StartDelay = 0.1f;

	private const float MaxUniformScale = 5f;

	/// <summary>
	/// This target's own layer, found in Start; highestLayer is the topmost layer with open
	/// windows, set by UpdateHighlightLayer.
	/// </summary>
	private AgeTransform.RendererLayer layer;

	private AgeTransform.RendererLayer highestLayer;

	private Cyrotor.WeakReference<AgeTransform> clippingFrame;

	private Cyrotor.WeakReference<GuiHighlight> highlight;

	private bool isActive;

	private static string propertyName = "UniformScale";

	public static readonly string PrefabDirectory = "Prefabs/Gui/Highlights/";

	public static readonly string ClippingFramePrefabFile = "HighlightClippingFrame";

	private static GameObject clippingFramePrefab;

	[FormerlySerializedAs("HighlightBaseName")]
	[SerializeField]
	private string highlightBaseName = string.Empty;

	[SerializeField]
	[FormerlySerializedAs("Unique")]
	private bool unique = true;

	[SerializeField]
	[FormerlySerializedAs("ClipX")]
	private bool clipX;

	[SerializeField]
	[FormerlySerializedAs("ClipY")]
	private bool clipY;

	/// <summary>
	/// When assigned, this replaces the frame passed to CreateHighlight and DestroyHighlight as the
	/// highlight's parent.
	/// </summary>
	[SerializeField]
	private AgeTransform frameOverride;
}
