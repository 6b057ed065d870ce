/*
 * Base for pluggable audio features. Load runs as a coroutine given the audio service, Release
 * undoes it, and named events arrive through OnEventReceived.
 */
using System.Collections;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    public abstract class AudioModule : Cyrotor.Unity.Framework.Behaviour
    {
        public bool IsLoaded { get; protected set; }

        public abstract IEnumerator Load(IAudioService audioService);

        public abstract void Release();

        public virtual void OnEventReceived(StaticString eventName, params object[] parameters)
        {
        }
    }
}
