/*
 * Abstract item scorer; requires a ScoringTask on its object.
 */
using UnityEngine;

namespace Generator
{
    // A ScoringTask node
    [RequireComponent(typeof(Tasks.ScoringTask))]
    public abstract class Evaluator : Adjunct
    {
        public abstract float Evaluate(Item item);
    }
}
