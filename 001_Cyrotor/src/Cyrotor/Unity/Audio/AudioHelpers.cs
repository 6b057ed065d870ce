using System;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    /// <summary>
    /// The audio helpers.
    /// </summary>
    public static class AudioHelpers
    {
        #region Constants

        /// <summary>
        /// The speed of sound, (approx. 343.3 m/s at 20 °C (68 °F)).
        /// </summary>
        public const float SpeedOfSound = 343.3f;

        #endregion Constants

        #region Public Methods and Operators

        /// <summary>
        /// The compute doppler pitch.
        /// </summary>
        /// <param name="emitterPosition">
        /// The emitter position.
        /// </param>
        /// <param name="emitterSpeed">
        /// The emitter speed.
        /// </param>
        /// <param name="receiverPosition">
        /// The receiver position.
        /// </param>
        /// <param name="receiverSpeed">
        /// The receiver speed.
        /// </param>
        /// <param name="dopplerFactor">
        /// The doppler factor.
        /// </param>
        /// <returns>
        /// The <see cref="float"/>.
        /// </returns>
        public static float ComputeDopplerPitch(
            Vector3 emitterPosition,
            Vector3 emitterSpeed,
            Vector3 receiverPosition,
            Vector3 receiverSpeed,
            float dopplerFactor)
        {
            // Applies the same factor to both the receiver and the emitter.
            return ComputeDopplerPitch(emitterPosition, emitterSpeed, receiverPosition, receiverSpeed, dopplerFactor, dopplerFactor);
        }

        /// <summary>
        /// The compute doppler pitch.
        /// </summary>
        /// <param name="emitterPosition">
        /// The emitter position.
        /// </param>
        /// <param name="emitterSpeed">
        /// The emitter speed.
        /// </param>
        /// <param name="receiverPosition">
        /// The receiver position.
        /// </param>
        /// <param name="receiverSpeed">
        /// The receiver speed.
        /// </param>
        /// <param name="cameraDopplerFactor">
        /// The receiver/camera doppler factor.
        /// </param>
        /// <param name="emitterDopplerFactor">
        /// The emitter/sound doppler factor.
        /// </param>
        /// <returns>
        /// The <see cref="float"/>.
        /// </returns>
        public static float ComputeDopplerPitch(
            Vector3 emitterPosition,
            Vector3 emitterSpeed,
            Vector3 receiverPosition,
            Vector3 receiverSpeed,
            float cameraDopplerFactor,
            float emitterDopplerFactor)
        {
            // Zero is allowed and turns off the Doppler contribution of that side.
            if (emitterDopplerFactor < 0.0)
            {
                throw new ArgumentOutOfRangeException("emitterDopplerFactor", "The emitter doppler factor must be positive or nul.");
            }

            if (cameraDopplerFactor < 0.0)
            {
                throw new ArgumentOutOfRangeException("cameraDopplerFactor", "The camera doppler factor must be positive or nul.");
            }

            // The positions must differ, because both projections divide by this distance. The
            // vector points from the emitter to the receiver.
            var relativePosition = receiverPosition - emitterPosition;
            // A positive receiver velocity means the receiver is moving away from the emitter. A
            // positive emitter velocity means the emitter is moving toward the receiver.
            var receiverVelocity = Vector3.Dot(relativePosition, receiverSpeed) / relativePosition.magnitude;
            var emitterVelocity = Vector3.Dot(relativePosition, emitterSpeed) / relativePosition.magnitude;

            // Only the upper end is capped, so that velocity times factor never exceeds the speed
            // of sound and neither term goes negative. With a zero factor the side is ignored.
            receiverVelocity = cameraDopplerFactor > 0.0f ? System.Math.Min(receiverVelocity, SpeedOfSound / cameraDopplerFactor) : 0;
            emitterVelocity = emitterDopplerFactor > 0.0f ? System.Math.Min(emitterVelocity, SpeedOfSound / emitterDopplerFactor) : 0;

            // With factors 1, a still receiver and an emitter approaching at 34.33, the pitch is
            // 343.3 / 308.97 ≈ 1.11. If the emitter is at the cap, the denominator is zero and the
            // result is infinity before clamping.
            var dopplerPitch = (SpeedOfSound - (receiverVelocity * cameraDopplerFactor)) / (SpeedOfSound - (emitterVelocity * emitterDopplerFactor));

            // Keeps the pitch between 0 and 2, which also absorbs the infinite case.
            dopplerPitch = Mathf.Clamp(dopplerPitch, 0, 2);

            return dopplerPitch;
        }

        /// <summary>
        /// Returns the horizontal angle to the emitter relative to where the receiver faces, in
        /// degrees in [-180, 180]. Y is ignored. With forward along +z, an emitter on +x gives +90
        /// and one on -x gives -90.
        /// </summary>
        public static float ComputeAzimuth(Vector3 emitterPosition, Vector3 receiverPosition, Vector3 receiverForward)
        {
            var emitteToListener = emitterPosition - receiverPosition;
            var azimuth = (float)System.Math.Atan2(-emitteToListener.z, +emitteToListener.x);
            var forwardAzimuth = (float)System.Math.Atan2(-receiverForward.z, +receiverForward.x);
            var deltaAzimuthDegree = (azimuth - forwardAzimuth) * Mathf.Rad2Deg;

            // The difference of two atan2 angles lies in (-360, 360), so a single wrap is enough.
            if (deltaAzimuthDegree > 180.0f)
            {
                deltaAzimuthDegree -= 360.0f;
            }
            else if (deltaAzimuthDegree < -180.0f)
            {
                deltaAzimuthDegree += 360.0f;
            }

            return deltaAzimuthDegree;
        }
        #endregion Public Methods and Operators
    }
}
