/*
 * Debug window listing the wars that involve the player's empire: each war group's war points,
 * trend and exhaust, its member empires, and any force truce. Some buttons post orders through the
 * player's client, to propose or answer a force truce. Others change war data directly, to adjust
 * war points or apply trends to exhaust. The body relies on the war repository fetched in
 * BuildContext.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class DebugUIWindow_Wars : DebugUIWindow_Draggable
{
	private Vector2 scrollPosition;

	private IDiplomaticWarRepositoryService warRepository;

	public DebugUIWindow_Wars() { }

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}
		warRepository = Services.GetService<IDiplomaticWarRepositoryService>();
		if (warRepository == null)
		{
			return false;
		}
		return true;
	}

	protected override void Awake()
	{
		size = new Vector2(400, 300);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;
		scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		foreach (WarInstance warInstance in warRepository)
		{
			this.RenderWarInstance(warInstance);
		}
		GUILayout.EndScrollView();
		// The content skin is set only for this body and then reset to null, so later GUI drawing
		// does not inherit it.
		GUI.skin = null;
	}

	private void RenderWarInstance(WarInstance warInstance)
	{
		// Wars without the player's empire are skipped entirely. The header shows the war's GUID
		// and its duration.
		if (warInstance.Contains(Gui.PlayerEmpire))
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("#" + warInstance.GUID + " (" + warInstance.Duration + ")", GUILayout.Width(100));
			GUILayout.FlexibleSpace();
			DepartmentOfForeignAffairs departmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();
			if (departmentOfForeignAffairs != null)
			{
				// The button is greyed out unless a force truce is allowed. Its label shows the
				// player's war-group cooldown, and it targets the first empire of the group that
				// does not contain the player.
				bool canForceTruce = departmentOfForeignAffairs.CanForceTruce(warInstance, null);
				GUI.enabled = canForceTruce;
				if (GUILayout.Button(string.Format("ForceTruce2 ({0})", warInstance.GetWarGroup(Gui.PlayerEmpire.Index).ForceTruceCooldown)))
				{
					Cyrotor.Unity.Game.Orders.Order order = new OrderProposeForceTruce(warInstance, Gui.PlayerEmpire, warInstance.GetWarGroup(wg => !wg.Contains(Gui.PlayerEmpire)).FirstWarEmpire.Empire);
					Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
				}
				// GUI.enabled is global, so it must be restored, or every later control would stay
				// disabled.
				GUI.enabled = true;
			}
			if (GUILayout.Button("R", GUILayout.Width(42)))
			{
				// Acts on the war instance directly instead of posting an order.
				warInstance.ApplyWarPointsTrendsOnWarExhaust();
			}
			GUILayout.EndHorizontal();
			foreach (WarGroup warGroup in warInstance)
			{
				this.RenderWarGroup(warGroup);
			}
			if (warInstance.ForceTruce != null)
			{
				this.RenderForceTruce(warInstance.ForceTruce);
			}
		}
	}

	private void RenderWarGroup(WarGroup warGroup)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(35));
		GUILayout.Label(warGroup.GroupRole.ToString());
		GUILayout.FlexibleSpace();
		if (warGroup.WarInstance != null)
		{
			float warPointsTrend = warGroup.WarInstance.GetWarPointsTrend(warGroup.GroupRole);
			// Arguments: {0} war points, {1} trend colour tag, {2} trend, {3} exhaust colour tag,
			// {4} exhaust. A trend of 1.5 shows as a green "+1.5" and -2 as a red "-2". A negative
			// exhaust is red; any other value is green.
			GUILayout.Label(string.Format(" {3}{4:0.##} WE</color> <color=#00FFFF>{0:0.##} WP</color> ({1}{2:0.##}</color>)", new object[]
			{
				warGroup.WarPoints,
				(warPointsTrend < 0f) ? "<color=#ff0000>" : "<color=#00ff00>+",
				warPointsTrend,
				(warGroup.WarExhaust < 0f) ? "<color=#ff0000>" : "<color=#00ff00>",
				warGroup.WarExhaust
			}));
		}
		GUILayout.EndHorizontal();
		foreach (WarEmpire warEmpire in warGroup)
		{
			this.RenderWarEmpire(warEmpire);
		}
		this.RenderWarExhaustCompensation(warGroup);
	}

	private void RenderWarEmpire(WarEmpire warEmpire)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(70));
		// The cast requires every non-null war empire here to be a MajorEmpire. A null empire just
		// shows no name.
		if (warEmpire.Empire != null)
		{
			GUILayout.Label(Gui.ColorizeText_UnityGUI(((MajorEmpire)warEmpire.Empire).Player.LocalizedName, warEmpire.Color));
		}
		GUILayout.FlexibleSpace();
		GUILayout.Label(warEmpire.WarPoints + " WP");
		// Each press moves 10 war points, tagged with the Debug source.
		if (GUILayout.Button("-", GUILayout.Width(20)))
		{
			warEmpire.TransferWarPoints(-10, WarEmpire.Sources.Debug);
		}
		if (GUILayout.Button("+", GUILayout.Width(20)))
		{
			warEmpire.TransferWarPoints(10, WarEmpire.Sources.Debug);
		}
		GUILayout.EndHorizontal();
	}

	private void RenderWarExhaustCompensation(WarGroup warGroup)
	{
		// One indented row per entity, showing its GUID and its compensation value.
		foreach (KeyValuePair<GameEntityGUID, float> keyValuePair in warGroup.EnumerateCompensationsPerEntity())
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(string.Empty, GUILayout.Width(70));
			string text = string.Format("#{0}: {1}", keyValuePair.Key, keyValuePair.Value);
			GUILayout.Label(text);
			GUILayout.EndHorizontal();
		}
	}

	private void RenderForceTruce(ForceTruce forceTruce)
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(35));
		// Shows the initiator and target empire indices, the truce state, and what refusing would
		// cost the target.
		string forceTruceText = string.Format("FT: {0} -> {1}: {2}", forceTruce.Initiator.EmpireIndex, forceTruce.Target.EmpireIndex, forceTruce.CurrentState);
		GUILayout.Label(forceTruceText);
		string refusalCostText = string.Format("Cost: {0} EP.", DepartmentOfTheTreasury.GetForceTruceRefusalCost(forceTruce.Target.Empire));
		GUILayout.Label(refusalCostText);
		GUILayout.BeginHorizontal();
		GUILayout.EndHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(35));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		// Answer buttons appear only while the truce is proposed and the player's empire is its
		// target. Refusing is disabled when the target cannot afford the refusal cost.
		if (forceTruce.CurrentState == ForceTruce.State.Proposed && forceTruce.Target.EmpireIndex == Gui.PlayerEmpire.Index)
		{
			if (GUILayout.Button("Y"))
			{
				Cyrotor.Unity.Game.Orders.Order acceptOrder = new OrderAnswerForceTruce(forceTruce.WarInstance, ForceTruce.State.Accepted);
				Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(acceptOrder);
			}
			GUI.enabled = DepartmentOfTheTreasury.CanAffordForceTruceRefusalCost(forceTruce.Target.Empire);
			if (GUILayout.Button("N"))
			{
				Cyrotor.Unity.Game.Orders.Order refuseOrder = new OrderAnswerForceTruce(forceTruce.WarInstance, ForceTruce.State.Refused);
				Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(refuseOrder);
			}
			GUI.enabled = true;
		}
		GUILayout.EndHorizontal();
	}
}
