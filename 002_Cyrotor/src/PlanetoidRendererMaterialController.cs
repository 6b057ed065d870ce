/*
 * Feeds inspector-set shading values and textures to a PlanetoidRenderer on a parent or, failing
 * that, a child, and writes them every frame into that renderer's MaterialPropertyBlock along with
 * the option mask. Start finds the renderer and resolves the shader property ids once. If no
 * renderer is found, the component disables itself, so Update never runs; Update assumes the
 * renderer exists.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PlanetoidRendererMaterialController : MonoBehaviour
{
	#region Serializable Fields
	[SerializeField]
	private float alpha = 1f;

	[SerializeField]
	private float depthAmount = 0f;

	[SerializeField]
	private float diffuseAmount = 1f;

	[SerializeField]
	private float illumAmount = 0f;

	[SerializeField]
	private Texture2D depth = null;

	[SerializeField]
	private Texture2D illum = null;

	[SerializeField]
	private int optionMask = 0;
	#endregion

	#region Fields
	/// <summary>
	/// These property ids are static, so all controllers share them. Each Start that finds a
	/// renderer rewrites them with the same values.
	/// </summary>
	private static int alphaPropertyId;
	private static int depthAmountPropertyId;
	private static int depthPropertyId;
	private static int illumPropertyId;
	private static int illumAmountPropertyId;
	private static int diffuseAmountPropertyId;

	private PlanetoidRenderer planetoidRenderer;
	#endregion

	#region Methods
	private void Start()
	{
		this.planetoidRenderer = this.transform.GetComponentInParent<PlanetoidRenderer>();
		if (this.planetoidRenderer == null)
		{
			this.planetoidRenderer = this.transform.GetComponentInChildren<PlanetoidRenderer>();
		}

		if (this.planetoidRenderer != null)
		{
			PlanetoidRendererMaterialController.alphaPropertyId = Shader.PropertyToID("_Alpha");
			PlanetoidRendererMaterialController.depthAmountPropertyId = Shader.PropertyToID("_DepthAmount");
			PlanetoidRendererMaterialController.depthPropertyId = Shader.PropertyToID("_Depth");
			PlanetoidRendererMaterialController.illumPropertyId = Shader.PropertyToID("_Illum");
			PlanetoidRendererMaterialController.diffuseAmountPropertyId = Shader.PropertyToID("_DiffuseAmount");
			PlanetoidRendererMaterialController.illumAmountPropertyId = Shader.PropertyToID("_IllumAmount");
		}
		else
		{
			this.enabled = false;
		}
	}

	private void Update()
	{
		// The block belongs to the planetoid renderer, so these values reach its draws rather than
		// a material asset. Because they are written every frame, inspector edits take effect at
		// run time.
		MaterialPropertyBlock materialPropertyBlock = this.planetoidRenderer.MaterialPropertyBlock;
		materialPropertyBlock.SetFloat(PlanetoidRendererMaterialController.alphaPropertyId, this.alpha);
		materialPropertyBlock.SetFloat(PlanetoidRendererMaterialController.depthAmountPropertyId, this.depthAmount);
		materialPropertyBlock.SetFloat(PlanetoidRendererMaterialController.illumAmountPropertyId, this.illumAmount);
		materialPropertyBlock.SetFloat(PlanetoidRendererMaterialController.diffuseAmountPropertyId, this.diffuseAmount);

		// A null texture writes nothing, so whatever the block already holds for _Depth (and
		// below, _Illum) is left as is rather than cleared.
		if (this.depth != null)
		{
			materialPropertyBlock.SetTexture(PlanetoidRendererMaterialController.depthPropertyId, this.depth);
		}

		if (this.illum != null)
		{
			materialPropertyBlock.SetTexture(PlanetoidRendererMaterialController.illumPropertyId, this.illum);
		}

		this.planetoidRenderer.ChangeOptionMask(this.optionMask);
	}
	#endregion
}
