// Stand-in for the Wwise integration's AkSoundEngine, as on a machine without the sound engine: Init fails,
// so the game binds its own null audio service. Every other call answers as Wwise does before it is
// initialised: it fails, posts nothing and loads nothing.
using System;

namespace Cyrotor.Interop.Wwise
{
	public static class AkSoundEngine
	{
		public const uint AK_INVALID_UNIQUE_ID = 0;

		/// <summary>
		/// Every argument is ignored and the answer is always AK_Fail, whereas the real Init starts
		/// the sound engine and answers AK_Success once it runs.
		/// </summary>
		public static AKRESULT Init(AkMemSettings memSettings, AkStreamMgrSettings streamSettings, AkDeviceSettings deviceSettings, AkInitSettings initSettings, AkPlatformInitSettings platformSettings, AkMusicSettings musicSettings, uint preparePoolSizeInBytes)
		{
			return AKRESULT.AK_Fail;
		}

		public static bool IsInitialized()
		{
			return false;
		}

		public static void Term()
		{
		}

		/// <summary>No engine is there to give its defaults: the records keep their values.</summary>
		public static void GetDefaultDeviceSettings(AkDeviceSettings settings)
		{
		}

		public static void GetDefaultInitSettings(AkInitSettings settings)
		{
		}

		public static void GetDefaultPlatformInitSettings(AkPlatformInitSettings settings)
		{
		}

		public static void GetDefaultMusicSettings(AkMusicSettings settings)
		{
		}

		public static AKRESULT SetBasePath(string basePath)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetCurrentLanguage(string language)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT LoadBank(string bankName, int memoryPoolID, out uint bankID)
		{
			bankID = AK_INVALID_UNIQUE_ID;
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT LoadBank(string bankName, AkCallbackManager.BankCallback callback, object cookie, int memoryPoolID, out uint bankID)
		{
			bankID = AK_INVALID_UNIQUE_ID;
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT UnloadBank(uint bankID, IntPtr memoryBankPtr)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT UnloadBank(uint bankID, IntPtr memoryBankPtr, AkCallbackManager.BankCallback callback, object cookie)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT RenderAudio()
		{
			return AKRESULT.AK_Fail;
		}

		public static void StopAll()
		{
		}

		public static AKRESULT WakeupFromSuspend()
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetPanningRule(AkPanningRule panningRule)
		{
			return AKRESULT.AK_Fail;
		}

		/// <summary>No output device is open: no speaker is in use.</summary>
		public static AkChannelConfig GetSpeakerConfiguration()
		{
			return new AkChannelConfig();
		}

		public static AKRESULT SetRTPCValue(string rtpcName, float value)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetRTPCValue(string rtpcName, float value, uint gameObjectID)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetRTPCValue(uint rtpcID, float value)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetState(uint stateGroupID, uint stateID)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetSwitch(uint switchGroupID, uint switchStateID, uint gameObjectID)
		{
			return AKRESULT.AK_Fail;
		}

		public static uint PostEvent(uint eventID, uint gameObjectID)
		{
			return AK_INVALID_UNIQUE_ID;
		}

		public static uint PostEvent(string eventName, uint gameObjectID)
		{
			return AK_INVALID_UNIQUE_ID;
		}

		public static uint PostEvent(uint eventID, uint gameObjectID, uint callbackFlags, IntPtr callback, IntPtr cookie)
		{
			return AK_INVALID_UNIQUE_ID;
		}

		public static uint PostEvent(string eventName, uint gameObjectID, uint callbackFlags, IntPtr callback, IntPtr cookie)
		{
			return AK_INVALID_UNIQUE_ID;
		}

		public static AKRESULT ExecuteActionOnEvent(uint eventID, int actionType, uint gameObjectID, int transitionDuration, int fadeCurve)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT ExecuteActionOnEvent(string eventName, int actionType, uint gameObjectID, int transitionDuration, int fadeCurve)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT RegisterGameObjInternal_WithName_WithMask(uint gameObjectID, string name, byte listenerMask)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT UnregisterGameObjInternal(uint gameObjectID)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetObjectPosition(uint gameObjectID, float positionX, float positionY, float positionZ, float frontX, float frontY, float frontZ, float topX, float topY, float topZ)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetListenerPosition(float frontX, float frontY, float frontZ, float topX, float topY, float topZ, float positionX, float positionY, float positionZ, uint listenerIndex)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT SetObjectObstructionAndOcclusion(uint gameObjectID, uint listenerIndex, float obstructionLevel, float occlusionLevel)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT GetObjectObstructionAndOcclusion(uint gameObjectID, uint listenerIndex, out float obstructionLevel, out float occlusionLevel)
		{
			obstructionLevel = 0f;
			occlusionLevel = 0f;
			return AKRESULT.AK_Fail;
		}

		public static uint DynamicSequenceOpen(uint gameObjectID, uint callbackFlags, IntPtr callback, IntPtr cookie)
		{
			return AK_INVALID_UNIQUE_ID;
		}

		public static uint ResolveDialogueEvent(uint dialogueEventID, uint[] argumentValues, uint numberOfArguments)
		{
			return AK_INVALID_UNIQUE_ID;
		}

		public static IntPtr DynamicSequenceLockPlaylist(uint sequenceID)
		{
			return IntPtr.Zero;
		}

		public static AKRESULT Playlist_Enqueue(IntPtr playlist, uint audioNodeID)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT DynamicSequenceUnlockPlaylist(uint sequenceID)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT DynamicSequencePlay(uint sequenceID)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT DynamicSequenceStop(uint sequenceID)
		{
			return AKRESULT.AK_Fail;
		}

		public static AKRESULT DynamicSequenceClose(uint sequenceID)
		{
			return AKRESULT.AK_Fail;
		}
	}
}
