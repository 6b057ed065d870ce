using UnityEngine;

/// <summary>
/// Base class for IAgeRenderTechnique implementations that partially implements the interface.
/// </summary>
/// <remarks>
/// Implements helpers.
/// </remarks>
public class AgeRenderTechnique : AgeComponent, IAgeRenderTechnique
{
    /// <summary>
    /// The wrappers around the shaders used by this technique.
    /// </summary>
    /// <remarks>
    /// Only one is typically used depending on the target device's capabilities.
    /// Usually, shaders are grouped by which graphic API version they are compiled for.
    /// Some shaders contain hardware generation specific variants.
    /// The actual shader variant used is determined at runtime using the collection's public interface.
    /// </remarks>
    public AgeShaderCollection[] ShaderCollections;

    /// <summary>
    /// Caches one technique-specific copy of an asset-data material. Original being non-null marks
    /// the slot as used; the copy is created lazily on the first GetCopy call.
    /// </summary>
    protected struct MaterialCopy
    {
        public Material Original;

        private bool dirtyProperties;
        private Material copy;

        public MaterialCopy(Material originalMaterial)
        {
            Original        = originalMaterial;
            copy            = null;
            dirtyProperties = false;
        }

        public bool DirtyProperties
        {
            get { return dirtyProperties; }
            // The setter can only raise the flag. Only GetCopy clears it, after re-syncing
            // properties, so assigning false here does nothing.
            set { if(value == true) dirtyProperties = true; }
        }

        public bool IsUsed
        {
            get { return Original != null; }
        }

        /// <summary>
        /// Returns null when Original is null. The first call creates the copy through
        /// AgeMaterialUtils. Later calls refresh properties from Original only while the dirty flag
        /// is set, so edits to Original go unseen until DirtyMaterialCacheProperties runs.
        /// </summary>
        public Material GetCopy(IAgeRenderTechnique technique)
        {
            if (Original != null)
            {
                if (copy == null)
                {
                    // create
                    copy = AgeMaterialUtils.GetMaterialVariant(technique, Original);
                }
                else if (dirtyProperties == true)
                {
                    copy.CopyPropertiesFromMaterial(Original);
                    dirtyProperties = false;
                }
            }

            return copy;
        }

        /// <summary>
        /// The copy reference is not set to null after destruction, so GetCopy skips recreation
        /// only if Unity's overloaded null test treats the destroyed object as null.
        /// </summary>
        public void DestroyCopy()
        {
            if (copy != null)
                Object.DestroyImmediate(copy);
        }

        /// <summary>
        /// Clearing Original marks the slot as unused, so the next GetMaterialCopy replaces it with
        /// a fresh MaterialCopy.
        /// </summary>
        public void Clean()
        {
            DestroyCopy();
            Original = null;
        }
    }

    /// <summary>
    /// structure holding the indices of GPUContext components processed by a technique
    /// </summary>
    public struct GPUContexts
    {
        /// <summary>
        /// Each uint packs two 16-bit context indices: the low half is the first name and the high
        /// half is the second. Setters mask to 16 bits, so 0x12345 is stored as 0x2345.
        /// </summary>
        public uint ClippingAndColorContextIndices;
        public uint MatrixAndDepthContextIndices;
        public uint RenderAreaAndPropertyContextIndices;
        public uint CompositionAndMaskContextIndicies;

        public uint ClippingContextIndex
        {
            get { return ClippingAndColorContextIndices & 0xFFFF; }
            // Keeps the high half intact. For example, setting 5 on 0x00070003 gives 0x00070005.
            set { ClippingAndColorContextIndices = (value & 0xFFFF) | (ClippingAndColorContextIndices & 0xFFFF0000); }
        }

        public uint ColorContextIndex
        {
            get { return (ClippingAndColorContextIndices >> 16) & 0xFFFF; }
            // Keeps the low half intact. For example, setting 5 on 0x00070003 gives 0x00050003.
            set { ClippingAndColorContextIndices = (ClippingAndColorContextIndices & 0xFFFF) | ((value & 0xFFFF) << 16); }
        }

        public uint MatrixContextIndex
        {
            get { return MatrixAndDepthContextIndices & 0xFFFF; }
            set { MatrixAndDepthContextIndices = (value & 0xFFFF) | (MatrixAndDepthContextIndices & 0xFFFF0000); }
        }

        public uint DepthContextIndex
        {
            get { return (MatrixAndDepthContextIndices >> 16) & 0xFFFF; }
            set { MatrixAndDepthContextIndices = (MatrixAndDepthContextIndices & 0xFFFF) | ((value & 0xFFFF) << 16); }
        }

        public uint RenderAreaContextIndex
        {
            get { return RenderAreaAndPropertyContextIndices & 0xFFFF; }
            set { RenderAreaAndPropertyContextIndices = (value & 0xFFFF) | (RenderAreaAndPropertyContextIndices & 0xFFFF0000); }
        }

        public uint PropertyContextIndex
        {
            get { return (RenderAreaAndPropertyContextIndices >> 16) & 0xFFFF; }
            set { RenderAreaAndPropertyContextIndices = (RenderAreaAndPropertyContextIndices & 0xFFFF) | ((value & 0xFFFF) << 16); }
        }

        public uint CompositionContextIndex
        {
            get { return CompositionAndMaskContextIndicies & 0xFFFF; }
            set { CompositionAndMaskContextIndicies = (value & 0xFFFF) | (CompositionAndMaskContextIndicies & 0xFFFF0000); }
        }

        public uint MaskContextIndex
        {
            get { return (CompositionAndMaskContextIndicies >> 16) & 0xFFFF; }
            set { CompositionAndMaskContextIndicies = (CompositionAndMaskContextIndicies & 0xFFFF) | ((value & 0xFFFF) << 16); }
        }

        /// <summary>
        /// All eight indices start at zero.
        /// </summary>
        public static GPUContexts DefaultValue()
        {
            GPUContexts ctxts;

            ctxts.ClippingAndColorContextIndices = 0;
            ctxts.MatrixAndDepthContextIndices = 0;
            ctxts.RenderAreaAndPropertyContextIndices = 0;
            ctxts.CompositionAndMaskContextIndicies = 0;

            return ctxts;
        }
    }

    /// <summary>
    /// UVs are stored as (x, y) min and (z, w) extent. OutUV covers the whole quad; InUV is the
    /// stretchable center, and it equals OutUV in every mode except StretchBorder.
    /// </summary>
    public struct RenderQuadInfo
    {
        public Vector3 Position;
        public Vector3 Size;
        public Vector4 OutUV;
        public Vector4 InUV;
        public Vector4 BorderInset;
    }

    [System.NonSerialized]
    private AgeAssetDataId  debugMaterialId     = AgeAssetDataId.Invalid;
    [System.NonSerialized]
    private AgeAssetDataId  defaultMaterialId   = AgeAssetDataId.Invalid;

    // Transient Objects (not saved, not handled in Inspector)
    [System.NonSerialized]
    private Material    debugMaterial;              // required at editor runtime, do not store in inspector
    [System.NonSerialized]
    private Material    defaultMaterial;            // required at editor runtime, do not store in inspector

    private AgeTechniqueDebug debug;
    protected AgeRenderTechnique.MaterialCopy[] materialCopyCache;

    #region Properties

    /// <summary>
    /// Subclasses override this to choose where in the camera cycle they render.
    /// </summary>
    public virtual AgeRenderHook RenderHook { get { return AgeRenderHook.OnCameraPostRender; } }

    public AgeTechniqueDebug Debug
    {
        get
        {
            // Created lazily so that AgeRenderManager.Parameters is read only on first access.
            if (debug == null)
                debug = new AgeTechniqueDebug(AgeRenderManager.Parameters.LogsSize);

            return debug;
        }
    }

    public Material DefaultMaterial
    {
        get
        {
            // Recreated whenever Unity reports the material as null, for example after Clear or
            // after the object is destroyed.
            if (defaultMaterial == null)
            {
                Shader s = Shader.Find(AgeRenderingUtils.StandardShaderName);
                defaultMaterial = new Material(s);
            }

            return defaultMaterial;
        }
    }

    public Material DebugMaterial
    {
        get
        {
            if (debugMaterial == null)
            {
                // Built from DefaultMaterial plus the debug keyword, so it always shares the
                // default shader.
                debugMaterial = new Material(DefaultMaterial);
                debugMaterial.EnableKeyword(AgeRenderingUtils.DebugShaderKeyword);
            }
            return debugMaterial;
        }
    }

    public AgeAssetDataId DefaultMaterialId
    {
        get
        {
            // The id is registered again whenever asset data has lost it, for example after a
            // release. When AssetData is null, the stored id is returned unchanged and may be
            // Invalid.
            if (AgeRenderManager.AssetData != null && AgeRenderManager.AssetData.IsValidMaterial(defaultMaterialId) == false)
            {
                defaultMaterialId = AgeRenderManager.AssetData.RegisterMaterial(DefaultMaterial, default(AgeMaterialInfo));
                Age.Assert(defaultMaterialId.IsValid);
            }

            return defaultMaterialId;
        }
    }

    public AgeAssetDataId DebugMaterialId
    {
        get
        {
            if (AgeRenderManager.AssetData != null && AgeRenderManager.AssetData.IsValidMaterial(debugMaterialId) == false)
            {
                debugMaterialId = AgeRenderManager.AssetData.RegisterMaterial(DebugMaterial, default(AgeMaterialInfo));
                Age.Assert(debugMaterialId.IsValid);
            }

            return debugMaterialId;
        }
    }

    public virtual string ShaderVariantName { get { return "no_technique"; } }

    #endregion

    #region static Methods

    // x = RenderingMode, y = CompositionIndex
    public static Vector4 CompositionDataVectorFromQuadInfo(AgeQuadInfo quadInfo)
    {
        // The w component is left at zero by the three-argument constructor.
        return new Vector4(quadInfo.RenderingMode, quadInfo.CompositionIndex, 0f);
    }

    public static Vector4 CompositionDataVectorFromMeshInfo(AgeMeshInfo meshInfo)
    {
        return new Vector4((float)meshInfo.RenderingMode, 0f, 0f);
    }

    /// <summary>
    /// Get uv coordinates in unity space from xf coordinates
    /// uv coordinates in Uni space are used by the shader 
    /// xf space:      +y is going from top to bottom
    //        0,0---1,0 
    //      0|---------|
    //      .|---------|
    //      .|---------|
    //      .|---------|
    //      1|---------|
    //      1,0---1,0 
    //  uni space: +y is going from bottom to upper
    //       0,1---1,1 
    //      1|---------|
    //      .|---------|
    //      .|---------|1
    //      .|---------|
    //      0|---------|
    //      1,0---1,0 
    /// </summary>
    public static void QuadInfoToRenderQuadInfo(AgeQuadInfo quadInfo, AgeTextureInfo textureInfo, ref AgeRenderTechnique.RenderQuadInfo renderQuadInfo)
    {
        // Position and size are in pixels. The UV vectors are min (x, y) and size (z, w) in
        // normalized texture space. textureInfo.Size holds the pixel size in x/y and, as used
        // below, the full-texture divisor in z/w.
        Vector3 position        = quadInfo.Position;
        Vector3 size            = quadInfo.Size;
        Vector4 textureUV       = textureInfo.Uv;
        Vector4 textureSize     = textureInfo.Size;
        Vector4 inUV            = textureUV;  // outside by default, "x, y" min (bottom left), "z, w" size ratio
        Vector4 outUV           = textureUV;  // inside by default

        // UV computation
        // --------------

        // UV In Xf Coordinates
        switch (quadInfo.UVMode)
        {
            case AgeQuadInfo.QuadUVMode.NoStretch:
                // center & clamp
                Vector2 clampedSize  = new Vector2(Mathf.Min(size.x, textureSize.x), Mathf.Min(size.y, textureSize.y));
                // Half the overflow, truncated to whole pixels. For a 101-wide quad and a 40-wide
                // texture this gives (101-40)*0.5 = 30.5, truncated to 30, so the image is
                // centered at +30.
                int diffSizeX = (int)((size.x - clampedSize.x) * 0.5f);
                int diffSizeY = (int)((size.y - clampedSize.y) * 0.5f);
                position.x += diffSizeX;
                position.y += diffSizeY;
                // if replicated stretch none, we need to use the size which doesn't change the tiling size of the texture
                if (AgeOptions.ReplicatedStretchNoneSizeError)
                {
                    // Keeps the size symmetrical around the shifted position instead of clamping
                    // it. With the example above this gives 101-60 = 41, not 40.
                    size.x -= 2 * diffSizeX;
                    size.y -= 2 * diffSizeY;
                }
                else
                {
                    size = clampedSize;
                }

                break;

            case AgeQuadInfo.QuadUVMode.StretchRatio:
                // compare ratios and either crop left/right, or crop top/bottom
                float quadRatio = 1f;
                // A zero height falls back to a ratio of 1, which avoids dividing by zero.
                if (size.y != 0f)
                    quadRatio = size.x / size.y;

                float textureRatio = 1f;
                if (textureSize.y != 0f)
                    textureRatio = textureSize.x / textureSize.y;
            
                // The quad is wider than the texture, so a vertical slice is cut from the UVs. For
                // a quad ratio of 2, a texture ratio of 1 and w = 1: diff = 0.5*(1-0.5) = 0.25,
                // giving y += 0.25 and w = 0.5.
                if (quadRatio > textureRatio)
                {
                    // crop top/bottom
                    float diff = 0.5f * textureUV.w * (1f - (textureRatio / quadRatio));
                    textureUV.y += diff;
                    textureUV.w -= 2 * diff;
                }
                else
                {
                    // crop left/right
                    float diff = 0.5f * textureUV.z * (1f - (quadRatio / textureRatio));
                    textureUV.x += diff;
                    textureUV.z -= 2 * diff;
                }
                break;

            case AgeQuadInfo.QuadUVMode.StretchBorder:
                // keep border size constant on screen, stretch the texture's center in/out
                Vector4 border      = quadInfo.Border;          // in pixels

                // Borders are x = left, y = top, z = right, w = bottom. In UV space, y grows
                // upward from the bottom, so the bottom border (w) offsets the min y. For example,
                // a 10px left border on a 100px texture with z = 1 gives inUV.x = x + 0.1.
                inUV.x = outUV.x + outUV.z * border.x / textureSize.z;    // (border.x / textureSize.z)
                inUV.y = outUV.y + outUV.w * border.w / textureSize.w;    // (border.w / textureSize.w)
                // The center width is what remains after both side borders. For 10px and 20px on
                // 100px: z * (1 - 0.3) = 0.7z.
                inUV.z = outUV.z * (1f - (border.x + border.z) / textureSize.z);
                inUV.w = outUV.w * (1f - (border.y + border.w) / textureSize.w);
                break;

            case AgeQuadInfo.QuadUVMode.StretchBidirectional:
                // UV remains the same as the texture, and the whole texture will be mapped. No post processing.
                break;

            case AgeQuadInfo.QuadUVMode.MappingScreenPosition:
                // texture is mapped to the screen's coordinate -- No post processing.
                textureUV.x = position.x / Screen.width;
                textureUV.y = position.y / Screen.height;
                textureUV.z = size.x / Screen.width;
                textureUV.w = size.y / Screen.height;
                break;

            case AgeQuadInfo.QuadUVMode.MappingExplicitUV:
                textureUV = quadInfo.UV;
                break;

            case AgeQuadInfo.QuadUVMode.Glyph:
                textureUV = quadInfo.UV;
                // Glyph rectangles arrive in pixels and are normalized by the texture's z/w size.
                textureUV.x /= textureSize.z;
                textureUV.y /= textureSize.w;
                textureUV.z /= textureSize.z;
                textureUV.w /= textureSize.w;
                break;

            default:
                // An unknown mode is logged and falls through with the untouched texture UV, so
                // the quad still renders.
                Age.LogError("Unsupported Quad Mode");
                break;
        }

        Vector4 borderInset = Vector4.zero;

        // StretchBorder ignores FlipMode. Instead it passes its pixel borders to the shader as
        // BorderInset.
        if (quadInfo.UVMode != AgeQuadInfo.QuadUVMode.StretchBorder)
        {
            // Apply flip mode when applicable
            textureUV = AgeRenderTechnique.FlipUV(textureUV, quadInfo.FlipMode);
            outUV = textureUV;
            inUV = textureUV;
        }
        else
        {
            borderInset = quadInfo.Border;
        }

        renderQuadInfo.Position     = position;
        renderQuadInfo.Size         = size;
        renderQuadInfo.InUV         = inUV;
        renderQuadInfo.OutUV        = outUV;
        renderQuadInfo.BorderInset  = borderInset;
    }

    /// <summary>
    /// Same algorithm as QuadInfoToRenderQuadInfo, but it reads from batched QuadData, where
    /// BorderOrUV holds either the border or the explicit or glyph UV depending on UVMode. The two
    /// must change together.
    /// </summary>
    public static void QuadInfoToRenderQuadInfo_Batch(ref AgeSM4RenderTechnique.QuadData quadData, ref AgeRenderTechnique.RenderQuadInfo renderQuadInfo)
    {
        Vector3 position        = quadData.Position;
        Vector3 size            = quadData.Size;
        Vector4 textureUV       = quadData.TextureUV;
        Vector4 textureSize     = quadData.TextureSize;
        Vector4 inUV            = textureUV;  // outside by default, "x, y" min (bottom left), "z, w" size ratio
        Vector4 outUV           = textureUV;  // inside by default

        // UV computation
        // --------------

        // UV In Xf Coordinates
        switch (quadData.UVMode)
        {
            case AgeQuadInfo.QuadUVMode.NoStretch:
                // center & clamp
                Vector2 clampedSize = new Vector2(Mathf.Min(size.x, textureSize.x), Mathf.Min(size.y, textureSize.y));
                int diffSizeX = (int)((size.x - clampedSize.x) * 0.5f);
                int diffSizeY = (int)((size.y - clampedSize.y) * 0.5f);
                position.x += diffSizeX;
                position.y += diffSizeY;


                // if replicated stretch none, we need to use the size which doesn't change the tiling size of the texture
                if (AgeOptions.ReplicatedStretchNoneSizeError)
                {
                    size.x -= 2 * diffSizeX;
                    size.y -= 2 * diffSizeY;
                }
                else
                {
                    size = clampedSize;
                }

                break;

            case AgeQuadInfo.QuadUVMode.StretchRatio:
                // compare ratios and either crop left/right, or crop top/bottom
                float quadRatio = 1f;
                if (size.y != 0f)
                    quadRatio = size.x / size.y;

                float textureRatio = 1f;
                if (textureSize.y != 0f)
                    textureRatio = textureSize.x / textureSize.y;

                if (quadRatio > textureRatio)
                {
                    // crop top/bottom
                    float diff = 0.5f * textureUV.w * (1f - (textureRatio / quadRatio));
                    textureUV.y += diff;
                    textureUV.w -= 2 * diff;
                }
                else
                {
                    // crop left/right
                    float diff = 0.5f * textureUV.z * (1f - (quadRatio / textureRatio));
                    textureUV.x += diff;
                    textureUV.z -= 2 * diff;
                }
                break;

            case AgeQuadInfo.QuadUVMode.StretchBorder:
                // keep border size constant on screen, stretch the texture's center in/out
                Vector4 border = quadData.BorderOrUV;          // in pixels

                inUV.x = outUV.x + outUV.z * border.x / textureSize.z;    // (border.x / textureSize.z)
                inUV.y = outUV.y + outUV.w * border.w / textureSize.w;    // (border.w / textureSize.w)
                inUV.z = outUV.z * (1f - (border.x + border.z) / textureSize.z);
                inUV.w = outUV.w * (1f - (border.y + border.w) / textureSize.w);
                break;

            case AgeQuadInfo.QuadUVMode.StretchBidirectional:
                // UV remains the same as the texture, and the whole texture will be mapped. No post processing.
                break;

            case AgeQuadInfo.QuadUVMode.MappingScreenPosition:
                // texture is mapped to the screen's coordinate -- No post processing.
                textureUV.x = position.x / Screen.width;
                textureUV.y = position.y / Screen.height;
                textureUV.z = size.x / Screen.width;
                textureUV.w = size.y / Screen.height;
                break;

            case AgeQuadInfo.QuadUVMode.MappingExplicitUV:
                textureUV = quadData.BorderOrUV;
                break;

            case AgeQuadInfo.QuadUVMode.Glyph:
                textureUV = quadData.BorderOrUV;
                textureUV.x /= textureSize.z;
                textureUV.y /= textureSize.w;
                textureUV.z /= textureSize.z;
                textureUV.w /= textureSize.w;
                break;

            default:
                Age.LogError("Unsupported Quad Mode");
                break;
        }

        Vector4 borderInset = Vector4.zero;

        if (quadData.UVMode != AgeQuadInfo.QuadUVMode.StretchBorder)
        {
            // Apply flip mode when applicable
            textureUV = AgeRenderTechnique.FlipUV(textureUV, quadData.FlipMode);
            outUV = textureUV;
            inUV = textureUV;
        }
        else
        {
            borderInset = quadData.BorderOrUV;
        }

        renderQuadInfo.Position = position;
        renderQuadInfo.Size = size;
        renderQuadInfo.InUV = inUV;
        renderQuadInfo.OutUV = outUV;
        renderQuadInfo.BorderInset = borderInset;
    }

    /// <summary>
    /// This variant is the same as QuadInfoToRenderQuadInfo except that it takes the option flag
    /// and inverse screen size as parameters, so callers can read them once per batch. It uses
    /// multiply-by-inverse instead of division, and leaves Size.z of the output untouched.
    /// </summary>
    public static void QuadInfoToRenderQuadInfo_Opti(ref AgeQuadInfo quadInfo, ref AgeTextureInfo textureInfo, ref AgeRenderTechnique.RenderQuadInfo renderQuadInfo, bool replicatedStretchNoneSizeError, float screenWidthInv, float screenHeightInv)
    {
        Vector3 position    = quadInfo.Position;
        Vector2 size        = quadInfo.Size;
        Vector4 textureUV   = textureInfo.Uv;
        Vector4 textureSize = textureInfo.Size;
        Vector4 inUV        = textureUV;  // outside by default, "x, y" min (bottom left), "z, w" size ratio
        Vector4 outUV       = textureUV;  // inside by default

        // UV computation
        // --------------

        // UV In Xf Coordinates
        switch (quadInfo.UVMode)
        {
            case AgeQuadInfo.QuadUVMode.NoStretch:
                // center & clamp
                Vector2 clampedSize     = new Vector2((size.x < textureSize.x) ? size.x : textureSize.x, (size.y < textureSize.y) ? size.y : textureSize.y);
                int diffSizeX           = (int)((size.x - clampedSize.x) * 0.5f);
                int diffSizeY           = (int)((size.y - clampedSize.y) * 0.5f);
                position.x              += diffSizeX;
                position.y              += diffSizeY;

                // if replicated stretch none, we need to use the size which doesn't change the tiling size of the texture
                if (replicatedStretchNoneSizeError)
                {
                    size.x -= 2 * diffSizeX;
                    size.y -= 2 * diffSizeY;
                }
                else
                {
                    size    = clampedSize;
                }

                break;

            case AgeQuadInfo.QuadUVMode.StretchRatio:
                // compare ratios and either crop left/right, or crop top/bottom
                float quadRatio         = 1f;
                if(size.y != 0f) 
                    quadRatio           = size.x / size.y;

                float textureRatio      = 1f;
                if(textureSize.y != 0f)
                    textureRatio        = textureSize.x / textureSize.y;

                if(quadRatio > textureRatio)
                {
                    // crop top/bottom
                    float diff          = 0.5f * textureUV.w *(1f - (textureRatio / quadRatio) );
                    textureUV.y         +=       diff;
                    textureUV.w         -= 2 *   diff;
                }
                else
                {
                    // crop left/right
                    float diff          = 0.5f * textureUV.z *( 1f - (quadRatio / textureRatio) );
                    textureUV.x         +=        diff;
                    textureUV.z         -= 2 *    diff;
                }
                break;

            case AgeQuadInfo.QuadUVMode.StretchBorder:
                // keep border size constant on screen, stretch the texture's center in/out
                Vector4 border          = quadInfo.InternalBorderOrUV;          // in pixels
                // When textureSize.z or w is zero, this produces infinity and not an error.
                float texSizeZInv       = 1f / textureSize.z;
                float texSizeWInv       = 1f / textureSize.w;
                inUV.x                  =  outUV.x + outUV.z * border.x * texSizeZInv;    // (border.x / textureSize.z)
                inUV.y                  =  outUV.y + outUV.w * border.w * texSizeWInv;    // (border.w / textureSize.w)
                inUV.z                  =  outUV.z * (1f - (border.x + border.z) * texSizeZInv);
                inUV.w                  =  outUV.w * (1f - (border.y + border.w) * texSizeWInv);
                break;

            case AgeQuadInfo.QuadUVMode.StretchBidirectional:
                // UV remains the same as the texture, and the whole texture will be mapped. No post processing.
                break;

            case AgeQuadInfo.QuadUVMode.MappingScreenPosition:
                // texture is mapped to the screen's coordinate -- No post processing.
                textureUV.x             = position.x  * screenWidthInv;
                textureUV.y             = position.y  * screenHeightInv;
                textureUV.z             = size.x      * screenWidthInv;
                textureUV.w             = size.y      * screenHeightInv;

                break;

            case AgeQuadInfo.QuadUVMode.MappingExplicitUV:
                textureUV               = quadInfo.InternalBorderOrUV;

                break;

            case AgeQuadInfo.QuadUVMode.Glyph:
                textureUV               = quadInfo.InternalBorderOrUV;
                textureUV.x             /= textureSize.z;
                textureUV.y             /= textureSize.w;
                textureUV.z             /= textureSize.z;
                textureUV.w             /= textureSize.w;

                break;

            default:
                Age.LogError("Unsupported Quad Mode");
                break;
        }


        Vector4 borderInset     = Vector4.zero;

        if (quadInfo.UVMode != AgeQuadInfo.QuadUVMode.StretchBorder)
        {
            // Apply flip mode when applicable
            float a             = (quadInfo.FlipMode & AgeQuadInfo.QuadFlipMode.FlipHorizontal) == AgeQuadInfo.QuadFlipMode.FlipHorizontal ? 1.0f : 0.0f;
            float b             = (quadInfo.FlipMode & AgeQuadInfo.QuadFlipMode.FlipVertical) == AgeQuadInfo.QuadFlipMode.FlipVertical ? 1.0f : 0.0f;

            // FlipUV inlined: flipping moves the min to the far edge and negates the extent. For
            // example, x = 0.2, z = 0.5 flipped becomes x = 0.7, z = -0.5.
            textureUV           = new Vector4(textureUV.x + a * textureUV.z, textureUV.y + b * textureUV.w, (-2.0f * a + 1.0f) * textureUV.z, (-2.0f * b + 1.0f) * textureUV.w);
            outUV               = textureUV;
            inUV                = textureUV;
        }
        else
        {
            borderInset         = quadInfo.InternalBorderOrUV;
        }

        renderQuadInfo.Position         = position;
        renderQuadInfo.Size.x           = size.x;
        renderQuadInfo.Size.y           = size.y;
        renderQuadInfo.InUV             = inUV;
        renderQuadInfo.OutUV            = outUV;
        renderQuadInfo.BorderInset      = borderInset;
    }

    /// <summary>
    /// Batched counterpart of QuadInfoToRenderQuadInfo_Opti. Keep all four converters in step.
    /// </summary>
    public static void QuadInfoToRenderQuadInfo_BatchOpti(ref AgeSM4RenderTechnique.QuadData quadData, ref AgeRenderTechnique.RenderQuadInfo renderQuadInfo, bool replicatedStretchNoneSizeError, float screenWidthInv, float screenHeightInv)
    {
        Vector3 position = quadData.Position;
        Vector2 size = quadData.Size;
        Vector4 textureUV = quadData.TextureUV;
        Vector4 textureSize = quadData.TextureSize;
        Vector4 inUV = textureUV;  // outside by default, "x, y" min (bottom left), "z, w" size ratio
        Vector4 outUV = textureUV;  // inside by default

        // UV computation
        // --------------

        // UV In Xf Coordinates
        switch (quadData.UVMode)
        {
            case AgeQuadInfo.QuadUVMode.NoStretch:
                // center & clamp
                Vector2 clampedSize = new Vector2((size.x < textureSize.x) ? size.x : textureSize.x, (size.y < textureSize.y) ? size.y : textureSize.y);
                int diffSizeX = (int)((size.x - clampedSize.x) * 0.5f);
                int diffSizeY = (int)((size.y - clampedSize.y) * 0.5f);
                position.x += diffSizeX;
                position.y += diffSizeY;

                // if replicated stretch none, we need to use the size which doesn't change the tiling size of the texture
                if (replicatedStretchNoneSizeError)
                {
                    size.x -= 2 * diffSizeX;
                    size.y -= 2 * diffSizeY;
                }
                else
                {
                    size = clampedSize;
                }

                break;

            case AgeQuadInfo.QuadUVMode.StretchRatio:
                // compare ratios and either crop left/right, or crop top/bottom
                float quadRatio = 1f;
                if (size.y != 0f)
                    quadRatio = size.x / size.y;

                float textureRatio = 1f;
                if (textureSize.y != 0f)
                    textureRatio = textureSize.x / textureSize.y;

                if (quadRatio > textureRatio)
                {
                    // crop top/bottom
                    float diff = 0.5f * textureUV.w * (1f - (textureRatio / quadRatio));
                    textureUV.y += diff;
                    textureUV.w -= 2 * diff;
                }
                else
                {
                    // crop left/right
                    float diff = 0.5f * textureUV.z * (1f - (quadRatio / textureRatio));
                    textureUV.x += diff;
                    textureUV.z -= 2 * diff;
                }
                break;

            case AgeQuadInfo.QuadUVMode.StretchBorder:
                // keep border size constant on screen, stretch the texture's center in/out
                Vector4 border = quadData.BorderOrUV;          // in pixels
                float texSizeZInv = 1f / textureSize.z;
                float texSizeWInv = 1f / textureSize.w;
                inUV.x = outUV.x + outUV.z * border.x * texSizeZInv;    // (border.x / textureSize.z)
                inUV.y = outUV.y + outUV.w * border.w * texSizeWInv;    // (border.w / textureSize.w)
                inUV.z = outUV.z * (1f - (border.x + border.z) * texSizeZInv);
                inUV.w = outUV.w * (1f - (border.y + border.w) * texSizeWInv);
                break;

            case AgeQuadInfo.QuadUVMode.StretchBidirectional:
                // UV remains the same as the texture, and the whole texture will be mapped. No post processing.
                break;

            case AgeQuadInfo.QuadUVMode.MappingScreenPosition:
                // texture is mapped to the screen's coordinate -- No post processing.
                textureUV.x = position.x * screenWidthInv;
                textureUV.y = position.y * screenHeightInv;
                textureUV.z = size.x * screenWidthInv;
                textureUV.w = size.y * screenHeightInv;

                break;

            case AgeQuadInfo.QuadUVMode.MappingExplicitUV:
                textureUV = quadData.BorderOrUV;

                break;

            case AgeQuadInfo.QuadUVMode.Glyph:
                textureUV = quadData.BorderOrUV;
                textureUV.x /= textureSize.z;
                textureUV.y /= textureSize.w;
                textureUV.z /= textureSize.z;
                textureUV.w /= textureSize.w;

                break;

            default:
                Age.LogError("Unsupported Quad Mode");
                break;
        }


        Vector4 borderInset = Vector4.zero;

        if (quadData.UVMode != AgeQuadInfo.QuadUVMode.StretchBorder)
        {
            // Apply flip mode when applicable
            float a = (quadData.FlipMode & AgeQuadInfo.QuadFlipMode.FlipHorizontal) == AgeQuadInfo.QuadFlipMode.FlipHorizontal ? 1.0f : 0.0f;
            float b = (quadData.FlipMode & AgeQuadInfo.QuadFlipMode.FlipVertical) == AgeQuadInfo.QuadFlipMode.FlipVertical ? 1.0f : 0.0f;

            textureUV = new Vector4(textureUV.x + a * textureUV.z, textureUV.y + b * textureUV.w, (-2.0f * a + 1.0f) * textureUV.z, (-2.0f * b + 1.0f) * textureUV.w);
            outUV = textureUV;
            inUV = textureUV;
        }
        else
        {
            borderInset = quadData.BorderOrUV;
        }

        renderQuadInfo.Position = position;
        renderQuadInfo.Size.x = size.x;
        renderQuadInfo.Size.y = size.y;
        renderQuadInfo.InUV = inUV;
        renderQuadInfo.OutUV = outUV;
        renderQuadInfo.BorderInset = borderInset;
    }

    /// <summary>
    /// Mirrors a rectangle by starting at its opposite edge with a negative extent, so the
    /// interpolated UVs run backwards. Both flags may apply at once.
    /// </summary>
    public static Vector4 FlipUV(Vector4 uv, AgeQuadInfo.QuadFlipMode flags)
    {
        float flipH = (flags & AgeQuadInfo.QuadFlipMode.FlipHorizontal) == AgeQuadInfo.QuadFlipMode.FlipHorizontal ? 1.0f : 0.0f;
        float flipV = (flags & AgeQuadInfo.QuadFlipMode.FlipVertical) == AgeQuadInfo.QuadFlipMode.FlipVertical ? 1.0f : 0.0f;

        return new Vector4(
                uv.x + flipH * uv.z,
                uv.y + flipV * uv.w,
                (-2.0f * flipH + 1.0f) * uv.z,
                (-2.0f * flipV + 1.0f) * uv.w);
    }

    #endregion Static Methods

    #region IAgeRenderTechnique

    public virtual void Init() { }
    /// <summary>
    /// Materials are dropped before their ids are released. The next DefaultMaterialId access then
    /// creates and registers a new material.
    /// </summary>
    public virtual void Clear()
    {
        // Clear all cached materials
        ClearMaterialCache();

        // Destroy the debug material
        defaultMaterial = null;
        debugMaterial = null;

        // Unregister all assets
        if (AgeRenderManager.AssetData != null)
        {
            // ReleaseMaterial takes the ids by ref, so the fields are left as whatever the asset
            // data writes back into them.
            AgeRenderManager.AssetData.ReleaseMaterial(ref defaultMaterialId);
            AgeRenderManager.AssetData.ReleaseMaterial(ref debugMaterialId);
        }
        else
        {
            defaultMaterialId   = AgeAssetDataId.Invalid;
            debugMaterialId     = AgeAssetDataId.Invalid;
        }
    }

    public virtual void OnDestroy()
    {
        Clear();
    }

    public virtual void Render(AgeCommandBuffer commandBuffer) { }

    /// <summary>
    /// Requires AgeRenderManager.AssetData to be non-null. An invalid id is replaced with
    /// DefaultMaterialId, and the caller's id is rewritten through the ref.
    /// </summary>
    public virtual Material GetMaterialCopy(ref AgeAssetDataId materialId)
    {
        // A non-destructible version of the material will always be returned
        // No need for cleanup: These are only destructib copies if needed.
        AgeAssetData assetData = AgeRenderManager.AssetData;

        if (assetData.IsValidMaterial(materialId) == false)
        {
            materialId = DefaultMaterialId;
        }

        Age.Assert(assetData.IsValidMaterial(materialId));

        Material originalMaterial   = assetData.GetMaterial(materialId);

        // original material's copy is required if any properties has been altered.
        if (assetData.GetMaterialInfo(materialId).DontCopy == true)
            return originalMaterial;

        if (materialCopyCache == null)
        {
            materialCopyCache = new AgeRenderTechnique.MaterialCopy[AgeRenderManager.AssetData.MaterialCapacity];
        }

        // The cache grows to match asset-data capacity and keeps existing entries. It never
        // shrinks.
        if (materialCopyCache.Length < AgeRenderManager.AssetData.MaterialCapacity)
        {
            AgeRenderTechnique.MaterialCopy[] newMaterialCopies = new AgeRenderTechnique.MaterialCopy[AgeRenderManager.AssetData.MaterialCapacity];
            System.Array.Copy(materialCopyCache, newMaterialCopies, materialCopyCache.Length);
            materialCopyCache = newMaterialCopies;
        }

        Age.Assert(materialId.Index >= 0 && materialId.Index < materialCopyCache.Length);

        // The slot is rebuilt if it is empty or if the id now maps to a different material. The
        // old copy is not destroyed here.
        if (materialCopyCache[materialId.Index].IsUsed == false || materialCopyCache[materialId.Index].Original != originalMaterial)
        {
            materialCopyCache[materialId.Index] = new AgeRenderTechnique.MaterialCopy(originalMaterial);
        }

        return materialCopyCache[materialId.Index].GetCopy(this);
    }

    /// <summary>
    /// By Forcing this test, all DesctructibleMaterialCopy will sync their property value from their origin.
    /// Material property can then be dirtied, & sync the copies (Shared op min/max/bias/... shared)
    /// </summary>
    public void DirtyMaterialCacheProperties()
    {
        if (materialCopyCache == null)
        {
            // Sized from Parameters.MaterialCacheSize here, but from AssetData.MaterialCapacity in
            // GetMaterialCopy. The resize there handles any mismatch when the first is smaller.
            materialCopyCache = new AgeRenderTechnique.MaterialCopy[AgeRenderManager.Parameters.MaterialCacheSize];
        }

        for (int i = 0; i < materialCopyCache.Length; i++)
        {
            // Empty slots also get the flag. It only takes effect once their copy exists.
            materialCopyCache[i].DirtyProperties = true;
        }
    }

    public void ClearMaterialCache()
    {
        if (materialCopyCache != null)
        {
            for (int i = 0; i < materialCopyCache.Length; ++i)
            {
                materialCopyCache[i].Clean();
            }
        }
    }

    #endregion IAgeRenderTechnique

    public override void CheckInternalState(bool recoverIFP = true)
    {
        base.CheckInternalState(recoverIFP);
        
        if (AgeRenderManager.Instance.CurrentTechnique == this && AgeRenderManager.AssetData != null)
        {
            // not checking default material id init value -- set on first get request
            Material defaultMat = AgeRenderManager.AssetData.GetMaterial(DefaultMaterialId);
            if (defaultMat != DefaultMaterial)
            {
                if(recoverIFP == true)
                    defaultMaterialId = AgeRenderManager.AssetData.RegisterMaterial(DefaultMaterial, default(AgeMaterialInfo));
                else
                    Age.LogError("Invalid Internal State: Default Material Id is match the actual DefaultMaterial");
            }
            if (materialCopyCache != null)
            {
                AgeDebug.Assert(materialCopyCache.Length == AgeRenderManager.AssetData.MaterialCapacity, this, "Material copy cache has invalid size");

                AgeAssetDataId copyID;
                bool clearMaterialCache = false;
                for (int i = 0; i < materialCopyCache.Length; ++i)
                {
                    copyID = new AgeAssetDataId(AgeAssetData.AssetDataType.Material, i);

                    // no need to check the content of non-used copies
                    if (materialCopyCache[i].IsUsed == true)
                    {
                        if (recoverIFP == true)
                        {
                            // Recovery clears the whole cache as soon as one used slot fails this
                            // test, rather than fixing entries one at a time.
                            bool unexpectedDesynchronization = AgeRenderManager.AssetData.IsValidMaterial(copyID) == false || (materialCopyCache[i].Original != AgeRenderManager.AssetData.GetMaterial(copyID));
                            if (unexpectedDesynchronization)
                            {
                                clearMaterialCache = true;
                                break;
                            }
                        }
                        else
                        {
                            if (materialCopyCache[i].Original != AgeRenderManager.AssetData.GetMaterial(copyID))
                                Age.LogError("RenderTechnique's Material Copy cache content doesn't match the content AssetData material cache at index {0}", i);
                        }                       
                    }

                }

                // Runs after the loop, once a used slot has failed the check.
                if( clearMaterialCache )
                    ClearMaterialCache();

            }
        }
    }
}
