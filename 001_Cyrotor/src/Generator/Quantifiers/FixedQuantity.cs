/*
 * Returns the Quantity field unchanged as the raw quantity.
 */
namespace Generator.Quantifiers
{
  using UnityEngine;

  public class FixedQuantity :
    Quantifier
  {
    public float Quantity;

    protected override float DoDetermineQuantity()
    {
      return this.Quantity;
    }

  }
}
