/*
 * Gives a tree node its parent, its child list, its tags and how modifiers are forwarded.
 */
using System.Collections.Generic;

namespace Cyrotor.Path
{
	public interface IPathCompliant<T>
	{
		ModifierForwardType ModifierForward { get; }
		T Parent { get; }
		Tags Tags { get; }
		List<T> Children { get; }
	}
}
