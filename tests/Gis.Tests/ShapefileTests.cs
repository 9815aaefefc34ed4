/*
 * Tests that the program's shapefile writers and zone builders produce files which read back,
 * through the same selection call the program uses, with the expected geometry, attributes and dbf
 * field layout. Each test writes its input layers into a folder and calls one FDTFunctions method.
 * It then reads the result back from disk, so the assertions check the written files rather than
 * in-memory tables. Where buffers are involved, areas are compared with a tolerance of 1, because
 * buffered curves are approximated by segments.
 */
using System;
using System.IO;
using System.Linq;
using JALVATIA.ControleServices;
using NetTopologySuite.IO;
using SharpMap.Data;
using Xunit;
using EGIS = EGIS.ShapeFileLib;

namespace Gis.Tests
{
    /// <summary>
    /// Treats two doubles as equal when they differ by at most d, so computed areas can be compared
    /// with areas read back from files. GetHashCode returns the same value for every input, so a
    /// hash never separates two values that Equals would accept as near.
    /// </summary>
    class Tolerance : System.Collections.Generic.IEqualityComparer<double>
    {
        readonly double d;
        public Tolerance(double d) { this.d = d; }
        public bool Equals(double x, double y) => Math.Abs(x - y) <= d;
        public int GetHashCode(double x) => 0;
    }

    /// <summary>Job 5: derived and written shapefiles, read back as the program reads them.</summary>
    public class ShapefileTests
    {
        /// <summary>
        /// Builds an attribute table with an int, a string and a double column, and adds one row
        /// per WKT. IDN takes t.Count + 1 before the row is added, so rows are numbered 1, 2, and
        /// so on. With no WKT the table keeps its columns but has no rows.
        /// </summary>
        static FeatureDataTable Typed(params string[] wkts)
        {
            var t = new FeatureDataTable();
            t.Columns.Add("IDN", typeof(int));
            t.Columns.Add("Naam", typeof(string));
            t.Columns.Add("Opp", typeof(double));
            foreach (string wkt in wkts)
            {
                FeatureDataRow r = t.NewRow();
                // The accented name sends non-ASCII text through the dbf. 12.125 is an exact
                // binary fraction, so it can be compared exactly after the round trip.
                r.ItemArray = new object[] { t.Count + 1, "één", 12.125 };
                r.Geometry = G.Sm(wkt);
                t.AddRow(r);
            }
            return t;
        }

        /// <summary>
        /// Reads a layer back with an empty attribute filter, the same call the program uses to
        /// load shapefiles.
        /// </summary>
        static FeatureDataTable Read(string dir, string name) => FDTFunctions.SelectByAttributes(Path.Combine(dir, name), ItemType.Shape, "");

        /// <summary>
        /// Sorted so the expected listing does not depend on the order in which the file system
        /// returns names.
        /// </summary>
        static string Files(string dir) => string.Join(" ", Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f));

        [Fact]
        public void CreateSanobufWritesTheTrackZonesOfSanoNearRoadsAndRails()
        {
            string dir = G.Folder(), error = "";
            // The third sano lies at x 600. That is 540 beyond the end of the wbn line and 200
            // beyond the end of the trn line, outside both distances, so only the first two sano
            // give zones.
            string sano1 = "POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", sano2 = "POLYGON ((300 0, 310 0, 310 10, 300 10, 300 0))";
            G.Shp(dir, "sano", "IDN=1;gvc=3|" + sano1, "IDN=2;gvc=12|" + sano2, "IDN=3;gvc=7|POLYGON ((600 0, 610 0, 610 10, 600 10, 600 0))");
            G.Shp(dir, "wbn", "IDN=1|LINESTRING (-300 30, 60 30)");
            G.Shp(dir, "trn", "IDN=1|LINESTRING (200 20, 400 20)");

            Assert.True(FDTFunctions.CreateSanobuf(dir, ref error));
            FeatureDataTable zones = Read(dir, "sanobuf");
            Assert.Equal("0,1", G.Ids(zones));
            // gvc 3: the part of the wbn band (20 wide) within 100 of the sano; gvc 12: within 50, and the sano grown by 1
            double road = G.Nts(sano1).Buffer(100).Intersection(G.Nts("LINESTRING (-300 30, 60 30)").Buffer(20)).Area;
            double rail = G.Nts(sano2).Buffer(50).Intersection(G.Nts("LINESTRING (200 20, 400 20)").Buffer(20)).Union(G.Nts(sano2).Buffer(1)).Area;
            // Both sides are sorted, so the row order of the written zones does not matter.
            Assert.Equal(new[] { road, rail }.OrderBy(a => a), zones.Rows.Cast<FeatureDataRow>().Select(r => G.Nts(r.Geometry).Area).OrderBy(a => a), new Tolerance(1));

            // A folder without the sano layer makes the call fail, and the error names the missing
            // file.
            Assert.False(FDTFunctions.CreateSanobuf(G.Folder(), ref error));
            Assert.EndsWith("sano.shp bestaat niet", error);

            // a sano layer without features, and a road layer without rails, give no zones
            string empty = G.Folder(), roadOnly = G.Folder();
            // The sano layer is written with no rows but with a Polygon type, so the file exists
            // and is empty.
            FDTFunctions.WriteFeatureDataTableToShape(empty, "sano", G.Table(), ShapeGeometryTypes.Polygon);
            G.Shp(empty, "wbn", "IDN=1|LINESTRING (-300 30, 60 30)");
            Assert.True(FDTFunctions.CreateSanobuf(empty, ref error));
            G.Shp(roadOnly, "sano", "IDN=1;gvc=3|" + sano1);
            G.Shp(roadOnly, "wbn", "IDN=1|LINESTRING (-300 30, 60 30)");
            Assert.True(FDTFunctions.CreateSanobuf(roadOnly, ref error));
            // Only the road zone remains, and its area equals the one computed above.
            Assert.Equal(new[] { road }, Read(roadOnly, "sanobuf").Rows.Cast<FeatureDataRow>().Select(r => G.Nts(r.Geometry).Area), new Tolerance(1));
        }

        [Fact]
        public void CreateGrzGevarenZoneJoinsTheInnerAndOuterBands()
        {
            string dir = G.Folder();
            G.Shp(dir, "grz", "IDN=1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))");

            // Success is signalled by a null return; when the grz layer is missing, the message is
            // returned instead.
            Assert.Null(FDTFunctions.CreateGrzGevarenZone(dir, 2, 3));
            FeatureDataTable zone = Read(dir, "grz-gevarenzone");
            Assert.Equal(new[] { 64.0, 148.1 }, zone.Rows.Cast<FeatureDataRow>().Select(r => G.Area(r.Geometry)));
            Assert.EndsWith("grz.shp bestaat niet", FDTFunctions.CreateGrzGevarenZone(G.Folder(), 2, 3));
        }

        [Fact]
        public void WriteFeatureDataTableToShapeWritesWhatReadsBack()
        {
            string dir = G.Folder();

            // A 10 by 10 square with a 2 by 2 hole reads back as 100 - 4 = 96, so the hole
            // survives. The name may carry the .shp extension or not, as the file listing below
            // shows.
            Assert.True(FDTFunctions.WriteFeatureDataTableToShape(dir, "vlak.shp", Typed("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 4 2, 4 4, 2 4, 2 2))")));
            FeatureDataRow back = Read(dir, "vlak")[0];
            Assert.Equal(96, G.Area(back.Geometry));
            // Numeric fields come back as decimal, whatever their type in the written table.
            Assert.Equal(new object[] { 1m, "één", 12.125m }, back.ItemArray);

            Assert.True(FDTFunctions.WriteFeatureDataTableToShape(dir, "lijn", Typed("LINESTRING (0 0, 5 5)"), ShapeGeometryTypes.LineString));
            Assert.Equal("LINESTRING (0 0, 5 5)", Read(dir, "lijn")[0].Geometry.AsText());

            // An empty table with no geometry type given is refused and writes no files. With an
            // explicit type, an empty layer of that type is written.
            Assert.False(FDTFunctions.WriteFeatureDataTableToShape(dir, "niets", Typed()));
            Assert.True(FDTFunctions.WriteFeatureDataTableToShape(dir, "leeg", Typed(), ShapeGeometryTypes.Point));
            Assert.Equal(NetTopologySuite.IO.Esri.ShapeType.Point, NetTopologySuite.IO.Esri.Shapefile.GetShapeType(Path.Combine(dir, "leeg.shp")));
            // Exactly three files come out per written layer, and none at all for niets.
            Assert.Equal("leeg.dbf leeg.shp leeg.shx lijn.dbf lijn.shp lijn.shx vlak.dbf vlak.shp vlak.shx", Files(dir));
        }

        [Theory]
        [InlineData(ShapeGeometryTypes.Point, "POINT (3 4)", "POINT (3 4)")]
        [InlineData(ShapeGeometryTypes.LineString, "LINESTRING (0 0, 5 5, 10 0)", "LINESTRING (0 0, 5 5, 10 0)")]
        [InlineData(ShapeGeometryTypes.Polygon, "POLYGON ((0 0, 10 0, 10 10, 0 0), (6 2, 8 2, 8 4, 6 2))", "POLYGON ((0 0, 10 10, 10 0, 0 0))")] // hole dropped
        public void WriteFdtToShapeUsingEasyGisWritesEachShapeType(ShapeGeometryTypes type, string wkt, string back)
        {
            string dir = G.Folder();

            // An empty string means success.
            Assert.Equal("", FDTFunctions.WriteFdtToShapeUsingEasyGis(dir, "egis", Typed(wkt), type));
            FeatureDataRow row = Read(dir, "egis")[0];
            // For the polygon, the outer ring also comes back with its vertices in reverse order.
            Assert.Equal(back, row.Geometry.AsText());
            // Unlike WriteFeatureDataTableToShape, this writer gives Opp back as a double; only
            // IDN comes back as a decimal.
            Assert.Equal(new object[] { 1m, "één", 12.125 }, row.ItemArray);
        }

        /// <summary>
        /// NullShape is refused with an error text and no layer.
        /// </summary>
        [Fact]
        public void WriteFdtToShapeUsingEasyGisRefusesAnUntypedFile() =>
            Assert.Equal("unknown geometry type", FDTFunctions.WriteFdtToShapeUsingEasyGis(G.Folder(), "x", Typed("POINT (0 0)"), ShapeGeometryTypes.NullShape));

        // Shapefile field types: numbers are N (decimals from the longest fraction), the rest C; widths from the
        // column's "Length", else 254 for gvs and verduid, 128 for los, 32 otherwise.
        [Theory]
        [InlineData(typeof(int), "IDN", 7, 'N', 32, 0)]
        [InlineData(typeof(long), "Aantal", 7L, 'N', 32, 0)]
        [InlineData(typeof(double), "Opp", 2.125, 'N', 32, 3)]
        [InlineData(typeof(string), "Verduid", "x", 'C', 254, 0)]
        [InlineData(typeof(string), "LOS", "x", 'C', 128, 0)]
        [InlineData(typeof(DateTime), "Datum", "2020-01-02", 'C', 32, 0)]
        [InlineData(typeof(string), "Code", "x", 'C', 6, 0)]
        public void WrittenFieldsTakeTheirTypeAndWidthFromTheColumn(Type type, string name, object value, char dbfType, int length, int decimals)
        {
            string dir = G.Folder();
            var t = new FeatureDataTable();
            var column = t.Columns.Add(name, type);
            // Only Code gets an explicit width, to check that a Length extended property overrides
            // the default widths.
            if (name == "Code") column.ExtendedProperties["Length"] = 6;
            FeatureDataRow r = t.NewRow();
            // A DateTime can't be an attribute constant, so the date arrives as text and is parsed
            // here.
            r[0] = type == typeof(DateTime) ? DateTime.Parse((string)value) : value;
            r.Geometry = G.Sm("POINT (0 0)");
            t.AddRow(r);

            FDTFunctions.WriteFeatureDataTableToShape(dir, "velden", t);
            DbaseFieldDescriptor field = new DbaseFileReader(Path.Combine(dir, "velden.dbf")).GetHeader().Fields.Single();
            // Field names are written in lower case. The 2.125 of Opp gives three decimals, and
            // the DateTime column is stored as text of width 32.
            Assert.Equal((name.ToLower(), dbfType, length, decimals), (field.Name, field.DbaseType, field.Length, field.DecimalCount));
            // The value read back must print the same as the one written.
            Assert.Equal(r[0].ToString(), Read(dir, "velden")[0][0].ToString());
        }
    }
}
