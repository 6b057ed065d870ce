/*
 * A line stored as a*x + b*y + c = 0 with (a, b) scaled to unit length, so Value returns the
 * signed distance of a point from the line. Building from two distinct points or a non-zero vector
 * fills the coefficients; otherwise they stay zero and IsValid is false, which Equals, IsParallel
 * and Normalize all check. Intersections with lines and circles are solved in closed form from
 * these coefficients.
 */
using System;
using System.Collections.Generic;

namespace Geometry2D {
    public class Line : IGeometric2D, IEquatable<IGeometric2D> {
        public Line() {
            // The default is the x axis, y = 0.
            a = 0;
            b = 1;
            c = 0;
        }

        public Line(Line l) {
            a = l.a;
            b = l.b;
            c = l.c;
        }

        public Line(Point a, Point b) {
            if (a != b)
                MakeFrom(a, (Vector) (b - a));
        }

        public Line(Point o, Vector v) {
            if (v != Vector.Zero)
                MakeFrom(o, v);
        }

        public Line(double a, double b, double c) {
            this.a = a;
            this.b = b;
            this.c = c;
            Normalize();
        }

        public Line(double[] abc) {
            if (abc.Length >= 3) {
                a = abc[0];
                b = abc[1];
                c = abc[2];
                Normalize();
            }
        }

        public Vector Normal {
            get { return new Vector(a, b); }
        }

        public Vector Direction {
            get { return new Vector(-b, a); }
        }

        public Boolean IsParallel(Line other) {
            if (!IsValid || !other.IsValid) return false;
            if (this.Equals(other)) return true;
            // Because coefficients are normalised, parallel lines have equal or opposite normals;
            // the test is exact, with no tolerance.
            return (a == other.a && b == other.b) || (a == -other.a && b == -other.b);
        }

        // We give the most trivial intersection
        public Point Intersection(Line other) {
            if(IsParallel(other))
                return null;
            // Applies Cramer's rule to the two line equations; IsParallel has already ruled out a
            // zero denominator for exactly parallel lines.
            double y = (c*other.a - a*other.c) / (a*other.b - b*other.a);
            double x = (b*other.c - c*other.b) / (a*other.b - b*other.a);
            return new Point(x, y);
        }

        public List<Point> Intersection(Circle C) {
            var ret = new List<Point>();
           
            // Since the normal is unit length, this is the distance from the center. Farther than
            // the radius returns an empty list, exactly equal (compared without tolerance) returns
            // one point, and nearer returns two.
            double d = Math.Abs(Value(C.Center));
            if (d == C.Radius) {
                /* Then it's tangent and we only need one 
                 * line orthogonal, with C.c as the value
                 * in ax + by + c
                 */
                Line T = new Line(C.Center, Normal);
                // A line through the center along this line's normal meets this line at the foot
                // of the perpendicular, which is the tangent point.
                ret.Add(this.Intersection(T));
            }else if (d < C.Radius) {
                // Find who C crosses
                /* Find the orthogonal system around C
                 * Find T the tangent line to C that is orthogonal to H
                 * Find the intersection P between H and T
                 * Find a point P' at a distance d(P,C), on the opposite side relative to C
                 * Find line T' orthogonal to H by P'
                 * Find intersection T ^ H
                 * Find intersection T' ^ H
                 */
                double L = c + a * C.Center.x + b * C.Center.y;
                // L is the signed distance of the center, (-L*a, -L*b)/E is the foot of the
                // perpendicular relative to the center, and F/E is the half chord length along the
                // line direction; the two points are that foot plus and minus the half chord.
                double E = a * a + b * b;
                double F = Math.Sqrt(C.Radius * C.Radius * E - L * L);
                double sgn;
                if (a < 0)
                    sgn = 1;
                else
                    sgn = -1;
                double x1 = (-L * a + sgn * b * F) / E + C.Center.x;
                double x2 = (-L * a - sgn * b * F) / E + C.Center.x;
                double y1 = (-L * b + Math.Abs(a) * F) / E + C.Center.y;
                double y2 = (-L * b - Math.Abs(a) * F) / E + C.Center.y;
                ret.Add(new Point(x1, y1));
                ret.Add(new Point(x2, y2));
            }
            return ret;
        }

        // Inspectors
        public double Distance(Point p) {
            // Intersects this line with the perpendicular through p and measures the distance to
            // that foot point.
            Line H = new Line(p, this.Normal);
            Point q = this.Intersection(H);
            return Point.Distance(p, q);
        }

        public double Value(Point p) {
            return a * p.x + b * p.y + c;
        }

        public Line Translated(Vector v) {
            Line ret = new Line();
            ret.a = a;
            ret.b = b;
            // Shifts the line by v without renormalising, since (a, b) is unchanged. Example: x =
            // 0 (a=1, b=0, c=0) moved by (2, 0) gets c = -2, which is the line x = 2.
            ret.c = c - (a * v.x) - (b * v.y);
            return ret;
        }

        // Invariant
        public Boolean IsValid {
            get { return a != 0 || b != 0; }
        }

        public Boolean Equals(IGeometric2D other) {
            if (other.GetType() != this.GetType()) return false;
            if (!IsValid || !other.IsValid) return false;
            Line l = (Line) other;
            // A line also equals its coefficients with every sign flipped, since both describe the
            // same points.
            return (a == l.a && b == l.b && c == l.c) || (a == -l.a && b == -l.b && c == -l.c);
        }

        //Helper
        private void MakeFrom(Point o, Vector v) {
            // A vertical direction gives the line x = o.x and a horizontal one gives y = o.y;
            // otherwise (-v.y, v.x) is a normal to v and c is chosen so that o satisfies the
            // equation.
            if (v.x == 0) {
                a = 1;
                b = 0;
                c = -o.x;
            } else if (v.y == 0) {
                a = 0;
                b = 1;
                c = -o.y;
            } else {
                a = -v.y;
                b = v.x;
                c = o.x * v.y - o.y * v.x;
            }
            Normalize();
        }

        private void Normalize() {
            if (!IsValid) return;
            double n = Math.Sqrt(a * a + b * b);
            a /= n;
            b /= n;
            c /= n;
        }

        private double a;
        private double b;
        private double c;
    }
}
