/*
 * Draws the raw quantity from the task context's random generator between MinQuantity and
 * MaxQuantity.
 */
namespace Generator.Quantifiers
{
  using UnityEngine;

  public class MinMaxQuantity :
    Quantifier
  {
    public float MinQuantity;
    public float MaxQuantity;

    protected override float DoDetermineQuantity()
    {
      return GetComponent<Task>().Context.Random.Range(MinQuantity, MaxQuantity);
    }
  }
}
