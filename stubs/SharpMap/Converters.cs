// Stand-in for SharpMap.Converters.NTS (SharpMap is not served): GeometryConverter, which turns
// SharpMap geometries into NetTopologySuite 2.6 geometries and back, for every geometry type,
// holes and multi-parts included. A null geometry converts to null. A point with a Z value
// becomes a Point3D, and a Point3D keeps its Z. An empty point becomes a Point with NaN
// coordinates, and such a Point converts back to an empty point.
using System;
using System.Linq;
using SharpMap.Geometries;
using NG = NetTopologySuite.Geometries;

namespace SharpMap.Converters.NTS
{
    public static class GeometryConverter
    {
        public static NG.Geometry ToNTSGeometry(Geometry geometry, NG.GeometryFactory factory)
        {
            switch (geometry)
            {
                case null: return null;
                case Point p: return double.IsNaN(p.X) ? factory.CreatePoint() : factory.CreatePoint(ToCoordinate(p));
                case LinearRing r: return ToRing(r, factory);
                case LineString l: return factory.CreateLineString(l.Vertices.Select(ToCoordinate).ToArray());
                case Polygon p: return ToPolygon(p, factory);
                case MultiPoint m: return factory.CreateMultiPoint(m.Collection.Select(g => (NG.Point)ToNTSGeometry(g, factory)).ToArray());
                case MultiLineString m: return factory.CreateMultiLineString(m.Collection.Select(g => (NG.LineString)ToNTSGeometry(g, factory)).ToArray());
                case MultiPolygon m: return factory.CreateMultiPolygon(m.Collection.Select(g => (NG.Polygon)ToNTSGeometry(g, factory)).ToArray());
                case GeometryCollection c: return factory.CreateGeometryCollection(c.Collection.Select(g => ToNTSGeometry(g, factory)).ToArray());
                default: throw new NotSupportedException("Unknown geometry type " + geometry.GetType());
            }
        }

        public static Geometry ToSharpMapGeometry(NG.Geometry geometry)
        {
            switch (geometry)
            {
                case null: return null;
                case NG.Point p: return p.IsEmpty ? new Point(double.NaN, double.NaN) : ToPoint(p.Coordinate);
                case NG.LinearRing r: return ToRing(r);
                case NG.LineString l: return new LineString(l.Coordinates.Select(ToPoint).ToList());
                case NG.Polygon p: return ToPolygon(p);
                case NG.MultiPoint m: return new MultiPoint(m.Geometries.Select(g => (Point)ToSharpMapGeometry(g)).ToList());
                case NG.MultiLineString m: return new MultiLineString(m.Geometries.Select(g => (LineString)ToSharpMapGeometry(g)).ToList());
                case NG.MultiPolygon m: return new MultiPolygon(m.Geometries.Select(g => ToPolygon((NG.Polygon)g)).ToList());
                case NG.GeometryCollection c: return new GeometryCollection(c.Geometries.Select(ToSharpMapGeometry).ToList());
                default: throw new NotSupportedException("Unknown geometry type " + geometry.GeometryType);
            }
        }

        private static NG.Coordinate ToCoordinate(Point p) =>
            p is Point3D p3 ? new NG.CoordinateZ(p.X, p.Y, p3.Z) : new NG.Coordinate(p.X, p.Y);

        private static Point ToPoint(NG.Coordinate c) =>
            double.IsNaN(c.Z) ? new Point(c.X, c.Y) : new Point3D(c.X, c.Y, c.Z);

        private static NG.LinearRing ToRing(LinearRing ring, NG.GeometryFactory factory) =>
            factory.CreateLinearRing(ring.Vertices.Select(ToCoordinate).ToArray());

        private static LinearRing ToRing(NG.LineString ring) => new LinearRing(ring.Coordinates.Select(ToPoint).ToList());

        private static NG.Polygon ToPolygon(Polygon polygon, NG.GeometryFactory factory) =>
            factory.CreatePolygon(ToRing(polygon.ExteriorRing, factory), polygon.InteriorRings.Select(r => ToRing(r, factory)).ToArray());

        private static Polygon ToPolygon(NG.Polygon polygon) =>
            new Polygon(ToRing(polygon.ExteriorRing), polygon.InteriorRings.Select(ToRing).ToList());
    }
}
