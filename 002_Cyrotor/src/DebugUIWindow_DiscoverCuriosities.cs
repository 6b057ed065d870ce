/*
 * When shown, hides itself and posts one order for the player's empire. The order discovers every
 * curiosity not already in progress on any planet of any star system. BuildContext requires a
 * player empire and a galaxy.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;

public class DebugUIWindow_DiscoverCuriosities : DebugUIWindow_Draggable
{
	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}
		if (Gui.PlayerEmpire == null)
		{
			return false;
		}
		Galaxy galaxy = Gui.Game.Galaxy;
		return galaxy != null;
	}

	protected override void OnShow()
	{
		base.OnShow();
		base.Setvisible(false, null);
		this.DiscoverAllCuriosities();
	}

	protected override void RenderWindowBody()
	{
	}

	private void DiscoverAllCuriosities()
	{
		// Without a server player controller there is nowhere to post the order, so nothing
		// happens.
		if (Gui.PlayerEmpire.PlayerControllers.Server == null)
		{
			return;
		}
		List<GameEntityGUID> list = new List<GameEntityGUID>();
		Empire[] empires = new Empire[]
		{
			Gui.PlayerEmpire
		};
		Galaxy galaxy = Gui.Game.Galaxy;
		foreach (StarSystemNode starSystemNode in galaxy.StarSystemNodes)
		{
			for (int i = 0; i < starSystemNode.Planets.Count; i++)
			{
				ICuriosityController curiosityController = starSystemNode.Planets[i];
				for (int j = 0; j < curiosityController.Curiosities.Count; j++)
				{
					Curiosity curiosity = curiosityController.Curiosities[j];
					if (!curiosity.IsInProgress)
					{
						list.Add(curiosity.GUID);
					}
				}
			}
		}
		// One order carries all the collected GUIDs, even when the list is empty.
		OrderDiscoverCuriosity order = new OrderDiscoverCuriosity(list.ToArray(), empires);
		Gui.PlayerEmpire.PlayerControllers.Server.PostOrder(order);
	}
}
