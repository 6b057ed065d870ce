/*
 * Scores an item by how many Node entries in the CheckNeighbour bag list it among their
 * neighbours, multiplied by Value. An unset or empty bag, or an item with no Node component,
 * scores 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Evaluators
{
    public class IsNeighbourOfEvaluator : Evaluator
    {
        public Bag CheckNeighbour;

        public float Value;

        public override float Evaluate(Item item)
        {
            if (null == CheckNeighbour || CheckNeighbour.Contents.Count <= 0)
                return 0f;

            if (null == item.GetComponent<Node>())
                return 0f;

            // Example: if three nodes in the bag have item among their neighbours and Value is 2,
            // the result is 6.
            List<Node> nodesInCheckNeighbour =
                new List<Node>(CheckNeighbour.Contents.
                                    Where(i => i is Node).
                                    Where(i => i.GetComponent<Node>().GetNeighbours().Any(n => null != n && n == item)).
                                    Select(i => i as Node)
                              );
            
            return nodesInCheckNeighbour.Count * Value;
        }
    }
}
