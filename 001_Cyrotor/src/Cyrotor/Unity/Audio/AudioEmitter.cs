/*
 * Registers a scene object as a positioned audio entity with the audio management service and
 * keeps that entity's pose, speed, acceleration, doppler, azimuth and obstruction values current
 * each frame. Start runs LoadAsync, which polls each frame until both services exist.
 * InitializeEmitter then gets a GUID, registers the entity and pushes the first pose. Load does
 * the same at once but stops with an error if either service is missing. Update asks the service
 * for the receiver that matches the listener mask and passes it to the overridable EmitterUpdate.
 * LateUpdate then stores this frame's position and speed for the next frame's differences.
 */
using System;
using System.Collections;
using Cyrotor.Interop.Wwise;
using UnityEngine;
using UnityEngine.Serialization;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Debug;

namespace Cyrotor.Unity.Audio
{
    using Time = UnityEngine.Time;
    [AddComponentMenu("Cyrotor/AudioEmitter")]
    public class AudioEmitter : Cyrotor.Unity.Framework.Behaviour
    {
        /// <summary>
        /// The multi-ray test casts the direct ray plus four rays tilted 5 degrees off it and
        /// spaced 72 degrees apart around it, then averages all five.
        /// </summary>
        private const int OcclusionMultipleRaysCount = 5;
        private const float OcclusionMultipleRaysAngle = 5.0f;

        [SerializeField]
        private string emitterName = string.Empty;

        /// <summary>
        /// This mask is used both to register the entity and to choose the receiver in Update.
        /// </summary>
        [SerializeField]
        private Listeners listenerMask = Listeners.Listener0;

        [SerializeField]
        private string[] tags;

        /// <summary>
        /// The offset is in local space: it is rotated by the transform's rotation before being
        /// added to the position.
        /// </summary>
        [SerializeField]
        private Vector3 positionOffset = Vector3.zero;

        /// <summary>
        /// These are Euler angles whose z component is zero. They are turned into a quaternion
        /// once, in InitializeEmitter.
        /// </summary>
        [SerializeField]
        private Vector2 rotationOffset = Vector2.zero;

        [SerializeField]
        [FormerlySerializedAs("dopplerFactor")]
        [Range(0f, 10f)]
        private float cameraDopplerFactor = 1.0f;

        [SerializeField]
        [FormerlySerializedAs("dopplerFactor")]
        [Range(0f, 10f)]
        private float emitterDopplerFactor = 1.0f;

        [SerializeField]
        private SoundObstructionType soundObstructionType;

        /// <summary>
        /// Beyond this distance to the receiver, no obstruction or occlusion values are sent. The
        /// default of infinity places no limit.
        /// </summary>
        [SerializeField]
        private float occlusionMaxDistance = float.PositiveInfinity;

        /// <summary>
        /// Obstruction attenuation is full up to this distance and fades linearly to zero at twice
        /// it. With 50, a receiver 75 units away gets half.
        /// </summary>
        [SerializeField]
        private float fullObstructionMaxDistance = 50.0f;

        /// <summary>
        /// For each of these three settings, Compute sends the computed value, ForceZero sends 0
        /// and Deactivated sends nothing.
        /// </summary>
        [SerializeField]
        private RTPCUpdateState azimuthUpdate;

        [SerializeField]
        private RTPCUpdateState speedUpdate;

        [SerializeField]
        private RTPCUpdateState accelerationUpdate;

        [SerializeField]
        private bool isDopplerEffectActivated = false;

        private IAudioManagmentService audioManagmentService;

        private IAudioService audioService;

        /// <summary>
        /// This value is cached at initialization, so later changes to rotationOffset are not
        /// picked up.
        /// </summary>
        private Quaternion rotationOffsetQuaternion;

        /// <summary>
        /// These are written in LateUpdate and read in the next frame's UpdatePosition to
        /// difference position and speed.
        /// </summary>
        private Vector3 lastPosition;

        private Vector3 lastSpeed;

        /// <summary>
        /// The last pose sent to the service through SetAudioEntityPosition.
        /// </summary>
        private Vector3 finalEmitterPosition;

        private Quaternion finalEmitterRotation;

        private Vector3 finalEmitterForward;

        private Vector3 finalEmitterTop;

        public AudioEntityGUID AudioEntityGUID { get; private set; }

        public bool Initialized { get; private set; }

        public string Name { get; private set; }

        public RTPCUpdateState AzimuthUpdate
        {
            get { return this.azimuthUpdate; }
            set { this.azimuthUpdate = value; }
        }

        public Vector3 Position { get; private set; }

        public Vector3 Speed { get; private set; }

        public Vector3 Acceleration { get; private set; }

        public Quaternion Rotation { get; private set; }

        public Vector3 Forward { get { return this.Rotation * Vector3.forward; } }

        /// <summary>
        /// The caller must wait for initialization, because audioService is set only by Load or
        /// LoadAsync. AudioEvent calls this only once Initialized is true.
        /// </summary>
        public void ExecuteActionOnEvent(uint eventID, AkActionOnEventType actionOnEventType, int transitionDurationInMilliseconds, AkCurveInterpolation curveInterpolation)
        {
            this.audioService.ExecuteActionOnEvent(eventID, actionOnEventType, this.AudioEntityGUID, transitionDurationInMilliseconds, curveInterpolation);
        }

        /// <summary>
        /// If a service is missing, this logs an error and leaves Initialized false, so a later
        /// Load or LoadAsync can still complete registration.
        /// </summary>
        public void Load()
        {
            if (this.Initialized)
            {
                return;
            }

            this.audioManagmentService = Services.GetService<IAudioManagmentService>();
            if (this.audioManagmentService == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Can't retrieve IAudioManagmentService, you should probably use the LoadAsync function.");
                return;
            }

            this.audioService = Services.GetService<IAudioService>();
            if (this.audioService == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Audio, "Can't retrieve IAudioService, you should probably use the LoadAsync function.");
                return;
            }

            this.InitializeEmitter();

            this.Initialized = true;
        }

        public IEnumerator LoadAsync()
        {
            this.audioManagmentService = Services.GetService<IAudioManagmentService>();
            while (this.audioManagmentService == null)
            {
                yield return null;
                this.audioManagmentService = Services.GetService<IAudioManagmentService>();
            }

            this.audioService = Services.GetService<IAudioService>();
            while (this.audioService == null)
            {
                yield return null;
                this.audioService = Services.GetService<IAudioService>();
            }

            // Initialized is checked after waiting, so if Load finished in the meantime the entity
            // is not registered a second time.
            if (this.Initialized)
            {
                yield break;
            }

            this.InitializeEmitter();

            this.Initialized = true;
        }

        public void PostEvent(uint eventID)
        {
            if (!this.Initialized)
            {
                // The log uses the GameObject name when no emitter name is set, the same fallback
                // used for the entity's Name.
                Audio.LogError("Post event failed because audio emitter {0} is not initialized.", string.IsNullOrEmpty(this.emitterName) ? this.gameObject.name : this.emitterName);
                return;
            }
            this.audioService.PostEvent(eventID, this.AudioEntityGUID);
        }

        public void PostEvent(AudioMaterial audioMaterial)
        {
            if (!this.Initialized)
            {
                Audio.LogError("Post event '{1}' failed because audio emitter '{0}' is not initialized.", string.IsNullOrEmpty(this.emitterName) ? this.gameObject.name : this.emitterName, audioMaterial.EventName);
                return;
            }
            this.audioService.PostEvent(audioMaterial.EventID, this.AudioEntityGUID);
        }

        public void SetSwitch(uint switchGroupID, uint switchStateID)
        {
            if (!this.Initialized)
            {
                Audio.LogError("Set switch failed because audio emitter '{0}' is not initialized.", string.IsNullOrEmpty(this.emitterName) ? this.gameObject.name : this.emitterName);
                return;
            }
            this.audioService.SetSwitch(switchGroupID, switchStateID, this.AudioEntityGUID);
        }

        public void SetVisibility(bool visibilityState)
        {
            if (!this.Initialized)
            {
                Audio.LogError("Set visibility failed because audio emitter '{0}' is not initialized.", string.IsNullOrEmpty(this.emitterName) ? this.gameObject.name : this.emitterName);
                return;
            }
            this.audioManagmentService.SetVisibilityValue(this.AudioEntityGUID, visibilityState);
        }

        /// <summary>
        /// Needs audioManagmentService to be set. Registration comes before the pose is sent
        /// because SetAudioEntityPosition addresses the new GUID. Storing Position and Rotation
        /// here means the first UpdatePosition reports a change only if the transform has moved
        /// since.
        /// </summary>
        protected void InitializeEmitter()
        {
            this.Name = string.IsNullOrEmpty(this.emitterName) ? this.gameObject.name : this.emitterName;
            this.AudioEntityGUID = this.audioManagmentService.GenerateGUID();
            this.audioManagmentService.RegisterAudioEntity(this.AudioEntityGUID, this.Name, this.listenerMask, tags);

            this.rotationOffsetQuaternion = Quaternion.Euler(this.rotationOffset);

            Transform thisTransform = this.transform;
            Vector3 emitterPosition = this.Position = thisTransform.position + (thisTransform.rotation * this.positionOffset);
            Quaternion emitterRotation = this.Rotation = thisTransform.rotation * this.rotationOffsetQuaternion;
            this.SetAudioEntityPosition(emitterPosition, emitterRotation);
        }

        #region MonoBehaviour Members

        protected override IEnumerator Start()
        {
            yield return base.StartCoroutine(this.LoadAsync());
        }

        protected override void OnDestroy()
        {
            // Unregisters only an entity that was registered. Clearing Initialized stops Update
            // and the posting methods.
            if (this.audioManagmentService == null || !this.Initialized)
            {
                return;
            }

            this.audioManagmentService.UnregisterAudioEntity(this.AudioEntityGUID);
            this.audioManagmentService = null;
            this.Initialized = false;
            base.OnDestroy();
        }

        #endregion

        #region Virtual methods

        /// <summary>
        /// Subclasses can override this to place the entity elsewhere, as AudioBoxEmitter does.
        /// </summary>
        protected virtual void OnPositionChange(Vector3 position, Quaternion rotation)
        {
            this.SetAudioEntityPosition(position, rotation);
        }

        protected virtual void EmitterUpdate(AudioReceiver audioReceiver)
        {
            // The pose is refreshed first so that doppler, azimuth and occlusion all use this
            // frame's Position and Speed. With no receiver, doppler and occlusion are skipped and
            // a computed azimuth is sent as 0.
            this.UpdatePosition();
 
            // First case, update doppler effect.
            if (this.isDopplerEffectActivated && audioReceiver != null)
            {
                float dopplerPitch = AudioHelpers.ComputeDopplerPitch(this.Position, this.Speed, audioReceiver.Position, audioReceiver.Speed, this.cameraDopplerFactor, this.emitterDopplerFactor);
                this.audioManagmentService.SetDopplerFactor(this.AudioEntityGUID, dopplerPitch);
            }

            // Second case, update azimuth
            this.UpdateAzimuthValue(audioReceiver);

            // Third case, update occlusion and obstruction
            if (this.soundObstructionType != SoundObstructionType.None && audioReceiver != null && !Cyrotor.Unity.Framework.Application.Preferences.DisableOcclusionComputation)
            {
                this.UpdateObstructionAndOcclusion(audioReceiver);
            }
        }

        #endregion

        /// <summary>
        /// The service receives the forward and up unit vectors derived from the rotation, not the
        /// quaternion itself.
        /// </summary>
        protected void SetAudioEntityPosition(Vector3 position, Quaternion rotation)
        {
            this.finalEmitterPosition = position;
            this.finalEmitterRotation = rotation;

            this.finalEmitterForward = (rotation * Vector3.forward).normalized;
            this.finalEmitterTop = (rotation * Vector3.up).normalized;

            this.audioManagmentService.SetAudioEntityPosition(this.AudioEntityGUID, this.finalEmitterPosition, this.finalEmitterForward, this.finalEmitterTop);
        }

        /// <summary>
        /// Only the first hit counts. A hit on an object without AudioObstructor adds nothing, so
        /// ordinary geometry does not block sound. The result is kept in 0 to 1.
        /// </summary>
        private static float ComputeRayOcclusionValue(Vector3 position, Vector3 direction, float maxDistance)
        {
            float result = 0.0f;
            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(position, direction), out hitInfo, maxDistance))
            {
                AudioObstructor audioObstructor = hitInfo.transform.GetComponent<AudioObstructor>();
                if (audioObstructor != null)
                {
                    result += audioObstructor.SoundObstruction;
                }
            }

            return Mathf.Clamp01(result);
        }

        private void Update()
        {
            if (this.audioManagmentService == null || !this.Initialized)
            {
                return;
            }

            // Entities the service reports as inactive get no per-frame updates.
            if (!this.audioManagmentService.IsEntityActive(this.AudioEntityGUID))
            {
                return;
            }

            AudioReceiver audioReceiver = this.audioManagmentService.GetAudioReceiver(this.listenerMask);

            this.EmitterUpdate(audioReceiver);
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the values stored here are this frame's and act
        /// as the previous values next frame.
        /// </summary>
        private void LateUpdate()
        {
            this.lastSpeed = this.Speed;
            this.lastPosition = this.Position;
        }

        private void UpdatePosition()
        {
            Transform thisTransform = this.transform;

            Vector3 position = thisTransform.position + (thisTransform.rotation * this.positionOffset);
            Quaternion rotation = thisTransform.rotation * this.rotationOffsetQuaternion;

            // OnPositionChange is called only when the pose actually moved; speed and acceleration
            // are still recomputed every frame.
            if (position != this.Position || rotation != this.Rotation)
            {
                this.Position = position;
                this.Rotation = rotation;
                this.OnPositionChange(position, rotation);
            }

            // Speed is in units per second: moving 0.5 units in a 0.02 s frame gives 25.
            this.Speed = (this.Position - this.lastPosition) / Time.deltaTime;
            float speedOrVelocityValue = float.NaN;
            switch (this.speedUpdate)
            {
                case RTPCUpdateState.Compute:
                    speedOrVelocityValue = this.Speed.magnitude;
                    this.audioManagmentService.SetSpeedValue(this.AudioEntityGUID, speedOrVelocityValue);
                    break;
                case RTPCUpdateState.ForceZero:
                    speedOrVelocityValue = 0.0f;
                    this.audioManagmentService.SetSpeedValue(this.AudioEntityGUID, speedOrVelocityValue);
                    break;
                case RTPCUpdateState.Deactivated:
                    break;
                default:
                    Diagnostics.LogError(Diagnostics.Flags.Audio, "Unknown update state {0}.", this.speedUpdate);
                    break;
            }

            // Acceleration is the change in speed over the frame time, using the speed stored by
            // the previous LateUpdate.
            this.Acceleration = (this.Speed - this.lastSpeed) / Time.deltaTime;
            float accelerationValue = float.NaN;
            switch (this.accelerationUpdate)
            {
                case RTPCUpdateState.Compute:
                    accelerationValue = this.Acceleration.magnitude;
                    this.audioManagmentService.SetAccelerationValue(this.AudioEntityGUID, accelerationValue);
                    break;
                case RTPCUpdateState.ForceZero:
                    accelerationValue = 0.0f;
                    this.audioManagmentService.SetAccelerationValue(this.AudioEntityGUID, accelerationValue);
                    break;
                case RTPCUpdateState.Deactivated:
                    break;
                default:
                    Diagnostics.LogError(Diagnostics.Flags.Audio, "Unknown update state {0}.", this.accelerationUpdate);
                    break;
            }
        }

        private void UpdateObstructionAndOcclusion(AudioReceiver audioReceiver)
        {
            using (UnityProfilerSample profiler = new UnityProfilerSample("Sound Obstruction"))
            {
                Vector3 direction = audioReceiver.Position - this.Position;
                float distance = direction.magnitude;

                // The epsilon test avoids casting a zero-length ray when the receiver sits on the
                // emitter.
                if (distance > float.Epsilon && distance <= this.occlusionMaxDistance)
                {
                    // The direct ray gives the obstruction value, and occlusion starts from that
                    // same value.
                    float soundObstruction = AudioEmitter.ComputeRayOcclusionValue(this.Position, direction, distance);
                    float soundOcclusion = soundObstruction;

                    float soundObstructionAttenuation = 0.0f;

                    if (this.soundObstructionType == SoundObstructionType.MultipleRays)
                    {
                        // The perpendicular serves as the axis that tilts the direct line by 5
                        // degrees, giving the first side ray.
                        Vector3 perpendicular = direction.GetPerpendicularVector(this.Position);

                        Vector3 rotationDirection = Quaternion.AngleAxis(OcclusionMultipleRaysAngle, perpendicular) * direction;
                        // Each loop step turns the side ray another 72 degrees around the direct
                        // line before casting it.
                        Quaternion rotator = Quaternion.AngleAxis(360.0f / OcclusionMultipleRaysCount, direction);
                        for (int i = 1; i < OcclusionMultipleRaysCount; i++)
                        {
                            rotationDirection = rotator * rotationDirection;
                            soundOcclusion += AudioEmitter.ComputeRayOcclusionValue(this.Position, rotationDirection, distance);
                        }

                        // The result is an average over all five rays. For example, a direct hit
                        // of 1 and two side hits of 0.5 give (1 + 0.5 + 0.5) / 5 = 0.4.
                        soundOcclusion /= OcclusionMultipleRaysCount;

                        // Attenuation is set only when the rays disagree, meaning the receiver is
                        // partly covered. When all rays agree, or in single-ray mode, attenuation
                        // stays 0 and occlusion carries the value.
                        if (System.Math.Abs(soundOcclusion - soundObstruction) > float.Epsilon)
                        {
                            soundObstructionAttenuation = soundOcclusion * (1.0f - Mathf.Clamp01((distance - this.fullObstructionMaxDistance) / this.fullObstructionMaxDistance));
                        }
                    }

                    // The values are sent for the receiver's listener, so each listener can be
                    // occluded differently.
                    this.audioManagmentService.SetObjectObstructionAndOcclusion(this.AudioEntityGUID, audioReceiver.ListenerId, soundObstructionAttenuation, soundOcclusion);
                }
            }
        }

        /// <summary>
        /// A computed azimuth falls back to 0 when there is no receiver, so the parameter is still
        /// written each frame.
        /// </summary>
        private void UpdateAzimuthValue(AudioReceiver audioReceiver)
        {
            float azimuthValue = float.NaN;
            switch (this.azimuthUpdate)
            {
                case RTPCUpdateState.Compute:
                    azimuthValue = 0.0f;
                    if (audioReceiver != null)
                    {
                        azimuthValue = AudioHelpers.ComputeAzimuth(this.Position, audioReceiver.Position, audioReceiver.Forward);
                    }
                    this.audioManagmentService.SetAzimuthValue(this.AudioEntityGUID, azimuthValue);
                    break;
                case RTPCUpdateState.ForceZero:
                    azimuthValue = 0.0f;
                    this.audioManagmentService.SetAzimuthValue(this.AudioEntityGUID, azimuthValue);
                    break;
                case RTPCUpdateState.Deactivated:
                    break;
                default:
                    Diagnostics.LogError(Diagnostics.Flags.Audio, "Unknown azimuth state {0}.", this.azimuthUpdate);
                    break;
            }
        }
    }
}
