/*
 * Draws a texture on a quad: setters flag texture or render data when a value changes, and
 * UpdateQuadInfo turns the flip flags and mapping mode into the quad's flip and UV settings after
 * the base fills in the rest.
 */
using UnityEngine;

/// <summary>
/// This primitive draws a Unity Texture.
/// Whethere the mesh is deformed from its actual resolution or rendered as is depends on the AgeTextureMappingMode.
/// </summary>
public class AgePrimitiveTexture : AgePrimitiveQuad
{
    [SerializeField]
    protected Texture texture;
    [SerializeField]
    private bool flipHorizontal;
    [SerializeField]
    private bool flipVertical;

    [SerializeField]
    private AgePrimitive.TextureMappingMode mappingMode;
    /// <summary>
    /// Texture coordinate rectangle passed with the mapping mode to SetUVModeFromMappingMode;
    /// defaults to the full 0 to 1 range.
    /// </summary>
    [SerializeField]
    private Rect explicitTextureCoords = Rect.MinMaxRect(0, 0, 1, 1);

    [AgeModifierTarget]
    public virtual Texture Texture
    {
        get
        {
            return texture;
        }
        set
        {
            if (texture != value)
            {
                texture = value;
                DirtyTexture = true;
            }
        }
    }

    [AgeModifierTarget]
    public AgePrimitive.TextureMappingMode MappingMode
    {
        get
        {
            return mappingMode;
        }
        set
        {
            if (mappingMode != value)
            {
                mappingMode = value;
                DirtyRenderData = true;
            }
        }
    }

    [AgeModifierTarget]
    public Rect ExplicitTextureCoords
    {
        get
        {
            return explicitTextureCoords;
        }
        set
        {
            // Unlike the other setters, this one flags render data on every assignment, even with
            // an equal rectangle.
            explicitTextureCoords = value;
            DirtyRenderData = true;
        }
    }

    [AgeModifierTarget]
    public bool FlipHorizontal
    {
        get
        {
            return flipHorizontal;
        }
        set
        {
            if (flipHorizontal != value)
            {
                flipHorizontal = value;
                DirtyRenderData = true;
            }
        }
    }

    [AgeModifierTarget]
    public bool FlipVertical
    {
        get
        {
            return flipVertical;
        }
        set
        {
            if (flipVertical != value)
            {
                flipVertical = value;
                DirtyRenderData = true;
            }
        }
    }

    public override Texture MainTexture
    {
        get
        {
            // Returns the field directly, so an override of Texture does not change what
            // MainTexture reports.
            return texture;
        }
    }

    protected override void UpdateQuadInfo()
    {
        // Base info is filled first so the flip and UV values set below are the ones kept.
        base.UpdateQuadInfo();

        // Flip bits are OR-ed together: both flags give Horizontal | Vertical, neither gives None.
        quadInfo.FlipMode = (AgeQuadInfo.QuadFlipMode)(
            (FlipHorizontal ? (int)AgeQuadInfo.QuadFlipMode.Horizontal : (int)AgeQuadInfo.QuadFlipMode.None) |
            (FlipVertical ? (int)AgeQuadInfo.QuadFlipMode.Vertical : (int)AgeQuadInfo.QuadFlipMode.None)
        );
        quadInfo.SetUVModeFromMappingMode(MappingMode, ExplicitTextureCoords);
    }
}
