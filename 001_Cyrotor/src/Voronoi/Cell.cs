/*
 * A Voronoi cell record plus an adapter that exposes the cells as an IndexGraph, whose nodes are
 * positions in Voronoi.Cells and whose neighbours come from each cell's adjacents set.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry2D;
using Graphs;

namespace Voronoi {
    public class Cell {
        public Cell() {
            this.adjacents = new HashSet<int>();
			this.corners = new HashSet<int>();
			this.motherEdges = new HashSet<int>();
        }

		/// <summary>
		/// The motherEdges count classifies a cell: none means interior, one means a border cell,
		/// and two or more a corner; IsPerimeter covers both of the latter.
		/// </summary>
		public bool IsCorner { get { return motherEdges.Count > 1; } }
		public bool IsBorder { get { return motherEdges.Count == 1; } }
		public bool IsPerimeter { get { return motherEdges.Count >= 1; } }

        public HashSet<int> corners;
        public HashSet<int> adjacents;
		public HashSet<int> motherEdges;
		public TriangleFan geometry;
	}

    public class CellGraph : IndexGraph {
        public CellGraph(VoronoiGraph voronoi) {
            this.Voronoi = voronoi;
        }

        public VoronoiGraph Voronoi { get; protected set; }

        public override IList<int> Adjacents(int node) {
            // Returns a fresh list on each call, so callers cannot change the cell's set through
            // it.
            return Voronoi.Cells[node].adjacents.ToList();
        }

        public override int NodeCount {
            get { return Voronoi.Cells.Count; }
        }
    }
}
