using UnityEngine;
using Cyrotor;

/// <summary>
/// AgePrimitiveGrid displays a Grid.
/// </summary>
public class AgePrimitiveGrid : AgePrimitive
{
    /// <summary>
    /// Image texture used to draw the grid
    /// </summary>
    [SerializeField]
    private Texture mask;

    /// <summary>
    /// Grid Mask
    /// </summary>
    public Texture Mask
    {
        get { return mask; }
        set
        {
            if (mask != value)
            {
                mask = value;
                // Changing the mask must re-register the texture, since it is the primitive's main
                // texture.
                DirtyTexture = true;
            }
        }
    }

    public override Texture MainTexture
    {
        get
        {
            return mask;
        }
    }

    protected virtual void OnValidate()
    {
    }
}
