using System.Linq;
using UnityEngine;
using Generator.Items;

namespace Generator.Evaluators
{
    /// <summary>
    /// Score the item with the inside factor of its closest parent shape
    /// </summary>
	public class InsideFactorEvaluator : Evaluator
	{
		public float Value = 1f;

        /// <summary>
        /// Returns -1 for a null item or when no Shape is found.
        /// </summary>
        public override float Evaluate (Item item)
		{
			// Starting item is null
			if (null == item)
			{
				return -1f;
			}

			Shape parentShape = null;			// Lookup the closest shape in item hierarchy
			Item transformParent = item;
			while (null == parentShape && transformParent != null)
			{
				// GetComponentInParent also checks the object itself, so a Shape item scores
				// against its own shape.
				parentShape = transformParent.gameObject.GetComponentInParent<Shape>();
				if (transformParent.transform.parent != null)
				{
					transformParent = transformParent.transform.parent.gameObject.GetComponent<Item>();
				}
				else
				{
					transformParent = null;
				}
			}

			if (parentShape != null)
			{
				// Only x and y of the world position are used. The Vector2 cast drops z.
				return parentShape.InsideFactor((Vector2)item.transform.position) * Value;
			}
			return -1f;
		}
	}
}
