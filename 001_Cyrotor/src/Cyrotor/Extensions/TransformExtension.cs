/*
 * Searches a transform hierarchy depth-first: Find is tried on the parent first, then each child
 * is searched in order, and the first match is returned, or null if there is none.
 */
namespace Cyrotor.Extensions
{
    using UnityEngine;

    public static class TransformExtension
	{
		public static Transform FindDeepChild(this Transform aParent, string aName)
		{
			Transform result = aParent.Find(aName);
			if (result != null)
			{
				return result;
			}
			foreach (Transform child in aParent)
			{
				result = child.FindDeepChild(aName);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}
	}
}
