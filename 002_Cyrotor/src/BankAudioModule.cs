/*
 * An audio module that loads and unloads sound banks through IBankService as game events arrive.
 * Load waits until the bank service exists, then loads the static banks and marks the module
 * loaded. OnEventReceived maps each event name to a bank set: game, battle, the three banks of a
 * ship design's hull, or a faction's dialogue bank. Every load and unload goes through LoadBanks
 * or UnloadBanks. These track a per-definition ReferenceCount, raised when a load completes and
 * lowered on unload. Release unloads only the static banks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Interop.Wwise;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Debug;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Cyrotor;

public class BankAudioModule : AudioModule
{
	[SerializeField]
	private AudioBankDefinition[] staticBanks;

	[SerializeField]
	private AudioBankDefinition[] gameBanks;

	[SerializeField]
	private AudioBankDefinition[] battleBanks;

	[SerializeField]
	private HullBanksDefinition[] hullBanks;

	[SerializeField]
	private NamedAudioBankDefinition[] dialogueBanks;

	public override IEnumerator Load(IAudioService audioService)
	{
		this.bankService = Services.GetService<IBankService>();

		// The service may not be registered yet; the coroutine polls once per frame until it is,
		// and waits forever if it never appears.
		while (this.bankService == null)
		{
			this.bankService = Services.GetService<IBankService>();

			yield return null;
		}

		using (new UnityProfilerSample("LoadBank"))
		{
			this.LoadBanks(this.staticBanks);
		}

		base.IsLoaded = true;

		yield break;
	}

	public override void Release()
	{
		this.UnloadBanks(this.staticBanks);

		base.IsLoaded = false;
		this.bankService = null;
	}

	public override void OnEventReceived(StaticString eventName, object[] parameters)
	{
		// Events are ignored until Load has finished and after Release has run.
		if (!base.IsLoaded)
			return;

		if (eventName == Audio.ModuleEvents.GameStart)
		{
			this.LoadBanks(this.gameBanks);
		}
		else if (eventName == Audio.ModuleEvents.GameRelease)
		{
			this.UnloadBanks(this.gameBanks);
		}
		else if (eventName == Audio.ModuleEvents.BattleLoad)
		{
			this.LoadBanks(this.battleBanks);
		}
		else if (eventName == Audio.ModuleEvents.BattleUnload)
		{
			this.UnloadBanks(this.battleBanks);
		}
		else if (eventName == Audio.ModuleEvents.ShipDesignLoad)
		{
            // A missing or non-ShipDesign first parameter is silently ignored.
            ShipDesign shipDesign = parameters.Length > 0 ? parameters[0] as ShipDesign : null;
			if (shipDesign != null)
			{
				this.LoadBanks(this.GetHullBanks(shipDesign));
			}
		}
		else if (eventName == Audio.ModuleEvents.ShipDesignUnload)
		{
            ShipDesign shipDesign = parameters.Length > 0 ? parameters[0] as ShipDesign : null;
			if (shipDesign != null)
			{
				this.UnloadBanks(this.GetHullBanks(shipDesign));
			}
		}
		else if (eventName == Audio.ModuleEvents.DialogueLoad || eventName == Audio.ModuleEvents.DialogueUnload)
		{
			// The same lookup serves both events; the event name then picks load or unload.
			StaticString factionName = parameters[0] as StaticString;
			AudioBankDefinition bank = this.GetDialogueBank(factionName);
			if (bank == null)
			{
				Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Audio, "No dialogue bank for faction {0}", new object[]
				{
					factionName
				});
				return;
			}

			if (eventName == Audio.ModuleEvents.DialogueLoad)
			{
				this.LoadBank(bank);
			}
			else
			{
				this.UnloadBank(bank);
			}
		}
	}

	/// <summary>
	/// This is a lazy iterator: the hull search runs only when the result is enumerated. It yields
	/// the generic, engine and hull banks in that order, and any of them may be null. Null entries
	/// are skipped by LoadBanks and UnloadBanks. An unknown hull yields nothing and logs a warning.
	/// </summary>
	private IEnumerable<AudioBankDefinition> GetHullBanks(ShipDesign shipDesign)
	{
		StaticString hullReference = shipDesign.Hull.Name;
		HullBanksDefinition hullBanksDefinition = Array.Find<HullBanksDefinition>(this.hullBanks, (HullBanksDefinition match) => match.HullReference == hullReference);
		if (hullBanksDefinition != null)
		{
			yield return hullBanksDefinition.GenericBank;
			yield return hullBanksDefinition.EngineBank;
			yield return hullBanksDefinition.HullBank;
		}
		else
		{
			Cyrotor.Diagnostics.LogWarning(Cyrotor.Diagnostics.Flags.Audio, "Can't retrieve bank for hull {0}.", new object[]
			{
				hullReference
			});
		}
		yield break;
	}

	private AudioBankDefinition GetDialogueBank(StaticString factionName)
	{
		// Linear search in array order, so with duplicate Names the first entry wins; no match
		// returns null.
		for (int i = 0; i < this.dialogueBanks.Length; i++)
		{
			if (dialogueBanks[i].Name == factionName)
			{
				return dialogueBanks[i];
			}
		}
		return null;
	}

	private void UnloadBanks(IEnumerable<AudioBankDefinition> audioBankDefinitions)
	{
		if (audioBankDefinitions == null)
		{
			return;
		}
		foreach (AudioBankDefinition audioBankDefinition in audioBankDefinitions)
		{
			if (audioBankDefinition != null && !(audioBankDefinition.AudioBank == null))
			{
				// The service unload is requested before the count check, so it is issued even
				// when the count is already zero. The count never goes below zero; that case only
				// logs a warning.
				this.bankService.UnloadBank(audioBankDefinition.AudioBank);
				if (audioBankDefinition.ReferenceCount > 0)
				{
					audioBankDefinition.ReferenceCount--;
				}
				else
				{
					Cyrotor.Diagnostics.LogWarning("A bank that is not loading has been asked to be unloaded.");
				}
			}
		}
	}

	/// <summary>
	/// Synchronous loads raise ReferenceCount at once. Asynchronous loads raise it only in the
	/// callback, and only on AK_Success, so a failed async load leaves the count unchanged. For
	/// example, a bank loaded twice and unloaded once ends at 1, counting from its serialized
	/// starting value.
	/// </summary>
	private void LoadBanks(IEnumerable<AudioBankDefinition> audioBankDefinitions)
	{
		if (audioBankDefinitions == null)
		{
			return;
		}
		// Each call builds its own closure over this call's collection, so the callback matches
		// finished banks only against the definitions passed here.
		AudioManager.BankCallback bankCallback = delegate(AudioBank audioBank, AKRESULT loadResult)
		{
			if (loadResult != AKRESULT.AK_Success)
			{
				return;
			}
			// This re-enumerates audioBankDefinitions on every callback; for the lazy GetHullBanks
			// sequence that repeats the hull search.
			AudioBankDefinition audioBankDefinition = audioBankDefinitions.FirstOrDefault((AudioBankDefinition match) => match.AudioBank.Equals(audioBank));
			if (audioBankDefinition == null)
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Audio, "Unknow bank finished to be loaded: {0}.", new object[]
				{
					audioBank.BankName
				});
				return;
			}
			audioBankDefinition.ReferenceCount++;
		};
		foreach (AudioBankDefinition bankDefinition in audioBankDefinitions)
		{
			if (bankDefinition != null && !(bankDefinition.AudioBank == null))
			{
				if (bankDefinition.LoadAsync)
				{
					this.bankService.LoadBankAsync(bankDefinition.AudioBank, bankCallback);
				}
				else
				{
					this.bankService.LoadBank(bankDefinition.AudioBank);
					bankDefinition.ReferenceCount++;
				}
			}
		}
	}

	/// <summary>
	/// Wraps one definition in an array so that single dialogue banks follow the same null checks
	/// and counting as bank sets.
	/// </summary>
	private void LoadBank(AudioBankDefinition audioBankDefinition)
	{
		this.LoadBanks(new AudioBankDefinition[]
		{
			audioBankDefinition
		});
	}

	private void UnloadBank(AudioBankDefinition audioBankDefinition)
	{
		this.UnloadBanks(new AudioBankDefinition[]
		{
			audioBankDefinition
		});
	}

	private IBankService bankService;


	[Serializable]
	public class AudioBankDefinition
	{
		[SerializeField]
		public Cyrotor.Unity.Audio.AudioBank AudioBank;

		/// <summary>
		/// Serialized, so the count starts from whatever value the asset holds, not necessarily
		/// zero.
		/// </summary>
		[SerializeField]
		public int ReferenceCount;

		[SerializeField]
		public bool LoadAsync;
	}

	[Serializable]
	public class HullBanksDefinition
	{
		[SerializeField]
		public string HullReference;

		[SerializeField]
		public AudioBankDefinition GenericBank;

		[SerializeField]
		public AudioBankDefinition EngineBank;

		[SerializeField]
		public AudioBankDefinition HullBank;
	}

	[Serializable]
	public class NamedAudioBankDefinition : AudioBankDefinition
	{
		[SerializeField]
		public string Name;
	}
}
