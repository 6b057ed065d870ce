/*
 * Shows one side of a ground battle: the side's leader name, its manpower text and one troop item
 * per troop type. Bind chooses the side from the opponent value, builds one TroopRefreshInfo per
 * type, and lets the table bind each item through RefreshTroopItems. Unbind unbinds every troop
 * item.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattleOpponentItem : GuiBehaviour
{
	public void Bind(GuiGroundBattle guiGroundBattle, GroundBattleOpponent opponent, Empire lookingEmpire)
	{
		Empire empire;
		bool isPlayerSide;
		bool isAttacker;
		// For the attacker, the shown empire is DisplayedAttacker, while the player-side test
		// compares the real Attacker with the player empire. For the defender, the defender's
		// empire is used for both.
		if (opponent == GroundBattleOpponent.Attacker)
		{
			empire = guiGroundBattle.DisplayedAttacker;
			isPlayerSide = (guiGroundBattle.Attacker == Gui.PlayerEmpire);
			isAttacker = true;
		}
		else
		{
			empire = guiGroundBattle.Defender.Empire;
			isPlayerSide = (guiGroundBattle.Defender.Empire == Gui.PlayerEmpire);
			isAttacker = false;
		}
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
		if (this.EmpireName != null)
		{
			this.EmpireName.Text = guiEmpire.GetLeaderName(guiGroundBattle.AttackerFleetGUID, lookingEmpire, false, true, true, "%EmpireYouTitle");
		}
		this.ManpowerAmount.Text = guiGroundBattle.GetManpowerAmountToShow(opponent);
		// Slot i gets the troop type whose value is i, so the table holds
		// GroundBattle.TroopTypeCount items in that order. Amounts arrive as strings already
		// chosen by the battle for this opponent.
		this.TroopItemTable.ReserveChildren(GroundBattle.TroopTypeCount, this.TroopItemPrefab, "TroopItem");
		GroundBattleOpponentItem.TroopRefreshInfo[] troopInfos = new GroundBattleOpponentItem.TroopRefreshInfo[GroundBattle.TroopTypeCount];
		for (int i = 0; i < troopInfos.Length; i++)
		{
			GroundBattleTroopType troopType = (GroundBattleTroopType)i;
			troopInfos[i].Troop = new GuiTroop(empire, troopType, isAttacker, isPlayerSide);
			troopInfos[i].Amount = guiGroundBattle.GetTroopTypeAmountToShow(opponent, troopType);
		}
		this.TroopItemTable.RefreshChildrenArray<GroundBattleOpponentItem.TroopRefreshInfo>(troopInfos, new AgeTransform.RefreshTableItem<GroundBattleOpponentItem.TroopRefreshInfo>(this.RefreshTroopItems));
	}

	public void Unbind()
	{
		foreach (GroundBattleTroopItem groundBattleTroopItem in this.TroopItemTable.GetChildren<GroundBattleTroopItem>(true))
		{
			groundBattleTroopItem.Unbind();
		}
	}

	private void RefreshTroopItems(AgeTransform tableItem, GroundBattleOpponentItem.TroopRefreshInfo info, int index)
	{
		GroundBattleTroopItem component = tableItem.GetComponent<GroundBattleTroopItem>();
		if (component != null)
		{
			component.Bind(info.Troop, info.Amount);
		}
	}

	public AgePrimitiveLabel EmpireName;

	public AgePrimitiveLabel ManpowerAmount;

	public AgeTransform TroopItemTable;

	public Transform TroopItemPrefab;

	/// <summary>
	/// Pairs a troop wrapper with its display amount so both pass together through the table
	/// refresh.
	/// </summary>
	public struct TroopRefreshInfo
	{
		public GuiTroop Troop;

		public string Amount;
	}
}
