/*
 * Scores an item by the number of Slot components on its own GameObject and its active
 * descendants.
 */
using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Evaluators
{
    public class SlotCount : Evaluator
    {
        public override float Evaluate(Item item)
        {
            return item.gameObject.GetComponentsInChildren<Slot>().ToList().Count;
        }
    }
}
