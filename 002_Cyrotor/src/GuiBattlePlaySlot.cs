/*
 * Represents one deck slot, either holding a battle card or empty in some slot state. Range
 * queries are forwarded to the card when there is one.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiBattlePlaySlot : GuiWrapper
{
	 
	public GuiBattlePlaySlot(GuiBattlePlayCard card) : base(card.EncounterPlayDefinition.Name)
	{
		this.GuiCard = card;
		this.Status = EncounterPlayDeckSlot.SlotState.Filled;
	}

	 
	/// <summary>
	/// Without a card, the wrapper name is "BattlePlayCard" plus the state name, and GuiCard stays
	/// null.
	/// </summary>
	public GuiBattlePlaySlot(EncounterPlayDeckSlot.SlotState status) : base("BattlePlayCard" + status)
	{
		this.Status = status;
	}

		public GuiBattlePlayCard GuiCard { get; private set; }

		public global::EncounterPlayDeckSlot.SlotState Status { get; private set; }

	 
	/// <summary>
	/// An empty slot reports -1, the same value the card returns for an unknown range.
	/// </summary>
	public int GetFlotillaOptimalRangeIndex(int flotillaIndex)
	{
		if (this.GuiCard != null)
		{
			return this.GuiCard.GetFlotillaOptimalRangeIndex(flotillaIndex);
		}
		return -1;
	}
}
