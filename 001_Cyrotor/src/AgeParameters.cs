/*
 * Holds capacity settings for caches, quad and mesh buffers, command buffers and per-kind context
 * buffers. They are stored as serialized, inspector-hidden fields on a component and exposed only
 * through read-only properties. Values saved with the component replace the field initialisers
 * shown here, and nothing in this class checks them, so a zero or negative saved value is returned
 * unchanged.
 */
using UnityEngine;

public class AgeParameters : AgeComponent
{
    #region Cache

    /// <summary>
    /// The cache sizes are fixed-capacity counts with no setter. Changing one at runtime needs a
    /// change to the serialized data or to this class.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int materialCacheSize = 64;
    public int MaterialCacheSize
    {
        get
        {
            return materialCacheSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int textureCacheSize = 512;
    public int TextureCacheSize
    {
        get
        {
            return textureCacheSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int atlasCacheSize = 32;
    public int AtlasCacheSize
    {
        get
        {
            return atlasCacheSize;
        }
    }

    #endregion

    #region Quad

    /// <summary>
    /// Quad and mesh buffer capacities. The quad default is sixteen times the mesh default.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int quadBufferSize = 8192;
    public int QuadBufferSize
    {
        get
        {
            return quadBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int meshBufferSize = 512;
    public int MeshBufferSize
    {
        get
        {
            return meshBufferSize;
        }
    }

    #endregion

    #region Command buffers

    /// <summary>
    /// Command buffer and property block capacities. The fields are private and serialized, so
    /// renaming one would lose its saved value unless the serialization name is kept.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int commandBufferSize = 8192;
    public int CommandBufferSize
    {
        get
        {
            return commandBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int compositionPropertyBlockSize = 512;
    public int CompositionPropertyBlockSize
    {
        get
        {
            return compositionPropertyBlockSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int clearCommandSize = 16;
    public int ClearCommandSize
    {
        get
        {
            return clearCommandSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int unityCommandBufferSize = 16;
    public int UnityCommandBufferSize
    {
        get
        {
            return unityCommandBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int materialPropertyBlockBufferSize = 128;
    public int MaterialPropertyBlockBufferSize
    {
        get
        {
            return materialPropertyBlockBufferSize;
        }
    }

    /// <summary>
    /// Upper bound on keys per material property block, separate from how many blocks the buffer
    /// above holds.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int materialPropertyBlockMaxKeyCapacity = 16;
    public int MaterialPropertyBlockMaxKeyCapacity
    {
        get
        {
            return materialPropertyBlockMaxKeyCapacity;
        }
    }

    [HideInInspector]
    [SerializeField]
    int logsSize = 8192;
    public int LogsSize
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// One capacity per context kind follows. The mask, colour and property buffers default to 1024
    /// entries, while projection, clipping and material buffers default to 32.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    int projectionContextBufferSize = 32;
    public int ProjectionContextBufferSize
    {
        get
        {
            return projectionContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int maskContextBufferSize = 1024;
    public int MaskContextBufferSize
    {
        get
        {
            return maskContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int colorContextBufferSize = 1024;
    public int ColorContextBufferSize
    {
        get
        {
            return colorContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int clippingContextBufferSize = 32;
    public int ClippingContextBufferSize
    {
        get
        {
            return clippingContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int matrixContextBufferSize = 64;
    public int MatrixContextBufferSize
    {
        get
        {
            return matrixContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int depthContextBufferSize = 64;
    public int DepthContextBufferSize
    {
        get
        {
            return depthContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int renderAreaContextBufferSize = 64;
    public int RenderAreaContextBufferSize
    {
        get
        {
            return renderAreaContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int propertyContextBufferSize = 1024;
    public int PropertyContextBufferSize
    {
        get
        {
            return propertyContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int materialContextBufferSize = 32;
    public int MaterialContextBufferSize
    {
        get
        {
            return materialContextBufferSize;
        }
    }

    [HideInInspector]
    [SerializeField]
    int compositionContextBufferSize = 128;
    public int CompositionContextBufferSize
    {
        get
        {
            return compositionContextBufferSize;
        }
    }
    #endregion
}
