/*
 * Returns star systems as a new list ordered by QuestNodeRank, ascending or descending according
 * to SortBy, leaving the input sequence untouched.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class QuestSorterSystemByQuestNodeRank
{
	public enum SortingType
	{
		Ascending,
		Descending
	}

	[XmlAttribute("SortBy")]
	public SortingType SortBy { get; set; }

	public QuestSorterSystemByQuestNodeRank()
	{
		SortBy = SortingType.Ascending;
	}

	public IEnumerable<StarSystemNode> Sort(IEnumerable<StarSystemNode> systems)
	{
		List<StarSystemNode> list = new List<StarSystemNode>(systems);
		if (SortBy == SortingType.Ascending)
		{
			list.Sort(CompareNodesByRank_Ascending);
		}
		else
		{
			// Descending swaps the comparison operands instead of reversing an ascending result.
			list.Sort(CompareNodesByRank_Descending);
		}
		return list;
	}

	private static int CompareNodesByRank_Ascending(StarSystemNode node1, StarSystemNode node2)
	{
		return Math.Sign(node1.QuestNodeRank - node2.QuestNodeRank);
	}

	private static int CompareNodesByRank_Descending(StarSystemNode node1, StarSystemNode node2)
	{
		return Math.Sign(node2.QuestNodeRank - node1.QuestNodeRank);
	}
}
