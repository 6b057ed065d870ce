using System;
using System.Linq;
using UnityEngine;

namespace Cyrotor.Unity.Math
{
	public static class Helper
	{
		public const float TwoPi = (float)System.Math.PI * 2f;

		public static float Determinant(Vector2 vector1, Vector2 vector2)
		{
			return vector1.x * vector2.y - vector1.y * vector2.x;
		}

		public static void GetAngleExtremities(float[] angles, out float minValueExtremity, out float maxValueExtremity)
		{
			if (angles == null || angles.Length == 0)
			{
				throw new ArgumentException("angles must be a valid array of angles.", "angles");
			}
			float num = angles[0];
			float num2 = angles[0];
			float num3 = 0f;
			for (int i = 0; i < angles.Length; i++)
			{
				for (int j = i + 1; j < angles.Length; j++)
				{
					float num4 = Mathf.Abs(Mathf.DeltaAngle(angles[i] * 57.29578f, angles[j] * 57.29578f));
					if (num4 > num3)
					{
						num3 = num4;
						num = angles[i];
						num2 = angles[j];
					}
				}
			}
			minValueExtremity = Mathf.Min(num, num2);
			maxValueExtremity = Mathf.Max(num, num2);
		}

		public static float GetPositiveAngle(float angleInRad)
		{
			int num = Mathf.FloorToInt(angleInRad / TwoPi);
			return angleInRad - (float)num * TwoPi;
		}

		public static bool IsAngleBewteen(float extremity1, float extremity2, float angle)
		{
			float num = Mathf.Abs(Mathf.DeltaAngle(extremity1 * 57.29578f, extremity2 * 57.29578f));
			float num2 = Mathf.Abs(Mathf.DeltaAngle(angle * 57.29578f, extremity1 * 57.29578f));
			float num3 = Mathf.Abs(Mathf.DeltaAngle(angle * 57.29578f, extremity2 * 57.29578f));
			return num2 <= num && num3 <= num;
		}

		public static bool IsHexagonIntersectArc(Arc arc, Vector2 hexagonCenter)
		{
			if (IsHexagonIntersectSegment(hexagonCenter, arc.StartSegment) || IsHexagonIntersectSegment(hexagonCenter, arc.EndSegment))
			{
				return true;
			}
			for (int i = 0; i < Hexagon.One.Points.Length; i++)
			{
				Vector2 vector = hexagonCenter + Hexagon.One.Points[i];
				if (arc.Contains(vector))
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsHexagonIntersectLine(Vector2 hexagonCenter, Segment lineSegment)
		{
			Vector2 vector = lineSegment.Vector;
			Vector2 vector2 = hexagonCenter + Hexagon.One.Points[0] - lineSegment.ExtremityPoint1;
			float num = Determinant(vector, vector2);
			int num2 = (num > 0f) ? 1 : ((num < 0.0) ? (-1) : 0);
			if (num2 == 0)
			{
				return true;
			}
			for (int i = 1; i < Hexagon.One.Points.Length; i++)
			{
				vector2 = hexagonCenter + Hexagon.One.Points[i] - lineSegment.ExtremityPoint1;
				num = Determinant(vector, vector2);
				int num3 = (num > 0f) ? 1 : ((num < 0.0) ? (-1) : 0);
				if (num3 == 0 || num3 != num2)
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsHexagonIntersectSegment(Vector2 hexagonCenter, Segment segment)
		{
			float num = 0f;
			float num2 = 1f;
			Vector2 vector = segment.Vector;
			for (int i = 0; i < Hexagon.One.Points.Length; i++)
			{
				int num3 = (i + 1) % Hexagon.One.Points.Length;
				Vector2 vector2 = hexagonCenter + Hexagon.One.Points[i];
				Vector2 vector3 = Hexagon.One.Points[num3] - Hexagon.One.Points[i];
				Vector2 vector4 = segment.ExtremityPoint1 - vector2;
				float num4 = Determinant(vector3, vector4);
				float num5 = (0f - Determinant(vector3, vector));
				if (Mathf.Abs(num5) < 0.000000009999999939225290)
				{
					if (num4 < 0f)
					{
						return false;
					}
				}
				else
				{
					float num6 = num4 / num5;
					if (num5 < 0f)
					{
						if (num6 > num)
						{
							num = num6;
							if (num > num2)
							{
								return false;
							}
						}
					}
					else if (num6 < num2)
					{
						num2 = num6;
						if (num2 < num)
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
