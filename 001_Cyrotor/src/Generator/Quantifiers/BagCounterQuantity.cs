/*
 * Uses the number of items currently in the configured bag as the quantity, or 0 when no bag is
 * set.
 */
namespace Generator.Quantifiers
{
  using UnityEngine;

  public class BagCounterQuantity :
    Quantifier
  {
    public Generator.Items.Bag BagToCount;

    public BagCounterQuantity() : base()
    {
    }

    protected override float DoDetermineQuantity()
    {
      if (null != BagToCount)
      {
        return BagToCount.Contents.Count;
      }
      else
      {
        return 0f;
      }
    }
  }
}
