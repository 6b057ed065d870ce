/*
 * Builds a Voronoi diagram from seed points, clipped to the TriangleFan held in MotherCell.
 * Compute drops centers outside the mother cell, triangulates the rest with Delaunay, and then
 * runs a fixed chain of steps that share the private fields. Triangle circumcenters become
 * corners, and cell pairs that share a triangle edge become cruxes joining two corners. Cruxes
 * with one corner get a far corner on a large circle, and edges crossing the boundary are cut back
 * to it. The boundary is then walked to attach perimeter corners to cells, and segment lists are
 * built. Relax moves each center to the mass center of its cell and recomputes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Triangulator;
using Triangulator.Geometry;
using Point = Geometry2D.Point;
using Triangle = Triangulator.Delauney.Triangle;

using Geometry2D;
using Generator;
using Graphs.Algorithms;

namespace Voronoi
{
    #region VoronoiGraph

    public class VoronoiGraph
    {
        #region Implementation

        #region Properties

        /// <summary>
        /// When Compute or ScatterRandomSeeds finds this null, it defaults to the square from
        /// (-1,-1) to (1,1).
        /// </summary>
        public TriangleFan MotherCell { get; set; }
        public List<Point> Centers { get; set; }

        public List<Cell> Cells { get; private set; }
        public List<Crux> Cruxes { get; private set; }
        public List<Corner> Corners { get; private set; }
        public List<Triangle> Triangles { get; private set; }

        public List<Segment> LinksGeometry { get; private set; }
        public List<Segment> StrandsGeometry { get; private set; }
        public List<Segment> DelauneyGeometry { get; private set; }

        /// <summary>
        /// cruxChecker[a][b] holds the index of the crux between cells a and b, or -1 if there is
        /// none. It is filled symmetrically and takes Centers.Count squared entries.
        /// </summary>
        private int[][] cruxChecker { get; set; }
        private Circle outerCircle { get; set; }

        /// <summary>
        /// Corners at or above this index are perimeter corners: the far corners added for
        /// unfinished cruxes and, later, the mother cell vertices.
        /// </summary>
        private int perimeterCornersStartIndex { get; set; }

        /// <summary>
        /// perimeterEdges[e] lists, in walking order, the perimeter corners placed on mother edge
        /// e.
        /// </summary>
        private List<List<int>> perimeterEdges { get; set; }

        #endregion

        #endregion

        #region Services

        #region Initialization

        public void ScatterRandomSeeds(int nSeeds, CoreUtils.Randomizer R = null)
        {
            if( MotherCell == null ) MotherCell = new TriangleFan(new Rectangle(new Point(-1, -1), new Point(1, 1)));
            var bounds = MotherCell.BoundingRectangle;
            var rand = R ?? new CoreUtils.Randomizer(0);

            Centers = new List<Point>();
            // Rejection sampling: points are drawn in the bounding rectangle until one falls
            // inside the mother cell.
            for (int i = 0; i < nSeeds; i++)
            {
                Point p;

                do
                {
                    p = bounds.RandomPoint(rand);
                } while (!MotherCell.Contains(p));

                Centers.Add(new Point(p));
            }
        }

        #endregion Initialization

        #region Computing topology

        public void Compute()
        {
            if( Centers == null ) throw new Exception("Null Centers list !");
            if( Centers.Count == 0 ) throw new Exception("Empty Centers list !");

            if( MotherCell == null ) MotherCell = new TriangleFan(new Rectangle(new Point(-1, -1), new Point(1, 1)));

            // Outside centers are removed from the caller's list in place, so every later index
            // refers to the filtered list.
            Centers.RemoveAll( p => !MotherCell.Contains(p) );

            // Triangle vertex indexes p1, p2 and p3 point into Centers because the converted list
            // keeps the same order.
            Triangles = new List<Triangle>(Delauney.Triangulate(new List<Triangulator.Geometry.Point>( Centers.Select(p => new Triangulator.Geometry.Point(p.x, p.y)) )));

            // Each step reads fields written by the ones before it, so they must run in this
            // order.
            computeTopology();
            traceOuterCircle();
            treatUnfinishedCruxes();
            trimOffCuttingEdges();
            establishPerimeter();
            computeGeometry();

            removeUnwantedAdjacencies();
        }

        private void computeTopology()
        {
            Cells = new List<Cell>();
            for (int i = 0; i < Centers.Count; i++) Cells.Add(new Cell());

            Corners = new List<Corner>();
            Cruxes = new List<Crux>();
            cruxChecker = new int[Cells.Count][];

            for( int i = 0 ; i < Cells.Count ; i++ ) {  cruxChecker[i] = new int[Cells.Count];
                                                        for( int j = 0 ; j < Cells.Count ; j++ ) cruxChecker[i][j] = -1;    }

            foreach (var t in Triangles)
            {
                var c = new Circle(Centers[t.p1], Centers[t.p2], Centers[t.p3]);

                Cells[t.p1].adjacents.Add(t.p2);
                Cells[t.p1].adjacents.Add(t.p3);
                Cells[t.p2].adjacents.Add(t.p3);
                Cells[t.p2].adjacents.Add(t.p1);
                Cells[t.p3].adjacents.Add(t.p1);
                Cells[t.p3].adjacents.Add(t.p2);

                // Each triangle appends exactly one entry to Corners, a null placeholder when its
                // circumcenter lies outside. Until treatUnfinishedCruxes runs, a corner's index
                // therefore equals its triangle's index.
                if (MotherCell.Contains(c.Center))
                {
                    var cornerIndex = Corners.Count;
                    Corners.Add(new Corner { position = c.Center, inside = true });

                    Corners[cornerIndex].cells.Add(t.p1);
                    Corners[cornerIndex].cells.Add(t.p2);
                    Corners[cornerIndex].cells.Add(t.p3);

                    Cells[t.p1].corners.Add(cornerIndex);
                    Cells[t.p2].corners.Add(cornerIndex);
                    Cells[t.p3].corners.Add(cornerIndex);

                    var ij = new [] { t.p1, t.p2, t.p3 };

                    for (int j = 0 ; j < 3 ; j++)
                    {                         
                        var cI = ij[j];
                        var cJ = ij[(j+1)%3];

                        var cruxIndex = cruxChecker[cI][cJ];

                        // The first triangle to reach a cell pair creates the crux with corner J.
                        // The second sets corner K and links both corners as contacts.
                        if( cruxIndex == -1 )
                        {
                            cruxIndex = Cruxes.Count;
                            Cruxes.Add(new Crux());

                            cruxChecker[cI][cJ] = cruxIndex;
                            cruxChecker[cJ][cI] = cruxIndex;

                            Cruxes[cruxIndex].centerIndexA = cI;
                            Cruxes[cruxIndex].centerIndexB = cJ;
                            Cruxes[cruxIndex].cornerIndexJ = cornerIndex;
                        }
                        else
                        {
                            Cruxes[cruxIndex].cornerIndexK = cornerIndex;
                            
                            Corners[cornerIndex].contacts.Add(Cruxes[cruxIndex].cornerIndexJ);
                            Corners[Cruxes[cruxIndex].cornerIndexJ].contacts.Add(cornerIndex);
                        }
                    }
                }
                else
                {
                    Corners.Add(null);
                }
            }
        }

        private void traceOuterCircle()
        {
            var all = new List<Point>(Centers);
            all.AddRange(MotherCell.vertices);

            var center = new Point(Point.CenterOfMass(all));
            // The radius is ten times the distance to the farthest point, so the circle encloses
            // every center and mother vertex.
            outerCircle = new Circle(center, 10 * Point.Distance(center, Point.Farthest(center, all)));
        }

        private void treatUnfinishedCruxes()
        {
            // Every corner added from here on counts as a perimeter corner.
            perimeterCornersStartIndex = Corners.Count;

            foreach (var crux in Cruxes)
            {
                DebugTrace.Assert(crux.cornerIndexJ != -1, "crux first corner not set !");

                // A crux with only one corner gets a far corner on the line through that corner,
                // perpendicular to the shared Delaunay edge.
                if (crux.cornerIndexK == -1 && Corners[crux.cornerIndexJ].inside)
                {
                    var cornerIndex = Corners.Count;
                    Corners.Add(new Corner());

                    crux.cornerIndexK = cornerIndex;
                    Corners[cornerIndex].cells.Add(crux.centerIndexA);
                    Corners[cornerIndex].cells.Add(crux.centerIndexB);
                    Corners[cornerIndex].contacts.Add(crux.cornerIndexJ);
                    Corners[crux.cornerIndexJ].contacts.Add(cornerIndex);

                    Cells[crux.centerIndexA].corners.Add(cornerIndex);
                    Cells[crux.centerIndexB].corners.Add(cornerIndex);

                    var triangleEdge = new Line(Centers[crux.centerIndexA], Centers[crux.centerIndexB]);
                    var infiniteEdge = new Line(Corners[crux.cornerIndexJ].position, triangleEdge.Normal);
                    // This lookup relies on corner and triangle indexes still coinciding for
                    // corners made in computeTopology.
                    var triangle = Triangles[crux.cornerIndexJ];
                    var ij = new[] { triangle.p1, triangle.p2, triangle.p3 };
                    DebugTrace.Assert(ij.Contains(crux.centerIndexA) && ij.Contains(crux.centerIndexB), "wrong triangle !");

                    var centerIndex = ij.ToList().Find(i => i != crux.centerIndexA && i != crux.centerIndexB);
                    var hp = new HalfPlane(triangleEdge, Centers[centerIndex]);
                    var intersections = new List<Point>(infiniteEdge.Intersection(outerCircle));
                    // Of the crossings with the outer circle, this takes the one not contained in
                    // the half-plane built from the edge and the triangle's third vertex.
                    var point = intersections.Find(p => !hp.Contains(p));

                    if (point == null) throw new Exception("Failed to intersect infinite edge with outer circle !");

                    Corners[cornerIndex].position = point;
                }
            }
            // First drops cruxes still missing a corner, then those whose two corners are both
            // flagged as not inside.
            Cruxes.RemoveAll(x => x.cornerIndexJ == -1 || x.cornerIndexK == -1);
            Cruxes.RemoveAll(x => !Corners[x.cornerIndexJ].inside && !Corners[x.cornerIndexK].inside);
        }

        private void trimOffCuttingEdges()
        {
            var edge = new Dictionary<int, Point>();

            foreach( var crux in Cruxes )
            {
                var c = new Segment(Corners[crux.cornerIndexJ].position, Corners[crux.cornerIndexK].position);
                var points = new List<Point>(MotherCell.Intersection(c));

                DebugTrace.Assert(points.Count == 0 || points.Count == 1, "cell edge cut mother cell more than once !");

                // Only the K corner is moved, and the first crossing found for it wins.
                if( points.Count == 1 && !edge.ContainsKey(crux.cornerIndexK) ) edge.Add(crux.cornerIndexK, points.First());
            }
            // Positions are moved only after the loop, so every intersection is computed with
            // unmoved corners. MoveTo changes the existing point object.
            foreach (var k in edge.Keys) Corners[k].position.MoveTo(edge[k]);
        }

        private void establishPerimeter()
        {
            perimeterEdges = new List<List<int>>();
            for( int i = 0 ; i < MotherCell.edges.Count ; i++ ) perimeterEdges.Add(new List<int>());

            // The mother vertices also become corners, after the far corners, so both groups fall
            // in the perimeter range.
            foreach (var point in MotherCell.vertices) Corners.Add(new Corner { position = point, inside = true });

            var motherCorners = new List<int>();

            for (int i = perimeterCornersStartIndex ; i < Corners.Count ; i++) motherCorners.Add(i);

            // Sorting by angle around the mother cell center puts the perimeter corners in walking
            // order around the boundary.
            motherCorners.Sort(
                (i, j) =>
                {
                    var vi = Corners[i].position - MotherCell.center;
                    var vj = Corners[j].position - MotherCell.center;

                    return Math.Sign(vi.theta - vj.theta);
                }
                );

            // The walk starts at the first corner in that order that is not a mother vertex.
            var jump = motherCorners.FindIndex(cornerIndex => cornerIndex < Corners.Count - MotherCell.vertices.Count);

            int k = 0;
            var oCell = new HashSet<int>();
            var oneCellCorners = new List<int>();
            var motherEdgesUsed = new HashSet<int>();
            var cruxesToAdd = new List<Crux>();

            // v is the number of the first mother vertex in angular order. The starting edge is v
            // when the starting corner comes after that vertex in the sorted list, otherwise v - 1
            // wrapped. With four vertices and v = 2, a start after it gives edge 2 and a start
            // before it gives edge 1.
            int edgeIndex = motherCorners.Find(cornerIndex => cornerIndex >= Corners.Count - MotherCell.vertices.Count) - Corners.Count + MotherCell.vertices.Count;
            DebugTrace.Assert(edgeIndex >= 0 && edgeIndex < MotherCell.vertices.Count, "out of bounds edge index !");
            edgeIndex = (edgeIndex + MotherCell.vertices.Count - (jump > motherCorners.FindIndex(cornerIndex => cornerIndex >= Corners.Count - MotherCell.vertices.Count) ? 0 : 1)) % MotherCell.vertices.Count;

            motherEdgesUsed.Add(edgeIndex);

            // The loop runs one step past the end so the walk closes on the starting corner.
            for( k = 0 ; k <= motherCorners.Count ; k++ )
            {
                int J = motherCorners[(jump + k) % motherCorners.Count];

                // Consecutive perimeter corners are joined by cruxes: the pending crux is closed
                // with this corner and a new one is opened from it.
                if (cruxesToAdd.Count > 0) cruxesToAdd.Last().cornerIndexK = J;
                if (k < motherCorners.Count) cruxesToAdd.Add(new Crux { cornerIndexJ = J });

                perimeterEdges[edgeIndex].Add(J);
                // Each corner becomes a contact of the previous corner in the current run.
                if (oneCellCorners.Count > 0) Corners[J].contacts.Add(oneCellCorners.Last());

                oneCellCorners.Add(J);

                DebugTrace.Assert(Corners[J].cells.Count == 0 || Corners[J].cells.Count == 2,
                                    "strange perimeter corner found !");
                DebugTrace.Assert(oCell.Count > 0 || Corners[J].cells.Count > 0,
                                    "started with a mother cell corner !");

                // A corner with cells starts a run when none is open. A later corner with cells
                // closes the run, and the single cell both share receives every corner collected
                // in between plus the mother edges crossed.
                if (oCell.Count == 0) oCell = new HashSet<int>(Corners[J].cells);

                else if( Corners[J].cells.Count > 0 )
                {
                    var oCCommon = new HashSet<int>(oCell.Intersect(Corners[J].cells));

                    DebugTrace.Assert(oCCommon.Count == 1, "bizarre intersections !");

                    var cellIndex = oCCommon.First();

                    foreach (var mC in motherEdgesUsed) Cells[cellIndex].motherEdges.Add(mC);

                    foreach (var ci in oneCellCorners)
                    {
                        Corners[ci].cells.Add(cellIndex);
                        Cells[cellIndex].corners.Add(ci);
                    }
                    // k is stepped back so the closing corner is visited again and opens the next
                    // run.
                    k--;

                    oneCellCorners.Clear();
                    oCell.Clear();
                    motherEdgesUsed.Clear();
                    motherEdgesUsed.Add(edgeIndex);

                    cruxesToAdd.ForEach(x => { if( x.cornerIndexJ != -1 && x.cornerIndexK != -1 ) x.centerIndexA = cellIndex; });
                    Cruxes.AddRange(cruxesToAdd.FindAll(x => x.cornerIndexJ != -1 && x.cornerIndexK != -1));
                    // Completed cruxes move to Cruxes with the cell as centerIndexA. The crux just
                    // opened from this corner is dropped because the revisit opens it again.
                    cruxesToAdd.RemoveAll(x => (x.cornerIndexJ != -1 && x.cornerIndexK != -1) || x.cornerIndexJ == J);
                }
                else
                {
                    // A mother vertex ends one edge and starts the next, so it is listed on both.
                    edgeIndex++;
                    edgeIndex %= MotherCell.vertices.Count;

                    motherEdgesUsed.Add(edgeIndex);

                    perimeterEdges[edgeIndex].Add(J);
                }
            }
        }

        private void computeGeometry()
        {
            LinksGeometry = new List<Segment>();
            StrandsGeometry = new List<Segment>();
            DelauneyGeometry = new List<Segment>();

            foreach (var cell in Cells)
            {
                // Each cell's shape is a fan from its center through its corner positions, in the
                // order the corners were collected.
                cell.geometry = new TriangleFan(Centers[Cells.IndexOf(cell)], new List<int>(cell.corners).ConvertAll(i => Corners[i].position));

                foreach (var seg in cell.geometry.edges) LinksGeometry.Add(new Segment(Point.MidPoint(seg.a, seg.b), cell.geometry.center));
                foreach (var vert in cell.geometry.vertices) StrandsGeometry.Add(new Segment(cell.geometry.center, vert));
            }

            foreach (var triangle in Triangles)
            {
                // Edges shared by two triangles are added once per triangle.
                DelauneyGeometry.Add(new Segment(Centers[triangle.p1], Centers[triangle.p2]));
                DelauneyGeometry.Add(new Segment(Centers[triangle.p2], Centers[triangle.p3]));
                DelauneyGeometry.Add(new Segment(Centers[triangle.p3], Centers[triangle.p1]));
            }
        }

        private void removeUnwantedAdjacencies()
        {
            foreach (var cell in Cells.Where(c => c.IsPerimeter))
            {
                // A perimeter cell keeps only the neighbours with which it shares exactly two
                // corners.
                cell.adjacents.RemoveWhere(n => cell.corners.Where(k => Cells[n].corners.Contains(k)).Count() != 2);
            }
        }

        #endregion Computing topology

        #region Lloyd Relaxation

        public void Relax(int nTimes = 1)
        {
            if( nTimes < 1 ) return;

            for( int i = 0 ; i < nTimes ; i++ )
            {
                for( int j = 0 ; j < Cells.Count ; j++ )
                {
                    var c = Cells[j];
                    var used = new List<Point>(c.geometry.vertices);
                    // The positions of the cell's perimeter-range corners are added to its
                    // geometry vertices before the mass center is taken.
                    used.AddRange(c.corners.ToList().FindAll(k => k >= perimeterCornersStartIndex).ConvertAll(k => Corners[k].position));

                    // Centers are moved in place, and Compute rebuilds the whole diagram on each
                    // pass. Cells must already exist here, so Compute has to have run once before
                    // Relax.
                    Centers[j].MoveTo(Point.CenterOfMass(used));
                }
                Compute();
            }
        }

        #endregion Lloyd Relaxation

        #endregion
    }

    #endregion
}
