/*
 * Scores an item by the size of its Node's neighbour list, or 0 when it has no Node component.
 */
using Generator.Items;
using UnityEngine;

namespace Generator.Evaluators
{
    public class NeighbourCount : Evaluator
    {
        public override float Evaluate(Item item)
        {
            if (null == item.GetComponent<Node>())
                return 0f;

            return item.GetComponent<Node>().GetNeighbours().Count;
        }
    }
}
