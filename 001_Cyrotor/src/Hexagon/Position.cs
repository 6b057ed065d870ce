using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hexagon
{
	/// <summary>
	/// A cell of a hexagonal grid in axial coordinates; the default position is the centre cell.
	/// </summary>
	public struct Position : IEquatable<Position>
	{
		private static readonly int[,] Directions = { { 1, 0 }, { 1, -1 }, { 0, -1 }, { -1, 0 }, { -1, 1 }, { 0, 1 } };

		public readonly int Q;

		public readonly int R;

		public Position(int q, int r)
		{
			this.Q = q;
			this.R = r;
		}

		/// <summary>
		/// The six cells around this one.
		/// </summary>
		public IEnumerable<Position> Adjacents
		{
			get
			{
				for (int i = 0; i < 6; i++)
				{
					yield return new Position(this.Q + Directions[i, 0], this.R + Directions[i, 1]);
				}
			}
		}

		/// <summary>
		/// The centre of the cell in a grid of hexagons of radius 1, so adjacent centres are
		/// sqrt(3) apart.
		/// </summary>
		public static Vector2 CanonicalCenterPosition(Position position)
		{
			return new Vector2(Mathf.Sqrt(3f) * (position.Q + 0.5f * position.R), 1.5f * position.R);
		}

		public bool Equals(Position other)
		{
			return this.Q == other.Q && this.R == other.R;
		}

		public override bool Equals(object obj)
		{
			return obj is Position && this.Equals((Position)obj);
		}

		/// <summary>
		/// The same for a position in every run, and different for adjacent positions.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Q * 7919 + this.R;
		}
	}
}
