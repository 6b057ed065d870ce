/*
 * Models a circular sector with a center, a start and end angle kept in [0, 2π), and a maximum
 * radius. Setting an angle also stores its unit direction. StartSegment and EndSegment scale that
 * direction by the radius to give the two edges, and setting the radius stores its square for
 * Contains. Helper uses the edges and Contains to test hexagons against an arc.
 */
using UnityEngine;

namespace Cyrotor.Unity.Math
{
	/// <summary>
	/// Represents an arc from a center with a starting and ending angle in radians and an optional maximum radius.
	/// </summary>
	public class Arc
	{
		private float radius;

		private float squareRadius;

		private float startAngleInRad;

		private float endAngleInRad;

		private Vector2 startVector;

		private Vector2 endVector;

		/// <summary>
		/// The difference is not wrapped: for an arc that crosses angle zero, such as start 5.5 and
		/// end 0.5, this returns -5.0.
		/// </summary>
		public float AngleInRad
		{
			get
			{
				return endAngleInRad - startAngleInRad;
			}
		}

		/// <summary>
		/// Center of the arc.
		/// </summary>
		public Vector2 Center { get; private set; }

		/// <summary>
		/// End angle in radians given in the trigonometric rotation orientation.
		/// </summary>
		public float EndAngleInRad
		{
			get
			{
				return endAngleInRad;
			}
			private set
			{
				endAngleInRad = Helper.GetPositiveAngle(value);
				endVector = new Vector2(Mathf.Cos(endAngleInRad), Mathf.Sin(endAngleInRad));
			}
		}

		public Segment EndSegment
		{
			get
			{
				// An infinite radius is replaced by float.MaxValue as the edge length.
				if (float.IsPositiveInfinity(radius))
				{
					return new Segment(Center, Center + endVector * float.MaxValue);
				}
				return new Segment(Center, Center + endVector * radius);
			}
		}

		/// <summary>
		/// Maximum radius of the arc. PositiveInfinity defines an infinite arc.
		/// </summary>
		public float Radius
		{
			get
			{
				return radius;
			}
			private set
			{
				radius = value;
				// An infinite radius squared stays infinite, so an infinite arc never fails the
				// distance test in Contains.
				squareRadius = Mathf.Pow(radius, 2f);
			}
		}

		/// <summary>
		/// Start angle in radians given in the trigonometric rotation orientation.
		/// </summary>
		public float StartAngleInRad
		{
			get
			{
				return startAngleInRad;
			}
			private set
			{
				startAngleInRad = Helper.GetPositiveAngle(value);
				startVector = new Vector2(Mathf.Cos(startAngleInRad), Mathf.Sin(startAngleInRad));
			}
		}

		/// <summary>
		/// Segment initialized at the center of the arc, with the direction beginning at the starting angle of the arc and limited at the arc's radius.
		/// </summary>
		public Segment StartSegment
		{
			get
			{
				if (float.IsPositiveInfinity(radius))
				{
					return new Segment(Center, Center + startVector * float.MaxValue);
				}
				return new Segment(Center, Center + startVector * radius);
			}
		}

		/// <summary>
		/// Constructs an arc specified with a center, an exclusive starting and ending angles in radians following the trigonometric orientation and a positive radius.
		/// </summary>
		/// <param name="center">Arc's center position.</param>
		/// <param name="startAngleInRad">Exclusive starting angle in radians following the trigonometric orientation.</param>
		/// <param name="endAngleInRad">Exclusive ending angle in radians following the trigonometric orientation.</param>
		/// <param name="radius">Maximum radius of the arc. PositiveInfinity defines an infinite arc.</param>
		public Arc(Vector2 center, float startAngleInRad, float endAngleInRad, float radius)
		{
			Center = center;
			EndAngleInRad = endAngleInRad;
			StartAngleInRad = startAngleInRad;
			Radius = radius;
		}

		/// <summary>
		/// Determines whether a point is contained in this arc.
		/// </summary>
		/// <param name="point">Point tobe tested.</param>
		/// <returns>True if the point is contained in this arc.</returns>
		public bool Contains(Vector2 point)
		{
			Vector2 offset = point - Center;
			// Compares squared lengths, so no square root is needed.
			if (offset.sqrMagnitude > squareRadius)
			{
				return false;
			}
			float positiveAngle = Helper.GetPositiveAngle(Mathf.Atan2(offset.y, offset.x));
			// A start larger than the end means the arc wraps through zero, so a point counts as
			// inside if it is past the start or before the end. With start 4.71 and end 1.57, a
			// point at angle 0 is inside. Both bounds are inclusive.
			if (StartAngleInRad > EndAngleInRad)
			{
				return positiveAngle >= StartAngleInRad || positiveAngle <= EndAngleInRad;
			}
			return positiveAngle >= StartAngleInRad && positiveAngle <= EndAngleInRad;
		}

		public override string ToString()
		{
			return string.Format("Arc: center={0} start angle={1} end angle={2} radius={3}.", Center, startAngleInRad, endAngleInRad, radius);
		}
	}
}
