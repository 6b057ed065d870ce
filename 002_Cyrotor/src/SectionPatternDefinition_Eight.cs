/*
 * Section pattern made of a core section plus the eight sections that IsPatternValid requires,
 * each covering a 45-degree sector. PostDeserialization numbers the sections after the core and
 * gives them consecutive angle ranges, starting with the sector centred on 0 degrees.
 * GetSectionFromAngle returns the first section whose range holds the angle and falls back to the
 * core section. Index and name lookups try the core section first, then the array.
 */
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cyrotor;

public class SectionPatternDefinition_Eight : SectionPatternDefinition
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
		// Counts the core plus a fixed 8, whatever Sections.Length is.
		return base.GetSectionsCount() + 8;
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
		return base.IsPatternValid() && this.Sections != null && this.Sections.Length == 8;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// Indices continue after the core's 0, so eight sections get 1 through 8.
		int nextIndex = this.CoreSection.Index + 1;
		float sectorSpan = 360f / this.Sections.Length;
		// The first section wraps across 0. With a 45-degree span it gets 337.5..22.5, and each
		// next section starts where the previous one ended: 22.5..67.5, and so on up to
		// 292.5..337.5.
		float angleMin = 360f - sectorSpan / 2f;
		float angleMax = sectorSpan / 2f;
		for (int i = 0; i < this.Sections.Length; i++)
		{
			this.Sections[i].Index = nextIndex++;
			this.Sections[i].AngleMin = angleMin;
			this.Sections[i].AngleMax = angleMax;
			this.Sections[i].PostDeserialization();
			angleMin = angleMax;
			angleMax += sectorSpan;
		}
	}
}
