/*
 * Specializes the generic poly-line renderer for 2D points, interpolating between vertices with
 * Vector2.Lerp.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	[Serializable]
	public class Float2PolyLineRenderer
		: GenericPolyLineRenderer<Vector2>
	{
#region interpolation

		public override Vector2 Lerp(Vector2 first, Vector2 second, float lerpFactor)
		{
			return Vector2.Lerp(first, second, lerpFactor);
		}

#endregion
	}
}
