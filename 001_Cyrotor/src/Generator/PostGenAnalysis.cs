using System.Linq;
using Generator.Items;
using UnityEngine;

namespace Generator
{
	/// <summary>
	/// Traces what the generation made, once every task has run.
	/// </summary>
	[DisallowMultipleComponent]
	public class PostGenAnalysis : MonoBehaviour
	{
		public void Execute()
		{
			Context context = this.GetComponent<Context>();
			DebugTrace.Log(string.Format("{0} nodes, {1} links, {2} home systems, {3} empires",
				context.GetItems<Node>().Count(), context.GetItems<Link>().Count(),
				context.GetItems<Node>().Count(n => n.HasTag(Tags.HomeSystem)), context.GetItems<EmpireItem>().Count()));
		}
	}
}
