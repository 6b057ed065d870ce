using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Animated card displayed above a ship during battle, displaying only the type/name of the ship.
/// Choose between the normal battle card and this one depending on the zoom level.
/// </summary>
public class BattleShipCardSimple : BattleEntityCardExtended
{
	#region Fields

	/// <summary>
	/// Gets or sets the ship title label.
	/// </summary>
	public AgePrimitiveLabel ShipTitleLabel;
	#endregion

	#region Methods

	/// <summary>
	/// Refreshes the title.
	/// </summary>
	protected override void RefreshTitle()
	{
		// Same check as the detailed card. A non-ship holder logs an error and leaves the label
		// unchanged.
		var guiGalaxyEncounterShip = this.GuiBattleCardHolder as GalaxyEncounterShip;
		if (guiGalaxyEncounterShip == null)
		{
			Gui.LogError("The BattleShipCardSimple's GuiBattleCardHolder is not a GalaxyEncounterShip.");
			return;
		}

		// Only the role symbol is shown; there is no ship name.
		this.ShipTitleLabel.Text = Gui.GetSymbolString(guiGalaxyEncounterShip.EncounterShip.RoleName);
		this.ShipTitleLabel.TintColor = this.GuiBattleCardHolder.Empire != Gui.PlayerEmpire ? Gui.GetColor("ColorBattleEnemySide") : Gui.GetColor("ColorBattlePlayerSide");

		var shipDesign = guiGalaxyEncounterShip.EncounterShip.ShipDesign;
	}

	#endregion
}
