/*
 * Tests the FDTFunctions table operations: set-like combinations of two tables, adding and
 * removing single rows, copies, and selection by attribute text. It also covers geometric
 * operations that intersect features, lower their dimension, or build zones around roads. The
 * fixtures A and B share one entry exactly, while B also reuses A's first number with a different
 * point. The results therefore show that rows count as equal only when their geometry matches as
 * well as their number.
 */
using JALVATIA.ControleServices;
using SharpMap.Data;
using Xunit;

namespace Gis.Tests
{
    /// <summary>Job 3: table and overlay operations.</summary>
    public class TableTests
    {
        static FeatureDataTable A() => G.Table("A 1|POINT (0 0)", "A 2|LINESTRING (0 0, 10 0)");
        static FeatureDataTable B() => G.Table("A 2|LINESTRING (0 0, 10 0)", "A 3|POINT (5 5)", "A 1|POINT (9 9)");

        /// <summary>
        /// B's first entry equals A's second, so only B's 3 and its second 1 are appended after A's
        /// rows.
        /// </summary>
        [Fact]
        public void AddFeatureDataTablesAddsTheRowsOfTheSecondThatAreNew() =>
            Assert.Equal("1,2,3,1", G.Ids(FDTFunctions.AddFeatureDataTables(A(), B())));

        /// <summary>
        /// A's first entry has no equal in B, because B's entry numbered 1 has another point.
        /// </summary>
        [Fact]
        public void SubtractFeatureDataTablesKeepsTheRowsWithoutAnEqual() =>
            Assert.Equal("1", G.Ids(FDTFunctions.SubtractFeatureDataTables(A(), B())));

        [Fact]
        public void FindIdenticalFeaturesKeepsTheRowsWithAnEqual() =>
            Assert.Equal("2", G.Ids(FDTFunctions.FindIdenticalFeatures(A(), B())));

        [Fact]
        public void SubtractFeatureDataRowFromTableDropsTheEqualRow() =>
            Assert.Equal("1", G.Ids(FDTFunctions.SubtractFeatureDataRowFromTable(A(), B()[0])));

        [Fact]
        public void AddFeatureDataRowToTableAddsToTheTableItselfOnce()
        {
            FeatureDataTable a = A();
            FDTFunctions.AddFeatureDataRowToTable(a, B()[1]);

            // A second add of the same row returns the table itself and leaves it unchanged, so
            // the row appears once.
            Assert.Same(a, FDTFunctions.AddFeatureDataRowToTable(a, B()[1]));
            Assert.Equal("1,2,3", G.Ids(a));
        }

        [Fact]
        public void CopyFeatureDataTableCopiesRowsAndGeometry()
        {
            FeatureDataTable a = A(), copy = FDTFunctions.CopyFeatureDataTable(a);

            Assert.NotSame(a, copy);
            Assert.Equal("1,2", G.Ids(copy));
            Assert.Equal("LINESTRING (0 0, 10 0)", copy[1].Geometry.AsText());
        }

        [Fact]
        public void ToFeatureDataTableCollectsRowsOfOtherTables()
        {
            Assert.Equal("2,3", G.Ids(FDTFunctions.ToFeatureDataTable(new[] { A()[1], B()[1] })));
            // An empty array yields null rather than an empty table.
            Assert.Null(FDTFunctions.ToFeatureDataTable(new FeatureDataRow[0]));
        }

        [Fact]
        public void SelectOnATableMatchesTheFieldText() =>
            Assert.Equal("2", G.Ids(FDTFunctions.Select(B(), "IDN", "2")));

        [Fact]
        public void IntersectFeaturesGivesTheSharedPartOfEachPair()
        {
            FeatureDataTable squares = G.Table("Q 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", "Q 2|POLYGON ((20 0, 30 0, 30 10, 20 10, 20 0))");
            FeatureDataTable parts = FDTFunctions.IntersectFeatures(squares, G.Table("L 1|LINESTRING (-5 5, 25 5)"));

            // The line from x -5 to 25 at y 5 is clipped to each square: 0 to 10 in the first and
            // 20 to 25 in the second.
            Assert.Equal(new[] { "LINESTRING (0 5, 10 5)", "LINESTRING (20 5, 25 5)" }, new[] { parts[0].Geometry.AsText(), parts[1].Geometry.AsText() });
            // The result carries no attribute columns.
            Assert.Equal(0, parts.Columns.Count);
        }

        [Fact]
        public void DimDownLowersLinesAndPolygonsAndPassesOverPoints()
        {
            FeatureDataTable t = FDTFunctions.DimDown(G.Table("L 1|LINESTRING (0 0, 5 0)", "P 2|POINT (1 1)", "Q 3|POLYGON ((0 0, 1 0, 1 1, 0 0))"));

            Assert.Equal("1,1,3", G.Ids(t));
            // The line becomes its two end points, both keeping id 1. The point is left out, and
            // the polygon becomes its boundary ring.
            Assert.Equal(new[] { "POINT (0 0)", "POINT (5 0)", "LINESTRING (0 0, 1 0, 1 1, 0 0)" }, new[] { t[0].Geometry.AsText(), t[1].Geometry.AsText(), t[2].Geometry.AsText() });
        }

        [Fact]
        public void GenerateTelzonesBuildsZonesAlongRoadsCutAtCrossingsAndClippedToTcz()
        {
            FeatureDataTable wvb = G.Table("WVB 1|LINESTRING (0 0, 200 0)", "WVB 2|LINESTRING (0 500, 5 500)");
            FeatureDataTable swvb = G.Table("SWVB 1|LINESTRING (100 -50, 100 50)");
            FeatureDataTable wbn = G.Table("WBN 1|POLYGON ((0 0, 200 0, 200 -5, 0 -5, 0 0))", "WBN 2|POLYGON ((0 500, 5 500, 5 495, 0 495, 0 500))");

            FeatureDataTable zones = FDTFunctions.GenerateTelzones(wvb, swvb, wbn, null);
            // A single zone comes back, and the 5 long road at y 500 adds none.
            Assert.Equal("1", G.Ids(zones));
            Assert.Equal(9600, G.Area(zones[0].Geometry)); // 240 by 40: both pieces, square-capped by 20
            // GenerateTelzones changes its input table: the crossing at x 100 splits WVB 1 into
            // two parts.
            Assert.Equal("MultiLineString", G.Nts(wvb[0].Geometry).GeometryType); // the road is cut at the crossing

            zones = FDTFunctions.GenerateTelzones(wvb, swvb, wbn, G.Table("TCZ 1|POLYGON ((0 -30, 200 -30, 200 30, 0 30, 0 -30))"));
            // Clipped to the TCZ, which spans x 0 to 200 and y -30 to 30, the zone is 200 by 40 =
            // 8000.
            Assert.Equal(8000, G.Area(zones[0].Geometry));
            // A road outside the TCZ yields an empty table.
            Assert.Equal(0, FDTFunctions.GenerateTelzones(G.Table("WVB 3|LINESTRING (0 900, 200 900)"), swvb, wbn, G.Table("TCZ 1|POLYGON ((0 -30, 200 -30, 200 30, 0 30, 0 -30))")).Count);
        }
    }
}
