/*
 * Builds one GuiBattleShip for each ship in an encounter flotilla and exposes the ships along with
 * the flotilla's total command points. The wrapper name uses the zero-based index, while
 * VisualFlotillaIndex is one-based, so index 0 displays as 1.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class GuiFlotilla : GuiWrapper
{
	public GuiFlotilla(IEncounterFlotillaRequestedData flotillaData, int flotillaIndex, int flotillaCount, bool groupDestroyed, bool handleCamouflage = true) : base("Flotilla" + flotillaIndex.ToString())
	{
		this.FlotillaData = flotillaData;
		this.VisualFlotillaIndex = flotillaIndex + 1;
		this.guiBattleShips = new List<GuiBattleShip>();
		foreach (IEncounterShipRequestedData shipData in this.FlotillaData.ShipsData)
		{
			this.guiBattleShips.Add(new GuiBattleShip(shipData, groupDestroyed, handleCamouflage));
		}
	}

	public IEncounterFlotillaRequestedData FlotillaData { get; private set; }

	public int VisualFlotillaIndex { get; private set; }

	public int CommandPoints
	{
		get
		{
			// Recomputed on every access by summing the command points of each ship.
			int totalCommandPoints = 0;
			for (int i = 0; i < this.guiBattleShips.Count; i++)
			{
				totalCommandPoints += this.guiBattleShips[i].CommandPoints;
			}
			return totalCommandPoints;
		}
	}

	public IEnumerable<GuiBattleShip> GetGuiBattleShips()
	{
		int i = 0;
		while (i < this.guiBattleShips.Count)
		{
			yield return this.guiBattleShips[i];
			i++;
		}
		yield break;
	}

	private List<GuiBattleShip> guiBattleShips;
}
