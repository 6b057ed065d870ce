/*
 * Item is the base component for generated objects and carries a tag list, a score per purpose
 * string, an Id and a Prefab reference. SetTag keeps tags unique, and GetScore returns 0 for any
 * purpose that has no score. NormalizeName renames a GameObject from its Item's runtime type and
 * Id. CloneToObject builds a new object from the Prefab, or a bare object with an Item when there
 * is none, and copies the tags and scores into new collections. CollectAllChildItems gathers every
 * component of the requested Item type in the transform hierarchy.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using CoreUtils;

namespace Generator
{
	[DisallowMultipleComponent]
	public class Item : MonoBehaviour
	{
		public List<string> tags;
        protected Dictionary<string, float> scores = new Dictionary<string, float>();

        /// <summary>
        /// Creates an empty list when none was serialized, so HasTag, SetTag and AllTags have a
        /// list to use.
        /// </summary>
        protected virtual void Awake()
		{
			if (tags == null)
			{
				tags = new List<string>();
			}
		}

        /// <summary>
        /// A missing purpose and a stored score of 0 return the same value, so callers cannot tell
        /// them apart.
        /// </summary>
        public float GetScore(string purpose)
		{
            if (scores.ContainsKey(purpose))
            {
                return scores[purpose];
            }
            else
            {
                return 0f;
            }
        }

        /// <summary>
        /// Adds the purpose if it is new and overwrites it otherwise.
        /// </summary>
        public void SetScore(string purpose, float score)
        {
            if (!scores.ContainsKey(purpose))
            {
                scores.Add(purpose, 0f);
            }
            scores[purpose] = score;
        }

        public void RemoveScore(string purpose)
        {
            if (scores.ContainsKey(purpose))
            {
                scores.Remove(purpose);
            }
        }

		public System.Collections.Generic.IEnumerable<string> AllTags { get { 
				return tags;
			}
		}

        public virtual Vector3 GalacticPosition
        {
            get { return transform.position; }
        }

        public bool HasTag(string testTag)
        {
            return (tags.Contains(testTag));
        }

        public void SetTag(string t)
        {
            if (!tags.Contains(t)) { tags.Add(t); }
        }

        public void RemoveTag(string t)
        {
            tags.Remove(t);
        }

        public void ClearTags()
        {
            tags.Clear();
        }

		/// <summary>
		/// Uses the runtime type, so a Bag with Id 7 is named "Generator.Items.Bag 7". A GameObject
		/// without an Item is left unchanged.
		/// </summary>
		public static void NormalizeName(GameObject go)
		{
			if (go.GetComponent<Item>() != null)
			{
				go.name = String.Format("{0} {1}", go.GetComponent<Item>().GetType(), go.GetComponent<Item>().Id);
			}
		}

        public static void NormalizeName(Item item)
        {
			item.gameObject.name = String.Format("{0} {1}", item.GetType(), item.Id);
        }

		public int Id { get; set; }
        public GameObject Prefab { get; set; }

        public virtual void CollectAllChildItems<ItemType>(ICollection<ItemType> collection) where ItemType : Item
        {
            // GetComponentsInChildren also searches this GameObject, so the item itself is
            // collected when it matches ItemType.
            var children = new List<ItemType>(GetComponentsInChildren<ItemType>());
            foreach (var childItem in children)
            {
                collection.Add(childItem);
            }
        }

        public virtual Item GetParentItem()
        {
            Item parent = null;

            if (transform.parent != null)
            {
                parent = transform.parent.gameObject.GetComponent<Item>();
            }
            
            return parent;
        }

        public virtual GameObject CloneToObject()
        {
            GameObject cloned = null;

            if (this.Prefab != null)
            {
                cloned = GameObject.Instantiate(this.Prefab);
            }
            else
            {
                cloned = new GameObject();
                cloned.AddComponent<Item>();
            }
            // New collections keep later tag or score edits on the clone from reaching this item.
            // The Id is not copied.
            cloned.GetComponent<Item>().tags = new List<string>(tags);
            cloned.GetComponent<Item>().scores = new Dictionary<string, float>(scores);

            return cloned;
        }

        public virtual string GetInfoText()
        {
            // The text starts with the object name, then the type and Id, then one line per tag
            // and per score, and ends with a newline.
            var result = string.Format("{2}\n{0} : Id {1}", GetType().ToString(), Id, name);
            
            foreach (var tag in this.AllTags)
            {
                result += string.Format("\n{0}", tag);
            }
            
            if (scores != null)
            {
                foreach (var purpose in scores.Keys)
                {
                    result += string.Format("\n{0} : {1}", purpose, scores[purpose]);
                }
            }

            result += "\n";

            return result;
        }
	}
}
