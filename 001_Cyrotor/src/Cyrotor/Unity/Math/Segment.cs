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
			float result = 0f;
			Vector2 vector = Origin - circle.Center;
			float num = point1ToPoint2.sqrMagnitude;
			float b = 2f * Vector2.Dot(point1ToPoint2, vector);
			float num2 = vector.sqrMagnitude - circle.Radius * circle.Radius;
			float num3 = b * b - 4f * num * num2;
			if (num3 > 0f)
			{
				float num4 = (float)System.Math.Sqrt(num3);
				float num5 = (0f - b + num4) / (2f * num);
				float num6 = (0f - b - num4) / (2f * num);
				result = System.Math.Abs(System.Math.Max(System.Math.Min(num5, 1f), 0f) + System.Math.Max(System.Math.Min(num6, 1f), 0f));
			}
			return result;
		}
	}
}
