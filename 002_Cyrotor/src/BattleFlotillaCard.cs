/*
 * Writes a flotilla card's title as the flotilla's one-based number (index 0 shows "1"), tinted
 * with the enemy or player side color according to the holder's empire. If the holder isn't a
 * flotilla encounter, it logs an error and leaves the title unchanged.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;

public class BattleFlotillaCard : BattleEntityCardExtended
{
	public AgePrimitiveLabel FlotillaTitleLabel;

	protected override void RefreshTitle()
	{
		GalaxyEncounterFlotilla galaxyEncounterFlotilla = this.GuiBattleCardHolder as GalaxyEncounterFlotilla;

		if (galaxyEncounterFlotilla == null)
		{
			Gui.LogError("The BattleShipCardSimple's GuiBattleCardHolder is not a GalaxyEncounterShip.");
			return;
		}

		this.FlotillaTitleLabel.Text = (galaxyEncounterFlotilla.EncounterFlotilla.Index + 1).ToString();
		this.FlotillaTitleLabel.TintColor = this.GuiBattleCardHolder.Empire != Gui.PlayerEmpire
			? Gui.GetColor("ColorBattleEnemySide")
			: Gui.GetColor("ColorBattlePlayerSide");
	}
}
