/*
 * Checks the buffer, equality and dissolve helpers of FDTFunctions, GeometryFunctions,
 * GRBFeatureDataTable and BufferedGeometryProvider against areas worked out by hand. Most cases
 * start from the 10 by 10 square, a 10-long line and a point, so each expected area follows from
 * the side length, the distance and the round corners. G builds the tables, converts between
 * SharpMap and NetTopologySuite geometries and rounds areas to one decimal. Results are compared
 * as rounded areas and as IDN lists, so row order and kept attributes are checked too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JALVATIA.ControleServices;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Buffer;
using SharpMap.Data;
using Xunit;
using NG = NetTopologySuite.Geometries;

namespace Gis.Tests
{
    /// <summary>Job 4: buffers, equality checks and dissolves.</summary>
    public class BufferTests
    {
        const string Square = "POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))";
        /// <summary>
        /// A true circle would add π to 140 and 9π to 220, giving 143.14 and 248.27. The expected
        /// values instead match round corners drawn as 32-sided polygons, with area r² × 16 ×
        /// sin(π/16) ≈ 3.121 r², which gives 143.12 and 248.09.
        /// </summary>
        const double Round1 = 143.1, Round3 = 248.1; // 10 by 10 square grown by 1 and by 3, round corners

        /// <summary>
        /// The rows get IDNs 1, 2 and 3, so each buffer can be checked for keeping them in order.
        /// </summary>
        static FeatureDataTable Shapes() => G.Table("Q 1|" + Square, "L 2|LINESTRING (0 20, 10 20)", "P 3|POINT (0 30)");

        static double[] Areas(FeatureDataTable t) => t.Rows.Cast<FeatureDataRow>().Select(r => G.Area(r.Geometry)).ToArray();

        /// <summary>
        /// Maps each case name of the theory below to a table buffer with the signature (table,
        /// distance).
        /// </summary>
        static readonly Dictionary<string, Func<FeatureDataTable, double, FeatureDataTable>> Kinds = new Dictionary<string, Func<FeatureDataTable, double, FeatureDataTable>>
        {
            { "FDT Buffer", FDTFunctions.Buffer }, { "FDT Inner", FDTFunctions.InnerBuffer }, { "FDT Outer", FDTFunctions.OuterBuffer },
            { "GF Plus", GeometryFunctions.PlusBuffer }, { "GF Inner", GeometryFunctions.InnerBuffer }, { "GF Outer", GeometryFunctions.OuterBuffer },
        };

        // Buffer side and size: FDTFunctions bands the polygon's outline, GeometryFunctions grows the polygon.
        [Theory]
        [InlineData("FDT Buffer", 79.1, 23.1, 3.1)]      // band of 1 on both sides of the outline
        [InlineData("FDT Inner", 36, 0, 0)]              // the band's inside part; lines and points stay themselves
        [InlineData("FDT Outer", 43.1, 23.1, 3.1)]       // the band's outside part
        [InlineData("GF Plus", Round1, 23.1, 3.1)]
        [InlineData("GF Inner", 100, 0, 0)]
        [InlineData("GF Outer", 43.1, 23.1, 3.1)]
        public void TableBuffersTakeTheirSideOfTheOutline(string kind, double polygon, double line, double point)
        {
            // The distance is 1 throughout. The line's 23.1 is 2 × 10 plus the two round ends of
            // about 3.12 together, and the point's 3.1 is the disc alone. The FDT Buffer polygon's
            // 79.1 is its outer part, 43.1, plus the inner ring, 100 − 64 = 36.
            FeatureDataTable t = Kinds[kind](Shapes(), 1);
            Assert.Equal(new[] { polygon, line, point }, Areas(t));
            Assert.Equal("1,2,3", G.Ids(t));
        }

        [Theory]
        [InlineData(Square, 1, Round1)]
        [InlineData(Square, 3, Round3)]                  // wider than 2: simplified first
        [InlineData(Square, -1, 64)]
        [InlineData("POLYGON ((0.5 0, 10 0, 10 10, 0 10, 0.5 0))", 1, 140.1)]
        [InlineData("LINESTRING (0 0, 10 0, 10 10, 0 0)", 1, 65.6)]   // closed line: buffered as a line
        [InlineData("POINT (0 0)", 0.0015, 0)]
        public void AddBufferGrowsByTheDistanceWithRoundCaps(string wkt, double distance, double area)
        {
            NG.Geometry g = G.Nts(wkt);

            // All five AddBuffer versions must agree on every case; two take SharpMap geometry and
            // three take NetTopologySuite geometry. The square buffered by -1 shrinks to 8 by 8 =
            // 64. The shifted corner gives area 97.5 and perimeter ≈ 39.51, so 97.5 + 39.51 + 3.12
            // ≈ 140.1. The closed line gives 65.6, a band along its three edges, not the ≈ 87.3 of
            // a filled triangle (50 + 34.14 + 3.12). The tiny point buffer rounds to 0.
            Assert.Equal(area, Math.Round(FDTFunctions.AddBuffer(g, distance).Area, 1));
            Assert.Equal(area, Math.Round(GeometryFunctions.AddBuffer(g, distance).Area, 1));
            Assert.Equal(area, G.Area(GeometryFunctions.AddBuffer(G.Sm(wkt), distance)));
            Assert.Equal(area, G.Area(GRBFeatureDataTable.AddBuffer(G.Sm(wkt), distance)));
            Assert.Equal(area, Math.Round(BufferedGeometryProvider.Instance.AddBuffer(g, distance).Area, 1));
        }

        [Fact]
        public void AddBufferTakesTheGivenEndCaps()
        {
            NG.Geometry line = G.Nts("LINESTRING (0 0, 10 0)");

            // A 10-long line buffered by 3 is 16 by 6 = 96 with square caps and 10 by 6 = 60 with
            // flat caps.
            Assert.Equal(96, FDTFunctions.AddBuffer(line, 3, EndCapStyle.Square).Area, 6);
            Assert.Equal(60, GeometryFunctions.AddBuffer(line, 3, EndCapStyle.Flat).Area, 6);
        }

        [Fact]
        public void BufferedGeometryProviderHandsBackTheCachedBuffer()
        {
            NG.Geometry g = G.Nts(Square);
            BufferedGeometryProvider p = BufferedGeometryProvider.Instance;

            // For distances 0.0015 and 0.00283, a second call must return the very same object,
            // even when given an equal but separate square. For distance 2, each call gives a new
            // object.
            Assert.Same(p.AddBuffer(g, 0.0015), p.AddBuffer(G.Nts(Square), 0.0015));
            Assert.Same(p.AddBuffer(g, 0.00283), p.AddBuffer(g, 0.00283));
            Assert.NotSame(p.AddBuffer(g, 2), p.AddBuffer(g, 2));
        }

        [Theory]
        [InlineData("LINESTRING (0 0, 10 0)", "LINESTRING (0 0.001, 10 0)", true)]
        [InlineData("LINESTRING (0 0, 10 0)", "LINESTRING (0 0.01, 10 0)", false)]
        [InlineData("LINESTRING (0 0, 10 10, 10 0, 0 0)", "LINESTRING (0 0, 10 10, 10 0, 0.001 0)", true)]
        [InlineData(Square, "POLYGON ((0 0, 10 0.001, 10 10, 0 10, 0 0))", true)]
        [InlineData(Square, "POLYGON ((0 0, 10 0, 10 10.01, 0 10, 0 0))", false)]
        public void GeometriesAreReasonablyEqualWithinOneAndAHalfMillimetre(string a, string b, bool equal)
        {
            // The default tolerance accepts a 1 mm shift and rejects a 1 cm one.
            // CheckGeometriesIdentical on SharpMap geometry must agree, and an explicit tolerance
            // of 0.02 accepts every case.
            Assert.Equal(equal, GeometryFunctions.GeometriesReasonablyEqual(G.Nts(a), G.Nts(b)));
            Assert.Equal(equal, GeometryFunctions.CheckGeometriesIdentical(G.Sm(a), G.Sm(b)));
            Assert.True(GeometryFunctions.GeometriesReasonablyEqual(G.Nts(a), G.Nts(b), 0.02));
        }

        [Fact]
        public void PointsAndMissingGeometriesCompare()
        {
            // The distance limit is inclusive: points exactly 1 apart are equal and points 1.1
            // apart are not. Two nulls count as identical; one null does not.
            Assert.True(GeometryFunctions.PointsReasonablyEqual(G.Nts("POINT (0 0)"), G.Nts("POINT (0 1)"), 1));
            Assert.False(GeometryFunctions.PointsReasonablyEqual(G.Nts("POINT (0 0)"), G.Nts("POINT (0 1.1)"), 1));
            Assert.True(GeometryFunctions.CheckGeometriesIdentical(null, null));
            Assert.False(GeometryFunctions.CheckGeometriesIdentical(G.Sm("POINT (0 0)"), null));
        }

        [Fact]
        public void GeometryFunctionsBuffersReadTheLayerFromItsFile()
        {
            string shp = G.Shp(G.Folder(), "grz", "IDN=1;NAAM=a|" + Square, "IDN=2;NAAM=b|POLYGON ((20 0, 30 0, 30 10, 20 10, 20 0))");

            // The path has no extension, and the filter is a DataTable expression on the dBase
            // columns. An empty filter keeps both rows, each shrunk to 64.
            Assert.Equal(new[] { Round1 }, Areas(GeometryFunctions.PlusBuffer(shp, ItemType.Shape, "NAAM = 'a'", 1)));
            Assert.Equal(new[] { 64.0, 64 }, Areas(GeometryFunctions.InnerBuffer(shp, ItemType.Shape, "", -1)));
            // Only IDN 2 passes, and its outward ring is 43.1, as for the first square, since both
            // are 10 by 10.
            Assert.Equal(new[] { 43.1 }, Areas(GeometryFunctions.OuterBuffer(shp, ItemType.Shape, "IDN = 2", 1)));
        }

        [Fact]
        public void WriteToShapeWritesTheFeaturesWithTheFieldsOfAnExistingFile()
        {
            string dir = G.Folder(), model = G.Shp(dir, "model", "IDN=1;NAAM=a|POINT (0 0)");
            var fields = new AttributesTable();
            // The field descriptors of model.dbf (IDN and NAAM) are the columns to write. The
            // features' EXTRA attribute has no field there and is dropped, leaving two columns.
            foreach (DbaseFieldDescriptor d in new DbaseFileReader(model + ".dbf").GetHeader().Fields) fields.Add(d.Name, d);
            var features = new List<NetTopologySuite.Features.Feature>
            {
                new NetTopologySuite.Features.Feature(G.Nts("POINT (1 2)"), new AttributesTable { { "IDN", 7 }, { "NAAM", "x" }, { "EXTRA", "-" } }),
                new NetTopologySuite.Features.Feature(G.Nts("POINT (3 4)"), new AttributesTable { { "IDN", 8 }, { "NAAM", "y" }, { "EXTRA", "-" } }),
            };

            GeometryFunctions.WriteToShape(features, System.IO.Path.Combine(dir, "uit.shp"), fields);
            // Read back through the path without extension, the rows keep their order and
            // geometry.
            FeatureDataTable back = FDTFunctions.SelectByAttributes(System.IO.Path.Combine(dir, "uit"), ItemType.Shape, "");
            Assert.Equal("7,8", G.Ids(back));
            Assert.Equal(2, back.Columns.Count);
            Assert.Equal("POINT (3 4)", back[1].Geometry.AsText());
        }

        [Fact]
        public void MergeFeaturesUnitesAllRowsIntoOneWithTheFirstRowsAttributes()
        {
            // The first two squares share an edge, and the third stands apart.
            FeatureDataTable t = FDTFunctions.MergeFeatures(G.Table("Q 1|" + Square, "Q 2|POLYGON ((10 0, 20 0, 20 10, 10 10, 10 0))", "Q 3|POLYGON ((40 0, 50 0, 50 10, 40 10, 40 0))"));

            // One row remains, carrying IDN 1 of the first row, with a MultiPolygon of 100 + 100 +
            // 100 = 300.
            Assert.Equal("1", G.Ids(t));
            Assert.Equal("MultiPolygon", G.Nts(t[0].Geometry).GeometryType);
            Assert.Equal(300, G.Area(t[0].Geometry));
        }

        [Fact]
        public void DissolveFeaturesToPolygonGivesOneRowPerSeparatePart()
        {
            FeatureDataTable t = FDTFunctions.DissolveFeaturesToPolygon(G.Table("Q 1|" + Square, "Q 2|POLYGON ((10 0, 20 0, 20 10, 10 10, 10 0))", "Q 3|POLYGON ((40 0, 50 0, 50 10, 40 10, 40 0))"));

            // The two touching squares dissolve into one part of 200, and the lone square stays at
            // 100. Each part is its own row and carries IDN 1 of the first row. A single input
            // square comes back unchanged.
            Assert.Equal(new[] { 100.0, 200 }, Areas(t));
            Assert.Equal("1,1", G.Ids(t));
            Assert.Equal(new[] { 100.0 }, Areas(FDTFunctions.DissolveFeaturesToPolygon(G.Table("Q 1|" + Square))));
        }

        [Fact]
        public void DissolveFeaturesToPolygonRobustKeepsWhatCannotBeUnited()
        {
            FeatureDataTable t = G.Table("Q 1|" + Square, "T 2|POINT (0 0)");
            t[1].Geometry = null; // a row without geometry (a DXF text) cannot be united

            // With true, the row that cannot be united is kept after the dissolved polygon; with
            // false it is dropped, leaving just the 100 square.
            FeatureDataTable kept = FDTFunctions.DissolveFeaturesToPolygonRobust(t, true);
            Assert.Equal(100, G.Area(kept[0].Geometry));
            Assert.Null(kept[1].Geometry);
            Assert.Equal(new[] { 100.0 }, Areas(FDTFunctions.DissolveFeaturesToPolygonRobust(t, false)));
        }
    }
}
