/*
 * Angle and hexagon geometry tests used with Arc, Segment and Hexagon. Angles are in radians, but
 * the comparisons convert to degrees because Mathf.DeltaAngle returns the shortest signed
 * difference in degrees. The hexagon tests always place the unit Hexagon.One at the given center.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Cyrotor.Unity.Math
{
	public static class Helper
	{
		public const float TwoPi = (float)System.Math.PI * 2f;

		/// <summary>
		/// The z component of the 2D cross product, which is positive when vector2 lies
		/// counterclockwise from vector1.
		/// </summary>
		public static float Determinant(Vector2 vector1, Vector2 vector2)
		{
			return vector1.x * vector2.y - vector1.y * vector2.x;
		}

		/// <summary>
		/// Tries every pair and keeps the two angles farthest apart along the shorter way round,
		/// returned in order of raw value. For 0.1, 1.0 and 3.0 it returns 0.1 and 3.0. A single
		/// angle is returned twice, and a null or empty array throws.
		/// </summary>
		public static void GetAngleExtremities(float[] angles, out float minValueExtremity, out float maxValueExtremity)
		{
			if (angles == null || angles.Length == 0)
			{
				throw new ArgumentException("angles must be a valid array of angles.", "angles");
			}
			float widestFirst = angles[0];
			float widestSecond = angles[0];
			float widestGap = 0f;
			for (int i = 0; i < angles.Length; i++)
			{
				for (int j = i + 1; j < angles.Length; j++)
				{
					float gap = Mathf.Abs(Mathf.DeltaAngle(angles[i] * Mathf.Rad2Deg, angles[j] * Mathf.Rad2Deg));
					if (gap > widestGap)
					{
						widestGap = gap;
						widestFirst = angles[i];
						widestSecond = angles[j];
					}
				}
			}
			minValueExtremity = Mathf.Min(widestFirst, widestSecond);
			maxValueExtremity = Mathf.Max(widestFirst, widestSecond);
		}

		public static float GetPositiveAngle(float angleInRad)
		{
			// Removes whole turns so the result falls in [0, 2π). For -1 the floor gives -1 turns,
			// so the result is about 5.283.
			int turns = Mathf.FloorToInt(angleInRad / TwoPi);
			return angleInRad - turns * TwoPi;
		}

		public static bool IsAngleBewteen(float extremity1, float extremity2, float angle)
		{
			// The angle lies between the ends when it is no farther from either end than the ends
			// are from each other. With ends 0 and π/2, π/4 is inside (45° from each) and π is not
			// (180° from 0).
			float arcWidth = Mathf.Abs(Mathf.DeltaAngle(extremity1 * Mathf.Rad2Deg, extremity2 * Mathf.Rad2Deg));
			float gapToFirst = Mathf.Abs(Mathf.DeltaAngle(angle * Mathf.Rad2Deg, extremity1 * Mathf.Rad2Deg));
			float gapToSecond = Mathf.Abs(Mathf.DeltaAngle(angle * Mathf.Rad2Deg, extremity2 * Mathf.Rad2Deg));
			return gapToFirst <= arcWidth && gapToSecond <= arcWidth;
		}

		public static bool IsHexagonIntersectArc(Arc arc, Vector2 hexagonCenter)
		{
			// The hexagon meets the arc if either edge segment crosses it or any corner of the
			// hexagon lies inside the arc.
			if (IsHexagonIntersectSegment(hexagonCenter, arc.StartSegment) || IsHexagonIntersectSegment(hexagonCenter, arc.EndSegment))
			{
				return true;
			}
			for (int i = 0; i < Hexagon.One.Points.Length; i++)
			{
				Vector2 corner = hexagonCenter + Hexagon.One.Points[i];
				if (arc.Contains(corner))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Treats the segment as an infinite line. The line meets the hexagon if a corner lies on
		/// it or the corners fall on both sides.
		/// </summary>
		public static bool IsHexagonIntersectLine(Vector2 hexagonCenter, Segment lineSegment)
		{
			Vector2 lineVector = lineSegment.Vector;
			Vector2 toCorner = hexagonCenter + Hexagon.One.Points[0] - lineSegment.ExtremityPoint1;
			float cross = Determinant(lineVector, toCorner);
			int firstSide = (cross > 0f) ? 1 : ((cross < 0.0) ? (-1) : 0);
			if (firstSide == 0)
			{
				return true;
			}
			for (int i = 1; i < Hexagon.One.Points.Length; i++)
			{
				toCorner = hexagonCenter + Hexagon.One.Points[i] - lineSegment.ExtremityPoint1;
				cross = Determinant(lineVector, toCorner);
				int side = (cross > 0f) ? 1 : ((cross < 0.0) ? (-1) : 0);
				if (side == 0 || side != firstSide)
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsHexagonIntersectSegment(Vector2 hexagonCenter, Segment segment)
		{
			// Clips the segment's parameter range [0, 1] against each hexagon edge. The corners
			// run counterclockwise, so a non-negative numerator puts the start point on the inner
			// side of that edge.
			float tEnter = 0f;
			float tLeave = 1f;
			Vector2 segmentVector = segment.Vector;
			for (int i = 0; i < Hexagon.One.Points.Length; i++)
			{
				int nextIndex = (i + 1) % Hexagon.One.Points.Length;
				Vector2 corner = hexagonCenter + Hexagon.One.Points[i];
				Vector2 edge = Hexagon.One.Points[nextIndex] - Hexagon.One.Points[i];
				Vector2 cornerToStart = segment.ExtremityPoint1 - corner;
				float numerator = Determinant(edge, cornerToStart);
				float denominator = (0f - Determinant(edge, segmentVector));
				// When the edge and the segment are nearly parallel, the segment is entirely
				// outside if its start point is outside this edge.
				if (Mathf.Abs(denominator) < 0.000000009999999939225290)
				{
					if (numerator < 0f)
					{
						return false;
					}
				}
				else
				{
					float tHit = numerator / denominator;
					// A negative denominator means the segment enters across this edge, which
					// raises tEnter; otherwise it leaves, which lowers tLeave. Once the range is
					// empty there is no intersection.
					if (denominator < 0f)
					{
						if (tHit > tEnter)
						{
							tEnter = tHit;
							if (tEnter > tLeave)
							{
								return false;
							}
						}
					}
					else if (tHit < tLeave)
					{
						tLeave = tHit;
						if (tLeave < tEnter)
						{
							return false;
						}
					}
				}
			}
			return true;
		}
	}
}
