/*
 * At startup, when the NetworkDebug log client settings are valid, adds a LogDebugClient to this
 * object and copies host, port, anonymity, allowed message types, stack level and flags into it.
 */
using System;
using System.Collections;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine.UI;

public class LogDebugClientSpawner : Cyrotor.Unity.Framework.Behaviour
{
	protected override IEnumerator Start()
	{
		if (NetworkDebug.Instance.LogDebugClient.IsValid)
		{
			LogDebugClient logDebugClient = base.gameObject.AddComponent<LogDebugClient>();
			if (logDebugClient == null)
			{
				yield break;
			}
			NetworkDebug.LogDebugClientConfig clientConfig = NetworkDebug.Instance.LogDebugClient;
			logDebugClient.RemoteHost = clientConfig.Host;
			logDebugClient.RemotePort = clientConfig.Port;
			logDebugClient.AnonymousMode = clientConfig.Anonymous;
			logDebugClient.AllowError = clientConfig.AllowErrors;
			logDebugClient.AllowWarning = clientConfig.AllowWarnings;
			logDebugClient.AllowLog = clientConfig.AllowLogs;
			// StackLevel must name a StackMode value or Enum.Parse throws. The flag array is
			// joined with commas, so ["A","B"] becomes "A,B", the form LogDebugClient splits.
			logDebugClient.StackLevel = (LogDebugClient.StackMode)Enum.Parse(typeof(LogDebugClient.StackMode), clientConfig.StackLevel);
			logDebugClient.Flags = string.Join(",", clientConfig.Flags);
		}
		yield break;
	}
}
