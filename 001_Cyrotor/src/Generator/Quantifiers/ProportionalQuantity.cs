/*
 * Scales the task's target list count by InputCountProportion; 10 targets at 0.5 give 5.
 */
namespace Generator.Quantifiers
{
  using UnityEngine;

  public class ProportionalQuantity :
    Quantifier
  {
    public float InputCountProportion;

    protected override float DoDetermineQuantity()
    {
      return GetComponent<Task>().TargetList.Count * InputCountProportion;
    }
  }
}
