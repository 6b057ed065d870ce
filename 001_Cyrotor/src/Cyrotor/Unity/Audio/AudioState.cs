/*
 * Sets a global audio state, given as a group id and a state id, through the audio service when
 * one of the configured triggers fires. Start polls each frame until the service exists. The ids
 * can be filled in through IWwiseInfosHolder, where objectID becomes the state id.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Wwise.Editor;
using System.Collections;
using UnityEngine;
namespace Cyrotor.Unity.Audio
{
	[AddComponentMenu("Cyrotor/AudioState")]
	public class AudioState : AudioBaseComponent, IWwiseInfosHolder
	{
		[SerializeField]
		private int groupID = 0;
		[SerializeField]
		private int stateID = 0;
		private IAudioService audioService;
		[SerializeField]
		private TriggerType setStateTriggers = TriggerType.Start;
		protected override bool IsReadyToTrigger
		{
			get
			{
				return !(this.audioService == null);
			}
		}
		void IWwiseInfosHolder.SetInfo(string objectName, int objectID, int groupID)
		{
			this.stateID = objectID;
			this.groupID = groupID;
		}
		protected override IEnumerator Start()
		{
			yield return base.StartCoroutine(base.Start());
			this.audioService = Services.GetService<IAudioService>();
			while (this.audioService == null)
			{
				yield return null;
				this.audioService = Services.GetService<IAudioService>();
			}
			yield break;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.audioService = null;
		}
		protected override void OnTrigger(AudioBaseComponent.TriggerType trigger)
		{
			// Zero in either id means the component is not configured, so nothing is sent.
			if (this.groupID == 0 || this.stateID == 0)
			{
				return;
			}
			// setStateTriggers is a flag mask; with the default Start, only triggers that share
			// that bit get through.
			if ((this.setStateTriggers & trigger) == AudioBaseComponent.TriggerType.None)
			{
				return;
			}
			Audio.AssertNotNull(this.audioService);
			this.audioService.SetState((uint)this.groupID, (uint)this.stateID);
		}
	}
}
