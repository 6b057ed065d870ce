/*
 * Base for adjuncts that give a yes or no answer through Validate.
 */
using UnityEngine;

using Generator.Items;

namespace Generator
{
    public abstract class ExecutionValidator : Adjunct
    {

        public abstract bool Validate();
    }
}
