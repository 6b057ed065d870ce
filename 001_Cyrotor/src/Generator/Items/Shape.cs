using UnityEngine;

namespace Generator.Items
{
	/// <summary>
	/// A region of the galaxy plane in which nodes are placed.
	/// </summary>
	public abstract class Shape : Item
	{
		/// <summary>
		/// Set once the shape's bounds have been worked out.
		/// </summary>
		public bool HasBoundsComputed { get; protected set; }

		public abstract Bounds Bounds { get; }

		public abstract float TotalArea { get; }

		public abstract bool Contains(Vector2 position);

		/// <summary>
		/// How deep inside the shape a position is: 1 at its heart, 0 on its edge, below 0
		/// outside.
		/// </summary>
		public abstract float InsideFactor(Vector2 position);

		public abstract void ApplyScaleFactor(float sf);

		/// <summary>
		/// The innermost shape holding the position; a shape with no sub-shapes gives itself, or
		/// null where it does not hold the position.
		/// </summary>
		public virtual Shape FindSubsidiaryShapeAtPosition(Vector2 position)
		{
			return this.Contains(position) ? this : null;
		}
	}
}
