/*
 * Places an emitter's sound at the point of an oriented box nearest the receiver, so a large area
 * sounds from its nearest edge. When there is no receiver, it falls back to the emitter's own
 * pose.
 */
using Cyrotor.Interop.Wwise;
using UnityEngine;

namespace Cyrotor.Unity.Audio
{
    [AddComponentMenu("Cyrotor/AudioBoxEmitter")]
    public class AudioBoxEmitter : AudioEmitter
    {
        [SerializeField]
        private Vector3 volumeSize = Vector3.zero;

        /// <summary>
        /// Left empty because EmitterUpdate sets the entity pose itself on every frame, after
        /// UpdatePosition has run.
        /// </summary>
        protected override void OnPositionChange(Vector3 position, Quaternion rotation)
        {
            // do nothing
        }

        protected override void EmitterUpdate(AudioReceiver audioReceiver)
        {
            base.EmitterUpdate(audioReceiver);

            if (audioReceiver == null)
            {
                this.SetAudioEntityPosition(this.Position, this.Rotation);
                Audio.LogWarning("Can't retrieve audio receiver for AudioBoxEmitter.");
                return;
            }

            // The receiver offset is turned into box space, where an axis-aligned box centred on
            // the emitter gives the nearest point. For example, with a volume of (2,2,2), unit
            // scale, no rotation and the receiver 5 units along x, the nearest point is (1,0,0).
            Vector3 scaledVolumeSize = Vector3.Scale(this.volumeSize, this.transform.lossyScale);
            Bounds box = new Bounds(Vector3.zero, scaledVolumeSize);
            Matrix4x4 localToWorldMatrix = Matrix4x4.TRS(Vector3.zero, this.Rotation, Vector3.one);
            Vector3 relativeReceiverPosition = localToWorldMatrix.inverse * (Vector4)(audioReceiver.Position - this.Position);
            Vector3 closestPoint = box.ClosestPoint(relativeReceiverPosition);

            Vector3 emitterPosition = (Vector3)(localToWorldMatrix * (Vector4)closestPoint) + this.Position;
            // The entity faces outward from the box centre toward the chosen point.
            Quaternion emitterRotation = Quaternion.FromToRotation(Vector3.forward, emitterPosition - this.Position);
            this.SetAudioEntityPosition(emitterPosition, emitterRotation);
        }
    }
}
