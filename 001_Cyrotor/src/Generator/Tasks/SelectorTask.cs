using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator.Tasks
{
	/// <summary>
	/// Puts in a bag, its output, the targets that meet every condition on its object.
	/// </summary>
	public class SelectorTask : Task
	{
		protected override void CoreExecution()
		{
			Condition[] conditions = this.GetComponents<Condition>();
			GameObject bagObject = new GameObject(this.name + " selection");
			bagObject.transform.SetParent(this.transform);
			Bag bag = bagObject.AddComponent<Bag>();
			bag.Contents.AddRange(this.TargetList.Where(item => item != bag && conditions.All(c => c.Evaluate(item))));
			this.OutputTarget = bag;
		}
	}
}
