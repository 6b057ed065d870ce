/*
 * Debug window listing every alliance in the alliance repository with its id, lock state, fill
 * level and members. It also offers the local player a Leave button. BuildContext succeeds only
 * when the base context, the repository and a game with empires are all available.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class DebugUIWindow_Alliances : DebugUIWindow_Draggable
{
	private IAllianceRepositoryService allianceRepository;

	private Game game;

	private Vector2 scrollPosition;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		this.allianceRepository = Services.GetService<IAllianceRepositoryService>();
		if (this.allianceRepository == null)
		{
			return false;
		}

		IGameService gameService = Services.GetService<IGameService>();
		if (gameService == null)
		{
			return false;
		}

		this.game = gameService.Game as Game;
		if (this.game == null || this.game.Empires == null)
		{
			return false;
		}

		return true;
	}

	protected override void Awake()
	{
		this.size = new Vector2(450, 300);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;

		// Alliances are drawn in the repository's enumeration order, one block each, inside a
		// single scroll view.
		this.scrollPosition = GUILayout.BeginScrollView(scrollPosition);
		foreach (Alliance alliance in this.allianceRepository)
		{
			this.RenderAlliance(alliance);
		}
		GUILayout.EndScrollView();

		GUI.skin = null;
	}

	private void RenderAlliance(Alliance alliance)
	{
		GUILayout.Label(alliance.LocalizedName, "h1");

		GUILayout.BeginHorizontal();
		GUILayout.Label("#" + alliance.GUID, new GUILayoutOption[] { GUILayout.ExpandWidth(false) });
		// A locked alliance shows in red together with its lock count.
		GUILayout.Label(alliance.IsLocked ? string.Format("<color=#ff5050>Locked ({0})</color>", alliance.LockCount) : "Unlocked", new GUILayoutOption[] { GUILayout.ExpandWidth(false) });
		// A full alliance, for example 4/4, is shown in red; any count below the maximum is plain.
		if (alliance.EmpireCount >= alliance.MaxEmpireCount)
		{
			GUILayout.Label(string.Format("<color=#ff5050>{0}/{1}</color>", alliance.EmpireCount, alliance.MaxEmpireCount), new GUILayoutOption[] { GUILayout.ExpandWidth(false) });
		}
		else
		{
			GUILayout.Label(string.Format("{0}/{1}", alliance.EmpireCount, alliance.MaxEmpireCount), new GUILayoutOption[] { GUILayout.ExpandWidth(false) });
		}
		// Leave appears only for a non-team alliance the player's empire belongs to and is greyed
		// out while the alliance is locked. Pressing it posts an OrderLeaveAlliance for the
		// player's own index with the major Peace state name.
		if (alliance.Contains(Gui.PlayerEmpire) && !alliance.IsTeam)
		{
			GUI.enabled = !alliance.IsLocked;
			if (GUILayout.Button("Leave", new GUILayoutOption[] { GUILayout.ExpandWidth(false) }))
			{
				Cyrotor.Unity.Game.Orders.Order order = new OrderLeaveAlliance(true, true, (string)DiplomaticRelationState.Names.Major.Peace, new int[] { Gui.PlayerEmpire.Index });
				Gui.PlayerEmpire.PlayerControllers.Client.PostOrder(order);
			}
			GUI.enabled = true;
		}
		GUILayout.EndHorizontal();

		foreach (AllianceEmpire empire in alliance)
		{
			this.RenderAllianceEmpire(empire);
		}
	}

	private void RenderAllianceEmpire(AllianceEmpire empire)
	{
		GUILayout.BeginHorizontal();

		// Each member's empire is cast to MajorEmpire to read its player's name, so members are
		// expected to be major empires.
		string text = string.Format("{0} (Empire#{1})", ((MajorEmpire)empire.Empire).Player.LocalizedName, empire.Empire.Index);
		GUILayout.Label(Gui.ColorizeText_UnityGUI(text, empire.Color));
		GUILayout.FlexibleSpace();

		GUILayout.EndHorizontal();
		GUI.enabled = true;
	}
}
