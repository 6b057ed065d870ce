/*
 * Names the 18 primitive layers both as indices and as single-bit masks, where each mask value is
 * 1 shifted left by the matching index; Count equals the number of Index values, and IndexToMask
 * converts from index to mask.
 */
using System;

using UnityEngine;

public static class PrimitiveLayer
{
	public static readonly Int32 Count = 18;

	public static PrimitiveLayer.Mask IndexToMask(PrimitiveLayer.Index index)
	{
		// The shift runs on Int32 and is then cast to the UInt64 mask, so PathPoint (12) gives
		// 4096, which equals Mask.PathPoint.
		return (PrimitiveLayer.Mask)(1 << (Int32)index);
	}

	public enum Index
	{
		Default = 0, 
		Debug = 1, 
		PlanetOrbit = 2, 
		MoonOrbit = 3, 
		Line = 4, 
		Planet = 5, 
		Moon = 6, 
		Sun = 7, 
		GalaxyCloud = 8, 
		VisibilityRange = 9, 
		FOW = 10, 
		Dash = 11, 
		PathPoint = 12, 
		CurvedLine = 13, 
		PastEncounter = 14, 
		EconomicScanViewBackground = 15, 
		QuestMarker = 16,
		High = 17,
	}

	[Flags]
	public enum Mask : UInt64
	{
		Default = 1UL, 
		Debug = 2UL, 
		PlanetOrbit = 4UL, 
		MoonOrbit = 8UL, 
		Line = 16UL, 
		Planet = 32UL, 
		Moon = 64UL, 
		Sun = 128UL, 
		GalaxyCloud = 256UL, 
		VisibilityRange = 512UL, 
		FOW = 1024UL, 
		Dash = 2048UL, 
		PathPoint = 4096UL, 
		CurvedLine = 8192UL,
		PastEncounter = 16384UL, 
		EconomicScanViewBackground = 32768UL, 
		QuestMarker = 65536UL,
		High = 131072UL,
	}
}
