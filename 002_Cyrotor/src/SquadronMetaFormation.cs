/*
 * Keeps squadrons in formation around a leader entity. A prerequisite context built on the leader
 * holds one variable per role, set to that role's follower count. The current pattern is chosen
 * from the definition against this context. Adding or removing a follower changes a count and
 * re-checks the pattern. A change of pattern raises MetaFormationPatternDefinitionChanged and
 * reassigns sub-formations to all followers, keeping them distinct while enough remain. Update
 * copies the leader's pose and re-checks the pattern. Release detaches everyone.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;





public class SquadronMetaFormation : ISquadronFormation, IDisposable
{
	/// <summary>
	/// Equality compares only EncounterEntityGUID. List.Remove in RemoveFollower relies on this.
	/// </summary>
	public struct Follower : IEquatable<SquadronMetaFormation.Follower>
	{
		public SquadronMetaFormationRole Role;

		public ISquadron Squadron;

		public SquadronFormationArrangementDefinition SubFormation;

		public Follower(ISquadron squadron, SquadronMetaFormationRole role, SquadronFormationArrangementDefinition subFormation)
		{
			this.Role = role;
			this.Squadron = squadron;
			this.SubFormation = subFormation;
		}

		public bool Equals(SquadronMetaFormation.Follower other)
		{
			return this.Squadron.EncounterEntityGUID == other.Squadron.EncounterEntityGUID;
		}
	}

	public struct RoleFollowersCount
	{
		public SquadronMetaFormationRole Role;

		public StaticString RoleName;

		public int FollowersCount;

		public RoleFollowersCount(SquadronMetaFormationRole role, StaticString roleName) : this(role, roleName, 0)
		{
		}

		public RoleFollowersCount(SquadronMetaFormationRole role, StaticString roleName, int followersCount)
		{
			this.Role = role;
			this.RoleName = roleName;
			// Counts are clamped at 0, so decrementing an empty role stores 0.
			this.FollowersCount = Mathf.Max(followersCount, 0);
		}
	}

	/// <summary>
	/// Built once by the static constructor from the enum. Index i in both arrays refers to the
	/// same role.
	/// </summary>
	private static StaticString[] roleNames;

	private static SquadronMetaFormationRole[] roles;

	private bool disposed;

	private SquadronMetaFormationDefinition currentMetaFormationDefinition;

	private SquadronMetaFormationPatternDefinition currentMetaFormationPatternDefinition;

	private IGalaxyEncounterEntity leader;

	private List<SquadronMetaFormation.Follower> followers = new List<SquadronMetaFormation.Follower>();

	private List<SquadronFormationArrangementDefinition> usedSubFormations = new List<SquadronFormationArrangementDefinition>();

	/// <summary>
	/// One entry per enum role, in enum order.
	/// </summary>
	private SquadronMetaFormation.RoleFollowersCount[] roleFollowersCount;

	/// <summary>
	/// Each role name is registered here with its follower count, so pattern prerequisites can test
	/// how many squadrons hold each role.
	/// </summary>
	private PrerequisiteContext patternPrerequisiteContext;

	private bool hasBeenReleased;

	static SquadronMetaFormation()
	{
		SquadronMetaFormation.roles = (Enum.GetValues(typeof(SquadronMetaFormationRole)) as SquadronMetaFormationRole[]);
		SquadronMetaFormation.roleNames = new StaticString[SquadronMetaFormation.roles.Length];
		for (int i = 0; i < SquadronMetaFormation.roles.Length; i++)
		{
			SquadronMetaFormation.roleNames[i] = SquadronMetaFormation.roles[i].ToString();
		}
	}

	/// <summary>
	/// Links the leader back to this formation and registers every role with count 0. Update then
	/// picks the initial pattern. A null definition leaves the formation without a pattern.
	/// </summary>
	public SquadronMetaFormation(SquadronMetaFormationDefinition metaFormationDefinition, IGalaxyEncounterEntity leader)
	{
		if (leader == null)
		{
			throw new ArgumentNullException("leader");
		}
		this.currentMetaFormationDefinition = metaFormationDefinition;
		this.leader = leader;
		this.leader.OwnedMetaFormation = this;
		this.BuildRoleFollowersCount();
		this.patternPrerequisiteContext = new PrerequisiteContext(this.leader.SimulationObject);
		this.patternPrerequisiteContext.Register(InterpreterContext.ContextName, this.leader.SimulationObject);
		for (int i = 0; i < SquadronMetaFormation.roleNames.Length; i++)
		{
			this.patternPrerequisiteContext.Register(SquadronMetaFormation.roleNames[i], 0);
		}
		this.Update();
	}

	public event EventHandler<SquadronMetaFormationPatternDefinitionChangedEventArgs> MetaFormationPatternDefinitionChanged;

	public event EventHandler LastFollowerUnregistered;

	public IGalaxyEncounterEntity Leader
	{
		get
		{
			return this.leader;
		}
	}

	public Vector3 Position { get; private set; }

	public Quaternion Rotation { get; private set; }

	public SquadronMetaFormationPatternDefinition CurrentMetaFormationPatternDefinition
	{
		get
		{
			return this.currentMetaFormationPatternDefinition;
		}
		private set
		{
			// Assigning the same pattern again raises no event and causes no refresh.
			if (this.currentMetaFormationPatternDefinition == value)
			{
				return;
			}
			this.currentMetaFormationPatternDefinition = value;
			this.OnMetaFormationPatternDefinitionChanged(this.currentMetaFormationDefinition, this.currentMetaFormationPatternDefinition);
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// A squadron already present, compared by reference, yields null. A null result from the
	/// current pattern also leaves the squadron out.
	/// </summary>
	public SquadronFormationArrangementDefinition AddFollower(ISquadron squadron, SquadronMetaFormationRole role)
	{
		if (this.IsSquadronRegistered(squadron))
		{
			return null;
		}
		SquadronFormationArrangementDefinition squadronFormationArrangementDefinition = this.ComputeNewFormationForSquadron(squadron, role, this.usedSubFormations);
		if (squadronFormationArrangementDefinition != null)
		{
			// The count rises before the pattern is re-checked, so the new head count decides the
			// pattern.
			this.OnFollowersCountChangeForRole(role, 1);
			squadron.MetaFormationToFollow = this;
			// If the pattern changed, the refresh rebuilt usedSubFormations for the existing
			// followers only. The new squadron's pick is computed again against them. If the
			// lookup left no pattern, the first pick is kept.
			if (this.UpdateCurrentPattern() && this.currentMetaFormationPatternDefinition != null)
			{
				squadronFormationArrangementDefinition = this.ComputeNewFormationForSquadron(squadron, role, this.usedSubFormations);
			}
			this.usedSubFormations.Add(squadronFormationArrangementDefinition);
			this.followers.Add(new SquadronMetaFormation.Follower(squadron, role, squadronFormationArrangementDefinition));
		}
		return squadronFormationArrangementDefinition;
	}

	public SquadronMetaFormationRole RemoveFollower(ISquadron squadron)
	{
		for (int i = 0; i < this.followers.Count; i++)
		{
			SquadronMetaFormation.Follower follower = this.followers[i];
			// Matched by GUID. Returns the removed role, or Undefined when the squadron is not a
			// follower.
			if (follower.Squadron.EncounterEntityGUID == squadron.EncounterEntityGUID)
			{
				this.RemoveFollower(follower);
				return follower.Role;
			}
		}
		return SquadronMetaFormationRole.Undefined;
	}

	public void RemoveFollower(SquadronMetaFormation.Follower follower)
	{
		// Only an actual removal frees the sub-formation, lowers the count, unlinks the squadron
		// and may fire LastFollowerUnregistered.
		if (this.followers.Remove(follower))
		{
			this.usedSubFormations.Remove(follower.SubFormation);
			this.OnFollowersCountChangeForRole(follower.Role, -1);
			follower.Squadron.MetaFormationToFollow = null;
			this.UpdateCurrentPattern();
			if (this.followers.Count == 0)
			{
				this.OnLastFollowerUnregistered();
			}
		}
	}

	/// <summary>
	/// Role counts and usedSubFormations stay as they are. The released flag turns Update into a
	/// no-op, but Add and Remove remain callable.
	/// </summary>
	public void Release()
	{
		for (int i = 0; i < this.followers.Count; i++)
		{
			this.followers[i].Squadron.MetaFormationToFollow = null;
		}
		this.followers.Clear();
		this.leader.OwnedMetaFormation = null;
		this.hasBeenReleased = true;
	}

	public void Update()
	{
		if (this.hasBeenReleased)
		{
			return;
		}
		this.Position = this.leader.Position;
		this.Rotation = this.leader.Rotation;
		this.UpdateCurrentPattern();
	}

	/// <summary>
	/// Returns false when there is no definition or the current pattern still passes. Otherwise it
	/// looks up the first valid pattern and returns true, even if that lookup finds nothing.
	/// </summary>
	public bool UpdateCurrentPattern()
	{
		if (this.currentMetaFormationDefinition == null)
		{
			return false;
		}
		// Example: the current pattern has two sub-formations for a role that now has three
		// followers. IsValid fails, so a new pattern is searched.
		if (this.CurrentMetaFormationPatternDefinition != null && this.CurrentMetaFormationPatternDefinition.IsValid(this.patternPrerequisiteContext, this.roleFollowersCount))
		{
			return false;
		}
		this.CurrentMetaFormationPatternDefinition = this.currentMetaFormationDefinition.GetFirstValidPattern(this.patternPrerequisiteContext, this.roleFollowersCount);
		if (this.CurrentMetaFormationPatternDefinition == null)
		{
			Data.LogError("No valid pattern has been found in the meta formation {0}. The patterns prerequisites may be too restrictive.", new object[]
			{
				this.currentMetaFormationDefinition.Name
			});
		}
		return true;
	}

	private bool IsSquadronRegistered(ISquadron squadron)
	{
		for (int i = 0; i < this.followers.Count; i++)
		{
			// Reference comparison, unlike the GUID match used for removal.
			if (this.followers[i].Squadron == squadron)
			{
				return true;
			}
		}
		return false;
	}

	private void OnFollowersCountChangeForRole(SquadronMetaFormationRole role, int countDelta)
	{
		int roleFollowersCountIndex = this.GetRoleFollowersCountIndex(role);
		// A role missing from the table returns -1 and is ignored.
		if (roleFollowersCountIndex >= 0)
		{
			int newFollowersCount = this.roleFollowersCount[roleFollowersCountIndex].FollowersCount + countDelta;
			this.roleFollowersCount[roleFollowersCountIndex] = new SquadronMetaFormation.RoleFollowersCount(this.roleFollowersCount[roleFollowersCountIndex].Role, this.roleFollowersCount[roleFollowersCountIndex].RoleName, newFollowersCount);
			// The sum is written to the context under the role's name, so the next pattern check
			// sees the new count.
			this.patternPrerequisiteContext.Register(this.roleFollowersCount[roleFollowersCountIndex].RoleName, newFollowersCount);
		}
	}

	private void OnLastFollowerUnregistered()
	{
		if (this.LastFollowerUnregistered != null)
		{
			this.LastFollowerUnregistered(this, null);
		}
	}

	private int GetRoleFollowersCountIndex(SquadronMetaFormationRole role)
	{
		for (int i = 0; i < this.roleFollowersCount.Length; i++)
		{
			if (this.roleFollowersCount[i].Role == role)
			{
				return i;
			}
		}
		return -1;
	}

	private void BuildRoleFollowersCount()
	{
		this.roleFollowersCount = new SquadronMetaFormation.RoleFollowersCount[SquadronMetaFormation.roles.Length];
		for (int i = 0; i < SquadronMetaFormation.roles.Length; i++)
		{
			this.roleFollowersCount[i] = new SquadronMetaFormation.RoleFollowersCount(SquadronMetaFormation.roles[i], SquadronMetaFormation.roleNames[i]);
		}
	}

	private void OnMetaFormationPatternDefinitionChanged(SquadronMetaFormationDefinition metaFormationdefinition, SquadronMetaFormationPatternDefinition newMetaFormationPatternDefinition)
	{
		if (this.MetaFormationPatternDefinitionChanged != null)
		{
			// The event is raised before the followers' sub-formations are recomputed, so
			// listeners see the old assignments.
			this.MetaFormationPatternDefinitionChanged(this, new SquadronMetaFormationPatternDefinitionChangedEventArgs(metaFormationdefinition, newMetaFormationPatternDefinition));
		}
		this.RefreshSquadronsFormations();
	}

	private void RefreshSquadronsFormations()
	{
		// Sub-formations are handed out again in follower order, so earlier followers get first
		// pick. Follower is a struct, so the copy is written back into the list.
		this.usedSubFormations.Clear();
		for (int i = 0; i < this.followers.Count; i++)
		{
			SquadronMetaFormation.Follower follower = this.followers[i];
			follower.SubFormation = this.ComputeNewFormationForSquadron(follower.Squadron, follower.Role, this.usedSubFormations);
			if (follower.SubFormation != null)
			{
				this.usedSubFormations.Add(follower.SubFormation);
			}
			this.followers[i] = follower;
		}
	}

	/// <summary>
	/// Returns null without a pattern, or when the pattern has nothing for the role; the second
	/// case is also logged.
	/// </summary>
	private SquadronFormationArrangementDefinition ComputeNewFormationForSquadron(ISquadron squadron, SquadronMetaFormationRole role, List<SquadronFormationArrangementDefinition> forbiddenSubFormations)
	{
		if (this.currentMetaFormationPatternDefinition == null)
		{
			return null;
		}
		SquadronFormationArrangementDefinition subFormationForSquadron = this.currentMetaFormationPatternDefinition.GetSubFormationForSquadron(squadron, role, forbiddenSubFormations);
		if (subFormationForSquadron == null)
		{
			Data.LogError("No sub formation has been found for the role {0} in the meta formation {1}. This should not happen.", new object[]
			{
				role,
				this.currentMetaFormationDefinition.Name
			});
			return null;
		}
		return subFormationForSquadron;
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		// The disposed flag is set only on the disposing path. Event subscribers and the leader's
		// back-link are not touched.
		if (disposing)
		{
			this.currentMetaFormationDefinition = null;
			this.currentMetaFormationPatternDefinition = null;
			this.leader = null;
			this.followers.Clear();
			this.usedSubFormations.Clear();
			this.roleFollowersCount = null;
			this.disposed = true;
		}
	}
}
