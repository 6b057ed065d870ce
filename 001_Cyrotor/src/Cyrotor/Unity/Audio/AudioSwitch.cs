/*
 * Sets a switch on the sibling AudioEmitter rather than globally. Awake finds the emitter, or adds
 * one and logs an error if it is missing. Initialize waits until the emitter reports Initialized
 * before running the base initialization. OnTrigger then forwards the group and state ids when a
 * configured trigger fires.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Wwise.Editor;
using System.Collections;
using UnityEngine;
namespace Cyrotor.Unity.Audio
{
	[RequireComponent(typeof(AudioEmitter)), AddComponentMenu("Cyrotor/AudioSwitch")]
	public class AudioSwitch : AudioBaseComponent, IWwiseInfosHolder
	{
		[SerializeField]
		private int groupID = 0;
		[SerializeField]
		private int stateID = 0;
		private AudioEmitter audioEmitter;
		[SerializeField]
		private TriggerType setSwitchTriggers = TriggerType.Start;
		protected override bool IsReadyToTrigger
		{
			get
			{
				return this.audioEmitter != null;
			}
		}
		void IWwiseInfosHolder.SetInfo(string objectName, int objectID, int groupID)
		{
			this.stateID = objectID;
			this.groupID = groupID;
		}
		protected override void Awake()
		{
			base.Awake();
			this.audioEmitter = base.GetComponent<AudioEmitter>();
			if (this.audioEmitter == null)
			{
				Audio.LogError("Missing audio emitter", new object[0]);
				// Adding the emitter keeps audioEmitter non-null, which IsReadyToTrigger and
				// Initialize depend on.
				this.audioEmitter = base.gameObject.AddComponent<AudioEmitter>();
			}
		}
		protected override IEnumerator Initialize()
		{
			// Polls once per frame; if the emitter never initializes, base initialization never
			// runs.
			while (!this.audioEmitter.Initialized)
			{
				yield return null;
			}
			yield return base.Initialize();
			yield break;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.audioEmitter = null;
		}
		protected override void OnTrigger(AudioBaseComponent.TriggerType trigger)
		{
			// As in AudioState, a zero id is treated as unset.
			if (this.groupID == 0 || this.stateID == 0)
			{
				return;
			}
			if ((this.setSwitchTriggers & trigger) == AudioBaseComponent.TriggerType.None)
			{
				return;
			}
			Audio.AssertNotNull(this.audioEmitter);
			this.audioEmitter.SetSwitch((uint)this.groupID, (uint)this.stateID);
		}
	}
}
