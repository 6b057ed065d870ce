 /*
  * Scores a shape item by counting the nodes in NodeBag whose ParentShape has the same name as the
  * item's Shape, multiplied by Value. HomeSystem nodes are never counted, and isolated nodes only
  * with countIsolated. For example, four matching nodes with Value 0.5 score 2.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Evaluators
{
	public class ContainNodesEvaluator : Evaluator 
	{
		public float Value = 1f;
		public Bag NodeBag;
		public bool countIsolated;
		private List<Node> AllNodes;
		private float totalNodes;
		public override float Evaluate(Item item)
		{
			if (item.GetComponent<Shape>() == null)
			{
				return 0f;
			}
			Shape shape = item.GetComponent<Shape>();
			
			// Lookup for all Nodes, assume nodes are in one bag
			if (null != NodeBag)
			{
				// The list is kept between calls, so if NodeBag later becomes null the last list
				// is reused.
				AllNodes = new List<Node>(NodeBag.Contents.Where(i => i is Node).Select(i=> i as Node));
			}
			if (AllNodes != null)
			{
				totalNodes=0f;
				if (AllNodes.Count > 0)
				{
					foreach (Node node in AllNodes)
					{
						if ((node.tags.Contains(Tags.IsolatedNode)&&countIsolated)||(!node.tags.Contains(Tags.IsolatedNode)))
						{
							if (!node.tags.Contains(Tags.HomeSystem))
							{
								// Shapes are matched by name, so distinct shapes sharing a name
								// count each other's nodes.
								if (node.ParentShape.name == shape.name)
								{
									totalNodes++;
								}
							}
						}
					}
				}
				return totalNodes*Value;
			}
			else
			{
				return 0f;
			}
		}


	}


}
