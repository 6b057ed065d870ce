/*
 * Counts fighters and bombers across the ships of one or several encounter flotillas and shows the
 * totals in four labels. Each Refresh checks that exactly four labels are wired, clears the
 * totals, and adds every ship through CountShip. RefreshValues then shows only the non-zero
 * counters and hides the card when all of them are zero. When the label count is wrong, Refresh
 * hides the labels' parents and logs a warning instead.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EncounterFighterBomberCard2D : GuiBehaviour
{
	#region Editor	
	public AgePrimitiveLabel[] FighterBombersCounts;
	#endregion

	/// <summary>
	/// Indexed by FighterBomberCardConstants.Index: available and lost fighters, and available and
	/// lost bombers.
	/// </summary>
	private float[] fighterBomberCounts = new float[4];

	#region Refresh
	public void Refresh(IEncounterFlotillaRequestedData flotillaData, bool useSetup)
	{
		const int TotalCountersExpected = 4;

		// RefreshValues indexes the labels with the four counters, so it runs only when exactly
		// four labels exist.
		if (FighterBombersCounts != null && FighterBombersCounts.Length == TotalCountersExpected)
		{
			Array.Clear(this.fighterBomberCounts, 0, this.fighterBomberCounts.Length);

			foreach (var ship in flotillaData.ShipsData)
			{
				CountShip(ship, useSetup);
			}

			RefreshValues();
		}
		else
		{
			if (FighterBombersCounts != null)
			{
				Array.ForEach(FighterBombersCounts, (AgePrimitiveLabel label) =>
				{
					label.AgeTransform.Parent.Visible = false;
				});
			}

			Gui.LogWarning("EncounterPlayFlotillaCard3D expects 4 members in FighterBombersCounts. Found {0}", (FighterBombersCounts != null ? FighterBombersCounts.Length.ToString() : "none"));
		}
	}

	public void Refresh(IEnumerable<IEncounterFlotillaRequestedData> flotillas, bool useSetup)
	{
		const int TotalCountersExpected = 4;
		Array.Clear(this.fighterBomberCounts, 0, this.fighterBomberCounts.Length);

		if (FighterBombersCounts != null && FighterBombersCounts.Length == TotalCountersExpected)
		{
			Array.Clear(this.fighterBomberCounts, 0, this.fighterBomberCounts.Length);

			foreach (var flotillaData in flotillas)
			{
				foreach (var ship in flotillaData.ShipsData)
				{
					CountShip(ship, useSetup);
				}
			}

			RefreshValues();
		}
		else
		{
			if (FighterBombersCounts != null)
			{
				Array.ForEach(FighterBombersCounts, (AgePrimitiveLabel label) =>
				{
					label.AgeTransform.Parent.Visible = false;
				});
			}
			Gui.LogWarning("EncounterPlayFlotillaCard3D expects 4 members in FighterBombersCounts. Found {0}", (FighterBombersCounts != null ? FighterBombersCounts.Length.ToString() : "none"));
		}
		// Unlike the single-flotilla overload, this overload also makes visibility strict and
		// rearranges the children.
		AgeTransform.StrictVisibility = true;
		AgeTransform.ArrangeChildren(false);
	}

	private void RefreshValues()
	{
		bool visible = true;
		for (int i = 0; i < this.fighterBomberCounts.Length; i++)
		{
			FighterBombersCounts[i].Text = fighterBomberCounts[i].ToString(0, false, false);
			FighterBombersCounts[i].AgeTransform.Parent.Visible = this.fighterBomberCounts[i] > float.Epsilon;
			// Tracks whether every counter is hidden; the card itself shows when at least one
			// counter exceeds float.Epsilon.
			visible &= !FighterBombersCounts[i].AgeTransform.Parent.Visible;
		}
		AgeTransform.Visible = !visible;
	}

	private void CountShip(IEncounterShipRequestedData ship, bool useSetup)
	{
		// Setup mode reads the planned unit counts and leaves both lost counters at zero.
		if (useSetup)
		{
			this.fighterBomberCounts[(int)FighterBomberCardConstants.Index.FighterAvailable] += ship.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount);
			this.fighterBomberCounts[(int)FighterBomberCardConstants.Index.BomberAvailable] += ship.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount);
		}
		else
		{
			float initialFighterCount = ship.GetPropertyValue(SimulationProperties.Ship.InitialFightersCount);
			float initialBomberCount = ship.GetPropertyValue(SimulationProperties.Ship.InitialBombersCount);

			float destroyedFighterCount = ship.GetPropertyValue(SimulationProperties.Ship.DestroyedFightersCount);
			float destroyedBomberCount = ship.GetPropertyValue(SimulationProperties.Ship.DestroyedBombersCount);

			// Otherwise, available is initial minus destroyed. Three ships with 4 initial and 1
			// destroyed fighters each give 9 available and 3 lost.
			this.fighterBomberCounts[(int)FighterBomberCardConstants.Index.FighterAvailable] += initialFighterCount - destroyedFighterCount;
			this.fighterBomberCounts[(int)FighterBomberCardConstants.Index.FighterLost] += destroyedFighterCount;

			this.fighterBomberCounts[(int)FighterBomberCardConstants.Index.BomberAvailable] += initialBomberCount - destroyedBomberCount;
			this.fighterBomberCounts[(int)FighterBomberCardConstants.Index.BomberLost] += destroyedBomberCount;
		}
	}
	#endregion
}
