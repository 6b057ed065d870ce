/*
 * A meta formation definition loaded from a data table. It carries prerequisites and a list of
 * sub-formation patterns. After deserialization each pattern builds its role lookup.
 * SquadronMetaFormation asks it for the first pattern valid for the current context and role
 * counts.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml.Serialization;




public class SquadronMetaFormationDefinition : DatatableElement, IPrerequisiteProvider
{


	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlElement(Type = typeof(SquadronMetaFormationPatternDefinition), ElementName = "SubFormationPattern")]
	public SquadronMetaFormationPatternDefinition[] SubFormationPatterns { get; set; }

	/// <summary>
	/// Patterns are tried in array order, with both prerequisites and role capacity checked.
	/// Returns null when none fits.
	/// </summary>
	public SquadronMetaFormationPatternDefinition GetFirstValidPattern(PrerequisiteContext prerequisiteContext, SquadronMetaFormation.RoleFollowersCount[] roleFollowersCount)
	{
		for (int i = 0; i < this.SubFormationPatterns.Length; i++)
		{
			if (this.SubFormationPatterns[i].IsValid(prerequisiteContext, roleFollowersCount))
			{
				return this.SubFormationPatterns[i];
			}
		}
		return null;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Without patterns an error is logged, and none of the pattern lookups are built.
		if (this.SubFormationPatterns == null || this.SubFormationPatterns.Length == 0)
		{
			Data.LogError("The squadron meta formation {0} must define at least one pattern", new object[]
			{
				base.Name
			});
		}
		else
		{
			for (int i = 0; i < this.SubFormationPatterns.Length; i++)
			{
				// Each pattern groups its sub-formations by role here; its IsValid and
				// GetSubFormationForSquadron depend on that grouping.
				this.SubFormationPatterns[i].PostDeserialization();
			}
		}
	}

	/// <summary>
	/// A null context is valid only without prerequisites. Otherwise every prerequisite must pass.
	/// </summary>
	public bool IsValid(PrerequisiteContext prerequisiteContext)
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
		return true;
	}
}
