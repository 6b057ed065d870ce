/*
 * Maps mask modes to material pass indices, and builds material copies that use a hidden variant
 * of a material's shader, found through a naming scheme.
 */
using UnityEngine;

public class AgeMaterialUtils
{
    public static readonly int MaterialDefaultPass = 0;
    public static readonly int MaterialMaskPass = 1;
    public static readonly int MaterialShadowPass = 2;

    /// <summary>
    /// DisableMask gives pass 0 and EnableMask gives pass 1. Inherit logs a warning, any other
    /// value logs an error, and both of those return -1, so callers should check for it.
    /// </summary>
    public static int MaskModeToMaterialPass(AgeTransform.MaskMode maskMode)
    {
        switch (maskMode)
        {
            case AgeTransform.MaskMode.DisableMask:
                return MaterialDefaultPass;
            case AgeTransform.MaskMode.EnableMask:
                return MaterialMaskPass;
            case AgeTransform.MaskMode.Inherit:
                Age.LogWarning("Try to convert MaskMode.None to Material Pass Index");
                break;
            default:
                Age.LogError("Unsupported mask mode {0}", maskMode);
                break;
        }

        return -1;
    }

    /// <summary>
    /// For example, shader "UI/Text" with variant "mask" gives "Hidden/UI/Text_MASK".
    /// </summary>
    public static string GetShaderVariantName(string shaderName, string variantName)
    {
        return "Hidden/" + shaderName + "_" + variantName.ToUpper();
    }

    /// <summary>
    /// Each successful call returns a new material that uses the variant shader, with the input's
    /// properties copied onto it. A null input or a missing variant shader returns null.
    /// </summary>
    public static Material GetMaterialVariant(string variantName, Material inMat)
    {
        if (inMat == null)
            return null;

        string variantShaderName = GetShaderVariantName(inMat.shader.name, variantName);

        Shader variantShader = Shader.Find(variantShaderName);

        Material overrideMat = null;

        if (variantShader != null)
        {
            overrideMat = new Material(variantShader);
            overrideMat.CopyPropertiesFromMaterial(inMat);
        }
        else
        {
            Age.LogError("Shader Variant " + variantShaderName + " not found");
        }

        return overrideMat;
    }

    public static Material GetMaterialVariant(IAgeRenderTechnique renderTechnique, Material inMat)
    {
        return GetMaterialVariant(renderTechnique.ShaderVariantName, inMat);
    }
}
