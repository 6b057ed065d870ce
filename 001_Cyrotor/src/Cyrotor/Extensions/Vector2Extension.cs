/*
 * Provides angle helpers, component swizzles that widen or reorder a Vector2, and a
 * point-to-segment distance. The swizzles that swap x and y log an error on each call before
 * returning.
 */
namespace Cyrotor.Extensions
{
    using System;

    using UnityEngine;

	public static class Vector2Extension
	{
		public const float TwoPi = 2 * Mathf.PI;

		public static float Angle(this Vector2 vector)
		{
			return Mathf.Atan2(vector.y, vector.x);
		}

		/// <summary>
		/// Atan2 gives a value between -π and π. A negative angle gets n = -1, so 2π is added: for
		/// example, -π/2 becomes 3π/2, while non-negative angles keep n = 0.
		/// </summary>
		public static float PositiveAngle(this Vector2 vector)
		{
			float angle = Mathf.Atan2(vector.y, vector.x);
			int n = Mathf.FloorToInt(angle / TwoPi);
			return angle - n * TwoPi;
		}

        public static Vector2 YX(this Vector2 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector2(vector.y, vector.x);
        }

        public static Vector3 XY0(this Vector2 vector)
		{
			return new Vector3(vector.x, vector.y, 0.0f);
		}

        public static Vector3 XY1(this Vector2 vector)
		{
			return new Vector3(vector.x, vector.y, 1.0f);
		}

        public static Vector3 YX0(this Vector2 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.y, vector.x, 0.0f);
        }

        public static Vector3 YX1(this Vector2 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.y, vector.x, 1.0f);
        }

        public static Vector4 XY00(this Vector2 vector)
		{
			return new Vector4(vector.x, vector.y, 0.0f, 0.0f);
		}

		public static Vector4 XY10(this Vector2 vector)
		{
			return new Vector4(vector.x, vector.y, 1.0f, 0.0f);
		}

		public static Vector4 XY01(this Vector2 vector)
		{
			return new Vector4(vector.x, vector.y, 0.0f, 1.0f);
		}

		public static Vector4 XY11(this Vector2 vector)
		{
			return new Vector4(vector.x, vector.y, 1.0f, 1.0f);
		}

        /// <summary>
        /// The point is projected onto the line through v and w, and t is clamped so that points
        /// beyond an end measure to that endpoint. For example, v=(0,0), w=(2,0), p=(3,1) gives
        /// t=1.5, clamped to 1, and distance √2. A zero-length segment measures to v.
        /// </summary>
        public static float DistanceToSegment(this Vector2 p, Vector2 v, Vector2 w)
        {
            Vector2 vectorWV = w - v;
            float l2 = vectorWV.sqrMagnitude;

            if (Math.Abs(l2) < float.Epsilon)
            {
                return (v - p).magnitude;
            }

            float t = Mathf.Clamp01(Vector2.Dot(p - v, vectorWV) / l2);

            Vector2 projection = v + t * vectorWV;
            return Vector2.Distance(p, projection);
        }
	}
}
