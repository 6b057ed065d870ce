/*
 * Duel variant of a squadron match whose trajectories come from a duel trajectory provider, with
 * one holder per group index. The constructor claims the provider and places it at the match
 * start, Ignite turns it toward the average approach direction of all contenders, and Dispose
 * releases it. Contenders without a trajectory face away from their group center and are placed
 * ten units back toward it.
 */
using System;
using UnityEngine;

public class GalaxySquadronMatch_Duel : GalaxySquadronMatch
{
	private GalaxySquadronDuelTrajectoryProvider trajectoryProvider;

	/// <summary>
	/// Passed by reference to every GetTrajectoryHolder call, so the provider's choreography choice
	/// persists across lookups.
	/// </summary>
	private GalaxySquadronDuelTrajectoryProvider.DuelChoreography currentChoreography;

	public GalaxySquadronMatch_Duel(GameEntityGUID matchGUID, SquadronMatch.MatchType matchType, Vector3 startingPosition, IGalaxyEncounterEntity leader, GalaxySquadronDuelTrajectoryProvider trajectoryProvider) : base(matchGUID, matchType, startingPosition, leader)
	{
		this.trajectoryProvider = trajectoryProvider;
		if (this.trajectoryProvider != null)
		{
			this.trajectoryProvider.SetIsUsedByMatch(true);
			this.trajectoryProvider.SetPosition(this.startingPosition);
		}
	}

	/// <summary>
	/// Any group without a holder or trajectories stops the method before LookDirection is called.
	/// Each member adds the unit vector toward its group's first trajectory start, negated for odd
	/// groups, so opposing groups add up the same way. Example: a group 0 member at (0, 0, -10) and
	/// a group 1 member at (0, 0, 10), both with starts at the origin, each give (0, 0, 1), which
	/// averages to (0, 0, 1).
	/// </summary>
	public override void Ignite()
	{
		base.Ignite();
		Vector3 a = Vector3.zero;
		int contenderCount = 0;
		GalaxySquadronDuelTrajectoryProvider.DuelChoreography duelChoreography = null;
		for (int i = 0; i < this.groups.Count; i++)
		{
			float d = 1f;
			if (i % 2 == 1)
			{
				d = -1f;
			}
			GalaxySquadronMatchGroup galaxySquadronMatchGroup = this.groups[i];
			// The local choreography is passed by ref, so all groups in this pass share one
			// choreography.
			IGalaxySquadronTrajectoryHolder trajectoryHolder = this.trajectoryProvider.GetTrajectoryHolder(i, ref duelChoreography);
			if (trajectoryHolder == null)
			{
				return;
			}
			if (trajectoryHolder.Trajectories == null || trajectoryHolder.Trajectories.Length == 0)
			{
				return;
			}
			GalaxySquadronMatchTrajectory galaxySquadronMatchTrajectory = trajectoryHolder.Trajectories[0];
			Vector3 startingPosition = galaxySquadronMatchTrajectory.GetStartingPosition();
			Quaternion startingRotation = galaxySquadronMatchTrajectory.GetStartingRotation();
			Vector3 normalized = startingRotation * Vector3.forward;
			for (int j = 0; j < galaxySquadronMatchGroup.InvolvedEntities.Count; j++)
			{
				IGalaxyEncounterEntity galaxyEncounterEntity = galaxySquadronMatchGroup.InvolvedEntities[j];
				a += Vector3.Normalize(startingPosition - galaxyEncounterEntity.Position) * d;
				contenderCount++;
			}
		}
		a /= contenderCount;
		this.trajectoryProvider.LookDirection(a);
	}

	/// <summary>
	/// Every contender docks as Duelist, whatever its group.
	/// </summary>
	public override GuiBattleCardHolderDockingRole GetGuiBattleCardHolderDockingRoleForContender(IGalaxyEncounterEntity entity)
	{
		return GuiBattleCardHolderDockingRole.Duelist;
	}

	public override void GetPositionAndRotationAtTimeForEntity(double time, IGalaxyEncounterEntity contender, out Vector3 position, out bool isOriented, out Quaternion rotation)
	{
		IGalaxySquadronTrajectoryHolder galaxySquadronTrajectoryHolder = null;
		GalaxySquadronMatchTrajectory bestTrajectory = base.GetBestTrajectory(contender, GalaxySquadronMatchTrajectory.ResearchOption.Closest, out galaxySquadronTrajectoryHolder);
		// Without a trajectory, the base pose is pushed 10 units back along the line from the
		// group center. Example: with the group at the origin and a base position of (0, 0, 20),
		// the rotation faces +Z and the final position is (0, 0, 10). Without a group, the base
		// pose is returned unchanged.
		if (bestTrajectory == null)
		{
			base.GetPositionAndRotationAtTimeForEntity(time, contender, out position, out isOriented, out rotation);
			GalaxySquadronMatchGroup entityGroup = this.GetEntityGroup(contender.EncounterEntityGUID);
			if (entityGroup == null)
			{
				return;
			}
			Vector3 groupPosition = entityGroup.GetPosition();
			rotation = Quaternion.LookRotation(position - groupPosition);
			position += rotation * new Vector3(0f, 0f, -10f);
			isOriented = true;
			return;
		}
		else
		{
			// Uses the same local-frame offset composition as the assault match, then registers
			// the contender as a follower.
			isOriented = true;
			Vector3 startingPosition = bestTrajectory.GetStartingPosition();
			Vector3 holderPosition = galaxySquadronTrajectoryHolder.Position;
			Quaternion inverseHolderRotation = Quaternion.Inverse(galaxySquadronTrajectoryHolder.Rotation);
			Vector3 offset = inverseHolderRotation * (startingPosition - holderPosition);
			Quaternion localStartingRotation = inverseHolderRotation * bestTrajectory.GetStartingRotation();
			galaxySquadronTrajectoryHolder.GetPositionAndRotationAtTimeWithOffset(time, offset, out position, out rotation);
			rotation *= localStartingRotation;
			bestTrajectory.RegisterFollower(contender);
			return;
		}
	}

	/// <summary>
	/// Contenders in no group get null; others get the holder for their group index.
	/// </summary>
	protected override IGalaxySquadronTrajectoryHolder GetTrajectoryHolder(IGalaxyEncounterEntity contender)
	{
		int entityGroupIndex = base.GetEntityGroupIndex(contender.EncounterEntityGUID);
		if (entityGroupIndex < 0)
		{
			return null;
		}
		return this.trajectoryProvider.GetTrajectoryHolder(entityGroupIndex, ref this.currentChoreography);
	}

	/// <summary>
	/// Only the managed path clears the provider's in-use flag and drops the reference.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		base.Dispose(disposing);
		if (disposing)
		{
			if (this.trajectoryProvider != null)
			{
				this.trajectoryProvider.SetIsUsedByMatch(false);
				this.trajectoryProvider = null;
			}
		}
	}
}
