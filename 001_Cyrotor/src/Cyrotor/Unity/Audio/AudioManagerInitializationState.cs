/*
 * Wraps the audio manager's State enum in a serializable struct. Implicit conversions in both
 * directions let code assign and compare it as a plain State value.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    [Serializable]
    public struct AudioManagerInitializationState
    {
        [SerializeField]
        private State state;

        public AudioManagerInitializationState(State state)
        {
            this.state = state;
        }

        public static implicit operator AudioManagerInitializationState(State state)
        {
            return new AudioManagerInitializationState(state);
        }

        public static implicit operator State(AudioManagerInitializationState audioManagerInitializationState)
        {
            return audioManagerInitializationState.state;
        }

        /// <summary>
        /// The states are declared in lifecycle order, from None through Released.
        /// </summary>
        public enum State
        {
            None,
            Initializing,
            Running,
            Releasing,
            Released,
        }
    }
}
