/*
 * Static logging helpers tagged with the Audio diagnostics flag, plus shared name tables for audio
 * code. The Log, LogWarning and LogError helpers format the message, capture the caller's stack
 * frames and pass both to Cyrotor.Diagnostics.LogInternal with the Audio flag. LogException hands
 * the exception straight to Cyrotor.Diagnostics. The nested ModuleEvents strings are the event
 * names that audio modules test for in OnEventReceived. BankAudioModule is one such module.
 */
using System;
using System.Diagnostics;
using Cyrotor;

public static class Audio
{
	private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.Audio;

	/// <summary>
	/// The JetBrains ContractAnnotation tells code analysis that execution halts when condition is
	/// false, so the analyzer treats code after the call as if the condition held.
	/// </summary>
	[JetBrains.Annotations.ContractAnnotation("halt <= condition: false")]
	public static void Assert(bool condition)
	{
		if(!condition)
		{
			StackTrace stackTrace = new StackTrace(1, true); 
		}
	}

	/// <summary>
	/// This annotation has no condition, so analysis treats every call of this overload as halting.
	/// </summary>
	[JetBrains.Annotations.ContractAnnotation("halt <=")]
	public static void Assert(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true); 
	}

	[JetBrains.Annotations.ContractAnnotation("halt <= condition: false")]
	public static void Assert(bool condition, string format, params object[] args)
	{
		if (!condition)
		{
			StackTrace stackTrace = new StackTrace(1, true); 
		}
	}

	/// <summary>
	/// Analysis treats code after this call as if objectReference were non-null.
	/// </summary>
	[JetBrains.Annotations.ContractAnnotation("halt <= objectReference: null")]
	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			StackTrace stackTrace = new StackTrace(1, true); 
		}
	}

	/// <summary>
	/// Passing 1 to StackTrace skips this method's own frame, so the frames sent to LogInternal
	/// begin at the caller; true requests file and line data. string.Format throws FormatException
	/// when the format names more placeholders than args supplies.
	/// </summary>
	public static void Log(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true);

        Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Log, Cyrotor.Diagnostics.Flags.Audio, string.Format(format, args), 
			stackTrace.GetFrames(), false, null, 0);
	}

	public static void LogError(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true);

		Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Error, Cyrotor.Diagnostics.Flags.Audio, string.Format(format, args),
			stackTrace.GetFrames(), false, null, 0);
	}

	/// <summary>
	/// No stack trace is captured here, unlike the other helpers; only the exception itself is
	/// passed on.
	/// </summary>
	public static void LogException(Exception exception)
	{
		Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.Audio, exception);
	}

	public static void LogWarning(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, true);

		Cyrotor.Diagnostics.LogInternal(UnityEngine.LogType.Warning, Cyrotor.Diagnostics.Flags.Audio, string.Format(format, args),
			stackTrace.GetFrames(), false, null, 0);
	}

	public static string[] ShipTags = new string[]
	{
		"Ship",
		"FX"
	};

	/// <summary>
	/// Modules compare the received eventName with these values. For example, BankAudioModule loads
	/// its gameBanks on GameStart and unloads them on GameRelease.
	/// </summary>
	public static class ModuleEvents
	{
		public static StaticString GameStart = (StaticString)"GameStart";
		public static StaticString GameRelease = (StaticString)"GameRelease";
		public static StaticString BattleLoad = (StaticString)"BattleLoad";
		public static StaticString BattleStart = (StaticString)"BattleStart";
		public static StaticString BattleStop = (StaticString)"BattleStop";
		public static StaticString BattleUnload = (StaticString)"BattleUnload";
		public static StaticString GroundBattleStart = (StaticString)"GroundBattleStart";
		public static StaticString GroundBattleStop = (StaticString)"GroundBattleStop";
		public static StaticString ElectionStart = (StaticString)"ElectionStart";
		public static StaticString ElectionStop = (StaticString)"ElectionStop";
		public static StaticString ShipDesignLoad = (StaticString)"ShipDesignLoad";
		public static StaticString ShipDesignUnload = (StaticString)"ShipDesignUnload";
		public static StaticString DialogueLoad = (StaticString)"DialogueLoad";
		public static StaticString DialogueUnload = (StaticString)"DialogueUnload";

		public static StaticString VictoryScreenShow = (StaticString)"VictoryScreenShow";
		public static StaticString VictoryScreenHide = (StaticString)"VictoryScreenHide";
		public static StaticString CreditScreenShow = (StaticString)"CreditScreenShow";
		public static StaticString CreditScreenHide = (StaticString)"CreditScreenHide";

		/// <summary>
		/// The strings differ from the field names, so a sender must use these fields or the
		/// literal strings "MajorEmpireMet" and "DiplomaticRelationChange" for a listener to match.
		/// </summary>
		public static StaticString NotificationMajorEmpireMet = (StaticString)"MajorEmpireMet";
		public static StaticString NotificationDiplomaticRelationChange = (StaticString)"DiplomaticRelationChange";

		public static StaticString PlanetDestructionStop = (StaticString)"PlanetDestructionStop";
	}
}
