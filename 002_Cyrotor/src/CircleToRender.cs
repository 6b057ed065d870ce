/*
 * Holds the data for one circle to draw: a center, two axes, radius, line width, color, material
 * type and a primitive layer. The constructor and Init fill the same drawing fields, but Init
 * leaves the layer alone, so once the object is built the layer changes only through
 * SetLayerIndex. The Visible flag and InternalIndex are kept beside this data and are changed only
 * through their setters.
 */
#region

using UnityEngine;

#endregion

public class CircleToRender
{
    #region Delegate declarations

    public delegate void OnPreRenderHookDelegate(Camera camera);

    #endregion

    #region Fields

    public Vector3 Position;

    public Vector3 Axis;

    public Vector3 OrthogonalAxis;

    public float Radius;

    public float Width;

    public Color32 Color;

    public int MaterialType;

    private PrimitiveLayer.Index layerIndex;

    private bool visible;

    /// <summary>
    /// Starts at -1 until a slot index is assigned through InternalIndex.
    /// </summary>
    private int internalIndex = -1;
    #endregion

    #region Constructor, Destructor declarations

    public CircleToRender(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, float width, Color32 color, int materialType, PrimitiveLayer.Index layerIndex)
    {
        this.Position = position;
        this.Axis = axis;
        this.OrthogonalAxis = orthogonalAxis;
        this.Radius = radius;
        this.Width = width;
        this.Color = color;
        this.MaterialType = materialType;
        this.layerIndex = layerIndex;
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

    public PrimitiveLayer.Index LayerIndex
    {
        get
        {
            return this.layerIndex;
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
    /// Computed from LayerIndex on every read, so it follows any SetLayerIndex call.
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
    /// Reinitializes the drawing fields for reuse while keeping the layer, Visible and
    /// InternalIndex as they were.
    /// </summary>
    public void Init(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, float width, Color32 color, int materialType)
    {
        this.Position = position;
        this.Axis = axis;
        this.OrthogonalAxis = orthogonalAxis;
        this.Radius = radius;
        this.Width = width;
        this.Color = color;
        this.MaterialType = materialType;
    }

    /// <summary>
    /// The layer field is private, so after construction this is the only way to move the circle to
    /// another layer.
    /// </summary>
    public void SetLayerIndex(PrimitiveLayer.Index layerIndex)
    {
        this.layerIndex = layerIndex;
    }
    #endregion
}
