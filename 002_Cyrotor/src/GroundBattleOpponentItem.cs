using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattleOpponentItem : GuiBehaviour
{
	/// <summary>
	/// One side of a ground battle: name, manpower and one entry per troop type.
	/// </summary>
	public void Bind(GuiGroundBattle guiGroundBattle, GroundBattleOpponent opponent, Empire lookingEmpire)
	{
		Empire empire;
		bool flag;
		bool flag2;
		// The last GuiTroop argument marks the player's own side; the one before it is true only
		// for the attacker.
		if (opponent == GroundBattleOpponent.Attacker)
		{
			// The shown empire is DisplayedAttacker, while the player check compares Attacker.
			empire = guiGroundBattle.DisplayedAttacker;
			flag = (guiGroundBattle.Attacker == Gui.PlayerEmpire);
			flag2 = true;
		}
		else
		{
			empire = guiGroundBattle.Defender.Empire;
			flag = (guiGroundBattle.Defender.Empire == Gui.PlayerEmpire);
			flag2 = false;
		}
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(empire);
		if (this.EmpireName != null)
		{
			this.EmpireName.Text = guiEmpire.GetLeaderName(guiGroundBattle.AttackerFleetGUID, lookingEmpire, false, true, true, "%EmpireYouTitle");
		}
		this.ManpowerAmount.Text = guiGroundBattle.GetManpowerAmountToShow(opponent);
		this.TroopItemTable.ReserveChildren(GroundBattle.TroopTypeCount, this.TroopItemPrefab, "TroopItem");
		// One entry per troop type. Index i is cast to the enum, so troop types are taken to run 0
		// to TroopTypeCount - 1.
		GroundBattleOpponentItem.TroopRefreshInfo[] array = new GroundBattleOpponentItem.TroopRefreshInfo[GroundBattle.TroopTypeCount];
		for (int i = 0; i < array.Length; i++)
		{
			GroundBattleTroopType troopType = (GroundBattleTroopType)i;
			array[i].Troop = new GuiTroop(empire, troopType, flag2, flag);
			array[i].Amount = guiGroundBattle.GetTroopTypeAmountToShow(opponent, troopType);
		}
		this.TroopItemTable.RefreshChildrenArray<GroundBattleOpponentItem.TroopRefreshInfo>(array, new AgeTransform.RefreshTableItem<GroundBattleOpponentItem.TroopRefreshInfo>(this.RefreshTroopItems));
	}

	public void Unbind()
	{
		foreach (GroundBattleTroopItem groundBattleTroopItem in this.TroopItemTable.GetChildren<GroundBattleTroopItem>(true))
		{
			groundBattleTroopItem.Unbind();
		}
	}

	/// <summary>
	/// info.Amount is text, and GroundBattleTroopItem disables the entry when it is "-".
	/// </summary>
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

	public struct TroopRefreshInfo
	{
		public GuiTroop Troop;

		public string Amount;
	}
}
