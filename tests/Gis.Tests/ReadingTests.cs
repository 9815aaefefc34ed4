/*
 * Reads features back from three source kinds: shapefiles written by G.Shp, DXF drawings through
 * DxfProvider, and error XML through FoutXmlProvider. Each test checks geometry types and
 * coordinates as well as the columns a row carries, including column types, non-ASCII text, the
 * DXF header extent and how arcs become lines. The error XML test also runs under a culture with a
 * decimal comma, checking that coordinates are not parsed with the thread's culture.
 */
using System.IO;
using System.Linq;
using JALVATIA.ControleServices;
using SharpMap.Data;
using SharpMap.Data.Providers;
using Xunit;
using SG = SharpMap.Geometries;

namespace Gis.Tests
{
    /// <summary>Job 1: reading features from shapefiles, DXF drawings and error XML files.</summary>
    public class ReadingTests
    {
        [Fact]
        public void ShapefilesComeBackAsTheirTypeWithTheDbaseColumns()
        {
            string dir = G.Folder();
            string pts = G.Shp(dir, "pts", "IDN=1;NAAM=p|POINT (1 2)");
            string lines = G.Shp(dir, "lines", "IDN=2;NAAM=l|LINESTRING (0 0, 5 5, 10 0)");
            string polys = G.Shp(dir, "polys", "IDN=3;NAAM=één|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0), (2 2, 4 2, 4 4, 2 4, 2 2))");

            // A path reads with or without the .shp extension.
            Assert.IsType<SG.Point>(FDTFunctions.SelectByAttributes(pts, ItemType.Shape, "")[0].Geometry);
            Assert.IsType<SG.LineString>(FDTFunctions.SelectByAttributes(lines + ".shp", ItemType.Shape, "")[0].Geometry);
            FeatureDataTable t = FDTFunctions.SelectByAttributes(polys, ItemType.Shape, "");
            var polygon = Assert.IsType<SG.Polygon>(t[0].Geometry);
            Assert.Single(polygon.InteriorRings);
            // The 2 by 2 hole is taken off the 10 by 10 outer ring: 100 − 4 = 96.
            Assert.Equal(96, G.Area(polygon));
            Assert.Equal(new[] { "IDN", "NAAM" }, t.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            // Whole numbers were written as integer fields, so IDN comes back typed as int.
            Assert.Equal(typeof(int), t.Columns["IDN"].DataType);
            // The accented name must survive the round trip through the dBase file.
            Assert.Equal("één", t[0]["NAAM"]);
        }

        [Fact]
        public void ShapefilesReadOnSeveralThreadsKeepTheirOwnRecordCount()
        {
            string dir = G.Folder();
            // File n holds 20 × n points, so every file has a different count.
            string[] files = Enumerable.Range(1, 8).Select(n => G.Shp(dir, "f" + n, Enumerable.Range(0, 20 * n).Select(i => "IDN=" + i + "|POINT (" + i + " 0)").ToArray())).ToArray();
            int[] counts = new int[64];

            // There are 64 parallel reads, eight per file. Read i uses file i % 8 and must count
            // 20 × (i % 8 + 1) rows, so reads that mixed files would show up here.
            System.Threading.Tasks.Parallel.For(0, 64, i => counts[i] = FDTFunctions.SelectByAttributes(files[i % 8], ItemType.Shape, "").Count);
            Assert.Equal(Enumerable.Range(0, 64).Select(i => 20 * (i % 8 + 1)), counts);
        }

        [Fact]
        public void DxfProviderGivesOneRowPerEntityAndTheHeaderExtent()
        {
            var dxf = new DxfProvider(G.Dxf(G.Folder()));

            // Five entities give five rows, the TEXT included.
            Assert.Equal(5, dxf.GetFeatureCount());
            SG.BoundingBox box = dxf.GetExtents();
            // The extent comes from the header's $EXTMIN and $EXTMAX, not from the entities, which
            // reach only 80 by 40.
            Assert.Equal(new[] { 0.0, 0, 100, 50 }, new[] { box.Left, box.Bottom, box.Right, box.Top });
            FeatureDataRow line = dxf.GetFeature(0), insert = dxf.GetFeature(2);
            // A row holds its entity index, the entity type, the reader's class name, the layer,
            // the layer colour as an integer and an attribute text, which is empty for a line.
            Assert.Equal(new object[] { 0, "LINE", "WW.Cad.Model.Entities.DxfLine", "WRI1", unchecked((int)0xFFFF0000), "" }, line.ItemArray);
            Assert.Equal("LINESTRING (0 0, 10 0)", line.Geometry.AsText());
            // The insert's height and its attributes are joined as "(name = value) " pieces, and
            // its geometry is its insertion point.
            Assert.Equal("(H = 12.5) (NR = 7) ", insert["Attributes"]);
            Assert.Equal("POINT (80 40)", insert.Geometry.AsText());
            Assert.Equal("LINESTRING (60 0, 70 0, 70 10)", dxf.GetFeature(3).Geometry.AsText());
            // A TEXT entity has no geometry.
            Assert.Null(dxf.GetFeature(4).Geometry);

            // a circle closes; a closed polyline whose last vertex bulges arcs back to its first
            string arcs = Path.Combine(G.Folder(), "bogen.dxf");
            // This draws a circle at (5,5) with radius 1, and a closed polyline from (0,0) to
            // (2,0) whose second vertex has bulge 1. That bulge is a half circle back to the start
            // round the centre (1,0).
            File.WriteAllText(arcs, string.Join("\r\n", "0", "SECTION", "2", "ENTITIES", "0", "CIRCLE", "8", "C", "10", "5", "20", "5", "40", "1",
                "0", "POLYLINE", "8", "P", "66", "1", "70", "1", "0", "VERTEX", "8", "P", "10", "0", "20", "0", "0", "VERTEX", "8", "P", "10", "2", "20", "0", "42", "1",
                "0", "SEQEND", "0", "ENDSEC", "0", "EOF") + "\r\n");
            var bogen = new DxfProvider(arcs);
            Assert.True(((NetTopologySuite.Geometries.LineString)G.Nts(bogen.GetFeature(0).Geometry)).IsClosed);
            var arc = G.Nts(bogen.GetFeature(1).Geometry);
            // The arc is drawn as many short segments, more than 20 points, each one after the
            // first lying 1 from (1,0) to 9 decimals.
            Assert.True(arc.NumPoints > 20);
            Assert.All(arc.Coordinates.Skip(1), c => Assert.Equal(1, c.Distance(new NetTopologySuite.Geometries.Coordinate(1, 0)), 9));
        }

        [Fact]
        public void FoutXmlProviderReadsTheErrorsLeavingOutRemovedOnes()
        {
            // Error 2 has the status "Verwijderd door controleur" and is left out.
            FeatureDataTable t = new FoutXmlProvider(G.FoutenXml(G.Folder())).Features;

            Assert.Equal("1,3,4", G.Ids(t));
            // X and Y of error 1 are 2.00 and 2.00, the centre of its 4 by 4 square, written with
            // two decimals.
            Assert.Equal(new object[] { 1, "Geometrie", "T1", "FoutOpExemplaar", true, "Open", "test", "GBG", "11", "2", "2.00", "2.00", "v1", "b", 2 }, t[0].ItemArray);
            // For a relation error, the entity and IDN come from Entiteit1 and IDN1, and TPC is
            // empty. X and Y are the line's first point (5, 6), not its centre (6, 7).
            Assert.Equal(new[] { "WBN", "13", "", "5.00", "6.00" }, new[] { "Entiteit", "E_IDN", "E_TPC", "X", "Y" }.Select(c => t[1][c]));
            Assert.Equal("LINESTRING (5 6, 7 8)", t[1].Geometry.AsText());
            Assert.Equal("TAB", t[2]["Entiteit"]);
            // A table error carries the table name as its entity and has no geometry.
            Assert.Null(t[2].Geometry);

            // a Polygon element's coordinates read the same under a comma culture
            string xml = G.FoutenXml(G.Folder());
            // The WKT of error 1 is replaced by a Polygon element with X and Y children written
            // with a decimal point.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("POLYGON ((0 0, 4 0, 4 4, 0 4, 0 0))", "<Polygon><outerBoundaryIs><LinearRing>" +
                string.Concat(new[] { "0.5 0", "4.5 0", "4.5 4", "0.5 0" }.Select(p => "<P><X>" + p.Split(' ')[0] + "</X><Y>" + p.Split(' ')[1] + "</Y></P>")) + "</LinearRing></outerBoundaryIs></Polygon>"));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // nl-BE uses a decimal comma. The old culture is restored in finally, so later tests
            // keep theirs.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("nl-BE");
            try { t = new FoutXmlProvider(xml).Features; }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal("POLYGON ((0.5 0, 4.5 0, 4.5 4, 0.5 0))", t[0].Geometry.AsText());
        }
    }
}
