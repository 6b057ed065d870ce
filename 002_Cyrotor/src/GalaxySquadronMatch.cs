/*
 * Tracks one squadron match on the galaxy view: its groups of contenders, an optional leader whose
 * pose anchors the match, and trajectory assignment. Contenders are registered by group GUID, and
 * a group is created on first use with the role given then. Without a leader the match sits at its
 * starting position with identity rotation; with one it follows the leader and re-raises the
 * leader's MotionReseted as its own. This base supplies no trajectory holder, so trajectory
 * lookups return null unless GetTrajectoryHolder is overridden. Dispose empties the groups and
 * unsubscribes from the leader.
 */
using AI;
using Cyrotor.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AI;
using Cyrotor.Serialization;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Game;
using Cyrotor.Unity;
using Corale.Colore.Razer;
using Corale.Colore.Razer.Keyboard;
using Corale.Colore.Core;
using Corale.Colore.Razer.Keypad;
using Cyrotor.IO;
using Cyrotor.Unity.Serialization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GalaxySquadronMatch : IDisposable
{
	protected GameEntityGUID matchGUID;
	protected SquadronMatch.MatchType matchType;
	protected Vector3 startingPosition;
	protected IGalaxyEncounterEntity leader;
	protected bool disposed;
	/// <summary>
	/// Groups in creation order; lookups by GUID return the first match.
	/// </summary>
	protected List<GalaxySquadronMatchGroup> groups = new List<GalaxySquadronMatchGroup>(2);
	public event EventHandler MotionReseted;
	public IEnumerable<GalaxySquadronMatchGroup> Groups
	{
		get
		{
			return this.groups;
		}
	}
	public GameEntityGUID MatchGUID
	{
		get
		{
			return this.matchGUID;
		}
	}
	public Vector3 Position
	{
		get
		{
			if (this.leader != null)
			{
				return this.leader.Position;
			}
			return this.startingPosition;
		}
		set
		{
		}
	}
	public Quaternion Rotation
	{
		get
		{
			if (this.leader != null)
			{
				return this.leader.Rotation;
			}
			return Quaternion.identity;
		}
		set
		{
		}
	}
	public IGalaxyEncounterEntity Leader
	{
		get
		{
			return this.leader;
		}
	}
	/// <summary>
	/// Subscribes to the leader's motion reset; Dispose is the only place that unsubscribes.
	/// </summary>
	public GalaxySquadronMatch(GameEntityGUID matchGUID, SquadronMatch.MatchType matchType, Vector3 startingPosition, IGalaxyEncounterEntity leader)
	{
		this.matchGUID = matchGUID;
		this.matchType = matchType;
		this.startingPosition = startingPosition;
		this.leader = leader;
		if (this.leader != null)
		{
			this.leader.MotionReseted += this.Leader_MotionReseted;
		}
	}
	public void Dispose()
	{
		this.Dispose(true);
	}
	public virtual void Ignite()
	{
	}
	public virtual GuiBattleCardHolderDockingRole GetGuiBattleCardHolderDockingRoleForContender(IGalaxyEncounterEntity entity)
	{
		return GuiBattleCardHolderDockingRole.Undefined;
	}
	/// <summary>
	/// Returns the holder's first trajectory on which the contender is already a follower, or null;
	/// the holder is returned through the out parameter either way.
	/// </summary>
	public GalaxySquadronMatchTrajectory GetPreferredTrajectoryForContender(IGalaxyEncounterEntity contender, out IGalaxySquadronTrajectoryHolder trajectoryHolder)
	{
		trajectoryHolder = this.GetTrajectoryHolder(contender);
		if (trajectoryHolder != null && trajectoryHolder.Trajectories != null)
		{
			for (int i = 0; i < trajectoryHolder.Trajectories.Length; i++)
			{
				if (trajectoryHolder.Trajectories[i].IsFollowerRegistered(contender))
				{
					return trajectoryHolder.Trajectories[i];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Sorts the holder's own trajectory array in place, so the holder keeps the new order, then
	/// returns the front entry.
	/// </summary>
	public GalaxySquadronMatchTrajectory GetBestTrajectory(IGalaxyEncounterEntity contender, GalaxySquadronMatchTrajectory.ResearchOption option, out IGalaxySquadronTrajectoryHolder trajectoryHolder)
	{
		trajectoryHolder = this.GetTrajectoryHolder(contender);
		if (trajectoryHolder != null && trajectoryHolder.Trajectories != null && trajectoryHolder.Trajectories.Length > 0)
		{
			float sign = 1f;
			if (option == GalaxySquadronMatchTrajectory.ResearchOption.Furthest)
			{
				sign = -1f;
			}
			// Fewest current followers first, then fewest ever registered, then squared distance
			// from the contender to the trajectory start. Furthest flips the sign: squared
			// distances 4 and 9 become -4 and -9, so the 9 comes first. With None, remaining ties
			// stay equal, and Array.Sort is unstable, so their order is not fixed.
			Array.Sort<GalaxySquadronMatchTrajectory>(trajectoryHolder.Trajectories, delegate(GalaxySquadronMatchTrajectory left, GalaxySquadronMatchTrajectory right)
			{
				int comparison = left.FollowersCount.CompareTo(right.FollowersCount);
				if (comparison == 0)
				{
					comparison = left.AccumulatedFollowersCount.CompareTo(right.AccumulatedFollowersCount);
					if (comparison == 0 && option != GalaxySquadronMatchTrajectory.ResearchOption.None)
					{
						Vector3 leftStart = left.GetStartingPosition();
						float leftSqrDistance = Vector3.SqrMagnitude(contender.Position - leftStart);
						Vector3 rightStart = right.GetStartingPosition();
						float rightSqrDistance = Vector3.SqrMagnitude(contender.Position - rightStart);
						comparison = (leftSqrDistance * sign).CompareTo(rightSqrDistance * sign);
					}
				}
				return comparison;
			});
			return trajectoryHolder.Trajectories[0];
		}
		return null;
	}
	public void RegisterEntity(IGalaxyEncounterEntity entity, GameEntityGUID groupGUID, SquadronMatchGroup.GroupRole role)
	{
		if (entity == null)
		{
			return;
		}
		GalaxySquadronMatchGroup galaxySquadronMatchGroup = this.GetGroupByGUID(groupGUID);
		if (galaxySquadronMatchGroup == null)
		{
			galaxySquadronMatchGroup = new GalaxySquadronMatchGroup(groupGUID, role);
			this.groups.Add(galaxySquadronMatchGroup);
		}
		else if (role != galaxySquadronMatchGroup.Role)
		{
			// A role mismatch is only logged; the entity still joins the existing group under that
			// group's role.
			Encounter.LogWarning("Trying to register a contender in a match with a role that is not its group's", new object[0]);
		}
		galaxySquadronMatchGroup.RegisterEntity(entity);
	}
	public void UnregisterEntity(IGalaxyEncounterEntity entity)
	{
		if (entity == null)
		{
			return;
		}
		// The entity is removed from every group, since the caller does not name one.
		for (int i = 0; i < this.groups.Count; i++)
		{
			this.groups[i].UnregisterEntity(entity);
		}
	}
	/// <summary>
	/// isOriented is false only when there is no leader; a contender that is a registered squadron
	/// module gets its pose from its around-target method with the leader as target, any other
	/// contender takes the leader's pose.
	/// </summary>
	public virtual void GetPositionAndRotationAtTimeForEntity(double time, IGalaxyEncounterEntity contender, out Vector3 position, out bool isOriented, out Quaternion rotation)
	{
		if (this.leader == null)
		{
			position = this.startingPosition;
			rotation = Quaternion.identity;
			isOriented = false;
		}
		else
		{
			isOriented = true;
			GalaxyEncounterModule_Squadron galaxyEncounterModule_Squadron = this.GetInvolveEntityFromGUID(contender.EncounterEntityGUID) as GalaxyEncounterModule_Squadron;
			if (galaxyEncounterModule_Squadron != null)
			{
				galaxyEncounterModule_Squadron.GetPositionAndRotationAtTimeAroundTarget(this.leader, time, out position, out rotation, false, 0u);
			}
			else
			{
				this.leader.GetPositionAndRotationAtTime(time, out position, out rotation, false, 0u);
			}
		}
	}
	/// <summary>
	/// Override to supply a holder per contender; this base returns null, which makes both
	/// trajectory lookups return null.
	/// </summary>
	protected virtual IGalaxySquadronTrajectoryHolder GetTrajectoryHolder(IGalaxyEncounterEntity contender)
	{
		return null;
	}
	protected IGalaxyEncounterEntity GetInvolveEntityFromGUID(GameEntityGUID entityEncounterGUID)
	{
		for (int i = 0; i < this.groups.Count; i++)
		{
			for (int j = 0; j < this.groups[i].InvolvedEntities.Count; j++)
			{
				if (this.groups[i].InvolvedEntities[j].EncounterEntityGUID == entityEncounterGUID)
				{
					return this.groups[i].InvolvedEntities[j];
				}
			}
		}
		return null;
	}
	protected GalaxySquadronMatchGroup GetGroupByGUID(GameEntityGUID groupEncounterGUID)
	{
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].GroupEncounterGUID == groupEncounterGUID)
			{
				return this.groups[i];
			}
		}
		return null;
	}
	protected GalaxySquadronMatchGroup GetEntityGroup(GameEntityGUID entityGUID)
	{
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].ContainsEntity(entityGUID))
			{
				return this.groups[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Returns -1 when no group contains the entity.
	/// </summary>
	protected int GetEntityGroupIndex(GameEntityGUID entityGUID)
	{
		for (int i = 0; i < this.groups.Count; i++)
		{
			if (this.groups[i].ContainsEntity(entityGUID))
			{
				return i;
			}
		}
		return -1;
	}
	protected virtual void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		// disposed is set only on the disposing path, so a call with false changes nothing and a
		// later Dispose still runs.
		if (disposing)
		{
			for (int i = 0; i < this.groups.Count; i++)
			{
				this.groups[i].Dispose();
			}
			this.groups.Clear();
			if (this.leader != null)
			{
				this.leader.MotionReseted -= this.Leader_MotionReseted;
				this.leader = null;
			}
			this.disposed = true;
		}
	}
	private void Leader_MotionReseted(object sender, EventArgs args)
	{
		// Re-raised with the match as sender and the leader's event args.
		if (this.MotionReseted != null)
		{
			this.MotionReseted(this, args);
		}
	}
}
