/*
 * Bag is an Item whose children come from its Contents list, not from the transform hierarchy, for
 * both collecting and cloning.
 */
using System.Collections.Generic;

using UnityEngine;
using CoreUtils;

namespace Generator.Items
{
    [DisallowMultipleComponent]
    public class Bag : Item
    {
        public List<Item> Contents;

        /// <summary>
        /// Only listed items that have an ItemType component are added, and unlike the base version
        /// the bag itself is never included.
        /// </summary>
        public override void CollectAllChildItems<ItemType>(ICollection<ItemType> collection)
        {
            foreach (var childItem in Contents)
            {
                var specializedItem = childItem.GetComponent<ItemType>();
                if (specializedItem != null)
                {
                    collection.Add(specializedItem);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (Contents == null)
            {
                Contents = new List<Item>();
            }
        }

        /// <summary>
        /// Each listed item is cloned recursively into the new Bag. The bag's own tags, scores and
        /// Prefab are not copied.
        /// </summary>
        public override GameObject CloneToObject()
        {
            var cloned = new GameObject();
            cloned.AddComponent<Bag>();
            if (Contents != null)
            {
                foreach (var childItem in Contents)
                {
                    cloned.GetComponent<Bag>().Contents.Add(childItem.CloneToObject().GetComponent<Item>());
                }
            }

            return cloned;
        }
    }
}
