/*
 * Forwards engine log messages over a debug client connection. Start connects, splits Flags into
 * tokens and subscribes to Diagnostics.MessageLogged. The handler filters each message by type and
 * flags and queues the ones it keeps. Update drains that queue, encoding each message as one
 * caret-separated line before sending it. SendInitialData reports the current filter settings, and
 * OnDestroy disconnects and unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine.UI;

public class LogDebugClient : DebugClient
{
	public enum StackMode
	{
		None,
		Error,
		Warning,
		All
	}

	/// <summary>
	/// Filled by Diagnostics_MessageLogged and emptied in Update, so sending happens in the frame
	/// loop rather than inside the logging call.
	/// </summary>
	private readonly Queue<Diagnostics.LogMessage> pendingLogs = new Queue<Diagnostics.LogMessage>();

	private string[] flagTokens;

	public LogDebugClient.StackMode StackLevel;

	public string Flags = string.Empty;

	public bool IgnoreFlagsForErrors = true;

	public bool AllowError = true;

	public bool AllowWarning = true;

	public bool AllowLog = true;

	protected override IEnumerator Start()
	{
		this.Connect();
		// Spaces are stripped before splitting, so "A, B" gives the tokens "A" and "B". The split
		// happens only once, here, so changing Flags later does not update flagTokens.
		this.flagTokens = this.Flags.Replace(" ", string.Empty).Split(new char[]
		{
			','
		});
		Diagnostics.MessageLogged += new Diagnostics.MessageLoggedEventHandler(this.Diagnostics_MessageLogged);
		yield break;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		this.Disconnect();
		// A new delegate over the same method and instance compares equal to the one added in
		// Start, so this removes that subscription.
		Diagnostics.MessageLogged -= new Diagnostics.MessageLoggedEventHandler(this.Diagnostics_MessageLogged);
	}

	protected override void SendInitialData()
	{
		base.SendInitialData();
		this.Send(DebugClient.Encode("Client.Settings.Flags", this.Flags));
		this.Send(DebugClient.Encode("Client.Settings.AllowLog", this.AllowLog.ToString()));
		this.Send(DebugClient.Encode("Client.Settings.AllowWarning", this.AllowWarning.ToString()));
		this.Send(DebugClient.Encode("Client.Settings.AllowError", this.AllowError.ToString()));
		this.Send(DebugClient.Encode("Client.Settings.JoinStack", (this.StackLevel != LogDebugClient.StackMode.None).ToString()));
	}

	private static string Encode(Diagnostics.LogMessage logMessage, LogDebugClient.StackMode stackLevel)
	{
		bool includeStack = false;
		// Error mode adds stacks for Error, Assert and Exception, and Warning mode adds Warning as
		// well. Plain Log messages get a stack only in All mode.
		switch (stackLevel)
		{
		case LogDebugClient.StackMode.None:
			includeStack = false;
			break;
		case LogDebugClient.StackMode.Error:
			includeStack = (logMessage.LogType != LogType.Log && logMessage.LogType != LogType.Warning);
			break;
		case LogDebugClient.StackMode.Warning:
			includeStack = (logMessage.LogType != LogType.Log);
			break;
		case LogDebugClient.StackMode.All:
			includeStack = true;
			break;
		default:
			throw new ArgumentOutOfRangeException("stackLevel");
		}
		if (includeStack)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (StackFrame stackFrame in logMessage.StackFrames)
			{
				string fileName = stackFrame.GetFileName();
				if (!string.IsNullOrEmpty(fileName))
				{
					fileName = fileName.Replace(" ", "<SP>");
				}
				stringBuilder.AppendFormat("at {0} in file://{1}:{2}<EOL>", stackFrame.GetMethod(), fileName, stackFrame.GetFileLineNumber());
			}
			// \r\n is replaced before \n, so a Windows line break becomes a single <EOL>: "a\r\nb"
			// turns into "a<EOL>b". The stack text goes in a fourth field.
			return string.Format("LOG_MESSAGE^{0}^{1}^{2}^{3}\n", new object[]
			{
				logMessage.LogType,
				logMessage.Flags,
				logMessage.Message.Replace("\r\n", "<EOL>").Replace("\n", "<EOL>"),
				stringBuilder
			});
		}
		return string.Format("LOG_MESSAGE^{0}^{1}^{2}\n", logMessage.LogType, logMessage.Flags, logMessage.Message.Replace("\r\n", "<EOL>").Replace("\n", "<EOL>"));
	}

	private void Update()
	{
		while (this.pendingLogs.Count > 0)
		{
			this.Send(LogDebugClient.Encode(this.pendingLogs.Dequeue(), this.StackLevel));
		}
	}

	private void Diagnostics_MessageLogged(Diagnostics.LogMessage message)
	{
		bool matchesFlags = false;
		// With Flags empty, matchesFlags stays false, so every Log and Warning is dropped. Errors then
		// pass only when IgnoreFlagsForErrors is set.
		if (!string.IsNullOrEmpty(this.Flags))
		{
			matchesFlags = false;
			string[] tokens = this.flagTokens;
			for (int i = 0; i < tokens.Length; i++)
			{
				string token = tokens[i];
				Diagnostics.Flags flags = (Diagnostics.Flags)Enum.Parse(typeof(Diagnostics.Flags), token);
				// A token matches only when all of its bits are set on the message. Enum.Parse
				// runs for every message and throws for a token that names no Diagnostics.Flags
				// value.
				if ((message.Flags & flags) == flags)
				{
					matchesFlags = true;
					break;
				}
			}
		}
		switch (message.LogType)
		{
		case LogType.Log:
			if (!this.AllowLog || !matchesFlags)
			{
				return;
			}
			break;
		case LogType.Warning:
			if (!this.AllowWarning || !matchesFlags)
			{
				return;
			}
			break;
		case LogType.Error:
		case LogType.Assert:
		case LogType.Exception:
			// Errors, asserts and exceptions always need AllowError, and the flag test applies to
			// them only when IgnoreFlagsForErrors is off.
			if (!this.AllowError || (!matchesFlags && !this.IgnoreFlagsForErrors))
			{
				return;
			}
			break;
		}
		this.pendingLogs.Enqueue(message);
	}
}
