/*
 * Debug panel for ending the game and declaring winners. BuildContext caches the victory
 * management service and the current game, and it also requires an active player empire.
 * RenderWindowBody draws two tables in one scroll view. The first shows each major empire's status
 * (eliminated, pending or running), with buttons that post mark or eliminate orders to the server.
 * The second shows each victory condition filtered for this game, with every major empire's
 * progress, score and rank. Its Achieve control either posts an achieve order for a whole alliance
 * or forces the victory through the victory manager.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// UI panel for victories.
/// </summary>
public class DebugUIWindow_Victory : DebugUIWindow_Draggable
{
	private IVictoryManagementService victoryManager;

	/// <summary>
	/// Captured in BuildContext; rendering reads the major empires from it on every frame.
	/// </summary>
	private Game game;

	private Vector2 scrollPosition = Vector2.zero;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		this.victoryManager = Services.GetService<IVictoryManagementService>();
		if (this.victoryManager == null)
		{
			return false;
		}

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return false;
		}

		Empire empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
		if (empire == null)
		{
			return false;
		}

		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			return false;
		}

		this.game = gameService.Game as Game;
		if (this.game == null)
		{
			return false;
		}

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(430f, 300f);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		Color defaultColor = GUI.color;
		// Grey, half-transparent tint for entries that offer no action.
		Color disabledColor = new Color(0.7f, 0.7f, 0.7f, 0.5f);
		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
		GUILayout.BeginHorizontal("Box", new GUILayoutOption[0]);
		GUILayout.Label("Empire", new GUILayoutOption[] { GUILayout.Width(150f) });
		GUILayout.Label("Status", new GUILayoutOption[] { GUILayout.Width(150f) });
		GUILayout.FlexibleSpace();
		GUILayout.Label("Actions", new GUILayoutOption[] { GUILayout.Width(100f) });
		GUILayout.EndHorizontal();
		foreach (MajorEmpire majorEmpire in this.game.EnumerableMajorEmpires)
		{
			GUILayout.BeginHorizontal(new GUILayoutOption[0]);
			GUI.color = majorEmpire.Color;
			GUILayout.Label(majorEmpire.ToString(), new GUILayoutOption[] { GUILayout.Width(150f) });
			GUI.color = defaultColor;
			if (majorEmpire.HasBeenEliminated)
			{
				GUILayout.Label("Eliminated", new GUILayoutOption[] { GUILayout.Width(150f) });
				GUI.color = disabledColor;
				// The result of this button is discarded, so pressing it does nothing.
				GUILayout.Button("-", new GUILayoutOption[] { GUILayout.Width(110f) });
			}
			else if (majorEmpire.MarkedForElimination)
			{
				GUILayout.Label("Pending elimination", new GUILayoutOption[] { GUILayout.Width(150f) });
				GUILayout.FlexibleSpace();
				// A pending empire can only be eliminated; a running empire can be tagged or
				// eliminated.
				if (GUILayout.Button("Eliminate", new GUILayoutOption[] { GUILayout.Width(70f) }))
				{
					OrderEliminateEmpire order = new OrderEliminateEmpire(majorEmpire.Index);
					Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
				}
			}
			else
			{
				GUILayout.Label("Running", new GUILayoutOption[] { GUILayout.Width(150f) });
				GUILayout.FlexibleSpace();
				// Tag posts a mark order; an empire with MarkedForElimination set shows in the
				// pending branch above instead.
				if (GUILayout.Button("Tag", new GUILayoutOption[] { GUILayout.Width(50f) }))
				{
					OrderMarkEmpireForElimination order = new OrderMarkEmpireForElimination(majorEmpire.Index);
					Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
				}

				if (GUILayout.Button("Eliminate", new GUILayoutOption[] { GUILayout.Width(70f) }))
				{
					OrderEliminateEmpire order = new OrderEliminateEmpire(majorEmpire.Index);
					Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
				}
			}

			GUILayout.EndHorizontal();
		}

		GUILayout.Space(15f);
		// Reset because the last row of the first table may have left disabledColor active.
		GUI.color = defaultColor;
		GUILayout.BeginHorizontal("Box", new GUILayoutOption[0]);
		GUILayout.Label("Empire", new GUILayoutOption[] { GUILayout.Width(150f) });
		GUILayout.Label("Status", new GUILayoutOption[] { GUILayout.Width(150f) });
		GUILayout.FlexibleSpace();
		GUILayout.Label("Actions", new GUILayoutOption[] { GUILayout.Width(100f) });
		GUILayout.EndHorizontal();
		foreach (VictoryConditionDefinition victoryConditionDefinition in this.victoryManager.VictoryConditionsFilteredThisGame)
		{
			StaticString victoryName = victoryConditionDefinition.Name;
			// The victory name label sits outside any horizontal group, so it gets its own line
			// above the empire rows.
			GUILayout.Label((string)victoryName, new GUILayoutOption[] { GUILayout.Width(120f) });
			foreach (MajorEmpire majorEmpire in this.game.EnumerableMajorEmpires)
			{
				VictoryCondition victoryCondition = majorEmpire.GetVictoryCondition(victoryConditionDefinition.Name);
				GUILayout.BeginHorizontal(new GUILayoutOption[0]);
				GUI.color = majorEmpire.Color;
				GUILayout.Label(majorEmpire.ToString(), new GUILayoutOption[] { GUILayout.Width(100f) });
				GUILayout.Label(victoryCondition.Progress.ToString(0, true, false), new GUILayoutOption[] { GUILayout.Width(65f) });
				GUILayout.Label(victoryCondition.Score.ToString(0, false, false), new GUILayoutOption[] { GUILayout.Width(65f) });
				// The rank number is put into VictoryConditionSector.RankFormat, and the result is
				// passed to Gui.Localize as the key.
				string rank = Gui.Localize(string.Format(VictoryConditionSector.RankFormat, victoryCondition.Rank));
				GUILayout.Label(rank, new GUILayoutOption[] { GUILayout.Width(65f) });
				if (majorEmpire.HasBeenEliminated)
				{
					GUI.color = disabledColor;
					GUILayout.FlexibleSpace();
					GUILayout.Label("Eliminated", new GUILayoutOption[] { GUILayout.Width(100f) });
				}
				else if (majorEmpire.HasAchievedVictory(victoryName))
				{
					GUI.color = defaultColor;
					GUILayout.FlexibleSpace();
					GUILayout.Label("Achieved", new GUILayoutOption[] { GUILayout.Width(100f) });
				}
				else
				{
					VictoryCondition empireVictoryCondition = majorEmpire.GetVictoryCondition(victoryName);
					// For alliance-evaluated conditions, only the alliance's first enumerated
					// member gets the Achieve button and the others show "In Alliance". If the
					// alliance is not found, the actions column stays empty.
					if (empireVictoryCondition.UseAllianceEvaluation)
					{
						Alliance alliance;
						IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
						if (allianceRepositoryService.TryGetAlliance(empireVictoryCondition.AllianceGUID, out alliance))
						{
							IEnumerator<AllianceEmpire> allianceEmpires = alliance.AllianceEmpires;
							allianceEmpires.MoveNext();
							if (majorEmpire == allianceEmpires.Current.Empire)
							{
								GUI.color = defaultColor;
								GUILayout.FlexibleSpace();
								if (GUILayout.Button("Achieve", new GUILayoutOption[] { GUILayout.Width(100f) }))
								{
									// Builds parallel arrays with one entry per alliance member,
									// each paired with the same victory name; a three-empire
									// alliance gives three indexes and three copies of the name.
									List<StaticString> victoryNames = new List<StaticString>();
									List<int> empireIndexes = new List<int>();
									foreach (AllianceEmpire allianceEmpire in alliance)
									{
										empireIndexes.Add(allianceEmpire.Empire.Index);
										victoryNames.Add(victoryName);
									}

									OrderAchieveVictory order = new OrderAchieveVictory(empireIndexes.ToArray(), victoryNames.ToArray());
									Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
								}
							}
							else
							{
								GUI.color = disabledColor;
								GUILayout.FlexibleSpace();
								GUILayout.Label("In Alliance", new GUILayoutOption[] { GUILayout.Width(100f) });
							}
						}
					}
					else
					{
						GUI.color = defaultColor;
						GUILayout.FlexibleSpace();
						if (GUILayout.Button("Achieve", new GUILayoutOption[] { GUILayout.Width(100f) }))
						{
							// Conditions without alliance evaluation skip the order system and
							// call the victory manager directly for this single empire.
							this.victoryManager.ForceRiseVictory(empireVictoryCondition.Definition, majorEmpire);
						}
					}
				}

				// Reset so each row starts with the default color.
				GUI.color = defaultColor;
				GUILayout.EndHorizontal();
			}

			GUILayout.Space(5f);
		}

		GUILayout.EndScrollView();
		GUI.skin = null;
	}
}
