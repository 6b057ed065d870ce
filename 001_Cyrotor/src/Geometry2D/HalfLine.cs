/*
 * A ray in the plane from Head along a Direction that the constructors normalise, with its
 * intersection against lines and other rays. Intersections are first found on the supporting
 * lines, then kept only if they lie ahead of each ray's head.
 */
using System;

namespace Geometry2D {
    public class HalfLine : IGeometric2D, IEquatable<IGeometric2D> {
        public HalfLine() {
            Head = Point.Origin;
            Direction = new Vector(1, 0);
        }

        public HalfLine(Point a, Vector v) {
            Head = a;
            Direction = v.Normalized();
        }

        public HalfLine(Segment s) {
            Head = s.a;
            Direction = (Vector) (s.b - s.a);
            Direction.Normalize();
        }

        public Point Head { get; set; }
        public Vector Direction { get; set; }

        public Line SupportLine() {
            return new Line(Head, Direction);
        }

        public Point Intersection(Line L) {
            Line l = SupportLine();
            Point p = L.Intersection(l);
            if (p == null) return null;
            Vector AP = new Vector(Head, p);
            // A point exactly at Head gives a zero dot product and is rejected, as are points
            // behind it.
            if (Direction * AP > 0) return p; // Else dot product is negative
            return null;
        }

        public Point Intersection(HalfLine H) {
            Line l = this.SupportLine();
            Line l2 = H.SupportLine();
            Point p = l2.Intersection(l);
            if (p == null) return null;
            Vector AP = new Vector(Head, p),
                BP = new Vector(H.Head, p);
            // Both rays must reach the point; if either one points away, it is discarded.
            if (Direction * AP > 0 && H.Direction * BP > 0) return p;
            return null;
        }

        public Boolean IsValid {
            get { return Direction != Vector.Zero; }
        }

        public Boolean Equals(IGeometric2D other) {
            if (this.GetType() != other.GetType()) return false;
            if (!IsValid || !other.IsValid) return false;
            HalfLine h = (HalfLine) other;
            return this.Head == h.Head && this.Direction == h.Direction;
        }
    }
}
