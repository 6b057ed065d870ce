/*
 * Scores an item as Value times the number of times Tag occurs in its tags list.
 */
using UnityEngine;
using Generator.Items;

namespace Generator.Evaluators
{
    public class TagValuator : Evaluator
    {
        public string Tag;
        public float Value;

        public override float Evaluate(Item item)
        {
            if (item.HasTag(Tag) )
            {
                int count = 0;
                // Duplicates count: a tag listed twice with Value 1.5 yields 3.
                foreach (string s in item.tags )
                {
                    if (s == Tag)
                        count++;
                }
                return Value * count;
            }

            return 0f;
        }

    }
}
