/*
 * Assault variant of a squadron match: attackers dock their battle cards as Assaulter, and the
 * leader serves as the trajectory holder that contenders follow while keeping their offset
 * relative to it.
 */
using UnityEngine;

public class GalaxySquadronMatch_Assault : GalaxySquadronMatch
{
	public GalaxySquadronMatch_Assault(GameEntityGUID matchGUID, SquadronMatch.MatchType matchType, Vector3 startingPosition, IGalaxyEncounterEntity leader) : base(matchGUID, matchType, startingPosition, leader)
	{
	}

	/// <summary>
	/// No group gives Undefined; the Attacker role gives Assaulter, and any other role gives
	/// Target.
	/// </summary>
	public override GuiBattleCardHolderDockingRole GetGuiBattleCardHolderDockingRoleForContender(IGalaxyEncounterEntity entity)
	{
		GalaxySquadronMatchGroup entityGroup = this.GetEntityGroup(entity.EncounterEntityGUID);
		if (entityGroup == null)
		{
			return GuiBattleCardHolderDockingRole.Undefined;
		}
		if (entityGroup.Role == SquadronMatchGroup.GroupRole.Attacker)
		{
			return GuiBattleCardHolderDockingRole.Assaulter;
		}
		return GuiBattleCardHolderDockingRole.Target;
	}

	/// <summary>
	/// Falls back to the base pose when no closest trajectory exists. Otherwise the trajectory
	/// start is expressed in the holder's local frame, the holder's pose at that time is taken with
	/// that offset, and the local start rotation is applied on top. Example: a holder facing +X
	/// with the start 5 units ahead along +X gives a local offset of (0, 0, 5). The contender is
	/// then registered as a follower.
	/// </summary>
	public override void GetPositionAndRotationAtTimeForEntity(double time, IGalaxyEncounterEntity contender, out Vector3 position, out bool isOriented, out Quaternion rotation)
	{
		IGalaxySquadronTrajectoryHolder galaxySquadronTrajectoryHolder = null;
		GalaxySquadronMatchTrajectory bestTrajectory = base.GetBestTrajectory(contender, GalaxySquadronMatchTrajectory.ResearchOption.Closest, out galaxySquadronTrajectoryHolder);
		if (bestTrajectory == null)
		{
			base.GetPositionAndRotationAtTimeForEntity(time, contender, out position, out isOriented, out rotation);
			return;
		}
		isOriented = true;
		Vector3 startingPosition = bestTrajectory.GetStartingPosition();
		Vector3 holderPosition = galaxySquadronTrajectoryHolder.Position;
		Quaternion quaternion = Quaternion.Inverse(galaxySquadronTrajectoryHolder.Rotation);
		Vector3 offset = quaternion * (startingPosition - holderPosition);
		Quaternion relativeStartingRotation = quaternion * bestTrajectory.GetStartingRotation();
		galaxySquadronTrajectoryHolder.GetPositionAndRotationAtTimeWithOffset(time, offset, out position, out rotation);
		rotation *= relativeStartingRotation;
		bestTrajectory.RegisterFollower(contender);
	}

	/// <summary>
	/// Null when the leader does not implement the holder interface, since the cast uses as.
	/// </summary>
	protected override IGalaxySquadronTrajectoryHolder GetTrajectoryHolder(IGalaxyEncounterEntity contender)
	{
		return this.leader as IGalaxySquadronTrajectoryHolder;
	}
}
