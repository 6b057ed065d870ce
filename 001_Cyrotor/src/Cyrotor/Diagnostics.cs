using System;
using System.Diagnostics;
using UnityEngine;

namespace Cyrotor
{
	/// <summary>
	/// The framework's log, asserts and loading progress. Every message carries the flags of the
	/// subsystem that wrote it and the stack of its caller; it is written to the engine's log and
	/// handed to the MessageLogged listeners (the functional tests, the debug windows and clients).
	/// </summary>
	public partial class Diagnostics
	{
		protected Diagnostics()
		{
		}

		/// <summary>
		/// The form of the log that a functional test asks for; Text is the one a test configuration sets.
		/// </summary>
		public enum LogFormat
		{
			Default,
			Text
		}

		[System.Flags]
		public enum Flags : ulong
		{
			None = 0,
			Audio = 1UL << 0,
			Game = 1UL << 1,
			Gameplay = 1UL << 2,
			Services = 1UL << 3,
			AI = 1UL << 4,
			BehaviourTrees = 1UL << 5,
			gameClient = 1UL << 6,
			Orders = 1UL << 7,
			Network = 1UL << 8,
			Lobby = 1UL << 9,
			Simulation = 1UL << 10,
			Games = 1UL << 11,
			GUI = 1UL << 12,
			Networking = 1UL << 13,
			Data = 1UL << 14,
			Framework = 1UL << 15,
			View = 1UL << 16,
			GameLog = 1UL << 17,
			Steam = 1UL << 18,
			ServerGame = 1UL << 19,
			RuntimeAI = 1UL << 20,
			InputServices = 1UL << 21,
			Input = 1UL << 22,
			GameCore = 1UL << 23,
			Unlock = 1UL << 24,
			Resources = 1UL << 25,
			Graphics = 1UL << 26,
			Editor = 1UL << 27,
			Message = 1UL << 28,
			GameEntityService = 1UL << 29,
			FlagMultiplayer = 1UL << 30,
			Exceptions = 1UL << 31,
			Xml = 1UL << 32,
			Jenkins = 1UL << 33,
			Gui = 1UL << 34,
			Galaxy = 1UL << 35,
			EventManager = 1UL << 36,
			Diplomacy = 1UL << 37,
			DepartmentOfTheTreasury = 1UL << 38,
			Datatable = 1UL << 39,
			_Gui = 1UL << 40,
			Wwise = 1UL << 41,
			Session = 1UL << 42,
			RuntimeLogs = 1UL << 43,
			Presentation = 1UL << 44,
			Order = 1UL << 45,
			Levers = 1UL << 46,
			Important = 1UL << 47,
			HxFx = 1UL << 48,
			GuiEvent = 1UL << 49,
			General = 1UL << 50,
			Event = 1UL << 51,
			ErrorDatabase = 1UL << 52,
			Encounter = 1UL << 53,
			Descriptor = 1UL << 54,
			Debug = 1UL << 55,
			Database = 1UL << 56,
			ContentProblemSimulation = 1UL << 57,
			Authority = 1UL << 58,
			Action = 1UL << 59,
			AGE = 1UL << 60,
			Default = 1UL << 61,
			All = ulong.MaxValue,
		}

		public delegate void MessageLoggedEventHandler(LogMessage message);

		public static event MessageLoggedEventHandler MessageLogged;

		public delegate void PrismMessageEventHandler(Cyrotor.AI.Common.IO.PrismPerformanceEntry prismPerformanceEntry);

		/// <summary>
		/// The AI's performance entries, which the AI relays through PrismMessageSendInternal.
		/// </summary>
		public static event PrismMessageEventHandler PrismMessageSended;

		public static void Log(string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Log, Flags.Default, Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames());
		}

		public static void Log(Flags flags, string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Log, flags, Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames());
		}

		public static void LogWarning(string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Warning, Flags.Default, Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames());
		}

		public static void LogWarning(Flags flags, string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Warning, flags, Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames());
		}

		public static void LogError(string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Error, Flags.Default, Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames());
		}

		public static void LogError(Flags flags, string format, params object[] args)
		{
			Diagnostics.LogInternal(LogType.Error, flags, Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames());
		}

		/// <summary>
		/// An error that must not stop what is running (an automated run or a test that stops on
		/// errors): written to the engine's log as an error, handed to the listeners as a warning.
		/// </summary>
		public static void LogErrorNonBlocking(Flags flags, string format, params object[] args)
		{
			Diagnostics.Write(LogType.Error, new LogMessage(LogType.Warning, flags, Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames(), false, null, 0));
		}

		public static void LogException(System.Exception exception)
		{
			Diagnostics.LogException(Flags.Exceptions, exception);
		}

		public static void LogException(Flags flags, System.Exception exception)
		{
			Diagnostics.LogInternal(LogType.Exception, flags, exception.ToString(), new StackTrace(exception, true).GetFrames());
		}

		/// <summary>
		/// A failed assert is logged as such, with the stack of its caller; execution goes on.
		/// </summary>
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Diagnostics.LogInternal(LogType.Assert, Flags.Default, "Assertion failed.", new StackTrace(1, true).GetFrames());
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				Diagnostics.LogInternal(LogType.Assert, Flags.Default, "Assertion failed: " + Diagnostics.Format(format, args), new StackTrace(1, true).GetFrames());
			}
		}

		public static void AssertNotNull(object objectReference)
		{
			if (objectReference == null)
			{
				Diagnostics.LogInternal(LogType.Assert, Flags.Default, "Assertion failed: the reference is null.", new StackTrace(1, true).GetFrames());
			}
		}

		/// <summary>
		/// A failed assert reported by a subsystem's own assert helper, with the stack it took.
		/// </summary>
		public static void OnAssertReached(Flags flags, StackFrame[] stackFrames)
		{
			Diagnostics.AssertInternal(flags, "Assertion failed.", stackFrames, false, null, 0);
		}

		/// <summary>
		/// A failed assert with its message and stack; one relayed from another thread (external)
		/// carries that thread's name and the indentation its sender gave it.
		/// </summary>
		public static void AssertInternal(Flags flags, string message, StackFrame[] stackFrames, bool external, string threadName, int indentLevel)
		{
			Diagnostics.LogInternal(LogType.Assert, flags, message, stackFrames, external, threadName, indentLevel);
		}

		/// <summary>
		/// Every message goes through here: the subsystems' own log helpers call it with the stack
		/// they took, and the AI relays the messages of its threads (external).
		/// </summary>
		public static void LogInternal(LogType logType, Flags flags, string message, StackFrame[] stackFrames, bool external = false, string threadName = null, int indentLevel = 0)
		{
			Diagnostics.Write(logType, new LogMessage(logType, flags, message, stackFrames, external, threadName, indentLevel));
		}

		public static void PrismMessageSendInternal(Cyrotor.AI.Common.IO.PrismPerformanceEntry prismPerformanceEntry)
		{
			if (Diagnostics.PrismMessageSended != null)
			{
				Diagnostics.PrismMessageSended(prismPerformanceEntry);
			}
		}

		/// <summary>
		/// A message without arguments is written as it is, so braces in it need no escaping.
		/// </summary>
		private static string Format(string format, object[] args)
		{
			if (args == null || args.Length == 0)
			{
				return format;
			}

			return string.Format(format, args);
		}

		/// <summary>
		/// Writes the message to the engine's log under the given type (an assert with its stack),
		/// then hands it to the listeners.
		/// </summary>
		private static void Write(LogType engineLogType, LogMessage message)
		{
			string prefix = (message.External && !string.IsNullOrEmpty(message.ThreadName) ? "[" + message.ThreadName + "] " : string.Empty) + new string(' ', 2 * System.Math.Max(message.IndentLevel, 0));
			string text = string.Format("({0}) {1}{2}", message.Flags, prefix, message.Message);
			switch (engineLogType)
			{
			case LogType.Log:
				UnityEngine.Debug.Log(text);
				break;
			case LogType.Warning:
				UnityEngine.Debug.LogWarning(text);
				break;
			case LogType.Assert:
				UnityEngine.Debug.LogAssertion(text + "\n" + message.ComputeStackTrace());
				break;
			default:
				UnityEngine.Debug.LogError(text);
				break;
			}

			if (Diagnostics.MessageLogged != null)
			{
				Diagnostics.MessageLogged(message);
			}
		}

		/// <summary>
		/// One message as it was logged: its type, the flags of its subsystem, its text and stack.
		/// </summary>
		public class LogMessage
		{
			public LogMessage(LogType logType, Flags flags, string message, StackFrame[] stackFrames, bool external, string threadName, int indentLevel)
			{
				this.LogType = logType;
				this.Flags = flags;
				this.Message = message;
				this.StackFrames = stackFrames ?? new StackFrame[0];
				this.External = external;
				this.ThreadName = threadName;
				this.IndentLevel = indentLevel;
			}

			public LogType LogType { get; private set; }

			public Flags Flags { get; private set; }

			public string Message { get; private set; }

			public StackFrame[] StackFrames { get; private set; }

			public bool External { get; private set; }

			public string ThreadName { get; private set; }

			public int IndentLevel { get; private set; }

			/// <summary>
			/// The stack as text, a frame a line.
			/// </summary>
			public string ComputeStackTrace()
			{
				return string.Concat(Array.ConvertAll(this.StackFrames, frame => frame.ToString()));
			}
		}

		/// <summary>
		/// <summary>
		/// Names the subsystem under which a class's messages are filed.
		/// </summary>
		[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
		public class TagAttribute : Attribute
		{
			public TagAttribute(string name)
			{
				this.Name = name;
			}

			public string Name { get; private set; }
		}

		/// <summary>
		/// An exception whose message is formatted like a log message.
		/// </summary>
		public class Exception : System.Exception
		{
			public Exception(string format, params object[] args)
				: base(Diagnostics.Format(format, args))
			{
			}
		}

		/// <summary>
		/// The progress of the current loading step (0 to 1), with its message and caption, shown by
		/// the loading screens.
		/// </summary>
		public static class Progress
		{
			public static event EventHandler ProgressChange;

			public static float Current { get; private set; }

			public static string Message { get; private set; }

			public static string Caption { get; private set; }

			public static bool IsProgressing { get; private set; }

			public static void SetProgress(float value)
			{
				Progress.SetProgress(value, Progress.Message, Progress.Caption);
			}

			public static void SetProgress(float value, string message, string caption)
			{
				Progress.Current = System.Math.Min(System.Math.Max(value, 0f), 1f);
				Progress.Message = message;
				Progress.Caption = caption;
				Progress.IsProgressing = true;
				Progress.OnProgressChange();
			}

			public static void Clear()
			{
				Progress.Current = 0f;
				Progress.Message = null;
				Progress.Caption = null;
				Progress.IsProgressing = false;
				Progress.OnProgressChange();
			}

			private static void OnProgressChange()
			{
				if (Progress.ProgressChange != null)
				{
					Progress.ProgressChange(null, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// How far each player of a multiplayer game has come in loading it, by empire index: the
		/// client records the step each player reports, and the loading screen lists them.
		/// </summary>
		public static class MultiplayerProgress
		{
			private static readonly System.Collections.Generic.SortedDictionary<int, UserProgress> userProgresses = new System.Collections.Generic.SortedDictionary<int, UserProgress>();

			public static event Action<Cyrotor.Interop.Steamworks.SteamID, int, string> ProgressChange;

			/// <summary>
			/// One entry a player, in the order of the empires.
			/// </summary>
			public static UserProgress[] UserProgresses
			{
				get
				{
					UserProgress[] progresses = new UserProgress[MultiplayerProgress.userProgresses.Count];
					MultiplayerProgress.userProgresses.Values.CopyTo(progresses, 0);
					return progresses;
				}
			}

			public static void SetProgress(Cyrotor.Interop.Steamworks.SteamID steamIDUser, int empireIndex, string status)
			{
				MultiplayerProgress.userProgresses[empireIndex] = new UserProgress(steamIDUser, empireIndex, status);
				if (MultiplayerProgress.ProgressChange != null)
				{
					MultiplayerProgress.ProgressChange(steamIDUser, empireIndex, status);
				}
			}

			public static void Clear()
			{
				MultiplayerProgress.userProgresses.Clear();
			}

			public class UserProgress
			{
				public UserProgress(Cyrotor.Interop.Steamworks.SteamID steamIDUser, int empireIndex, string status)
				{
					this.SteamIDUser = steamIDUser;
					this.EmpireIndex = empireIndex;
					this.Status = status;
				}

				public Cyrotor.Interop.Steamworks.SteamID SteamIDUser { get; private set; }

				public int EmpireIndex { get; private set; }

				public string Status { get; private set; }
			}
		}
	}
}
