/*
 * Serializable light source particle record with sequential layout and 4-byte packing, so field
 * order fixes the memory layout: 12+4+12+4 for position, type, direction and encoded data, 16 for
 * the two Vector2 fields, 16 for the color and 16 for the last four 4-byte fields, 80 bytes in
 * all; reordering or inserting fields changes it.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
[Serializable]
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct HxLightSourceParticle
{
	public Vector3 Pos;

	public uint ParticleType;

	public Vector3 Direction;

	public uint EncodedData;

	public Vector2 Up;

	public Vector2 Size;

	public Vector4 Color;

	public uint UniqueId;

	public float Roughness;

	public float Metallic;

	public float Range;
}
