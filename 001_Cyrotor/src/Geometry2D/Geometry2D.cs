using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Geometry2D
{
    /// <summary>
    /// 2D Generic Point class (no height value)
    /// The origin lies at the center of the screen.
    /// Z starts at the navel and goes upwards
    /// X Start at the center of the screen and goes to the right.
    /// </summary>
    public class Point : IGeometric2D, IEquatable<IGeometric2D>
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public Point() 
        {
            x = 0;
            y = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_x"> The X coordinate </param>
        /// <param name="_y"> The Y coordinate </param>
        public Point(double _x, double _y) 
        {
            x = _x;
            y = _y;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="p"> Another Point object to copy </param>
        public Point(Point p) 
        {
            x = p.x;
            y = p.y;
        }

        /// <summary>
        /// Vector constructor. Makes a Point from a Vector
        /// </summary>
        /// <param name="v"> A Vector object to copy </param>
        public Point(Vector v) 
        {
            x = v.x;
            y = v.y;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Implicit conversion to Vector2
        /// </summary>
        /// <param name="p"> A Point object to convert </param>
        /// <returns> A Vector2 object </returns>
        public static implicit operator Vector2(Point p)
        {
            // Narrowing to float can lose precision for large or finely spaced coordinates.
            return new Vector2((float) p.x, (float) p.y);
        }

        /// <summary>
        /// Explicit conversion to Points
        /// </summary>
        /// <param name="v"> A Vector2 object to convert</param>
        /// <returns> A Point object </returns>
        public static explicit operator Point(Vector2 v) 
        {
            return new Point(v.x, v.y);
        }

        /// <summary>
        /// Implicit conversion to Vector object
        /// Makes a Vector object pointing to this Point from the Origin
        /// </summary>
        /// <param name="p"> A Point object to convert</param>
        /// <returns> A Vector object </returns>
        public static implicit operator Vector(Point p) 
        {
            return new Vector(p.x, p.y);
        }

        /// <summary>
        /// [+] Operator
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="b"> Another Point object </param>
        /// <returns> A Point object which is the sum of the 2 other Point </returns>
        public static Point operator +(Point a, Point b) 
        {
            return new Point(a.x + b.x, a.y + b.y);
        }

        /// <summary>
        /// [+] Operator
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="v"> A Vector object </param>
        /// <returns> A Point which is the translation of the first by the second </returns>
        public static Point operator +(Point a, Vector v)
        {
            return new Point(a.x + v.x, a.y + v.y);
        }

        /// <summary>
        /// [-] Operator
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="b"> Another Point object </param>
        /// <returns> A Point object which is the difference of the 2 other Point </returns>
        public static Point operator -(Point a, Point b) 
        {
            return new Point(a.x - b.x, a.y - b.y);
        }

        /// <summary>
        /// [-] Operator
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="v"> A Vector object </param>
        /// <returns> A Point which is a translating backwards of the first by the second </returns>
        public static Point operator -(Point a, Vector v) 
        {
            return new Point(a.x - v.x, a.y - v.y);
        }

        /// <summary>
        /// [-] Operator
        /// Unary operator.
        /// Reflects the Point
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <returns> A Point which is the reflection of the other </returns>
        public static Point operator -(Point a) 
        {
            return new Point(-a.x, -a.y);
        }

        /// <summary>
        /// [/] Operator
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="p"> A scalar </param>
        /// <returns> A Point which is a result of the division </returns>
        public static Point operator /(Point a, double p) 
        {
            // An exact zero divisor throws instead of producing infinities or NaN coordinates.
            if (p == 0)
                throw new Exception("Point divided by zero");
            return new Point(a.x / p, a.y / p);
        }

        /// <summary>
        /// [*] Operator
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="p"> A scalar </param>
        /// <returns> A Point which is a result of the multiplication </returns>
        public static Point operator *(Point a, double p)
        {
            return new Point(a.x * p, a.y * p);
        }

        /// <summary>
        /// [*] Operator
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="p"> A scalar </param>
        /// <returns> A Point which is a result of the multiplication </returns>
        public static Point operator *(double p, Point a)
        {
            return new Point(a.x * p, a.y * p);
        }

        #endregion

        #region Non-Static Methods

        /// <summary>
        /// Distance between 2 points
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="b"> Another Point object</param>
        /// <returns> The distance between both Points </returns>
        public static double Distance(Point a, Point b)
        {
            // Euclidean distance. For example, (0,0) to (3,4) gives 5.
            return Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
        }

        /// <summary>
        /// Gives the closest point from a Point within a set
        /// </summary>
        /// <param name="a"> A Point </param>
        /// <param name="set"> A set of Points </param>
        /// <returns> The closest point </returns>
        public static Point Closest(Point a, IEnumerable<Point> set)
        {
            Point p = null;
            double dist;

            // Every point of the set lies inside the box that also holds a, so no distance can
            // exceed the box diagonal. Twice the diagonal is therefore an upper bound for the
            // first comparison. An empty set returns null. If every point coincides with a, the
            // bound is 0 and null is returned too.
            double mint = Point.BoundingRectangle(new List<Point>(set) {a}).diagonal.Length * 2;
            
            foreach(Point pt in set)
            {
                // The comparison is strict, so on equal distances the first point met is kept.
                if ((dist = Point.Distance(a, pt)) < mint)
                {
                    mint = dist;
                    p = pt;
                }
            }

            return p;
        }

        /// <summary>
        /// Gives the farther point from another within a set
        /// </summary>
        /// <param name="a"> A Point </param>
        /// <param name="set"> A set of Points</param>
        /// <returns> The farthest point </returns>
        public static Point Farthest(Point a, IEnumerable<Point> set)
        {
            Point p = null;
            double dist;
            List<Point> l = new List<Point>(set);

            l.Add(a);

            // Starting at 0 means points at distance 0 are never chosen. An empty set, or one
            // where every point equals a, returns null.
            double maxt = 0;
            
            foreach(Point pt in set)
            {
                // The comparison is strict, so on equal distances the first point met is kept.
                if ((dist = Point.Distance(a, pt)) > maxt)
                {
                    maxt = dist;
                    p = pt;
                }
            }

            return p;
        }

        /// <summary>
        /// Returns minimum Rectangle enclosing the set of Points
        /// </summary>
        /// <param name="set"> A set of Points </param>
        /// <returns> A Rectangle </returns>
        public static Rectangle BoundingRectangle(IEnumerable<Point> set)
        {
            // Avoid errors
            if (set.Count() == 0)
                return new Rectangle();

            // All four bounds start from the first point rather than from infinities, so a single
            // point yields a zero-size rectangle at that point. For example, (1,5) and (3,2) give
            // bottom left (1,2) and top right (3,5).
            double mx = set.First().x;
            double Mx = set.First().x;
            double my = set.First().y;
            double My = set.First().y;

            foreach (Point p in set)
            {
                if (p.x < mx)
                    mx = p.x;
                if (p.x > Mx)
                    Mx = p.x;
                if (p.y < my)
                    my = p.y;
                if (p.y > My)
                    My = p.y;
            }

            return new Rectangle(new Point(mx, my), new Point(Mx, My));
        }

        /// <summary>
        /// Gives the center of mass of a set of Points
        /// </summary>
        /// <param name="set"> A set of Points </param>
        /// <returns> The point, representing the barycenter of the set </returns>
        public static Point CenterOfMass(IEnumerable<Point> set)
        {
            // An empty set returns the shared Origin instance rather than a new point.
            if (set.Count() == 0)
                return Point.Origin;

            // Plain average of the coordinates. For example, (0,0), (2,0) and (1,3) give (1,1).
            Point C = new Point(0, 0);

            foreach (Point p in set)
            {
                C += p;
            }

            C /= set.Count();

            return C;
        }

        /// <summary>
        /// Gives the center of mass of a set of weighted points
        /// </summary>
        /// <param name="points"> A set of Points </param>
        /// <param name="weights"> A set of weights </param>
        /// <returns> The point, representing the barycenter of the weighted set </returns>
        public static Point CenterOfMass(IList<Point> points, IList<double> weights)
        {
            // In case of error
            if (points.Count() > weights.Count())
                throw new Exception("Center Of Mass : not enough weights for every point");

            // Weights are applied as given and never divided by their sum, so they must already
            // add up to 1 for a true barycenter. Extra weights beyond the point count are ignored.
            Point C = new Point();

            for (int i = 0; i < points.Count(); i++)
            {
                C += weights[i] * points[i];
            }

            return C;
        }

        /// <summary>
        /// Calculates the midpoint between 2 points
        /// </summary>
        /// <param name="A"> A Point </param>
        /// <param name="B"> Another Point </param>
        /// <returns> The midpoint between both Point </returns>
        public static Point MidPoint(Point A, Point B)
        {
            Point M = new Point();
            // The midpoint is (A + B) / 2. For example, (0,0) and (4,2) give (2,1).
            M = (A + B) / 2;
            return M;
        }

        /// <summary>
        /// Move the point to a new location
        /// </summary>
        /// <param name="p"> The new location </param>
        public void MoveTo(Point p) 
        {
            x = p.x;
            y = p.y;
        }

        #endregion

        #region Properties
        /// <summary>
        /// 2D Point Origin
        /// </summary>
        public static Point Origin = new Point();

        /// <summary>
        /// The x coordinate of the Point
        /// </summary>
        public double x { get; set; }

        /// <summary>
        /// The y coordinate of the Point
        /// </summary>
        public double y { get; set; }

        /// <summary>
        /// The radial coordinate of the Point
        /// </summary>
        public double rho 
        {
            // Polar radius, the distance from the origin. For example, (3,4) gives 5.
            get => Point.Distance(Point.Origin, this);
        }

        /// <summary>
        /// The angular coordinate of the point
        /// </summary>
        public double theta
        { 
            // Polar angle in radians, in the range -pi to pi. Atan2 takes y first.
            get => Math.Atan2(y, x);
        }

        /// <summary>
        /// Point validity.
        /// </summary>
        public bool IsValid
        {
            get => true;
        }

        #endregion
        
        #region Overriden Methods

        /// <summary>
        /// [EQUALS] Operator
        /// </summary>
        /// <param name="other"> Another Point object </param>
        /// <returns> True if the points are the same, false otherwise</returns>
        public bool Equals(IGeometric2D other)
        {
            // Equality requires the exact same runtime type and exact double equality of both
            // coordinates, with no tolerance.
            if (other.GetType() == GetType())
                return ((Point)other).x == x && ((Point)other).y == y;
            return false;
        }

        #endregion
    }

    
    /// <summary>
    /// A polygon.
    /// Points are stored in a clockwise order
    /// The set of points is not ordered nor cyclic
    /// </summary>
    public class Polygon
    {
        #region Constructors

        /// <summary>
        /// Constructor from a list of points representing the vertices
        /// </summary>
        /// <param name="list"> The list of vertices </param>
        public Polygon(List<Point> list)
        {
            // The list is copied, so later changes to the caller's list do not reach this polygon.
            this.vertices = new List<Point>(list);
            this.MakeEdges();
            BoundingRectangle = Point.BoundingRectangle(vertices);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"> Another polygon to copy </param>
        public Polygon(Polygon other)
        {
            // Only the list is copied. The Point objects are shared with the other polygon.
            this.vertices = new List<Point>(other.vertices);
            this.MakeEdges();
            BoundingRectangle = Point.BoundingRectangle(vertices);
        }

        public Polygon(Rectangle rect)
        {
            this.vertices = new List<Point>();
            // Five vertices, with the first corner repeated at the end. MakeEdges only links
            // consecutive vertices, so the repeat is what produces the closing edge.
            this.vertices.Add(new Point(rect.bottomLeft));
            this.vertices.Add(new Point(rect.topRight.x, rect.bottomLeft.y));
            this.vertices.Add(new Point(rect.topRight));
            this.vertices.Add(new Point(rect.bottomLeft.x, rect.topRight.y));
            this.vertices.Add(new Point(rect.bottomLeft));
            this.MakeEdges();
            // The source rectangle instance is reused as the bounding rectangle instead of being
            // recomputed.
            this.BoundingRectangle = rect;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Computes all the intersections of a polygon with a segment
        /// </summary>
        /// <param name="S"> A segment</param>
        /// <returns> A list of point of intersection, one instance per point even when 2 or multiple edges of the polygon are on the same line as S. </returns>
        public List<Point> Intersections(Segment S)
        {
            // Each edge is tested independently. A crossing exactly at a shared vertex can
            // therefore be reported once for each edge touching it.
            List<Point> liste = new List<Point>();

            foreach (Segment side in this.edges)
            {
                Point p = side.Intersection(S);
                if (p != null)
                    liste.Add(p);
            }

            return liste;
        }

        /// <summary>
        /// Computes all the intersections of a polygon with a line
        /// </summary>
        /// <param name="L"> A line</param>
        /// <returns> A list of point of intersection, one instance per point even when 2 or multiple edges of the polygon are on the same line as S. </returns>
        public List<Point> Intersections(Line L)
        {
            List<Point> liste = new List<Point>();

            foreach (Segment side in this.edges)
            {
                Point p = side.Intersection(L);
                if (p != null)
                    liste.Add(p);
            }

            return liste;
        }

        /// <summary>
        /// Computes all the intersections of a polygon with a half line
        /// </summary>
        /// <param name="H"> A half line</param>
        /// <returns> A list of point of intersection, one instance per point even when 2 or multiple edges of the polygon are on the same line as S. </returns>
        public List<Point> Intersections(HalfLine H)
        {
            List<Point> liste = new List<Point>();

            foreach (Segment side in this.edges)
            {
                Point p = side.Intersection(H);
                if (p != null)
                    liste.Add(p);
            }

            return liste;
        }

        /// <summary>
        /// Computes all the intersections of a polygon with a segment
        /// </summary>
        /// <param name="S"> A segment</param>
        /// <param name="set"> The set of segments on which an intersection is found </param>
        /// <returns> A list of point of intersection, one instance per point even when 2 or multiple edges of the polygon are on the same line as S. </returns>
        public List<Point> Intersections(Segment S, ref List<Segment> set)
        {
            // Edges that intersect are appended to the caller's list, which is never cleared here.
            // The list must not be null.
            List<Point> liste = new List<Point>();

            foreach (Segment side in this.edges)
            {
                Point p = side.Intersection(S);
                if (p != null)
                {
                    liste.Add(p);
                    set.Add(side);
                }
            }

            return liste;
        }

        /// <summary>
        /// Computes all the intersections of a polygon with a line
        /// </summary>
        /// <param name="L"> A line</param>
        /// <param name="set"> The set of segments on which an intersection is found </param>
        /// <returns> A list of point of intersection, one instance per point even when 2 or multiple edges of the polygon are on the same line as S. </returns>
        public List<Point> Intersections(Line L, ref List<Segment> set)
        {
            List<Point> liste = new List<Point>();

            foreach (Segment side in this.edges)
            {
                Point p = side.Intersection(L);
                if (p != null)
                {
                    liste.Add(p);
                    set.Add(side);
                }
            }

            return liste;
        }

        /// <summary>
        /// Computes all the intersections of a polygon with a half line
        /// </summary>
        /// <param name="H"> A half line</param>
        /// <param name="set"> The set of segments on which an intersection is found </param>
        /// <returns> A list of point of intersection, one instance per point even when 2 or multiple edges of the polygon are on the same line as S. </returns>
        public List<Point> Intersections(HalfLine H, ref List<Segment> set)
        {
            List<Point> liste = new List<Point>();

            foreach (Segment side in this.edges)
            {
                Point p = side.Intersection(H);
                if (p != null)
                {
                    liste.Add(p);
                    set.Add(side);
                }
            }

            return liste;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The polygon's vertices
        /// </summary>
        public List<Point> vertices { get; protected set; }

        /// <summary>
        /// The polygon's edges
        /// </summary>
        public List<Segment> edges { get; protected set; }

        /// <summary>
        /// If computed, contains points of all self crossings.
        /// </summary>
        public List<Point> selfCrossPoints { get; protected set; }

        /// <summary>
        /// If computed, contains the index of all edges whose starting point cross the polygon.
        /// Index i means edge[i]
        /// </summary>
        public List<int> selfCrossingEdges { get; protected set; }

        /// <summary>
        /// Minimal rectangle encompassing the polygon
        /// </summary>
        public Rectangle BoundingRectangle { get; protected set; }

        #endregion

        #region Other Methods


        /// <summary>
        /// Tells whether the polygon is a closed polygon or not
        /// In order for it to be closed, it must have at least 3 vertices and the vertex 0 must be equal to the last vertex
        /// </summary>
        /// <returns> True if closed, false otherwise </returns>
        public bool IsClosed()
        {
            if (vertices.Count < 3)
                return false;

            // Closure is decided by comparing the first and last entries of the vertex list.
            return this.vertices.First().Equals(this.vertices.Last());
        }

        /// <summary>
        /// Forces the vertices to make the polygon a closed one.
        /// Useless if the polygon does not have enough vertices.
        /// </summary>
        public void ForceClose()
        {
            if (vertices.Count < 3)
                return;
            // The appended copy closes the ring, but edges and BoundingRectangle are not rebuilt
            // here. They still describe the vertices as they were before.
            if (!this.vertices.First().Equals(this.vertices.Last()))
                this.vertices.Add(new Point(this.vertices.First()));
        }

        /// <summary>
        /// Computes all the edges of the polygon, according to the vertices
        /// </summary>
        private void MakeEdges()
        {
            // All three lists are replaced, so the results of an earlier call never mix with new
            // ones.
            edges = new List<Segment>();
            selfCrossPoints = new List<Point>();
            selfCrossingEdges = new List<int>();

            if (this.vertices.Count > 1)
            {
                // Edges join vertex i to vertex i+1 only, with no edge from the last vertex back
                // to the first. A closed outline needs its first vertex repeated at the end.
                for (int i = 0; i < this.vertices.Count - 1; i++)
                {
                    edges.Add(new Segment(this.vertices[i], this.vertices[i + 1]));
                }

                // Each edge is intersected against every edge of the polygon, including its own
                // neighbours. This must run after all edges exist.
                foreach (Segment s in this.edges)
                {
                    List<Point> buffer = new List<Point>(this.Intersections(s));
                    buffer.RemoveAll(p => this.vertices.Exists(v => v.Equals(p)));
                    selfCrossPoints.AddRange(buffer);
                    // An edge counts as self-crossing as soon as it produced at least one
                    // intersection.
                    if (buffer.Count > 0)
                        this.selfCrossingEdges.Add(this.edges.IndexOf(s));
                }

                selfCrossPoints.RemoveAll(p => this.vertices.Contains(p));
            }
        }
        #endregion        
        
    }

    /// <summary>
    /// An horizontal rectangle
    /// </summary>
    public class Rectangle : IGeometric2D, IEquatable<IGeometric2D>
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public Rectangle() 
        {
            // Both corners refer to the shared Origin instance, so the result is an empty
            // rectangle at (0,0).
            this.topRight = Point.Origin;
            this.bottomLeft = Point.Origin;
        }

        /// <summary>
        /// Regular constructor
        /// </summary>
        /// <param name="a"> A point </param>
        /// <param name="b"> Diagonal opposed to the first point</param>
        public Rectangle(Point a, Point b)
        {
            // The corners are normalized, so any pair of opposite corners works. For example,
            // (3,1) and (0,4) give bottom left (0,1) and top right (3,4).
            this.topRight = new Point(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            this.bottomLeft = new Point(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        }

        /// <summary>
        /// Constructor from a point and and Vector2
        /// </summary>
        /// <param name="bottomLeft"> The bottomLeft point of the rectangle </param>
        /// <param name="size"> A vector, representing height and width of the rectangle. </param>
        public Rectangle(Point bottomLeft, Vector size) 
        {
            // Nothing is normalized here. The size vector should have non-negative components,
            // otherwise topRight ends up below or left of bottomLeft and Contains rejects every
            // point.
            this.bottomLeft = bottomLeft;
            this.topRight = this.bottomLeft + size;
        }

        /// <summary>
        /// Constructor from a given segment being one diagonal
        /// </summary>
        /// <param name="diagonal"> A segment </param>
        public Rectangle(Segment diagonal)
        {
            Point a = diagonal.a;
            Point b = diagonal.b;
            this.topRight = new Point(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            this.bottomLeft = new Point(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        }

        #endregion

        #region Properties

        /// The top right corner
        public Point topRight {
            get; private set;
        }

        /// The bottom left corner
        public Point bottomLeft {
            get; private set;
        }

        /// Diagonal of the rectangle
        public Vector diagonal 
        {
            // The diagonal is the width and height as a vector. For example, corners (1,2) and
            // (5,4) give (4,2).
            get => new Vector(bottomLeft, topRight);
        }

        /// The center of the rectangle
        public Point center 
        {
            // Bottom left plus half the diagonal. For example, corners (1,2) and (5,4) give center
            // (3,3).
            get => new Point(bottomLeft + diagonal / 2);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether a point is inside the rectangle or not 
        /// </summary>
        /// <param name="p"> The point </param>
        /// <returns> True if the point is in,false otherwise </returns>
        public bool Contains(Point p)
        {
            // The bounds are inclusive, so points on the border count as inside.
            return p.x >= bottomLeft.x && p.x <= topRight.x && p.y >= bottomLeft.y && p.y <= topRight.y;
        }

        /// <summary>
        /// Makes rectangle bigger around its center
        /// </summary>
        /// <param name="factor"> Enlargement factor </param>
        public void Grow(double factor)
        {
            // A non-positive factor is ignored. A factor between 0 and 1 shrinks the rectangle
            // around its center.
            if (factor <= 0)
                return;

            // Each corner moves outward by half the size change. For example, with diagonal (4,2)
            // and factor 2, renew is (8,4) and diff is (2,1). The corners move by 2 in x and 1 in
            // y, which doubles the size while keeping the center.
            Vector renew = new Vector(diagonal * factor);
            Vector diff = new Vector((renew - diagonal) / 2);
            topRight += diff;
            bottomLeft -= diff;
        }

        /// <summary>
        /// Picks a random point (uniformly) inside the rectangle
        /// </summary>
        /// <param name="RGen"> Optionale randomizer object </param>
        /// <returns> A pseudo random (or not) point </returns>
        public Point RandomPoint(CoreUtils.Randomizer RGen = null)
        {
            // Without an argument, a new randomizer built with 0 is created on every call.
            CoreUtils.Randomizer RG = RGen ?? new CoreUtils.Randomizer(0);
            // Each axis is drawn independently between its two bounds.
            return new Point(bottomLeft.x + RG.NextDouble() * (topRight.x - bottomLeft.x), bottomLeft.y + RG.NextDouble() * (topRight.y - bottomLeft.y));
        }

        /// <summary>
        /// Rectangle validity (non-negative area)
        /// </summary>
        public bool IsValid 
        {
            // The rectangle is invalid only when both corners coincide. A zero width or a zero
            // height alone still counts as valid.
            get => !topRight.Equals(bottomLeft);
        }

        /// <summary>
        /// [EQUAL] Operator
        /// </summary>
        /// <param name="other"> Another Rectangle Object </param>
        /// <returns> True if the rectangles are the same, false otherwise. </returns>
        public bool Equals(IGeometric2D other)
        {
            if (GetType() != other.GetType())
                return false;
            Rectangle R = (Rectangle)other;
            return topRight.Equals(R.topRight) && bottomLeft.Equals(R.bottomLeft);
        }

        #endregion
    }

    /// <summary>
    /// A segment consisting of 2 non-infinite points
    /// </summary>
    public class Segment : IGeometric2D, IEquatable<IGeometric2D>
    {
        #region Constructors

        /// <summary>
        /// Constructor from 2 given points
        /// </summary>
        /// <param name="a"> The first point </param>
        /// <param name="b"> The second point </param>
        public Segment(Point a, Point b)
        {
            this.a = a;
            this.b = b;
        }

        /// <summary>
        /// Segment from a array containing 2 Point object 
        /// </summary>
        /// <param name="array"> An array containing 2 points</param>
        public Segment(IEnumerable<Point> set)
        {
            // For any count other than 2, both ends stay null and IsValid is false.
            if (set.Count() == 2)
            {
                this.a = set.ToArray()[0];
                this.b = set.ToArray()[1];
            }
                
        }
        #endregion

        #region Methods

        /// <summary>
        /// The point laying at the middle of the segment
        /// </summary>
        /// <returns> The midpoint </returns>
        public Point MidPoint()
        {
            return new Point((a + b) / 2);
        }

        /// <summary>
        /// The Line that passes through both points of the segment
        /// </summary>
        /// <returns> The line </returns>
        public Line SupportLine()
        {
            return new Line(a, b);
        }

        /// <summary>
        /// The length of the segment
        /// </summary>
        public double Length
        {
            // The length is symmetric in a and b.
            get => Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        }

        /// <summary>
        /// Intersection of the segment with another one. If they do not cross, returns null
        /// </summary>
        /// <param name="s"> Another segment </param>
        /// <returns> The Point representing the intersection, null if they don't cross </returns>
        public Point Intersection(Segment s)
        {
            Line A = this.SupportLine();
            Line B = s.SupportLine();
            // If the two support lines do not meet, the result is null. This covers parallel
            // segments, including collinear ones that overlap.
            Point i = A.Intersection(B);


            if (i == null)
                return null;

            // The support lines meet inside both segments only when each segment has its endpoints
            // on opposite sides of the other's line. A product of 0 means an endpoint lies on the
            // line, so touching counts as crossing.
            if (A.Value(s.a) * A.Value(s.b) <= 0 && B.Value(this.a) * B.Value(this.b) <= 0)
                return i;
            else 
                return null;
        }

        /// <summary>
        /// Intersection of the segment with a Line. If they do not cross, returns null
        /// </summary>
        /// <param name="s"> A Line</param>
        /// <returns> The Point representing the intersection, null if they don't cross </returns>
        public Point Intersection(Line D)
        {
            Line A = this.SupportLine();
            Point inter = A.Intersection(D);

            if (inter == null)
                return null;

            // Only the segment is bounded here. Its endpoints must lie on opposite sides of the
            // line, or on it.
            if (D.Value(a) * D.Value(b) <= 0)
                return inter;
            else
                return null;
        }

        /// <summary>
        /// Intersection of the segment with an half line. If they do not cross, returns null
        /// </summary>
        /// <param name="s"> An half line</param>
        /// <returns> The Point representing the intersection, null if they don't cross </returns>
        public Point Intersection(HalfLine H)
        {
            Line A = this.SupportLine();
            Line B = H.SupportLine();
            Point i = A.Intersection(B);

            if (i == null) // A and B are parallel
                return null;

            // The vector runs from the half line's head to the candidate point.
            Vector v = new Vector(H.Head, i);
           
            // A positive scalar product with the direction means the point lies ahead of the head.
            // A point exactly at the head is rejected.
            if (B.Value(this.a) * B.Value(this.b) <= 0 && (v* H.Direction) > 0)
                return i;
            else
                return null;
        }

        /// <summary>
        /// Distance from a point to the segment
        /// </summary>
        /// <param name="P"> A Point </param>
        /// <returns> A number, representing the distance </returns>
        public double Distance(Point P)
        {
            Line L = this.SupportLine();
            // M and N are the perpendiculars to the segment through each endpoint. Together they
            // bound the strip in which a point projects onto the segment.
            Line M = new Line(this.a, L.Normal);
            Line N = new Line(this.b, L.Normal);

            // P lies outside the strip when it is on the same side of both perpendiculars, which
            // makes the product positive. For example, with a=(0,0), b=(2,0) and P=(3,1), P is
            // outside and the distance to b is about 1.414.
            double z = M.Value(P) * N.Value(P);

            // Inside the strip, or on its border, the perpendicular distance to the support line
            // is used.
            if (z > 0) // the feet on the point is outside the segment
                return Math.Min(Point.Distance(P, this.a), Point.Distance(P, this.b));
            else return L.Distance(P);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The first point
        /// </summary>
        public Point a { get; protected set; }

        /// <summary>
        /// The second point
        /// </summary>
        public Point b { get; protected set; }

        /// <summary>
        /// The segment validity.
        /// Two different points non-null points are needed.
        /// </summary>
        public bool IsValid
        {
            // A valid segment needs both ends set and not equal by coordinates.
            get => a != null && null != b && !a.Equals(b);
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// [EQUALS] Operator
        /// </summary>
        /// <param name="other"> Another Segment Object</param>
        /// <returns> True if the segments are the same, false otherwise</returns>
        public bool Equals(IGeometric2D other)
        {
            if (GetType() != other.GetType())
                return false;
            Segment o = (Segment)other;
            // The segment has no direction for equality, so (a,b) equals (b,a).
            return (a.Equals(o.a) && b.Equals(o.b)) || (a.Equals(o.b) && b.Equals(o.a));
        }

        #endregion
    }

    /// <summary>
    /// A triangular surface 
    /// </summary>
    public class Triangle : IGeometric2D, IEquatable<IGeometric2D>
    {
        #region Constructors

        /// <summary>
        /// Constructor with 3 points
        /// </summary>
        /// <param name="a"> A Point</param>
        /// <param name="b"> Another Point</param>
        /// <param name="c"> Another Point</param>
        public Triangle(Point a, Point b, Point c)
        {
            this.A = a;
            this.B = b;
            this.C = c;
        }
        
        /// <summary>
        /// Triangle created from a set of 3 Points
        /// </summary>
        /// <param name="set"> The set of Points</param>
        public Triangle(IEnumerable<Point> set)
        {
            // For any count other than 3, the vertices stay null and IsValid is false.
            if (set.Count() == 3)
            {
                this.A = set.ToArray()[0];
                this.B = set.ToArray()[1];
                this.C = set.ToArray()[2];
            }
        }


        #endregion

        #region Properties

        /// <summary>
        /// Vertices of the Triangle
        /// </summary>
        public Point A { get; private set; }
        public Point B { get; private set; }
        public Point C { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether the given point P is inside the triangle
        /// The triangle is splitted in 3 halfplanes.
        /// The point must lie in all of them.
        /// </summary>
        /// <param name="p"> The given point </param>
        /// <returns> True if inside, false otherwise </returns>
        public bool Contains(Point p)
        {
            // Each half plane is bounded by one side and holds the opposite vertex. A point is
            // inside only if it is on the vertex side of all three sides.
            HalfPlane AB = new HalfPlane(new Line(B, C), A);
            HalfPlane BC = new HalfPlane(new Line(C, A), B);
            HalfPlane CA = new HalfPlane(new Line(A, B), C);

            return AB.Contains(p) && BC.Contains(p) && CA.Contains(p);
        }

        /// <summary>
        /// Calculates the surface area of the triangle
        /// </summary>
        public double Surface
        {
            get
            {
                Segment AB = new Segment(this.A, this.B);
                // This is the perpendicular to AB through C. Its meeting point with AB is the foot
                // of the height.
                Line A_normalAB = new Line(this.C, AB.SupportLine().Normal);
                Point i = new Point(AB.SupportLine().Intersection(A_normalAB));
                if (i == null)
                    return 0;
                Segment Ci = new Segment(this.C, i);
                // Half of base times height. For example, A(0,0), B(4,0) and C(1,3) give foot
                // (1,0), height 3 and surface 6.
                return 0.5 * AB.Length * Ci.Length;
            }
        }

        /// <summary>
        /// Triangle validity (not degenerated)
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A vertex can be null when the set constructor received the wrong count.
                if (A == null || B == null || C == null) 
                    return false;

                if (A == B || B == C || C == A) 
                    return false;

                return true;
            }
        }

        /// <summary>
        /// [EQUALS] Operator
        /// </summary>
        /// <param name="other"> Another Triangle Object </param>
        /// <returns> True if the triangles are the same, false otherwise. </returns>
        public bool Equals(IGeometric2D other)
        {
            if (GetType() != other.GetType())
                return false;
            // Invalid triangles never compare equal, not even to themselves.
            if (!this.IsValid || !other.IsValid)
                return false;
            // The comparison uses sets, so the vertex order does not matter.
            HashSet<Point> s = new HashSet<Point>() { A, B, C };
            Triangle t = (Triangle) other;
            HashSet<Point> z = new HashSet<Point>() { t.A, t.B, t.C };
            return s.All(p => z.Any(q => q.Equals(p))) && z.All(q => s.Any(p => p.Equals(q)));
        }

        #endregion
    }

    /// <summary>
    /// A circle sector ("secteur"), with non-Infinite radius
    /// </summary>
    public class TriangleFan
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public TriangleFan() 
        {
            // No center is set, so center stays null.
            vertices = new List<Point>();
            edges = new List<Segment>();
            triangles = new List<Triangle>();
        }

        /// <summary>
        /// Constructor from center and vertices
        /// </summary>
        /// <param name="center"> The pivot point </param>
        /// <param name="vertices"> The vertices</param>
        public TriangleFan(Point center, IEnumerable<Point> vertices) 
        {
            this.center = center;
            // The list is copied. Vertices are sorted by angle around the center before the edges
            // and triangles are built from that order.
            this.vertices = new List<Point>(vertices);
            this.SortVertices();
            computeGeometry();
        }

        /// <summary>
        /// Overload Constructor
        /// </summary>
        /// <param name="center"> The pivot point</param>
        /// <param name="vertices"> The vertices</param>
        /// <param name="sortVertices"> Whether vertices must be ordered or not</param>
        public TriangleFan(Point center, IEnumerable<Point> vertices, bool sortVertices) 
        {
            this.center = center;
            this.vertices = new List<Point>(vertices);

            // Without sorting, vertices must already be in angular order around the center, or the
            // triangles overlap.
            if (sortVertices)
                this.SortVertices();

            computeGeometry();
        }

        /// <summary>
        /// Rectangle constructor. The polygon won't fit the exact same area as the rectangle it was built from.
        /// </summary>
        /// <param name="rect"> Any rectangle </param>
        public TriangleFan(Rectangle rect)
        {
            // The center is the rectangle center and the four corners are the vertices, so the fan
            // holds four triangles.
            this.center = rect.center;
            this.vertices = new List<Point>();

            vertices.Add(rect.bottomLeft);
            vertices.Add(new Point(rect.bottomLeft.x, rect.topRight.y));
            vertices.Add(rect.topRight);
            vertices.Add(new Point(rect.topRight.x, rect.bottomLeft.y));

            SortVertices();
            computeGeometry();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Creates a regular hexagon.
        /// </summary>
        /// <param name="center"> The center of the Hexagon </param>
        /// <param name="radius"> The radius of the Hexagon </param>
        /// <returns> The hexagon </returns>
        public static TriangleFan MakeRegularHexagon(Vector2 center, float radius)
        {
            return TriangleFan.MakeRegularPolygon(center, 6, radius);
        }

        public static TriangleFan MakeRegularPolygon(Vector2 center, int sides, float radius) 
        {
            // Fewer than 3 sides cannot form a polygon, so null is returned.
            if (sides < 3)
                return null;

            List<Point> vertices = new List<Point>();

            for (int i = 0; i < sides; i++)
            {
                // Vertex i sits at i * 360 / sides degrees, measured from the +x axis. For
                // example, a hexagon of radius 1 starts at (1,0) and then (0.5, 0.866).
                vertices.Add(new Point(center.x + radius * Mathf.Cos(i * 360 * Mathf.Deg2Rad / sides), center.y + radius * Mathf.Sin(i * 360 * Mathf.Deg2Rad / sides)));
            }

            return new TriangleFan((Point) center, vertices);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Computes a uniformly drawn position inside the triangle fan
        /// </summary>
        /// <param name="random"> The current randomizer </param>
        /// <returns> The vector. </returns>
        public UnityEngine.Vector2 RandomPositionInside(CoreUtils.Randomizer random)
        {
            Vector2 pos = new Vector2();
            // This is rejection sampling: draw uniformly in the bounding box and retry until the
            // point falls inside. The fan needs triangles and a non-zero area, otherwise Contains
            // never succeeds and the loop never ends.
            do {
                pos.Set(random.Range((float) BoundingRectangle.bottomLeft.x, (float) BoundingRectangle.topRight.x) , random.Range((float) BoundingRectangle.bottomLeft.y, (float) BoundingRectangle.topRight.y));
            } while(!Contains((Point) pos));

            return pos;
        }

        /// <summary>
        /// Creates a MeshPatch that can be applied to a 2D Mesh
        /// </summary>
        /// <returns> A MeshPatch representing the triangle fan </returns>
        public Geometry.MeshPatch CreatePatch2D()
        {
            Geometry.MeshPatch patch = new Geometry.MeshPatch();

            // Index 0 is the center, and vertex k of the list is index k+1. The triangle indices
            // below rely on this layout.
            patch.Vertices.Add(new Vector3((float) this.center.x, (float) this.center.y));

            patch.Vertices.AddRange(this.vertices.Select(v => new Vector3((float) v.x, (float) v.y)));
            // Every vertex faces -z, with the same normal for all.
            for (int i = 0; i < patch.Vertices.Count; i++)
                patch.Normals.Add(Vector3.back);

            float minX = (float) this.BoundingRectangle.bottomLeft.x;
            float minY = (float) this.BoundingRectangle.bottomLeft.y;
            // Both axes are divided by the larger box side, so texture proportions are kept. For
            // example, a 4 by 2 box gives u from 0 to 1 and v from 0 to 0.5.
            float maxLength = (float) Math.Max(this.BoundingRectangle.diagonal.x, this.BoundingRectangle.diagonal.y);
            
            foreach(Vector3 v in patch.Vertices)
                patch.TextureUV.Add(new Vector2((v.x - minX) / maxLength, (v.y - minY) / maxLength));

            // Each triangle is (center, next, current). The order of i+1 before i sets the winding
            // that decides which face is shown.
            for (int i = 1; i < this.vertices.Count; i++)
            {
                patch.Triangles.Add(0);
                patch.Triangles.Add(i + 1);
                patch.Triangles.Add(i);
            }

            // This closes the fan by joining the last vertex, index n, back to the first, index 1.
            patch.Triangles.Add(0);
            patch.Triangles.Add(1);
            patch.Triangles.Add(this.vertices.Count);

            return patch;
        }

        /// <summary>
        /// Creates a MeshPatch that can be applied to a 3D Mesh
        /// </summary>
        /// <returns> A MeshPatch representing the triangle fan In XZ coordinates</returns>
        public Geometry.MeshPatch CreatePatch3D()
        {
            Geometry.MeshPatch patch = new Geometry.MeshPatch();

            // Plane coordinates map to x and z with height 0. The 2D y becomes world z.
            patch.Vertices.Add(new Vector3((float) this.center.x, 0, (float) this.center.y));

            patch.Vertices.AddRange(this.vertices.Select(v => new Vector3((float) v.x, 0, (float) v.y)));
            // All normals point up (+y), matching a flat ground patch.
            for (int i = 0; i < patch.Vertices.Count; i++)
                patch.Normals.Add(Vector3.up);

            float minX = (float) this.BoundingRectangle.bottomLeft.x;
            float minZ = (float) this.BoundingRectangle.bottomLeft.y;
            float maxLength = (float) Math.Max(this.BoundingRectangle.diagonal.x, this.BoundingRectangle.diagonal.y);
            
            foreach(Vector3 v in patch.Vertices)
                patch.TextureUV.Add(new Vector2( (v.x - minX ) / maxLength, (v.z - minZ) / maxLength));


            // The same index layout and winding as the 2D patch.
            for (int i = 1; i < this.vertices.Count; i++)
            {
                patch.Triangles.Add(0);
                patch.Triangles.Add(i + 1);
                patch.Triangles.Add(i);
            }

            patch.Triangles.Add(0);
            patch.Triangles.Add(1);
            patch.Triangles.Add(this.vertices.Count);

            return patch;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The polygon center
        /// </summary>
        public Point center
        {
            get; set;
        }

        /// <summary>
        /// The polygon vertices
        /// </summary>
        public List<Point> vertices
        {
            get; set;
        }

        /// <summary>
        /// The polygon edges
        /// </summary>
        public List<Segment> edges
        {
            get; protected set;
        }

        /// <summary>
        /// The polygon triangles
        /// </summary>
        public List<Triangle> triangles { get; protected set; }

        // Private field
        private Rectangle _boundingRect;
        #endregion

        #region Methods

        /// <summary>
        /// Sorts polygon vertices in clockwise order
        /// </summary>
        public void SortVertices() 
        {
            // Fewer than 2 vertices are already in order.
            if (vertices.Count < 2)
                return;

            // Angles are measured from the direction of vertex 0, so vertex 0 sorts first with
            // angle 0.
            float[] angles = new float[vertices.Count];
            angles[0] = 0;
            Vector origin = new Vector(this.center, this.vertices[0]);
            Vector2 a = new Vector2((float) origin.x, (float) origin.y);
            for (int i = 1; i < this.vertices.Count; i++)
            {
                Vector build = new Vector(this.center, this.vertices[i]);
                Vector2 b = new Vector2((float) build.x, (float) build.y);
                // Vector2.Angle is unsigned, 0 to 180 degrees. A negative cross product z means b
                // lies clockwise of a, so it is mapped to 360 minus the angle. For example,
                // a=(1,0) and b=(0,-1) give 90, which becomes 270.
                float angle = Vector2.Angle(a, b);
                if (Vector3.Cross(a, b).z < 0)
                    angle = 360 - angle;

                angles[i] = angle;
            }

            // The angle for each point is found with IndexOf, so points that compare equal share
            // the angle of the first match.
            List<Point> ordered = new List<Point>(this.vertices.OrderBy(p => angles[this.vertices.IndexOf(p)]));

            this.vertices = ordered;
        }

        /// <summary>
        /// The minimal rectangle containing the polygon
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                // The rectangle is computed once and then cached. Replacing or editing vertices
                // afterwards does not refresh it.
                if (_boundingRect == null)
                    _boundingRect = Point.BoundingRectangle(this.vertices);
                return _boundingRect;
            }
        }

        /// <summary>
        /// Compute the surface of the triangle fan.
        /// </summary>
        public double Surface
        {
            get
            {
                double sum = 0;
                foreach (Triangle t in this.triangles)
                    sum += t.Surface;

                return sum;
            }
        }

        /// <summary>
        /// Tells whether a triangle fan contains a given point.
        /// </summary>
        /// <param name="P"> The given point. </param>
        /// <returns> True if contains, false otherwise. </returns>
        public bool Contains(Point P)
        {
            // A point is inside if any triangle contains it, so points on shared sides are tested
            // against more than one triangle.
            return this.triangles.Find(t => t.Contains(P)) != null;
        }

        /// <summary>
        /// Returns all the intersections with a given line
        /// </summary>
        /// <param name="L"> The line </param>
        /// <returns> The list of intersections </returns>
        public List<Point> Intersection(Line L)
        {
            List<Point> intersections = new List<Point>();
            Point buffer;

            // A crossing at a vertex can be reported once for each of the two edges meeting there.
            foreach (Segment s in edges)
            {
                buffer = s.Intersection(L);
                if (buffer != null)
                    intersections.Add(buffer);
            }

            return intersections;
        }

        /// <summary>
        /// Returns all the intersections with a given segment
        /// </summary>
        /// <param name="S"> The segment </param>
        /// <returns> The list of intersections </returns>
        public List<Point> Intersection(Segment S)
        {
            List<Point> intersections = new List<Point>();
            Point buffer;

            foreach (Segment s in edges)
            {
                buffer = s.Intersection(S);
                if (buffer != null)
                    intersections.Add(buffer);
            }

            return intersections;
        }

        /// <summary>
        /// Returns all the intersections with a given half line
        /// </summary>
        /// <param name="H"> The half line </param>
        /// <returns> The list of intersections </returns>
        public List<Point> Intersection(HalfLine H)
        {
            List<Point> intersections = new List<Point>();
            Point buffer;

            foreach (Segment s in edges)
            {
                buffer = s.Intersection(H);
                if (buffer != null)
                    intersections.Add(buffer);
            }

            return intersections;
        }

        /// <summary>
        /// Compute the center, edges and triangles of the triangle fan.
        /// </summary>
        private void computeGeometry()
        {
            this.edges = new List<Segment>();
            this.triangles = new List<Triangle>();

            // With 2 vertices or fewer, edges and triangles stay empty, so Surface is 0 and
            // Contains is always false.
            if (vertices.Count > 2)
            {
                for (int i = 0; i < this.vertices.Count - 1; i++)
                {
                    this.edges.Add(new Segment(this.vertices[i], this.vertices[i + 1]));
                    this.triangles.Add(new Triangle(this.center, vertices[i], vertices[i + 1]));
                }

                // Unlike Polygon, the fan always closes itself with an edge and triangle from the
                // last vertex back to the first. Vertices must not repeat the first one at the
                // end.
                this.edges.Add(new Segment(this.vertices.Last(), this.vertices.First()));
                this.triangles.Add(new Triangle(this.center, vertices.Last(), vertices.First()));
            }
        }

        #endregion
    }

    /// <summary>
    /// A vector in the two dimensional world.
    /// </summary>
    public class Vector: IGeometric2D, IEquatable<IGeometric2D> 
    {
        #region Constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        public Vector() 
        {
            x = 0;
            y = 0;
        }

        /// <summary>
        /// Constructor from components.
        /// </summary>
        /// <param name="_x"> The x component </param>
        /// <param name="_y"> The y component </param>
        public Vector(double _x, double _y) 
        {
            x = _x;
            y = _y;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="v"> Another Vector object to copy </param>
        public Vector(Vector v) 
        {
            x = v.x;
            y = v.y;
        }

        /// <summary>
        /// Constructor from a Point object.
        /// </summary>
        /// <param name="p"> A Point object. </param>
        public Vector(Point p) 
        {
            x = p.x;
            y = p.y;
        }

        /// <summary>
        /// Constructor from 2 given Point objects.
        /// </summary>
        /// <param name="a"> A Point object </param>
        /// <param name="b"> Another Point object </param>
        public Vector(Point a, Point b) 
        {
            x = b.x - a.x;
            y = b.y - a.y;
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// Implicit conversion to Vector2
        /// </summary>
        /// <param name="v"> A Vector object to convert </param>
        /// <returns> A Vector2 object </returns>
        public static implicit operator Vector2(Vector v)
        {
            return new Vector2((float)v.x, (float)v.y);
        }

        /// <summary>
        /// Explicit conversion to Vector object
        /// </summary>
        /// <param name="v"> A Vector2 object to convert</param>
        /// <returns> A Vector object </returns>
        public static explicit operator Vector(Vector2 q) 
        {
            return new Vector(q.x, q.y);
        }

        /// <summary>
        /// Explicit conversion to Point
        /// </summary>
        /// <param name="v"> A Vector object to convert</param>
        /// <returns> A Point object </returns>
        public static explicit operator Point(Vector v) 
        {
            return new Point(v.x, v.y);
        }

        /// <summary>
        /// [+] Operator
        /// </summary>
        /// <param name="a"> A Vector object </param>
        /// <param name="b"> Another Vector object </param>
        /// <returns> A Vector object which is the sum of the 2 other Point </returns>
        public static Vector operator + (Vector a, Vector b) 
        {
            return new Vector(a.x + b.x, a.y + b.y);
        }

        /// <summary>
        /// [-] Operator
        /// </summary>
        /// <param name="a"> A Vector object </param>
        /// <param name="b"> Another Vector object </param>
        /// <returns> A Vector object which is the difference of the 2 other </returns>
        public static Vector operator - (Vector a, Vector b) 
        {
            return new Vector(a.x - b.x, a.y - b.y);
        }

        /// <summary>
        /// [-] Operator
        /// Reflects the given Vector
        /// </summary>
        /// <param name="a"> A Vector object </param>
        /// <param name="b"> Another Vector object </param>
        /// <returns> A Vector object which is the reflection of the other </returns>
        public static Vector operator - (Vector a) 
        {
            return new Vector(-a.x, -a.y);
        }

        /// <summary>
        /// [/] Operator
        /// </summary>
        /// <param name="a"> A Vector object </param>
        /// <param name="p"> A scalar </param>
        /// <returns> A Vector which is a result of the division </returns>
        public static Vector operator / (Vector a, double p) 
        {
            // An exact zero divisor throws instead of producing infinities or NaN.
            if (p == 0)
                throw new Exception("Vector divided by zero");
            return new Vector(a.x / p, a.y / p);
        }

        /// <summary>
        /// [*] Operator
        /// </summary>
        /// <param name="a"> A Vector object </param>
        /// <param name="p"> A scalar </param>
        /// <returns> A Vector which is a result of the multiplication </returns>
        public static Vector operator *(Vector a, double p)
        {
            return new Vector(a.x * p, a.y * p);
        }

        /// <summary>
        /// [*] Operator
        /// </summary>
        /// <param name="a"> A Vector object </param>
        /// <param name="p"> A scalar </param>
        /// <returns> A Vector which is a result of the multiplication </returns>
        public static Vector operator *(double p, Vector a)
        {
            return new Vector(a.x * p, a.y * p);
        }

        /// <summary>
        /// Scalar product of two vectors
        /// </summary>
        /// <param name="a"> A Vector object </param>
        /// <param name="b"> Another vector object </param>
        /// <returns> The result of the product as a scalar value </returns>
        public static double operator *(Vector a, Vector b)
        {
            // The dot product. It is positive when the angle between the vectors is under 90
            // degrees and 0 when they are perpendicular.
            return a.x * b.x + a.y * b.y;
        }

        /// <summary>
        /// A zero Vector object
        /// </summary>
        public static Vector Zero = new Vector();
        #endregion

        #region Methods
        /// <summary>
        /// Vector length
        /// </summary>
        /// <returns> Length as a double </returns>
        public double Length 
        {
            get => Math.Sqrt(x * x + y * y); 
        } 

        /// <summary>
        /// Normalizes the vector
        /// </summary>
        public void Normalize() 
        {
            // The zero vector is left unchanged, because dividing by its zero length would produce
            // NaN.
            if (this.Equals(Vector.Zero)) 
                return;

            double length = this.Length;
            this.x /= length;
            this.y /= length;
        }

        /// <summary>
        /// Returns the normalized version of the Vector
        /// </summary>
        /// <returns> The normalized version of the Vector </returns>
        public Vector Normalized()
        {
            // Returns the shared Zero instance, so callers must not modify the result.
            if (this.Equals(Vector.Zero)) 
                return Zero;

            // Works on a copy, so this vector is not changed.
            Vector v = new Vector(this);
            return v / this.Length;
        }

        /// <summary>
        /// Compute the signed angle between this Vector object and another
        /// </summary>
        /// <param name="other"> Another Vector object </param>
        /// <returns> A double, the signed angle between this Vector object and another </returns>
        public double AngleTo(Vector other) 
        {
            double a = ((Point) other).theta - ((Point) this).theta;

            while (a >= 2 * Math.PI)
                a -= 2 * Math.PI;

            while (a < 0)
                a += 2 * Math.PI;

            return a;
        }

        /// <summary>
        /// The x component
        /// </summary>
        public double x { get; set; }

        /// <summary>
        /// The y component
        /// </summary>
        public double y { get; set; }

        /// <summary>
        /// Tells whether the vector is valid according to its geometry or not
        /// </summary>
        public bool IsValid
        {
            get => true;
        }

        /// <summary>
        /// [EQUAL] Operator.
        /// </summary>
        /// <param name="other"> Another Vector Object </param>
        /// <returns> True if the vectors are the same, false otherwise. </returns>
        public bool Equals(IGeometric2D other)
        {
            // Equality requires the exact same type and exact double equality of the components.
            if (other.GetType() == GetType())
                return ((Vector) other).x == x && ((Vector) other).y == y;
            return false;
        }
        #endregion
    }
}
