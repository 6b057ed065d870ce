/*
 * Sound source particle record with sequential layout and 4-byte packing; its fields add up to 48
 * bytes (4+4+12+8+4+8+4+4), so any reordering or inserted field changes the layout.
 */
using System.Runtime.InteropServices;
using UnityEngine;
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct HxSoundSourceParticle
{
	public int SoundTypeIndex;

	public uint UniqueId;

	public Vector3 Pos;

	public Vector2 Direction;

	public uint EvolverMaterialIndex;

	public Vector2 Up;

	public uint padding1;

	public float Speed;
}
