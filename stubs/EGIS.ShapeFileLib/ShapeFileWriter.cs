// Stand-in for EGIS.ShapeFileLib (Easy GIS .NET, not served): the members FDTFunctions.WriteFdtToShapeUsingEasyGis,
// Configuratie and DEM call to write a shapefile record by record, handing the writing on to
// NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using EsriShapeType = NetTopologySuite.IO.Esri.ShapeType;
using EsriShapefile = NetTopologySuite.IO.Esri.Shapefile;

namespace EGIS.ShapeFileLib
{
    /// <summary>Shape type of a written file; the values are the ESRI shape type codes.</summary>
    public enum ShapeType
    {
        Point = 1,
        PolyLine = 3,
        Polygon = 5
    }

    public enum DbfFieldType
    {
        Character = 'C',
        Number = 'N',
        FloatingPoint = 'F'
    }

    public class DbfFieldDesc
    {
        public string FieldName;
        public DbfFieldType FieldType;
        public int FieldLength;
    }

    public struct PointD
    {
        public double X;
        public double Y;
    }

    public class ShapeFileWriter
    {
        private readonly ShapefileWriter writer;
        private readonly ShapeType shapeType;
        private readonly DbfFieldDesc[] descs;

        private ShapeFileWriter(string shpPath, ShapeType shapeType, DbfFieldDesc[] fields)
        {
            this.shapeType = shapeType;
            descs = fields;
            writer = EsriShapefile.OpenWrite(shpPath, new ShapefileWriterOptions((EsriShapeType)(int)shapeType, fields.Select(ToDbfField).ToArray()));
        }

        /// <summary>Creates (or overwrites) name.shp, .shx and .dbf in the folder.</summary>
        public static ShapeFileWriter CreateWriter(string path, string name, ShapeType shapeType, DbfFieldDesc[] fields)
        {
            return new ShapeFileWriter(Path.Combine(path, name + ".shp"), shapeType, fields);
        }

        /// <summary>
        /// Writes one record: a point (the first of the points), a line, or a polygon whose closed outer
        /// ring the points are. Field values are text; numbers are read in the current culture, as
        /// ToString writes them, and blank text leaves a number empty.
        /// </summary>
        public void AddRecord(PointD[] points, int numPoints, string[] fieldData)
        {
            var coords = points.Take(numPoints).Select(p => new Coordinate(p.X, p.Y)).ToArray();
            var factory = GeometryFactory.Default;
            writer.Geometry = shapeType == ShapeType.Point ? factory.CreatePoint(coords[0])
                : shapeType == ShapeType.PolyLine ? factory.CreateLineString(coords)
                : (Geometry)factory.CreatePolygon(coords);
            for (int i = 0; i < descs.Length; i++)
            {
                string s = fieldData[i];
                writer.Fields[i].Value = descs[i].FieldType == DbfFieldType.Character ? s
                    : string.IsNullOrWhiteSpace(s) ? null
                    : (object)double.Parse(s, NumberStyles.Float, CultureInfo.CurrentCulture);
            }
            writer.Write();
        }

        public void Close()
        {
            writer.Dispose();
        }

        private static DbfField ToDbfField(DbfFieldDesc desc)
        {
            // dBase names hold at most 10 characters.
            string name = desc.FieldName.Length > 10 ? desc.FieldName.Substring(0, 10) : desc.FieldName;
            switch (desc.FieldType)
            {
                case DbfFieldType.Number: return new DbfNumericDoubleField(name, desc.FieldLength, 0);
                case DbfFieldType.FloatingPoint: return new DbfFloatField(name, desc.FieldLength, Math.Min(15, desc.FieldLength / 2));
                default: return new DbfCharacterField(name, desc.FieldLength);
            }
        }
    }
}
