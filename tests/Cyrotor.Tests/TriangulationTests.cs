/*
 * Triangulates a square with its centre and checks the triangles by the point indices they hold,
 * then checks that fewer than three points throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Triangulator;
using Triangulator.Geometry;
using Xunit;

namespace Cyrotor.Tests
{
	// The Delaunay triangulation that the galaxy generator's geometry rests on.
	public class TriangulationTests
	{
		[Fact]
		public void SquareWithCentreSplitsIntoFourTrianglesAroundTheCentre()
		{
			var points = new List<Point> { new Point(0, 0), new Point(10, 0), new Point(10, 10), new Point(0, 10), new Point(5, 5) };

			var triangles = Delauney.Triangulate(points);

			Assert.Equal(4, triangles.Count);
			// Index 4 is the centre, so every triangle uses it. The edges are stored smaller index
			// first, and the 8 distinct ones are the 4 sides plus 4 spokes. The input list keeps
			// its 5 points.
			Assert.All(triangles, t => Assert.Contains(4, new[] { t.p1, t.p2, t.p3 }));
			var edges = triangles.SelectMany(t => new[] { (t.p1, t.p2), (t.p2, t.p3), (t.p3, t.p1) })
				.Select(e => (System.Math.Min(e.Item1, e.Item2), System.Math.Max(e.Item1, e.Item2))).Distinct().ToList();
			Assert.Equal(8, edges.Count);
			Assert.Equal(5, points.Count);
		}

		[Fact]
		public void FewerThanThreePointsAreRefused()
		{
			Assert.Throws<ArgumentException>(() => Delauney.Triangulate(new List<Point> { new Point(0, 0), new Point(1, 1) }));
		}
	}
}
