/*
 * Base for audio components that act at lifecycle moments but may not be able to act yet. Start
 * launches Initialize, which waits frame by frame until the subclass reports IsReadyToTrigger. It
 * then fires the Start trigger and replays any Enable or Disable that arrived earlier and was
 * recorded in missedTriggers. Initialized is set only after that replay, so from then on OnEnable
 * and OnDisable deliver directly, and OnDestroy fires Destroy only when both flags allow it.
 */
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
    public abstract class AudioBaseComponent : Cyrotor.Unity.Framework.Behaviour
    {
        /// <summary>
        /// The lifecycle moments that can trigger an audio component; a component keeps a set of
        /// them.
        /// </summary>
        [System.Flags]
        public enum TriggerType
        {
            None = 0,
            Start = 1,
            Enable = 2,
            Disable = 4,
            Destroy = 8,
        }

        /// <summary>
        /// Holds the Enable and Disable bits seen before initialization. Destroy is never recorded
        /// here.
        /// </summary>
        private TriggerType missedTriggers = TriggerType.None;

        /// <summary>
        /// Gets a value indicating whether this <see cref="AudioBaseComponent"/> is initialized.
        /// </summary>
        public bool Initialized { get; private set; }

        #region MonoBehaviour Members

        protected override IEnumerator Start()
        {
            this.StartCoroutine(Initialize());
            yield break;
        }

        /// <summary>
        /// Unity calls OnEnable before Start, so the first Enable of an active object always lands
        /// in missedTriggers and is replayed after the Start trigger.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (this.Initialized && this.IsReadyToTrigger)
            {
                this.OnTrigger(TriggerType.Enable);
            }
            else
            {
                this.missedTriggers |= TriggerType.Enable;
            }
        }

        protected virtual void OnDisable()
        {
            if (this.Initialized && this.IsReadyToTrigger)
            {
                this.OnTrigger(TriggerType.Disable);
            }
            else
            {
                this.missedTriggers |= TriggerType.Disable;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (this.Initialized && this.IsReadyToTrigger)
            {
                this.OnTrigger(TriggerType.Destroy);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Initializes this audio component.
        /// </summary>
        /// <returns>An IEnumerator.</returns>
        protected virtual IEnumerator Initialize()
        {
            while (!this.IsReadyToTrigger)
            {
                yield return null;
            }

            this.OnTrigger(TriggerType.Start);

            // Enable is replayed before Disable, so an object enabled and then disabled while
            // waiting receives Start, Enable and Disable in that order.
            if ((this.missedTriggers & TriggerType.Enable) == TriggerType.Enable)
            {
                this.missedTriggers &= ~TriggerType.Enable;
                this.OnTrigger(TriggerType.Enable);
            }

            if ((this.missedTriggers & TriggerType.Disable) == TriggerType.Disable)
            {
                this.missedTriggers &= ~TriggerType.Disable;
                this.OnTrigger(TriggerType.Disable);
            }

            // Only Enable and Disable are ever recorded, and both were cleared above, so the set
            // must be empty here.
            Audio.Assert(this.missedTriggers == TriggerType.None);

            this.Initialized = true;
        }

        #endregion

        protected abstract bool IsReadyToTrigger { get; }

        protected abstract void OnTrigger(TriggerType trigger);
    }
}
