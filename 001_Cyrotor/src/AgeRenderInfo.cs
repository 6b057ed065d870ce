using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-draw render settings. Clip must be set through its property so the cached inverse sizes stay
/// in sync.
/// </summary>
public class AgeRenderInfo
{
    public AgeAtlas Atlas;                    // atlas to use for rendering
    public bool LocalMatrix;                  // should matrixtransforms be applied to world or local
    public Rect RenderArea = new Rect(0, 0, 0, 0);           // area used by batchdata
    public float InvClipWidth = 1f, InvClipHeight = 1f;       // 1.0f / Clip.Width, this is used for RenderBatchData to avoid divisions.EnableScissor @ AgeBaseRenderer.cs for more info.
    public Rect RenderPosition = new Rect(0, 0, 0, 0);       // position used by batchdata

    public float NearClipPlane = 0.1f;
    public float FarClipPlane = 1000f;
    public float FieldOfView = 90;

    public Rect Clip                        // clipping area
    {
        get
        {
            return clip;
        }
        set
        {
            clip = value;
            // A zero width or height keeps the previous inverse rather than dividing by zero, so
            // InvClipWidth and InvClipHeight can be stale for an empty clip.
            if (clip.width != 0f)
            {
                // Example: a clip 200 wide gives InvClipWidth 0.005, so later code multiplies
                // instead of dividing.
                InvClipWidth = 1f / clip.width;   
            }
            if (clip.height != 0f)
            {
                InvClipHeight = 1f / clip.height;
            }
        }
    }
    private Rect clip = new Rect(0f, 0f, 0f, 0f);

    public List<Matrix4x4> MatrixList = new List<Matrix4x4>(); // matrixlist to apply when collection rendered data
}
