/*
 * Turns a launch request from the base shooter into new particles for the fx system's
 * particle-adding component, one per projectile material. Load must run first, since it caches
 * that component, which AddParticleNow uses both for a unique id and to add each particle. The
 * particle is built in world space from the launch matrix and the serialized multipliers. It can
 * then be bound to a target collider and moved into the local space of the nearest collider up the
 * transform hierarchy. Fade-in and fade-out launches swap in the fade evolver and keep the
 * projectile's material index in TargetId.
 */
using System;
using UnityEngine;
using Cyrotor.Unity.Graphics;

public class HxFxParticleShooter : HxFxAbstractParticleShooter
{
    // For editor use only.
    [SerializeField, HideInInspector]
    private bool showParticleStatus   = false;

    [SerializeField, HideInInspector]
    private bool showAdvancedStatus   = false;

    [SerializeField, HideInInspector]
    private bool showTimeRelatedStatus = false;

    [SerializeField, HideInInspector]
    private bool showFadeRelatedStatus = false;


    public enum PredefinedTagName { Destruction, Damage, Hull, MainLogo, Weapon, ShieldDeactivation };

    [HideInInspector]
    public HxFxEvolverMaterial ProjectileMaterial;

    /// <summary>
    /// When this array has at least one entry it replaces ProjectileMaterial in AddParticleNow, and
    /// each entry gets its own particle.
    /// </summary>
    [HideInInspector]
    public HxFxEvolverMaterial[] ProjectileMaterials;

    /// <summary>
    /// When true, AddParticleNow copies the launch duration into the particle's LifetimeMultiplier
    /// and lifetimeMultiplier is ignored; e.g. a duration of 2.5 gives a LifetimeMultiplier of 2.5.
    /// </summary>
    [Tooltip("Bind the particle life time automaticly to the lifeTimeMultiplier received by particle. Needed for fade")]
    [SerializeField, HideInInspector]
    private bool bindLifetimeMultiplierToParticleDuration = false;

    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the old field name when assets load.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("customFloat1")]
    [SerializeField, HideInInspector]
    private float lifetimeMultiplier = 1.0f;

    [SerializeField, HideInInspector]
    private float sizeMultiplier = 1.0f;

    [SerializeField, HideInInspector]
    private UnityEngine.Color colorMultiplier = UnityEngine.Color.white;

    [SerializeField, HideInInspector]
    private float opacityMultiplier = 1.0f;

    /// <summary>
    /// The local conversion also needs an IHxFxCollider found up the hierarchy. When it applies,
    /// the particle's position and axes are stored relative to that collider and flagged as local.
    /// </summary>
    [Tooltip("Launch fx locally to the collider. At false it is usefull for moving sub evolved Fx.")]
    [SerializeField, HideInInspector]
    private bool launchLocallyIfp = true;

    /// <summary>
    /// Optional. When it carries an IHxFxCollider, that collider's ParameterIndex becomes the
    /// particle's TargetId.
    /// </summary>
    [SerializeField, HideInInspector]
    private GameObject target;

    /// <summary>
    /// Set by Load; supplies each particle's unique id and receives every added particle.
    /// </summary>
    private HxFxSystemComponentShurikenNewParticle particleAdder = null;
    /// <summary>
    /// Found lazily on the first launch and then cached; while none is found, the search repeats on
    /// each launch.
    /// </summary>
    private IHxFxCollider hxFxCollider = null;

    #region Multiplier properties

    public float LifetimeMultiplier
    {
        get { return lifetimeMultiplier; }
        set
        {
            lifetimeMultiplier = value;
        }
    }

    public float SizeMultiplier
    {
        get { return sizeMultiplier; }
        set
        {
            sizeMultiplier = value;
        }
    }

    public Color ColorMultiplier
    {
        get { return colorMultiplier; }
        set
        {
            colorMultiplier = value;
        }
    }

    public float OpacityMultiplier
    {
        get { return opacityMultiplier; }
        set
        {
            opacityMultiplier = value;
        }
    }
    #endregion

    /// <summary>
    /// Hands the base class the particle flag it uses for sub-evolve launches.
    /// </summary>
    protected override int FlagSubEvolve()
    {
        return HxShurikenNewParticle.OneFrameParticleFlag;
    }

    protected override int FlagTargetIdEncodeSubEvolver()
    {
        return HxShurikenNewParticle.TargetIdEncodeSubEvolver;
    }

    /// <summary>
    /// Caches the particle-adding component of the fx system; if it is missing, only an error is
    /// logged and particleAdder stays null.
    /// </summary>
    protected override void Load(IHxFxSystem fxSystem)
    {
        base.Load(fxSystem);

        particleAdder = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();
        if (particleAdder == null)
        {
            Diagnostics.LogError("In {0}, Unable to find component {1} in fxSystem {2}", name, typeof(HxFxSystemComponentShurikenNewParticle).ToString(), fxSystem.FxSystemName);
        }
    }

    protected override void AddParticleNow(double duration, Matrix4x4 localToWorldMatrix, float speed, float evolveTime, int baseParticleFlag, float startLifetime, float tachymeter, ParticleType particleType)
    {
        // One particle value is filled once and reused for every projectile material below, so all
        // copies share the same UniqueId.
        var particleToAdd = new HxShurikenNewParticle();
        
        particleToAdd.UniqueId          = particleAdder.GetNewParticleUniqueId();
        // Direction and Up are the matrix's forward and up axes; Pos is the base Offset placed by
        // the matrix.
        particleToAdd.Direction         = localToWorldMatrix.MultiplyVector(Vector3.forward);
        particleToAdd.Pos               = localToWorldMatrix.MultiplyPoint(Offset);
        particleToAdd.Up                = localToWorldMatrix.MultiplyVector(Vector3.up);
        particleToAdd.Speed             = speed;
        particleToAdd.LifetimeMultiplier    = bindLifetimeMultiplierToParticleDuration ? (float)duration : lifetimeMultiplier;
        particleToAdd.SizeMultiplier    = sizeMultiplier;
        particleToAdd.Rotate            = 0.0f;
        particleToAdd.Color             = new Vector4(colorMultiplier.r, colorMultiplier.g, colorMultiplier.b, colorMultiplier.a);
        particleToAdd.OpacityMultiplier = opacityMultiplier;
        particleToAdd.StartLifetime     = startLifetime;
        particleToAdd.Tachymeter        = tachymeter;
        particleToAdd.CentroidId        = 0;
        particleToAdd.Flag              = baseParticleFlag;
        particleToAdd.TargetId          = 0;

        // If the target's collider has no impact unique id yet (0), one is created through the fx
        // system of this renderer context. The collider is also loaded before its ParameterIndex
        // is read.
        if(target != null)
        {
            var otherCollider = target.GetComponent<IHxFxCollider>();
            if(otherCollider != null)
            {
                if(otherCollider.ColliderImpactUniqueId == 0)
                {
                    var fxSystemService = Services.GetService<IHxFxSystem>(rendererContextIndex);
                    otherCollider.CreateColliderImpactUniqueId(fxSystemService);
                }

                if(! otherCollider.Loaded)
                {
                    otherCollider.Load();
                }

                particleToAdd.TargetId = otherCollider.ParameterIndex;
            }
        }

        if (hxFxCollider == null)
        {
            // Walks from this transform up through its parents and stops at the first one that has
            // an IHxFxCollider.
            for (var parent = transform; (hxFxCollider == null) && (parent != null); parent = parent.parent)
            {
                hxFxCollider = parent.GetComponent<IHxFxCollider>();
            }
        }

        if (hxFxCollider != null)
        {
            // Loading is tried first. The branch below re-checks Loaded and leaves the particle in
            // world space while it is still false.
            if(!hxFxCollider.Loaded)
            {
                hxFxCollider.Load();
            }

            if (hxFxCollider.Loaded && launchLocallyIfp)
            {
                particleToAdd.CentroidId = hxFxCollider.ParameterIndex;

                // Converts the world-space values into the collider's local space. Direction and
                // Up are renormalized because the inverse transform may scale them, and CentroidId
                // records which collider the values are relative to.
                Matrix4x4 worldToLocalMatrix = hxFxCollider.WorldToLocalMatrix;
                particleToAdd.Pos       = worldToLocalMatrix.MultiplyPoint(particleToAdd.Pos);
                particleToAdd.Direction = worldToLocalMatrix.MultiplyVector(particleToAdd.Direction).normalized;
                particleToAdd.Up        = worldToLocalMatrix.MultiplyVector(particleToAdd.Up).normalized;

                particleToAdd.Flag |= HxShurikenNewParticle.LocalParticleFlag;
            }
        }

        // Main evolve.
        var hasMultipleProjectile = ProjectileMaterials != null && ProjectileMaterials.Length > 0;
        var materialEvolveCount   = hasMultipleProjectile ? ProjectileMaterials.Length : 1;

        for (int materialEvolveIndex = 0; materialEvolveIndex < materialEvolveCount; ++ materialEvolveIndex)
        {
            var projectileMaterial = hasMultipleProjectile ? ProjectileMaterials[materialEvolveIndex] : ProjectileMaterial;
            if(projectileMaterial == null)
            {
                continue;
            }

            var projectileEvolver  = projectileMaterial ? projectileMaterial.Evolver : null;
            
            particleToAdd.EvolverMaterialIndex = projectileMaterial ? projectileMaterial.Index : 0; 
            // A material index of 0 is treated as no material, so nothing is added for it.
            if (particleToAdd.EvolverMaterialIndex == 0)
            {
                continue;
            }

            // For fades, the projectile's material index moves into TargetId and the fade
            // material's evolver and index take its place. The lifetime becomes the duration, and
            // TargetIdEncodeSubEvolver marks what TargetId now holds. These writes stay on the
            // reused particle, where later iterations overwrite EvolverMaterialIndex and, for
            // fades, TargetId.
            if(particleType == ParticleType.fadeIn)
            {
                projectileEvolver                   = fadeInMaterial.Evolver;

                particleToAdd.TargetId              = particleToAdd.EvolverMaterialIndex;
                particleToAdd.EvolverMaterialIndex  = fadeInMaterial.Index;
                particleToAdd.LifetimeMultiplier    = (float)duration;
                particleToAdd.Flag |= HxShurikenNewParticle.TargetIdEncodeSubEvolver;
            }

            if (particleType == ParticleType.fadeOut)
            {
                projectileEvolver                   = fadeOutMaterial.Evolver;

                particleToAdd.TargetId              = particleToAdd.EvolverMaterialIndex;
                particleToAdd.EvolverMaterialIndex  = fadeOutMaterial.Index;
                particleToAdd.LifetimeMultiplier    = (float)duration;
                particleToAdd.Flag |= HxShurikenNewParticle.TargetIdEncodeSubEvolver;
            }

            particleAdder.AddParticle(
                particleToAdd,
                evolveTime,
                projectileEvolver);
        }
    }
}
