/*
 * Passes when the configured string parameter equals RequiredValue. DefaultValidation is used when
 * ParameterName is null, and ReversedCondition inverts either outcome.
 */
using UnityEngine;

using Generator.Items;

namespace Generator.ExecutionValidators
{
    public class ConfigurableParameterValidator : ExecutionValidator
    {
        public bool ReversedCondition;
        public bool DefaultValidation;

        public string ParameterName;
        public string RequiredValue;

        /// <summary>
        /// Holds the result of the latest Validate call.
        /// </summary>
        public bool HasValidated;

        public override bool Validate()
        {

            HasValidated = DefaultValidation;            

            // An empty name still triggers a lookup; only null falls back to the default.
            if( null != ParameterName)
                HasValidated = GetComponent<Task>().Context.GetComponent<ConfigurationManager>().
                    Data.GetParameterValue<string>(ParameterName) == RequiredValue;

            if (ReversedCondition)
                HasValidated = !HasValidated;

            return HasValidated;

        }
    }
}
