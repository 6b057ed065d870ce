/*
 * Checks whether an item's Shape matches, by name, the parent shapes of nodes taken from two bags,
 * ignoring bag contents that are not Nodes. A non-empty all-list decides the result alone, and
 * every node's parent shape must match. Otherwise at least one node from the any-list must match.
 * With neither list filled, or with no Shape, it fails.
 */
using System.Collections.Generic;
using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Conditions {
    public class ContainNodesCondition : Condition
    {
        public Bag AnyNodeBag;
        public Bag AllNodeBag;

        private bool checkAll = true;
        List<Node> AllNodes;

        List<Node> AnyNode;
        private bool checkAny;

        protected override bool DoEvaluate(Item item)
        {
            if (item.GetComponent<Shape>() == null)
            {
                return false;
            }

            var currentShape = item.GetComponent<Shape>();

            // A null bag leaves the list from an earlier evaluation in place.
            if (null != AllNodeBag)
            {
                AllNodes = new List<Node>(AllNodeBag.Contents.Where(i => i is Node).Select(i => i as Node));
            }

            if (null != AnyNodeBag)
            {
                AnyNode = new List<Node>(AnyNodeBag.Contents.Where(i => i is Node).Select(i => i as Node));
            }

            checkAll = true;
            if (AllNodes != null && AllNodes.Count > 0)
            {
                foreach (var node in AllNodes)
                {
                    checkAll &= (node.ParentShape.name == currentShape.name);
                }

                return checkAll;
            }

            checkAny = false;
            if (AnyNode != null && AnyNode.Count > 0)
            {
                foreach (var node in AnyNode)
                {
                    checkAny |= (node.ParentShape.name == currentShape.name);
                }

                return checkAny;
            }

            return false;
        }
    }
}
