/*
 * Shows the camera shots of the running encounter's director and highlights the shot active at the
 * encounter's current time. BuildContext holds the running encounter and its director through weak
 * references. It reports no context when either one is gone. The director debugger flag is a
 * static on Director_Encounter, copied into PlayerPrefs and restored in OnShow.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindow_BattleDirector : DebugUIWindow_Draggable
{
	private WeakReference<GalaxyEncounter> currentGalaxyEncounter;

	private WeakReference<Director> currentDirector;

	private Vector2 scrollPosition;

	/// <summary>
	/// The setter writes the static flag and saves it as 1 or 0.
	/// </summary>
	public bool RunDirectorDebugger
	{
		get
		{
			return Director_Encounter.DebugRunDebugger;
		}
		set
		{
			Director_Encounter.DebugRunDebugger = value;
			PlayerPrefs.SetInt(base.GetPlayerPrefKey("RunDirectorDebugger"), (!value) ? 0 : 1);
		}
	}

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}
		this.currentGalaxyEncounter = new WeakReference<GalaxyEncounter>(GalaxyEncounter.DebugRunningGalaxyEncounter);
		if (this.currentGalaxyEncounter == null || !this.currentGalaxyEncounter.IsAlive)
		{
			return false;
		}
		this.currentDirector = new WeakReference<Director>(this.currentGalaxyEncounter.Target.Director);
		return this.currentDirector != null && this.currentDirector.IsAlive;
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(300f, 400f);
	}

	protected override void OnShow()
	{
		// The saved flag is restored only when its key exists; otherwise the static value is left
		// as it is.
		if (PlayerPrefs.HasKey(base.GetPlayerPrefKey("RunDirectorDebugger")))
		{
			this.RunDirectorDebugger = (PlayerPrefs.GetInt(base.GetPlayerPrefKey("RunDirectorDebugger")) == 1);
		}
		base.OnShow();
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		Director target = this.currentDirector.Target;
		GalaxyEncounter galaxyEncounter = this.currentGalaxyEncounter.Target;
		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		this.RunDirectorDebugger = GUILayout.Toggle(this.RunDirectorDebugger, "Run Director debugger", new GUILayoutOption[0]);
		double currentTime = 0.0;
		// currentTime receives the start time of the shot that was found.
		CameraShot cameraShotAtTime = target.GetCameraShotAtTime(galaxyEncounter.CurrentTime, out currentTime);
		float value = 0f;
		if (cameraShotAtTime != null)
		{
			double duration = cameraShotAtTime.Duration;
			// This is the fraction of the shot that has elapsed. A shot starting at 12 and lasting
			// 4, seen at time 13, gives 0.25. The value stays 0 when no shot is found.
			value = (float)((galaxyEncounter.CurrentTime - currentTime) / duration);
		}
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		// The time is shown with three integer digits, e.g. 7.5 appears as "007.5".
		GUILayout.Label(string.Format("{0:000.0}", galaxyEncounter.CurrentTime), new GUILayoutOption[]
		{
			GUILayout.Width(50f)
		});
		// The slider's return value is discarded, so the slider only shows progress.
		GUILayout.HorizontalSlider(value, 0f, 1f, new GUILayoutOption[0]);
		GUILayout.EndHorizontal();
		for (int i = 0; i < target.Shots.Count; i++)
		{
			// Saves the tint so only the active shot's label is drawn green.
			Color color = GUI.color;
			if (target.Shots[i] == cameraShotAtTime)
			{
				GUI.color = Color.green;
			}
			GUILayout.Label(target.Shots[i].Definition.Name, new GUILayoutOption[0]);
			GUI.color = color;
		}
		GUILayout.EndVertical();
		GUILayout.EndScrollView();
		GUI.skin = null;
	}
}
