/*
 * One pattern of a meta formation: prerequisites plus sub-formations, each tagged with a role.
 * After deserialization the sub-formations are grouped by role. That grouping decides whether the
 * pattern can hold the current followers, and which free sub-formation a joining squadron
 * receives.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;




public class SquadronMetaFormationPatternDefinition : IPrerequisiteProvider
{

	/// <summary>
	/// Keyed by the role cast to int. Each list keeps the XML order of that role's sub-formations.
	/// </summary>
	private Dictionary<int, List<SquadronFormationArrangementDefinition>> subFormationsByRole;




	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlElement(Type = typeof(SquadronFormationArrangementDefinition), ElementName = "SubFormation")]
	public SquadronFormationArrangementDefinition[] SubFormations { get; set; }

	public bool IsValid(PrerequisiteContext prerequisiteContext, SquadronMetaFormation.RoleFollowersCount[] roleFollowersCount)
	{
		bool hasPrerequisites = this.Prerequisites != null && this.Prerequisites.Length != 0;
		if (prerequisiteContext == null)
		{
			return !hasPrerequisites;
		}
		if (hasPrerequisites)
		{
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				if (!this.Prerequisites[i].Check(prerequisiteContext))
				{
					return false;
				}
			}
		}
		// Capacity check. Example: a role with 2 sub-formations and 3 followers fails. A role with
		// no sub-formation fails only if it has followers.
		if (roleFollowersCount != null)
		{
			for (int j = 0; j < roleFollowersCount.Length; j++)
			{
				int role = (int)roleFollowersCount[j].Role;
				if (!this.subFormationsByRole.ContainsKey(role))
				{
					if (roleFollowersCount[j].FollowersCount > 0)
					{
						return false;
					}
				}
				else if (this.subFormationsByRole[role].Count < roleFollowersCount[j].FollowersCount)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Returns the first sub-formation of the role that is not in forbiddenSubFormations. When all
	/// are taken, the first one is reused with a warning. A role with no entry in the dictionary
	/// makes the indexer throw KeyNotFoundException.
	/// </summary>
	public SquadronFormationArrangementDefinition GetSubFormationForSquadron(ISquadron squadron, SquadronMetaFormationRole role, List<SquadronFormationArrangementDefinition> forbiddenSubFormations)
	{
		int key = (int)role;
		List<SquadronFormationArrangementDefinition> list = this.subFormationsByRole[key];
		for (int i = 0; i < list.Count; i++)
		{
			if (!forbiddenSubFormations.Contains(list[i]))
			{
				return list[i];
			}
		}
		if (list.Count != 0)
		{
			Data.LogWarning("Not enough sub formations for the role {0}. The first one has been selected again.", new object[]
			{
				role
			});
			return list[0];
		}
		return null;
	}

	public void PostDeserialization()
	{
		// With no sub-formations, the role lookup is left unbuilt.
		if (this.SubFormations == null || this.SubFormations.Length == 0)
		{
			Data.LogError("Meta formation patterns must provide at least one sub formation.", new object[0]);
			return;
		}
		this.subFormationsByRole = new Dictionary<int, List<SquadronFormationArrangementDefinition>>();
		for (int i = 0; i < this.SubFormations.Length; i++)
		{
			int roleKey = (int)this.SubFormations[i].Role;
			if (!this.subFormationsByRole.ContainsKey(roleKey))
			{
				this.subFormationsByRole.Add(roleKey, new List<SquadronFormationArrangementDefinition>());
			}
			this.subFormationsByRole[roleKey].Add(this.SubFormations[i]);
		}
	}
}
