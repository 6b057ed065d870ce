/*
 * Debug window for temporary effects, switching between the active effects of the player's empire
 * and every definition in the database. Active effects can be reset, ended or cancelled, and
 * definitions can be applied to the empire. Either list can expand a row to show its path and
 * descriptors, plus targets for active effects. BuildContext loads and sorts the definitions once,
 * then resolves the empire and its DepartmentOfDevelopment on every call; rendering needs both.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DebugUIWindows_TemporaryEffects : DebugUIWindow_Draggable
{
	private enum RenderMode
	{
		Empire,
		Database
	}

	/// <summary>
	/// Stays false while Initialize fails, so the database load is retried on each BuildContext
	/// call until it succeeds once.
	/// </summary>
	private bool initialized;

	private RenderMode mode;

	private Vector2 scroll;

	private DepartmentOfDevelopment departmentOfDevelopment;

	private List<TemporaryEffectDefinition> temporaryEffectDefinitions;

	/// <summary>
	/// End and cancel requests are collected here while the active effects are enumerated, then
	/// applied after the loop, so the collection does not change during iteration.
	/// </summary>
	private List<TemporaryEffect> endList = new List<TemporaryEffect>();

	private List<TemporaryEffect> cancelList = new List<TemporaryEffect>();

	public DebugUIWindows_TemporaryEffects() { }

	private Empire Empire { get; set; }

	public override bool BuildContext()
	{
		// Definitions load before the base context is built. If loading fails, neither the base
		// context nor the empire is set up.
		if (!this.initialized)
		{
			initialized = this.Initialize();
			if (!initialized)
			{
				return false;
			}
		}
		if (!base.BuildContext())
		{
			return false;
		}
		var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return false;
		}
		// Fails when the active controller's empire is not an Empire or has no
		// DepartmentOfDevelopment.
		this.Empire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		if (this.Empire == null)
		{
			return false;
		}
		this.departmentOfDevelopment = this.Empire.GetAgency<DepartmentOfDevelopment>();
		if (this.departmentOfDevelopment == null)
		{
			return false;
		}
		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		size = new Vector2(550, 300);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		switch (mode)
		{
			case RenderMode.Empire:
				GUILayout.BeginHorizontal();
				GUILayout.Box("Empire", DebugUIController.ContentSkin.GetStyle("ClearBox"));
				if (GUILayout.Button("Database"))
				{
					// Both lists share one scroll position, so switching modes scrolls back to the
					// top.
					this.scroll = Vector2.zero;
					this.mode = RenderMode.Database;
				}
				GUILayout.EndHorizontal();
				// The empire name is drawn in its own colour only when the window is not pinned.
				// The previous GUI colour is restored afterwards.
				if (!this.IsPinned)
				{
					var color = GUI.color;
					GUI.color = Empire.Color;
					GUILayout.Box(this.Empire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"));
					GUI.color = color;
				}
				this.RenderEmpire();
				break;
			case RenderMode.Database:
				GUILayout.BeginHorizontal();
				if (GUILayout.Button("Empire"))
				{
					this.scroll = Vector2.zero;
					this.mode = RenderMode.Empire;
				}
				GUILayout.Box("Database", DebugUIController.ContentSkin.GetStyle("ClearBox"));
				GUILayout.EndHorizontal();
				this.RenderDatabase();
				break;
		}
	}

	private void RenderEmpire()
	{
		scroll = GUILayout.BeginScrollView(scroll);
		foreach (TemporaryEffect item in departmentOfDevelopment.ActiveTemporaryEffects)
		{
			DrawActiveEffect(item);
		}
		GUILayout.EndScrollView();
		// End passes false and Cancel passes true as the second argument. Both lists are then
		// emptied, so each request runs only once.
		endList.ForEach(e => departmentOfDevelopment.EndTemporaryEffect(e, false));
		cancelList.ForEach(e => departmentOfDevelopment.EndTemporaryEffect(e, true));
		endList.Clear();
		cancelList.Clear();
	}

	private void RenderDatabase()
	{
		scroll = GUILayout.BeginScrollView(scroll);
		foreach (var item in temporaryEffectDefinitions)
		{
			DrawDefinition(item);
		}
		GUILayout.EndScrollView();
	}

	private void DrawDefinition(TemporaryEffectDefinition definition)
	{
		GUILayout.BeginHorizontal();
		// The expand toggle is stored on the definition object itself, not in this window.
		definition.DisplayInDebugUI = GUILayout.Toggle(definition.DisplayInDebugUI, string.Empty);
		GUILayout.Label(string.Format("<color=white>{0}</color>", definition.Name), GUILayout.Width(200));
		GUILayout.Label(definition.Category, GUILayout.Width(100));
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Apply"))
		{
			// Applies the effect to the empire resolved in BuildContext.
			departmentOfDevelopment.StartTemporaryEffect(definition, Empire);
		}
		GUILayout.EndHorizontal();
		if (definition.DisplayInDebugUI)
		{
			if (definition.Path != null)
			{
				GUILayout.Label("Path: " + definition.Path);
			}
			if (definition.Descriptors != null)
			{
				foreach (SimulationDescriptor item in definition.Descriptors)
				{
					GUILayout.Label("Descriptor: " + item.Name);
				}
			}
			GUILayout.Box(string.Empty, DebugUIController.ContentSkin.GetStyle("DarkBox"),
				GUILayout.Height(1), GUILayout.ExpandWidth(true));
		}
	}

	private void DrawActiveEffect(TemporaryEffect effect)
	{
		var currentEmpire = Gui.PlayerEmpire;
		GUILayout.BeginHorizontal();
		effect.DisplayInDebugUI = GUILayout.Toggle(effect.DisplayInDebugUI, string.Empty);
		GUILayout.Label(string.Format("<color=white>{0}</color>", effect.Definition.Name), GUILayout.Width(200));
		GUILayout.Label(effect.Definition.Category, GUILayout.Width(100));
		// Shows elapsed/total turns: with a duration of 5 and 2 turns remaining, it reads "3/5".
		// Durations are taken for Gui.PlayerEmpire, while the list comes from the empire set in
		// BuildContext.
		GUILayout.Label(
			string.Format("{0}/{1}",
				effect.Definition.GetDuration(currentEmpire) - effect.RemainingTurns, 
				effect.Definition.GetDuration(currentEmpire)),
			GUILayout.Width(45));
		GUILayout.FlexibleSpace();
		if (GUILayout.Button("Reset"))
		{
			// Reset takes effect at once, unlike End and Cancel, which wait until after the loop.
			effect.RemainingTurns = effect.Definition.GetDuration(currentEmpire);
		}
		if (GUILayout.Button("End"))
		{
			endList.Add(effect);
		}
		if (GUILayout.Button("Cancel"))
		{
			cancelList.Add(effect);
		}
		GUILayout.EndHorizontal();
		if (effect.DisplayInDebugUI)
		{
			if (effect.Definition.Path != null)
			{
				GUILayout.Label("Path: " + effect.Definition.Path);
			}
			if (effect.Definition.Descriptors != null)
			{
				foreach (SimulationDescriptor item in effect.Definition.Descriptors)
				{
					GUILayout.Label("Descriptor: " + item.Name);
				}
			}
			if (effect.Targets != null)
			{
				foreach (SimulationObject target in effect.Targets)
				{
					GUILayout.Label("Target: " + target.Name);
				}
			}
			GUILayout.Box(string.Empty, DebugUIController.ContentSkin.GetStyle("DarkBox"),
				GUILayout.Height(1), GUILayout.ExpandWidth(true));
		}
	}

	private bool Initialize()
	{
		var database = Databases.GetDatabase<TemporaryEffectDefinition>();
		// A missing or empty database counts as a failure.
		if (database == null || database.GetValues().Length == 0)
		{
			return false;
		}
		this.temporaryEffectDefinitions = database.GetValues().ToList();
		// Sorts by category, then by name within each category.
		this.temporaryEffectDefinitions.Sort((TemporaryEffectDefinition left, TemporaryEffectDefinition right) =>
		{
			var categoryResult = StaticString.Compare(left.Category, right.Category);
			if (categoryResult != 0)
			{
				return categoryResult;
			}
			var nameResult = StaticString.Compare(left.Name, right.Name);
			return nameResult;
		});
		return true;
	}
}
