/*
 * Loads a GlobalIlluminationData asset into shared shader state, in edit mode as well as play
 * mode. Start publishes the SH values, rebuilds the prefiltered cubemap and publishes it with its
 * HDR vector, and publishes the high-resolution cubemap when the asset has one. It then publishes
 * the BRDF lookup texture.
 */
using System;
using Cyrotor.Unity.Graphics;

using UnityEngine;
[ExecuteInEditMode]
public class GlobalIlluminationLoader : GlobalIlluminationHolder
{
	private static readonly string HighResolutionCubeParameterName = "_AmpHiRezEnvmapCube";
	[SerializeField]
	[HideInInspector]
	private GlobalIlluminationData globalIlluminationData;
	public GlobalIlluminationData GlobalIlluminationData
	{
		get
		{
			return this.globalIlluminationData;
		}
		set
		{
			// Null and the current asset are ignored. Any other asset is published at once,
			// without waiting for Start.
			if (this.globalIlluminationData != value && value != null)
			{
				this.globalIlluminationData = value;
				this.ExportGlobalIlluminationData();
			}
		}
	}
	[SerializeField]
	[HideInInspector]
	private Texture2D prefilteredBRDFLut;
	/// <summary>
	/// FillPrefilteredCubemap creates or replaces this cubemap. It is owned here and destroyed in
	/// OnDestroy.
	/// </summary>
	private Cubemap prefilteredEnvmap;
	protected virtual void Start()
	{
		this.ExportGlobalIlluminationData();
		this.ExportPrefilteredBRDFLUT();
	}
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (this.prefilteredEnvmap != null)
		{
			UnityEngine.Object.DestroyImmediate(this.prefilteredEnvmap, true);
			this.prefilteredEnvmap = null;
		}
		HxGlobalShaderState.ResetGlobalTexture(GlobalIlluminationLoader.HighResolutionCubeParameterName);
	}
	private void ExportGlobalIlluminationData()
	{
		if (this.globalIlluminationData != null)
		{
			this.ExportShParameterToGlobalShader(this.globalIlluminationData.SHParameter);
			// This must run before ExportPrefilteredEnvmap, which publishes the cubemap this call
			// fills or replaces.
			this.globalIlluminationData.FillPrefilteredCubemap(ref this.prefilteredEnvmap);
			this.ExportPrefilteredEnvmap(this.prefilteredEnvmap, this.globalIlluminationData.EncodingHDRParam);
			if (this.globalIlluminationData.HighResolutionEnvmap != null)
			{
				HxGlobalShaderState.SetGlobalTexture(GlobalIlluminationLoader.HighResolutionCubeParameterName, this.globalIlluminationData.HighResolutionEnvmap);
			}
		}
	}
	private void ExportPrefilteredBRDFLUT()
	{
		if (this.prefilteredBRDFLut != null)
		{
			this.ExportPrefilteredBRDFLUTToGlobalShader(this.prefilteredBRDFLut);
		}
		else
		{
			Diagnostics.LogError("Missing texture for Prefiltered BRDF in {0}. The lighting will not work properly.", new object[]
			{
				base.name
			});
		}
	}
}
