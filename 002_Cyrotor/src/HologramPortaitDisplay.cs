/*
 * Extends the portrait display with hologram material data and an optional reflection. After the
 * base refresh, the quad size is passed to the display material. When reflection is enabled, the
 * quality level is above the threshold and HxFxPlugin is not in safe mode, a second texture shows
 * the same render texture region through its own copy of a material loaded from Resources.
 */
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class HologramPortaitDisplay : AnimatedPortraitDisplay
{
	public bool EnableReflection;

	public string ReflectionMaterialPath = "Materials/GUI/HologramAnimatedPortraitBluredMat";

	/// <summary>
	/// Compared strictly: the default 4 needs quality level 5 or higher.
	/// </summary>
	public int MinimalQualitySettingsToDisplayReflection = 4;

	public AgePrimitiveTexture AgeReflectionTexture;

	private AgeTransform reflectionTextureTransform;

	private Material actualReflectionMaterial;

	/// <summary>
	/// Remembers a failed Resources load so the error is logged once and the load is not retried.
	/// </summary>
	private bool loadReflectionMaterialPathFailed;

	private AgeTransform ReflectionTextureTransform
	{
		get
		{
			if (reflectionTextureTransform == null && AgeReflectionTexture != null)
			{
				reflectionTextureTransform = AgeReflectionTexture.GetComponent<AgeTransform>();
			}
			return reflectionTextureTransform;
		}
	}

	public override void Refresh()
	{
		base.Refresh();
		Vector2 size = base.AgeTransform.Position.size;
		if (ActualMaterial != null)
		{
			ActualMaterial.SetVector("_HologramQuadSize", new Vector4(size.x, size.y, 0f, 0f));
		}
		bool showReflection = EnableReflection && QualitySettings.GetQualityLevel() > MinimalQualitySettingsToDisplayReflection;
		showReflection = showReflection && !HxFxPlugin.UseSafeMode;
		if (showReflection && AgeReflectionTexture != null)
		{
			if (actualReflectionMaterial == null)
			{
				Material orLoadMaterial = null;
				if (!loadReflectionMaterialPathFailed)
				{
					orLoadMaterial = Resources.Load<Material>(ReflectionMaterialPath);
					if (orLoadMaterial == null)
					{
						Diagnostics.LogError("Unable to load material {0}", ReflectionMaterialPath);
						loadReflectionMaterialPathFailed = true;
					}
				}
				if (orLoadMaterial == null)
				{
					return;
				}
				// A private copy is made so the per-portrait vectors set below do not change the
				// shared asset.
				actualReflectionMaterial = new Material(orLoadMaterial);
				actualReflectionMaterial.name = orLoadMaterial.name + "_Copy";
			}
			if (!(Portrait == null) && !(Portrait.Renderer == null))
			{
				Rect renderedPosition = base.AgeTransform.GetRenderedPosition();
				// Uses the same column mapping as the main portrait, so the reflection samples
				// this portrait's region of the renderer's texture.
				Portrait.Renderer.SetMaterialProperties(actualReflectionMaterial, renderedPosition, Portrait.Index);
				actualReflectionMaterial.SetFloat("_LegacyMode", Portrait.LegacyMode ? 1f : 0f);
				actualReflectionMaterial.SetVector("_HologramQuadSize", new Vector4(size.x, size.y, 0f, 0f));
				AgeReflectionTexture.MainMaterial = actualReflectionMaterial;
				AgeReflectionTexture.Texture = Portrait.Renderer.RenderTexture;
			}
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		HidePortrait();
		Unbind();
	}
}
