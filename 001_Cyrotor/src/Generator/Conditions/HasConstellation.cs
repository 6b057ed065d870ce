/*
 * Passes only when the item has a Constellation component.
 */
namespace Generator.Conditions
{
    public class HasConstellation : Condition
    {
        protected override bool DoEvaluate(Item item)
        {
            return null != item.GetComponent<Constellation>();
        }
    }
}
