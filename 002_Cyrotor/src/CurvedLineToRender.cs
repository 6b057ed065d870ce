/*
 * Holds the data for one curved line: two end positions, each with a handle and an abscissa, an
 * origin, a width, a color for each end and a material type. Visibility has no flag of its own: a
 * line counts as visible exactly when InternalIndex is not -1, so assigning or resetting that
 * index is what shows or hides it. The class is Serializable, but the index is marked
 * NonSerialized and is left out of serialization.
 */
#region

using UnityEngine;

#endregion

[System.Serializable]
public class CurvedLineToRender
{
    #region Delegate declarations

    public delegate void OnPreRenderHookDelegate(Camera camera);

    #endregion

    #region Fields

    public Vector3 Position0;

    /// <summary>
    /// Defaults to zero and is set by neither constructor nor Init, so it keeps whatever value was
    /// last assigned directly.
    /// </summary>
    public Vector3 Origin = Vector3.zero;

    public float Abscissa0;

    public Vector3 Handle0;

    public Vector3 Position1;

    public float Abscissa1;

    public Vector3 Handle1;

    public float Width;

    public Color32 Color0;

    public Color32 Color1;

    public int MaterialType;

    [System.NonSerialized]
    private int internalIndex = -1;
    #endregion

    #region Constructor, Destructor declarations

    /// <summary>
    /// Short form: both abscissas are set to 0.
    /// </summary>
    public CurvedLineToRender(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
    {
        this.Position0 = position0;
        this.Abscissa0 = 0;
        this.Handle0 = handle0;
        this.Position1 = position1;
        this.Abscissa1 = 0;
        this.Handle1 = handle1;
        this.Width = width;
        this.Color0 = color0;
        this.Color1 = color1;
        this.MaterialType = materialType;
    }

    /// <summary>
    /// Full form: the caller gives an abscissa for each end.
    /// </summary>
    public CurvedLineToRender(Vector3 position0, float abscissa0, Vector3 handle0, Vector3 position1, float abscissa1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
    {
        this.Position0 = position0;
        this.Abscissa0 = abscissa0;
        this.Handle0 = handle0;
        this.Position1 = position1;
        this.Abscissa1 = abscissa1;
        this.Handle1 = handle1;
        this.Width = width;
        this.Color0 = color0;
        this.Color1 = color1;
        this.MaterialType = materialType;
    }
    #endregion

    #region Properties

    /// <summary>
    /// No separate flag: true whenever internalIndex is not -1, for example false for a new line
    /// until an index is set.
    /// </summary>
    public bool Visible
    {
        get
        {
            return this.internalIndex != -1;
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
    #endregion

    #region Methods

    /// <summary>
    /// Mirrors the short constructor and resets both abscissas to 0; Origin and InternalIndex stay
    /// unchanged.
    /// </summary>
    public void Init(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
    {
        this.Position0 = position0;
        this.Abscissa0 = 0;
        this.Handle0 = handle0;
        this.Position1 = position1;
        this.Abscissa1 = 0;
        this.Handle1 = handle1;
        this.Width = width;
        this.Color0 = color0;
        this.Color1 = color1;
        this.MaterialType = materialType;
    }

    /// <summary>
    /// Mirrors the full constructor; Origin and InternalIndex stay unchanged.
    /// </summary>
    public void Init(Vector3 position0, float abscissa0, Vector3 handle0, Vector3 position1, float abscissa1, Vector3 handle1, float width, Color32 color0, Color32 color1, int materialType)
    {
        this.Position0 = position0;
        this.Abscissa0 = abscissa0;
        this.Handle0 = handle0;
        this.Position1 = position1;
        this.Abscissa1 = abscissa1;
        this.Handle1 = handle1;
        this.Width = width;
        this.Color0 = color0;
        this.Color1 = color1;
        this.MaterialType = materialType;
    }

    /// <summary>
    /// Replaces only the two end colors, leaving positions, handles and width as they are.
    /// </summary>
    public void SetColors(Color32 color0, Color32 color1)
    {
        this.Color0 = color0;
        this.Color1 = color1;
    }
    #endregion
}
