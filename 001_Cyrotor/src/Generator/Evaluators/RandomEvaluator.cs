/*
 * Returns a random score from the task context's generator: either a float between MinValue and
 * MaxValue, or an integer draw.
 */
using UnityEngine;
using Generator.Items;

namespace Generator.Evaluators
{
    public class RandomEvaluator : Evaluator
    {
        public float MinValue;
        public float MaxValue = 1f;

        public bool IntegerValues;

        public override float Evaluate(Item item)
        {
            if (IntegerValues)
                return GetComponent<Task>().Context.Random.Next((int)MinValue, (int)MaxValue + 1);
            return GetComponent<Task>().Context.Random.Range(MinValue, MaxValue);
        }
    }
}
