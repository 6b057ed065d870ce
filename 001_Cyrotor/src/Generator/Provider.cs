using UnityEngine;

namespace Generator
{
	/// <summary>
	/// Gives something (a tag, an object) to a target of its task; false when it could not.
	/// </summary>
	public abstract class Provider : Adjunct
	{
		public abstract bool ProvideForTarget(GameObject target);
	}
}
