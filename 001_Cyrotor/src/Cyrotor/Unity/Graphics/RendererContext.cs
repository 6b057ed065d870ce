/*
 * Resolves an enum type named RendererContextIndex, by reflection, and uses its member names as
 * labels for renderer context indices. The type and its names are each computed on first request
 * and cached in static fields. ToString turns an index into one of those names.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	public static class RendererContext
	{
		private enum _DefaultRendererContextEnum
		{
			RendererContext0 = 0,
			RendererContext1 = 1,
			RendererContext2 = 2,
			RendererContext3 = 3,
			RendererContext4 = 4
		}

		public class RendererContextAttribute : PropertyAttribute
		{
		}

		private static readonly string RendererContextTypename;

		private static Type typeOfRendererContext;

		[NonSerialized]
		private static string[] rendererContextNames;

		static RendererContext()
		{
			RendererContextTypename = "RendererContextIndex";
			typeOfRendererContext = null;
			rendererContextNames = null;
		}

		/// <summary>
		/// Type.GetType first tries the calling assembly and mscorlib. If that fails, every loaded
		/// assembly is searched in turn for a type with no namespace and this exact name. If
		/// nothing matches, an error is logged and the private five-member enum is cached instead.
		/// </summary>
		public static Type TypeOfRendererContext()
		{
			if (typeOfRendererContext == null)
			{
				typeOfRendererContext = Type.GetType(RendererContextTypename);
				if (typeOfRendererContext == null)
				{
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					for (int i = 0; i < assemblies.Length; i++)
					{
						Type type = assemblies[i].GetType(RendererContextTypename, false);
						if (type != null)
						{
							typeOfRendererContext = type;
							break;
						}
					}
				}
				if (typeOfRendererContext == null)
				{
					Diagnostics.LogError("Please define a Enum of typename [{0}] to specify your renderer context name binding. The default type {1} will be used.", RendererContextTypename, typeof(_DefaultRendererContextEnum));
					typeOfRendererContext = typeof(_DefaultRendererContextEnum);
				}
			}
			return typeOfRendererContext;
		}

		public static string[] RendererContextNames()
		{
			if (rendererContextNames == null)
			{
				// The names come back sorted by value. Positions therefore equal values only for
				// enums numbered 0, 1, 2 and so on. The cached array is handed to every caller.
				string[] names = Enum.GetNames(TypeOfRendererContext());
				rendererContextNames = names;
			}
			return rendererContextNames;
		}

		public static string ToString(int value)
		{
			string[] array = RendererContextNames();
			// With the fallback enum, 3 gives "RendererContext3", while 5 or -1 give "Invalid!".
			if (value >= 0 && value < array.Length)
			{
				return array[value];
			}
			return "Invalid!";
		}
	}
}
