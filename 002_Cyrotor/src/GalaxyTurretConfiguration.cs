using UnityEngine;

/// <summary>
/// Configuration of the Turrets (nothing to do with encounter or graphic)
/// </summary>
public class GalaxyTurretConfiguration : MonoBehaviour
{
    // Rank in animation array. Think twice before renaming it, it's refered in the DB
    public enum TurretTypeEnum
    {
        // Special case, managed by default graphic code
        Default, 
        // Special case, managed by MissileWithoutAnimationGraphic : no animation, and use turret graphic to shoot
        MissileWithoutAnimation
    }

    /// <summary>  
    /// Possible types of turret
    /// </summary>    
    public GalaxyTurretConfiguration.TurretTypeEnum TurretType;

    /// <summary>
    /// To change depending on the convention used by the animator.
    /// <para>Rotations are apply following Euler order ZYX for coherence with other animation variables.</para>
    /// </summary>
    [Tooltip("To change depending on the convention used by the animator")]
    public Vector3 ConventionBonePoseEulerAngle;

    /// <summary>
    /// Additional rotation modifier applyed after the Bone Pose
    /// <para>Rotations are apply following Euler order ZYX for coherence with other animation variables.</para>
    /// </summary>
    [Tooltip("Additional rotation modifier applyed after the Bone Pose")]
    public Vector3 GunPoseEulerAngle;

    /// <summary>
    /// To delegate the use of ibis proprtieties and to render the fast and very fast shoot easier
    /// </summary>
    public bool DontUseEventForFastOrVeryFastShoot;

    /// <summary>
    /// How to reorient the gun when idle
    /// </summary>
    [Tooltip("Define the orientation of the gun just before undeploying")]
    public Vector3 GunAlignementIdle = Vector3.forward;

    /// <summary>
    /// The duration of an animation for fast shoot
    /// </summary>
    public static readonly float DefaultAnimationFrameBetweenFastShoot = 10f;

    /// <summary>
    /// The duration of an animation for very fast shoot
    /// </summary>
    public static readonly float DefaultAnimationFrameBetweenVeryFastShoot = 5f;

    /// <summary>
    /// Per-instance value starting from DefaultAnimationFrameBetweenFastShoot. The unit is
    /// animation frames, not seconds.
    /// </summary>
    public float AnimationFrameBetweenFastShoot = 10f;

    /// <summary>
    /// Per-instance counterpart of DefaultAnimationFrameBetweenVeryFastShoot. By default it is half
    /// the fast spacing (5 against 10 frames).
    /// </summary>
    public float AnimationFrameBetweenVeryFastShoot = 5f;

    /// <summary>
    /// One delay shared by fast and very fast shooting, counted in animation frames like the two
    /// spacings above.
    /// </summary>
    public float DelayForFastOrVeryFastShootingInAnimationFrame = 2f;
}
