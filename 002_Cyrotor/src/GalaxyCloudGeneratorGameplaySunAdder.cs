#if DEBUG
using Cyrotor.Unity.Debug;
#endif
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

/// <summary>
/// This particle generator produces one particle per gameplay sun. The galaxy cloud renderer will perform blending operation to merge all sources together and produce a final image.
/// </summary>
public class GalaxyCloudGeneratorGameplaySunAdder : GalaxyCloudGeneratorComponent
{
	/// <summary>
	/// Renderer context to use to computer make new values. A context may be shared between peer players. no particuliar purpose otherwise.
	/// </summary>
	[SerializeField]
	private int rendererContextIndex;

	/// <summary>
	/// The client side renderer service we want to monitor.
	/// </summary>
	private IPlanetoidRendererService planetoidRendererService;

	/// <summary>
	/// Any multiplier offset applied to the sun's gameplay intensity. This value allow for customisation for specific rendering devices
	/// </summary>
	public float SunIntensityToParticleIntensity = 1.0f;

	/// <summary>
	/// last revision of the client side renderer service we considered.
	/// </summary>
	private int lastRevision = -1;

	/// <summary>
	/// Has demand for regeneration been issued since the last full generation ?
	/// </summary>
	public override bool NeedRegeneration()
	{
		if (this.planetoidRendererService == null) 
		{
			this.planetoidRendererService = Cyrotor.Unity.Graphics.Services.GetService<IPlanetoidRendererService>(this.rendererContextIndex);
			if ((this.planetoidRendererService != null) && (!this.planetoidRendererService.Loaded)) 
			{
				this.planetoidRendererService = null;
			}
		}
		
		int revision;
		if (this.planetoidRendererService != null) 
		{
			revision = this.planetoidRendererService.Revision;
		} 
		else 
		{
			revision = 0;
		}

		return lastRevision != revision;
	}

	/// <summary>
	/// method by which this component will generate new evolving particles.
	/// </summary>
	/// <param name="colorBuffer">additive color buffer</param>
	/// <param name="bboxMin">bounding box start</param>
	/// <param name="bboxMax">bounding box end</param>
	/// <param name="particlePixelCount">how many pixels are describing a single particle ?</param>
	/// <param name="renderer">which galaxy cloud renderer gets these particles ?</param>
	/// <returns>the count of particles added</returns>
	public override int AddParticles(Color32[] colorBuffer, Vector4 bboxMin, Vector4 bboxMax, int particlePixelCount, GalaxyCloudRenderer renderer)
	{
		if (this.planetoidRendererService == null)
		{
			lastRevision = 0;
			return 0;
		}

		this.lastRevision = this.planetoidRendererService.Revision;

		int max16BitValue = 0xFFFF;
		float max16BitValueFloat = max16BitValue;
		int max8BitValue = 0xFF;
		float max8BitValueFloat = max8BitValue;
		Vector4 bboxExtent = bboxMax - bboxMin;
		Vector4 max16BitValueOverBBoxExtent = new Vector4(max16BitValueFloat / bboxExtent.x, max16BitValueFloat / bboxExtent.y,	max16BitValueFloat / bboxExtent.z, max16BitValueFloat / bboxExtent.w);
		Vector4 max8BitValueOverBBoxExtent = new Vector4(max8BitValueFloat / bboxExtent.x, max8BitValueFloat / bboxExtent.y, max8BitValueFloat / bboxExtent.z, max8BitValueFloat / bboxExtent.w);
		
		int gameplaySuns = 0;

		for (int i = 0, count = this.planetoidRendererService.PlanetoidCount ; i < count ; i++)
		{
			AbstractPlanetoidToRender planetToDraw = this.planetoidRendererService.GetPlanetoidReadOnly(i);

			SunToRender sunToDraw = planetToDraw as SunToRender;

			if (sunToDraw == null)
				continue;

			// Calculate the target position and color
			Vector3 sunColor = new Vector3(
				sunToDraw.GalaxyColor.r,
				sunToDraw.GalaxyColor.g,
				sunToDraw.GalaxyColor.b) * sunToDraw.GalaxyIntensity * SunIntensityToParticleIntensity;

			float sunSize = 1.0f;
			float galaxyOpacity = 0.0f;
			byte sunType = 0;
			float localOpacity = 0.0f;

			Vector3 wsSunPosition = sunToDraw.Position;

			Vector3 heliocentricSunPosition = this.transform.worldToLocalMatrix.MultiplyPoint(wsSunPosition);
			EncodeTo(colorBuffer, bboxMin, max8BitValueOverBBoxExtent, max16BitValueOverBBoxExtent, particlePixelCount, gameplaySuns, heliocentricSunPosition, sunColor, sunSize, galaxyOpacity, sunType, localOpacity);
			gameplaySuns++;
		}

		return gameplaySuns;
	}

	protected override void OnDestroy() 
	{
		this.planetoidRendererService = null;
	}
}
