/*
 * Debug table of minor empires' AI state. BuildContext needs the minor management service to be a
 * MinorManager and the current game to be a Game; otherwise it fails. Each redraw draws a fixed
 * header, then one row per minor empire from RetrieveMinorDebugInfo. The stress, state,
 * improvement, mission and ships-price columns sit side by side, and the picked ships are stacked
 * vertically in the last column.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DebugUIWindow_MinorFactions : DebugUIWindow_Draggable
{
	private MinorManager minorManager;

	private Game game;

	private Vector2 scrollPosition = Vector2.zero;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}
		// The "as" cast yields null for any other implementation of the service, and BuildContext
		// then returns false.
		this.minorManager = (Services.GetService<IMinorManagementService>() as MinorManager);
		if (this.minorManager == null)
		{
			return false;
		}
		Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		if (gameService == null)
		{
			return false;
		}
		this.game = (gameService.Game as Game);
		return !(this.game == null);
	}

	protected override void Awake()
	{
		base.Awake();
		size = new Vector2(1160f, 400f);
	}

	protected override IEnumerator Start()
	{
		return base.Start();
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		// Header widths (100, 60, 200, 240, 200, 120, 200) match the data columns below one for
		// one, so the headings line up with the values.
		GUILayout.BeginHorizontal("Box");
		GUILayout.Label("Minor Empire", new GUILayoutOption[] { GUILayout.Width(100f) });
		GUILayout.Label("Stress", new GUILayoutOption[] { GUILayout.Width(60f) });
		GUILayout.Label("State", new GUILayoutOption[] { GUILayout.Width(200f) });
		GUILayout.Label("PickedImprovement", new GUILayoutOption[] { GUILayout.Width(240f) });
		GUILayout.Label("PickedMission", new GUILayoutOption[] { GUILayout.Width(200f) });
		GUILayout.Label("ShipsPrice", new GUILayoutOption[] { GUILayout.Width(120f) });
		GUILayout.Label("PickedShips", new GUILayoutOption[] { GUILayout.Width(200f) });
		GUILayout.EndHorizontal();
		this.scrollPosition = GUILayout.BeginScrollView(this.scrollPosition, new GUILayoutOption[0]);
		if (this.minorManager != null && this.game.Empires != null)
		{
			foreach (MinorEmpire empire in this.game.EnumerableMinorEmpires)
			{
				GUILayout.BeginHorizontal(new GUILayoutOption[] { GUILayout.Width(1000f) });
				MinorDebugInfo minorDebugInfo = this.minorManager.RetrieveMinorDebugInfo(empire);
				GUILayout.Label(empire.ToString(), new GUILayoutOption[] { GUILayout.Width(100f) });
				GUILayout.Label(minorDebugInfo.Stress, new GUILayoutOption[] { GUILayout.Width(60f) });
				GUILayout.Label(minorDebugInfo.StateName, new GUILayoutOption[] { GUILayout.Width(200f) });
				GUILayout.Label(minorDebugInfo.PickedImprovement, new GUILayoutOption[] { GUILayout.Width(240f) });
				GUILayout.Label(minorDebugInfo.PickedMission, new GUILayoutOption[] { GUILayout.Width(200f) });
				// Two decimals; a price of 3.14159 shows as "3.14".
				GUILayout.Label(string.Format("{0:0.00}", minorDebugInfo.ShipsPrice), new GUILayoutOption[] { GUILayout.Width(120f) });
				// Each picked ship gets its own label in a vertical group, so a row grows taller
				// with the number of ships and this cell stays empty when the array is empty.
				GUILayout.BeginVertical(new GUILayoutOption[0]);
				for (int i = 0; i < minorDebugInfo.PickedShips.Length; i++)
				{
					GUILayout.Label(minorDebugInfo.PickedShips[i], new GUILayoutOption[] { GUILayout.Width(200f) });
				}
				GUILayout.EndVertical();
				GUILayout.EndHorizontal();
			}
		}
		GUILayout.EndScrollView();
		GUI.skin = null;
	}
}
