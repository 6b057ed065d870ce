// Stand-in for RogoDigital LipSync's LipSync component, which animates a face and its gestures along
// lip-sync data: plain, nothing is animated. Playing data moves nothing and takes no time, so the
// component is never playing and stopping it has nothing to stop.
using UnityEngine;

namespace RogoDigital.Lipsync
{
    public class LipSync : MonoBehaviour
    {
        public Animator gesturesAnimator;

        public bool isPlaying
        {
            get { return false; }
        }

        public void Play(LipSyncData data)
        {
        }

        public void Stop(bool stopAudio)
        {
        }
    }
}
