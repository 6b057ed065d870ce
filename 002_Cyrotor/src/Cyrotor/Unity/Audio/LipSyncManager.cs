/*
 * Drives lip-sync animation from dialogue audio. At bind time it loads every LipSyncData asset
 * under a Resources folder into a table keyed by name, and it subscribes to the dialogue service's
 * dynamic-dialogue callbacks. PlayLipSync posts a dialogue sequence and records which LipSync
 * component belongs to the returned sequence id. When the audio engine later reports a marker, the
 * marker label picks the LipSyncData and the playing id picks the component, which then plays.
 * BindServices must finish before any play call, since it creates both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Audio
{
	using Resources = UnityEngine.Resources;
	public class LipSyncManager : Cyrotor.Unity.Framework.Manager, ILipSyncService
	{
		/// <summary>
		/// Raised with true by StopLipSync, or with false and the cookie's sequence id when an item
		/// of a dynamic sequence ends.
		/// </summary>
		public event Action<uint, bool> OnLipsyncStopped;

		[SerializeField]
		private string lipsyncDataPath = "LipSyncData";

		[SerializeField]
		private AudioMaterial[] audioMaterials;

		/// <summary>
		/// Filled once in BindServices; when two assets share a name, the first one loaded is kept.
		/// </summary>
		public Dictionary<StaticString, RogoDigital.Lipsync.LipSyncData> LipSyncDatas { get; private set; }

		private global::IAudioDialogueService audioDialogueService;

		/// <summary>
		/// Maps the playing id returned by Post2DDynamicDialogueEvent to the LipSync component that
		/// animates that sequence's markers.
		/// </summary>
		private Dictionary<uint, RogoDigital.Lipsync.LipSync> currentLipSyncPerSequence;

		public override IEnumerator BindServices()
		{
			yield return base.BindServices();
			// The callback subscription on the next line relies on this binding having assigned
			// audioDialogueService.
			yield return this.BindService<global::IAudioDialogueService>((global::IAudioDialogueService service) => this.audioDialogueService = service);
			this.audioDialogueService.OnDynamicDialogueCallback += this.AudioService_OnDynamicDialogueCallback;

			// Logs only once, on the first null entry, and then stops scanning; the array itself
			// is left unchanged.
			for (int i = 0; i < this.audioMaterials.Length; i++)
			{
				if (this.audioMaterials[i] == null)
				{
					Diagnostics.LogError("LipSyncManager audio materials corruption");
					break;
				}
			}

			this.currentLipSyncPerSequence = new Dictionary<uint, RogoDigital.Lipsync.LipSync>();

			// Loads every LipSyncData asset under lipsyncDataPath. A missing phoneme or gesture
			// track only logs a warning, and the asset is still registered.
			RogoDigital.Lipsync.LipSyncData[] lipSyncDatas = Resources.LoadAll<RogoDigital.Lipsync.LipSyncData>(this.lipsyncDataPath);
			this.LipSyncDatas = new Dictionary<StaticString, RogoDigital.Lipsync.LipSyncData>();
			for (int i = 0; i < lipSyncDatas.Length; i++)
			{
				RogoDigital.Lipsync.LipSyncData lipSyncData = lipSyncDatas[i];

				// Verification of data
				if (lipSyncData.phonemeData == null || lipSyncData.phonemeData.Length == 0)
				{
					Diagnostics.LogWarning(Diagnostics.Flags.Audio | Diagnostics.Flags.Resources, "LipSync Data {0} has no phoneme", lipSyncData.name);
				}
				if (lipSyncData.gestureData == null || lipSyncData.gestureData.Length == 0)
				{
					Diagnostics.LogWarning(Diagnostics.Flags.Audio | Diagnostics.Flags.Resources, "LipSync Data {0} has no gesture", lipSyncData.name);
				}

				// Duplicate names are reported without stopping the load, and the later asset is
				// dropped.
				if (this.LipSyncDatas.ContainsKey(lipSyncData.name))
				{
					Diagnostics.LogErrorNonBlocking(Diagnostics.Flags.Audio | Diagnostics.Flags.Resources, "LipSync Data with name {0} already exists. Each LipSync Data must have an unique name", lipSyncData.name);
				}
				else
				{
					this.LipSyncDatas.Add(lipSyncData.name, lipSyncData);
				}
			}

			// The count is of loaded assets, so it still includes duplicates that were not added.
			Diagnostics.Log(Diagnostics.Flags.Audio | Diagnostics.Flags.Resources, "{0} LipSync Data successfully loaded", lipSyncDatas.Length);
			// The service is registered last, so other code can only reach it once the table is
			// filled.
			Services.AddService<ILipSyncService>(this);
		}

		public uint PlayLipSync(RogoDigital.Lipsync.LipSync lipSync, AudioMaterial dialogue, params AudioMaterial[] arguments)
		{
			uint sequenceId = this.audioDialogueService.Post2DDynamicDialogueEvent(dialogue, arguments);

			// Dictionary.Add throws if this sequence id is already registered.
			this.currentLipSyncPerSequence.Add(sequenceId, lipSync);
			return sequenceId;
		}

		public uint PlayLipSync(RogoDigital.Lipsync.LipSync lipSync, StaticString dialogueName, params StaticString[] argumentNames)
		{
			// Returns 0, and posts nothing, when the dialogue name or any argument name has no
			// matching AudioMaterial.
			AudioMaterial audioMaterial = GetAudioMaterial(dialogueName, true);
			if (audioMaterial == null)
			{
				return 0;
			}

			AudioMaterial[] arguments = new AudioMaterial[argumentNames.Length];
			for (int i = 0; i < argumentNames.Length; i++)
			{
				arguments[i] = this.GetAudioMaterial(argumentNames[i], true);
				if (arguments[i] == null)
				{
					return 0;
				}
			}

			return this.PlayLipSync(lipSync, audioMaterial, arguments); ;
		}

		public void StopLipSync(RogoDigital.Lipsync.LipSync lipSync, uint sequenceId)
		{
			this.audioDialogueService.StopDynamicDialogueEvent(sequenceId);

			// The dialogue event is stopped first, then the animation, and only after that are
			// listeners notified with true.
			lipSync.Stop(true);
			if (this.OnLipsyncStopped != null)
			{
				this.OnLipsyncStopped(sequenceId, true);
			}
		}

		protected override void Releasing()
		{
			if (this.audioDialogueService != null)
			{
				this.audioDialogueService.OnDynamicDialogueCallback -= this.AudioService_OnDynamicDialogueCallback;
			}
			base.Releasing();
		}

		private AudioMaterial GetAudioMaterial(StaticString name, bool notifyWarning = true)
		{
			for (int i = 0; i < this.audioMaterials.Length; i++)
			{
				// Linear scan where the first material whose EventName matches wins.
				if (this.audioMaterials[i].EventName == name)
				{
					return this.audioMaterials[i];
				}
			}

			if (notifyWarning)
			{
				Diagnostics.LogWarning("Failed to retrieve AudioMaterial {0}. Refresh Audio Materials in the LipSyncManager (may need to de-comment the code)", name);
			}
			return null;
		}

		private void AudioService_OnDynamicDialogueCallback(Cyrotor.Interop.Wwise.AkCallbackType callbackType, object info, object cookie)
		{
			// Only markers with a non-empty label drive animation, and the label must equal a
			// LipSyncData asset name; callback types other than these two are ignored.
			if (callbackType == Interop.Wwise.AkCallbackType.AK_Marker)
			{
				Cyrotor.Interop.Wwise.AkCallbackManager.AkMarkerCallbackInfo markerInfo = (Cyrotor.Interop.Wwise.AkCallbackManager.AkMarkerCallbackInfo)info;
				if (!StaticString.IsNullOrEmpty(markerInfo.strLabel))
				{
					RogoDigital.Lipsync.LipSyncData lipSyncData;
					if (this.LipSyncDatas.TryGetValue(markerInfo.strLabel, out lipSyncData))
					{
						RogoDigital.Lipsync.LipSync lipSync;
						// The playing id links the marker back to the component registered in
						// PlayLipSync.
						if (this.currentLipSyncPerSequence.TryGetValue(markerInfo.playingID, out lipSync))
						{
							lipSync.Play(lipSyncData);
						}
						else
						{
							Diagnostics.LogWarning(Diagnostics.Flags.Audio, "Unknown sequence id {0}", markerInfo.playingID);
						}
					}
					else
					{
						Diagnostics.LogWarning(Diagnostics.Flags.Audio, "LipSyncData '{0}' could not be found", markerInfo.strLabel);
					}
				}
			}
			else if (callbackType == Interop.Wwise.AkCallbackType.AK_EndOfDynamicSequenceItem)
			{
				// Reports the sequence id carried in the cookie, not in the info object, and
				// passes false to set it apart from an explicit stop.
				global::DialogueCallbackCookie Cookie = cookie as global::DialogueCallbackCookie;
				if (OnLipsyncStopped != null)
				{
					OnLipsyncStopped(Cookie.SequenceId, false);
				}
			}

		}
	}
}
