using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;

/// <summary>
/// This module controls all embedded particle systems in game object hierarchies from where it is present in hierarchy.
/// Galaxy asset workflow allows to embed particle systems but since Galaxy presents ship assets once for player A and once
/// for player B, operations on them are systematic... Thus, module GalaxyModuleShipsVisualEffects allows to specify particle
/// system type and time to start/stop the emission of it for player A and for player B.
/// </summary>
public class GalaxyModuleParticleSystemController : GalaxyModule
{
    /// <summary>
    /// Last state pushed to the particle systems; Update touches them only when the computed signal
    /// differs from this.
    /// </summary>
    private ParticleSystem[] particleSystems;
    private bool currentEnableEmission;

    /// <remarks>
    /// Custom arrival time code... The difference is Galaxy particle systems are already dispatched through the hierarchy, 
    /// making them inaccessible to a simple approach of scripting. This module has the opportunity to create a list from where
    /// it is placed dynamically, then modify the emission states of effects
    /// </remarks>
    private float arriveInTime = float.MaxValue;
    private float leaveInTime = float.MaxValue;

    #region GalaxyModuleProcedural implements

    /// <summary>
    /// Pins the presence window so it holds from now on, and applies it in the same call rather
    /// than waiting a frame.
    /// </summary>
    protected override void ForceArrivedStatusNow(bool arrived)
    {
        base.ForceArrivedStatusNow(arrived);

        if (arrived)
        {
            // With leave at float.MaxValue and arrival in the past, any non-negative Time.time is
            // inside the window.
            arriveInTime = -1.0f;
            leaveInTime = float.MaxValue;
        }
        else
        {
            // Both bounds lie in the past, so the window is already closed.
            arriveInTime = -2.0f;
            leaveInTime = -1.0f;
        }

        Update();
    }

    protected override void OnArriveIn(float time)
    {
        base.OnArriveIn(time);

        arriveInTime = this.CurrentTime() + time;

        // A leave scheduled before the new arrival is dropped so the window is not left empty.
        if (leaveInTime < arriveInTime)
        {
            leaveInTime = float.MaxValue;
        }

        Update();
    }

    protected override void OnLeaveIn(float time)
    {
        base.OnLeaveIn(time);

        leaveInTime = CurrentTime() + time;

        // An arrival later than the new leave counts as already arrived, so the window runs from
        // now until the leave.
        if (arriveInTime > leaveInTime)
        {
            arriveInTime = -1.0f;
        }

        Update();
    }

    #endregion

    protected override void Load()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>(true);

        var currentTime = this.CurrentTime();
        // The window is half-open: emission is on from arriveInTime up to, not including,
        // leaveInTime.
        currentEnableEmission = currentTime >= arriveInTime && currentTime < leaveInTime;

        // Reset current status
        this.ApplyEnableEmission(currentEnableEmission);

        base.Load();

        Loaded = true;
    }

    protected virtual void Update()
    {
        var currentTime = this.CurrentTime();
        // Same half-open window as in Load.
        var signal = currentTime >= arriveInTime && currentTime < leaveInTime;
        if (signal != currentEnableEmission)
        {
            currentEnableEmission = signal;
            this.ApplyEnableEmission(currentEnableEmission);
        }
    }

    private void ApplyEnableEmission(bool enableEmission)
    {
        if (this.particleSystems != null)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // If the system is not already in the wanted state (maybe the gameplay wants to avoid some conflict)
                if (particleSystems[i].emission.enabled != enableEmission)
                {
                    var emission = particleSystems[i].emission;
                    emission.enabled = enableEmission;
                }
            }
        }
    }

    private float CurrentTime()
    {
        return Time.time;
    }
}
