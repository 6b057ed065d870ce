/*
 * Feeds a renderer's material, per object, the values a shader needs to draw a planetoid from a
 * transform. These are position, up and forward axes, a clamped pop ratio, a radius from the
 * transform's scale and an optional sun position. Setup runs lazily on the first LateUpdate, also
 * in the editor. Each frame then reads the renderer's property block, overwrites these entries and
 * writes it back.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class FakePlanetoidRenderer : MonoBehaviour
{
	/// <summary>
	/// Reading the current block before setting keeps any other properties already on the renderer.
	/// </summary>
	protected void LateUpdate()
	{
		if (!this.loaded)
		{
			this.Load();
		}
		if (this.rendererComponent != null)
		{
			this.rendererComponent.GetPropertyBlock(this.materialPropertyBlock);
			this.materialPropertyBlock.SetVector(FakePlanetoidRenderer.PositionMaterialPropertyId, base.transform.position);
			this.materialPropertyBlock.SetVector(FakePlanetoidRenderer.AxisMaterialPropertyId, base.transform.up);
			this.materialPropertyBlock.SetVector(FakePlanetoidRenderer.OrthogonalAxisMaterialPropertyId, base.transform.forward);
			// Clamped to [0,1] before it reaches the shader.
			float value = (this.popRatio > 0f) ? ((this.popRatio < 1f) ? this.popRatio : 1f) : 0f;
			this.materialPropertyBlock.SetFloat(FakePlanetoidRenderer.PopRatioMaterialPropertyId, value);
			// Radius is the mean length of the three transformed unit axes times
			// scaleToRadiusMultiplier. A scale of (2,4,3) gives mean 3 and, with 0.5, radius 1.5.
			float forwardLength = base.transform.localToWorldMatrix.MultiplyVector(Vector3.forward).magnitude;
			float upLength = base.transform.localToWorldMatrix.MultiplyVector(Vector3.up).magnitude;
			float leftLength = base.transform.localToWorldMatrix.MultiplyVector(Vector3.left).magnitude;
			float averageScale = (forwardLength + upLength + leftLength) / 3f;
			this.materialPropertyBlock.SetFloat(FakePlanetoidRenderer.RadiusMaterialPropertyId, averageScale * this.scaleToRadiusMultiplier);
			// Without an anchor the sun position is not set, and the block keeps whatever value it
			// already held.
			if (this.sunAnchor != null)
			{
				this.materialPropertyBlock.SetVector(FakePlanetoidRenderer.SunPositionMaterialPropertyId, this.sunAnchor.transform.position);
			}
			this.rendererComponent.SetPropertyBlock(this.materialPropertyBlock);
		}
	}
	/// <summary>
	/// Sets loaded even when no Renderer is found on this GameObject, so the lookup is not retried
	/// and LateUpdate writes nothing.
	/// </summary>
	private void Load()
	{
		// Ids are static and shared; the first one's -1 stands for all six because they are
		// resolved together.
		if (FakePlanetoidRenderer.PositionMaterialPropertyId == -1)
		{
			FakePlanetoidRenderer.PositionMaterialPropertyId = Shader.PropertyToID(FakePlanetoidRenderer.PositionMaterialPropertyName);
			FakePlanetoidRenderer.AxisMaterialPropertyId = Shader.PropertyToID(FakePlanetoidRenderer.AxisMaterialPropertyName);
			FakePlanetoidRenderer.OrthogonalAxisMaterialPropertyId = Shader.PropertyToID(FakePlanetoidRenderer.OrthogonalAxisMaterialPropertyName);
			FakePlanetoidRenderer.SunPositionMaterialPropertyId = Shader.PropertyToID(FakePlanetoidRenderer.SunPositionMaterialPropertyName);
			FakePlanetoidRenderer.PopRatioMaterialPropertyId = Shader.PropertyToID(FakePlanetoidRenderer.PopRatioMaterialPropertyName);
			FakePlanetoidRenderer.RadiusMaterialPropertyId = Shader.PropertyToID(FakePlanetoidRenderer.RadiusMaterialPropertyName);
		}
		if (this.materialPropertyBlock == null)
		{
			this.materialPropertyBlock = new MaterialPropertyBlock();
		}
		if (this.rendererComponent == null)
		{
			this.rendererComponent = base.transform.GetComponent<Renderer>();
		}
		if (this.rendererComponent != null)
		{
			this.rendererComponent.GetPropertyBlock(this.materialPropertyBlock);
		}
		this.loaded = true;
	}
	public static readonly string PositionMaterialPropertyName = "_Position";
	public static readonly string AxisMaterialPropertyName = "_Axis";
	public static readonly string OrthogonalAxisMaterialPropertyName = "_OrthogonalAxis";
	public static readonly string SunPositionMaterialPropertyName = "_SunPosition";
	public static readonly string PopRatioMaterialPropertyName = "_PopRatio";
	public static readonly string RadiusMaterialPropertyName = "_Radius";
	[NonSerialized]
	public static int PositionMaterialPropertyId = -1;
	public static int AxisMaterialPropertyId = -1;
	public static int OrthogonalAxisMaterialPropertyId = -1;
	public static int SunPositionMaterialPropertyId = -1;
	public static int PopRatioMaterialPropertyId = -1;
	public static int RadiusMaterialPropertyId = -1;
	[RangeAttribute(0f, 1f)]
	[SerializeField]
	private float popRatio;
	[NonSerialized]
	private bool loaded;
	[NonSerialized]
	private MaterialPropertyBlock materialPropertyBlock;
	[SerializeField]
	private GameObject sunAnchor;
	[NonSerialized]
	private Renderer rendererComponent;
	/// <summary>
	/// Converts the averaged world scale into the shader's radius; 0.5 maps a unit-scaled object to
	/// radius 0.5.
	/// </summary>
	[SerializeField]
	private float scaleToRadiusMultiplier = 0.5f;
}
