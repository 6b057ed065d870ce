/*
 * A Voronoi corner record holding a position, an inside flag, incident cell indices and
 * neighbouring corner indices, together with an IndexGraph adapter over the corners that follows
 * contacts.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry2D;
using Graphs;

namespace Voronoi {
    public class Corner {
        public Corner() {
            this.cells = new HashSet<int>();
            this.contacts = new HashSet<int>();
        }

        public Point position;
        public bool inside;
        public HashSet<int> cells;
        public HashSet<int> contacts;
    }

    public class CornerGraph : IndexGraph {
        public CornerGraph(VoronoiGraph voronoi) {
            this.Voronoi = voronoi;
        }

        public VoronoiGraph Voronoi { get; protected set; }

        public override IList<int> Adjacents(int node) {
            // Node ids are positions in Voronoi.Corners, and each call copies contacts into a new
            // list.
            return Voronoi.Corners[node].contacts.ToList();
        }

        public override int NodeCount {
            get { return Voronoi.Corners.Count; }
        }
    }

    public class Crux {
        public Crux() {
            // All four indices start at -1, a value no list position can take, so a Crux that has
            // not been filled in is recognisable.
            centerIndexA = -1;
            centerIndexB = -1;
            cornerIndexJ = -1;
            cornerIndexK = -1;
        }

        public int cornerIndexJ;
        public int cornerIndexK;
        public int centerIndexA;
        public int centerIndexB;
    }
}
