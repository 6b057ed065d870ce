/*
 * Tags a target's Item with one entry of Tags, picked at random with probability proportional to
 * the matching entry of Weights.
 */
namespace Generator.Providers
{
  using System.Collections.Generic;
  using CoreUtils;

  public class WeightedTagsProvider :
    Provider
  {
    public List<string> Tags;
    public List<float> Weights;

    protected WeightedRandomSelector selector;

    public WeightedTagsProvider() : base ()
    {
    }

    protected override void DoInitialize()
    {
      if (Tags == null || Weights == null)
      {
        return;
      }

      if (Tags.Count != Weights.Count)
      {
        return;
      }

      // Weights[i] belongs to Tags[i]; null or unequal lists leave the selector unset, so
      // ProvideForTarget returns false.
      selector = new WeightedRandomSelector(GetComponent<Task>().Context.Random, Weights);
    }

    public override bool ProvideForTarget(UnityEngine.GameObject target)
    {
      var item = target.GetComponent<Item>();

      if (item == null || selector == null)
      {
        return false;
      }

      item.SetTag(Tags[selector.GetRandomIndex()]);

      return true;
    }
  }
}
