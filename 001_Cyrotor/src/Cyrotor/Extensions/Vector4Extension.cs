/*
 * Swizzle helpers for Unity's Vector4. The getters copy the named components, in the named order,
 * into a new Vector2, Vector3 or Vector4. The overloads that take a second vector return a copy of
 * the receiver with the named slots filled from that vector's components in order. Only XY, ZW and
 * XYZ, in both getter and setter form, skip the Diagnostics.LogError call with "Vector Swizzle
 * Unchecked"; every other method writes it on each call. The receiver is passed by value, so no
 * method changes the caller's vector.
 */
using UnityEngine;

namespace Cyrotor.Extensions
{
	/// <summary>
	/// Being static, each method binds as an extension on a Vector4 value; the letters in a name
	/// list the source components in the order they fill the result.
	/// </summary>
	public static class Vector4Extension
	{
		/// <summary>
		/// (1, 2, 3, 4).XY() gives (1, 2); this is one of the six members that write no log.
		/// </summary>
		public static Vector2 XY(this Vector4 vector)
		{
			return new Vector2(vector.x, vector.y);
		}
		/// <summary>
		/// Skips y: (1, 2, 3, 4) gives (1, 3), and each call writes one error entry before
		/// returning.
		/// </summary>
		public static Vector2 XZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.x, vector.z);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (1, 4).
		/// </summary>
		public static Vector2 XW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.x, vector.w);
		}
		/// <summary>
		/// Swaps the order: (1, 2, 3, 4) gives (2, 1).
		/// </summary>
		public static Vector2 YX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.y, vector.x);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (2, 3).
		/// </summary>
		public static Vector2 YZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.y, vector.z);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (2, 4).
		/// </summary>
		public static Vector2 YW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.y, vector.w);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (3, 1).
		/// </summary>
		public static Vector2 ZX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.z, vector.x);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (3, 2).
		/// </summary>
		public static Vector2 ZY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.z, vector.y);
		}
		/// <summary>
		/// Takes the last two components without logging: (1, 2, 3, 4) gives (3, 4), and the ZW
		/// overload further down writes the same slots back.
		/// </summary>
		public static Vector2 ZW(this Vector4 vector)
		{
			return new Vector2(vector.z, vector.w);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (4, 1).
		/// </summary>
		public static Vector2 WX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.w, vector.x);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (4, 2).
		/// </summary>
		public static Vector2 WY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.w, vector.y);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (4, 3).
		/// </summary>
		public static Vector2 WZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector2(vector.w, vector.z);
		}

		/// <summary>
		/// Drops w without logging: (1, 2, 3, 4) gives (1, 2, 3).
		/// </summary>
		public static Vector3 XYZ(this Vector4 vector)
		{
			return new Vector3(vector.x, vector.y, vector.z);
		}
		/// <summary>
		/// The three-letter getters cover all 24 ordered triples of distinct components, and every
		/// one except XYZ logs; (1, 2, 3, 4).XYW() gives (1, 2, 4).
		/// </summary>
		public static Vector3 XYW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.x, vector.y, vector.w);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (1, 3, 2).
		/// </summary>
		public static Vector3 XZY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.x, vector.z, vector.y);
		}
		public static Vector3 XZW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.x, vector.z, vector.w);
		}
		public static Vector3 XWY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.x, vector.w, vector.y);
		}
		public static Vector3 XWZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.x, vector.w, vector.z);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (2, 1, 3).
		/// </summary>
		public static Vector3 YXZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.y, vector.x, vector.z);
		}
		public static Vector3 YXW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.y, vector.x, vector.w);
		}
		public static Vector3 YZX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.y, vector.z, vector.x);
		}
		public static Vector3 YZW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.y, vector.z, vector.w);
		}
		public static Vector3 YWX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.y, vector.w, vector.x);
		}
		public static Vector3 YWZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.y, vector.w, vector.z);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (3, 1, 2).
		/// </summary>
		public static Vector3 ZXY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.z, vector.x, vector.y);
		}
		public static Vector3 ZXW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.z, vector.x, vector.w);
		}
		public static Vector3 ZYX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.z, vector.y, vector.x);
		}
		public static Vector3 ZYW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.z, vector.y, vector.w);
		}
		public static Vector3 ZWX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.z, vector.w, vector.x);
		}
		public static Vector3 ZWY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.z, vector.w, vector.y);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (4, 1, 2).
		/// </summary>
		public static Vector3 WXY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.w, vector.x, vector.y);
		}
		public static Vector3 WXZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.w, vector.x, vector.z);
		}
		public static Vector3 WYX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.w, vector.y, vector.x);
		}
		public static Vector3 WYZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.w, vector.y, vector.z);
		}
		public static Vector3 WZX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.w, vector.z, vector.x);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (4, 3, 2).
		/// </summary>
		public static Vector3 WZY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector3(vector.w, vector.z, vector.y);
		}

		/// <summary>
		/// Keeps the source order, so the result equals the input, yet it still logs like the other
		/// four-letter forms.
		/// </summary>
		public static Vector4 XYZW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, vector.y, vector.z, vector.w);
		}
		/// <summary>
		/// The 24 four-letter getters are all orderings of the four components, each used once; (1,
		/// 2, 3, 4).XYWZ() gives (1, 2, 4, 3).
		/// </summary>
		public static Vector4 XYWZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, vector.y, vector.w, vector.z);
		}
		public static Vector4 XZYW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, vector.z, vector.y, vector.w);
		}
		public static Vector4 XZWY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, vector.z, vector.w, vector.y);
		}
		public static Vector4 XWYZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, vector.w, vector.y, vector.z);
		}
		public static Vector4 XWZY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, vector.w, vector.z, vector.y);
		}
		public static Vector4 YXZW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.y, vector.x, vector.z, vector.w);
		}
		public static Vector4 YXWZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.y, vector.x, vector.w, vector.z);
		}
		/// <summary>
		/// (1, 2, 3, 4) gives (2, 3, 1, 4).
		/// </summary>
		public static Vector4 YZXW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.y, vector.z, vector.x, vector.w);
		}
		public static Vector4 YZWX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.y, vector.z, vector.w, vector.x);
		}
		public static Vector4 YWXZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.y, vector.w, vector.x, vector.z);
		}
		public static Vector4 YWZX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.y, vector.w, vector.z, vector.x);
		}
		public static Vector4 ZXYW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.z, vector.x, vector.y, vector.w);
		}
		public static Vector4 ZXWY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.z, vector.x, vector.w, vector.y);
		}
		public static Vector4 ZYXW(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.z, vector.y, vector.x, vector.w);
		}
		public static Vector4 ZYWX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.z, vector.y, vector.w, vector.x);
		}
		/// <summary>
		/// Swaps the halves: (1, 2, 3, 4) gives (3, 4, 1, 2).
		/// </summary>
		public static Vector4 ZWXY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.z, vector.w, vector.x, vector.y);
		}
		public static Vector4 ZWYX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.z, vector.w, vector.y, vector.x);
		}
		public static Vector4 WXYZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.w, vector.x, vector.y, vector.z);
		}
		public static Vector4 WXZY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.w, vector.x, vector.z, vector.y);
		}
		public static Vector4 WYXZ(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.w, vector.y, vector.x, vector.z);
		}
		public static Vector4 WYZX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.w, vector.y, vector.z, vector.x);
		}
		public static Vector4 WZXY(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.w, vector.z, vector.x, vector.y);
		}
		/// <summary>
		/// Full reversal: (1, 2, 3, 4) gives (4, 3, 2, 1).
		/// </summary>
		public static Vector4 WZYX(this Vector4 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.w, vector.z, vector.y, vector.x);
		}

		/// <summary>
		/// Shares its name with the XY getter, and C# picks this overload when an argument is
		/// passed. It returns a new Vector4 that must be assigned back, because the receiver is a
		/// copy: (1, 2, 3, 4).XY(new Vector2(9, 8)) gives (9, 8, 3, 4).
		/// </summary>
		public static Vector4 XY(this Vector4 thisVector, Vector2 vector)
		{
			return new Vector4(vector.x, vector.y, thisVector.z, thisVector.w);
		}
		/// <summary>
		/// vector.x lands in x and vector.y in z: (1, 2, 3, 4).XZ(new Vector2(9, 8)) gives (9, 2,
		/// 8, 4).
		/// </summary>
		public static Vector4 XZ(this Vector4 thisVector, Vector2 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, thisVector.y, vector.y, thisVector.w);
		}
		/// <summary>
		/// (1, 2, 3, 4).XW(new Vector2(9, 8)) gives (9, 2, 3, 8).
		/// </summary>
		public static Vector4 XW(this Vector4 thisVector, Vector2 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, thisVector.y, thisVector.z, vector.y);
		}
		/// <summary>
		/// (1, 2, 3, 4).YZ(new Vector2(9, 8)) gives (1, 9, 8, 4).
		/// </summary>
		public static Vector4 YZ(this Vector4 thisVector, Vector2 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(thisVector.x, vector.x, vector.y, thisVector.w);
		}
		/// <summary>
		/// (1, 2, 3, 4).YW(new Vector2(9, 8)) gives (1, 9, 3, 8).
		/// </summary>
		public static Vector4 YW(this Vector4 thisVector, Vector2 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(thisVector.x, vector.x, thisVector.z, vector.y);
		}
		/// <summary>
		/// Replaces z and w without logging: (1, 2, 3, 4).ZW(new Vector2(9, 8)) gives (1, 2, 9, 8).
		/// </summary>
		public static Vector4 ZW(this Vector4 thisVector, Vector2 vector)
		{
			return new Vector4(thisVector.x, thisVector.y, vector.x, vector.y);
		}

		/// <summary>
		/// Only w survives from the receiver: (1, 2, 3, 4).XYZ(new Vector3(7, 8, 9)) gives (7, 8,
		/// 9, 4), with no log.
		/// </summary>
		public static Vector4 XYZ(this Vector4 thisVector, Vector3 vector)
		{
			return new Vector4(vector.x, vector.y, vector.z, thisVector.w);
		}
		/// <summary>
		/// The Vector3's z goes to w while the receiver keeps its z, so the same inputs give (7, 8,
		/// 3, 9).
		/// </summary>
		public static Vector4 XYW(this Vector4 thisVector, Vector3 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, vector.y, thisVector.z, vector.z);
		}
		/// <summary>
		/// (1, 2, 3, 4).XZW(new Vector3(7, 8, 9)) gives (7, 2, 8, 9).
		/// </summary>
		public static Vector4 XZW(this Vector4 thisVector, Vector3 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(vector.x, thisVector.y, vector.y, vector.z);
		}
		/// <summary>
		/// (1, 2, 3, 4).YZW(new Vector3(7, 8, 9)) gives (1, 7, 8, 9).
		/// </summary>
		public static Vector4 YZW(this Vector4 thisVector, Vector3 vector)
		{
			Diagnostics.LogError("Vector Swizzle Unchecked");
			return new Vector4(thisVector.x, vector.x, vector.y, vector.z);
		}
	}
}
