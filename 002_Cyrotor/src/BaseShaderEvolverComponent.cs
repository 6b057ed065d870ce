/*
 * Drives one global shader float between 0 and 1 over time, so shaders reading that property fade
 * in or out. In play mode, Start or Update begins the evolution when autoStart is set.
 * StartOrReverse records a start time and a direction, and GetCurrentValue derives the value from
 * elapsed time on every frame. Reversing partway shifts startTime so the value carries on from
 * where it was. In edit mode the inspector value is pushed instead.
 */
using UnityEngine;
using Cyrotor.Unity.Graphics;
using System.Collections;

[ExecuteInEditMode]
public class BaseShaderEvolverComponent : MonoBehaviour
{
    public delegate void ShaderEvolverDelegate(BaseShaderEvolverComponent shaderEvolver);
    /// <summary>
    /// Raised from StartOrReverse according to the direction it ends with: StartShow when forward,
    /// StartHide otherwise.
    /// </summary>
    public ShaderEvolverDelegate StartShow;
    public ShaderEvolverDelegate StartHide;

    [SerializeField]
    private string shaderPropertyName = string.Empty;
    [SerializeField]
    private float shaderEvolveTime = 3f;
    [SerializeField]
    private bool start0To1 = true;
    [SerializeField, Range(0f, 1f)]
    private float valueInEditMode = 1f;
    [SerializeField]
    private float autoStartEvolveDelay = 0f;
    [SerializeField]
    private float shaderEvolveDelay = 0f;
    [SerializeField]
    private bool autoStart = false;

    private float startTime = 0f;
    private bool forward = true;
    private bool started = false;

    public float AutoStartEvolveDelay
    {
        get { return autoStartEvolveDelay; }
    }
    public float ShaderEvolveDelay
    {
        get { return shaderEvolveDelay; }
    }
    public bool AutoStart
    {
        get { return autoStart; }
    }
    public bool Started
    {
        get { return started; }
    }

    public virtual IEnumerator Start()
    {
        if (autoStart && !started)
        {
            StartOrReverse(start0To1, autoStartEvolveDelay);
        }
        yield break;
    }

    public void Reset()
    {
        startTime = Time.time;
        HxGlobalShaderState.SetGlobalFloat(shaderPropertyName, GetCurrentValue());
        started = false;
    }

    public void Update()
    {
        if (Application.isPlaying)
        {
            if (!started && autoStart)
            {
                StartOrReverse(start0To1, autoStartEvolveDelay);
            }
            if (started)
            {
                HxGlobalShaderState.SetGlobalFloat(shaderPropertyName, GetCurrentValue());
            }
            else
            {
                // Until started, the property is held at the starting end: 0 when going forward
                // and 1 otherwise.
                HxGlobalShaderState.SetGlobalFloat(shaderPropertyName, start0To1 ? 0f : 1f);
            }
            return;
        }
        HxGlobalShaderState.SetGlobalFloat(shaderPropertyName, valueInEditMode);
    }

    public void StartOrReverse(bool forward)
    {
        StartOrReverse(forward, shaderEvolveDelay);
    }

    public void ForceStatus(bool forward)
    {
        this.forward = forward;
        // Backdating by the whole evolve time puts progress at its end when shaderEvolveDelay is
        // zero. The value then jumps straight to 1 forward or 0 backward. The started flag is left
        // unchanged.
        startTime = Time.time - shaderEvolveTime;
        HxGlobalShaderState.SetGlobalFloat(shaderPropertyName, GetCurrentValue());
    }

    public float GetCurrentValue()
    {
        float now = Time.time;
        // Example: evolve time 3, delay 0, 1.5 s elapsed gives progress 0.5. The 0.001 floor keeps
        // a zero evolve time from dividing by zero.
        float progress = (now - startTime - shaderEvolveDelay) / System.Math.Max(0.001f, shaderEvolveTime);
        float clampedProgress = System.Math.Max(0f, System.Math.Min(1f, progress));
        return forward ? clampedProgress : (1f - clampedProgress);
    }

    protected void StartOrReverse(bool forward, float delay)
    {
        // A first call sets the direction. A later call in the same direction leaves the timing
        // alone and only raises the event again.
        if (!started)
        {
            this.forward = forward;
            startTime = Time.time;
        }
        else if (this.forward != forward)
        {
            float currentValue = GetCurrentValue();
            float now = Time.time;
            // The time still needed in the current direction. Example: forward at 0.7 with time 3
            // leaves 0.9 s. startTime then goes 0.9 s plus the delay back, so the reversed value
            // restarts at 1 - 0.3 = 0.7.
            float remainingTime = (this.forward ? (1f - currentValue) : currentValue) * System.Math.Max(0.001f, shaderEvolveTime);
            if (remainingTime > 0f)
            {
                startTime = now - remainingTime - delay;
            }
            else
            {
                // Already at the end of the current direction, so the reversed run starts from
                // now.
                startTime = now;
            }
            this.forward = !this.forward;
        }
        if (this.forward && StartShow != null)
        {
            StartShow(this);
        }
        else if (!this.forward && StartHide != null)
        {
            StartHide(this);
        }
        started = true;
        HxGlobalShaderState.SetGlobalFloat(shaderPropertyName, GetCurrentValue());
    }
}
