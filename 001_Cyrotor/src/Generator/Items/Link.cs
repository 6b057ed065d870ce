using UnityEngine;

namespace Generator.Items
{
	/// <summary>
	/// A lane between two nodes of the generated galaxy.
	/// </summary>
	public class Link : Item
	{
		public Node Tail { get; set; }

		public Node Tip { get; set; }

		public float Length
		{
			get { return Vector3.Distance(this.Tail.GalacticPosition, this.Tip.GalacticPosition); }
		}

		/// <summary>
		/// Places the link half way between its nodes.
		/// </summary>
		public void RefreshRenderer()
		{
			this.transform.position = 0.5f * (this.Tail.GalacticPosition + this.Tip.GalacticPosition);
		}
	}
}
