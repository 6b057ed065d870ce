/*
 * Uses the task input target's score for ScorePurpose as the quantity, or 0 when no purpose is
 * set.
 */
namespace Generator.Quantifiers
{
  using UnityEngine;
  using CoreUtils;

  public class ScoreQuantifier :
    Quantifier
  {
    public string ScorePurpose;

    protected override float DoDetermineQuantity()
    {
      float result = 0;

      if (ScorePurpose != null)
      {
        result = GetComponent<Task>().InputTarget.GetScore(ScorePurpose);
      }

      return result;
    }
  }
}
