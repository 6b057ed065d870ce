/*
 * Computes the environment's spherical-harmonics coefficients with a compute shader and exports
 * them as a global shader parameter. UpdateShParameter validates the setup, then reads either the
 * skybox material or a fresh render capture. UpdateShParameterNoCheck dispatches the kernel once
 * per cube face, sums the per-cell results in double precision, and rescales them so the cells'
 * summed solid angle counts as 4π. Results live in shParameter, which is reused between updates;
 * ExecuteInEditMode lets the update cycle also run in the editor.
 */
using Cyrotor.Unity.Graphics;
using System;
using UnityEngine;

/// <summary>
/// This script is a pure function that take a cubemap as input (from a camera or a 6 face cube render this will define the GlobalIlluminationData
/// </summary>
[ExecuteInEditMode]
public partial class GlobalIlluminationComputer : GlobalIlluminationHolder
{
    [SerializeField]
    private GlobalIlluminationData globalIlluminationData;

    [SerializeField]
    private int exportedCubemapSize = 2048;

    [SerializeField]
    private ComputeShader shParameterGeneratorComputeShader;

    [SerializeField]
    private string shParameterGeneratorKernelName = string.Empty;

    /// <summary>
    /// Runtime result only, not saved with the scene; allocated on the first update with
    /// ShParameterCount entries.
    /// </summary>
    [System.NonSerialized]
    private float[] shParameter;

    private static readonly string ShParameterBufferName = "_ShParameterArray";
    private static readonly string ShSolidAngleSumParameterBufferName = "_ShSolidAngleSumArray";

    private static readonly string SubdivisionCountParameterName = "_SubdivisionCount";

    private static readonly string CubemapFaceSizeParameterName = "_CubemapFaceSize";
    private static readonly string CubemapFaceIndexParameterName = "_CubemapFaceIndex";
    private static readonly string CubemapFaceParameterName = "_CubemapFace";
    private static readonly string CubemapParameterName = "_Cubemap";
    private static readonly string UseSixFaceCubempaParameterName = "_UseSixFaceCubemap";
    private static readonly string TintColorParameterName = "_Tint";
    private static readonly string CubemapFaceWorldUVector = "_CubemapFaceWorldU";
    private static readonly string CubemapFaceWorldVVector = "_CubemapFaceWorldV";
    private static readonly string CubemapFaceWorldWVector = "_CubemapFaceWorldW";
    private static readonly string CubemapFaceUVector = "_CubemapFaceU";
    private static readonly string CubemapFaceVVector = "_CubemapFaceV";
    private static readonly string CubemapFaceWVector = "_CubemapFaceW";

    /// <summary>
    /// Each face is split into faceSubdivision × faceSubdivision cells, one thread group each. It
    /// must be at least 1, and six-sided face textures must be a multiple of it.
    /// </summary>
    [SerializeField]
    private int faceSubdivision = 32;

    public GlobalIlluminationData GlobalIlluminationData
    {
        get
        {
            return globalIlluminationData;
        }
    }

    public float[] SHParameter
    {
        get
        {
            return shParameter;
        }
    }

    /// <summary>
    /// Early returns keep the previous coefficients and skip the export. In capture mode, hardware
    /// without compute shaders gets zeroed coefficients, which are still exported. The material
    /// path checks the material instead, with faceSubdivision as the required size multiple.
    /// </summary>
    public void UpdateShParameter()
    {
        if (faceSubdivision < 1)
        {
            Diagnostics.LogError("faceSubdivision has invalid value in {0}", name);
            return;
        }

        if (shParameterGeneratorComputeShader == null)
        {
            Diagnostics.LogError("shParameterGeneratorComputeShader is not defined in {0}", name);
            return;
        }

        int kernelIndex = shParameterGeneratorComputeShader.FindKernel(shParameterGeneratorKernelName);
        if ( kernelIndex < 0 )
        {
            Diagnostics.LogError("Unable to find kernel {0} in compute shader {1} in {2}", shParameterGeneratorKernelName, shParameterGeneratorComputeShader.name, name);
            return;
        }

        // Reused afterwards, so the array returned by SHParameter stays the same object across
        // updates.
        if (shParameter == null)
        {
            shParameter = new float[ShParameterCount];
        }

        if (captureCubemapFromRender)
        {
            Cubemap createdCubemap = null;
            if (capturedCubemapForDebug != null)
            {
                createdCubemap = capturedCubemapForDebug;
            }
            CaptureCubemapFromRender(captureSize, ref createdCubemap);

            bool supportCompute = SystemInfo.supportsComputeShaders;
            if (supportCompute == false)
            {
                Cyrotor.Diagnostics.LogWarning("The hardware don't support compute shader the Sh part of our PBR solution will not work.");
                ClearShParameter();
            }
            else
            {
                StartPerfCounter();
                UpdateShParameterFromRender(createdCubemap);
                StopPerfCounterAndReport("UpdateShParameter");
            }

            // A temporary capture is destroyed; capturedCubemapForDebug is kept for inspection.
            if (capturedCubemapForDebug == null)
            {
                DestroyImmediate(createdCubemap);
            }
        }
        else
        {
            bool cubemapuse6Textures = false;
            if (CheckCubemapMaterial(CubemapMaterial, out cubemapuse6Textures, faceSubdivision) == false)
            {
                return;
            }

            StartPerfCounter();
            UpdateShParameterNoCheck(CubemapMaterial, cubemapuse6Textures);
            StopPerfCounterAndReport("UpdateShParameter");
        }
        ExportShParameterToGlobalShader();
    }

    /// <summary>
    /// The axes of a face in the CubeFaceMaterialTexName order (Z+, Z-, X+, X-, Y+, Y-), seen from
    /// the centre: w points at the face, u to the right of its texture and v up it. The sides keep
    /// +Y up; the top face's lower edge and the bottom face's upper edge meet the Z+ face.
    /// </summary>
    private static void FillWorldUVWFromFaceIndex(int faceIndex, out Vector4 u, out Vector4 v, out Vector4 w)
    {
        Vector3[] axes =
        {
            Vector3.right, Vector3.up, Vector3.forward,
            Vector3.left, Vector3.up, Vector3.back,
            Vector3.back, Vector3.up, Vector3.right,
            Vector3.forward, Vector3.up, Vector3.left,
            Vector3.right, Vector3.back, Vector3.up,
            Vector3.right, Vector3.forward, Vector3.down,
        };
        u = axes[3 * faceIndex];
        v = axes[3 * faceIndex + 1];
        w = axes[3 * faceIndex + 2];
    }

    /// <summary>
    /// For each face in CubeFaceMaterialTexName order, this binds the face texture or the whole
    /// cubemap with the face index, and sets the face's local axes, their copies rotated about +Y
    /// and the tint. It then dispatches faceSubdivision × faceSubdivision groups. After every face,
    /// both buffers are read back and added into double accumulators, cell by cell in strides of
    /// ShParameterCount.
    /// </summary>
    private static void UpdateShParameterNoCheck(float exposition, float rotation, Color tintColor, Cubemap irradianceCubemap, Texture[] sixTextures, ComputeShader computeShader, string computeShaderKernelName, int faceSubdivision, float[] result)
    {
        int faceSize = faceSubdivision * faceSubdivision;
        int iterationCount = faceSize * 27;

        // 27 floats per cell and one solid-angle float per cell, 4 bytes each; both buffers are
        // zeroed once before the face loop. With faceSubdivision 32 that is 1024 cells and 27,648
        // floats.
        ComputeBuffer shParameterBuffer = new ComputeBuffer(iterationCount, 4);
        ComputeBuffer shSolidAngleSumBuffer = new ComputeBuffer(faceSize, 4);

        Vector4 tintV4 = new Vector4(tintColor.r, tintColor.g, tintColor.b, tintColor.a);

        // Negative angle: a material rotation of 90 turns the face axes by -90 degrees about +Y.
        Matrix4x4 envRotation = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(-rotation, new Vector3(0.0f, 1.0f, 0.0f)), Vector3.one);

        float[] shParam = new float[iterationCount];
        for (int i = 0; i < shParam.Length; ++i)
            shParam[i] = 0;
        shParameterBuffer.SetData(shParam);
        float[] shSolidAngleSumParam = new float[faceSize];
        for (int i = 0; i < shSolidAngleSumParam.Length; ++i)
            shSolidAngleSumParam[i] = 0.0f;
        shSolidAngleSumBuffer.SetData(shSolidAngleSumParam);

        int kernelIndex = computeShader.FindKernel(computeShaderKernelName);


        double[] shParamAccum = new double[ShParameterCount];
        for (int i = 0; i < shParamAccum.Length; ++i)
            shParamAccum[i] = 0.0;
        double shSolidAngleSum = 0.0;

        bool useSixFaceCubemap = sixTextures != null; 

        for (int index = 0; index < CubeFaceMaterialTexName.Length; ++index)
        {
            if (useSixFaceCubemap)
            {
                Texture2D faceTex = sixTextures[index] as Texture2D;
                computeShader.SetTexture(kernelIndex, CubemapFaceParameterName, faceTex);
                computeShader.SetInt(CubemapFaceSizeParameterName, faceTex.width);
                computeShader.SetInt(UseSixFaceCubempaParameterName, 1);
            }
            else
            {
				Cubemap cubemap = irradianceCubemap;
                computeShader.SetTexture(kernelIndex, CubemapParameterName, cubemap);
                computeShader.SetInt(CubemapFaceSizeParameterName, cubemap.width);
                computeShader.SetInt(UseSixFaceCubempaParameterName, 0);
            }
            computeShader.SetBuffer(kernelIndex, ShParameterBufferName, shParameterBuffer);
            computeShader.SetBuffer(kernelIndex, ShSolidAngleSumParameterBufferName, shSolidAngleSumBuffer);
            computeShader.SetInt(SubdivisionCountParameterName, faceSubdivision);
            computeShader.SetInt(CubemapFaceIndexParameterName, index);
            Vector4 u, v, w;
            FillWorldUVWFromFaceIndex(index, out u, out v, out w);
            computeShader.SetVector(CubemapFaceUVector, u);
            computeShader.SetVector(CubemapFaceVVector, v);
            computeShader.SetVector(CubemapFaceWVector, w);
            Vector4 uWorld = envRotation.MultiplyVector(u);
            Vector4 vWorld = envRotation.MultiplyVector(v);
            Vector4 wWorld = envRotation.MultiplyVector(w);
            computeShader.SetVector(CubemapFaceWorldUVector, uWorld);
            computeShader.SetVector(CubemapFaceWorldVVector, vWorld);
            computeShader.SetVector(CubemapFaceWorldWVector, wWorld);
            computeShader.SetVector(TintColorParameterName, tintV4);
            computeShader.Dispatch(kernelIndex, faceSubdivision, faceSubdivision, 1);
            shParameterBuffer.GetData(shParam);
            shSolidAngleSumBuffer.GetData(shSolidAngleSumParam);
            for (int faceTexelIndex = 0; faceTexelIndex < faceSize; ++faceTexelIndex)
            {
                for (int shParamIndex = 0; shParamIndex < ShParameterCount; ++shParamIndex)
                {
                    shParamAccum[shParamIndex] += shParam[faceTexelIndex * ShParameterCount + shParamIndex];
                }
                shSolidAngleSum += shSolidAngleSumParam[faceTexelIndex];
            }
        }

        // Rescales so the summed cell solid angle counts as exactly 4π; a sum of 12.4 would give a
        // factor of about 1.0134. Exposure is applied here as a plain multiplier.
        double fourPi = 4 * Math.PI;
        double renormalizeMult = fourPi / shSolidAngleSum;
        for (int shParamIndex = 0; shParamIndex < shParamAccum.Length; ++shParamIndex)
        {
            result[shParamIndex] = (float)(shParamAccum[shParamIndex] * renormalizeMult * exposition);
        }

        // Compute buffers hold GPU memory until released.
        shParameterBuffer.Release(); shParameterBuffer = null;
        shSolidAngleSumBuffer.Release(); shSolidAngleSumBuffer = null;
    }

    private void ExportShParameterToGlobalIlluminationData(GlobalIlluminationData illuminationData)
    {
        
    }

    /// <summary>
    /// Exports only when exportLightingToGlobalShader is set and coefficients exist.
    /// </summary>
    private void ExportShParameterToGlobalShader()
    {
        if (exportLightingToGlobalShader == true && shParameter != null)
        {
            ExportShParameterToGlobalShader(shParameter);
        }
    }

    /// <summary>
    /// Zeroes in place rather than replacing the array; does nothing before the first allocation.
    /// </summary>
    private void ClearShParameter()
    {
        int shParameterCount = shParameter != null ? shParameter.Length : 0;
        for (int i = 0; i < shParameterCount; ++i)
            shParameter[i] = 0;
    }

    /// <summary>
    /// Uses the same fixed values as FilterMipmapFromCapturedCubemap: exposure 1, no rotation and a
    /// 0.5 grey tint.
    /// </summary>
    private void UpdateShParameterFromRender(Cubemap capturedCubemap)
    {
        float exposition = 1.0f;
        float rotation = 0.0f;
        Color tintColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

        UpdateShParameterNoCheck(exposition, rotation, tintColor, capturedCubemap, null, shParameterGeneratorComputeShader, shParameterGeneratorKernelName, faceSubdivision, shParameter);
    }

    /// <summary>
    /// Material-mode front end; expects a material already accepted by CheckCubemapMaterial, so
    /// nothing is checked here.
    /// </summary>
    private void UpdateShParameterNoCheck(Material cubemapMaterial, bool cubemapuse6Textures)
    {
        float exposition = cubemapMaterial.GetFloat(ExposureMaterialPropertyName);
        float rotation = cubemapMaterial.GetFloat(RotationMaterialPropertyName);
        Color tintColor = cubemapMaterial.GetColor(TintColorMaterialPropertyName);

        Texture[] sixTextures = null;
        Cubemap irradianceCubemap = null;
        if (cubemapuse6Textures)
        {
            sixTextures = new Texture[6];
            for (int index = 0; index < 6; ++index)
            {
                sixTextures[index] = cubemapMaterial.GetTexture(CubeFaceMaterialTexName[index]);
            }
        }
        else
        {
            irradianceCubemap = CubemapMaterial.GetTexture(CubeTextureMaterialTexName) as Cubemap;
        }

        UpdateShParameterNoCheck(exposition, rotation, tintColor, irradianceCubemap, sixTextures, shParameterGeneratorComputeShader, shParameterGeneratorKernelName, faceSubdivision, shParameter);
    }
}
