/*
 * A 2D circle given by center and radius, built either directly or as the circumscribed circle of
 * three distinct points, with disk containment, an axis-aligned bounding box and exact equality.
 */
using System;


namespace Geometry2D {
    public class Circle : IGeometric2D, IEquatable<IGeometric2D> {
        public Circle() {
            Center= Point.Origin;
            Radius = 0;
        }

        public Circle(Point o, Double r) {
            Center = new Point(o);
            Radius = r;
        }

        // Circum circle
        public Circle(Point A, Point B, Point C) {
            if (A == B || B == C || A == C) {
                throw new Exception("Need three different points!");
            }

            /* Steps:
             * - Find the middle point of two lines using A, B, C (perpendicular 
             *      bisectors)
             * - Repeat for a different pair
             * - Find the intersection of the two bisectors
             */
            double ABx = (A.x + C.x) / 2;
            double ABy = (A.y + C.y) / 2;
            double BDx = (B.x + C.x) / 2;
            double BDy = (B.y + C.y) / 2;
            // The bisector directions are perpendicular to AC and to BC, switching to a horizontal
            // direction when that side is vertical. Example: A=(0,0), B=(2,0), C=(0,2) give
            // midpoints (0,1) and (1,1), FE=(1,0), FD=(-1,-1) and ti=1, so Center=(1,1) and
            // Radius=√2.
            double FEf, FEt, FDf, FDt;
            if(A.x == C.x) {
                FEf = 1;
                FEt = 0;
            } else {
                FEf = (C.y - A.y) / (A.x - C.x);
                FEt = 1;
            }
            if (B.x == C.x) {
                FDf = -1;
                FDt = 0;
            } else {
                FDf = (B.y - C.y) / (B.x - C.x);
                FDt = -1;
            }

            // Find intersection 
            double ti = (FDt * (BDx - ABx) - FDf * (BDy - ABy)) / (FEf * FDt - FDf * FEt);
            // ti, solved by Cramer's rule on the 2x2 system, is the parameter along the AC
            // bisector where it meets the BC bisector.
            Center = new Point(ABx + ti * FEf, ABy + ti * FEt);
            Radius = Point.Distance(Center, A);
        }

        // Properties
        public Point Center { get; set; }
        public Double Radius { get; set; }

        // Methods
        public bool DiskContains(Point p) {
            // Points exactly on the circle count as inside.
            return Point.Distance(Center, p) <= Radius;
        }

        // Invariant
        public Rectangle BoundingRectangle {
            get {
                return new Rectangle(
                    new Point(Center.x - Radius, Center.y - Radius),
                    new Point(Center.x + Radius, Center.y + Radius));
            }
        }

        public Boolean IsValid {
            get { return Radius > 0; }
        }

        public Boolean Equals(IGeometric2D other) {
            if (this.GetType() != other.GetType()) return false;
            Circle C = (Circle)other;
            // Radius is compared exactly, with no tolerance.
            return this.Center == C.Center && this.Radius == C.Radius;
        }
    }
}
