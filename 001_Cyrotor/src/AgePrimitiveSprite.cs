/*
 * Holds a sprite and flip settings for drawing and turns each actual change into dirty flags:
 * flips mark render data, while a new sprite marks asset data and, depending on old and new
 * sprite, structure.
 */
using UnityEngine;

/// <summary>
/// This primitive draws a Unity Sprite (the id from a generated atlas).
/// Whethere the mesh is deformed from its actual resolution or rendered as is depends on the AgeSpriteStretchMode.
/// </summary>
[ExecuteInEditMode]
public class AgePrimitiveSprite : AgePrimitive
{
    [SerializeField]
    private bool flipHorizontal;
    [SerializeField]
    private bool flipVertical;
    [SerializeField]
    private Sprite sprite;

    public AgeSpriteStretchMode StretchMode;

    #region Properties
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

    public virtual Sprite Sprite
    {
        get
        {
            return sprite;
        }
        set
        {
            if (sprite != value)
            {
                // In play mode the old and new sprites are compared before the field is replaced.
                if (Application.isPlaying)
                {
                    CheckSpriteChange(sprite, value);
                }
                // Determine whether the texture's validity changed
                bool texturePresenceChanged = sprite == null && value != null || sprite != null && value == null;

                sprite = value;

                DirtyAssetData = true;
                // Structure is flagged only when the sprite appears or disappears: null to a
                // sprite gives true, one sprite to another gives false.
                DirtyStructure = texturePresenceChanged;
            }
        }
    }
    #endregion

    protected void CheckSpriteChange(Sprite oldSprite, Sprite newSprite)
    {
        if (oldSprite == null || newSprite == null)
        {
            DirtyStructure = true;
        }
        else
        {
            // A sprite whose texture is null or destroyed counts as missing, through Unity's
            // object truth test.
            DirtyStructure = !oldSprite.texture || !newSprite.texture;
        }
    }

    #region AgeModifierCallback
    /// <summary>
    /// Goes through the setter so the modifier change raises the same dirty flags.
    /// </summary>
    private void OnApplyImage(Sprite newSprite)
    {
        Sprite = newSprite;
    }
    #endregion
}
