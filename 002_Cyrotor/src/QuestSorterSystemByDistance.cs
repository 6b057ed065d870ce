/*
 * Filters and orders candidate star systems by pathfinding distance from an origin node. Check
 * copies the candidates, drops the origin, explores outward from the origin's position, and keeps
 * only explored nodes whose position matches a candidate, pairing each system with its evaluated
 * node. The pairs are sorted nearest-first and trimmed at both ends by MinimumDistance and
 * MaximumDistance. Trimming stops once only MinimumCandidateCount systems remain. The surviving
 * range is returned nearest-first, or reversed for Farthest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class QuestSorterSystemByDistance
{
	public enum SortingType
	{
		Nearest,
		Farthest
	}

	public class NearestNodeComparer : IComparer<PathfindingEvaluatedNode>
	{
		public int Compare(PathfindingEvaluatedNode node1, PathfindingEvaluatedNode node2)
		{
			// Math.Sign reduces the difference to -1, 0 or 1 as IComparer expects; equal distances
			// compare as 0, and Array.Sort is unstable, so tied systems come out in no fixed
			// order.
			return Math.Sign(node1.Distance - node2.Distance);
		}
	}

	[XmlAttribute("OriginVarName")]
	public string OriginVarName { get; set; }

	[XmlAttribute("SortBy")]
	[DefaultValue(SortingType.Nearest)]
	public SortingType SortBy { get; set; }

	[XmlAttribute("MinimumDistance")]
	[DefaultValue(-1f)]
	public float MinimumDistance { get; set; }

	[XmlAttribute("MaximumDistance")]
	[DefaultValue(float.MaxValue)]
	public float MaximumDistance { get; set; }

	/// <summary>
	/// Floor on how many systems the distance trimming may leave; also used to size the exploration
	/// request below.
	/// </summary>
	[XmlAttribute("MinimumCandidateCount")]
	[DefaultValue(0)]
	public int MinimumCandidateCount { get; set; }

	/// <summary>
	/// Switches the move cost of empty space from 0 to 0.25 in the pathfinding data.
	/// </summary>
	[XmlAttribute("ConsiderFreeMovement")]
	[DefaultValue(false)]
	public bool ConsiderFreeMovement { get; set; }

	public QuestSorterSystemByDistance()
	{
		OriginVarName = string.Empty;
		SortBy = SortingType.Nearest;
		MinimumDistance = -1f;
		MaximumDistance = float.MaxValue;
		MinimumCandidateCount = 0;
	}

	public IEnumerable<StarSystemNode> Check(IEnumerable<StarSystemNode> systems, GameNode origin, IPositioningService positioningService)
	{
		// Works on a copy so the caller's sequence is untouched; the origin is removed so it can
		// never be its own candidate.
		List<StarSystemNode> candidateSystems = new List<StarSystemNode>(systems);
		if (candidateSystems.Contains(origin as StarSystemNode))
		{
			candidateSystems.Remove(origin as StarSystemNode);
		}
		IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
		Game.AssertNotNull(pathfindingService);
		float moveCostSystem = 1f;
		float moveCostStargate = 1f;
		float maxCost = float.MaxValue;
		float moveCostEmpty;
		if (ConsiderFreeMovement)
		{
			moveCostEmpty = 0.25f;
		}
		else
		{
			moveCostEmpty = 0f;
		}
		PathfindingData pathfindingData = new PathfindingData(10f, 10f, moveCostSystem, moveCostEmpty, moveCostStargate, maxCost, -1, NodePosition.Invalid, NodePosition.Invalid);
		PathfindingEvaluatedNode[] exploredNodes = pathfindingService.Explore(pathfindingData, origin.NodePosition, float.PositiveInfinity, MinimumCandidateCount + 1, new PathfindingRequestSettings(PathfindingFlags.IgnoreAll));
		List<PathfindingEvaluatedNode> evaluatedNodes = new List<PathfindingEvaluatedNode>();
		List<StarSystemNode> foundSystems = new List<StarSystemNode>();
		for (int i = 0; i < exploredNodes.Length; i++)
		{
			// Explored nodes with no matching candidate are dropped; evaluatedNodes and
			// foundSystems are filled together so equal indexes stay paired.
			StarSystemNode starSystemNode = candidateSystems.Find((StarSystemNode system) => exploredNodes[i].Position == system.NodePosition);
			PathfindingEvaluatedNode item = exploredNodes[i];
			if (starSystemNode != null)
			{
				evaluatedNodes.Add(item);
				foundSystems.Add(starSystemNode);
			}
		}
		StarSystemNode[] sortedSystems = foundSystems.ToArray();
		PathfindingEvaluatedNode[] sortedEvaluatedNodes = evaluatedNodes.ToArray();
		// The two-array overload sorts systems by their evaluated nodes, keeping each pair
		// aligned.
		Array.Sort(sortedEvaluatedNodes, sortedSystems, new NearestNodeComparer());
		int firstKept = 0;
		// Skips systems closer than MinimumDistance but stops when only MinimumCandidateCount
		// would remain: distances 1,2,3,4,5 with minimum 3 and count 4 stop at index 1, keeping
		// distance 2.
		for (; firstKept < sortedSystems.Length && !(sortedEvaluatedNodes[firstKept].Distance >= MinimumDistance) && sortedSystems.Length - firstKept > MinimumCandidateCount; firstKept++)
		{
		}
		int lastKept = sortedSystems.Length - 1;
		// Drops systems at or beyond MaximumDistance from the far end, under the same count floor;
		// with nothing found, keptCount is 0.
		while (lastKept >= firstKept && !(sortedEvaluatedNodes[lastKept].Distance < MaximumDistance) && lastKept + 1 - firstKept > MinimumCandidateCount)
		{
			lastKept--;
		}
		int keptCount = lastKept + 1 - firstKept;
		StarSystemNode[] result = new StarSystemNode[keptCount];
		if (keptCount > 0)
		{
			if (SortBy == SortingType.Nearest)
			{
				Array.Copy(sortedSystems, firstKept, result, 0, keptCount);
			}
			else
			{
				// Walks backward from lastKept so the farthest kept system comes first.
				for (int j = 0; j < keptCount; j++)
				{
					result[j] = sortedSystems[lastKept - j];
				}
			}
		}
		return result;
	}
}
