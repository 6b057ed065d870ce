/*
 * Publishes baked lighting to global shader state. Spherical-harmonic coefficients become seven
 * Vector4 constants, and the prefiltered environment cubemap, its HDR encoding vector and a
 * prefiltered BRDF lookup texture go out under fixed names. Subclasses supply data through the
 * protected Export methods. Unscaled copies of the SH input and the HDR vector are kept, so
 * changing GlobalIlluminationMultiplier can republish both at the new scale without the data being
 * supplied again.
 */
using System;
using Cyrotor.Unity.Graphics;
using UnityEngine;
public class GlobalIlluminationHolder : MonoBehaviour
{
	public static readonly int ShParameterCount = 27;
	private static readonly string ShParameterNamecAr = "_AmpcAr";
	private static readonly string ShParameterNamecAg = "_AmpcAg";
	private static readonly string ShParameterNamecAb = "_AmpcAb";
	private static readonly string ShParameterNamecBr = "_AmpcBr";
	private static readonly string ShParameterNamecBg = "_AmpcBg";
	private static readonly string ShParameterNamecBb = "_AmpcBb";
	private static readonly string ShParameterNamecC = "_AmpcC";
	private static readonly string PreFilteredBRDFLUTParameterName = "_BRDFLUT";
	private static readonly string LightProbeSpecCubeParameterName = "_AmpSpecCube";
	private static readonly string LightProbeHDRParameterName = "_AmpSpecCube_HDR";
	[NonSerialized]
	private Vector4[] vectorForConversion;
	[NonSerialized]
	private Vector4 baseEncodingHDRParam;
	[NonSerialized]
	private float[] baseSHParam;
	[SerializeField]
	[HideInInspector]
	private float globalIlluminationMultiplier = 1f;
	public float GlobalIlluminationMultiplier
	{
		get
		{
			return this.globalIlluminationMultiplier;
		}
		set
		{
			// Equal values are ignored. The SH vectors are republished only after SH data has been
			// exported, while the HDR vector is republished from whatever base vector was last
			// stored.
			if (this.globalIlluminationMultiplier != value)
			{
				this.globalIlluminationMultiplier = value;
				if (this.baseSHParam != null)
				{
					this.ApplyToGlobalShaderMaterial(this.baseSHParam);
				}
				this.ExportEncodingHDRParam(this.baseEncodingHDRParam);
			}
		}
	}
	protected void ExportShParameterToGlobalShader(float[] shParameter)
	{
		// Null input is ignored. The values are copied into baseSHParam, which is reallocated only
		// when the length changes, so later multiplier changes do not depend on the caller's
		// array. The conversion needs at least 27 entries.
		if (shParameter != null)
		{
			if (this.baseSHParam == null || this.baseSHParam.Length != shParameter.Length)
			{
				this.baseSHParam = new float[shParameter.Length];
			}
			for (int i = 0; i < shParameter.Length; i++)
			{
				this.baseSHParam[i] = shParameter[i];
			}
			this.ApplyToGlobalShaderMaterial(this.baseSHParam);
		}
	}
	protected void ExportPrefilteredBRDFLUTToGlobalShader(Texture2D prefilteredBRDFLUT)
	{
		HxGlobalShaderState.SetGlobalTexture(GlobalIlluminationHolder.PreFilteredBRDFLUTParameterName, prefilteredBRDFLUT);
	}
	protected void ExportPrefilteredEnvmap(Cubemap prefilteredEnvmap, Vector4 encodingHDRParam)
	{
		HxGlobalShaderState.SetGlobalTexture(GlobalIlluminationHolder.LightProbeSpecCubeParameterName, prefilteredEnvmap);
		this.baseEncodingHDRParam = encodingHDRParam;
		this.ExportEncodingHDRParam(this.baseEncodingHDRParam);
	}
	protected virtual void OnDestroy()
	{
		this.Cleanup();
	}
	/// <summary>
	/// This reads the stored baseEncodingHDRParam, not its argument, and scales only x. For
	/// example, base (4, 0.5, 1, 1) with multiplier 2 publishes (8, 0.5, 1, 1).
	/// </summary>
	private void ExportEncodingHDRParam(Vector4 encodingHDRParam)
	{
		Vector4 value = this.baseEncodingHDRParam;
		value.x *= this.globalIlluminationMultiplier;
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.LightProbeHDRParameterName, value);
	}
	/// <summary>
	/// Restores the BRDF and specular cube textures and the default HDR vector. The SH vectors stay
	/// as last published.
	/// </summary>
	private void Cleanup()
	{
		HxGlobalShaderState.ResetGlobalTexture(GlobalIlluminationHolder.PreFilteredBRDFLUTParameterName);
		HxGlobalShaderState.ResetGlobalTexture(GlobalIlluminationHolder.LightProbeSpecCubeParameterName);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.LightProbeHDRParameterName, new Vector4(4f, 0.5f, 1f, 1f));
	}
	/// <summary>
	/// Input is indexed as channel + 3 * coefficient, with r, g and b interleaved per coefficient.
	/// The A vectors hold coefficients 3, 1 and 2 in x, y and z, and coefficient 0 minus a share of
	/// coefficient 6 in w. The B vectors hold coefficients 4, 5, 6 and 7, and C holds coefficient 8
	/// of each channel. For example, with red coefficient 0 set to 1 and all others 0, cAr = (0, 0,
	/// 0, 0.2821) before scaling, and every other vector is zero except cC.w.
	/// </summary>
	private void ConvertToUnitySHParameter(float[] coloredShParameter, out Vector4 cAr, out Vector4 cAg, out Vector4 cAb, out Vector4 cBr, out Vector4 cBg, out Vector4 cBb, out Vector4 cC)
	{
		// Both passes reuse the three-element buffer. Vector4 is a struct, so the A outputs are
		// copies and the second pass does not overwrite them.
		if (this.vectorForConversion == null)
		{
			this.vectorForConversion = new Vector4[3];
		}
		// The constants are band normalisations: band0Scale ≈ 0.2821, band1Scale ≈ 0.3257,
		// band2Scale ≈ 0.2731, band2ZzScale ≈ 0.0788, halfBand2Scale ≈ 0.1366.
		float sqrtPi = (float)Math.Sqrt(Math.PI);
		float band0Scale = 1f / (2f * sqrtPi);
		float band1Scale = (float)Math.Sqrt(3.0) / (3f * sqrtPi);
		float band2Scale = (float)Math.Sqrt(15.0) / (8f * sqrtPi);
		float band2ZzScale = (float)Math.Sqrt(5.0) / (16f * sqrtPi);
		float halfBand2Scale = 0.5f * band2Scale;
		for (int i = 0; i < 3; i++)
		{
			this.vectorForConversion[i].x = -band1Scale * coloredShParameter[i + 9];
			this.vectorForConversion[i].y = -band1Scale * coloredShParameter[i + 3];
			this.vectorForConversion[i].z = band1Scale * coloredShParameter[i + 6];
			this.vectorForConversion[i].w = band0Scale * coloredShParameter[i] - band2ZzScale * coloredShParameter[i + 18];
		}
		cAr = this.vectorForConversion[0];
		cAg = this.vectorForConversion[1];
		cAb = this.vectorForConversion[2];
		for (int j = 0; j < 3; j++)
		{
			this.vectorForConversion[j].x = band2Scale * coloredShParameter[j + 12];
			this.vectorForConversion[j].y = -band2Scale * coloredShParameter[j + 15];
			this.vectorForConversion[j].z = 3f * band2ZzScale * coloredShParameter[j + 18];
			this.vectorForConversion[j].w = -band2Scale * coloredShParameter[j + 21];
		}
		cBr = this.vectorForConversion[0];
		cBg = this.vectorForConversion[1];
		cBb = this.vectorForConversion[2];
		cC.x = halfBand2Scale * coloredShParameter[24];
		cC.y = halfBand2Scale * coloredShParameter[25];
		cC.z = halfBand2Scale * coloredShParameter[26];
		// w starts at 1, so after scaling it equals the multiplier.
		cC.w = 1f;
		cAr = cAr * this.globalIlluminationMultiplier;
		cAg = cAg * this.globalIlluminationMultiplier;
		cAb = cAb * this.globalIlluminationMultiplier;
		cBr = cBr * this.globalIlluminationMultiplier;
		cBg = cBg * this.globalIlluminationMultiplier;
		cBb = cBb * this.globalIlluminationMultiplier;
		cC = cC * this.globalIlluminationMultiplier;
	}
	private void ApplyToGlobalShaderMaterial(float[] coloredShParameter)
	{
		this.ConvertToUnitySHParameter(coloredShParameter, out Vector4 cAr, out Vector4 cAg, out Vector4 cAb, out Vector4 cBr, out Vector4 cBg, out Vector4 cBb, out Vector4 cC);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.ShParameterNamecAr, cAr);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.ShParameterNamecAg, cAg);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.ShParameterNamecAb, cAb);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.ShParameterNamecBr, cBr);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.ShParameterNamecBg, cBg);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.ShParameterNamecBb, cBb);
		HxGlobalShaderState.SetGlobalVector(GlobalIlluminationHolder.ShParameterNamecC, cC);
	}
}
