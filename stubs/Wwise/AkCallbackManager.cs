// Stand-in for the Wwise integration's AkCallbackManager, which hands the engine's callbacks on to the
// game. With no engine running it has nothing to start and no callback to hand on.
using System;

namespace Cyrotor.Interop.Wwise
{
	public static class AkCallbackManager
	{
		public delegate void EventCallback(object cookie, AkCallbackType type, object callbackInfo);

		public delegate void BankCallback(uint bankID, IntPtr memoryBankPtr, AKRESULT loadResult, uint memoryPoolID, object cookie);

		public delegate void MonitoringCallback(ErrorCode errorCode, ErrorLevel errorLevel, uint playingID, IntPtr gameObjectPtr, string message);

		private static EventCallbackPackage lastAddedPackage;

		/// <summary>The callback buffer is shared with the sound engine, which is not running.</summary>
		public static AKRESULT Init()
		{
			return AKRESULT.AK_Fail;
		}

		public static void Term()
		{
			lastAddedPackage = null;
		}

		/// <summary>The engine queues no callback, so there is none to hand on.</summary>
		public static void PostCallbacks()
		{
		}

		/// <summary>No engine runs to send messages, so none reaches the callback.</summary>
		public static void SetMonitoringCallback(ErrorLevel errorLevel, MonitoringCallback callback)
		{
		}

		public static void SetLastAddedPlayingID(uint playingID)
		{
			if (lastAddedPackage != null)
			{
				lastAddedPackage.PlayingID = playingID;
			}
		}

		public class EventCallbackPackage
		{
			private EventCallbackPackage(EventCallback callback, object cookie)
			{
				this.Callback = callback;
				this.Cookie = cookie;
			}

			public EventCallback Callback { get; private set; }

			public object Cookie { get; private set; }

			public uint PlayingID { get; set; }

			/// <summary>Wraps a callback and its cookie; without a callback, no package is made and no callback is asked for.</summary>
			public static EventCallbackPackage Create(EventCallback callback, object cookie, ref uint flags)
			{
				if (callback == null || flags == 0)
				{
					flags = 0;
					return null;
				}

				lastAddedPackage = new EventCallbackPackage(callback, cookie);
				return lastAddedPackage;
			}
		}

		public class AkEventCallbackInfo
		{
			public uint eventID;
			public uint playingID;
		}

		public class AkMarkerCallbackInfo : AkEventCallbackInfo
		{
			public string strLabel;
		}

		public class AkDynamicSequenceItemCallbackInfo : AkEventCallbackInfo
		{
		}
	}
}
