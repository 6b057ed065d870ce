/*
 * Fades every material of the listed renderers toward a target alpha while lip-sync data arrives
 * and back to their starting alphas once it stops. Each event restarts a blend that lasts duration
 * seconds.
 */
using RogoDigital.Lipsync;
using UnityEngine;

public class LipSyncEventReceiverFadeRenderer : LipSyncEventReceiver
{
    [SerializeField]
    private float alpha;

    [SerializeField]
    private string colorChannel = "_Color";

    [SerializeField]
    private float duration;

    [SerializeField]
    private Renderer[] renderers;

    private float[][] initialAlphas;
    private float timer;
    private bool forward;

    public override void OnDataReceived(PhonemeMarker data)
    {
        base.OnDataReceived(data);
        this.timer = this.duration;
        this.forward = true;
    }

    public override void OnDataStopped()
    {
        base.OnDataStopped();
        this.timer = this.duration;
        this.forward = false;
    }

    protected virtual void Awake()
    {
        // Starting alphas are stored per renderer and per material slot, so each renderer must
        // keep the material count it had at Awake.
        this.initialAlphas = new float[this.renderers.Length][];
        for (int i = 0; i < this.renderers.Length; i++)
        {
            var renderer = this.renderers[i];
            this.initialAlphas[i] = new float[renderer.materials.Length];
            for (int j = 0; j < renderer.materials.Length; j++)
            {
                this.initialAlphas[i][j] = renderer.materials[j].GetColor(this.colorChannel).a;
            }
        }
    }

    protected virtual void Update()
    {
        if (this.timer > 0f)
        {
            this.timer = Mathf.Max(this.timer - Time.deltaTime, 0f);
            // Eases from the current alpha toward the target as the ratio rises from 0 to 1 while
            // the timer runs down; halfway through, a frame closes half of the remaining gap. A
            // duration of 0 means Update never blends.
            var alphaRatio = 1f - this.timer / this.duration;
            for (int i = 0; i < this.renderers.Length; i++)
            {
                var renderer = this.renderers[i];
                for (int j = 0; j < renderer.materials.Length; j++)
                {
                    var material = renderer.materials[j];
                    var color = material.GetColor(this.colorChannel);
                    var alpha = Mathf.Lerp(color.a, this.forward ? this.alpha : this.initialAlphas[i][j], alphaRatio);
                    color = new Color(color.r, color.g, color.b, alpha);
                    material.SetColor(this.colorChannel, color);
                }
            }
        }
    }
}
