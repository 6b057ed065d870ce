/*
 * Chase variant of a squadron match that only changes card docking roles: no group gives
 * Undefined, the Attacker role gives Chaser, and any other role gives Target.
 */
using UnityEngine;

public class GalaxySquadronMatch_Chase : GalaxySquadronMatch
{
	public GalaxySquadronMatch_Chase(GameEntityGUID matchGUID, SquadronMatch.MatchType matchType, Vector3 startingPosition, IGalaxyEncounterEntity leader) : base(matchGUID, matchType, startingPosition, leader)
	{
	}

	public override GuiBattleCardHolderDockingRole GetGuiBattleCardHolderDockingRoleForContender(IGalaxyEncounterEntity entity)
	{
		GalaxySquadronMatchGroup entityGroup = this.GetEntityGroup(entity.EncounterEntityGUID);
		if (entityGroup == null)
		{
			return GuiBattleCardHolderDockingRole.Undefined;
		}
		if (entityGroup.Role == SquadronMatchGroup.GroupRole.Attacker)
		{
			return GuiBattleCardHolderDockingRole.Chaser;
		}
		return GuiBattleCardHolderDockingRole.Target;
	}
}
