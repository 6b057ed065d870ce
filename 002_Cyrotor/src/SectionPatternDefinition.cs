/*
 * Base section pattern with only a core section, which covers the whole circle. Every lookup
 * returns the core section or null. Subclasses add surrounding sections by overriding each virtual
 * member. PostDeserialization must run after loading: it marks the core section, gives it index 0
 * and range -180..180, and lets its slots number themselves.
 */
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cyrotor;

public class SectionPatternDefinition
{
	[XmlElement(Type = typeof(SectionDefinition), ElementName = "CoreSection")]
	public SectionDefinition CoreSection { get; set; }

	public virtual SectionDefinition GetSectionFromAngle(float angle)
	{
		return this.CoreSection;
	}

	public virtual int GetSectionsCount()
	{
		return 1;
	}

	public virtual System.Collections.Generic.IEnumerable<SectionDefinition> GetSections()
	{
		yield return this.CoreSection;
		yield break;
	}

	public virtual SectionDefinition GetSectionByIndex(int sectionDefinitionIndex)
	{
		if (this.CoreSection.Index == sectionDefinitionIndex)
		{
			return this.CoreSection;
		}
		// Null means that no section has that index.
		return null;
	}

	public virtual SectionDefinition GetSectionByName(StaticString sectionName)
	{
		if (this.CoreSection.Name == sectionName)
		{
			return this.CoreSection;
		}
		return null;
	}

	public virtual bool IsPatternValid()
	{
		return this.CoreSection != null;
	}

	public virtual void PostDeserialization()
	{
		// Assumes CoreSection was loaded; IsPatternValid reports whether it was.
		this.CoreSection.IsCoreSection = true;
		this.CoreSection.Index = 0;
		this.CoreSection.AngleMin = -180f;
		this.CoreSection.AngleMax = 180f;
		this.CoreSection.PostDeserialization();
	}
}
