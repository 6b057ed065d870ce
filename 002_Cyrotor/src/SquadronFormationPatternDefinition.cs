/*
 * One pattern of a squadron formation: a set of slot offsets guarded by optional prerequisites.
 * The owning formation sets Index after deserialization and uses IsValid to choose among its
 * patterns.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;



public class SquadronFormationPatternDefinition : IPrerequisiteProvider
{




	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] Prerequisites { get; set; }

	[XmlElement(Type = typeof(SquadronFormationSlotDefinition), ElementName = "Slot")]
	public SquadronFormationSlotDefinition[] Slots { get; set; }

	[XmlIgnore]
	public int Index { get; private set; }

	public bool IsValid(PrerequisiteContext prerequisiteContext)
	{
		bool hasPrerequisites = this.Prerequisites != null && this.Prerequisites.Length != 0;
		// With no context, only a pattern without prerequisites counts as valid.
		if (prerequisiteContext == null)
		{
			return !hasPrerequisites;
		}
		if (hasPrerequisites)
		{
			// Stops at the first prerequisite that fails. If a check throws, the exception is
			// logged as a warning and the pattern is reported valid.
			try
			{
				for (int i = 0; i < this.Prerequisites.Length; i++)
				{
					if (!this.Prerequisites[i].Check(prerequisiteContext))
					{
						return false;
					}
				}
			}
			catch (Exception ex)
			{
				Encounter.LogWarning(ex.ToString(), new object[0]);
			}
		}
		return true;
	}

	/// <summary>
	/// Called by the owning formation with the pattern's position in its Patterns array.
	/// </summary>
	public void PostDeserialization(int patternIndex)
	{
		this.Index = patternIndex;
	}
}
