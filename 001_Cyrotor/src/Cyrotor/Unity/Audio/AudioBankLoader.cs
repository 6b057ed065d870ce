/*
 * Loads and unloads one named sound bank at chosen lifecycle moments of its object. Start first
 * launches the base initialization and then polls each frame until the bank service exists. The
 * base class waits for that service, because IsReadyToTrigger stays false until it is set, and
 * then routes Start, Enable, Disable and Destroy into OnTrigger. OnTrigger loads or unloads the
 * bank through the service, either synchronously or with a completion callback, and keeps
 * IsBankLoaded and IsBankLoading in step.
 */
using System.Collections;
using Cyrotor.Interop.Wwise;
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Wwise.Editor;

namespace Cyrotor.Unity.Audio
{
    [AddComponentMenu("Cyrotor/AudioBank")]
    public class AudioBankLoader : AudioBaseComponent, IWwiseInfosHolder
    {
        [SerializeField]
        private string bankName = string.Empty;

        /// <summary>
        /// A flag set: a trigger acts when its bit is in the set, so Start|Enable (value 3) loads
        /// on both start and enable.
        /// </summary>
        [SerializeField]
        private TriggerType loadTriggers = TriggerType.Start;

        [SerializeField]
        private TriggerType unloadTriggers = TriggerType.Destroy;

        [SerializeField]
        private bool loadAsynchronous = false;

        private IBankService bankService = null;

        public bool IsBankLoaded { get; private set; }

        public bool IsBankLoading { get; private set; }

        public string BankName { get { return this.bankName; } }

        protected override bool IsReadyToTrigger
        {
            get
            {
                if (this.bankService == null)
                {
                    return false;
                }
                return true;
            }
        }

        #region IWwiseInfosHolder Members

        /// <summary>
        /// The bank is loaded by name, so only the object name is stored and the ids are not kept.
        /// </summary>
        void IWwiseInfosHolder.SetInfo(string objectName, int objectID, int groupID)
        {
            this.bankName = objectName;
        }

        #endregion

        #region MonoBehaviour Members

        protected override void Awake()
        {
            base.Awake();

            if (string.IsNullOrEmpty(this.bankName))
            {
                Audio.LogWarning("AudioBank with null bank name.");
            }

            this.IsBankLoaded = false;
            this.IsBankLoading = false;
        }

        /// <summary>
        /// base.OnDestroy fires the Destroy trigger while bankService is still set. Clearing it
        /// first would make IsReadyToTrigger false and skip the unload.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.bankService = null;
        }

        #endregion

        protected override void OnTrigger(TriggerType trigger)
        {
            if (string.IsNullOrEmpty(this.bankName))
            {
                Audio.LogError("Audio bank name is invalid.");
                return;
            }

            Audio.AssertNotNull(this.bankService);
            // Load is checked before unload, so a trigger that is in both sets loads the bank and
            // then unloads it at once.
            if ((this.loadTriggers & trigger) != TriggerType.None)
            {
                if (this.loadAsynchronous)
                {
                    this.bankService.LoadBankAsync(this.bankName, this.OnBankLoaded);
                    // The flags show a load in progress; OnBankLoaded marks the bank as loaded
                    // when the service reports back.
                    this.IsBankLoaded = false;
                    this.IsBankLoading = true;
                }
                else
                {
                    this.bankService.LoadBank(this.bankName);
                    this.IsBankLoaded = true;
                    this.IsBankLoading = false;
                    Audio.Log("Audio bank '{0}' has been loaded.", this.bankName);
                }
            }

            if ((this.unloadTriggers & trigger) != TriggerType.None)
            {
                this.bankService.UnloadBank(this.bankName);
                this.IsBankLoaded = false;
                this.IsBankLoading = false;
                Audio.Log("Audio bank '{0}' has been unloaded.", this.bankName);
            }
        }

        /// <summary>
        /// base.Start only launches the initialization coroutine, so it finishes at once. The loop
        /// below then supplies the service that Initialize is waiting for.
        /// </summary>
        protected override IEnumerator Start()
        {
            yield return base.StartCoroutine(base.Start());
            this.bankService = Services.GetService<IBankService>();
            while (this.bankService == null)
            {
                yield return null;
                this.bankService = Services.GetService<IBankService>();
            }
        }

        /// <summary>
        /// This is the completion callback passed to LoadBankAsync. The logged name comes from the
        /// bank the service returns.
        /// </summary>
        private void OnBankLoaded(AudioBank audioBank, AKRESULT loadResult)
        {
            this.IsBankLoaded = true;
            this.IsBankLoading = false;
            Audio.Log("Audio bank '{0}' has been loaded.", audioBank.BankName);
        }
    }
}
