/*
 * Fades the alpha of selected materials on one renderer toward a target while lip-sync data
 * arrives, and back to their starting alpha after it stops. Each phoneme or stop event restarts a
 * countdown of duration seconds. Update blends every frame, using the material indexes and alphas
 * recorded in Awake.
 */
using RogoDigital.Lipsync;
using UnityEngine;

public class LipSyncEventReceiverFadeMaterial : LipSyncEventReceiver
{
    [SerializeField]
    private float alpha;

    [SerializeField]
    private string colorChannel = "_Color";

    [SerializeField]
    private float duration;

    [SerializeField]
    private Material[] materials;

    [SerializeField]
    private new Renderer renderer;

    private float[] initialAlphas;
    private int[] materialIndexes;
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
        this.initialAlphas = new float[this.materials.Length];
        this.materialIndexes = new int[this.materials.Length];
        for (int i = 0; i < this.materials.Length; i++)
        {
            var material = this.materials[i];
            for (int j = 0; j < this.renderer.materials.Length; j++)
            {
                var materialRenderer = this.renderer.materials[j];
                // Matches instance names with the " (Instance)" suffix stripped; a material with
                // no match keeps index 0 and an initial alpha of 0.
                if (materialRenderer.name.Replace(" (Instance)", string.Empty) == material.name)
                {
                    this.materialIndexes[i] = j;
                    this.initialAlphas[i] = materialRenderer.GetColor(this.colorChannel).a;
                    break;
                }
            }
        }
    }

    protected virtual void Update()
    {
        if (this.timer > 0f)
        {
            this.timer = Mathf.Max(this.timer - Time.deltaTime, 0f);
            // Each frame lerps from the current alpha, not the start alpha. For example, duration
            // 0.5 and a 0.1 s frame give a ratio of 0.2, closing 20% of the remaining gap. The
            // target is reached when the timer hits 0, and a duration of 0 leaves the timer at 0,
            // so nothing fades.
            var alphaRatio = 1f - this.timer / this.duration;
            for (int i = 0; i < this.materials.Length; i++)
            {
                var material = this.renderer.materials[this.materialIndexes[i]];
                var color = material.GetColor(this.colorChannel);
                var alpha = Mathf.Lerp(color.a, this.forward ? this.alpha : this.initialAlphas[i], alphaRatio);
                color = new Color(color.r, color.g, color.b, alpha);
                material.SetColor(this.colorChannel, color);
            }
        }
    }
}
