/*
 * Base for quantity components: subclasses give the raw value, and DetermineQuantity multiplies it
 * by the product of every Multiplier on the object unless shouldBeMultiplied is false.
 */
namespace Generator
{
  using UnityEngine;
  using CoreUtils;

  public abstract class Quantifier :
    Adjunct
  {
    protected abstract float DoDetermineQuantity();

    public float DetermineQuantity()
    {
      float multipliers = 1f;
      foreach (var mult in GetComponents<Quantifiers.Multiplier>())
      {
        multipliers *= mult.Factor;
      }

      if (shouldBeMultiplied)
      {
        return DoDetermineQuantity() * multipliers;
      }
      else
      {
        return DoDetermineQuantity();
      }
    }

    public bool shouldBeMultiplied = true;
  }
}
