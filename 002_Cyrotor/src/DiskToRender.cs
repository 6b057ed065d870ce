/*
 * Holds the data for one flat disk to draw: a 2D position, radius, width, color and a manager
 * index. It also carries a Visible flag that starts false and an InternalIndex that starts at -1.
 * Radius2 is set by neither the constructor nor Init.
 */
#region

using UnityEngine;

#endregion

public class DiskToRender
{
    #region Delegate declarations

    public delegate void OnPreRenderHookDelegate(Camera camera);

    #endregion

    #region Fields

    public Vector2 Position;

    public float Radius;

    public float Radius2;

    public float Width;

    public Color32 Color;

    private bool visible;

    /// <summary>
    /// Set only by the constructor or Init; the property that exposes it is read-only.
    /// </summary>
    private int managerIndex;

    /// <summary>
    /// Starts at -1 until a slot index is assigned through InternalIndex.
    /// </summary>
    private int internalIndex = -1;
    #endregion

    #region Constructor, Destructor declarations

    public DiskToRender(int managerIndex, Vector2 position, float radius, float width, Color32 color)
    {
        this.Position = position;
        this.Radius = radius;
        this.Width = width;
        this.Color = color;
        this.managerIndex = managerIndex;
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

    public int ManagerIndex
    {
        get
        {
            return this.managerIndex;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Resets the constructor fields for reuse while Visible, InternalIndex and Radius2 keep their
    /// current values.
    /// </summary>
    public void Init(int managerIndex, Vector2 position, float radius, float width, Color32 color)
    {
        this.Position = position;
        this.Radius = radius;
        this.Width = width;
        this.Color = color;
        this.managerIndex = managerIndex;
    }
    #endregion
}
