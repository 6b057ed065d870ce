/*
 * ScriptableObject asset whose only data is a serialized array of names.
 */
using UnityEngine;

namespace Cyrotor.Unity.Resources
{
	public class AssetBundleListing : ScriptableObject
	{
		public string[] Names;
	}
} // namespace Cyrotor.Unity.Resources
