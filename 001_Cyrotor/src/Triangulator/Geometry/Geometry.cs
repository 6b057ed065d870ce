/*
 * Plain data types for the triangulator: a point with mutable coordinates, a point that also
 * carries an attribute, an undirected index edge, and a value-type triangle of three point
 * indices.
 */
using System;

namespace Triangulator.Geometry
{
    public class Edge : IEquatable<Edge>
    {
        public int p1;
        public int p2;

        public Edge(int point1, int point2) {
            p1 = point1;
            p2 = point2;
        }

        public Edge() : this(0, 0){ }

        public bool Equals(Edge other) {
            // Direction is ignored: (3, 5) equals (5, 3).
            return (p1 == other.p2 && p2 == other.p1) || (p1 == other.p1 && p2 == other.p2);
        }
    }

    public class Point
    {
        protected double _X;
        protected double _Y;

        public Point(double x, double y) { _X = x; _Y = y; }

        public double x { get { return _X; } set { _X = value; } }
        public double y { get { return _Y; } set { _Y = value; } }

        public bool Equals2D(Point other) {
            // Coordinates are compared exactly, without tolerance.
            return (this.x == other.x && this.y == other.y);
        }
    }

    public class Point<T> : Point
    {
        private T _attr;

        public Point(double x, double y, T attribute) 
            : base(x, y) { _attr = attribute; }

        /// <summary>
        /// Without an attribute, the point carries default(T).
        /// </summary>
        public Point(double x, double y)
            : this(x, y, default(T)) { }

        public T Attribute { get { return _attr; } set { _attr = value; } }
    }

    /// <summary>
    /// As a struct, each copy of a Triangle is an independent value.
    /// </summary>
    public struct Triangle
    {
        public int p1;
        public int p2;
        public int p3;

        public Triangle(int point1, int point2, int point3) {
            p1 = point1;
            p2 = point2;
            p3 = point3;
        }
    }
}
