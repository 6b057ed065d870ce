/*
 * Takes its quantity from a named configuration parameter in the task context's configuration,
 * using 0 when the name is null or no such parameter exists.
 */
namespace Generator.Quantifiers
{
  using UnityEngine;
  using CoreUtils;

  public class ConfigurableQuantifier :
    Quantifier
  {
    public string ParameterName;

    protected override float DoDetermineQuantity()
    {
      float result = 0;

      ConfigurationParameter param;
      if (ParameterName != null && GetComponent<Task>().Context.GetComponent<ConfigurationManager>().Data.Parameters.TryGetValue(ParameterName, out param))
      {
        result = param.GetValue<float>(result);
      }

      return result;
    }
  }
}
