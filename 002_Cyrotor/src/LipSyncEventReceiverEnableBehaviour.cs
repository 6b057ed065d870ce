/*
 * Sets the listed behaviours to the enableBehaviours value on each phoneme and to its opposite
 * once lip-sync data stops, so they can be active only while talking or only while silent.
 */
using RogoDigital.Lipsync;
using UnityEngine;

public class LipSyncEventReceiverEnableBehaviour : LipSyncEventReceiver
{
    [SerializeField]
    private bool enableBehaviours;

    [SerializeField]
    private Behaviour[] behaviours;

    public override void OnDataReceived(PhonemeMarker data)
    {
        base.OnDataReceived(data);
        for (int i = 0; i < this.behaviours.Length; i++)
        {
            this.behaviours[i].enabled = this.enableBehaviours;
        }
    }

    public override void OnDataStopped()
    {
        base.OnDataStopped();
        for (int i = 0; i < this.behaviours.Length; i++)
        {
            this.behaviours[i].enabled = !this.enableBehaviours;
        }
    }
}
