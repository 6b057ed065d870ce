/*
 * Sets the listed renderers to the enableRenderers value on each phoneme and to its opposite once
 * lip-sync data stops, so they can be visible only while talking or only while silent.
 */
using RogoDigital.Lipsync;
using UnityEngine;

public class LipSyncEventReceiverEnableRenderer : LipSyncEventReceiver
{
    [SerializeField]
    private bool enableRenderers;

    [SerializeField]
    private Renderer[] renderers;

    public override void OnDataReceived(PhonemeMarker data)
    {
        base.OnDataReceived(data);
        for (int i = 0; i < this.renderers.Length; i++)
        {
            this.renderers[i].enabled = this.enableRenderers;
        }
    }

    public override void OnDataStopped()
    {
        base.OnDataStopped();
        for (int i = 0; i < this.renderers.Length; i++)
        {
            this.renderers[i].enabled = !this.enableRenderers;
        }
    }
}
