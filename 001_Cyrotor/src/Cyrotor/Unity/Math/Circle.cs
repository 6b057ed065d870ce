/*
 * Plain center-and-radius value used for segment intersection tests.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Math
{
	public struct Circle
	{
		public float Radius;

		public Vector2 Center;

		public Circle(Vector2 center, float radius)
		{
			Radius = radius;
			Center = center;
		}
	}
}
