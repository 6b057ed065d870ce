/*
 * Publishes the texture from one material property as a global shader texture through
 * HxGlobalShaderState, and withdraws it when the settings change or the object is destroyed.
 * Update compares the inspector fields with the values last used. On any difference it resets the
 * old global slot, resolves both property ids again and exports again.
 */
using Cyrotor.Unity.Graphics;
using System;
using UnityEngine;

public class ExportGlobalShaderProperty : MonoBehaviour
{
	public void Start()
	{
		this.InitPropertyIdAndMaterial();
		this.ExportPropertyIFP();
	}

	public void Update()
	{
		// Only the two names and the material reference are compared, so a different texture set
		// inside the same material is not exported again.
		if (this.shaderPropertyIdNameUsed != this.shaderPropertyName || this.materialPropertyNameUsed != this.materialPropertyName || this.materialUsed != this.material)
		{
			// The reset runs before the ids are resolved again, so it clears the slot that was
			// actually exported rather than the new one.
			this.UnExportPropertyIFN();
			this.InitPropertyIdAndMaterial();
			this.ExportPropertyIFP();
		}
	}

	public void OnDestroy()
	{
		this.UnExportPropertyIFN();
		this.materialUsed = null;
		this.shaderPropertyIdNameUsed = string.Empty;
		this.materialPropertyNameUsed = string.Empty;
		this.shaderPropertyId = -1;
		this.materialPropertyId = -1;
	}

	private void InitPropertyIdAndMaterial()
	{
		this.shaderPropertyId = HxGlobalShaderState.PropertyToId(this.shaderPropertyName);
		this.materialPropertyId = HxGlobalShaderState.PropertyToId(this.materialPropertyName);
		this.shaderPropertyIdNameUsed = this.shaderPropertyName;
		this.materialPropertyNameUsed = this.materialPropertyName;
		this.materialUsed = this.material;
	}

	private void UnExportPropertyIFN()
	{
		if (this.propertyExported)
		{
			HxGlobalShaderState.ResetGlobalTexture(this.shaderPropertyId);
			this.propertyExported = false;
		}
	}

	private void ExportPropertyIFP()
	{
		// Nothing is exported when the material is missing or lacks the property. In that case
		// propertyExported stays false and the next reset is skipped.
		if (this.material != null && this.material.HasProperty(this.materialPropertyId))
		{
			Texture texture = this.material.GetTexture(this.materialPropertyId);
			HxGlobalShaderState.SetGlobalTexture(this.shaderPropertyId, texture);
			this.propertyExported = true;
		}
	}

	[SerializeField]
	private Material material;

	[SerializeField]
	private string shaderPropertyName = string.Empty;

	[SerializeField]
	private string materialPropertyName = string.Empty;

	[NonSerialized]
	private bool propertyExported;

	[NonSerialized]
	private int shaderPropertyId = -1;

	[NonSerialized]
	private int materialPropertyId = -1;

	[NonSerialized]
	private Material materialUsed;

	[NonSerialized]
	private string shaderPropertyIdNameUsed = string.Empty;

	[NonSerialized]
	private string materialPropertyNameUsed = string.Empty;
}
