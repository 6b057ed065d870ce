/*
 * Fades the tint alpha of this object's child materials according to their distance from a chosen
 * camera. Start records the starting alpha of each child renderer material that has a _TintColor
 * property. Update then sets each alpha to that starting value times a factor. The factor goes
 * linearly from AlphaFactorMin at RangeValueMin to AlphaFactorMax at RangeValueMax.
 */
using UnityEngine;

public class FadeCloseToCamera : MonoBehaviour
{
	public Camera Camera;
	public float AlphaFactorMax = 1f;
	public float RangeValueMax;
	public float RangeValueMin;
	public float AlphaFactorMin;

	private Transform objectTransform;
	private Transform cameraTransform;
	
	private System.Collections.Generic.Dictionary<Material, float> materialsToFade;

	public void Start()
	{
		// Bad settings are only logged; the component carries on with them.
		if (this.Camera == null)
		{
			Debug.LogError("[FadeCloseToCamera] No camera defined");
		}

		if (RangeValueMax <= RangeValueMin)
		{
			Debug.LogError("[FadeCloseToCamera] Range value min must be lower than range value max");
		}

		objectTransform = this.gameObject.transform;
		cameraTransform = this.Camera.transform;

		materialsToFade = new System.Collections.Generic.Dictionary<Material, float>();

		var psList = this.gameObject.GetComponentsInChildren<ParticleSystem>();
		if (psList != null)
		{
			for (int iPS = 0; iPS < psList.Length; ++iPS)
			{
				var currentPS = psList[iPS];
				Renderer currentPSRenderer = currentPS.GetComponent<Renderer>();
				// Renderer.material gives this renderer its own material instance, so fading it
				// does not change the shared asset.
				if (currentPSRenderer.material.HasProperty("_TintColor"))
				{
					Color upMatCol = currentPSRenderer.material.GetColor("_TintColor");
					materialsToFade.Add(currentPSRenderer.material, upMatCol.a);
				}
			}
		}
		// Particle system renderers also appear in this list, so the indexer below overwrites
		// their entries instead of calling Add, which would throw on a duplicate key.
		var rendererList = this.gameObject.GetComponentsInChildren<Renderer>();
		if (rendererList != null)
		{
			for (int iR = 0; iR < rendererList.Length; ++iR)
			{
				var currentR = rendererList[iR];
				if (currentR.material.HasProperty("_TintColor"))
				{
					Color upMatCol = currentR.material.GetColor("_TintColor");
					materialsToFade[currentR.material] = upMatCol.a;
				}
			}
		}
	}
	
	public void Update()
	{
		if (null != this.Camera)
		{
			float distance = Vector3.Distance(objectTransform.position, cameraTransform.position);

			float colorMult = 1.0f;
			// When RangeValueMax equals RangeValueMin, these two branches catch every distance, so
			// the division below never sees a zero range.
			if (distance >= RangeValueMax)
			{
				colorMult = AlphaFactorMax;
			}
			else if (distance <= RangeValueMin)
			{
				colorMult = AlphaFactorMin;
			}
			else
			{
				//AlphaFactorMin AlpheFactorMax
				//rangeMin to rangeMax
				//<=> 0 to 1
				float distRange = RangeValueMax - RangeValueMin;
				// Example: with a range of 2 to 10, factors of 0 to 1 and a distance of 6, this
				// gives (6 - 2) / 8 = 0.5, so the factor is 0.5.
				float percentageWidthCurrentDist = (distance - RangeValueMin) / distRange;
				colorMult = percentageWidthCurrentDist * (AlphaFactorMax - AlphaFactorMin) + AlphaFactorMin;
			}

			foreach (var kvp in materialsToFade)
			{
				var col = kvp.Key.GetColor("_TintColor");
				// Scales from the recorded alpha, not the current one, so the fade does not
				// compound across frames.
				col.a = kvp.Value * colorMult;
				kvp.Key.SetColor("_TintColor", col);
			}
		}
	}
}
