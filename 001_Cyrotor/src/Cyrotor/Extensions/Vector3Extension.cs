/*
 * Provides Vector3 helpers that reorder components into Vector2, Vector3 or Vector4 values, plus a
 * plane-axis intersection. The two-argument XY, XZ and YZ replace two components with a Vector2
 * and keep the third. Most swizzles log an error on every call; XY, XZY, XYZ0 and XYZ1 do not.
 */
namespace Cyrotor.Extensions
{
    using UnityEngine;

	public static class Vector3Extension
	{
		/// <summary>
		/// Treats vector as the normal of a plane through intersectionPoint (normal·x + k = 0) and
		/// returns where that plane crosses the first axis whose component exceeds epsilon. For
		/// example, normal (1,0,0) and point (3,5,7) give k=-3 and (3,0,0). A negative component is
		/// passed over, so the next axis is tried.
		/// </summary>
		public static Vector3 GetPerpendicularVector(this Vector3 vector, Vector3 intersectionPoint)
		{
			float k = -(vector.x * intersectionPoint.x + vector.y * intersectionPoint.y + vector.z * intersectionPoint.z);
			Vector3 crosspoint;
			if (vector.x > float.Epsilon)
			{
				crosspoint = new Vector3(-k / vector.x, 0f, 0f);
			}
			else if (vector.y > float.Epsilon)
			{
				crosspoint = new Vector3(0f, -k / vector.y, 0f);
			}
			else
			{
				crosspoint = new Vector3(0f, 0f, -k / vector.z);
			}

			return crosspoint;
		}

		public static Vector2 XY(this Vector3 vector)
		{
			return new Vector2(vector.x, vector.y);
		}

        public static Vector2 XZ(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector2(vector.x, vector.z);
        }

        public static Vector2 YX(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector2(vector.y, vector.x);
        }

        public static Vector2 YZ(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector2(vector.y, vector.z);
        }

        public static Vector2 ZX(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector2(vector.z, vector.x);
        }

        public static Vector2 ZY(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector2(vector.z, vector.y);
        }

        public static Vector3 XZY(this Vector3 vector)
		{
			return new Vector3(vector.x, vector.z, vector.y);
		}

        public static Vector3 YXZ(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.y, vector.x, vector.z);
        }

        public static Vector3 YZX(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.y, vector.z, vector.x);
        }

        public static Vector3 ZXY(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.z, vector.x, vector.y);
        }

        public static Vector3 ZYX(this Vector3 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.z, vector.y, vector.x);
        }

        /// <summary>
        /// For example, (1,2,3).XY((8,9)) gives (8,9,3).
        /// </summary>
        public static Vector3 XY(this Vector3 thisVector, Vector2 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.x, vector.y, thisVector.z);
        }

        /// <summary>
        /// For example, (1,2,3).XZ((8,9)) gives (8,2,9).
        /// </summary>
        public static Vector3 XZ(this Vector3 thisVector, Vector2 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(vector.x, thisVector.y, vector.y);
        }

        /// <summary>
        /// For example, (1,2,3).YZ((8,9)) gives (1,8,9).
        /// </summary>
        public static Vector3 YZ(this Vector3 thisVector, Vector2 vector)
        {
            Diagnostics.LogError("Vector Swizzle Unchecked");
            return new Vector3(thisVector.x, vector.x, vector.y);
        }

        public static Vector4 XYZ0(this Vector3 vector)
		{
			return new Vector4(vector.x, vector.y, vector.z, 0.0f);
		}

		public static Vector4 XYZ1(this Vector3 vector)
		{
			return new Vector4(vector.x, vector.y, vector.z, 1.0f);
		}
	}
}
