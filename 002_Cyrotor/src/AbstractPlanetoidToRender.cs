/*
 * Holds the data for one planetoid to draw: a position, radius, material type, primitive layer,
 * quality level, option mask and a MaterialPropertyBlock of its own. The Visible flag and
 * InternalIndex are stored alongside and are set only through their properties.
 */
#region

using UnityEngine;

#endregion

public class AbstractPlanetoidToRender
{
    #region Delegate declarations

    public delegate void OnPreRenderHookDelegate(Camera camera);

    #endregion

    #region Fields

    public Vector3 Position;

    public float Radius;

    public int MaterialType;

    public PrimitiveLayer.Index LayerIndex;

    public int QualityLevel;

    public int OptionMask;

    public MaterialPropertyBlock MaterialPropertyBlock;

    private bool visible;

    /// <summary>
    /// Starts at -1 until a slot index is assigned through InternalIndex.
    /// </summary>
    private int internalIndex = -1;
    #endregion

    #region Constructor, Destructor declarations

    public AbstractPlanetoidToRender(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, int materialType, PrimitiveLayer.Index layerIndex)
    {
        this.Position = position;
        this.Radius = radius;
        this.MaterialType = materialType;

        this.LayerIndex = layerIndex;
        this.QualityLevel = 0;
        this.OptionMask = 0;
        // Each instance gets a new MaterialPropertyBlock, so per-object material values are not
        // shared between planetoids.
        this.MaterialPropertyBlock = new MaterialPropertyBlock();
    }
    #endregion

    #region Properties

    public bool Visible
    {
        get
        {
            return this.visible;
        }
        set
        {
            this.visible = value;
        }
    }

    public int InternalIndex
    {
        get
        {
            return this.internalIndex;
        }
        set
        {
            this.internalIndex = value;
        }
    }

    /// <summary>
    /// Computed from LayerIndex on every read, so it always matches the current layer.
    /// </summary>
    public PrimitiveLayer.Mask LayerMask
    {
        get
        {
            return PrimitiveLayer.IndexToMask(this.LayerIndex);
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Overwrites only position, radius, material type and layer; QualityLevel, OptionMask,
    /// Visible, InternalIndex and the property block keep their current values when an instance is
    /// reused.
    /// </summary>
    public void Init(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, int materialType, PrimitiveLayer.Index layerIndex)
    {
        this.Position = position;
        this.Radius = radius;
        this.MaterialType = materialType;
        this.LayerIndex = layerIndex;
    }
    #endregion
}
