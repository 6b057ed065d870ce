/*
 * Debug window showing the local wall-clock time, the session time with a manual offset adjustable
 * in half-second steps, and the seconds left on the end-turn timer.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindows_Clock : DebugUIWindow_Draggable
{
	protected override void Awake()
	{
		base.Awake();
		size = new Vector2(150, 150);
	}

	protected override void RenderWindowBody()
	{
		string wallClockText = DateTime.Now.ToLocalTime().ToLongTimeString();
		GUILayout.Label(wallClockText, DebugUIController.ContentSkin.GetStyle("h1"));
		if (Session.Time >= 0.0)
		{
			GUILayout.BeginVertical();
			// Whole days are not shown in the hours: 3725.5 s shows 01:02:05.500, but 90000 s
			// shows 01:00:00.000.
			TimeSpan timeSpan = TimeSpan.FromSeconds(Session.Time);
			string sessionTimeText = string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", new object[]
			{
				timeSpan.Hours,
				timeSpan.Minutes,
				timeSpan.Seconds,
				timeSpan.Milliseconds
			});
			GUILayout.Label(sessionTimeText, DebugUIController.ContentSkin.GetStyle("h1"));
			GUILayout.BeginHorizontal();
			GUILayout.Label(Session.TimeOffset.ToString("#.000"));
			if (GUILayout.Button("-", GUILayout.Width(25f)))
			{
				Session.TimeOffset -= 0.5;
			}
			if (GUILayout.Button("+", GUILayout.Width(25f)))
			{
				Session.TimeOffset += 0.5;
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
		}
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		// The countdown appears only when a timer is set and has not yet run out. It is measured
		// against game time, not wall time.
		if (endTurnService != null && endTurnService.TimerDuration > 0.0)
		{
			double remainingTime = endTurnService.TimerEndTime - Game.Time;
			if (remainingTime > 0.0)
			{
				GUILayout.Label(string.Format("-{0:0.00}", remainingTime));
			}
		}
	}
}
