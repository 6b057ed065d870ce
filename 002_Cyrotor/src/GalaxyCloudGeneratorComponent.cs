using System;
using UnityEngine;

/// <summary>
/// Base class of any "GalaxyCloudGenerator" the galaxy generator will call the AddParticles method through a structure
/// that call async the method. The intention is to add entry points in the main thread/server / ... that
/// can be asked to generate more particles outside of the galaxy generation process.
/// </summary>
public class GalaxyCloudGeneratorComponent : Cyrotor.Unity.Framework.Behaviour
{
	/// <summary>
	/// Name of the GalaxyCloud Rendetrer that need this particle generation
	/// </summary>
	public string RendererName = string.Empty;

	/// <returns>the count of particles actually added.</returns>
	public virtual int AddParticles(Color32[] colorBuffer, Vector4 bboxMin, Vector4 bboxMax, int particlePixelCount, GalaxyCloudRenderer renderer)
	{
		return 0;
	}

	public virtual bool NeedRegeneration()
	{
		return false;
	}

	/// <summary>
	/// Writes one particle as four pixels starting at particleIndex * particlePixelCount, so
	/// particlePixelCount must be at least 4 or particles overlap.
	/// </summary>
	protected void EncodeTo(Color32[] colorBuffer, Vector4 bboxMin, Vector4 max8BitValueOverBBoxExtent, Vector4 max16BitValueOverBBoxExtent, int particlePixelCount, int particleIndex, Vector3 sunPosition, Vector3 sunColor, float sunSize, float sunOpacity, byte sunType, float localOpacity)
	{
		int max16BitValue = 0xFFFF;
		float max16BitValueFloat = max16BitValue;
		int max8BitValue = 0xFF;
		float max8BitValueFloat = max8BitValue;
		int lowBits = 0xFF;
		int highBits = 0xFF00;

		// Calculate the target position and color
		int sunX = System.Math.Max(0, System.Math.Min(max16BitValue, (int)((sunPosition.x - bboxMin.x) * max16BitValueOverBBoxExtent.x)));
		// Each axis maps bboxMin..bboxMax onto 0..65535 and clamps points outside; with an extent
		// of 100, an offset of 50 gives 32767.
		int sunY = System.Math.Max(0, System.Math.Min(max16BitValue, (int)((sunPosition.y - bboxMin.y) * max16BitValueOverBBoxExtent.y)));
		int sunZ = System.Math.Max(0, System.Math.Min(max16BitValue, (int)((sunPosition.z - bboxMin.z) * max16BitValueOverBBoxExtent.z)));
		
		// Colour components are clamped to 0..1 before 16-bit scaling, so overbright suns
		// saturate.
		int sunRed = System.Math.Max(0, System.Math.Min(max16BitValue, (int)(sunColor.x * max16BitValueFloat)));
		int sunGreen = System.Math.Max(0, System.Math.Min(max16BitValue, (int)(sunColor.y * max16BitValueFloat)));
		int sunBlue = System.Math.Max(0, System.Math.Min(max16BitValue, (int)(sunColor.z * max16BitValueFloat)));

		int sunIndex = particleIndex * particlePixelCount;
	
		// Size is quantised against the bounding box w range, opacities against 0..1, both to 8
		// bits.
		int sunRadius8Bits = System.Math.Max(0, System.Math.Min(max8BitValue, (int)((sunSize - bboxMin.w)* max8BitValueOverBBoxExtent.w)));

		int sunGalaxyIntensity8Bits = System.Math.Max(0, System.Math.Min(max8BitValue, (int)((sunOpacity) * max8BitValueFloat)));
		int sunLocalIntensity8Bits = System.Math.Max(0, System.Math.Min(max8BitValue, (int)((localOpacity) * max8BitValueFloat)));

		// Each 16-bit value is stored low byte first; the pixels hold X and Y, then Z and red,
		// then green and blue, then radius, local intensity, type and galaxy intensity.
		colorBuffer[sunIndex] = new Color32((byte)(sunX & lowBits), (byte)((sunX & highBits) >> 8 ), (byte)(sunY & lowBits), (byte)((sunY & highBits) >> 8 ));
		colorBuffer[sunIndex + 1] = new Color32((byte)(sunZ & lowBits), (byte)((sunZ & highBits) >> 8 ), (byte)(sunRed & lowBits), (byte)((sunRed & highBits) >> 8 ));
		colorBuffer[sunIndex + 2] = new Color32((byte)(sunGreen & lowBits), (byte)((sunGreen & highBits) >> 8 ), (byte)(sunBlue & lowBits), (byte)((sunBlue & highBits) >> 8 ));
		colorBuffer[sunIndex + 3] = new Color32((byte)sunRadius8Bits, (byte)sunLocalIntensity8Bits, sunType, (byte)sunGalaxyIntensity8Bits);
	}
}
