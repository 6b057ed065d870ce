/*
 * Precomputes, for each node in the task's input target, the largest flood-fill distance from that
 * node, using only links that stay inside that node set; Evaluate then reads the cached value.
 * DoInitialize must run before Evaluate, because it creates maxWarpValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Generator.Items;
using Graphs.Algorithms;
using UnityEngine;

namespace Generator.Evaluators
{
    public class MaxWarpInSetEvaluator : Evaluator
    {

        protected Graphs.IndexGraph localNodeGraph;
        protected Dictionary<int, int> maxWarpValues;

        protected override void DoInitialize()
        {
            Context ctx = GetComponent<Task>().Context;
            List<Node> nodes = new List<Node>();
            GetComponent<Task>().InputTarget.CollectAllChildItems(nodes);

            // Initial entry for each node; the flood-fill loop below overwrites it.
            int priority = nodes.Count * 10;
            maxWarpValues = new Dictionary<int, int>();
            localNodeGraph = new Graphs.IndexGraph();

            foreach (Node n in nodes)
            {
                // Rows are added in nodes order, so graph index i always denotes nodes[i]. Linked
                // items that are missing, are not Nodes or lie outside the set are dropped.
                localNodeGraph.Connexions.Add( new List<int>(
                                                                n.LinkedNodes.
                                                                    Select(a => new { a, n = (ctx.GetItem(a)) as Node }).
                                                                    Where(a => null != a.n).
                                                                    Where(a => nodes.Contains(a.n)).
                                                                    Select(a => new { a, i = nodes.IndexOf(a.n) }).
                                                                    Select(a => a.i)
                                                                )
                                                              );
                // Add throws if two collected nodes share an Id.
                maxWarpValues.Add(n.Id, priority);
            }

            for (int i = 0; i < localNodeGraph.NodeCount; i++ )
            {

                FloodFill ff = new FloodFill(localNodeGraph) { StartNodeIndex = i };
                ff.Execute();
                maxWarpValues[nodes[i].Id] = ff.DistanceTable.ToList().Max();

            }
        }

        public override float Evaluate(Item item)
        {
            if (!(item is Node))
                return 0f;

            // Nodes outside the input set score -1; non-nodes score 0.
            if (maxWarpValues.ContainsKey(item.Id))
                return maxWarpValues[item.Id];

            return -1f;
        }
    }
}
