/*
 * A half-plane given by a border line and a sample point; the sign of the line's value at that
 * point marks which side is inside.
 */
using System;

namespace Geometry2D {
    public class HalfPlane : IGeometric2D, IEquatable<IGeometric2D> {
        private Point ControlPoint;
        private double ControlValue;

        public HalfPlane(Line l, Point p) {
            Border = new Line(l);
            ControlPoint = p;
            ControlValue = Border.Value(ControlPoint);
        }

        public Boolean Contains(Point p) {
            // A point counts as inside when its value has the same sign as the control value, or
            // is zero on the border.
            return ControlValue * Border.Value(p) >= 0;
        }

        // Attributes
        public Line Border { get; protected set; }

        // Invariant
        public Boolean IsValid { get { return ControlValue != 0; } }

        public Boolean Equals(IGeometric2D other) {
            if (this.GetType() != other.GetType()) return false;
            if (!IsValid || !other.IsValid) return false;
            HalfPlane H = (HalfPlane) other;
            // Two half-planes are equal when their borders match and this control point lies
            // strictly on the other's inside side.
            return this.Border.Equals(H.Border) && H.ControlValue * H.Border.Value(this.ControlPoint) > 0;
        }
    }
}
