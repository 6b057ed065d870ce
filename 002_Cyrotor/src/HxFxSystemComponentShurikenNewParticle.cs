/*
 * Defines the record for a newly spawned particle and a component that adds such particles from
 * the CPU through a generic particle adder. The component wraps each particle with its evolve time
 * before handing it to the base adder. It supplies a validation rule for those wrapped particles.
 * It also keeps a counter that hands out unique ids from a high starting value, and Restart resets
 * that counter.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

using Cyrotor;
using Cyrotor.Unity.Graphics;
using StringBuilder = System.Text.StringBuilder;

using Diag = Cyrotor.Unity.Graphics.Diagnostics;

/// <summary>
/// Sequential layout with 4-byte packing fixes field order and offsets: the instance fields total
/// 100 bytes, and the static flag constants take no space. Reordering or retyping a field changes
/// that layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct HxShurikenNewParticle
{
    /// <summary>
    /// Bit values for the Flag field, occupying bits 0 to 5.
    /// </summary>
    public static readonly int OneFrameParticleFlag         = 1 << 0;
    public static readonly int LocalParticleFlag            = 1 << 1;
    public static readonly int IgnoreShieldParticleFlag     = 1 << 2;
    public static readonly int StoppedByShieldParticleFlag  = 1 << 3;
    public static readonly int TargetIdEncodeSubEvolver     = 1 << 4;
    public static readonly int MissTargetParticleFlag       = 1 << 5;

    public int EvolverMaterialIndex;
    public UInt32 UniqueId;
    public Vector3 Pos;
    public Vector3 Direction;
    public Vector3 Up;
    public float Speed;
    public float LifetimeMultiplier;
    public float SizeMultiplier;
    public float Rotate;
    public Vector4 Color;
    public float OpacityMultiplier;
    public float StartLifetime;
    public float Tachymeter;
    public int CentroidId;
    public int Flag;
    public int TargetId;

    /// <summary>
    /// Color.white converts to the Vector4 (1, 1, 1, 1). UniqueId and EvolverMaterialIndex stay 0,
    /// which ValidateParticle rejects, so callers must set both.
    /// </summary>
    public static HxShurikenNewParticle CreateDefaultHxShurikenNewParticle()
    {
        return new HxShurikenNewParticle
        {
            UniqueId            = 0,
            EvolverMaterialIndex = 0,
            Pos                 = Vector3.zero,
            Direction           = Vector3.forward,
            Up                  = Vector3.up,
            Speed               = 0.0f,
            LifetimeMultiplier  = 1.0f,
            SizeMultiplier      = 1.0f,
            Rotate              = 0.0f,
            Color               = UnityEngine.Color.white,
            OpacityMultiplier   = 1.0f,
            StartLifetime       = 0.0f,
            Tachymeter          = 0.0f,
            CentroidId          = 0,
            Flag                = 0,
            TargetId            = 0
        };
    }
};

public class HxFxSystemComponentShurikenNewParticle : HxFxComponentGenericCPUParticleAdder<HxCPUShurikenNewParticle>
{
    /// <summary>
    /// CPU-added particles take ids from this value upward, 2 ids per particle.
    /// </summary>
    static readonly uint FirstCPUParticleUniqueId = 4000000000;

    static readonly uint UniqueIdCountPerParticle = 2;

    uint uniqueIdForCPUParticle = FirstCPUParticleUniqueId;

    /// <summary>
    /// Returns the current id and reserves two consecutive ids. uint addition wraps under default
    /// unchecked arithmetic, so after 147,483,648 calls the next id returned is 0, which
    /// ValidateParticle rejects.
    /// </summary>
    public uint GetNewParticleUniqueId()
    {
        uint ret = uniqueIdForCPUParticle;
        uniqueIdForCPUParticle += UniqueIdCountPerParticle;
        return ret;
    }

    public override void Restart()
    {
        base.Restart();

        // Resets the counter to its first value, so ids handed out before Restart can be handed
        // out again.
        uniqueIdForCPUParticle = FirstCPUParticleUniqueId;
    }

    public bool AddParticle(HxShurikenNewParticle particle, float evolveTime, HxFxEvolverDescriptor evolver)
    {
        HxCPUShurikenNewParticle shurikenParticle = new HxCPUShurikenNewParticle
        {
            EvolveTime = evolveTime,
            Particle = particle
        };

        return base.AddParticle(shurikenParticle, evolver);
    }

    protected override HxCPUShurikenNewParticle DefaultValue()
    {
        HxCPUShurikenNewParticle ret = new HxCPUShurikenNewParticle();
        return ret;
    }

    protected override bool ValidateParticle(HxCPUShurikenNewParticle particle)
    {
        // Direction and Up must be unit vectors within 0.01 of length 1, so a length of 1.005
        // passes and 1.02 fails. UniqueId and EvolverMaterialIndex must be non-zero, and the
        // evolve time, speed, lifetime and size values must be non-negative.
        return particle.Particle.UniqueId != 0
            && particle.EvolveTime >= 0.0f
            && Math.Abs(particle.Particle.Direction.magnitude - 1.0f) < 0.01
            && Math.Abs(particle.Particle.Up.magnitude - 1.0f) < 0.01
            && particle.Particle.Speed >= 0.0f
            && particle.Particle.EvolverMaterialIndex != 0
            && particle.Particle.StartLifetime >= 0.0f
            && particle.Particle.LifetimeMultiplier >= 0.0f
            && particle.Particle.SizeMultiplier >= 0.0f;
    }
};
