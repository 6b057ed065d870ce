using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// Clase destined to hold updating the HxFx fx system world.
/// Since thrusters requires data gathered at update time, Starflood doesn't allow to apply FX already computed in fx scene graph (such as memories or anything else).
/// Let's recompute them in module scene graph.
/// </summary>
public class GalaxyModuleThruster : GalaxyModule, IGalaxyModuleThruster
{
    [SerializeField]
    private int rendererContextIndex = 1;

    /// <summary>
    /// To enable the user to pick from the HxFx editor.
    /// </summary>
    public int RendererContextIndex
    {
        get { return rendererContextIndex; }
    }

    [SerializeField]
    private string thrusterType = "Small";
    /// <summary>
    /// Determines the thruster type.
    /// Must be the same of the corresponding component in the ship module component referential.
    /// GalaxyShipDynamicsComponent has two settings, RotationalThrusters and Thrusters monothrusters components. Set this property here to the correct one for this module.
    /// </summary>
    public string ThrusterType
    {
        get { return thrusterType; }
    }

    [SerializeField]
    private float translationThrustMultiplier = 1.0f;
    [SerializeField]
    private float rotationalThrustMultiplier = 1.0f;

    protected HxFxSystemComponentShurikenNewParticle ParticleAdder
    {
        get { return particleAdder; }
    }

    [SerializeField]
    private Cyrotor.Unity.Graphics.HxFxEvolverMaterial[] thrusterMaterials;
    [SerializeField]
    private float timeBetweenThrust;
    [SerializeField]
    private string animatorPropertyNameMove = string.Empty;
    [SerializeField]
    private float minThrustToApplyMoveAnimation = 0.01f;
    [SerializeField]
    private string animatorPropertyNameBoost = string.Empty;
    [SerializeField]
    private float minThrustToApplyBoostAnimation = 0.9f;

    /// <summary>
    /// Set thrust data (should be at rendering time!), no audio applied since it is far too intrusive if there are a lot of ships and thruster fxs on screen.
    /// </summary>
    /// <param name="worldDirection"></param>
    /// <param name="intensity"></param>
    void IGalaxyModuleThruster.SetThrustData(Vector3 worldDirection, float intensity)
    {
        this.translationThrustWorldDirection = worldDirection;
        this.translationThrustIntensity = intensity;
    }

    /// <summary>
    /// Set thrust data (should be at rendering time!), no audio applied since it is far too intrusive if there are a lot of ships and thruster fxs on screen.
    /// </summary>
    /// <param name="worldAxis"></param>
    /// <param name="intensity"></param>
    void IGalaxyModuleThruster.SetRotationalThrustData(Vector3 worldAxis, float intensity)
    {
        this.rotationalThrustWorldAxis = worldAxis;
        this.rotationalThrustIntensity = intensity;
    }

    protected override void Load()
    {
        if (!TryToGetServiceThenLoad())
        {
            StartCoroutine(WaitForRendererService());
        }

        base.Load();
    }

    protected override void AttemptToLoadWhileLoadCalledButNotYetLoaded()
    {
        TryToGetServiceThenLoad();
    }

    protected void Update()
    {
        // Stays null until the FX service has been found and Load has run.
        if (this.particleAdder == null)
        {
            return;
        }

        // Very like a timer on its own, but only when we are supposed to be in arriveInTimeUnity - leaveInTimeUnity
        float currentTime = this.CurrentTime();
        // Unlike the other modules, both ends of the window are inclusive here. Both start at -1
        // and Unity time is non-negative, so nothing is emitted before the first arrive.
        float unityTime = UnityEngine.Time.time;
        if (unityTime < arriveInUnityTime || unityTime > leaveInUnityTime)
        {
            return;
        }

        // First handle the view of the engine, based on global translation thrust data
        if (currentTime > lastThrustDate + timeBetweenThrust)
        {
            lastThrustDate = currentTime;

            HxShurikenNewParticle particle = HxShurikenNewParticle.CreateDefaultHxShurikenNewParticle();
            Vector3 zDir = transform.forward;
            Vector3 xDir = Vector3.Cross(zDir, transform.up);
            // If forward is parallel to the local up, the side axis falls back to world up, then
            // to world X.
            if(xDir.sqrMagnitude < 0.001f)
            {
                xDir = Vector3.Cross(zDir, new Vector3(0.0f, 1.0f, 0.0f));
                if (xDir.sqrMagnitude < 0.001f)
                {
                    xDir = Vector3.Cross(zDir, new Vector3(1.0f, 0.0f, 0.0f));
                }
            }
            xDir.Normalize();

            Vector3 yDir = Vector3.Cross(xDir, zDir).normalized;

            // Translation part... is equal to z component alone
            float translationDot = 0.0f;
            float dotZ = Vector3.Dot(zDir, translationThrustWorldDirection);
            // Only thrust along the nozzle's forward counts. Intensity 0.8 straight ahead gives
            // 0.8. Backwards thrust gives a negative value, clamped later to the weakest material.
            translationDot = translationThrustIntensity * translationThrustMultiplier * dotZ;

            // Rotation part
            float rotationDot = 0.0f;
            // Needs a parent transform. The vector points from this nozzle to the parent's
            // position.
            Vector3 pos2ObjectReferential = -(transform.position - transform.parent.position); // arg context -> pos other, object -> other pov and pos object (0) AND we need the opposite...
            Vector3 forceInducedAxis = Vector3.Cross(zDir, pos2ObjectReferential);
            float dotForceInducedAxis = Vector3.Dot(forceInducedAxis, this.rotationalThrustWorldAxis);
            // The nozzle contributes as far as its forward direction crossed with that offset
            // lines up with the requested rotation axis.
            rotationDot = rotationalThrustIntensity * rotationalThrustMultiplier * dotForceInducedAxis;

            // The sum is clamped to [0, 1] before choosing a material.
            Cyrotor.Unity.Graphics.HxFxEvolverMaterial material = GetThrusterMaterial(System.Math.Min(1.0f, System.Math.Max(0.0f, translationDot + rotationDot)));
            if (material != null)
            {
                // Intensity 0.8 gives a speed of 8.
                float speed = translationThrustIntensity * 10.0f; // Around 8
                float lifeTimeMultiplier = 0.0f; // The thrust is shorter for impulse - actually bullet - technology like...

                particle.Direction = zDir;
                // A world position, unlike the shield's local offset.
                particle.Pos = transform.position;
                particle.Up = yDir;
                particle.Speed = speed;
                particle.LifetimeMultiplier = lifeTimeMultiplier;
                particle.EvolverMaterialIndex = material.Index;
                particle.UniqueId = this.ParticleAdder.GetNewParticleUniqueId();
                particle.CentroidId = hxFxCollider.ParameterIndex;

                this.ParticleAdder.AddParticle(particle, this.CurrentDeltaTime(), material.Evolver);
            }
        }

        // Second handle the animation part if an animator is present (based on z component only)
        if (engineAnimator != null)
        {
            // The animation uses translation thrust only; rotation does not affect it.
            Vector3 zDir = transform.forward;
            float translationDot = 0.0f;
            float dotZ = Vector3.Dot(zDir, translationThrustWorldDirection);
            translationDot = translationThrustIntensity * translationThrustMultiplier * dotZ;

            // In the animator, slowType is active as reminding state, and on top if high thrust, it active boostVisual
            if (animatorPropertyNameMoveId != -1)
            {
                // The thruster is active
                engineAnimator.SetBool(animatorPropertyNameMoveId, translationDot > this.minThrustToApplyMoveAnimation);
            }

            // The two bools are independent. With the default thresholds of 0.01 and 0.9, a thrust
            // of 0.95 sets both.
            if (animatorPropertyNameBoostId != -1)
            {
                // The thruster is active more than the required threshold
                engineAnimator.SetBool(animatorPropertyNameBoostId, translationDot > this.minThrustToApplyBoostAnimation);
            }
        }
    }

    /// <summary>
    /// Sets the active and desactive ranges for setting particles.
    /// </summary>
    private float arriveInUnityTime = -1.0f;
    private float leaveInUnityTime = -1.0f;

    protected virtual void Load(IHxFxSystem fxSystem)
    {
        particleAdder = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();
        hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();

        // Search for a HxFxCollider, and if none is found add it here
        hxFxCollider = transform.GetComponent<HxFxCollider>();
        // A collider is added when missing, because every particle needs its ParameterIndex.
        if (hxFxCollider == null)
        {
            hxFxCollider = transform.gameObject.AddComponent<HxFxCollider>();
            hxFxCollider.SetRendererContextIndex(this.RendererContextIndex);
        }

        // Check that the layer is correctly set as present in used camera culling mask
        var usedCamera = fxSystem.GetUsedCamera(this.rendererContextIndex);
        // A layer the FX camera does not render is reported but not corrected.
        if ((1 << this.gameObject.layer & usedCamera.cullingMask) == 0)
        {
            Diagnostics.LogError("The thruster module {0} has a layer ({1}), but the camera used ({2}) doesn't contains this layer", this.name, LayerMask.LayerToName(this.gameObject.layer), usedCamera.name);
        }

        // Create the hash for the animator property
        if (animatorPropertyNameMove.Length > 0)
        {
            animatorPropertyNameMoveId = UnityEngine.Animator.StringToHash(animatorPropertyNameMove);
        }
        if (animatorPropertyNameBoost.Length > 0)
        {
            animatorPropertyNameBoostId = UnityEngine.Animator.StringToHash(animatorPropertyNameBoost);
        }

        if (animatorPropertyNameMoveId != -1 || animatorPropertyNameBoostId != -1)
        {
            // Bind an animator, and send warning if none is found
            this.engineAnimator = null;
            Transform cpt = this.transform;
            // The search starts at this transform and climbs until some ancestor carries an
            // Animator.
            while (engineAnimator == null && cpt != null)
            {
                // We do not need this module has not already been loaded once, so it does not matter if
                // the animator is inside this game object instance hierarchy or outside of it.
                engineAnimator = cpt.GetComponent<Animator>();
                if (engineAnimator == null)
                {
                    // If there is no animator, we climb the hierarchy
                    cpt = cpt.parent;
                }
            }

            // the module should apply an animation but there is no animator...
            if (this.engineAnimator == null)
            {
                Diagnostics.LogError("In {0}, an animator is needed but no one is found", this.name);
            }
        }

        Loaded = true;
    }
    protected float CurrentTime()
    {
        return hxFxSystemTimeParameter != null ? (float)hxFxSystemTimeParameter.CurrentTime : 0.0f;
    }
    protected float CurrentDeltaTime()
    {
        return hxFxSystemTimeParameter != null ? (float)hxFxSystemTimeParameter.CurrentDeltaTime : 0.0f;
    }

    #region GalaxyModuleProcedural implements
    protected override void OnArriveIn(float time)
    {
        // Arrival is measured on Unity time.
        arriveInUnityTime = UnityEngine.Time.time + time;

        // A leave scheduled before the new arrival is dropped so the window is not left empty.
        if (leaveInUnityTime < arriveInUnityTime)
        {
            leaveInUnityTime = float.MaxValue;
        }
    }

    protected override void OnLeaveIn(float time)
    {
        leaveInUnityTime = UnityEngine.Time.time + time;

        // An arrival at or after the new leave counts as already arrived.
        if (arriveInUnityTime >= leaveInUnityTime)
        {
            arriveInUnityTime = -1.0f;
        }
    }
    #endregion

    private Cyrotor.Unity.Graphics.HxFxEvolverMaterial GetThrusterMaterial(float powerFactor)
    {
        if (this.thrusterMaterials != null && this.thrusterMaterials.Length > 0)
        {
            // powerFactor is expected in [0, 1], so the index stays in range. With 5 materials and
            // 0.6, round(2.4) gives index 2. Math.Round sends midpoints to the even index.
            int idx = (int)System.Math.Round(((this.thrusterMaterials.Length - 1) * powerFactor));

            return this.thrusterMaterials[idx];
        }

        return null;
    }

    /// <summary>
    /// It is supposed that FX system will be alive after this module.
    /// The goal is to identify at which time the module starts playing... necessary to prevent the module to play before an arriveIn has been informed.
    /// </summary>
    private float lastThrustDate = -1.0f;

    protected HxFxSystemComponentShurikenNewParticle particleAdder;

    private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;

    private Vector3 translationThrustWorldDirection;
    private float translationThrustIntensity;
    private Vector3 rotationalThrustWorldAxis;
    private float rotationalThrustIntensity;
    private HxFxCollider hxFxCollider;

    private Animator engineAnimator;
    private int animatorPropertyNameMoveId = -1;
    private int animatorPropertyNameBoostId = -1;

    private bool TryToGetServiceThenLoad()
    {
        IHxFxSystem fxSystem = Services.GetService<IHxFxSystem>(rendererContextIndex);
        if (fxSystem != null)
        {
            Load(fxSystem);

            return true;
        }

        return false;
    }

    private IEnumerator WaitForRendererService()
    {
        int warnIndex = 0;
        int warnLoopWarning = 100;
        while (!Loaded && LoadCalled)
        {
            if (!TryToGetServiceThenLoad())
            {
                ++warnIndex;
                // The threshold doubles after each warning, so warnings come at 100, 200, 400, 800
                // failed frames and so on.
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.",
                        typeof(IHxFxSystem).ToString(), RendererContext.ToString(this.rendererContextIndex), this.GetType().ToString(), this.gameObject.name, warnIndex);
                }

                yield return null;
            }
        }

        yield break;
    }
}
