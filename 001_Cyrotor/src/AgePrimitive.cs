/*
 * Base component for Age rendering primitives. It tracks pending work through dirty flags,
 * registers its texture and material with the shared asset data, and walks the AgeTransform
 * hierarchy to init, update and clean child primitives. Raising a dirty property also raises the
 * flags that depend on it, and only the protected Reset methods lower them, so a setter alone
 * never cancels pending work. UpdateGUI runs a fixed pipeline of asset data, then render data,
 * then DrawGUI, then children, and it asserts that InitGUI ran first. CleanGUI undoes init state
 * and asset registration according to its flags so that the next update rebuilds them. While
 * playing, cached components and AgeTransform.Children are used; in the editor, components and
 * Unity child transforms are looked up on each call.
 */
#define ENABLE_DIAGNOSTICS

using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// The <see cref="AgePrimitive"/> class is the base class for all the other primitive rendering class of Age.
/// </summary>
[ExecuteInEditMode, RequireComponent(typeof(AgeTransform))]
public class AgePrimitive : AgeComponent
{
    #region Enums
    public enum TextureMappingMode
    {
        /// <summary>
        /// Wrap the texture to the full image.
        /// </summary>
        FullImage,

        /// <summary>
        /// Wrap the texture within the real screen position of the primitive (for phasing effect for instance).
        /// </summary>
        ScreenPosition,

        /// <summary>
        /// Wrap the texture within the given UV. Max coordonates are (1.0, 1.0).
        /// </summary>
        Explicit,

        /// <summary>
        /// Wrap the texture within the given region, without repeating it.
        /// </summary>
        RegionNoRepeat,
    }
    #endregion

    #region Properties
    /// <summary>
    /// While playing this returns the component cached in Awake; in the editor it calls
    /// GetComponent on every read. The private setter discards its value.
    /// </summary>
    public AgeModifierSet AgeModifierSet
    {
        get
        {
            if (Application.isPlaying)
            {
                return privateModifierSet;
            }
            return GetComponent<AgeModifierSet>();
        }

        private set
        {
        }
    }

    /// <summary>
    /// Uses the same lookup rule as AgeModifierSet. RequireComponent on the class keeps an
    /// AgeTransform on the same object for this getter to find.
    /// </summary>
    public AgeTransform AgeTransform
    {
        get
        {
            if (Application.isPlaying)
            {
                return privateTransform;
            }
            return GetComponent<AgeTransform>();
        }

        private set
        {
        }
    }

    /// <summary>
    /// UpdateGUI overwrites this from AgeTransform.LayerIndex at its start, so a value set here
    /// lasts only until the next update.
    /// </summary>
    public AgeLayerIndex LayerIndex
    {
        get
        {
            return this.layerIndex;
        }

        set { this.layerIndex = value; }
    }

    [AgeModifierTarget]
    public virtual Color TintColor
    {
        get
        {
            return tintColor;
        }
        set
        {
            // Only a real change raises DirtyRenderData, so assigning the same color again costs
            // nothing.
            if (tintColor != value)
            {
                tintColor = value;
                DirtyRenderData = true;
            }
        }
    }

    /// <summary>
    /// The base returns null, so RegisterMainTexture registers nothing unless a subclass supplies a
    /// texture.
    /// </summary>
    public virtual Texture MainTexture
    {
        get
        {
            return null;
        }
    }

    public virtual Material MainMaterial
    {
        get
        {
            return this.material;
        }
        set
        {
            // A new material raises DirtyMaterial, which also raises asset and render data, so the
            // next UpdateGUI registers it again.
            if (this.material != value)
            {
                this.material = value;
                this.DirtyMaterial = true;
            }
        }
    }

    /// <summary>
    /// Filled by UpdatePositionAndSizeIfNeeded. It keeps its value until the position is dirtied
    /// again and that method runs.
    /// </summary>
    public Vector3 LastGlobalPosition
    {
        get
        {
            return this.lastGlobalPosition;
        }
    }

    public Vector2 LastSize
    {
        get
        {
            return this.lastSize;
        }
    }

    public virtual bool DirtyStructure
    {
        get { return this.dirtyStructure; }

        set
        {
            // Only true is stored; assigning false is ignored, and ResetDirtyStructure is the way
            // to lower it. A structure change always implies a render data rebuild.
            if (value)
            {
                this.dirtyStructure = true;
                this.dirtyRenderData = true;
            }
        }
    }

    public virtual bool DirtyPosition
    {
        get { return this.dirtyPosition; }

        set
        {
            // Same rule as DirtyStructure: a moved primitive always needs its render data rebuilt.
            if (value)
            {
                this.dirtyPosition = true;
                this.dirtyRenderData = true;
            }
        }
    }

    public virtual bool DirtyTexture
    {
        get { return this.dirtyTexture; }

        set
        {
            // A new texture must be registered again (asset data) and drawn again (render data),
            // so all three flags go up together.
            if (value)
            {
                this.dirtyTexture = true;
                this.dirtyAssetData = true;
                this.dirtyRenderData = true;
            }
        }
    }

    public virtual bool DirtyMaterial
    {
        get { return this.dirtyMaterial; }

        set
        {
            // Raises the same three-flag cascade as DirtyTexture, for the material side.
            if (value)
            {
                this.dirtyMaterial = true;
                this.dirtyAssetData = true;
                this.dirtyRenderData = true;
            }
        }
    }

    public virtual bool DirtyRenderData
    {
        get { return this.dirtyRenderData; }

        set
        {
            // False is ignored. ResetDirtyRenderData or the base UpdateRenderData lowers this
            // flag.
            if (value)
            {
                this.dirtyRenderData = true;
            }
        }
    }

    public virtual bool DirtyAssetData
    {
        get { return this.dirtyAssetData; }

        set
        {
            // Asset changes always imply a render data rebuild.
            if (value)
            {
                this.dirtyAssetData = true;
                this.dirtyRenderData = true;
            }
        }
    }

    public bool IsInitialized
    {
        get
        {
            return this.initialized;
        }
    }

    /// <summary>
    /// True if the texture used have been atlassed.
    /// </summary>
    public bool IsAtlassed
    {
        get
        {
            // True only when the registered texture id reports the AtlassedTexture asset type.
            return this.textureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture;
        }
    }

    /// <summary>
    /// Set from the material's registration info in RegisterMainMaterial.
    /// </summary>
    public bool DontCopyMaterial
    {
        get;
        set;
    }
    #endregion

    #region Public Members
    /// <summary>
    /// Tests the point, given in the transform's local space, against the AgeTransform Position
    /// rectangle. Subclasses can override this for other shapes.
    /// </summary>
    public virtual bool Contains(Vector2 localCursorPos)
    {
        return this.AgeTransform.Position.Contains(localCursorPos);
    }

    public virtual void OnPositionRecomputed(bool forceUpdate = false)
    {
        // The base reaction to a recomputed position is only a render data rebuild.
        this.DirtyRenderData = true;
    }

    /// <summary>
    /// Share a visible boolean.
    /// </summary>
    /// <param name="visible">True if the transform is visible.</param>
    public virtual void OnVisible(bool visible)
    {
    }

    /// <summary>
    /// Public InitGUI, can only called once between to clean.
    /// </summary>
    public virtual void InitGUI()
    {
        // Init may run once between cleans. CleanGUI with the InitState flag resets this so
        // InitGUI can run again.
        Age.Assert(this.initialized == false);
        this.initialized = true;

        // Children.
        if (this.AgeTransform != null)
        {
            AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
            IAgeScreen currentScreen = this.AgeTransform.Screen;

            // While the main command buffer is recording, it must target the same screen as this
            // primitive.
            if (commandBuffer.State == AgeCommandBuffer.CommandBufferState.Open)
            {
                Age.Assert(currentScreen == commandBuffer.RenderInfo.Screen);
            }

            if (Application.isPlaying)
            {
                // Only children on the same screen are initialized in this pass; children on other
                // screens are skipped.
                for (int i = 0; i < this.AgeTransform.Children.Count; ++i)
                {
                    if (this.AgeTransform.Children[i].Screen == currentScreen)
                    {
                        this.AgeTransform.Children[i].PrimitiveInitGUI();
                    }
                }
            }
            else
            {
                // In the editor, Unity's transform children are scanned instead of
                // AgeTransform.Children, and each AgeTransform is fetched directly. Children
                // without one are skipped.
                for (int i = 0; i < this.transform.childCount; ++i)
                {
                    AgeTransform ageTransform = this.transform.GetChild(i).GetComponent<AgeTransform>();
                    if (ageTransform != null && ageTransform.Screen == currentScreen)
                    {
                        ageTransform.PrimitiveInitGUI();
                    }
                }
            }
        }
    }

    public virtual void UpdateGUI()
    {
        AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
        Age.Assert(this.initialized);

        // The layer is refreshed from the transform on every update before anything is rebuilt or
        // drawn.
        this.layerIndex = this.AgeTransform.LayerIndex;

        // Asset data goes first because registering a material or texture raises DirtyRenderData,
        // and the next step then consumes that flag in the same call.
        if (this.dirtyAssetData)
        {
            this.UpdateAssetData();
        }

        if (this.dirtyRenderData)
        {
            this.UpdateRenderData();
        }

        // DrawGUI runs on every update, dirty or not, and before any child is updated.
        this.DrawGUI();

        // Children.
        if (this.AgeTransform != null)
        {
            IAgeScreen currentScreen = this.AgeTransform.Screen;

            if (commandBuffer.State == AgeCommandBuffer.CommandBufferState.Open)
            {
                Age.Assert(currentScreen == commandBuffer.RenderInfo.Screen);
            }

            if (Application.isPlaying)
            {
                for (int i = 0; i < this.AgeTransform.Children.Count; ++i)
                {
                    if (this.AgeTransform.Children[i].Screen == currentScreen)
                    {
                        this.AgeTransform.Children[i].PrimitiveUpdateGUI();
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.transform.childCount; ++i)
                {
                    var ageTransform = this.transform.GetChild(i).GetComponent<AgeTransform>();

                    if (ageTransform != null && ageTransform.Screen == currentScreen)
                    {
                        ageTransform.PrimitiveUpdateGUI();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clean the GUI.
    /// </summary>
    public virtual void CleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        // Clearing the init state is what lets InitGUI pass its assertion again.
        if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.InitState))
        {
            this.initialized = false;
        }

        // When asset data is absent, nothing is released and the asset flags keep their current
        // values.
        AgeAssetData assetData = AgeRenderManager.GetAssetData(false);

        if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.AssetData))
        {
            if (assetData != null)
            {
                // Both ids are passed by ref to the release calls. The three asset flags are then
                // raised so that the next UpdateAssetData registers them again.
                assetData.ReleaseTexture(ref this.textureId);
                assetData.ReleaseMaterial(ref this.materialId);

                this.dirtyAssetData = true;
                this.dirtyMaterial = true;
                this.dirtyTexture = true;
            }
        }

        if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.RenderData))
        {
            this.dirtyRenderData = true;
        }

        // The CacheData flag maps to a structure rebuild, which also raises render data on the
        // next structure change.
        if (AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.CacheData))
        {
            this.dirtyStructure = true;
        }

        // Children.
        if (this.AgeTransform != null && AgeRenderingUtils.HasCleanFlag(cleanFlags, AgeCleanFlags.Recursive))
        {
            // Unlike the other child walks, this one tolerates a missing command buffer container
            // and then skips the screen assertion.
            AgeCommandBuffer commandBuffer = null;
            if (AgeRenderManager.CommandBufferContainer != null)
            {
                commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
            }
            IAgeScreen currentScreen = this.AgeTransform.Screen;

            if (commandBuffer != null && commandBuffer.State == AgeCommandBuffer.CommandBufferState.Open)
            {
                Age.Assert(currentScreen == commandBuffer.RenderInfo.Screen);
            }

            if (Application.isPlaying)
            {
                for (int i = 0; i < this.AgeTransform.Children.Count; ++i)
                {
                    if (this.AgeTransform.Children[i].Screen == currentScreen)
                    {
                        this.AgeTransform.Children[i].PrimitiveCleanGUI(cleanFlags);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.transform.childCount; ++i)
                {
                    var ageTransform = this.transform.GetChild(i).GetComponent<AgeTransform>();

                    if (ageTransform != null && ageTransform.Screen == currentScreen)
                    {
                        ageTransform.PrimitiveCleanGUI(cleanFlags);
                    }
                }
            }
        }
    }

    public void UpdatePositionAndSizeIfNeeded()
    {
        // This reads the flag raised by DirtyPosition = true. Afterwards only dirtyPosition is
        // lowered, and render data stays dirty for UpdateGUI.
        if (this.DirtyPosition)
        {
            this.AgeTransform.ComputeGlobalPositionWithZ(out this.lastGlobalPosition);
            this.lastSize = this.AgeTransform.Position.size;

            this.ResetDirtyPosition();
        }
    }

    /// <summary>
    /// Builds a translation-only matrix from the cached position, so UpdatePositionAndSizeIfNeeded
    /// should run first. Example: a last position of (10, 20, 0.5) gives the identity matrix with
    /// its last column set to (10, 20, 0.5, 1).
    /// </summary>
    public void ComputeObjectToWorldMatrix(ref Matrix4x4 matrix)
    {
        matrix = Matrix4x4.identity;

        matrix[0, 3] = this.LastGlobalPosition.x;
        matrix[1, 3] = this.LastGlobalPosition.y;
        matrix[2, 3] = this.LastGlobalPosition.z;
    }

    public override void CheckInternalState(bool recoverIFP = true)
    {
        // After the base check, both asset ids go through the asset data debug helper.
        base.CheckInternalState(recoverIFP);

        AgeAssetData.Debug.CheckId(this.materialId);
        AgeAssetData.Debug.CheckId(this.textureId);
    }
    #endregion

    #region Protected Members
    protected virtual void Awake()
    {
        // These caches back the AgeTransform and AgeModifierSet getters, which return them only
        // while playing.
        this.privateTransform = GetComponent<AgeTransform>();
        this.privateModifierSet = GetComponent<AgeModifierSet>();
    }

    /// <summary>
    /// Init all the children by taking care of the building tasks order.
    /// </summary>
    protected void ChildrenInitGUI()
    {
        // Children.
        if (this.AgeTransform != null)
        {
            // This is the same child walk as in InitGUI, but it touches neither this primitive's
            // init flag nor its assertion.
            AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
            IAgeScreen currentScreen = this.AgeTransform.Screen;

            if (commandBuffer.State == AgeCommandBuffer.CommandBufferState.Open)
            {
                Age.Assert(currentScreen == commandBuffer.RenderInfo.Screen);
            }

            if (Application.isPlaying)
            {
                for (int i = 0; i < this.AgeTransform.Children.Count; ++i)
                {
                    if (this.AgeTransform.Children[i].Screen == currentScreen)
                    {
                        this.AgeTransform.Children[i].PrimitiveInitGUI();
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.transform.childCount; ++i)
                {
                    AgeTransform ageTransform = this.transform.GetChild(i).GetComponent<AgeTransform>();
                    if (ageTransform != null && ageTransform.Screen == currentScreen)
                    {
                        ageTransform.PrimitiveInitGUI();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Update all the children by taking care of the building tasks order.
    /// </summary>
    protected void ChildrenUpdateGUI()
    {
        // Children.
        if (this.AgeTransform != null)
        {
            // This is the same child walk as in UpdateGUI, without updating or drawing this
            // primitive itself.
            AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
            IAgeScreen currentScreen = this.AgeTransform.Screen;

            if (commandBuffer.State == AgeCommandBuffer.CommandBufferState.Open)
            {
                Age.Assert(currentScreen == commandBuffer.RenderInfo.Screen);
            }

            if (Application.isPlaying)
            {
                for (int i = 0; i < this.AgeTransform.Children.Count; ++i)
                {
                    if (this.AgeTransform.Children[i].Screen == currentScreen)
                    {
                        this.AgeTransform.Children[i].PrimitiveUpdateGUI();
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.transform.childCount; ++i)
                {
                    AgeTransform ageTransform = this.transform.GetChild(i).GetComponent<AgeTransform>();
                    if (ageTransform != null && ageTransform.Screen == currentScreen)
                    {
                        ageTransform.PrimitiveUpdateGUI();
                    }
                }
            }
        }
    }

    protected void ChildrenCleanGUI(AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
    {
        // Children.
        if (this.AgeTransform != null)
        {
            // Unlike the walk in CleanGUI, this one ignores the Recursive flag and needs a command
            // buffer container. It passes cleanFlags on unchanged to each child.
            AgeCommandBuffer commandBuffer = AgeRenderManager.CommandBufferContainer.MainCommandBuffer;
            IAgeScreen currentScreen = this.AgeTransform.Screen;

            if (commandBuffer.State == AgeCommandBuffer.CommandBufferState.Open)
            {
                Age.Assert(currentScreen == commandBuffer.RenderInfo.Screen);
            }

            if (Application.isPlaying)
            {
                for (int i = 0; i < this.AgeTransform.Children.Count; ++i)
                {
                    if (this.AgeTransform.Children[i].Screen == currentScreen)
                    {
                        this.AgeTransform.Children[i].PrimitiveCleanGUI(cleanFlags);
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.transform.childCount; ++i)
                {
                    AgeTransform ageTransform = this.transform.GetChild(i).GetComponent<AgeTransform>();
                    if (ageTransform != null && ageTransform.Screen == currentScreen)
                    {
                        ageTransform.PrimitiveCleanGUI(cleanFlags);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The Reset methods are the only way to lower a flag, since the matching properties ignore
    /// false.
    /// </summary>
    protected void ResetDirtyStructure()
    {
        this.dirtyStructure = false;
    }

    protected void ResetDirtyPosition()
    {
        this.dirtyPosition = false;
    }

    protected void ResetDirtyTexture()
    {
        this.dirtyTexture = false;
    }

    protected void ResetDirtyMaterial()
    {
        this.dirtyMaterial = false;
    }

    protected void ResetDirtyRenderData()
    {
        this.dirtyRenderData = false;
    }

    protected void ResetDirtyAssetData()
    {
        this.dirtyAssetData = false;
    }

    /// <summary>
    /// Register all asset data.
    /// </summary>
    protected virtual void Register()
    {
        // Texture is registered first, then material. RegisterMainTexture skips its work when the
        // texture is not dirty, while RegisterMainMaterial registers again on every call.
        this.RegisterMainTexture();
        this.RegisterMainMaterial();
    }

    /// <summary>
    /// Manage the main texture.
    /// </summary>
    protected virtual void RegisterMainTexture()
    {
        if (!this.DirtyTexture)
            return;

        // The id is reset to Invalid first; with a null MainTexture it stays that way.
        this.textureId = AgeAssetDataId.Invalid;

        if (!this.textureId.IsValid && this.MainTexture != null)
        {
            this.textureId = AgeRenderManager.AssetData.RegisterTexture(this.MainTexture, string.Empty);
        }

        // Only the texture flag is lowered here and render data is raised. The asset flag is left
        // for UpdateAssetData to clear.
        this.ResetDirtyTexture();
        this.DirtyRenderData = true;
    }

    /// <summary>
    /// Manage the main material.
    /// </summary>
    protected virtual void RegisterMainMaterial()
    {
        // There is no dirty check here. Each call resets the id and, if a material is set,
        // registers it again with a fresh AgeMaterialInfo.
        this.materialId = AgeAssetDataId.Invalid;

        if (this.MainMaterial != null)
        {
            this.materialId = AgeRenderManager.AssetData.RegisterMaterial(this.MainMaterial, new AgeMaterialInfo());
        }

        if (this.materialId.IsValid)
        {
            // DontCopyMaterial is read back from the info the asset data holds for this id. With
            // no material, it keeps its previous value.
            AgeMaterialInfo assetInfo = AgeRenderManager.AssetData.GetMaterialInfo(this.materialId);
            this.DontCopyMaterial = assetInfo.DontCopy;
        }

        this.ResetDirtyMaterial();
        this.DirtyRenderData = true;
    }

    protected virtual void UpdateAssetData()
    {
        // Material comes first, then texture, and each runs only if its own flag is up. The asset
        // flag is lowered afterwards even if neither ran.
        if (this.dirtyMaterial)
        {
            RegisterMainMaterial();
        }

        if (this.dirtyTexture)
        {
            RegisterMainTexture();
        }

        this.dirtyAssetData = false;
    }

    protected virtual void UpdateRenderData()
    {
        // An override that does not lower this flag leaves UpdateRenderData running on every
        // UpdateGUI.
        this.dirtyRenderData = false;
    }

    protected virtual void DrawGUI()
    {
    }

    protected virtual void OnDestroy()
    {
        // Destruction releases asset ids and resets state for this primitive and for its
        // same-screen children.
        this.CleanGUI(AgeCleanFlags.AllRecursive);
    }

    /// <summary>
    /// Decides whether an image swap needs a structure rebuild and keeps dynamic texture
    /// registration in step. Images found in the atlas's RectByTexture count as segmented; with no
    /// atlas, both images count as unsegmented.
    /// </summary>
    protected void CheckImageChange(Texture2D oldImage, Texture2D newImage)
    {
        bool isTextureSegmented = false;
        bool isNewTextureSegmented = false;

        AgeAtlas atlas = this.AgeTransform.AgeAtlas;
        if (atlas != null)
        {
            if (oldImage != null)
            {
                isTextureSegmented = atlas.RectByTexture.ContainsKey(oldImage);
            }

            if (newImage != null)
            {
                isNewTextureSegmented = atlas.RectByTexture.ContainsKey(newImage);
            }
        }

        // Check if the metadata should be recalculated, and thus do a structurie update.
        if (oldImage == null || newImage == null)
        {
            // Example: swapping one atlas image for another leaves the structure alone. Swapping
            // an atlas image for a loose one, or a swap where either image is null, sets
            // DirtyStructure.
            this.DirtyStructure = true;
        }
        else if (!isTextureSegmented || !isNewTextureSegmented)
        {
            // This also fires when the same non-atlas image is passed as both old and new.
            this.DirtyStructure = true;
        }


        // Resgister or Unregister the dynamic image.
        if (oldImage != newImage)
        {
            // Only images outside the atlas are registered as dynamic. Passing the same image
            // twice skips this whole block.
            if (oldImage != null && !isTextureSegmented)
            {
                AgeManager.Instance.UnregisterDynamicTexture(oldImage.name, true);
            }

            if (newImage != null && !isNewTextureSegmented)
            {
                AgeManager.Instance.RegisterDynamicTexture(newImage);
            }
        }
    }

    private void OnApplyColor(Color newColor)
    {
        // Going through the property means a color change also raises DirtyRenderData.
        this.TintColor = newColor;
    }
    #endregion

    #region Private Members
    private void CheckTransform()
    {
        // A missing child list is built by Init while playing if the transform is not yet
        // initialized, or rebuilt from the hierarchy in the editor. An initialized transform in
        // play mode is left as it is.
        if (this.AgeTransform.Children == null)
        {
            if (!this.AgeTransform.Initialized && Application.isPlaying)
            {
                this.AgeTransform.Init();
            }
            else if (!Application.isPlaying)
            {
                this.AgeTransform.RebuildInternalChildrenList();
            }
        }
    }

    private void CheckTransformChildren()
    {
        // A single null or destroyed child triggers one full rebuild of the list, and then the
        // scan stops.
        for (int i = 0; i < this.AgeTransform.Children.Count; ++i)
        {
            if (this.AgeTransform.Children[i] == null)
            {
                this.AgeTransform.RebuildInternalChildrenList();
                return;
            }
        }
    }
    #endregion

    #region Attributes
    protected AgeLayerIndex layerIndex;
    /// <summary>
    /// These ids come from the asset data registration calls and are released in CleanGUI.
    /// </summary>
    protected AgeAssetDataId textureId;
    protected AgeAssetDataId materialId;

    // Object Status.
    [NonSerialized]
    private bool initialized;

    // Position managment.
    [NonSerialized]
    private Vector3 lastGlobalPosition;
    /// <summary>
    /// Cached results of UpdatePositionAndSizeIfNeeded, not saved with the object.
    /// </summary>
    [NonSerialized]
    private Vector2 lastSize;

    /// <summary>
    /// Serialized under the name material, while still reading data saved under the name
    /// customMaterial.
    /// </summary>
    [SerializeField, FormerlySerializedAs("customMaterial")]
    private Material material;

    // Dirty managment.
    [NonSerialized]
    private bool dirtyStructure = true;
    /// <summary>
    /// All dirty flags start true and are not serialized, so each fresh or reloaded instance
    /// registers its assets and rebuilds its render data on its first UpdateGUI.
    /// </summary>
    [NonSerialized]
    private bool dirtyPosition = true;
    [NonSerialized]
    private bool dirtyTexture = true;
    [NonSerialized]
    private bool dirtyMaterial = true;
    [NonSerialized]
    private bool dirtyRenderData = true;
    [NonSerialized]
    private bool dirtyAssetData = true;

    // Components cache.
    private AgeTransform privateTransform;
    /// <summary>
    /// Filled in Awake and read only while playing.
    /// </summary>
    private AgeModifierSet privateModifierSet;

    /// <summary>
    /// Starts white. It is written through TintColor, so changes raise render data.
    /// </summary>
    [SerializeField]
    private Color tintColor = Color.white;
    #endregion
}
