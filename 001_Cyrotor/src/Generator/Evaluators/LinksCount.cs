/*
 * Counts the links anywhere under the galaxy whose Tail or Tip is the given item, skipping
 * Wormhole-tagged links unless includeWormhole is set; items without a Node component score 0.
 */
using System.Linq;
using System.Collections.Generic;

using Generator.Items;
using UnityEngine;

namespace Generator.Evaluators
{
    public class LinksCount : Evaluator
    {

        public bool includeWormhole = true;
        public override float Evaluate(Item item)
        {
            if (null == item.GetComponent<Node>())
                return 0f;
            
            List<Link> linksInGalaxy = new List<Link>();
            // Every Link under the galaxy is collected again on each call, so the cost follows the
            // galaxy's total link count rather than this item's.
            GetComponent<Task>().Context.Galaxy.GetComponent<Galaxy>().CollectAllChildItems(linksInGalaxy);

            List<Link> linksOnThisItem = new List<Link>( linksInGalaxy.
                                                            Where(i => i.Tail == item || i.Tip == item).
                                                            Where(i => !i.tags.Contains(Tags.Wormhole) || includeWormhole).
                                                            Select(i => i));

            return linksOnThisItem.Count;
        }
    }
}
