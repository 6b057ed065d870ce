/*
 * Resolves an enum type named LodContextIndex and exposes its member names for LOD context
 * indices. TypeOfLodContext finds the type once and caches it. LodContextNames caches that enum's
 * names, and ToString maps an index to a name.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	public static class LodContext
	{
		private enum _DefaultLodContextEnum
		{
			Default = 0,
			LodContext1 = 1,
			LodContext2 = 2,
			LodContext3 = 3,
			LodContext4 = 4
		}

		public class LodContextAttribute : PropertyAttribute
		{
		}

		private static readonly string LodContextTypename;

		private static Type typeOfLodContext;

		private static string[] rendererContextNames;

		static LodContext()
		{
			LodContextTypename = "LodContextIndex";
			typeOfLodContext = null;
			rendererContextNames = null;
		}

		/// <summary>
		/// Type.GetType with a bare name searches only the calling assembly and mscorlib. The loop
		/// then scans every loaded assembly for a type with that name and no namespace. If none is
		/// found, an error is logged and the private enum is used.
		/// </summary>
		public static Type TypeOfLodContext()
		{
			if (typeOfLodContext == null)
			{
				typeOfLodContext = Type.GetType(LodContextTypename);
				if (typeOfLodContext == null)
				{
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					for (int i = 0; i < assemblies.Length; i++)
					{
						Type type = assemblies[i].GetType(LodContextTypename, false);
						if (type != null)
						{
							typeOfLodContext = type;
							break;
						}
					}
				}
				if (typeOfLodContext == null)
				{
					Diagnostics.LogError("Please define a Enum of typename [{0}] to specify your renderer context name binding. The default type {1} will be used.", LodContextTypename, typeof(_DefaultLodContextEnum));
					typeOfLodContext = typeof(_DefaultLodContextEnum);
				}
			}
			return typeOfLodContext;
		}

		public static string[] LodContextNames()
		{
			if (rendererContextNames == null)
			{
				// Enum.GetNames lists names in order of value. Index-to-name lookup therefore
				// matches only when values run 0, 1, 2 and so on.
				string[] names = Enum.GetNames(TypeOfLodContext());
				rendererContextNames = names;
			}
			return rendererContextNames;
		}

		public static string ToString(int value)
		{
			string[] array = LodContextNames();
			// With the fallback enum, 2 maps to "LodContext2". Negative or too-large indices give
			// "Invalid!".
			if (value >= 0 && value < array.Length)
			{
				return array[value];
			}
			return "Invalid!";
		}
	}
}
