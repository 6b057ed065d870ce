/*
 * Base for components that react to lip-sync phoneme data and to its end; both hooks are empty by
 * default.
 */
using RogoDigital.Lipsync;
using UnityEngine;

public abstract class LipSyncEventReceiver : MonoBehaviour
{
    public virtual void OnDataReceived(PhonemeMarker data)
    {
    }

    public virtual void OnDataStopped()
    {
    }
}
