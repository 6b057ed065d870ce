/*
 * Posts a sound event, or runs an action on it, through the AudioEmitter on the same object at
 * chosen lifecycle moments. It counts as ready only once that emitter is initialized. Until then,
 * the base class holds back the Start trigger and any early Enable or Disable until the emitter
 * has registered its entity.
 */
using Cyrotor.Interop.Wwise;

using UnityEngine;

using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Debug;
using Cyrotor.Extensions;
using Cyrotor.Wwise.Editor;

namespace Cyrotor.Unity.Audio
{
    [AddComponentMenu("Cyrotor/AudioEvent")]
    [RequireComponent(typeof(AudioEmitter))]
    public class AudioEvent : AudioBaseComponent, IWwiseInfosHolder
    {
        [SerializeField]
        private int eventID;

        [SerializeField]
        private TriggerType postEventTriggers = TriggerType.Start;

        [SerializeField]
        private TriggerType executeActionTriggers = TriggerType.None;

        [SerializeField]
        private AkActionOnEventType actionOnEventType;

        [SerializeField]
        private float transitionDuration;

        [SerializeField]
        private AkCurveInterpolation curveInterpolation = AkCurveInterpolation.Linear;

        private AudioEmitter audioEmitter = null;

        #region Properties

        protected override bool IsReadyToTrigger
        {
            get
            {
                if (this.audioEmitter == null)
                {
                    return false;
                }
                return this.audioEmitter.Initialized;
            }
        }
 
        #endregion

        #region IWwiseInfosHolder Members

        void IWwiseInfosHolder.SetInfo(string objectName, int objectID, int groupID)
        {
            // The event is stored by id; the name and group are not kept.
            this.eventID = objectID;
        }

        #endregion

        #region MonoBehaviour Members

        /// <summary>
        /// If no emitter is found, one is added, so later triggers still have an emitter to post
        /// through.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.audioEmitter = this.GetComponent<AudioEmitter>();
            if (this.audioEmitter == null)
            {
                Audio.LogError("Missing audio emitter");
                this.audioEmitter = this.gameObject.AddComponent<AudioEmitter>();
            }
        }

        /// <summary>
        /// base.OnDestroy fires the Destroy trigger before the emitter reference is cleared, so
        /// Destroy triggers can still post.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.audioEmitter = null;
        }
        
        #endregion

        protected override void OnTrigger(TriggerType trigger)
        {
            // An id of zero means no event is assigned, so every trigger is ignored.
            if (this.eventID == 0)
            {
                return;
            }

            // If a trigger is in both sets, the event is posted first and the action runs
            // afterwards.
            if ((this.postEventTriggers & trigger) != TriggerType.None)
            {
                audioEmitter.PostEvent((uint)this.eventID);
            }

            if ((this.executeActionTriggers & trigger) != TriggerType.None)
            {
                // transitionDuration is in seconds. For example, 0.25 becomes 250 ms, and the cast
                // truncates, so 0.0019 becomes 1.
                audioEmitter.ExecuteActionOnEvent((uint)this.eventID, this.actionOnEventType, (int)(this.transitionDuration * 1000.0f), this.curveInterpolation);
            }
        }
    }
}
