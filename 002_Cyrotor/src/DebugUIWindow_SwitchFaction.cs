/*
 * Lists every major faction from the faction database as a button and bolds the one the player's
 * empire belongs to now. Pressing a button posts a faction switch order to the server. The faction
 * list and the window height are worked out once in BuildContext and reused on every render.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Linq;
using UnityEngine;
using Cyrotor;

/// <summary>
/// Switch faction window.
/// </summary>
public class DebugUIWindow_SwitchFaction : DebugUIWindow_Draggable
{
	private Faction[] factions;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		// Runs only on the first successful call, so the database is read once per window
		// instance.
		if (this.factions == null)
		{
			IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
			this.factions = database.GetValues().Where(faction => faction is MajorFaction).ToArray();
			// Height is 20 per faction plus 80 for the title and padding; for example, 5 factions
			// give a height of 180.
			this.size = new Vector2(480f, 20f * this.factions.Length + 80f);
		}

		return true;
	}

	protected override void RenderWindowBody()
	{
		GUILayout.BeginVertical(new GUILayoutOption[0]);
		GUILayout.Label("Switch Faction:", new GUILayoutOption[0]);
		GUILayout.Space(5f);
		for (int index = 0; index < this.factions.Length; index++)
		{
			Faction faction = this.factions[index];
			// Factions are matched by name, not by reference.
			if (Gui.PlayerEmpire.Faction.Name == faction.Name)
			{
				// Bold is written into the shared skin button style, so it is reset after each
				// button; otherwise every later button would also draw bold.
				GUI.skin.button.fontStyle = FontStyle.Bold;
			}

			if (GUILayout.Button((string)faction.Name, new GUILayoutOption[0]))
			{
				OrderSwitchFaction order = new OrderSwitchFaction(Gui.PlayerEmpire.Index, faction.Name);
				Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
			}

			GUI.skin.button.fontStyle = FontStyle.Normal;
		}

		GUILayout.EndVertical();
	}
}
