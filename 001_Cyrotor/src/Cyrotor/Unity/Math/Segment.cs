/*
 * A segment stored as two end points, with the vector from the first to the second and its length
 * kept alongside. Each setter recomputes both, so they always match the current end points.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Cyrotor.Unity.Math
{
	public struct Segment
	{
		private Vector2 extremityPoint1;

		private Vector2 extremityPoint2;

		private Vector2 point1ToPoint2;

		private float length;

		public Vector2 ExtremityPoint1
		{
			get
			{
				return extremityPoint1;
			}
			set
			{
				extremityPoint1 = value;
				point1ToPoint2 = extremityPoint2 - extremityPoint1;
				length = point1ToPoint2.magnitude;
			}
		}

		public Vector2 ExtremityPoint2
		{
			get
			{
				return extremityPoint2;
			}
			set
			{
				extremityPoint2 = value;
				point1ToPoint2 = extremityPoint2 - extremityPoint1;
				length = point1ToPoint2.magnitude;
			}
		}

		public float Length
		{
			get
			{
				return length;
			}
		}

		public Vector2 Origin
		{
			get
			{
				return extremityPoint1;
			}
		}

		public Vector2 Vector
		{
			get
			{
				return point1ToPoint2;
			}
		}

		public Segment(Vector2 extremityPoint1, Vector2 extremityPoint2)
		{
			this.extremityPoint1 = extremityPoint1;
			this.extremityPoint2 = extremityPoint2;
			point1ToPoint2 = extremityPoint2 - extremityPoint1;
			length = point1ToPoint2.magnitude;
		}

		/// <summary>
		/// Computes the intersection of the shape with the specified circle. The value is a intersection "percentage" that represents how much the has been intersected. On way to use this result is to cap the segment at the intersection with circle: (cappedSegment = segment * intersectionPercent).
		/// </summary>
		/// <param name="circle">Circle intersecting the shape.</param>
		/// <returns>Intersection rate, or 0f if not intersection occur.</returns>
		public float ComputeCircleIntersectionPercent(Circle circle)
		{
			// Solves |Origin + t·Vector − center|² = radius² for t, where t in [0, 1] covers the
			// segment, then clamps both roots to [0, 1] and adds them. For (0,0) to (2,0) and a
			// unit circle at the origin, the roots are 0.5 and −0.5, giving 0.5. A tangent, no
			// crossing or a zero-length segment gives a discriminant of 0 or less and returns 0.
			float result = 0f;
			Vector2 circleToOrigin = Origin - circle.Center;
			float a = point1ToPoint2.sqrMagnitude;
			float b = 2f * Vector2.Dot(point1ToPoint2, circleToOrigin);
			float c = circleToOrigin.sqrMagnitude - circle.Radius * circle.Radius;
			float discriminant = b * b - 4f * a * c;
			if (discriminant > 0f)
			{
				float discriminantRoot = (float)System.Math.Sqrt(discriminant);
				float firstRoot = (0f - b + discriminantRoot) / (2f * a);
				float secondRoot = (0f - b - discriminantRoot) / (2f * a);
				result = System.Math.Abs(System.Math.Max(System.Math.Min(firstRoot, 1f), 0f) + System.Math.Max(System.Math.Min(secondRoot, 1f), 0f));
			}
			return result;
		}
	}
}
