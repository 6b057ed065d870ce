/*
 * Scores a Link by its Length; every other item scores -1.
 */
using Generator.Items;
using UnityEngine;

namespace Generator.Evaluators
{
    public class LinkLengthEvaluator : Evaluator
    {
        public override float Evaluate(Item item)
        {
            if (item is Link)
                return (item as Link).Length;
            return -1f;
        }
    }
}
