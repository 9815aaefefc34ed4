using System;
using SharpMap.Data.Providers;
using SharpMap.Data;
using SharpMap.Geometries;
using System.Collections.ObjectModel;

namespace SharpMap.Data.Providers
{
    /// <summary>
    /// Serves the rows of a feature table that is already in memory, so that a layer can run
    /// spatial queries on it. The table is used as given, not copied. Open and Close do nothing
    /// and the provider always reports itself open. Rows without a geometry, or with an empty one,
    /// never match a query.
    /// </summary>
    public class FeatureDataTableProvider : IProvider, IDisposable
    {
        private FeatureDataTable _Features;
        /// <summary>
        /// -1 means no spatial reference has been set.
        /// </summary>
        private int _SRID = -1;

        public FeatureDataTableProvider(FeatureDataTable features)
        {
            _Features = features;
        }

        private static bool HasGeometry(FeatureDataRow row)
        {
            return row.Geometry != null && !row.Geometry.IsEmpty();
        }

        public Collection<Geometry> GetGeometriesInView(BoundingBox bbox)
        {
            Collection<Geometry> geoms = new Collection<Geometry>();
            for (int i = 0; i < _Features.Count; i++)
                if (HasGeometry(_Features[i]))
                    if (bbox.Intersects(_Features[i].Geometry.GetBoundingBox()))
                        geoms.Add(_Features[i].Geometry);
            return geoms;
        }

        public Collection<uint> GetObjectIDsInView(BoundingBox bbox)
        {
            Collection<uint> objectlist = new Collection<uint>();
            for (int i = 0; i < _Features.Count; i++)
                if (HasGeometry(_Features[i]))
                    if (bbox.Intersects(_Features[i].Geometry.GetBoundingBox()))
                        objectlist.Add((uint)i);
            return objectlist;
        }

        public Geometry GetGeometryByID(uint oid)
        {
            return _Features[(int)oid].Geometry;
        }

        public void ExecuteIntersectionQuery(Geometry geom, FeatureDataSet ds)
        {
            FeatureDataTable myTable = _Features.Clone();
            for (int i = 0; i < _Features.Count; i++)
            {
                if (HasGeometry(_Features[i]))
                    if (geom.Intersects(_Features[i].Geometry))
                        AddCopy(myTable, _Features[i]);
            }
            ds.Tables.Add(myTable);
        }

        /// <summary>
        /// Adds one new table to the data set, with the schema of the provider's table and a copy
        /// of each row whose geometry's bounding box meets bbox. Boxes that only touch count as
        /// meeting.
        /// </summary>
        public void ExecuteIntersectionQuery(BoundingBox bbox, FeatureDataSet ds)
        {
            FeatureDataTable myTable = _Features.Clone();
            for (int i = 0; i < _Features.Count; i++)
            {
                if (HasGeometry(_Features[i]))
                    if (bbox.Intersects(_Features[i].Geometry.GetBoundingBox()))
                        AddCopy(myTable, _Features[i]);
            }
            ds.Tables.Add(myTable);
        }

        private static void AddCopy(FeatureDataTable table, FeatureDataRow row)
        {
            FeatureDataRow myRow = table.NewRow();
            myRow.ItemArray = row.ItemArray;
            myRow.Geometry = row.Geometry;
            table.AddRow(myRow);
        }

        public int GetFeatureCount()
        {
            return _Features.Count;
        }

        public FeatureDataRow GetFeature(uint RowID)
        {
            return _Features[(int)RowID];
        }

        /// <summary>
        /// Returns null when no row has a non-empty geometry.
        /// </summary>
        public BoundingBox GetExtents()
        {
            BoundingBox box = null;
            for (int i = 0; i < _Features.Count; i++)
                if (HasGeometry(_Features[i]))
                    box = box == null ? _Features[i].Geometry.GetBoundingBox()
                        : box.Join(_Features[i].Geometry.GetBoundingBox());
            return box;
        }

        public string ConnectionID
        {
            get { return string.Empty; }
        }

        public void Open()
        {
        }

        public void Close()
        {
        }

        public bool IsOpen
        {
            get { return true; }
        }

        public int SRID
        {
            get { return _SRID; }
            set { _SRID = value; }
        }

        /// <summary>
        /// Lets go of the table without changing it.
        /// </summary>
        public void Dispose() { _Features = null; }
    }
}
