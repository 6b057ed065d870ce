/*
 * Returns the battle action definitions the provider offers.
 */
using System.Collections.Generic;
public interface IBattleActionProvider
{
	IEnumerable<BattleActionDefinition> GetBattleActions();
}
