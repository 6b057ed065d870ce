/*
 * Provides a battle card holder and its entity cards, with callbacks when an attacker's card
 * holder registers or unregisters.
 */
using System.Collections.Generic;

public interface IDockHolderEntityCardProvider
{
	IGuiBattleCardHolder GuiBattleCardHolder { get; }
	IEnumerable<BattleEntityCard> BattleEntityCards { get; }
	void OnRegisterAttacker(IGuiBattleCardHolder cardHolder);
	void OnUnregisterAttacker(IGuiBattleCardHolder cardHolder);
}
