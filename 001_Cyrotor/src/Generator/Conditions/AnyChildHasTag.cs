/*
 * Passes when any item gathered by CollectAllChildItems carries the configured tag; an item with
 * no collected children fails.
 */
using System.Linq;

namespace Generator.Conditions {
    public class AnyChildHasTag : Condition {
        public string RequiredTagInAnyChild;

        protected override bool DoEvaluate(Item item)
        {
            var items = new System.Collections.Generic.List<Item>();
            item.CollectAllChildItems(items);
            return items.Any(c => c.HasTag(RequiredTagInAnyChild));
        }
    }
}
