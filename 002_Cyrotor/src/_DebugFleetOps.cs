/*
 * Debug commands that post orders through the empire's client controller, acting on the player's
 * current fleet selection or home system. Merge sends the GUIDs of the selected garrisons. Scrap
 * and disband send the GUIDs of every ship in those garrisons, gathered only while the garrison
 * cursor is active. When a helper finds no selection it returns null and the command posts
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;

public static class _DebugFleetOps
{
	public static void DefaultOperation(Empire empire)
	{
		CreateShip(empire);
	}

	public static void MergeSelectedFleets(Empire empire)
	{
		GameEntityGUID[] fleetsGuid = GetSelectedFleetsGUID();
		if (fleetsGuid == null) { return; }

		Order order = new OrderMergeFleets(empire.Index, fleetsGuid);
		empire.PlayerControllers.Client.PostOrder(order);
	}

	public static void ScrapSelectedFleets(Empire empire)
	{
		GameEntityGUID[] shipGuid = GetSelectedShipsGUID();
		if (shipGuid == null) { return; }

		Order order = new OrderScrapShips(empire.Index, shipGuid, true, false);
		empire.PlayerControllers.Client.PostOrder(order);
	}

	public static void DisbandSelectedFleets(Empire empire)
	{
		GameEntityGUID[] shipGuid = GetSelectedShipsGUID();
		if (shipGuid == null) { return; }

		Order order = new OrderDisbandShips(empire.Index, shipGuid);
		empire.PlayerControllers.Client.PostOrder(order);
	}

	private static void CreateShip(Empire empire)
	{
		IShipDesignRepositoryService svc = Services.GetService<IShipDesignRepositoryService>();
		// Takes the first design in the repository and the first fleet docked at the home system.
		// Both lists must be non-empty, because the null check below covers only a null entry.
		ShipDesign design = svc.GetValues()[0];

		StarSystemNode starSystemNode = empire.GetAgency<DepartmentOfTheInterior>().HomeSystemNode;
		Fleet targetFleet = starSystemNode.DockedEntities[0];
		if (targetFleet == null) { return; }

		Order order = new OrderCreateShip(empire.Index, design, targetFleet);
		empire.PlayerControllers.Client.PostOrder(order);
	}

	private static GameEntityGUID[] GetSelectedShipsGUID()
	{
		ICursorService cursorService = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
		var shipGuids = new List<Ship>();

		// Only the garrison cursor counts; any other cursor yields null, so nothing is posted.
		GalaxyGarrisonCursor galaxyGarrisonCursor = (cursorService.CurrentCursor as GalaxyGarrisonCursor);
		if (galaxyGarrisonCursor != null)
		{
			IGuiSelectedGarrisonsRepositoryService guiSelectedGarrisonsRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGuiSelectedGarrisonsRepositoryService>();

			var garrisons = guiSelectedGarrisonsRepositoryService.Garrisons;
			for (int i = 0; i < garrisons.Count; ++i)
			{
				shipGuids.AddRange(garrisons[i].Ships);
			}
			// With the garrison cursor active but no garrison selected, this is an empty array
			// rather than null, so an order with no ships is still posted.
			return shipGuids.Select(s => s.GUID).ToArray();
		}
		return null;
	}

	private static GameEntityGUID[] GetSelectedFleetsGUID()
	{
		var cursorService = Cyrotor.Unity.Framework.Services.GetService<ICursorService>();
		var guiSelectedGarrisonsRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGuiSelectedGarrisonsRepositoryService>();

		// Returns null when the service is missing or the selection is empty.
		if (guiSelectedGarrisonsRepositoryService != null)
		{
			var garrisons = guiSelectedGarrisonsRepositoryService.Garrisons;
			if (garrisons.Count > 0)
			{
				return garrisons.Select(f => f.GUID).ToArray();
			}
		}
		return null;
	}
}
