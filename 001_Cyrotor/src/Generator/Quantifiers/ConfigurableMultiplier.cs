/*
 * Reads its factor from a named configuration parameter of the task's context, falling back to 1
 * so a missing name or parameter leaves the quantity unchanged.
 */
namespace Generator.Quantifiers
{
  using UnityEngine;
  using CoreUtils;

  public class ConfigurableMultiplier :
    Multiplier
  {
    public string ParameterName;
    public override float Factor
    {
      get
      {
        ConfigurationParameter param;
        if (ParameterName != null && GetComponent<Task>().Context.GetComponent<ConfigurationManager>().Data.Parameters.TryGetValue(ParameterName, out param))
        {
          return param.GetValue<float>(1f);
        }
        else
        {
          return 1f;
        }
      }
    }
  }
}
