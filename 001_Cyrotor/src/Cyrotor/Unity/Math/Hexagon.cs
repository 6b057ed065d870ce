/*
 * Builds a regular hexagon of a given radius with its derived sizes and the six corner offsets
 * from its center, starting at angle π/6 and going counterclockwise. The shared unit instance One
 * serves as the shape for intersection tests and sets the spacing for grid placement.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Math
{
	public class Hexagon
	{
		public static readonly Hexagon One = new Hexagon(1f);

		public float Apothem { get; private set; }

		public float Height { get; private set; }

		public Vector2[] Points { get; private set; }

		public float Radius { get; private set; }

		public float Side { get; private set; }

		public float Width { get; private set; }

		public static Vector2 GetGeometryPosition(short row, short column)
		{
			Vector2 zero = Vector2.zero;
			// Columns are two apothems apart, rows are Side apart, and odd rows move right by one
			// apothem. Row 1, column 0 gives about (1.732, 2.5). A negative odd row also shifts,
			// because its remainder is -1.
			zero.x += column * One.Apothem * 2f + One.Apothem;
			zero.y += row * One.Side + One.Radius;
			if (row % 2 != 0)
			{
				zero.x += One.Apothem;
			}
			return zero;
		}

		private Hexagon(float radius)
		{
			Radius = radius;
			Side = 1.5f * Radius;
			Height = 2f * Radius;
			Width = Mathf.Sqrt(3f) * Radius;
			Apothem = Radius * Mathf.Cos((float)System.Math.PI / 6f);
			Points = new Vector2[6];
			for (int i = 0; i < 6; i++)
			{
				float angle = (float)System.Math.PI / 6f + 1.0471976f * i;
				float x = Radius * Mathf.Cos(angle);
				float y = Radius * Mathf.Sin(angle);
				Points[i] = new Vector2(x, y);
			}
		}
	}
}
