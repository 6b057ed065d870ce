using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// It is an asset that creates a collision sphere for the given ships but that is also responsible to launch FX effect
/// in case of ... hit ... such that a collision is the experience.
/// </summary>
public class GalaxyModuleShield : GalaxyModule
{
    /// <summary>
    /// States of the shield state machine.
    /// </summary>
    public enum ShieldStateEnum
    {
        Entry = 0,
        Loaded,
        NotThere,
        Arrived,
        Deployed,
        Deactivated
    }

    /// <summary>
    /// The default shield for empty ships or player without a shield component.
    /// </summary>
    [SerializeField]
    private HxFxShieldData defaultShieldData;
    private HxFxShieldData shieldData;
    private int blinkCount;

    ShieldStateEnum state = ShieldStateEnum.Entry;
    HxFxShieldData currentShieldData;
    private int blinkDoneCount;

    /// <remarks>
    /// Custom arrival time code... The difference is Galaxy particle systems are already dispatched through the hierarchy, 
    /// making them inaccessible to a simple approach of scripting. This module has the opportunity to create a list from where
    /// it is placed dynamically, then modify the emission states of effects
    /// </remarks>
    private float arriveInTime = float.MaxValue;
    private float leaveInTime = float.MaxValue;

    /// <remarks>
    /// Custom deploy time. It is now possible to have a deployment dynamically.
    /// </remarks>
    private float deployInTime = float.MaxValue;

    /// <remarks>
    /// Custom charged time. It is possible to specify via a component to charge and not charge.
    /// </remarks>
    private bool shieldPowered = true;

    /// <summary>
    /// Returns the power status of the shield.
    /// Empty implementation: uncharge both player A and player B shield, shield module disappears.
    /// Implement a shield that needs to acquire power on their own, the deploy time must reset to +inf
    /// for instance after a discharge.
    /// </summary>
    public bool ShieldPowered
    {
        // Changing power runs the state machine immediately once loaded. Before that, the change
        // is only stored.
        get { return shieldPowered; }
        set 
        { 
            if(value != shieldPowered)
            {
                shieldPowered = value;
                if (Loaded)
                {
                    this.AllStepsStateMachine();
                }
            } 
        }
    }

    /// <remarks>
    /// Custom activation. It is now possible to have a deployment dynamically.
    /// </remarks>
    private bool shieldActivated = true;

    /// <summary>
    /// Returns the activation status of the shield.
    /// Empty implementation: deactivate both player A and player B shield, shield module disappears.
    /// </summary>
    public bool ShieldActivated
    {
        get { return shieldActivated; }
        set
        {
            if (value != shieldActivated)
            {
                shieldActivated = value;
                if (Loaded)
                {
                    this.AllStepsStateMachine();
                }
            }
        }
    }

    /// <summary>
    /// Returns the information that have to be placed in FX HxFxCollider components.
    /// </summary>
    public HxFxShieldData ShieldData
    {
        get { return shieldData; }
        set
        {
            // Runs the state machine directly. Before Load it returns at once, and Load then
            // replaces a null value with the default data.
            if(value != shieldData)
            {
                shieldData = value;
                this.AllStepsStateMachine();
            }
        }
    }

    /// <summary>
    /// Orders the shield to blink: launch the blink FX, play the sound then comes back to normal.
    /// </summary>
    public void Blink()
    {
        // Counter compared against blinkDoneCount in the Deployed state.
        blinkCount++;
    }

    /// <summary>
    /// Deploys the shield within a time from now.
    /// </summary>
    public void DeployIn(float time)
    {
        float currentTime = this.CurrentTime(false);
        deployInTime = currentTime + time;
    }

    protected virtual void Update()
    {
        AllStepsStateMachine();
    }

    #region GalaxyModuleProcedural implements

    /// <summary>
    /// Arrive and leave only store dates here. Update applies them on the next frame.
    /// </summary>
    protected override void OnArriveIn(float time)
    {
        base.OnArriveIn(time);

        arriveInTime = CurrentTime(false) + time;

        if (leaveInTime < arriveInTime)
        {
            leaveInTime = float.MaxValue;
        }
    }

    protected override void OnLeaveIn(float time)
    {
        base.OnLeaveIn(time);

        leaveInTime = CurrentTime(false) + time;

        if (arriveInTime > leaveInTime)
        {
            arriveInTime = -1.0f;
        }
    }

    protected override void ForceArrivedStatusNow(bool arrived)
    {
        base.ForceArrivedStatusNow(arrived);

        // Arrival at 0 means any non-negative FX time is inside the window.
        if (arrived)
        {
            arriveInTime = 0.0f;
            if (leaveInTime < arriveInTime)
            {
                leaveInTime = float.MaxValue;
            }
        }
        else
        {
            leaveInTime = 0.0f;
            if (leaveInTime < arriveInTime)
            {
                arriveInTime = -1.0f;
            }
        }
    }

    protected override void Load()
    {
        // Audio emitter bind...
        this.AudioEmitter = this.GetComponent<AudioEmitter>();
        // The emitter may sit on this object or on any parent.
        if (this.AudioEmitter == null)
        {
            this.AudioEmitter = GetComponentInParent<AudioEmitter>();
        }

        // If the FX service is not registered yet, a coroutine retries every frame until it loads.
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
    #endregion

    /// <summary>
    /// State machine implementation:
    /// Handle various status (Entry, Loaded, NotThere, Arrived, Deployed, Activated, NotActivated) by making time advance
    /// from TimeParameter deltaTime and time (from the internal timer of the state machine). The goal is to centralize
    /// reactions to all scripts to let any script that is interested to change the state machine.
    /// </summary>
    private void AllStepsStateMachine()
    {
        // Setters can call this before the FX system is bound.
        if (!Loaded)
        {
            return;
        }

        var currentTime = this.CurrentTime(true);
        var currentDeltaTime = this.GetCurrentDeltaTime(true);
        ShieldStateEnum startState;
        // Steps repeat until the state stops changing, so one call can go Entry, Loaded, Arrived,
        // Deployed. The cap of twenty stops endless switching, and reaching it logs an error.
        int nbIterations = 20;
        int nbIterationDone = 0;
        do
        {
            startState = state;
            OneStepStateMachine(currentTime, currentDeltaTime);
            nbIterationDone++;
        } while (startState != state && nbIterationDone < nbIterations);

        if (nbIterationDone >= nbIterations)
        {
            Diagnostics.LogError("[{0}] In {1}, there is something wrong happening in the state machine, {2} transition has been done", this.GetType(), this.name, nbIterationDone);
        }
    }

    private void OneStepStateMachine(float currentTime, float currentDeltaTime)
    {
        switch(this.state)
        {
            // Initialization blah blah
            case ShieldStateEnum.Entry:
                if (Loaded)
                    state = ShieldStateEnum.Loaded;
                break;
            // Do nothing until arrived in
            case ShieldStateEnum.Loaded:
                // The presence window is half-open: [arriveInTime, leaveInTime).
                if (currentTime >= arriveInTime && currentTime < leaveInTime)
                {
                    state = ShieldStateEnum.Arrived;
                }
                else
                {
                    state = ShieldStateEnum.NotThere;
                }
                break;
            // Do nothing while leaved not in
            case ShieldStateEnum.NotThere:
                if (currentTime >= arriveInTime && currentTime < leaveInTime)
                {
                    state = ShieldStateEnum.Arrived;
                }
                break;
            // Wait for the deploy date then lauch the boost fx according to data information
            case ShieldStateEnum.Arrived:
                if (currentTime < arriveInTime || currentTime >= leaveInTime)
                {
                    state = ShieldStateEnum.NotThere;
                    this.currentShieldData = null;
                }
                else if (currentTime >= deployInTime && this.shieldData != null && shieldPowered)
                {
                    this.SetCurrentShieldData(this.shieldData);
                    // The boost FX starts as far in as the deploy moment lies inside this frame,
                    // never more than one delta. Deploy at 10.00, now 10.03, delta 0.05 gives
                    // 0.03. A deploy long past gives 0.05.
                    float timeSpan = System.Math.Max(0, System.Math.Min(currentDeltaTime, currentTime - deployInTime));
                    this.LaunchBoostFx(shieldData, timeSpan);
                    // Blinks requested before deployment are dropped rather than replayed after
                    // the boost.
                    this.blinkDoneCount = this.blinkCount; // To avoid a blink during boost animation

                    state = ShieldStateEnum.Deployed;
                }
                break;
            // Actually done what is expected from initialization of the shield (posted both from ship initialization and a new shield equipment change)
            case ShieldStateEnum.Deployed:
                // Leaving clears the data on the collider and plays the collapse FX.
                if (currentTime < arriveInTime || currentTime >= leaveInTime)
                {
                    state = ShieldStateEnum.NotThere;
                    this.LaunchCollapseFx(this.currentShieldData, currentDeltaTime);
                    this.SetCurrentShieldData(null);
                }
                else if (currentTime < deployInTime || !shieldPowered)
                {
                    // Clamped to [0, delta] as on deploy. Losing power leaves the future-date term
                    // negative, so the span is 0.
                    float timeSpan = System.Math.Max(0, System.Math.Min(currentDeltaTime, deployInTime - currentTime));
                    this.LaunchCollapseFx(this.currentShieldData, timeSpan);
                    this.SetCurrentShieldData(null);
                    state = ShieldStateEnum.Arrived;
                }
                else if (!shieldActivated)
                {
                    this.SetCurrentShieldData(null);
                    state = ShieldStateEnum.Deactivated;
                }
                else if (this.currentShieldData != this.shieldData)
                {
                    if (this.shieldData == null)
                    {
                        this.LaunchCollapseFx(this.currentShieldData, currentDeltaTime);
                        state = ShieldStateEnum.Arrived;
                        // Since collapse fx are the only fx, update the current shield data here to match logic in Arrived.
                        SetCurrentShieldData(shieldData);
                    }
                    else
                    {
                        this.LaunchBoostFx(this.shieldData, currentDeltaTime);
                        // Since boost fx are the only fx, update the current shield data here to match logic in Arrived.
                        SetCurrentShieldData(shieldData);
                    }
                }
                else if (this.blinkDoneCount != this.blinkCount)
                {
                    this.LaunchBoostFx(this.shieldData, currentDeltaTime);
                    this.blinkDoneCount = this.blinkCount;
                }

                break;
            case ShieldStateEnum.Deactivated:
                // Only activation is checked here. If the ship left meanwhile, the next loop step
                // in Deployed moves to NotThere.
                if (shieldActivated)
                {
                    state = ShieldStateEnum.Deployed;
                    this.SetCurrentShieldData(this.shieldData);
                }
                break;
        }

    }

    private void SetCurrentShieldData(HxFxShieldData shieldData)
    {
        this.currentShieldData = shieldData;
        if (this.fxSystemCollider != null)
        {
            this.fxSystemCollider.ShieldData = shieldData;
        }
    }

    private void LaunchBoostFx(HxFxShieldData shieldData, float evolveTime)
    {
        if (shieldData == null)
        {
            return;
        }

        if (this.fxSystemCollider != null && this.particleAdder != null && shieldData.ShieldBoost != null)
        {
            // Both FX need the collider and the particle adder. The sound is posted even when
            // either is missing.
            this.LaunchFx(shieldData.ShieldBoost, shieldData.Offset, evolveTime);
        }

        PostAudioEmitterEvent(shieldData.ShieldBoostAudio);
    }

    private void LaunchCollapseFx(HxFxShieldData shieldData, float evolveTime)
    {
        if(shieldData == null)
        {
            return;
        }

        if (this.fxSystemCollider != null && this.particleAdder != null && shieldData.ShieldCollapse != null)
        {
            this.LaunchFx(shieldData.ShieldCollapse, shieldData.Offset, evolveTime);
        }

        PostAudioEmitterEvent(shieldData.ShieldCollapseAudio);
    }

    /// <summary>
    /// Utility function that create a shuriken new particle with data correctly set up to launch a FX.
    /// </summary>
    /// <param name="fx"></param>
    /// <param name="localPos"></param>
    /// <param name="evolveTime"></param>
    private void LaunchFx(HxFxEvolverMaterial fx, Vector3 localPos, float evolveTime)
    {
        var particle = HxShurikenNewParticle.CreateDefaultHxShurikenNewParticle();
        particle.Direction = this.direction;
        // Pos takes the shield data's offset, not a world position, and the particle is flagged as
        // local.
        particle.Pos = localPos;
        particle.Up = this.up;
        particle.Speed = 0.0f;  // Another boost FX could be designed with height in shield size
        particle.LifetimeMultiplier = 1.0f;
        particle.Color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
        particle.EvolverMaterialIndex = fx.Index;
        // Each particle needs a fresh id from the adder.
        particle.UniqueId = this.particleAdder.GetNewParticleUniqueId();
        particle.TargetId = 0;
        // Ties the particle to the collider found during Load.
        particle.CentroidId = this.fxSystemCollider.ParameterIndex;
        particle.Flag = HxShurikenNewParticle.LocalParticleFlag;

        this.particleAdder.AddParticle(particle, evolveTime, fx.Evolver);
    }

    private Vector3 direction = new Vector3(0.0f, 1.0f, 0.0f);
    private Vector3 up = new Vector3(0.0f, 0.0f, 1.0f);

    [SerializeField]
    [HideInInspector]
    private int rendererContextIndex = 1;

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
        // The threshold doubles after each warning, so warnings come at 100, 200, 400, 800 failed
        // frames and so on.
        int warnLoopWarning = 100;
        // Stops once loaded, or once LoadCalled turns false.
        while (!Loaded && LoadCalled)
        {
            if(!TryToGetServiceThenLoad())
            {
                ++warnIndex;
                if(warnIndex % warnLoopWarning == 0)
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

    private void Load(IHxFxSystem fxSystem)
    {
        particleAdder = fxSystem.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();
        if (particleAdder == null)
        {
            Diagnostics.LogError("[{0}] In {1}, Unable to find component {2} in fxSystem {3}", this.GetType(), this.name, typeof(HxFxSystemComponentShurikenNewParticle).ToString(), fxSystem.FxSystemName);
        }

        hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
        if (hxFxSystemTimeParameter == null)
        {
            Diagnostics.LogError("[{0}]In {1}, Unable to find component {2} in fxSystem {3}", this.GetType(), this.name, typeof(HxFxSystemAbstractTimeParameter).ToString(), fxSystem.FxSystemName);
        }

        // Arrived leave in depends on the current time...
        arriveInTime += this.CurrentTime(true);
        leaveInTime += this.CurrentTime(true);
        deployInTime += this.CurrentTime();

        // Search for one and only one HxFxCollider
        Transform parent = this.transform;
        // GetComponentInParent also checks this transform. A collider is accepted only when its
        // object also carries an IGalaxyTarget. Otherwise the search goes on from that collider's
        // parent.
        while (fxSystemCollider == null && parent != null)
        {
            fxSystemCollider = parent.GetComponentInParent<HxFxCollider>();
            if (fxSystemCollider == null)
            {
                // Logged only when no HxFxCollider exists anywhere above.
                Diagnostics.LogError("[{0}] In {1}, Unable to find component {2}", this.GetType(), this.name, typeof(HxFxCollider));
                parent = null;
            }
            else if (fxSystemCollider.transform.GetComponent<IGalaxyTarget>() == null)
            {
                parent = fxSystemCollider.transform.parent;
                fxSystemCollider = null;
            }
            else
            {
                fxSystemCollider.Load();
            }
        }

        // A value set through ShieldData before loading takes priority over the default.
        if (this.shieldData == null)
        {
            this.shieldData = this.defaultShieldData;
        }

        Loaded = true;
    }

    private float CurrentTime(bool checkTimeParameter = true)
    {
        return hxFxSystemTimeParameter != null ? (float)hxFxSystemTimeParameter.CurrentTime : 0.0f;
    }

    private float GetCurrentDeltaTime(bool checkTimeParameter = true)
    {
        return hxFxSystemTimeParameter != null ? hxFxSystemTimeParameter.CurrentDeltaTime : 0.0f;
    }

    private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;
    private HxFxCollider fxSystemCollider;

    private HxFxSystemComponentShurikenNewParticle particleAdder;
}
