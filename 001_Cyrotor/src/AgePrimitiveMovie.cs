using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the primitives that show a movie: a player plug-in (a subclass) loads the movie and
/// hands its texture, which is drawn as the quad. PlayMovie starts the movie named on the primitive.
/// </summary>
public abstract class AgePrimitiveMovie : AgePrimitiveQuad
{
    [SerializeField] private string movieName = string.Empty;
    [SerializeField] private bool looping = true;
    [SerializeField] private bool flipVertical;

    public string MovieName { get { return movieName; } set { movieName = value; } }

    public bool Looping { get { return looping; } set { looping = value; } }

    public bool FlipVertical
    {
        get { return flipVertical; }
        set
        {
            if (flipVertical != value)
            {
                flipVertical = value;
                DirtyRenderData = true;
            }
        }
    }

    /// <summary>
    /// The texture the movie plays into, null while no movie is loaded.
    /// </summary>
    public abstract Texture Texture { get; set; }

    public abstract IEnumerator LoadMovie(string moviePath, bool alpha = false, bool looping = true, bool muted = false);

    public abstract void UnloadMovie();

    protected void PlayMovie()
    {
        if (!string.IsNullOrEmpty(movieName))
        {
            StartCoroutine(LoadMovie(movieName, false, looping, false));
        }
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected override void UpdateQuadInfo()
    {
        base.UpdateQuadInfo();
        quadInfo.FlipMode = flipVertical ? AgeQuadInfo.QuadFlipMode.FlipVertical : AgeQuadInfo.QuadFlipMode.None;
        quadInfo.UVMode = AgeQuadInfo.QuadUVMode.StretchBidirectional;
    }
}
