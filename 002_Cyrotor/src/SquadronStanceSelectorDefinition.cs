/*
 * Lists the stances a squadron can choose from as named XML references. They are resolved to
 * stance definitions on first use, and lookups return the first stance overall or the first one of
 * a given type.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;

public class SquadronStanceSelectorDefinition : DatatableElement
{
	private SquadronStanceDefinition[] stanceDefinitions;

	[XmlElement(Type = typeof(XmlNamedReference), ElementName = "StanceReference")]
	public XmlNamedReference[] StanceReferences { get; set; }

	[XmlIgnore]
	public SquadronStanceDefinition[] StanceDefinitions
	{
		get
		{
			// Resolved once and then cached; if resolution leaves the array null, it is tried
			// again on the next access.
			if (this.stanceDefinitions == null)
			{
				XmlNamedReference.GetInstancesFromXmlReferences<SquadronStanceDefinition>(this.StanceReferences, ref this.stanceDefinitions);
			}
			return this.stanceDefinitions;
		}
	}

	public SquadronStanceDefinition GetFirstStance()
	{
		SquadronStanceDefinition[] stanceDefinitions = this.StanceDefinitions;
		if (stanceDefinitions != null && stanceDefinitions.Length > 0)
		{
			return stanceDefinitions[0];
		}
		return null;
	}

	/// <summary>
	/// Linear scan in reference order; returns the first stance of the type, or null when none
	/// matches or nothing resolved.
	/// </summary>
	public SquadronStanceDefinition GetFirstStanceFromType(SquadronStanceDefinition.StanceType stanceType)
	{
		SquadronStanceDefinition[] stanceDefinitions = this.StanceDefinitions;
		if (stanceDefinitions != null)
		{
			for (int i = 0; i < stanceDefinitions.Length; i++)
			{
				if (stanceDefinitions[i].Type == stanceType)
				{
					return stanceDefinitions[i];
				}
			}
		}
		return null;
	}
}
