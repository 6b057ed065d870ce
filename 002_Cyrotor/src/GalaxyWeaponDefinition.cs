using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using UnityEngine;

/// <summary>
/// Logical definition of a weapon
/// </summary>
public class GalaxyWeaponDefinition : MonoBehaviour 
{
    /// <summary>
    /// The different type of weapon.
    /// </summary>
    public enum WeaponTypeEnum
    {
        Projectile,
        Missile,
        /// <summary>
        /// Beam is the only type with an extra rule: TurretShootOrder warns when a beam order with
        /// shots lasts less than MinimalBeamShotDuration.
        /// </summary>
        Beam
    }

    /// <summary>
    /// The HFX material-level effect that define the weapon or missile
    /// </summary>
    [SerializeField]
    private HxFxEvolverMaterial projectileMaterial;

    /// <summary>
    /// The type of weapon (beam, missile, projectile)
    /// </summary>
    [SerializeField]
    private GalaxyWeaponDefinition.WeaponTypeEnum weaponType;

    /// <summary>
    /// The audio to play when shooting
    /// </summary>
    [SerializeField]
    private AudioMaterial fireAudioMaterial;

    /// <summary>
    /// The audio to play when the weapon will start firing
    /// </summary>
    [SerializeField]
    private AudioMaterial startFiringAudioMaterial;

    /// <summary>
    /// The audio to play when the weapon will stop firing
    /// </summary>
    [SerializeField]
    private AudioMaterial stopFiringAudioMaterial;

    /// <summary>
    /// The logical speed of the projectile (to compute hit time or duration)
    /// It's the visual speed of the projectile it must match, NOT the effect graphic movement that doesn't matter.
    /// </summary>
    [SerializeField]
    private float projectileSpeed = 10f;

    /// <summary>
    /// The range under which no projectile can be launched
    /// </summary>
    [SerializeField]
    private float projectileMinRange = 10f;

    /// <summary>
    /// Only used for beam weapon.
    /// <para>A negative value will cause the beam to be cancelled before the (target.position + shootVector) point.</para>
    /// <para>A positive value will cause the beam to go beyond the same point.</para>
    /// </summary>
    [SerializeField]
    private float beamAdditionalLength = 15f;

    /// <summary>
    /// This may be null when left empty, but TurretShootOrder.ToString reads its name, so a weapon
    /// used in an order needs one.
    /// </summary>
    public HxFxEvolverMaterial ProjectileMaterial
    {
        get
        {
            return this.projectileMaterial;
        }
    }

    /// <summary>
    /// Flight time follows from distance over this speed, so 50 units at the default 10 take 5
    /// seconds.
    /// </summary>
    public float ProjectileSpeed
    {
        get
        {
            return this.projectileSpeed;
        }
    }

    /// <summary>
    /// At the defaults, a shot at exactly the minimum range flies for one second (10 units at speed
    /// 10).
    /// </summary>
    public float ProjectileMinRange
    {
        get
        {
            return this.projectileMinRange;
        }
    }

    /// <summary>
    /// TurretShootOrder.CheckConsistency reads this to pick out beams.
    /// </summary>
    public GalaxyWeaponDefinition.WeaponTypeEnum WeaponType
    {
        get
        {
            return this.weaponType;
        }
    }

    public AudioMaterial FireAudioMaterial
    {
        get
        {
            return this.fireAudioMaterial;
        }
    }

    public AudioMaterial StartFiringAudioMaterial
    {
        get
        {
            return this.startFiringAudioMaterial;
        }
    }

    public AudioMaterial StopFiringAudioMaterial
    {
        get
        {
            return this.stopFiringAudioMaterial;
        }
    }

    public float BeamAdditionalLength
    {
        get
        {
            return this.beamAdditionalLength;
        }
    }
}
