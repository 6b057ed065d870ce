/*
 * Produces a blurred, resized copy of the attached camera's frame each frame and publishes it as a
 * global shader texture. Start picks a layer the camera renders and builds a unit quad. OnPreCull
 * then queues that quad with the grab material, so the camera draws it during its own render.
 * OnPostRender runs two passes: the first material draws into a temporary texture, and the second
 * draws that into the persistent result, whose size follows the camera's pixel size times the
 * ratio. OnEnable forces the result to be recreated, and OnDestroy frees the quad and the texture.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class FullFrameBlurGenerator : MonoBehaviour
{
    #region Constructors and Destructors

    #endregion

    #region Fields

    /// <summary>
    /// Ratio from worldcamera resolution
    /// </summary>
    [SerializeField]
    private float blurResultRatio = 1;

    /// <summary>
    /// Name under which the result is bound with Shader.SetGlobalTexture; when null, nothing is
    /// published or reset.
    /// </summary>
    [SerializeField]
    private string blurResultGlobalName = "_FullFrameBlur";

    /// <summary>
    /// When unassigned, OnPreCull queues no quad, but the two blur passes still run.
    /// </summary>
    [SerializeField]
    private Material grabFrameMaterial;

    [SerializeField]
    private Material blurFirstPassMaterial;

    [SerializeField]
    private Material blurSecondPassMaterial;

    private RenderTexture blurResult;

    private Mesh fakeMesh;

    private bool loaded;

    private Camera worldCamera;

    /// <summary>
    /// Lowest layer in the camera's culling mask, so the queued quad is on a layer this camera
    /// actually renders.
    /// </summary>
    private int layerIndex;

    /// <summary>
    /// Set by OnEnable so the next OnPostRender recreates the result even when its size has not
    /// changed.
    /// </summary>
    private bool rebuildTexture;


    #endregion

    #region Public Properties
    public bool Loaded
    {
        get { return loaded; }
    }

    public RenderTexture BlurResult
    {
        get { return blurResult; }
    }

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Runs as a coroutine, but all setup happens before the first yield, so Loaded is true by the
    /// end of the first frame.
    /// </summary>
    public IEnumerator Start()
    {
        this.worldCamera = this.transform.GetComponent<Camera>();
        if (worldCamera == null)
        {
            this.enabled = false;
            yield break;
        }

        layerIndex = 0;
        // Stops at the first set bit, e.g. a mask of 0b1000 gives layer 3; with an empty mask the
        // loop ends with layer 31.
        for (int i = 0; i < 32; i++)
        {
            layerIndex = i;
            int layer = 1 << layerIndex;
            if ((layer & worldCamera.cullingMask) != 0)
            {
                break;
            }
        }

        InitUnityMesh();


        loaded = true;

        yield return null;

    }

    /// <summary>
    /// The result is destroyed, so the global binding is reset to the white texture, leaving
    /// shaders that sample it with a live texture.
    /// </summary>
    public void OnDestroy()
    {

        loaded = false;

        if (fakeMesh != null)
        {
            DestroyImmediate(fakeMesh, true);
            fakeMesh = null;
        }

        if (blurResult != null)
        {
            DestroyImmediate(blurResult, true);
            blurResult = null;

            if (this.blurResultGlobalName != null)
            {
                Shader.SetGlobalTexture(this.blurResultGlobalName, Texture2D.whiteTexture);
            }
        }
    }

    public void OnEnable()
    {
        this.rebuildTexture = true;
    }


    /// <summary>
    /// Queues the quad for this camera only, before culling, so it is drawn as part of the camera's
    /// own render; submesh 0, no property block, no shadows.
    /// </summary>
    protected void OnPreCull()
    {

        if (this.grabFrameMaterial != null)
        {
            Graphics.DrawMesh(fakeMesh, Matrix4x4.identity, this.grabFrameMaterial, layerIndex, worldCamera, 0, null,
                              false, false);
        }
    }

    protected void OnPostRender()
    {



        // For example, with a 1920x1080 camera and a ratio of 0.5 the result is 960x540;
        // non-integer products are rounded.
        int height = (int)System.Math.Round(worldCamera.pixelHeight * blurResultRatio);
        int width = (int)System.Math.Round(worldCamera.pixelWidth * blurResultRatio);

        // Recreated on first use, on any camera or ratio size change, or after OnEnable, and
        // rebound globally each time so shaders never keep a destroyed texture.
        if (blurResult == null || blurResult.width != width || blurResult.height != height || rebuildTexture)
        {
            if (blurResult != null)
            {
                DestroyImmediate(blurResult, true);
                blurResult = null;
            }

            blurResult = new RenderTexture(width, height, 0, RenderTextureFormat.Default);
            if (this.blurResultGlobalName != null)
            {
                Shader.SetGlobalTexture(this.blurResultGlobalName, blurResult);
            }
            rebuildTexture = false;
        }

        // The temporary texture matches the result size and is released at the end of this method.
        RenderTexture skyTempSmall = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.Default);
        // The previous active target is saved so it can be restored after both passes.
        RenderTexture previousRT = RenderTexture.active;
        RenderTexture.active = skyTempSmall;


        GL.PushMatrix();
        // Pixel matrix with the origin at the top-left, so the rect covers the whole target.
        GL.LoadPixelMatrix(0, skyTempSmall.width, skyTempSmall.height, 0);
        Rect firstPassRect = new Rect(0, 0, skyTempSmall.width, skyTempSmall.height);
        Rect UVrectTex1 = new Rect(0, 0, 1, 1);
        // The white texture only feeds the material's main texture slot; the first pass material
        // alone decides what is drawn.
        Graphics.DrawTexture(firstPassRect, Texture2D.whiteTexture, UVrectTex1, 0, 0, 0, 0, blurFirstPassMaterial);


        // The second pass reads the first pass output as its texture and writes the persistent
        // result.
        RenderTexture.active = blurResult;
        GL.LoadPixelMatrix(0, blurResult.width, blurResult.height, 0);
        Rect secondPassRect = new Rect(0, 0, blurResult.width, blurResult.height);
        Rect UVrectTex2 = new Rect(0, 0, 1, 1);
        Graphics.DrawTexture(secondPassRect, skyTempSmall, UVrectTex2, 0, 0, 0, 0, blurSecondPassMaterial);


        // Pops the matrix pushed before the first pass and restores the previous render target, so
        // later rendering is unaffected.
        GL.PopMatrix();
        RenderTexture.active = previousRT;

        RenderTexture.ReleaseTemporary(skyTempSmall);
    }
    #endregion

    #region Methods

    /// <summary>
    /// Builds a two-triangle quad spanning (0,0) to (1,1) in the XY plane, with UVs equal to
    /// positions.
    /// </summary>
    private void InitUnityMesh()
    {
        fakeMesh = new Mesh();
        fakeMesh.name = "FullFrameBlurGenerator.fakeMesh";

        const int NbVertex = 4;
        var vertices = new Vector3[NbVertex];
        var uv = new Vector2[NbVertex];
        for (int j = 0; j < 2; j++)
        {
            for (int i = 0; i < 2; i++)
            {
                // The index is i + j*2, so vertices are 0:(0,0), 1:(1,0), 2:(0,1), 3:(1,1).
                vertices[i + j * 2] = new Vector3(i, j, 0);
                uv[i + j * 2] = new Vector2(i, j);
            }
        }

        const int NbIndex = 6;
        var indices = new int[NbIndex];
        // The triangles 0-3-1 and 0-2-3 share the diagonal from (0,0) to (1,1).
        indices[0] = 0;
        indices[1] = 3;
        indices[2] = 1;

        indices[3] = 0;
        indices[4] = 2;
        indices[5] = 3;

        fakeMesh.vertices = vertices;
        fakeMesh.uv = uv;
        fakeMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        // The bounds are much larger than the unit quad, so frustum culling tests a wide box
        // around the origin instead of the quad itself.
        fakeMesh.bounds = new Bounds(Vector3.zero, Vector3.one * 1000);
    }
    #endregion

}
