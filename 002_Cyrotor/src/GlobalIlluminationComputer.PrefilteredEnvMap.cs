/*
 * Turns an environment into a prefiltered specular cubemap and exports it globally. The source is
 * either the skybox material, as one cubemap or six face textures checked by CheckCubemapMaterial,
 * or a six-view render captured through this object's camera. FilterMipmap renders each face of
 * each mip with cubemapFilterShader over several seeded passes and averages them until the mean
 * settles. It then packs the result as RGB plus a per-pixel exponent in ARGB32, with dithering.
 * Start builds the BRDF table and then runs the update, possibly after waiting for ReadyToShoot;
 * Update reruns it when autoUpdate sees the material change, and OnDestroy frees the generated
 * textures.
 */
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// This script is a pure function that take a cubemap as input (from a camera or a 6 face cube render this will define the GlobalIlluminationData
/// </summary>
public partial class GlobalIlluminationComputer : GlobalIlluminationHolder
{
	/// <summary>
	/// Property names set on the filter material by FilterMipmap: _Seed receives the pass index and
	/// _MipmapSize the current mip's width.
	/// </summary>
	private static readonly string UseSixFaceParameterName = "_UseSixFaceCubemap";
	private static readonly string FaceIndexParameterName = "_FaceIndex"; // Only use when having 6 texture 2D
	private static readonly string MipmapIndexParameterName = "_MipmapIndex";
	private static readonly string HDRParamParameterName = "_HDRParam";
	private static readonly string SampleCountParameterName = "_SampleCount";
	private static readonly string MipmapSizeParameterName = "_MipmapSize";
	private static readonly string SeedSizeParameterName = "_Seed";

	/// <summary>
	/// Output of FilterMipmap, kept between updates and reused while its width still matches the
	/// requested size; destroyed in CleanupPrefilteredEnvmap.
	/// </summary>
	private Cubemap filteredLightProbeCubemap;

	/// <summary>
	/// Snapshot of cubemapMaterial that CheckIfNeedUpdate compares against each frame.
	/// </summary>
	private Material cubemapMaterialCopyForAutoUpdate;

	/// <summary>
	/// Set from this object's Camera component at the start of every capture.
	/// </summary>
	private Camera renderCamera;

	private Cyrotor.Debug.HighPerformanceCounter updatePerformanceCounter;

	// Light probe computation
	[SerializeField]
	private bool autoUpdate;

	/// <summary>
	/// When set, both the filtered cubemap and the SH update render the scene from this object's
	/// camera instead of reading the skybox material.
	/// </summary>
	[SerializeField]
	private bool captureCubemapFromRender;

    [SerializeField]
    private Shader cubemapFilterShader;

	[SerializeField]
	private Material cubemapMaterial;

    [SerializeField]
    private bool verbose;

	[SerializeField]
	private int lightProbeSize = 512;

	/// <summary>
	/// Only x and y are read on the CPU: a decoded colour is rgb * alpha^y * x, so with the
	/// defaults an alpha of 1 scales rgb by 4.594793. The whole vector also goes to the filter
	/// shader and to the export.
	/// </summary>
	[SerializeField]
	private Vector4 encodingHDRParam = new Vector4(4.594793f, 2.2f, 1.0f, 1.0f);

	/// <summary>
	/// Sample count per mip, passed to the shader as _SampleCount. Mips beyond the last entry reuse
	/// it, so a 512 probe (10 mips) uses 1024 for mips 7 to 9.
	/// </summary>
	[SerializeField]
	private int[] sampleCountPerMipmap = new int[]
	{
		256, 256, 256, 256, 512, 512, 512, 1024
	};

	/// <summary>
	/// Upper bound on averaged passes for each face of each mip.
	/// </summary>
	[SerializeField]
	private int maxFilterPass = 15;

	/// <summary>
	/// The passes stop early once the largest per-channel change of the running mean, over all
	/// pixels, falls below this.
	/// </summary>
	[SerializeField]
	private float maxFilterError = 0.02f;

	/// <summary>
	/// Face size of a newly created capture cubemap; an assigned capturedCubemapForDebug keeps its
	/// own width instead.
	/// </summary>
	[SerializeField]
	private int captureSize = 512;

	/// <summary>
	/// When assigned, captures are written into this cubemap and kept; otherwise a temporary
	/// cubemap is created and destroyed after use.
	/// </summary>
	[SerializeField]
	private Cubemap capturedCubemapForDebug;

	/// <summary>
	/// When assigned, its width sets the filtered cubemap size, and every filtered mip is copied
	/// into it.
	/// </summary>
	[SerializeField]
	private Cubemap prefilteredSpecularCubemapForDebug;

    // Do we export lighting to global shader or not
    [SerializeField]
    private bool exportLightingToGlobalShader = true;

	// SH computation
	protected static readonly string ZPlusMaterialTexName = "_FrontTex";
	protected static readonly string ZMinusMaterialTexName = "_BackTex";
	protected static readonly string XPlusMaterialTexName = "_LeftTex";
	protected static readonly string XMinusMaterialTexName = "_RightTex";
	protected static readonly string YPlusMaterialTexName = "_UpTex";
	protected static readonly string YMinusMaterialTexName = "_DownTex";
	protected static readonly string ExposureMaterialPropertyName = "_Exposure";
	protected static readonly string RotationMaterialPropertyName = "_Rotation";
	protected static readonly string TintColorMaterialPropertyName = "_Tint";
	protected static readonly string CubeTextureMaterialTexName = "_Tex";
	/// <summary>
	/// Six-sided skybox texture names in Z+, Z-, X+, X-, Y+, Y- order, which differs from the
	/// CubemapFace order used when rendering and writing cubemap faces.
	/// </summary>
	protected static readonly string[] CubeFaceMaterialTexName = new string[6]
	{
		ZPlusMaterialTexName,
		ZMinusMaterialTexName,
		XPlusMaterialTexName,
		XMinusMaterialTexName,
		YPlusMaterialTexName,
		YMinusMaterialTexName
	};

	protected Camera RenderCamera
	{
		get
		{
			return renderCamera;
		}
	}

	private static readonly Vector3 XPlusEulerAngle = new Vector3( 0,  90, 0);
	private static readonly Vector3 XMinusEulerAngle = new Vector3( 0, -90, 0);
	private static readonly Vector3 YPlusEulerAngle = new Vector3(-90, 0, 0);
	private static readonly Vector3 YMinusEulerAngle = new Vector3(90, 0, 0);
	private static readonly Vector3 ZPlusEulerAngle = new Vector3(0,   0, 0);
	private static readonly Vector3 ZMinusEulerAngle = new Vector3( 0, 180, 0);

	/// <summary>
	/// Camera orientations for the six capture views, indexed in CubemapFace order (+X, -X, +Y, -Y,
	/// +Z, -Z); a pitch of -90 looks up and 90 looks down.
	/// </summary>
	private static readonly Vector3[] CubeFaceIndexToEulerAngles = new Vector3[6]
	{
		XPlusEulerAngle,
		XMinusEulerAngle,
		YPlusEulerAngle,
		YMinusEulerAngle,
		ZPlusEulerAngle,
		ZMinusEulerAngle,
	};

	protected Material CubemapMaterial
	{
		get
		{
			return cubemapMaterial;
		}
	}

	/// <summary>
	/// Rebuilds the filtered environment cubemap, then the SH coefficients; in capture mode each of
	/// the two steps renders its own capture.
	/// </summary>
	public virtual void UpdateWhenGlobalIlluminationHasChanged()
	{
		UpdateFilteredEnvCubemap();
		UpdateShParameter();
	}

	/// <summary>
	/// Frees the generated cubemap and BRDF table after the base class cleanup.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		CleanupPrefilteredEnvmap();
		CleanupPrefilteredBRDF();
	}

	/// <summary>
	/// Change detection runs only with autoUpdate and an assigned material, even in capture mode,
	/// where the material still decides when to recapture.
	/// </summary>
	protected virtual void Update()
	{
		if (autoUpdate && cubemapMaterial != null)
		{
			if (CheckIfNeedUpdate())
			{
				UpdateWhenGlobalIlluminationHasChanged();
			}
		}
	}

	/// <summary>
	/// The BRDF table is built at once; the environment update waits for ReadyToShoot, polled once
	/// per frame by a coroutine when not yet ready.
	/// </summary>
	protected virtual void Start()
	{
		UpdatePreFilteredBRDFLUT();

		if (ReadyToShoot())
		{
			UpdateWhenGlobalIlluminationHasChanged();
		}
		else
		{
			StartCoroutine(WaitForReadyToShootCoroutine());
		}
	}

	/// <summary>
	/// Always ready here; a derived class can override this to delay the first environment update.
	/// </summary>
	protected virtual bool ReadyToShoot()
	{
		return true;
	}

	/// <summary>
	/// Restarts the shared counter; StopPerfCounterAndReport stops it and logs the duration only
	/// when verbose is set.
	/// </summary>
	protected void StartPerfCounter()
	{
		Cyrotor.Debug.HighPerformanceCounter.InitFreq();
		updatePerformanceCounter.Clear();
		updatePerformanceCounter.Start();
	}

	protected void StopPerfCounterAndReport(string reportString)
	{
		updatePerformanceCounter.Stop();
		if (verbose)
		{
			Diagnostics.Log(reportString + " : " + updatePerformanceCounter.Duration + " s");
		}
	}

	/// <summary>
	/// Accepts only the "Skybox/Cubemap" and "Skybox/6 Sided" shaders and logs why a material is
	/// rejected. For a six-sided material each face texture must be a square Texture2D whose width
	/// divides by checkTextureSizeMutliplier: 512 passes with 32, while 500 fails (500 % 32 = 20).
	/// For a cubemap material, _Tex only has to be a Cubemap.
	/// </summary>
	protected bool CheckCubemapMaterial(Material cubemapMaterial, out bool useSixFaceCubeMap, int checkTextureSizeMutliplier = 1)
	{
		useSixFaceCubeMap = false;
		if (cubemapMaterial == null)
		{
			Diagnostics.LogError("cubemapMaterial is not defined in {0}", name);
			return false;
		}

		if (cubemapMaterial.shader == null)
		{
			Diagnostics.LogError("cubemapMaterial {0} shader is not defined in {1}", cubemapMaterial.name, name);
			return false;
		}

		bool isSupported = false;
		string cubemapMaterialShaderName = cubemapMaterial.shader.name;
		if ( cubemapMaterialShaderName == "Skybox/Cubemap" )
		{
			isSupported = true;
			useSixFaceCubeMap = false;
		}
		if ( cubemapMaterialShaderName == "Skybox/6 Sided" )
		{
			isSupported = true;
			useSixFaceCubeMap = true;
		}

		if ( isSupported == false)
		{
			Diagnostics.LogError("cubemapMaterial {0} shader {1} is not supported in {2}", cubemapMaterial.name, cubemapMaterialShaderName, name);
			return false;
		}

		if (useSixFaceCubeMap)
		{
			for (int index = 0; index < CubeFaceMaterialTexName.Length; ++index)
			{
				Texture tex = cubemapMaterial.GetTexture(CubeFaceMaterialTexName[index]);
				if ( tex == null)
				{
					Diagnostics.LogError("CubemapMaterial {0} texture parameter {1} is not defined in {2}", cubemapMaterial.name, CubeFaceMaterialTexName[index], name);
					return false;

				}

				Texture2D texture = tex as Texture2D; 
				if ( texture == null)
				{
					Diagnostics.LogError("CubemapMaterial {0} texture parameter {1} is not a texture 2d in {2}", cubemapMaterial.name, CubeFaceMaterialTexName[index], name);
					return false;
				}

				int xSize = texture.width;
				int ySize = texture.height;
				if (xSize != ySize)
				{
					Diagnostics.LogError("CubemapMaterial {0} texture parameter of name {1} is not a square texture in {2}", cubemapMaterial.name, CubeFaceMaterialTexName[index], name);
					return false;
				}

				if (xSize % checkTextureSizeMutliplier > 0)
				{
					Diagnostics.LogError("CubemapMaterial {0} texture parameter of name {1} dimension {2} is not a multiple of {3} in {4}", cubemapMaterial.name, CubeFaceMaterialTexName[index], xSize, checkTextureSizeMutliplier, name);
					return false;
				}
			}
		}
		else
		{
			Cubemap cubemap = cubemapMaterial.GetTexture(CubeTextureMaterialTexName) as Cubemap;
			if (cubemap == null)
			{
				Diagnostics.LogError("CubemapMaterial {0} texture parameter {1} is not defined in {2}", cubemapMaterial.name, CubeTextureMaterialTexName, name);
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The capture size follows an existing cubemap's width. When none is passed, a new ARGB32
	/// cubemap without mipmaps is created and returned through the ref, and the caller must destroy
	/// it. The counter started here is stopped at the end of CaptureCubemapFromRenderToTexture.
	/// </summary>
	protected void CaptureCubemapFromRender(int captureSize, ref Cubemap capturedCubemap)
	{
		StartPerfCounter();

		if (capturedCubemap != null && capturedCubemap.width != captureSize)
		{
			captureSize = capturedCubemap.width;
		}

		if ( capturedCubemap == null )
		{
			capturedCubemap = new Cubemap(captureSize, TextureFormat.ARGB32, false);
		}
		CaptureCubemapFromRenderToTexture(capturedCubemap.width, capturedCubemap);
	}

	/// <summary>
	/// Renders six square 90-degree views from this object's camera into one temporary target and
	/// reads each back through tmpTexture. The destination may be a Cubemap, filled face by face,
	/// or a Texture2D filled as a horizontal cross, which must be at least 4 × captureSize wide and
	/// 3 × captureSize high. The camera settings are saved first and restored at the end, so the
	/// camera does not keep rendering into the released target.
	/// </summary>
	protected void CaptureCubemapFromRenderToTexture(int captureSize, Texture capturedTexture)
	{
		Cubemap capturedCubemap = capturedTexture as Cubemap;
		Texture2D capturedTexture2D = capturedTexture as Texture2D;
		RenderTexture capturedTarget = RenderTexture.GetTemporary(captureSize, captureSize, 0, RenderTextureFormat.ARGB32);
		Texture2D tmpTexture = new Texture2D(captureSize, captureSize, TextureFormat.ARGB32, false);
		Color[] retrievedPixelBuffer = new Color[captureSize * captureSize];

		// The object must carry a Camera; every view is taken from the camera's current position.
		renderCamera = GetComponent<Camera>();
		SaveCameraSettings oldCamSettings = new SaveCameraSettings(renderCamera);

		for (int cubeTextureFaceIndex = 0; cubeTextureFaceIndex < CubeFaceIndexToEulerAngles.Length; ++cubeTextureFaceIndex)
		{
			// Aspect 1 and a 90-degree field of view make each view cover exactly one cube face.
			RenderCamera.aspect = 1.0f;
			RenderCamera.fieldOfView = 90.0f;
			RenderCamera.transform.eulerAngles = CubeFaceIndexToEulerAngles[cubeTextureFaceIndex];
			RenderCamera.targetTexture = capturedTarget;
			RenderCamera.Render();
			{
				RenderTexture.active = capturedTarget;
				tmpTexture.ReadPixels(new Rect(0, 0, captureSize, captureSize), 0, 0, false);
				RenderTexture.active = null;
				tmpTexture.Apply(false, false);
			}

			Color[] tmpTexturePixels = tmpTexture.GetPixels();

			if (capturedCubemap != null)
			{
				// Rows are flipped vertically for cubemap faces: with a size of 4, source row 0
				// lands in row 3 and row 3 in row 0.
				for (int y = 0; y < captureSize; ++y)
				{
					int yDest = captureSize - 1 - y;
					int srcIndex = y * captureSize;
					int destIndex = yDest * captureSize;
					for (int x = 0; x < captureSize; ++x)
					{
						retrievedPixelBuffer[destIndex + x] = tmpTexturePixels[srcIndex + x];
					}
				}

				capturedCubemap.SetPixels(retrievedPixelBuffer, (CubemapFace)cubeTextureFaceIndex);
			}

			// The cross holds -X, +Z, +X and -Z from left to right in the middle row, with -Y
			// below +Z and +Y above it; faces are not flipped here.
			if (capturedTexture2D != null)
			{
				int x = 0;
				int y = 0;
				switch ((CubemapFace)cubeTextureFaceIndex)
				{
					case CubemapFace.PositiveX: // == 0
						x = 2 * captureSize;
						y = captureSize;
						break;
					case CubemapFace.NegativeX: // == 1
						x = 0;
						y = captureSize;
						break;
					case CubemapFace.PositiveY: // == 2
						x = captureSize;
						y = 2 * captureSize;
						break;
					case CubemapFace.NegativeY: // == 3
						x = captureSize;
						y = 0;
						break;
					case CubemapFace.PositiveZ: // == 4
						x = captureSize;
						y = captureSize;
						break;
					case CubemapFace.NegativeZ: // == 5
						x = 3 * captureSize;
						y = captureSize;
						break;
				}
		
				capturedTexture2D.SetPixels(x, y, captureSize, captureSize, tmpTexturePixels);
			}
		}

		if (capturedCubemap != null)
		{
			capturedCubemap.Apply(true, false);
		}

		if ( capturedTexture2D != null )
		{
			capturedTexture2D.Apply(true, false);
		}

		DestroyImmediate(tmpTexture, true);
		tmpTexture = null;
		RenderTexture.ReleaseTemporary(capturedTarget);
		capturedTarget = null;

		oldCamSettings.AssignToCamera(renderCamera);

		StopPerfCounterAndReport("CaptureCubemapFromRender :");
	}

	private IEnumerator WaitForReadyToShootCoroutine()
	{
		while (ReadyToShoot() == false)
		{
			yield return null;
		}

		UpdateWhenGlobalIlluminationHasChanged();

		yield break;
	}

	/// <summary>
	/// Reports whether cubemapMaterial changed since the last call by comparing it with a private
	/// copy: the six face textures, _Tex, exposure, rotation, tint and shader. The first call
	/// creates the copy and returns true. On any change the copy takes the current values, so one
	/// edit triggers one update. Textures are compared as objects, so edited pixels in the same
	/// texture go unseen.
	/// </summary>
	private bool CheckIfNeedUpdate()
	{
		bool needUpdate = false;

		// First create copy
		if ( cubemapMaterialCopyForAutoUpdate == null )
		{
			needUpdate = true;
			cubemapMaterialCopyForAutoUpdate = new Material(cubemapMaterial);
		}

		// Go through material parameter and check if there are some differences
		for (int index = 0; index < CubeFaceMaterialTexName.Length; ++index)
		{
			Texture t0 = cubemapMaterial.GetTexture(CubeFaceMaterialTexName[index]);
			Texture t1 = cubemapMaterialCopyForAutoUpdate.GetTexture(CubeFaceMaterialTexName[index]);
			if (t0 != t1)
			{
				needUpdate = true;
				break;
			}
		}

		Texture ct0 = cubemapMaterial.GetTexture(CubeTextureMaterialTexName);
		Texture ct1 = cubemapMaterialCopyForAutoUpdate.GetTexture(CubeTextureMaterialTexName);
		if (ct0 != ct1)
		{
			needUpdate = true;
		}

		float e0 = cubemapMaterial.GetFloat(ExposureMaterialPropertyName);
		float e1 = cubemapMaterialCopyForAutoUpdate.GetFloat(ExposureMaterialPropertyName);
		if (e0 != e1)
		{
			needUpdate = true;
		}

		float r0 = cubemapMaterial.GetFloat(RotationMaterialPropertyName);
		float r1 = cubemapMaterialCopyForAutoUpdate.GetFloat(RotationMaterialPropertyName);
		if (r0 != r1)
		{
			needUpdate = true;
		}

		Color c0 = cubemapMaterial.GetColor(TintColorMaterialPropertyName);
		Color c1 = cubemapMaterialCopyForAutoUpdate.GetColor(TintColorMaterialPropertyName);
		if ( c0 != c1)
		{
			needUpdate = true;
		}

		Shader s0 = cubemapMaterial.shader;
		Shader s1 = cubemapMaterialCopyForAutoUpdate.shader;
		if ( s0 != s1 )
		{
			needUpdate = true;
		}

		if (needUpdate)
		{
			cubemapMaterialCopyForAutoUpdate.CopyPropertiesFromMaterial(cubemapMaterial);
			cubemapMaterialCopyForAutoUpdate.shader = cubemapMaterial.shader;
		}

		return needUpdate;
	}

	public void UpdateFilteredEnvCubemap()
	{
		CreateFilteredCubemapAndExportItGlobally();
	}

	/// <summary>
	/// In capture mode the capture goes into capturedCubemapForDebug when it is assigned, and
	/// otherwise into a temporary cubemap destroyed after filtering. The result is exported only on
	/// success; filtering fails only when the material check fails in material mode.
	/// </summary>
	public void CreateFilteredCubemapAndExportItGlobally()
	{
		bool success = false;
		if (captureCubemapFromRender)
		{
			Cubemap createdCubemap = null;
			if (capturedCubemapForDebug != null)
			{
				createdCubemap = capturedCubemapForDebug;
			}
			CaptureCubemapFromRender(captureSize, ref createdCubemap);

			StartPerfCounter();
			success = FilterMipmapFromCapturedCubemap(createdCubemap);
			StopPerfCounterAndReport("FilterMipmapFromCapturedCubemap");

			if (capturedCubemapForDebug == null)
			{
				DestroyImmediate(createdCubemap);
			}
		}
		else
		{
			StartPerfCounter();
			success = FilterMipmapFromCubemapMaterial(CubemapMaterial);
			StopPerfCounterAndReport("FilterMipmapFromCubemapMaterial");
		}

		if (success)
		{
			ExportPrefilteredEnvmap(filteredLightProbeCubemap, encodingHDRParam);
		}
		else
		{
			Diagnostics.LogError("CreateFilteredCubemapAndExportItGlobally failed");
		}
	}

	protected void CleanupPrefilteredEnvmap()
	{
		if (filteredLightProbeCubemap != null)
		{
			DestroyImmediate(filteredLightProbeCubemap);
			filteredLightProbeCubemap = null;
		}
	}

	/// <summary>
	/// Filters the material's six face textures or its cubemap into filteredLightProbeCubemap,
	/// using the material's exposure, rotation and tint; returns false only when
	/// CheckCubemapMaterial rejects the material.
	/// </summary>
	protected bool FilterMipmapFromCubemapMaterial(Material cubemapMaterial)
	{
		bool useSixFaceCubeMap = false;

		if (CheckCubemapMaterial(cubemapMaterial, out useSixFaceCubeMap) == false)
		{
			return false;
		}

		float exposition = cubemapMaterial.GetFloat(ExposureMaterialPropertyName);
		float rotation = cubemapMaterial.GetFloat(RotationMaterialPropertyName);
		Color tintColor = cubemapMaterial.GetColor(TintColorMaterialPropertyName);

		Texture[] sixTextures = null;
		Cubemap irradianceCubemap = null;
		if (useSixFaceCubeMap) 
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

		// The debug cubemap's width wins so that FillPrefilteredSpecularCubemapForDebug can copy
		// level for level.
		int prefilteredCubemapSize = prefilteredSpecularCubemapForDebug == null ? lightProbeSize : prefilteredSpecularCubemapForDebug.width;
		FilterMipmap(exposition, rotation, tintColor, irradianceCubemap, sixTextures, prefilteredCubemapSize, encodingHDRParam, sampleCountPerMipmap, maxFilterPass, maxFilterError, cubemapFilterShader, ref filteredLightProbeCubemap, verbose);
		// A cubemap just created by FilterMipmap has no name yet; a reused one keeps its name.
		if (filteredLightProbeCubemap != null && filteredLightProbeCubemap.name == string.Empty)
		{
			filteredLightProbeCubemap.name = "filteredLightProbeCubemap";
		}

		FillPrefilteredSpecularCubemapForDebug();
		return true;
	}

	/// <summary>
	/// Copies each face of each mip from the filtered cubemap into the debug cubemap, which has the
	/// same width because that width chose the filter size. The mip count is the number of halvings
	/// until 0: a width of 512 gives 512, 256 … 1, that is 10 mips.
	/// </summary>
	protected void FillPrefilteredSpecularCubemapForDebug()
	{
		if (prefilteredSpecularCubemapForDebug != null)
		{
			int mipmapCount = 0;
			for (int xSize = prefilteredSpecularCubemapForDebug.width; xSize > 0; xSize = xSize / 2)
			{
				++mipmapCount;
			}

			for (int mipmapIndex = 0; mipmapIndex < mipmapCount; ++mipmapIndex)
			{
				for (int faceIndex = 0; faceIndex < 6; ++faceIndex)
				{
					Color[] pixels = filteredLightProbeCubemap.GetPixels((CubemapFace)faceIndex, mipmapIndex);
					prefilteredSpecularCubemapForDebug.SetPixels(pixels, (CubemapFace)faceIndex, mipmapIndex);
				}
			}

			// Mipmaps are not regenerated, which would overwrite the copied filtered levels.
			prefilteredSpecularCubemapForDebug.Apply(false, false);
		}
	}

	/// <summary>
	/// A rendered capture has no material settings, so fixed values are used: exposure 1, no
	/// rotation and a 0.5 grey tint.
	/// </summary>
	protected bool FilterMipmapFromCapturedCubemap(Cubemap capturedCubemap)
	{
		float exposition = 1.0f;
		float rotation = 0.0f;
		Color tintColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		int prefilteredCubemapSize = prefilteredSpecularCubemapForDebug == null ? lightProbeSize : prefilteredSpecularCubemapForDebug.width;
		FilterMipmap(exposition, rotation, tintColor, capturedCubemap, null , prefilteredCubemapSize, encodingHDRParam, sampleCountPerMipmap, maxFilterPass, maxFilterError, cubemapFilterShader, ref filteredLightProbeCubemap, verbose);

		FillPrefilteredSpecularCubemapForDebug();

		return true;
	}


    /// <summary>
    /// Fills every mip of a square ARGB32 cubemap through cubemapFilterShader; a size mismatch
    /// replaces filteredCubemap, which is returned through the ref. For each mip and each face in
    /// CubemapFace order, the shader is blitted repeatedly with a new _Seed and the decoded results
    /// are summed. The passes stop once the running mean changes by less than maxErrorTreshold, or
    /// after maxPassCount passes. The mean is then re-encoded with a per-pixel exponent and written
    /// into that face and mip.
    /// </summary>
    private static void FilterMipmap(float exposition, float rotation, Color tintColor, Cubemap irradianceCubemap, Texture[] sixTextures, int lightProbeSize, Vector4 encodingHDRParam, int[] sampleCountPerMipmap, int maxPassCount, float maxErrorTreshold, Shader cubemapFilterShader, ref Cubemap filteredCubemap, bool verbose)
    {
        bool useSixFaceCubeMap = sixTextures != null;
        if (filteredCubemap != null && filteredCubemap.width != lightProbeSize)
        {
            DestroyImmediate(filteredCubemap);
            filteredCubemap = null;
        }

        if (filteredCubemap == null)
        {
            filteredCubemap = new Cubemap(lightProbeSize, TextureFormat.ARGB32, true);
        }

        Material cubemapFilterMaterial = new Material(cubemapFilterShader);
        {
            cubemapFilterMaterial.SetFloat(UseSixFaceParameterName, useSixFaceCubeMap ? 1 : 0);
            if (useSixFaceCubeMap)
            {
                for (int index = 0; index < 6; ++index)
                {
                    cubemapFilterMaterial.SetTexture(CubeFaceMaterialTexName[index], sixTextures[index]);
                }
            }
            else
            {
                cubemapFilterMaterial.SetTexture(CubeTextureMaterialTexName, irradianceCubemap);
            }
            cubemapFilterMaterial.SetFloat(ExposureMaterialPropertyName, exposition);
            cubemapFilterMaterial.SetFloat(RotationMaterialPropertyName, rotation);
            cubemapFilterMaterial.SetColor(TintColorMaterialPropertyName, tintColor);
        }

        int xSize = filteredCubemap.width;
        int mipmapCount = 0;
        for (int xxSize = filteredCubemap.width; xxSize > 0; xxSize = xxSize / 2)
        {
            ++mipmapCount;
        }

        for (int mipmapIndex = 0; mipmapIndex < mipmapCount; ++mipmapIndex)
        {
            // Clamped index: with the default eight entries, mip 9 reads entry 7.
            int sampleCount = sampleCountPerMipmap[Math.Min(mipmapIndex, sampleCountPerMipmap.Length - 1)];
            Vector3[] cumulatedFileteredPixelBuffer = new Vector3[xSize * xSize];
            Color[] writeFilteredPixelBuffer = new Color[xSize * xSize];
            // The target and the readback texture match the current mip's size and are freed at
            // the end of each mip.
            RenderTexture captureTarget = RenderTexture.GetTemporary(xSize, xSize, 0, RenderTextureFormat.ARGB32);
			Texture2D captureTexure = new Texture2D(xSize, xSize, TextureFormat.ARGB32, false);

            for (int faceIndex = 0; faceIndex < 6; ++faceIndex)
            {
                cubemapFilterMaterial.SetFloat(FaceIndexParameterName, faceIndex);
                cubemapFilterMaterial.SetFloat(MipmapIndexParameterName, mipmapIndex);
                cubemapFilterMaterial.SetVector(HDRParamParameterName, encodingHDRParam);
                cubemapFilterMaterial.SetFloat(SampleCountParameterName, sampleCount);
                cubemapFilterMaterial.SetFloat(MipmapSizeParameterName, xSize);

                // The sum restarts for every face.
                for (int i = 0; i < cumulatedFileteredPixelBuffer.Length; ++i)
				{
					cumulatedFileteredPixelBuffer[i] = Vector3.zero;
				}

				float maxError = 0.0f;
				uint totalPassCount = 0;
				for (int passIndex = 0; passIndex < maxPassCount; ++passIndex)  
                {
					cubemapFilterMaterial.SetFloat(SeedSizeParameterName, passIndex);

					Graphics.Blit(null, captureTarget, cubemapFilterMaterial);
					{
						RenderTexture.active = captureTarget;
						captureTexure.ReadPixels(new Rect(0, 0, xSize, xSize), 0, 0, false);
						RenderTexture.active = null;
						captureTexure.Apply(false, false);
					}

					Color[] curFilteredPixelBuffer = captureTexure.GetPixels();

					maxError = 0.0f;
					// At pass 0 oldWeight is infinite but unused, since the old mean is then taken
					// as zero.
					float oldWeight = 1.0f / passIndex;
					float newWeight = 1.0f / (passIndex + 1);

					for (int i = 0; i < cumulatedFileteredPixelBuffer.Length; ++i)
                    {
						// Decodes a pass pixel as rgb * alpha^y * x; with the defaults an alpha of
						// 0.5 gives 0.5^2.2 ≈ 0.2176, times 4.594793 ≈ 1.0.
						Vector4 rgbe = new Vector4(curFilteredPixelBuffer[i].r, curFilteredPixelBuffer[i].g, curFilteredPixelBuffer[i].b, curFilteredPixelBuffer[i].a);
						Vector3 rgb = new Vector3(rgbe.x, rgbe.y, rgbe.z) * (float)Math.Pow(rgbe.w, encodingHDRParam.y);
						rgb = rgb * encodingHDRParam.x;


						// The error compares the mean before and after this pass. On pass 0 the
						// old mean is zero, so the first pass ends the loop only if every channel
						// of every pixel is already below the threshold.
						Vector3 oldAccumulateRGB = passIndex > 0 ? cumulatedFileteredPixelBuffer[i] * oldWeight : Vector3.zero;
						Vector3 newAccumulateRGB = cumulatedFileteredPixelBuffer[i] + rgb;
						cumulatedFileteredPixelBuffer[i] = newAccumulateRGB;
						Vector3 accumulatedColor = newAccumulateRGB * newWeight;

						Vector3 deltaRGB = accumulatedColor - oldAccumulateRGB;
						float currentError = (float)Math.Max(Math.Max(Math.Abs(deltaRGB.x), Math.Abs(deltaRGB.y)), Math.Abs(deltaRGB.z));

						maxError = (float)Math.Max(maxError, currentError);
					}
                    ++totalPassCount;

					if (maxError < maxErrorTreshold)
					{
						break;
					}
				}
                // totalPassCount includes the pass that met the threshold.
                float invTotalPassCount = 1.0f / totalPassCount;

				for (int i = 0; i < cumulatedFileteredPixelBuffer.Length; ++i)
				{
                    // Per-pixel dither in [-0.5, 0.5] per channel, taken from three bytes of a
                    // hash of the pixel index; the same pattern repeats on every face and mip.
                    uint localRandomSeed = WangHash((uint)i);
                    uint localRandomSeedR = (localRandomSeed & (0x00ff));
                    uint localRandomSeedG = (localRandomSeed & (0xff00)) >> 8;
                    uint localRandomSeedB = (localRandomSeed & (0xff0000)) >> 16;
                    Vector3 localRandomSeedVector = new Vector3(localRandomSeedR, localRandomSeedG, localRandomSeedB) / 255.0f - new Vector3(0.5f, 0.5f, 0.5f);

                    // Dither strength falls linearly from 1 at mip 0 to 0 at the smallest mip:
                    // with 10 mips, mip 3 gets 6/9.
                    float noise = mipmapCount > 1 ? ((float)(mipmapCount - 1 - mipmapIndex) / (mipmapCount - 1)) : 0;
                    
                    Vector3 averageFilteredRGB = cumulatedFileteredPixelBuffer[i] * invTotalPassCount;

                    // Derive range
                    float minRGBE = 0.004f; // Minimum range correspond to ((256*0.5 - 1) as exponent and 1 as mantissa
                    // The brightest channel, at least 0.004, sets the pixel's range. The exponent
                    // is rounded up to the next 1/255 step, so rangeMult is never below that
                    // channel and stored values stay within 0..1 before dithering. With the
                    // defaults, a brightest channel of 1.0 gives (1/4.594793)^(1/2.2) ≈ 0.5,
                    // rounded up to 128/255. Then rangeMult ≈ 1.0087 and 1.0 is stored as about
                    // 0.991.
                    float rgbeMaxColor = Math.Max(Math.Max(averageFilteredRGB.x, averageFilteredRGB.y), Math.Max(averageFilteredRGB.z, minRGBE));
                    float normalizedGamma = (float)Math.Pow((double)(rgbeMaxColor / encodingHDRParam.x), (double)(1.0f / encodingHDRParam.y));
                    float exponent = (float)Math.Ceiling(normalizedGamma * 255.0f) / 255.0f;
                    float rangeMult = (float)(encodingHDRParam.x * Math.Pow((double)exponent, (double)encodingHDRParam.y));

                    // Dither values
                    // Exponent   :[-0.5;0.5] (corresponding values will be quantify on 1.0f/256.0 scale
                    // Mantissa   :[-0.5;0.5] (corresponding values will be quantify on : 1.0f / (256.0f * rangeMult);

                    Vector3 rgbFilteredColor = new Vector3(averageFilteredRGB.x, averageFilteredRGB.y, averageFilteredRGB.z) / rangeMult +  localRandomSeedVector * (noise/255.0f);

                    writeFilteredPixelBuffer[i] = new Color(rgbFilteredColor.x, rgbFilteredColor.y, rgbFilteredColor.z, exponent);
                }

                filteredCubemap.SetPixels(writeFilteredPixelBuffer, (CubemapFace)faceIndex, mipmapIndex);

				// Also true when the threshold was met on the very last allowed pass.
				if ( totalPassCount == maxPassCount )
				{
					Diagnostics.LogWarning("Done max pass count {0} for mipmap {1} to go below error threshold {2}, error = {3}", totalPassCount, mipmapIndex, maxErrorTreshold, maxError);
				}
                else if (verbose)
				{
					Diagnostics.Log("Done {0} pass out to {1} for mipmap {2} to go below error threshold {3}, error = {4}", totalPassCount, maxPassCount, mipmapIndex, maxErrorTreshold, maxError);
				}

			}

            RenderTexture.ReleaseTemporary(captureTarget);
            captureTarget = null;
			DestroyImmediate(captureTexure);
            // The next mip is half as wide, matching the mip count computed above.
            xSize /= 2;
        }

        DestroyImmediate(cubemapFilterMaterial);
        cubemapFilterMaterial = null;
        // Applied without regenerating mipmaps, so the filtered levels written above are kept.
        filteredCubemap.Apply(false, false);
    }

    /// <summary>
    /// Scrambles the input bits with xor-shifts and multiplications so neighbouring pixel indices
    /// get unrelated values; the uint multiplications wrap modulo 2^32.
    /// </summary>
    private static uint WangHash(uint seed)
    {
        seed = (seed ^ 61) ^ (seed >> 16);
        seed *= 9;
        seed = seed ^ (seed >> 4);
        seed *= 0x27d4eb2d;
        seed = seed ^ (seed >> 15);
        return seed;
    }

    private void ExportFilteredEnvmapToGlobalIlluminationData(GlobalIlluminationData illuminationData)
    {

    }

	/// <summary>
	/// Camera state a capture changes: transform position and rotation, field of view, aspect, near
	/// plane and target texture.
	/// </summary>
	private struct SaveCameraSettings
	{
		private Vector3 position;
		private Quaternion rotation;
		private float fieldOfView;
		private float aspect;
		private float nearPlane;
		private RenderTexture targetTexture;

		public SaveCameraSettings(Camera camera)
		{
			position = camera.transform.position;
			rotation = camera.transform.rotation;
			fieldOfView = camera.fieldOfView;
			nearPlane = camera.nearClipPlane;
			aspect = camera.aspect;
			targetTexture = camera.targetTexture;
		}

		public void AssignToCamera(Camera camera)
		{
			camera.transform.position = position;
			camera.transform.rotation = rotation;
			camera.fieldOfView = fieldOfView;
			camera.aspect = aspect;
			camera.nearClipPlane = nearPlane;
			camera.targetTexture = targetTexture;
		}
	}
}
