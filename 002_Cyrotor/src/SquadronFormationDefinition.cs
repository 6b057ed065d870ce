/*
 * Holds the alternative patterns of a squadron formation, loaded from XML. A caller picks the
 * first pattern whose prerequisites pass, or one by position. After loading, each pattern learns
 * its own array position.
 */
using System;
using System.Xml.Serialization;
using Cyrotor.Xml.Serialization;


public class SquadronFormationDefinition : DatatableElement
{
	[XmlElement(Type = typeof(SquadronFormationPatternDefinition), ElementName = "Pattern")]
	public SquadronFormationPatternDefinition[] Patterns { get; set; }

	/// <summary>
	/// Patterns are tried in array order, so earlier patterns take precedence; returns null when
	/// none passes.
	/// </summary>
	public SquadronFormationPatternDefinition GetFirstValidPattern(Cyrotor.Unity.Framework.PrerequisiteContext prerequisiteContext)
	{
		for (int i = 0; i < this.Patterns.Length; i++)
		{
			if (this.Patterns[i].IsValid(prerequisiteContext))
			{
				return this.Patterns[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Any index below 0 or past the end yields null instead of throwing.
	/// </summary>
	public SquadronFormationPatternDefinition GetPatternByIndex(int patternIndex)
	{
		if (patternIndex >= 0 && patternIndex < this.Patterns.Length)
		{
			return this.Patterns[patternIndex];
		}
		return null;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		// A formation with no patterns is logged as an error; its patterns then receive no index.
		if (this.Patterns == null || this.Patterns.Length == 0)
		{
			Data.LogError("The squadron formation {0} must define at least one pattern", new object[]
			{
				base.Name
			});
		}
		else
		{
			for (int i = 0; i < this.Patterns.Length; i++)
			{
				// Each pattern stores its array position, so Index matches the value
				// GetPatternByIndex expects.
				this.Patterns[i].PostDeserialization(i);
			}
		}
	}
}
