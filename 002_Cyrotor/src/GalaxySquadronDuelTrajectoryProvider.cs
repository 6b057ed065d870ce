/*
 * Holds serialized duel choreographies, each a set of group trajectory holders that place squadron
 * trajectories relative to this component's transform. Awake gives every group that transform, so
 * moving or turning the provider with SetPosition or LookDirection moves all of them. A match asks
 * GetTrajectoryHolder for a group's holder, getting a random choreography on the first call and
 * passing it back for the other groups. Marking the provider unused drops the followers of every
 * trajectory.
 */
using AI;
using Cyrotor.Xml;
using System;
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

public class GalaxySquadronDuelTrajectoryProvider : MonoBehaviour
{
	[Serializable]
	public class DuelChoreography
	{
		[SerializeField]
		private GalaxySquadronDuelTrajectoryProvider.GroupTrajectories[] groups;
		public GalaxySquadronDuelTrajectoryProvider.GroupTrajectories[] Groups
		{
			get
			{
				return this.groups;
			}
		}
		public GalaxySquadronDuelTrajectoryProvider.GroupTrajectories GetGroupByIndex(int index)
		{
			// An out-of-range index returns null instead of throwing.
			if (0 <= index && index < this.groups.Length)
			{
				return this.groups[index];
			}
			return null;
		}
		public void ClearGroups()
		{
			for (int i = 0; i < this.groups.Length; i++)
			{
				this.groups[i].ClearTrajectories();
			}
		}
	}
	[Serializable]
	public class GroupTrajectories : IGalaxySquadronTrajectoryHolder
	{
		[SerializeField]
		private GalaxySquadronMatchTrajectory[] trajectories;
		private Transform transform;
		public GalaxySquadronMatchTrajectory[] Trajectories
		{
			get
			{
				return this.trajectories;
			}
		}
		public Vector3 Position
		{
			// Position and rotation read the transform given by InitTransform, so they work only
			// after Awake has run.
			get
			{
				return this.transform.position;
			}
		}
		public Quaternion Rotation
		{
			get
			{
				return this.transform.rotation;
			}
		}
		public void InitTransform(Transform transform)
		{
			this.transform = transform;
		}
		public void ClearTrajectories()
		{
			for (int i = 0; i < this.trajectories.Length; i++)
			{
				this.trajectories[i].ClearFollowers();
			}
		}
		/// <summary>
		/// The time is not used: the pose is the holder's current one, with the offset turned by
		/// its rotation, e.g. offset (0,0,5) under a 90 degree turn about Y adds (5,0,0).
		/// </summary>
		public void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation)
		{
			rotation = this.Rotation;
			position = this.Position + this.Rotation * offset;
		}
	}
	[SerializeField]
	private GalaxySquadronDuelTrajectoryProvider.DuelChoreography[] choreographies;
	public bool IsUsedByMatch
	{
		get;
		private set;
	}
	public void SetIsUsedByMatch(bool isUsedByMatch)
	{
		this.IsUsedByMatch = isUsedByMatch;
		// Releasing the provider clears the followers of every trajectory, so a later match starts
		// with none.
		if (!this.IsUsedByMatch)
		{
			this.ClearChoreographies();
		}
	}
	public void SetPosition(Vector3 position)
	{
		this.transform.position = position;
	}
	public void LookDirection(Vector3 direction)
	{
		this.transform.rotation = Quaternion.LookRotation(direction);
	}
	/// <summary>
	/// The ref parameter keeps the chosen choreography: when it is null a random one is picked and
	/// written back, and later calls with it return other groups of that same choreography.
	/// </summary>
	public IGalaxySquadronTrajectoryHolder GetTrajectoryHolder(int groupIndex, ref GalaxySquadronDuelTrajectoryProvider.DuelChoreography preferredChoreography)
	{
		if (preferredChoreography == null)
		{
			preferredChoreography = this.GetBestChoreography();
		}
		if (preferredChoreography != null)
		{
			return preferredChoreography.GetGroupByIndex(groupIndex);
		}
		return null;
	}
	private void ClearChoreographies()
	{
		for (int i = 0; i < this.choreographies.Length; i++)
		{
			this.choreographies[i].ClearGroups();
		}
	}
	private GalaxySquadronDuelTrajectoryProvider.DuelChoreography GetBestChoreography()
	{
		// Chosen uniformly at random; the integer overload of Random.Range excludes its upper
		// bound.
		int choreographyIndex = UnityEngine.Random.Range(0, this.choreographies.Length);
		return this.choreographies[choreographyIndex];
	}
	private void Awake()
	{
		for (int i = 0; i < this.choreographies.Length; i++)
		{
			GalaxySquadronDuelTrajectoryProvider.DuelChoreography duelChoreography = this.choreographies[i];
			for (int j = 0; j < duelChoreography.Groups.Length; j++)
			{
				duelChoreography.Groups[j].InitTransform(this.transform);
			}
		}
	}
}
