/*
 * Assigns each empire a home star system on the generated map and tags the chosen nodes.
 * CoreExecution shuffles the empires once, builds a node graph of connected nodes with wormhole
 * connections removed, then places empires in order: those carrying the manual home-system trait
 * (each with a backup node), then the remaining majors at their best-scoring node, then minors in
 * three widening passes. EvaluateNodeForMajor scores nodes against the majors already in
 * spawnedEmpires, so each placement changes later scores. Both spawn helpers and the scoring
 * method run the shared Proximity object, whose distance table is overwritten by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Framework;

using Generator.Items;
using Generator.Tasks;

using Graphs;
using Graphs.Algorithms;

namespace Generator.Tasks
{
	public class DistributeHomeSystems_Standard : Task
	{
		/// <summary>
		/// Every empire placed so far, in placement order; EvaluateNodeForMajor reads the majors in
		/// it, so scores depend on what was placed before.
		/// </summary>
		protected List<EmpireItem> spawnedEmpires;
		protected NodeGraph<Node> nodeGraph;
		/// <summary>
		/// Shared distance calculator over nodeGraph; each Reset/Execute replaces DistanceTable, so
		/// a table must be read before the next scoring call.
		/// </summary>
		protected Proximity proxer;
		protected List<EmpireItem> Majors;
		/// <summary>
		/// Shuffled minor empires still waiting for a node; entries are removed as minors are
		/// placed.
		/// </summary>
		protected List<EmpireItem> Minors;

		protected override void CoreExecution()
		{
			DebugTrace.Log("DISTRIBUTING HOME SYSTEMS : STANDARD");
			// init

			List<EmpireItem> allEmpires = new List<EmpireItem>(Context.GetItems<EmpireItem>(true));
			spawnedEmpires = new List<EmpireItem>();

			// major / minors distinction

			Dictionary<EmpireItem, double> shuffleValues = new Dictionary<EmpireItem, double>();
			// One random key per empire, so every list sorted by it below shares the same random
			// order.
			allEmpires.ForEach(e => shuffleValues.Add(e, Context.Random.NextDouble()));

			Majors = new List<EmpireItem>(allEmpires.Where(e => e.HasTag(Tags.IsMajorFaction)).OrderBy(e => shuffleValues[e]));
			Minors = new List<EmpireItem>(allEmpires.Where(e => e.HasTag(Tags.IsMinorFaction)).OrderBy(e => shuffleValues[e]));

			// identify manually set home systems and don't randomly place them

			List<EmpireItem> manualHomeSystemMajors = new List<EmpireItem>(allEmpires.Where(e => e.Empire.Faction.Traits.Contains(GenerationManager.ManualHomeSystemTraitName)).OrderBy(e => shuffleValues[e]));
			// Trait-marked empires are left out here so they are not placed a second time.
			List<EmpireItem> majorEmpires = new List<EmpireItem>(allEmpires.Where(e => e.HasTag(Tags.IsMajorFaction) && !manualHomeSystemMajors.Contains(e)).OrderBy(e => shuffleValues[e]));

			DebugTrace.Log(string.Format("{0} empires", allEmpires.Count));

			//starting nodes distribution

			List<Node> graphNodes = new List<Node>(Context.GetItems<Node>(true).Where(n => n.HasTag(Tags.ConnectedNode)));
			// Pool of free candidate nodes; each placement removes the node it used.
			List<Node> nodesCache = new List<Node>(graphNodes.
			                                       Where(n => n.HasTag(Tags.NodeTypeStarSystem)).
			                                       Where(n => !n.HasTag(Tags.QuestNode)).
			                                       Where(n => !n.HasTag(Tags.WorldAcademy)).
			                                       Where(n => !n.HasTag(Tags.Auriga))
			                                      );

			DebugTrace.Log(string.Format("{0} useable nodes", nodesCache.Count));

			// Only constellations holding at least one candidate node from a home-system
			// generation shape; majors are placed only inside these.
			List<Constellation> majorConstellations = (new List<Constellation>(nodesCache.Where(n => n.ParentShape.HasTag(Tags.GenerationShapeForHomeSystem)).Select(n => n.Constellation))).Distinct().ToList();
			DebugTrace.Log(string.Format("{0} major constellations", majorConstellations.Count));

			nodeGraph = new NodeGraph<Node>(graphNodes);
			List<Link> links = new List<Link>(
				Context.GetItems<Link>(true).
				Where(l => l.HasTag(Tags.Wormhole)).
				Where(l => graphNodes.Contains(l.Tip)).
				Where(l => graphNodes.Contains(l.Tail))
			);
			// Both directions of each wormhole connection are removed, so proximity distances
			// count ordinary hops only.
			for (int i = 0; i < links.Count; i++)
			{
				Link linkClone = links[i];
				int tipIndex = nodeGraph.DataIndex(linkClone.Tip);
				int tailIndex = nodeGraph.DataIndex(linkClone.Tail);
				nodeGraph.RemoveConnexion(tipIndex, tailIndex);
				nodeGraph.RemoveConnexion(tailIndex, tipIndex);
			}
			proxer = new Proximity(nodeGraph);
			Node newStartingNode = null;
			Dictionary<int, float> evaluations = new Dictionary<int, float>();
			WeightedTableRandomSelector rattr;
			Node closestNode;
			List<Node> remainingCandidateNodesClone;
			List<Node> systemsByConstellationsAndEvaluations;

			DebugTrace.Log("Spawning manual home system majors");

			if (manualHomeSystemMajors.Count > 0)
			{
				// The weight table picks the special-node tag given to each manual home system.
				rattr = new WeightedTableRandomSelector(Context.GetComponent<ConfigurationManager>().Data.WeightTables["SpecialNodeTypes_ManualHomeSystem"], Context.Random);
				foreach (EmpireItem majorEmpire in manualHomeSystemMajors)
				{
					// Scores are rebuilt for each empire because they depend on the empires placed
					// so far.
					evaluations.Clear();
					foreach (Node node in nodesCache)
					{
						evaluations.Add(node.Id, EvaluateNodeForMajor(node));
					}

					remainingCandidateNodesClone = new List<Node>(nodesCache);

					bool manualSpawn = false;

					// The best remaining candidates are tried in turn until one has another
					// candidate at a positive distance to serve as its backup; rejected nodes
					// leave only the clone, not nodesCache.
					while (remainingCandidateNodesClone.Count > 0 && manualSpawn == false)
					{
						systemsByConstellationsAndEvaluations = remainingCandidateNodesClone.Where(n => (majorConstellations.Contains(n.Constellation))).
							OrderByDescending(n => (evaluations[n.Id])).
							ToList();
						// The search stops if no remaining candidate lies in a home-system
						// constellation.
						newStartingNode = systemsByConstellationsAndEvaluations.FirstOrDefault();
						if (newStartingNode == null)
							break;
						proxer.Reset();
						proxer.DepartureIndexes = new HashSet<int>() { nodeGraph.DataIndex(newStartingNode) };
						proxer.Execute();

						closestNode = remainingCandidateNodesClone.
						    Where(n => n != newStartingNode).
						    Where(n => proxer.DistanceTable[nodeGraph.DataIndex(n)] > 0).
						    OrderBy(n => proxer.DistanceTable[nodeGraph.DataIndex(n)]).
						    FirstOrDefault();

						if (closestNode != null)
						{
							// Randomly select the new star's tag
							newStartingNode.tags.Clear();
							newStartingNode.SetTag(Tags.NodeTypeSpecialNode);
							newStartingNode.SetTag(rattr.GetRandomSelected().Tag);

							SpawnMajor_ManualHomeSystem(majorEmpire, newStartingNode);
							// The backup is tagged with the empire id and removed from the pool so
							// no other empire can take it.
							closestNode.SetTag(Tags.BackupHomeSystem);
							closestNode.SetTag("BackupFor" + majorEmpire.Empire.Id);
							nodesCache.Remove(newStartingNode);
							nodesCache.Remove(closestNode);
							manualSpawn = true;
						}
						else
						{
							remainingCandidateNodesClone.Remove(newStartingNode);
						}
					}

					if (!manualSpawn)
					{
						//failed try to place empire without closest node
						systemsByConstellationsAndEvaluations = nodesCache.Where(n => majorConstellations.Contains(n.Constellation)).
							OrderByDescending(n => evaluations[n.Id]).
							ToList();
						// First throws when no candidate in a home-system constellation is left.
						newStartingNode = systemsByConstellationsAndEvaluations.First();
						newStartingNode.tags.Clear();
						newStartingNode.SetTag(Tags.NodeTypeSpecialNode);
						newStartingNode.SetTag(rattr.GetRandomSelected().Tag);
						SpawnMajor_ManualHomeSystem(majorEmpire, newStartingNode);
						nodesCache.Remove(newStartingNode);

						DebugTrace.LogError("Could not find a backup home system!");
					}
				}
			}
			DebugTrace.Log("Spawning other majors");
			foreach (EmpireItem majorEmpire in majorEmpires)
			{
				evaluations.Clear();
				foreach(Node node in nodesCache){
					evaluations.Add(node.Id, EvaluateNodeForMajor(node));
				}
				systemsByConstellationsAndEvaluations = nodesCache.
					Where(n => (majorConstellations.Contains(n.Constellation))).
					OrderByDescending(n => evaluations[n.Id]).
					ToList();

				// Picks the highest score; First throws if the home-system constellations have run
				// out of free nodes.
				newStartingNode = systemsByConstellationsAndEvaluations.First();
				SpawnEmpire(majorEmpire, newStartingNode);
				nodesCache.Remove(newStartingNode);
			}

			// first pass empire

			DebugTrace.Log("First pass minors");
			// Minors.Count / Majors.Count is integer division and fails when there are no majors.
			// Example: 7 minors, 3 majors, 2 constellations gives 7/3 = 2, 2/3 ≈ 0.667, plus 1.1 =
			// 1.767, rounded to 2 rounds; 2 minors and 4 majors give 0 + 1.1, rounded to 1.
			int firstPassMinorCount = Mathf.RoundToInt(Mathf.Max(1, 1.1f + (Minors.Count / Majors.Count) / (1 + (float)majorConstellations.Count)));
			// The post-decrement runs the loop body firstPassMinorCount times at most.
			while (Minors.Count > 0 && firstPassMinorCount-- > 0)
			{
				foreach (EmpireItem majorEmpire in Majors)
				{
					// standard node
					EmpireItem minorEmpire = Minors.ElementAt(Context.Random.Next(Minors.Count));

					// help to distribute a major empire in a constellation with another civ
					Constellation constellation = majorEmpire.StartingNode.Constellation;
					// Ordering by fresh random values picks a random free node in the major's
					// constellation.
					newStartingNode = nodesCache.
					    Where(n => (constellation.Nodes.Contains(n))).
					        OrderByDescending(n => Context.Random.NextDouble()).
					        FirstOrDefault();

					if (newStartingNode != null)
					{
						SpawnEmpire(minorEmpire, newStartingNode);
						Minors.Remove(minorEmpire);
						nodesCache.Remove(newStartingNode);
						// The break leaves the foreach; the while condition then ends the pass
						// because Minors is empty.
						if (Minors.Count == 0)
							break;
					}
					else DebugTrace.Log("Unable to place one minor faction in same constellation as an empire");
				}
			}

			// second pass empire

			DebugTrace.Log("Second pass minors");
			// The second pass keeps only nodes from generation shapes that lie outside every
			// major's constellation.
			nodesCache.RemoveAll(n => !n.ParentShape.HasTag(Tags.GenerationShape));
			foreach (EmpireItem majorEmpire in Majors)
			{
				// Majors includes trait-marked majors, which were also given a StartingNode above.
				nodesCache.RemoveAll(n => majorEmpire.StartingNode.Constellation.Nodes.Contains(n));
			}

			while (Minors.Count > 0 && nodesCache.Count > 0)
			{
				EmpireItem minorEmpire = Minors.First();
				// Random free node; the loop stops when either minors or nodes run out.
				newStartingNode = nodesCache.OrderByDescending(n => Context.Random.NextDouble()).First();
				SpawnEmpire(minorEmpire, newStartingNode);
				Minors.Remove(minorEmpire);
				nodesCache.Remove(newStartingNode);
			}

			// third pass empire

			DebugTrace.Log("Third pass minors");
			// The pool is rebuilt from all nodes, so nodes dropped by the second-pass filters
			// return, minus home and backup systems.
			nodesCache = new List<Node>(Context.GetItems<Node>(true).
			                            Where(n => n.HasTag(Tags.NodeTypeStarSystem)).
			                            Where(n => !n.HasTag(Tags.HomeSystem)).
			                            Where(n => !n.HasTag(Tags.BackupHomeSystem)).
			                            Where(n => n.HasTag(Tags.ConnectedNode)).
			                            Where(n => !n.HasTag(Tags.WorldAcademy)).
			                            Where(n => !n.HasTag(Tags.Auriga)).
			                            Where(n => !n.HasTag(Tags.QuestNode)));

			while (Minors.Count > 0 && nodesCache.Count > 0)
			{
				EmpireItem minorEmpire = Minors.First();
				// A uniformly random index picks the node; any minors left when this pool empties
				// get no home system.
				newStartingNode = nodesCache.ElementAt(Context.Random.Next(nodesCache.Count));
				SpawnEmpire(minorEmpire, newStartingNode);
				Minors.Remove(minorEmpire);
				nodesCache.Remove(newStartingNode);
			}

		}

		/// <summary>
		/// Records the node on the empire, tags it as a home system of the empire's kind, reparents
		/// the empire's object under the node and adds it to spawnedEmpires.
		/// </summary>
		private void SpawnEmpire(EmpireItem eItem, Node startingNode)
		{
			eItem.StartingNode = startingNode;
			startingNode.SetTag(Tags.HomeSystem);
			if (eItem.HasTag(Tags.IsMajorFaction))
			{
				startingNode.SetTag(Tags.MajorHomeSystem);
			}
			else if (eItem.HasTag(Tags.IsMinorFaction))
			{
				startingNode.SetTag(Tags.MinorHomeSystem);
			}
			eItem.gameObject.transform.SetParent(startingNode.gameObject.transform);
			spawnedEmpires.Add(eItem);

			DebugTrace.Log(string.Format("Spawned empire {0} in {1}", eItem.name, startingNode.name));
		}

		/// <summary>
		/// Same bookkeeping as SpawnEmpire, but tags the node StartingNode instead of the
		/// home-system tags.
		/// </summary>
		private void SpawnMajor_ManualHomeSystem(EmpireItem eItem, Node startingNode)
		{
			eItem.StartingNode = startingNode;
			startingNode.SetTag(Tags.StartingNode);
			eItem.gameObject.transform.SetParent(startingNode.gameObject.transform);
			spawnedEmpires.Add(eItem);

			DebugTrace.Log(string.Format("Spawned empire {0} in {1}", eItem.name, startingNode.name));
		}

		/// <summary>
		/// Weighted sum of map features; each weight is a configuration parameter, so its sign and
		/// size come from data, not code.
		/// </summary>
		private float EvaluateNodeForMajor(Node node)
		{
			ConfigurationData configData = Context.GetComponent<ConfigurationManager>().Data;
			IEnumerable<EmpireItem> majorEmpireItems = spawnedEmpires.Where(e => e.HasTag(Tags.IsMajorFaction));
			// Warp counts the node's links that stay inside its own constellation.
			float score = 0.0f;

			//"Warp"
			//This is important to note, the grading that the system gives is at the time the distribution happens.
			score += configData.GetParameterValue<float>("Warp") *
				node.LinkedNodes.Where(l => (Context.GetItem(l) as Node).Constellation == node.Constellation).Count();

			// This run overwrites the shared distance table; CatchmentArea then counts graph nodes
			// within two hops, the node itself included at distance 0.
			proxer.Reset();
			proxer.DepartureIndexes = new HashSet<int>() { nodeGraph.DataIndex(node) };
			proxer.Execute();

			//"CatchmentArea"
			score += configData.GetParameterValue<float>("CatchmentArea") *
				nodeGraph.Nodes.Where(n => proxer.DistanceTable[nodeGraph.DataIndex(n)] <= 2).Count();

			// With no major placed yet, only the Warp and CatchmentArea terms apply.
			if (majorEmpireItems.Count() > 0)
			{
				// a major neighbour is clearly not a good thing to have
				// "MajorNeighbour"
				score += configData.GetParameterValue<float>("MajorNeighbour") *
					majorEmpireItems.Where(e => e.StartingNode.LinkedNodes.Contains(node.Id)).Count();

				// the distance between the node and the closest major
				// "EuclidianDistanceToNearestMajor"
				score += configData.GetParameterValue<float>("EuclidianDistanceToNearestMajor") *
					majorEmpireItems.Min(e => UnityEngine.Vector2.Distance(e.StartingNode.GalacticPosition, node.GalacticPosition));

				// by calculating the distance to the closest OTHER major, even to one at the other side of the galaxy, we can better "push" them away from each other
				// "LinkDistanceToNearestMajor"
				proxer.Reset();
				// All placed majors are departure points, so the table holds each node's hop
				// distance to the nearest one.
				proxer.DepartureIndexes = new HashSet<int>(majorEmpireItems.Select(e => nodeGraph.DataIndex(e.StartingNode)));
				proxer.Execute();
				score += configData.GetParameterValue<float>("LinkDistanceToNearestMajor") *
					proxer.DistanceTable[nodeGraph.DataIndex(node)];

				// majors in the same constelation is something to be avoided
				// "MajorInSameConstellation"
				score += configData.GetParameterValue<float>("MajorInSameConstellation") *
					majorEmpireItems.Where(e => node.Constellation.Nodes.Any(n => e.StartingNode == n)).Count();
			}

			// return
			return score;
		}
	}
}
