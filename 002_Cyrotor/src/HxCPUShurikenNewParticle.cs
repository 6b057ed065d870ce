/*
 * Particle spawn record with sequential layout and 4-byte packing: an evolve time float followed
 * by the particle data, in that fixed order.
 */
using System.Runtime.InteropServices;
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct HxCPUShurikenNewParticle
{
	public float EvolveTime;

	public HxShurikenNewParticle Particle;
}
