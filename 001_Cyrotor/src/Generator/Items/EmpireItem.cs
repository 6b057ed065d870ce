
/*
 * Item that pairs an empire's data with its starting node.
 */
using UnityEngine;
using CoreUtils;

namespace Generator.Items
{
    public class EmpireItem : Item
    {
        public EmpireData Empire { get; set; }

        public Node StartingNode { get; set; }
    }
}
