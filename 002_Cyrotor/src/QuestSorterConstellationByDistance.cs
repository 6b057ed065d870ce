/*
 * Returns a copy of the constellations sorted by squared distance from origin, nearest or farthest
 * first as SortBy selects, with origin itself removed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class QuestSorterConstellationByDistance
{
	public enum SortingType
	{
		Nearest,
		Farthest
	}

	[XmlAttribute("OriginVarName")]
	public string OriginVarName
	{
		get;
		set;
	}

	[XmlAttribute("SortBy")]
	public SortingType SortBy
	{
		get;
		set;
	}

	public QuestSorterConstellationByDistance()
	{
		this.OriginVarName = string.Empty;
		this.SortBy = SortingType.Nearest;
	}

	public IEnumerable<Constellation> Check(IEnumerable<Constellation> constellations, Constellation origin)
	{
		List<Constellation> sortedConstellations = new List<Constellation>(constellations);
		if (this.SortBy == SortingType.Farthest)
		{
			// Squared magnitude gives the same order as true distance without a square root.
			// Multiplying the comparison by -1 puts the farthest first.
			sortedConstellations.Sort((Constellation left, Constellation right) => -1 * (origin.GalaxyPosition - left.GalaxyPosition).SquareMagnitude.CompareTo((origin.GalaxyPosition - right.GalaxyPosition).SquareMagnitude));
		}
		else
		{
			sortedConstellations.Sort((Constellation left, Constellation right) => (origin.GalaxyPosition - left.GalaxyPosition).SquareMagnitude.CompareTo((origin.GalaxyPosition - right.GalaxyPosition).SquareMagnitude));
		}
		// Removes only the first element equal to origin. The input sequence is not changed,
		// because sorting and removal act on the copy.
		sortedConstellations.Remove(origin);
		return sortedConstellations;
	}
}
