// Stand-in for RogoDigital LipSync's LipSyncData asset and its markers: plain holders of the phoneme
// and gesture markers that an asset carries.
using UnityEngine;

namespace RogoDigital.Lipsync
{
    public class LipSyncData : ScriptableObject
    {
        public PhonemeMarker[] phonemeData;

        public GestureMarker[] gestureData;
    }

    /// <summary>
    /// A phoneme of the data, handed to the event receivers.
    /// </summary>
    public class PhonemeMarker
    {
        public Phoneme phoneme;
    }

    public class GestureMarker
    {
    }
}
