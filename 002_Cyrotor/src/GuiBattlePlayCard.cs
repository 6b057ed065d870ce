/*
 * Wraps an encounter play definition as a battle card in a deck. A card built here is always
 * Filled. GetFlotillaOptimalRangeIndex turns a flotilla's optimal range name into a column index.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiBattlePlayCard : GuiUnlock
{
	 
	public GuiBattlePlayCard(EncounterPlayDefinition encounterPlayDefinition) : base(encounterPlayDefinition)
	{
		this.EncounterPlayDefinition = encounterPlayDefinition;
		this.Status = global::EncounterPlayDeckSlot.SlotState.Filled;
	}

		public override string TooltipClass
	{
		get
		{
			return "BattlePlayCard";
		}
	}

		public override string Category
	{
		get
		{
			return CategoryBattlePlay;
		}
	}

		public override Color SubCategoryColor
	{
		get
		{
			return Gui.GetColor(this.Category, false);
		}
	}

		public EncounterPlayDefinition EncounterPlayDefinition { get; private set; }

		public EncounterPlayDeckSlot.SlotState Status { get; private set; }

	 
	/// <summary>
	/// flotillaIndex must be a valid index into Flotillas. Long gives 0, Medium 1 and Short 2,
	/// matched against the enum names; any other name logs a warning and gives -1.
	/// </summary>
	public int GetFlotillaOptimalRangeIndex(int flotillaIndex)
	{
		string optimalRangeName = this.EncounterPlayDefinition.Flotillas[flotillaIndex].OptimalRangeName;

		if (optimalRangeName == GuiShip.ShipEfficiencyRange.Long.ToString())
		{
			return 0;
		}
		if (optimalRangeName == GuiShip.ShipEfficiencyRange.Medium.ToString())
		{
			return 1;
		}
		if (optimalRangeName == GuiShip.ShipEfficiencyRange.Short.ToString())
		{
			return 2;
		}
		Gui.LogWarning("[BattlePlayCard] No FlotillaOptimalRangeIndex for Range {0}", new object[]
		{
			this.EncounterPlayDefinition.Flotillas[flotillaIndex].OptimalRangeName
		});
		return -1;
	}

	/// <summary>
	/// Public static and writable, so any change applies to every deck.
	/// </summary>
	public static int DeckMaxSize = 5;

	public static string CategoryBattlePlay = "CategoryBattlePlay";
}
