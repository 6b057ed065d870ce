/*
 * Picks or builds the prefiltered BRDF look-up table and passes it to the base class's
 * ExportPrefilteredBRDFLUTToGlobalShader. If no texture is assigned in prefilteredBRDFLut,
 * UpdatePreFilteredBRDFLUT renders prefilteredBRDFShader into a temporary lutSize-square target
 * and reads it back into a CPU texture that is kept between calls. CleanupPrefilteredBRDF destroys
 * that generated texture.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

/// <summary>
/// This script is a pure function that take a cubemap as input (from a camera or a 6 face cube render this will define the GlobalIlluminationData
/// </summary>
public partial class GlobalIlluminationComputer : GlobalIlluminationHolder
{
    public Texture2D LookUpTableTexture
    {
        get
        {
            return lookUpTableTexture;
        }
    }

    /// <summary>
    /// Side length in texels of the temporary target and of the generated table.
    /// </summary>
    [SerializeField]
    private int lutSize = 128;

    [SerializeField]
    private Shader prefilteredBRDFShader;

    /// <summary>
    /// When assigned, this texture is exported as is and no table is generated.
    /// </summary>
    [SerializeField]
    private Texture2D prefilteredBRDFLut;

    private bool showLookupTable;

    private Texture2D lookUpTableTexture;

    public void UpdatePreFilteredBRDFLUT()
    {
        // If we don't have a user defined texture
        if (prefilteredBRDFLut == null)
        {
            if (lookUpTableTexture == null)
            {
                // Created on the first call only and reused later; clamped so lookups at the
                // table's edges do not wrap around.
                lookUpTableTexture = new Texture2D(lutSize, lutSize, TextureFormat.ARGB32, false);
                lookUpTableTexture.filterMode = FilterMode.Bilinear;
                lookUpTableTexture.wrapMode = TextureWrapMode.Clamp;
            }

            RenderTexture rtTmp = RenderTexture.GetTemporary(lutSize, lutSize, 0, RenderTextureFormat.ARGB32);
            Material preFilterMaterial = new Material(prefilteredBRDFShader);
            // A null source draws the material's shader over the whole target, so the shader alone
            // produces the table.
            Graphics.Blit(null, rtTmp, preFilterMaterial);
            {
                // ReadPixels copies from the active render target, so the temporary target is made
                // active for the copy and unset right after.
                RenderTexture.active = rtTmp;
                lookUpTableTexture.ReadPixels(new Rect(0, 0, lutSize, lutSize), 0, 0, false);
                RenderTexture.active = null;
                lookUpTableTexture.Apply(false, false);
            }
            DestroyImmediate(preFilterMaterial, true);
            RenderTexture.ReleaseTemporary(rtTmp);
            rtTmp = null;
        }

        ExportToShader();
    }

    protected void CleanupPrefilteredBRDF()
    {
        if (lookUpTableTexture != null)
        {
            DestroyImmediate(lookUpTableTexture);
            lookUpTableTexture = null;
        }
    }

    private void ExportToShader()
    {
        if (prefilteredBRDFLut)
        {
            ExportPrefilteredBRDFLUTToGlobalShader(prefilteredBRDFLut);
        }
        else
        {
            ExportPrefilteredBRDFLUTToGlobalShader(lookUpTableTexture);
        }
    }
}
