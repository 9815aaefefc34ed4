// Stand-in for SharpMap.Geometries (SharpMap is not served): the geometry types and the bounding
// box that the project's files build, test and pass around. The shapes only hold their points;
// boxes, emptiness, intersection, centroids, WKT and equality are handed on to NetTopologySuite
// through SharpMap.Converters.NTS.GeometryConverter.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.IO;
using SharpMap.Converters.NTS;
using NG = NetTopologySuite.Geometries;

namespace SharpMap.Geometries
{
    public abstract class Geometry
    {
        internal NG.Geometry ToNts() => GeometryConverter.ToNTSGeometry(this, NG.GeometryFactory.Default);

        /// <summary>Null for an empty geometry.</summary>
        public BoundingBox GetBoundingBox()
        {
            NG.Envelope env = ToNts().EnvelopeInternal;
            return env.IsNull ? null : new BoundingBox(env.MinX, env.MinY, env.MaxX, env.MaxY);
        }

        public bool IsEmpty() => ToNts().IsEmpty;

        public bool Intersects(Geometry geom) => ToNts().Intersects(geom.ToNts());

        public string AsText() => new WKTWriter().Write(ToNts());

        public static Geometry GeomFromText(string wkt) => GeometryConverter.ToSharpMapGeometry(new WKTReader().Read(wkt));

        /// <summary>Equal when of the same type with the same coordinates in the same order.</summary>
        public override bool Equals(object obj) => obj is Geometry g && ToNts().EqualsExact(g.ToNts());

        public override int GetHashCode() => ToNts().EnvelopeInternal.GetHashCode();
    }

    public class Point : Geometry
    {
        public Point(double x, double y) { X = x; Y = y; }

        /// <summary>
        /// X and Y are read-only here and set only by the constructor, unlike SharpMap's Point,
        /// whose X and Y can also be assigned after construction.
        /// </summary>
        public double X { get; }
        public double Y { get; }
    }

    public class Point3D : Point
    {
        public Point3D(double x, double y, double z) : base(x, y) { Z = z; }

        public double Z { get; }
    }

    public class LineString : Geometry
    {
        public LineString(IList<Point> vertices) { Vertices = vertices; }

        public IList<Point> Vertices { get; }
        public Point StartPoint => Vertices[0];
    }

    public class LinearRing : LineString
    {
        public LinearRing(IList<Point> vertices) : base(vertices) { }
    }

    public class Polygon : Geometry
    {
        public Polygon(LinearRing exteriorRing) : this(exteriorRing, new List<LinearRing>()) { }
        public Polygon(LinearRing exteriorRing, IList<LinearRing> interiorRings) { ExteriorRing = exteriorRing; InteriorRings = interiorRings; }

        public LinearRing ExteriorRing { get; }
        public IList<LinearRing> InteriorRings { get; }

        public Point Centroid
        {
            get { NG.Point c = ToNts().Centroid; return new Point(c.X, c.Y); }
        }
    }

    public class GeometryCollection : Geometry
    {
        public GeometryCollection(IList<Geometry> collection) { Collection = collection; }

        public IList<Geometry> Collection { get; }
    }

    public class MultiPoint : GeometryCollection
    {
        public MultiPoint(IList<Point> points) : base(points.Cast<Geometry>().ToList()) { }
    }

    public class MultiLineString : GeometryCollection
    {
        public MultiLineString(IList<LineString> lineStrings) : base(lineStrings.Cast<Geometry>().ToList()) { }
    }

    public class MultiPolygon : GeometryCollection
    {
        public MultiPolygon(IList<Polygon> polygons) : base(polygons.Cast<Geometry>().ToList()) { }
    }

    public class BoundingBox
    {
        public BoundingBox(double minX, double minY, double maxX, double maxY)
        {
            Left = minX; Bottom = minY; Right = maxX; Top = maxY;
        }

        public double Left { get; }
        public double Bottom { get; }
        public double Right { get; }
        public double Top { get; }

        /// <summary>True when the boxes overlap or touch.</summary>
        public bool Intersects(BoundingBox box) =>
            box.Left <= Right && box.Right >= Left && box.Bottom <= Top && box.Top >= Bottom;

        /// <summary>
        /// A null box throws here, unlike SharpMap's BoundingBox.Join, which returns a copy of this
        /// box when given null.
        /// </summary>
        public BoundingBox Join(BoundingBox box) =>
            new BoundingBox(Math.Min(Left, box.Left), Math.Min(Bottom, box.Bottom), Math.Max(Right, box.Right), Math.Max(Top, box.Top));
    }
}
