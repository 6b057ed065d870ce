/*
 * Places a portrait's character and background transforms from either a named preset or the
 * component's own default vectors, and moves every renderer object under it between the renderer's
 * active and inactive layers. Presets live in a serialized name-keyed map; SetActivePreset and
 * SetActivePresetByName pick one, reapply placement through UpdateContent, and pass the same
 * choice down to each AnimatedPortraitElement below. Show and Hide notify the assigned
 * AnimatedPortraitRenderer only when the shown flag actually changes, and OnDestroy asks that
 * renderer to remove the portrait. Animator, MeshDepthSort and element lookups are cached on first
 * use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Encapsulate one 3D scene, composed of a character and its background,
/// where animation are played and can be given from outside of the render loop.
/// </summary>
[RequireComponent(typeof(AnimationDataReceiver))]
public class AnimatedPortrait : MonoBehaviour
{
	// ----------------------------------------------------------------------------
	#region Public Classes

	/// <summary>
	/// Preset property that is either defined with a value or falls back to a default.
	/// </summary>
    [Serializable]
    public class PresetProperty<TData>
    {
        /// <summary>
        /// Set only through Define and cleared by Undefine; both fields are serialized, so the
        /// choice is stored with the asset.
        /// </summary>
        [SerializeField]
        bool isDefined = false;

        [SerializeField]
        TData value;

        public bool IsDefined
        {
            get { return isDefined; }
        }

        public TData Value
        {
            get { return value; }
        }

        /// <summary>
        /// Marks the property as set; from then on GetValue returns newValue instead of the
        /// caller's fallback.
        /// </summary>
        public void Define(TData newValue)
        {
            this.isDefined = true;
            this.value = newValue;
        }

        /// <summary>
        /// Also resets the stored value to the type's default, so a later Value read returns, for
        /// example, Vector3.zero rather than the old value.
        /// </summary>
        public void Undefine()
        {
            this.isDefined = false;
            this.value = default(TData);
        }

        /// <summary>
        /// Returns the stored value when defined, otherwise the fallback; an undefined
        /// CharacterScale with fallback (1,1,1) yields (1,1,1).
        /// </summary>
        public TData GetValue(TData fallbackValue)
        {
            return (this.IsDefined ? this.Value : fallbackValue);
        }
    }

    /// <summary>
    /// Non-generic subclasses give each value type a concrete serializable class.
    /// </summary>
    [Serializable]
    public class PresetBoolProperty : PresetProperty<bool> { }

    [Serializable]
    public class PresetFloatProperty : PresetProperty<float> { }

    [Serializable]
    public class PresetIntProperty : PresetProperty<int> { }

    [Serializable]
    public class PresetVector2Property : PresetProperty<Vector2> { }

    [Serializable]
    public class PresetVector3Property : PresetProperty<Vector3> { }

    [Serializable]
    public class PresetVector4Property : PresetProperty<Vector4> { }

    [Serializable]
    public class PresetColorProperty : PresetProperty<Color> { }

	/// <summary>
	/// Name-keyed preset table read by SetActivePreset and SetActivePresetByName.
	/// </summary>
	[Serializable]
	public class PresetMap : DictionaryWrapper<string, Preset>
	{
	}

	/// <summary>
	/// Each placement property here is optional; UpdateContent uses the component's matching
	/// default for any that is not defined.
	/// </summary>
	[Serializable]
	public class Preset : ISerializationCallbackReceiver
	{
		public string Name;
        /// <summary>
        /// When true, UpdateContent deactivates the background object while this preset is active.
        /// </summary>
        public bool DisableBackground;

        public PresetVector3Property CharacterPosition = new PresetVector3Property();
        public PresetVector3Property CharacterScale = new PresetVector3Property();

        public PresetVector3Property BackgroundPosition = new PresetVector3Property();
        public PresetVector3Property BackgroundScale = new PresetVector3Property();

        /// <summary>
        /// Applied to this component's own transform; undefined values leave the reset position of
        /// zero and scale of one.
        /// </summary>
        public PresetVector3Property GlobalOffset = new PresetVector3Property();
        public PresetVector3Property GlobalScale = new PresetVector3Property();

        public Preset() { }
		public Preset(string name)
		{
			Name = name;
		}

		public void OnAfterDeserialize()
		{
		}

		public void OnBeforeSerialize()
		{
		}
	}

	#endregion

	// ----------------------------------------------------------------------------
	#region Variables

	public Transform BackgroundTransform;
	public Transform CharacterTransform;

	/// <summary>
	/// Passed to the display material as _LegacyMode by AnimatedPortraitDisplay.Refresh.
	/// </summary>
	public bool LegacyMode = true;

    /// <summary>
    /// Defaults used when no preset is active, or when the active preset leaves the matching
    /// property undefined.
    /// </summary>
    public Vector3 CharacterScale = Vector3.one;
    public Vector3 BackgroundScale = Vector3.one;
    public Vector3 CharacterPosition = Vector3.zero;
    public Vector3 BackgroundPosition = Vector3.zero;

    [HideInInspector][SerializeField]
    PresetMap presetMap;

    [HideInInspector][SerializeField]
    bool isShown;

    /// <summary>
    /// Caches filled lazily by the matching properties below.
    /// </summary>
    Animator animator;
    MeshDepthSort[] meshDepthSorts;
    AnimatedPortraitElement[] subElements;
    /// <summary>
    /// GameObjects of every Renderer under this portrait, rebuilt by FindRenderers and relayered by
    /// ActivateRendering.
    /// </summary>
    List<GameObject> renderingObjects;

    #endregion

    // ----------------------------------------------------------------------------
    #region Properties

    public AnimationDataReceiver AnimationDataReceiver { get; private set; }
    /// <summary>
    /// Set from outside; Show, Hide, ActivateRendering and DepthSort all go through it.
    /// </summary>
    public AnimatedPortraitRenderer Renderer { get; set; }
    public MaterialPropertyBlock Properties { get; set; }

    public GameEntityGUID CharacterGUID { get; set; }

    public PresetMap Presets { get { return presetMap; } }
    public Preset ActivePreset { get; private set; }

    /// <summary>
    /// Passed by AnimatedPortraitDisplay to the renderer's SetMaterialProperties.
    /// </summary>
    public int Index { get; set; }
    public bool IsShown { get { return isShown; } }
    public PortraitLipSync LipSync { get; private set; }

    public AnimatedPortraitDisplay Display { get; set; }

    /// <summary>
    /// The first child Animator is looked up again on each access while the cached reference is
    /// null.
    /// </summary>
    public Animator Animator
    {
        get
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }
            return animator;
        }
    }

    /// <summary>
    /// Gathered once, so MeshDepthSort components added later are not seen.
    /// </summary>
    public MeshDepthSort[] MeshDepthSorts
    {
        get
        {
            if (meshDepthSorts == null)
            {
                meshDepthSorts = GetComponentsInChildren<MeshDepthSort>();
            }
            return meshDepthSorts;
        }
    }
        
    public AnimatedPortraitElement[] SubElements
    {
        get
        {
            // This *huge* GC alloc only happens in the editor (see below statement), so it should be safe to use.
            if (!Application.isPlaying)
            {
                return GetComponentsInChildren<AnimatedPortraitElement>();
            }
            // In play mode the array is gathered once and reused.
            if (subElements == null)
            {
                subElements = GetComponentsInChildren<AnimatedPortraitElement>();
            }

            return subElements;
        }
    }

    /// <summary>
    /// False when there are no MeshDepthSort components.
    /// </summary>
    public bool AnyDepthSortHasSortedMesh
    {
        get
        {
            foreach (MeshDepthSort depthSort in this.MeshDepthSorts)
            {
                if (depthSort.HasSortedMesh)
                {
                    return true;
                }
            }

            return false;
        }
    }
    #endregion

    // ----------------------------------------------------------------------------
    #region Unity Callbacks

    public virtual void OnDestroy()
    {
        if (this.Renderer != null)
        {
            Renderer.RemovePortrait(this);
        }
    }

    #endregion

    // ----------------------------------------------------------------------------
    #region Public Methods

    public void ActivateRendering(bool activate)
    {
        // Builds the renderer list if OnEnable has not built it yet.
        if (this.renderingObjects == null)
        {
            this.FindRenderers();
        }

        // Sort axes are refreshed before the layer switch; DepthSort returns early outside play
        // mode.
        this.DepthSort();
        // Activated objects go to the renderer's LayerIndex, deactivated ones to
        // InactiveLayerIndex.
        int layerIndex = activate ? this.Renderer.LayerIndex : this.Renderer.InactiveLayerIndex;
        for (int i = 0; i < renderingObjects.Count; i++)
        {
            // Entries whose object was destroyed after the list was built compare equal to null
            // and are skipped.
            if (renderingObjects[i] == null)
            {
                continue;
            }

            this.renderingObjects[i].layer = layerIndex;
        }
    }

    public void SetActivePreset(AnimatedPortraitPreset portraitPreset)
    {
        // A null preset clears the active preset but, unlike the path below, neither reapplies
        // placement nor touches sub-elements.
        if (portraitPreset == null)
        {
            this.ActivePreset = null;
            return;
        }

        Preset preset = null;
        // TryGetValue leaves preset null for an unknown name, so ActivePreset becomes null and
        // UpdateContent falls back to the component defaults.
        if (!this.presetMap.Dictionary.TryGetValue(portraitPreset.Name, out preset))
        {
        }

        this.ActivePreset = preset;
        // false because the sub-elements are handled by the loop below through SetActivePreset.
        this.UpdateContent(false);

        // Also update all subelements
        int count = this.SubElements.Length;
        for (int index = 0; index < count; ++index)
        {
            // Each element receives the same preset asset, so the whole portrait switches
            // together.
            this.SubElements[index].SetActivePreset(portraitPreset);
        }
    }

    public void SetActivePresetByName(string presetName)
    {
        // Null or empty names clear the active preset without reapplying placement.
        if (string.IsNullOrEmpty(presetName))
        {
            this.ActivePreset = null;
            return;
        }

        Preset preset = null;
        if (!this.presetMap.Dictionary.TryGetValue(presetName, out preset))
        {
        }


        this.ActivePreset = preset;
        this.UpdateContent(false);

        // Also update all subelements
        int count = this.SubElements.Length;
        for (int index = 0; index < count; ++index)
        {
            // Sub-elements receive the name rather than the resolved Preset.
            this.SubElements[index].SetActivePresetByName(presetName);
        }
    }

    public void UpdateContent(bool updateSubElements = true)
    {
        // Restore default
        this.transform.localPosition = Vector3.zero;
        // Reset first so the global fallbacks below resolve to position zero and scale one rather
        // than to values left by a previous preset.
        this.transform.localScale = Vector3.one;

        if (this.ActivePreset != null)
        {
            if (this.CharacterTransform)
            {
                this.CharacterTransform.localPosition = this.ActivePreset.CharacterPosition.GetValue(this.CharacterPosition);
                this.CharacterTransform.localScale = this.ActivePreset.CharacterScale.GetValue(this.CharacterScale);
            }

            if (this.BackgroundTransform)
            {
                // The background is reactivated whenever the active preset does not disable it.
                this.BackgroundTransform.gameObject.SetActive(!this.ActivePreset.DisableBackground);

                this.BackgroundTransform.localPosition = this.ActivePreset.BackgroundPosition.GetValue(this.BackgroundPosition);
                this.BackgroundTransform.localScale = this.ActivePreset.BackgroundScale.GetValue(this.BackgroundScale);
            }

            // The fallback is the just-reset localPosition, so an undefined GlobalOffset leaves
            // the portrait at zero.
            this.transform.localPosition = this.ActivePreset.GlobalOffset.GetValue(this.transform.localPosition);
            this.transform.localScale = this.ActivePreset.GlobalScale.GetValue(this.transform.localScale);
        }
        else
        {
            // Without a preset the background's active state is left as it is.
            if (this.CharacterTransform)
            {
                this.CharacterTransform.localPosition = this.CharacterPosition;
                this.CharacterTransform.localScale = this.CharacterScale;
            }

            if (this.BackgroundTransform)
            {
                this.BackgroundTransform.localPosition = this.BackgroundPosition;
                this.BackgroundTransform.localScale = this.BackgroundScale;
            }
        }

        if (updateSubElements)
        {
            // Also update all subelements
            int count = this.SubElements.Length;
            for (int index = 0; index < count; ++index)
            {
                this.SubElements[index].UpdateContent();
            }
        }
    }

    /// <summary>
    /// Sorts every MeshDepthSort at once, without the play-mode and camera checks that DepthSort
    /// applies.
    /// </summary>
    public void DepthSortNow()
    {
        foreach (MeshDepthSort depthSort in MeshDepthSorts)
        {
            depthSort.SortMesh();
        }
    }

    /// <summary>
    /// Undoes sorting by restoring each depth sorter's backup mesh.
    /// </summary>
    public void RestoreAllBackupMeshes()
    {
        foreach (MeshDepthSort depthSort in MeshDepthSorts)
        {
            depthSort.RestoreBackupMesh();
        }
    }

    public void Show()
    {
        // Repeated calls without a state change do nothing, so the renderer hears once per
        // transition; without a renderer the flag stays unchanged.
        if ((this.Renderer != null) && (!isShown))
        {
            isShown = true;

            this.Renderer.OnShowPortrait(this);
        }
    }

    public void Hide()
    {
        if ((this.Renderer != null) && (isShown))
        {
            isShown = false;

            this.Renderer.OnHidePortrait(this);
        }
    }

    #endregion

    // ----------------------------------------------------------------------------
    #region Protected/Private Methods

    protected virtual void Awake()
    {
        // RequireComponent normally supplies the receiver; it is added here only if the lookup
        // finds none.
        this.AnimationDataReceiver = GetComponent<AnimationDataReceiver>() ?? gameObject.AddComponent<AnimationDataReceiver>();
        LipSync = GetComponentInChildren<PortraitLipSync>();
    }

    protected virtual void OnEnable()
    {
        // The renderer list is rebuilt on every enable, so objects added while disabled are picked
        // up.
        FindRenderers();
    }

    private void FindRenderers()
    {
        if (this.renderingObjects == null)
        {
            this.renderingObjects = new List<GameObject>();
        }
        else
        {
            this.renderingObjects.Clear();
        }

        // Findout if the BackgroundTransform is already active.
        bool backgroundActive = false;
        if (this.BackgroundTransform != null)
        {
            backgroundActive = this.BackgroundTransform.gameObject.activeSelf;
        }

        // Find all renderers in children, they will gives us all MeshRenderer/another type of renderers that draw something
        Renderer[] renderingObjects = this.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderingObjects.Length; i++)
        {
            // Any renderers that will receive render layer
            this.renderingObjects.Add(renderingObjects[i].gameObject);
        }

        // Restore the backgroundActive state
        if (this.BackgroundTransform != null)
        {
            // Writes the flag recorded before the scan back, leaving the background as it was.
            this.BackgroundTransform.gameObject.SetActive(backgroundActive);
        }
    }

    private void DepthSort()
    {
        // Sorting needs play mode, a renderer that allows depth sorting and a render camera.
        if (!Application.isPlaying || (this.Renderer == null) || !this.Renderer.AllowDepthSort || (this.Renderer.RenderCamera == null))
        {
            return;
        }

        Vector3 renderCameraVector = this.Renderer.RenderCamera.transform.forward;
        for (int i = 0; i < MeshDepthSorts.Length; ++i)
        {
            // Every sorter uses the camera's forward direction as its sort axis.
            MeshDepthSorts[i].SetSortAxis(renderCameraVector, true);
        }
    }

    #endregion
}
