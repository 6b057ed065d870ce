/*
 * Passes when a float configuration parameter is at least Threshold; ReversedCondition inverts
 * that test.
 */
using UnityEngine;

using Generator.Items;

namespace Generator.ExecutionValidators
{
    public class ConfigurableThresholdValidator : ExecutionValidator
    {
        public bool ReversedCondition;
        public bool DefaultValidation;

        public string ParameterName;
        public float Threshold = 0.5f;
        public override bool Validate()
        {

            ConfigurationParameter parameter;
            if (null != ParameterName && 
                GetComponent<Task>().Context.GetComponent<ConfigurationManager>().Data.
                Parameters.TryGetValue(ParameterName, out parameter))
            {

                // Equality counts as reaching the threshold: 0.5 against 0.5 passes, or fails when
                // reversed.
                if (ReversedCondition)
                    return !(parameter.GetValue<float>() >= Threshold);
                else
                    return (parameter.GetValue<float>() >= Threshold);
            }
            // Reached with a null name or an unknown parameter; ReversedCondition is not applied
            // here.
            return DefaultValidation;
        }
    }
}
