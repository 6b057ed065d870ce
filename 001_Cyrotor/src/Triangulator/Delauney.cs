/*
 * Delaunay triangulation of a point list by incremental insertion. A large enclosing triangle is
 * added first; each point in turn removes every triangle whose circumcircle contains it, and the
 * hole is refilled by connecting the point to the hole's boundary edges. Triangles that use the
 * enclosing triangle's vertices are then dropped, and the returned triangles hold indices into the
 * caller's list.
 */
using System;
using System.Collections.Generic;

using Triangulator.Geometry;

namespace Triangulator {
	public class Delauney {
		public class Triangle {
			public int p1;
			public int p2;
			public int p3;

			public Triangle(int point1, int point2, int point3) {
				this.p1 = point1;
				this.p2 = point2;
				this.p3 = point3;
			}
		}

		private class Edge : IEquatable<Edge>{
			public int p1;
			public int p2;

			public Edge(int point1, int point2) {
				this.p1 = point1;
				this.p2 = point2;
			}

			public Edge() : this(0, 0) { }

			/// <summary>
			/// The comparison is undirected: (1, 2) equals (2, 1).
			/// </summary>
			public bool Equals(Edge other) {
				return (this.p1 == other.p2 && this.p2 == other.p1) || (this.p1 == other.p1 && this.p2 == other.p2);
			}
		}

		public static List<Triangle> Triangulate(List<Point> Vertex) {
			int nv = Vertex.Count;

			if(nv < 3)
				throw new ArgumentException("Need at least three vertices for triangulation");

			// A cap on the working triangle list; exceeding it throws ApplicationException.
			int maxEdgesIJ = 4 * nv; 

			double xmin = Vertex[0].x;
			double ymin = Vertex[0].y;
			double xmax = xmin;
			double ymax = ymin;

			// Find min/max values
			for(int i = 1; i < nv; i++) {
				if(Vertex[i].x < xmin) xmin = Vertex[i].x;
				if(Vertex[i].x > xmax) xmax = Vertex[i].x;
				if(Vertex[i].y < ymin) ymin = Vertex[i].y;
				if(Vertex[i].y > ymax) ymax = Vertex[i].y;
			}

			double dx = xmax - xmin;
			double dy = ymax - ymin;

			double dmax = (dx > dy) ? dx : dy;
			double xmid = (xmax + xmin) * 0.5;
			double ymid = (ymax + ymin) * 0.5;

			// A super triangle around the bounding box, appended to the caller's list at indices
			// nv to nv+2 for the duration of the call. Example: points spanning [0,10]x[0,4] give
			// dmax 10, middle (5, 2) and corners (-15, -8), (5, 22), (25, -8).
			Vertex.Add(new Point(xmid - 2.0*dmax, ymid -     dmax));
			Vertex.Add(new Point(xmid           , ymid + 2.0*dmax));
			Vertex.Add(new Point(xmid + 2.0*dmax, ymid -     dmax));

			List<Triangle> tri = new List<Triangle>();
			tri.Add(new Triangle(nv, nv + 1, nv + 2));

			for(int i = 0; i < nv; i++) {
				List<Edge> edges = new List<Edge>();
				// Find all the triangles that are no longer valid due to the insertion
				for(int j = 0; j < tri.Count; j++) {
					if(InCircle(Vertex[i], Vertex[tri[j].p1], Vertex[tri[j].p2], Vertex[tri[j].p3])) {
						// Edges of removed triangles are collected with duplicates, and j-- keeps
						// the index on the element that shifted into the removed slot.
						edges.Add(new Edge(tri[j].p1, tri[j].p2));
						edges.Add(new Edge(tri[j].p2, tri[j].p3));
						edges.Add(new Edge(tri[j].p3, tri[j].p1));
						tri.RemoveAt(j);
						j--;
					}
				}

				if(i >= nv)
					continue; // skip steps 5/6 for the supertriangle nodes

				// Delete duplicate edges (concave polygon)
				for(int j = edges.Count - 2; j >= 0; j--) {
					for(int k = edges.Count - 1; k >= (j + 1); k--) {
						if(edges[j].Equals(edges[k])) {
							edges.RemoveAt(k);
							edges.RemoveAt(j);
							k--;
						} else
							continue;
					}
				}

				// Re-triangulate the polygon hole
				for(int j = 0; j < edges.Count; j++) {
					if(tri.Count >= maxEdgesIJ)
						throw new ApplicationException("Exceeded maximum edges");

					// Each outline edge forms a new triangle with the inserted point.
					tri.Add(new Triangle(edges[j].p1, edges[j].p2, i));
				}
				edges.Clear();
				edges = null;
			}

			// Remove triangles with supertriangle vertices
			// These are triangles which have a vertex number >= nv
			for(int i = tri.Count - 1; i >= 0; i--) {
				if(tri[i].p1 >= nv || tri[i].p2 >= nv || tri[i].p3 >= nv)
					tri.RemoveAt(i);
			}

			// Removes the three appended super triangle points, so on return the caller's list has
			// its original length again.
			Vertex.RemoveAt(Vertex.Count - 1);
			Vertex.RemoveAt(Vertex.Count - 1);
			Vertex.RemoveAt(Vertex.Count - 1);
			tri.TrimExcess();
			return tri;
		}

		/// <summary>
		/// Finds the circumcenter of p1, p2 and p3 from the perpendicular bisectors of p1p2 and
		/// p2p3, then compares squared distances so that no square root is taken.
		/// </summary>
		private static bool InCircle(Point p, Point p1, Point p2, Point p3) {
			// INCIRCLE  --  Return TRUE if the point (xp,yp) lies inside the circumcircle
			// made up by points (x1,y1) (x2,y2) (x3,y3)
			// NOTE: A point on the edge is inside the circumcircle

			if(Math.Abs(p1.y - p2.y) < Double.Epsilon && Math.Abs(p2.y - p3.y) < Double.Epsilon) {
				// Three points with equal y have no circumcenter by this method, so the point is
				// reported as outside.
				return false;
			}

			double xc, yc;
			// Double.Epsilon is the smallest positive double, so these checks hold only for
			// exactly equal y. A horizontal edge has a vertical bisector, so xc is its midpoint's
			// x and yc comes from the other bisector.
			if(Math.Abs(p2.y - p1.y) < Double.Epsilon) {
				double m2 = -(p3.x - p2.x) / (p3.y - p2.y);
				double mx2 = (p2.x + p3.x) * 0.5;
				double my2 = (p2.y + p3.y) * 0.5;
				xc = (p2.x + p1.x) * 0.5;
				yc = m2 * (xc - mx2) + my2;
			} else if(Math.Abs(p3.y - p2.y) < Double.Epsilon) {
				double m1 = -(p2.x - p1.x) / (p2.y - p1.y);
				double mx1 = (p1.x + p2.x) * 0.5;
				double my1 = (p1.y + p2.y) * 0.5;
				xc = (p3.x + p2.x) * 0.5;
				yc = m1 * (xc - mx1) + my1;
			} else {
				double m1 = -(p2.x - p1.x) / (p2.y - p1.y);
				double m2 = -(p3.x - p2.x) / (p3.y - p2.y);
				double mx1 = (p1.x + p2.x) * 0.5;
				double mx2 = (p2.x + p3.x) * 0.5;
				double my1 = (p1.y + p2.y) * 0.5;
				double my2 = (p2.y + p3.y) * 0.5;
				xc = (m1 * mx1 - m2 * mx2 + my2 - my1) / (m1 - m2);
				yc = m1 * (xc - mx1) + my1;
			}

			double dx = p2.x - xc;
			double dy = p2.y - yc;
			double rsqr = dx * dx + dy * dy;

			dx = p.x - xc;
			dy = p.y - yc;
			double drsqr = dx * dx + dy * dy;

			return drsqr <= rsqr;
		}
	}
}
