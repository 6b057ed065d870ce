/*
 * Draws a loading gauge over the background image and fills it in four weighted stages: scene,
 * services, runtime and GUI. Start credits the scene share and gathers the scene's Manager
 * components. Update credits each manager once it has been ignited, and polls until the runtime
 * service exists before hooking the runtime and progress events. The runtime-change handler moves
 * progress from the runtime stage to the GUI stage, and OnGUI draws currentProgress as a fraction
 * of the gauge width.
 */
using System.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Localization;
using System;

public class BackgroundImageBootstrapper : global::Cyrotor.Unity.Framework.BackgroundImageBootstrapper
{
	[SerializeField]
	private int progressGaugeWidth = 800;

	[SerializeField]
	private int progressGaugeHeight = 2;

	[SerializeField]
	private float progressGaugeXOffsetRatio = 0.5f;

	[SerializeField]
	private float progressGaugeYOffsetRatio = 0.7f;

	[SerializeField]
	private float sceneLoadingProgressValue = 0.05f;

	[SerializeField]
	private float servicesLoadingProgressValue = 0.25f;

	[SerializeField]
	private float runtimeLoadingProgressValue = 0.55f;

	[SerializeField]
	private float guiLoadingProgressValue = 0.15f;

	[SerializeField]
	private GUISkin currentSkin;

	/// <summary>
	/// Share of the services weight credited per ignited manager, set in Start; it stays zero when
	/// no managers are found.
	/// </summary>
	private float serviceLoadingProgressValue = 0.0f;

	private float currentProgress;

	private List<Manager> managers = new List<Manager>();

	private RuntimeState runtimeStateCurrent;

	private global::Cyrotor.Unity.Runtime.IRuntimeService runtimeService;

	/// <summary>
	/// Start of the runtime stage; with the defaults this is 0.25 + 0.05 = 0.30.
	/// </summary>
	private float ProgressBeforeRuntime
	{
		get
		{
			return this.servicesLoadingProgressValue + this.sceneLoadingProgressValue;
		}
	}

	private float ProgressBeforeGui
	{
		get
		{
			return this.servicesLoadingProgressValue + this.sceneLoadingProgressValue + this.runtimeLoadingProgressValue;
		}
	}

	protected override IEnumerator Start()
	{
		yield return this.StartCoroutine(base.Start());

		this.runtimeStateCurrent = RuntimeState.Unknown;

		this.currentProgress += this.sceneLoadingProgressValue;
		Scene scene = SceneManager.GetSceneByName(this.SceneName);
		GameObject[] rootGameObjects = scene.GetRootGameObjects();
		// Inactive objects are included, so disabled managers still take a share of the services
		// weight.
		for (int i = 0; i < rootGameObjects.Length; i++)
		{
			this.managers.AddRange(rootGameObjects[i].GetComponentsInChildren<Manager>(true));
		}

		if (this.managers.Count > 0)
		{
			// For example, 5 managers and a weight of 0.25 give 0.05 each.
			this.serviceLoadingProgressValue = this.servicesLoadingProgressValue / this.managers.Count;
		}
		else
		{
			// With no managers to wait for, the whole services stage is credited at once.
			this.currentProgress += this.servicesLoadingProgressValue;
		}
	}
	protected override void OnGUI()
	{
		base.OnGUI();

		if (this.currentSkin == null)
		{
			return;
		}
		GUISkin skin = GUI.skin;
		GUI.skin = this.currentSkin;
		// Centres by a ratio of the free space: on a 1920 pixel wide screen with the default
		// width, x = 0.5 * (1920 - 800) = 560.
		float x = this.progressGaugeXOffsetRatio * (Screen.width - this.progressGaugeWidth);
		float y = this.progressGaugeYOffsetRatio * (Screen.height - this.progressGaugeHeight);
		Rect position = new Rect(x, y, this.progressGaugeWidth, this.progressGaugeHeight);
		// Custom style 10 is drawn at full width behind the fill drawn with style 11, whose width
		// scales with currentProgress.
		GUI.Label(position, string.Empty, GUI.skin.customStyles[10]);
		Rect fillRect = new Rect(x, y, this.progressGaugeWidth * this.currentProgress, this.progressGaugeHeight);
		GUI.Label(fillRect, string.Empty, GUI.skin.customStyles[11]);
		GUI.skin = skin;
	}
	protected void Update()
	{
		// Managers are credited only while the state is Unknown; the index steps back after
		// RemoveAt so the next element is not skipped.
		if (this.runtimeStateCurrent == RuntimeState.Unknown)
		{
			for (int i = 0; i < this.managers.Count; i++)
			{
				if (this.managers[i].HasBeenIgnited)
				{
					this.currentProgress += this.serviceLoadingProgressValue;
					this.managers.RemoveAt(i);
					i--;
				}
			}
			// Polled every frame until the service is registered; the hooks are added once because
			// the state then leaves Unknown.
			this.runtimeService = Services.GetService<global::Cyrotor.Unity.Runtime.IRuntimeService>();
			if (this.runtimeService != null)
			{
				this.runtimeService.RuntimeChange += new EventHandler<global::Cyrotor.Unity.Runtime.RuntimeChangeEventArgs>(this.RuntimeService_RuntimeChange);
				Diagnostics.Progress.ProgressChange += new EventHandler(this.Progress_RuntimeProgressChange);
				this.runtimeStateCurrent = RuntimeState.Loading;
			}
		}
	}
	protected void OnDestroy()
	{
		if (this.runtimeStateCurrent == RuntimeState.Loading)
		{
			Diagnostics.Progress.ProgressChange -= new EventHandler(this.Progress_RuntimeProgressChange);
		}
		else if (this.runtimeStateCurrent == RuntimeState.Loaded)
		{
			Diagnostics.Progress.ProgressChange -= new EventHandler(this.Progress_GuiProgressChange);
		}
	}

	private void RuntimeService_RuntimeChange(object sender, global::Cyrotor.Unity.Runtime.RuntimeChangeEventArgs e)
	{
		if (e.Action == global::Cyrotor.Unity.Runtime.RuntimeChangeAction.Loaded)
		{
			Diagnostics.Progress.ProgressChange -= new EventHandler(this.Progress_RuntimeProgressChange);
			this.runtimeStateCurrent = RuntimeState.Loaded;
			Diagnostics.Progress.ProgressChange += new EventHandler(this.Progress_GuiProgressChange);
			this.runtimeService.RuntimeChange -= new EventHandler<global::Cyrotor.Unity.Runtime.RuntimeChangeEventArgs>(this.RuntimeService_RuntimeChange);
		}
	}
	private void Progress_RuntimeProgressChange(object sender, EventArgs e)
	{
		// Max keeps the gauge from moving back; with the defaults, Current = 0.5 gives 0.30 + 0.5
		// * 0.55 = 0.575.
		this.currentProgress = Mathf.Max(this.currentProgress, this.ProgressBeforeRuntime + Diagnostics.Progress.Current * this.runtimeLoadingProgressValue);
	}

	private void Progress_GuiProgressChange(object sender, EventArgs e)
	{
		// Same as the runtime handler over the last stage: 0.85 + Current * 0.15 with the
		// defaults.
		this.currentProgress = Mathf.Max(this.currentProgress, this.ProgressBeforeGui + Diagnostics.Progress.Current * this.guiLoadingProgressValue);
	}

	public enum RuntimeState
	{
		Unknown,
		Loading,
		Loaded
	}
}
