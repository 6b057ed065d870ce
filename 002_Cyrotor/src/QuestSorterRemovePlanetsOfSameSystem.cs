/*
 * Keeps one planet per star system: the earliest one in input order.
 */
using System.Collections.Generic;

public class QuestSorterRemovePlanetsOfSameSystem
{
	public QuestSorterRemovePlanetsOfSameSystem()
	{
	}

	public IEnumerable<Planet> Sort(IEnumerable<Planet> planets)
	{
		List<Planet> list = new List<Planet>(planets);
		// Walks backward, so RemoveAt(i) never shifts indices still to be checked. A planet is
		// dropped when any earlier planet shares its StarSystemNode.
		for (int i = list.Count - 1; i > 0; i--)
		{
			StarSystemNode starSystemNode = list[i].StarSystemNode;
			for (int j = 0; j < i; j++)
			{
				if (list[j].StarSystemNode == starSystemNode)
				{
					list.RemoveAt(i);
					break;
				}
			}
		}
		return list;
	}
}
