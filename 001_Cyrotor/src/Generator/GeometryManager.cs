/*
 * Builds a filtered Delaunay adjacency among every node in the galaxy, and scales the galaxy
 * layout. UpdateTriangulation fills nodes, nodeIndices, triangulation and unacceptableLinks
 * together. GetTriangulatedAdjacents and CheckTriangulatedConnection read that shared state, so it
 * must run first and again after the nodes change. A triangle edge is refused when the opposite
 * vertex fails the side test and is closer than MinLinkToNodeDistance to the edge's line.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Generator.Items;

using Graphs;

using Triangulator.Geometry;

namespace Generator
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(GenerationManager))]
    public class GeometryManager : MonoBehaviour
    {

        public float OverallGalaxySizeFactor = 1f;

        /// <summary>
        /// Minimum distance from a triangle's opposite vertex to an edge's supporting line for that
        /// edge to pass the distance test.
        /// </summary>
        public float MinLinkToNodeDistance = 3f;

        /////////////////////////////////////////////
        protected IndexGraph triangulation;
        /// <summary>
        /// Maps a node Id to its index in nodes and in the triangulation rows.
        /// </summary>
        protected Dictionary<int, int> nodeIndices;
        protected List<Node> nodes;

        /// <summary>
        /// Symmetric n by n flags for refused edges. The lookups recheck them, so a refusal also
        /// hides an edge that an earlier triangle already added.
        /// </summary>
        protected bool[,] unacceptableLinks;

        public void ApplyGalaxySizeFactor()
        {
            // Zero or negative factors are ignored.
            if (OverallGalaxySizeFactor <= 0)
                return;

            Galaxy galaxy = GetComponent<Context>().Galaxy.GetComponent<Galaxy>();
            
            List<Shape> shapesToChange = new List<Shape>();
            galaxy.CollectAllChildItems(shapesToChange);

            // Every position is scaled about the world origin before any shape rescales itself;
            // for example, (10, 4) with factor 1.5 becomes (15, 6).
            shapesToChange.ForEach(s =>
            {
                s.gameObject.transform.position *= OverallGalaxySizeFactor;
            });

            shapesToChange.ForEach(s =>
            {
                s.ApplyScaleFactor(OverallGalaxySizeFactor);
            });

        }

        public List<Node> GetTriangulatedAdjacents(Node n)
        {
            // Throws KeyNotFoundException for a node not seen by the last UpdateTriangulation.
            int ni = nodeIndices[n.Id];
            return new List<int>(triangulation.Adjacents(ni).Where(i => !unacceptableLinks[ni, i] && !unacceptableLinks[i, ni])).ConvertAll(i => nodes[i]);
        }

        public bool CheckTriangulatedConnection(Node a, Node b)
        {
            int ai = nodeIndices[a.Id];
            int bi = nodeIndices[b.Id];

            // The range test runs after the dictionary lookups, so an unknown Id throws there
            // first.
            if (ai >= 0 && ai < triangulation.Connexions.Count && bi >= 0 && bi < triangulation.Connexions.Count)
                return (triangulation.Connexions[ai].Contains(bi) && !unacceptableLinks[ai, bi] && !unacceptableLinks[bi, ai]);
            return false;
        }

        public void UpdateTriangulation()
        {

            
            nodes = new List<Node>();
            GetComponent<Context>().Galaxy.GetComponent<Shape>().CollectAllChildItems(nodes);

            // Duplicates are dropped so each node gets exactly one index.
            nodes = nodes.Distinct().ToList();
            
            triangulation = new IndexGraph();
            triangulation.Connexions = new List<List<int>>();
            nodes.ForEach(n => triangulation.Connexions.Add(new List<int>()));

            unacceptableLinks = new bool[nodes.Count, nodes.Count];

            int index = 0;
            nodeIndices = new Dictionary<int, int>();
            nodes.ForEach(n => nodeIndices.Add(n.Id, index++));

            // With fewer than two nodes there are no edges. With exactly two, they are joined
            // directly, skipping triangulation and the distance test.
            if (nodes.Count < 2)
                return;

            if (nodes.Count < 3)
            {

                triangulation.Connexions[0].Add(1);
                triangulation.Connexions[1].Add(0);
                return;
            }

            // Only x and y are used. The triangle's p1, p2 and p3 then index into nodes in this
            // same order.
            List<Point> pointsToProcess = new List<Point>( nodes.Select(n => new Point(n.transform.position.x, n.transform.position.y)));

            List<Triangulator.Delauney.Triangle> triangles = null;

            triangles = Triangulator.Delauney.Triangulate(pointsToProcess);

            foreach (Triangulator.Delauney.Triangle t in triangles)
            {
                Geometry2D.Point ptA = (Geometry2D.Point)(Vector2)nodes[t.p1].transform.position;
                Geometry2D.Point ptB = (Geometry2D.Point)(Vector2)nodes[t.p2].transform.position;
                Geometry2D.Point ptC = (Geometry2D.Point)(Vector2)nodes[t.p3].transform.position;

                Geometry2D.Segment xAB = new Geometry2D.Segment(ptA, ptB);
                Geometry2D.Segment xBC = new Geometry2D.Segment(ptB, ptC);
                Geometry2D.Segment xCA = new Geometry2D.Segment(ptC, ptA);

                float distToA = (float)xBC.SupportLine().Distance(ptA);
                float distToB = (float)xCA.SupportLine().Distance(ptB);
                float distToC = (float)xAB.SupportLine().Distance(ptC);

                Geometry2D.Line leftOfBC = new Geometry2D.Line(ptA, xBC.SupportLine().Normal);
                Geometry2D.Line leftOfCA = new Geometry2D.Line(ptB, xCA.SupportLine().Normal);
                Geometry2D.Line leftOfAB = new Geometry2D.Line(ptC, xAB.SupportLine().Normal);

                // Each flag is true when the edge's two end vertices give same-sign values on the
                // line through the opposite vertex built from the edge's normal.
                bool rightOfA = leftOfBC.Value(ptB) * leftOfBC.Value(ptC) >= 0.0;
                bool rightOfB = leftOfCA.Value(ptC) * leftOfCA.Value(ptA) >= 0.0;
                bool rightOfC = leftOfAB.Value(ptA) * leftOfAB.Value(ptB) >= 0.0;

                // Bc segment
                if (rightOfA || distToA >= MinLinkToNodeDistance)
                {
                    if (!unacceptableLinks[t.p2, t.p3] && !unacceptableLinks[t.p3, t.p2])
                    {
                        triangulation.Connexions[t.p2].Add(t.p3);
                        triangulation.Connexions[t.p3].Add(t.p2);
                    }
                }
                else
                {
                    unacceptableLinks[t.p2, t.p3] = true;
                    unacceptableLinks[t.p3, t.p2] = true;
                }

                // AC segment
                if (rightOfB || distToB >= MinLinkToNodeDistance)
                {
                    if (!unacceptableLinks[t.p1, t.p3] && !unacceptableLinks[t.p3, t.p1])
                    {
                        triangulation.Connexions[t.p3].Add(t.p1);
                        triangulation.Connexions[t.p1].Add(t.p3);
                    }
                }
                else
                {
                    unacceptableLinks[t.p1, t.p3] = true;
                    unacceptableLinks[t.p3, t.p1] = true;
                }


                // AB segment
                if ( rightOfC || distToC >= MinLinkToNodeDistance)
                {
                    if(!unacceptableLinks[t.p1, t.p2] && !unacceptableLinks[t.p2, t.p1]) {
                        triangulation.Connexions[t.p1].Add(t.p2);
                        triangulation.Connexions[t.p2].Add(t.p1);
                    }
                }
                else
                {
                    unacceptableLinks[t.p1, t.p2] = true;
                    unacceptableLinks[t.p2, t.p1] = true;
                }


            }


            for (int i = 0; i < nodes.Count; i++)
            {
                // Edges shared by two triangles were added twice; this removes the repeats.
                triangulation.Connexions[i] = new List<int>(triangulation.Connexions[i].Distinct());
            }


            List<Link> links = new List<Link>();
            GetComponent<Context>().Galaxy.GetComponent<Item>().CollectAllChildItems(links);

            foreach (Link l in links)
            {
                // Each existing Link's Tail and Tip must form a kept triangulated pair; a node
                // that is not indexed makes the lookup throw.
                DebugTrace.Assert(CheckTriangulatedConnection(l.Tail, l.Tip));
            }

        }

        

    }
}
