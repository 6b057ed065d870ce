/*
 * Unity component that requires a ProfilerData on the same object and exposes inspector settings
 * for a GUI skin, an 800 by 600 window at (20, 20), shortcut key V and a summary update frequency
 * of 20. Its static helpers write integers, two-decimal floats and byte sizes into a StringBuilder
 * through one shared 16-character buffer, and pick types whose full names match a search text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Cyrotor.Unity.Profiling
{
	#region Internal

	[RequireComponent(typeof(ProfilerData))]
	internal class ProfilerViewer : MonoBehaviour
	{
		[SerializeField]
		private GUISkin skin;

		[SerializeField]
		Rect windowRect = new Rect(20, 20, 800, 600);

		[SerializeField]
		KeyCode shortcutKey = KeyCode.V;

		[SerializeField]
		int updateSummaryContentFrequency = 20;

		/// <summary>
		/// Writes digits backwards from the end of the shared buffer, then appends the filled tail
		/// in one call: 305 stores '5', '0', '3' at indices 15, 14, 13 and appends 3 chars. Zero is
		/// handled apart because the loop would emit nothing. Callers here pass only non-negative
		/// values.
		/// </summary>
		static void AppendIntNoAlloc(StringBuilder stringBuilder, int value)
        {
			int i = buffer.Length;
			if (value != 0)
			{
				while (value != 0)
				{
					int digit = value % 10;
					--i; // buffer size is rather high, I doubt we need to test here!
					buffer[i] = (char)('0' + digit);
					value = value / 10;
				}

				stringBuilder.Append(buffer, i, buffer.Length - i);
			}
			else
				stringBuilder.Append('0');
        }

		/// <summary>
		/// Prints sign, integer part and two truncated decimals: -2.5 gives "-2.50", and 2.0 gives
		/// floorD 0, so a padding '0' plus the appended '0' yield "2.00".
		/// </summary>
		static void AppendFloatNoAlloc(StringBuilder stringBuilder, float value)
        {
			bool isPositive = value >= 0;
			float abs = Mathf.Abs(value);
			int floorI = Mathf.FloorToInt(abs);
			int floorD = Mathf.FloorToInt((abs - floorI) * 100.0f);

			if (!isPositive)
				stringBuilder.Append('-');

			AppendIntNoAlloc(stringBuilder, floorI);
			stringBuilder.Append('.');
			if (floorD < 10)
				stringBuilder.Append('0');
			AppendIntNoAlloc(stringBuilder, floorD);
		}

		/// <summary>
		/// Picks the largest unit whose magnitude is strictly above 1, dividing by 1024 per step:
		/// 1536 gives "1.50 kB", while exactly 1024 stays "1024.00 B".
		/// </summary>
		static void PrettyPrintMemorySize(StringBuilder stringBuilder, string prefix, float size)
        {
			float kilobytes = size / 1024.0f;
			float megabytes = kilobytes / 1024.0f;
			float gigabytes = megabytes / 1024.0f;

			stringBuilder.Append(prefix);

			if (System.Math.Abs(gigabytes) > 1.0f)
			{
				AppendFloatNoAlloc(stringBuilder, gigabytes);
				stringBuilder.Append(" gB");
			}
			else if (System.Math.Abs(megabytes) > 1.0f)
            {
				AppendFloatNoAlloc(stringBuilder, megabytes);
				stringBuilder.Append(" mB");
            }
			else if (System.Math.Abs(kilobytes) > 1.0f)
			{
				AppendFloatNoAlloc(stringBuilder, kilobytes);
				stringBuilder.Append(" kB");
			}
			else
            {
				AppendFloatNoAlloc(stringBuilder, size);
				stringBuilder.Append(" B");
            }
        }

		static string PrettyPrintMemorySize(float size)
        {
			StringBuilder stringBuilder = new StringBuilder();
			PrettyPrintMemorySize(stringBuilder, string.Empty, size);

			return stringBuilder.ToString();
		}

		/// <summary>
		/// An exact case-insensitive full-name match returns at once as a one-element array,
		/// dropping any earlier partial matches; otherwise every type whose full name contains the
		/// text is returned, or an empty array.
		/// </summary>
		static Type[] NearestTypes(string name, Type[] types)
        {
			List<Type> list = new List<Type>();
			for (int iType = 0; iType < types.Length; ++iType)
            {
				if (string.Equals(types[iType].FullName, name, StringComparison.InvariantCultureIgnoreCase))
					return new Type[] { types[iType] };

				if (types[iType].FullName.IndexOf(name, StringComparison.InvariantCultureIgnoreCase) >= 0)
					list.Add(types[iType]);
            }
			
			return list.ToArray();
        }

		static char[] buffer = new char[16];
	}

	#endregion Internal
} // namespace Cyrotor.Unity.Profiling
