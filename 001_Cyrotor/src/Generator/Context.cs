using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Generator.Definitions;
using Generator.Items;

namespace Generator
{
	using UnityEngine;

	/// <summary>
	/// This class directly corresponds to a galaxy "Universe/Generator"
	/// </summary>
	[DisallowMultipleComponent]
	public class Context : MonoBehaviour
	{
		public int Seed;

		public GameObject Galaxy;

		/// <summary>
		/// This GUID will be set to currentGUID by Context and incremented by the claiming entity.
		/// /!\ There is no guarantee that two distinct items doesn't use/share the same ID for getting "unique" "random" keys.
		/// </summary>
		public int GetGUID { get { return currentGUID++; } }

		/// <summary>
		/// Starts at 0. Every read of GetGUID returns the current value and then increments it, so
		/// even inspecting the property uses up an ID.
		/// </summary>
		private int currentGUID;

		public CoreUtils.Randomizer Random { get; private set; }

		/// <summary>
		/// Default Item base
		/// </summary>
		private Dictionary<int, Item> itemsBase;

		/// <summary>
		/// The first registration for an Id wins. A later item with the same Id is logged and
		/// ignored, never swapped in.
		/// </summary>
		public void Add(Item item)
		{
			if (!itemsBase.ContainsKey(item.Id))
			{
				itemsBase.Add(item.Id, item);
			}
			else
			{
				DebugTrace.Log(string.Format("Duplicate entry in Item base with key {0}", item.Id));
			}
		}

		/// <summary>
		/// Removing an Id that is not registered only logs, so calling this twice is harmless.
		/// </summary>
		public void Remove(Item item)
		{
			if (itemsBase.ContainsKey(item.Id))
			{
				itemsBase.Remove(item.Id);
			}
			else
			{
				DebugTrace.Log(string.Format("Trying to remove unregistered Item {0}", item.Id));
			}
		}
		/// <summary>
		/// Links go first because DestroyLink reads both endpoints of each link. After that the
		/// node is unregistered and dropped from its constellation. Unity defers Destroy until the
		/// end of the frame.
		/// </summary>
		public void DestroyNode(Node node)
		{
			// Destroy all links
			IsolateNode(node);

			// Update caches
			Remove(node);
			if (node.Constellation != null)
			{
				node.Constellation.Remove(node);
			}

			// Destroy object
			Destroy(node.gameObject);
			DebugTrace.Log(string.Format("Destroyed node {0}", node.Id));

		}

		public void IsolateNode(Node node)
		{
			// Both lists are built before any link is destroyed. DestroyLink removes entries from
			// itemsBase, and changing a Dictionary while its Values are being enumerated throws.
			List<Link> allLinks = new List<Link>(GetItems<Link>());
			List<Link> linkToDestroy = new List<Link>( allLinks.Where(l => l.Tip.Id == node.Id || l.Tail.Id == node.Id));
			linkToDestroy.ForEach(l => DestroyLink(l));

			node.tags.Add(Tags.IsolatedNode);
			if(node.HasTag(Tags.ConnectedNode))
			{
				node.tags.Remove(Tags.ConnectedNode);
			}
		}

		/// <summary>
		/// Adjacency is cleared on both ends before UpdateNeighbours, so each endpoint recomputes
		/// without this link.
		/// </summary>
		public void DestroyLink(Link link)
		{
			link.Tip.LinkedNodes.Remove(link.Tail.Id);
			link.Tail.LinkedNodes.Remove(link.Tip.Id);

			Remove(link);
			link.Tail.UpdateNeighbours(this);
			link.Tip.UpdateNeighbours(this);

			Destroy(link.gameObject);
		}

		/// <summary>
		/// Unknown ids give null after logging, so callers must check the result.
		/// </summary>
		public Item GetItem(int id)
		{
			if (itemsBase.ContainsKey(id))
			{
				return itemsBase[id];
			}
			else
			{
				DebugTrace.Log(string.Format("Trying to access unregistered Item {0}", id));
				return null;
			}
		}

        /// <summary>
        /// Iteration of all items that are of the template argument type (including subclasses if includeSubClasses is True)
        /// </summary>
        /// <typeparam name="ItemCategory"></typeparam>
        /// <param name="includeSubClasses"></param>
        /// <returns></returns>
        public IEnumerable<ItemCategory> GetItems<ItemCategory>(bool includeSubClasses = true) where ItemCategory : Item
		{
            // The query is lazy and runs over the live dictionary. Copy it first if items are
            // added or removed while iterating.
            return AllItems.Where((i) => (i is ItemCategory || (includeSubClasses && i.GetType().IsSubclassOf(typeof(ItemCategory)))))
                .Select((i) => i as ItemCategory);
		}

        /// <summary>
        /// Return all registered items implementing Item.
        /// </summary>
        public IEnumerable<Item> AllItems
        {
            get
            {
                return itemsBase.Values;
            }
        }

		/// <summary>
		/// Check in hierarchy if shapes have bounds computed yet.
		/// </summary>
		public bool CheckGalaxyBoundsComputed()
        {
            // False while Galaxy is unset. True when Galaxy has no Item or no child shapes,
            // because All on an empty list is true.
            bool ret = true;
            if(Galaxy != null)
            {
                Item galaxyItem = Galaxy.GetComponent<Item>();
                if (galaxyItem != null)
                {
                    List<Shape> childShapes = new List<Shape>(); 
                    galaxyItem.CollectAllChildItems<Shape>(childShapes);
                    ret = ret && childShapes.All((Shape s) => s.HasBoundsComputed);
                }
                return ret;
            }
            return false;
        }

        #region mono-behaviour

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected virtual void Awake()
		{
			// itemsBase exists only after Awake. Add or GetItem before then would throw.
			itemsBase = new Dictionary<int, Item>();
            // The coroutine polls once per frame until Galaxy is assigned.
            StartCoroutine(WaitingForGalaxy());
        }

        /// <summary>
        /// Initializes the random number generator with seed.
        /// </summary>
		public void InitRandom()
		{
			// A Seed of 0 means pick one from the clock, using the fractional part of 100×time
			// scaled into 0..99999. For example, 12.34567 s gives 1234.567, fraction 0.567, Seed
			// 56700. The result can itself be 0.
			if (Seed == 0)
			{
				float time = Time.realtimeSinceStartup;
				Seed = (int)Mathf.Floor((100f * time - Mathf.Floor(100f * time)) * 100000f);
			}

			Random = new CoreUtils.Randomizer(Seed);
		}

		protected IEnumerator WaitingForGalaxy()
        {
            while (null == Galaxy)			// Delay until we find the galaxy object(because field sampler instantiate the universe putting it on the end of the hierarchy
            {
                yield return null;
            }
			Item galaxyItem = Galaxy.GetComponent<Item>();
            // Collect shapes in child hierarchy
            List<Shape> shapes = new List<Shape>();
            // Shapes take IDs from the same counter as other items, one per shape in collection
            // order.
            galaxyItem.CollectAllChildItems<Shape>(shapes);
            // Give them a valid ID
			shapes.ForEach(s => s.Id = GetGUID);
        }

		#endregion
	}
}
