/*
 * Section pattern made of a core section plus the four sections that IsPatternValid requires, each
 * covering a 90-degree sector. PostDeserialization numbers the sections after the core and gives
 * them consecutive angle ranges, starting with the sector centred on 0 degrees.
 * GetSectionFromAngle returns the first section whose range holds the angle and falls back to the
 * core section. Index and name lookups try the core section first, then the array.
 */
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cyrotor;

public class SectionPatternDefinition_Four : SectionPatternDefinition
{
	[XmlElement(Type = typeof(SectionDefinition), ElementName = "Section")]
	public SectionDefinition[] Sections { get; set; }

	public override SectionDefinition GetSectionFromAngle(float angle)
	{
		for (int i = 0; i < this.Sections.Length; i++)
		{
			if (this.Sections[i].IsAngleValid(angle))
			{
				return this.Sections[i];
			}
		}
		// Reached when no range matches, for example with a NaN angle.
		return this.CoreSection;
	}

	public override int GetSectionsCount()
	{
		// Counts the core plus a fixed 4, whatever Sections.Length is.
		return base.GetSectionsCount() + 4;
	}

	public override System.Collections.Generic.IEnumerable<SectionDefinition> GetSections()
	{
		yield return base.CoreSection;
		int i = 0;
		while (i < this.Sections.Length)
		{
			yield return this.Sections[i];
			i++;
		}
		yield break;
	}

	public override SectionDefinition GetSectionByIndex(int sectionDefinitionIndex)
	{
		SectionDefinition sectionDefinition = base.GetSectionByIndex(sectionDefinitionIndex);
		if (sectionDefinition == null)
		{
			for (int i = 0; i < this.Sections.Length; i++)
			{
				if (this.Sections[i].Index == sectionDefinitionIndex)
				{
					sectionDefinition = this.Sections[i];
					break;
				}
			}
		}
		return sectionDefinition;
	}

	public override SectionDefinition GetSectionByName(StaticString sectionName)
	{
		SectionDefinition sectionDefinition = base.GetSectionByName(sectionName);
		if (sectionDefinition == null)
		{
			for (int i = 0; i < this.Sections.Length; i++)
			{
				if (this.Sections[i].Name == sectionName)
				{
					sectionDefinition = this.Sections[i];
					break;
				}
			}
		}
		return sectionDefinition;
	}

	public override bool IsPatternValid()
	{
		return base.IsPatternValid() && this.Sections != null && this.Sections.Length == 4;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Indices continue after the core's 0, so four sections get 1 through 4.
		int sectionIndex = this.CoreSection.Index + 1;
		float sectorSpan = 360f / this.Sections.Length;
		// The first section wraps across 0. With a 90-degree span it gets 315..45, and the others
		// follow as 45..135, 135..225 and 225..315.
		float angleMin = 360f - sectorSpan / 2f;
		float angleMax = sectorSpan / 2f;
		for (int i = 0; i < this.Sections.Length; i++)
		{
			this.Sections[i].Index = sectionIndex++;
			this.Sections[i].AngleMin = angleMin;
			this.Sections[i].AngleMax = angleMax;
			this.Sections[i].PostDeserialization();
			angleMin = angleMax;
			angleMax += sectorSpan;
		}
	}
}
