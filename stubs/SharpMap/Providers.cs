// Stand-in for SharpMap.Data.Providers (SharpMap is not served): IProvider, the data source contract
// that the project's own providers (DxfProvider, FoutXmlProvider, FeatureDataTableProvider)
// implement, and ShapeFile, which reads a .shp with its .dbf through
// NetTopologySuite.IO.Esri.Shapefile into memory: one row per record, the dBase fields as columns
// (their width kept in the column's ExtendedProperties["Length"]), and the shape as a SharpMap
// geometry. A multi-part line or polygon record with a single part comes back as a LineString or
// Polygon.
using System;
using System.Collections.ObjectModel;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;
using SharpMap.Converters.NTS;
using SharpMap.Geometries;
using NG = NetTopologySuite.Geometries;

namespace SharpMap.Data.Providers
{
    public interface IProvider : IDisposable
    {
        Collection<Geometry> GetGeometriesInView(BoundingBox bbox);
        Collection<uint> GetObjectIDsInView(BoundingBox bbox);
        Geometry GetGeometryByID(uint oid);
        void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds);
        void ExecuteIntersectionQuery(BoundingBox box, FeatureDataSet ds);
        int GetFeatureCount();
        FeatureDataRow GetFeature(uint RowID);
        BoundingBox GetExtents();
        string ConnectionID { get; }
        void Open();
        void Close();
        bool IsOpen { get; }
        int SRID { get; set; }
    }

    public class ShapeFile : IProvider
    {
        private readonly string _filename;
        private readonly FeatureDataTable _table = new FeatureDataTable();
        private bool _isOpen;

        public ShapeFile(string filename) : this(filename, false) { }

        /// <summary>The whole file is read here; fileBasedIndex is accepted and has no effect.</summary>
        public ShapeFile(string filename, bool fileBasedIndex)
        {
            _filename = filename;
            // Own options for each file: the library writes the file's record count into the options
            // it reads with, so reads sharing its default options disturb each other across threads.
            using (ShapefileReader reader = Shapefile.OpenRead(filename, new ShapefileReaderOptions()))
            {
                foreach (DbfField field in reader.Fields)
                    _table.Columns.Add(field.Name, ColumnType(field)).ExtendedProperties["Length"] = field.Length;
                while (reader.Read(out bool deleted))
                {
                    if (deleted) continue;
                    FeatureDataRow row = _table.NewRow();
                    for (int i = 0; i < reader.Fields.Count; i++)
                        row[i] = reader.Fields[i].Value ?? DBNull.Value;
                    NG.Geometry geom = reader.Geometry;
                    if ((geom is NG.MultiLineString || geom is NG.MultiPolygon) && geom.NumGeometries == 1)
                        geom = geom.GetGeometryN(0);
                    row.Geometry = GeometryConverter.ToSharpMapGeometry(geom);
                    _table.AddRow(row);
                }
            }
        }

        private static Type ColumnType(DbfField field) =>
            field is DbfNumericInt32Field ? typeof(int)
            : field is DbfNumericInt64Field ? typeof(long)
            : field is DbfNumericDecimalField ? typeof(decimal)
            : field is DbfNumericField ? typeof(double)
            : field is DbfLogicalField ? typeof(bool)
            : field is DbfDateField ? typeof(DateTime)
            : typeof(string);

        private static bool InBox(Geometry geom, BoundingBox box) =>
            geom != null && !geom.IsEmpty() && box.Intersects(geom.GetBoundingBox());

        public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
        {
            Collection<Geometry> geoms = new Collection<Geometry>();
            foreach (FeatureDataRow row in _table)
                if (InBox(row.Geometry, bbox)) geoms.Add(row.Geometry);
            return geoms;
        }

        public Collection<uint> GetObjectIDsInView(BoundingBox bbox)
        {
            Collection<uint> ids = new Collection<uint>();
            for (int i = 0; i < _table.Count; i++)
                if (InBox(_table[i].Geometry, bbox)) ids.Add((uint)i);
            return ids;
        }

        public Geometry GetGeometryByID(uint oid) => _table[(int)oid].Geometry;

        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds) =>
            ds.Tables.Add(CopyRows(row => row.Geometry != null && geom.Intersects(row.Geometry)));

        public void ExecuteIntersectionQuery(BoundingBox box, FeatureDataSet ds) =>
            ds.Tables.Add(CopyRows(row => InBox(row.Geometry, box)));

        private FeatureDataTable CopyRows(Func<FeatureDataRow, bool> keep)
        {
            FeatureDataTable result = _table.Clone();
            foreach (FeatureDataRow row in _table)
                if (keep(row))
                {
                    FeatureDataRow copy = result.NewRow();
                    copy.ItemArray = row.ItemArray;
                    copy.Geometry = row.Geometry;
                    result.AddRow(copy);
                }
            return result;
        }

        public int GetFeatureCount() => _table.Count;

        /// <summary>The provider's own row, whose Table holds the file's schema.</summary>
        public FeatureDataRow GetFeature(uint RowID) => _table[(int)RowID];

        /// <summary>Null when no record has a non-empty geometry.</summary>
        public BoundingBox GetExtents()
        {
            BoundingBox box = null;
            foreach (FeatureDataRow row in _table)
                if (row.Geometry != null && !row.Geometry.IsEmpty())
                    box = box == null ? row.Geometry.GetBoundingBox() : box.Join(row.Geometry.GetBoundingBox());
            return box;
        }

        public string ConnectionID => _filename;

        public void Open() { _isOpen = true; }

        public void Close() { _isOpen = false; }

        public bool IsOpen => _isOpen;

        public int SRID { get; set; } = -1;

        public void Dispose() { Close(); }
    }
}
