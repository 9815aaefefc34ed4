/*
 * Tests the topology checks of GRBFeatureDataTable, which relate its features to those of another
 * table by DE-9IM patterns and record failures in a polygon, a line and a point error table.
 * GrbTestAll records failing pairs, and GrbTestTillMatch records features that find no matching
 * neighbour. The Dissolve variants relate each feature to the union of its neighbours, and
 * GrbTestAllCount checks how many neighbours match against a range. Each run replaces the errors
 * of the previous run, as the tests that call one table several times show.
 */
using System.IO;
using System.Linq;
using JALVATIA.ControleServices;
using SharpMap.Data;
using Xunit;

namespace Gis.Tests
{
    /// <summary>Job 6: the GRB topology tests and their error tables.</summary>
    public class TopologyTests
    {
        /// <summary>
        /// Touch requires disjoint interiors and boundaries that share a line. Within requires the
        /// interiors to meet, with neither the interior nor the boundary reaching the exterior of
        /// the other feature.
        /// </summary>
        const string Touch = "FF*F1****", Within = "T*F**F***";
        /// <summary>
        /// The order of the strings that Errors returns.
        /// </summary>
        static readonly string[] Tables = { "PolygonError", "LineError", "PointError" };

        /// <summary>Per error table: its rows as "IDN1 ENT1 IDN2 ENT2 WKT", joined by " / ".</summary>
        static string[] Errors(GRBFeatureDataTable g)
        {
            FeatureDataSet ds = g.GetTopologyErrors();
            // An empty IDN2 and ENT2 show up as adjacent spaces in the rows of the TillMatch
            // tests.
            return Tables.Select(n => string.Join(" / ", ds.Tables[n].Rows.Cast<FeatureDataRow>()
                .Select(r => $"{r["IDN1"]} {r["ENT1"]} {r["IDN2"]} {r["ENT2"]} {r.Geometry.AsText()}"))).ToArray();
        }

        // GBG 1 and 2 share an edge; GBG 3 overlaps GBG 2 by one metre.
        static FeatureDataTable Row() => G.Table("GBG 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", "GBG 2|POLYGON ((10 0, 20 0, 20 10, 10 10, 10 0))",
            "GBG 3|POLYGON ((19 0, 30 0, 30 10, 19 10, 19 0))");

        // Covered by W 1 and W 2 together, by neither alone.
        static FeatureDataTable Halves() => G.Table("W 1|POLYGON ((0 0, 10 0, 10 6, 0 6, 0 0))", "W 2|POLYGON ((0 4, 10 4, 10 10, 0 10, 0 4))");

        static GRBFeatureDataTable Gbg() => new GRBFeatureDataTable(G.Table("GBG 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))"));

        [Fact]
        public void GrbTestAllRecordsEachFailingPairOnceWithItsErrorGeometry()
        {
            var g = new GRBFeatureDataTable(Row());
            g.GrbTestAll(Row(), new[] { Touch });

            // Pair 2 and 3 overlaps between x 19 and 20. It gives the overlap polygon plus its two
            // edges at x 19 and x 20. Pair 1 and 2 touches and passes, the disjoint pair 1 and 3
            // gives no row, and the failing pair is listed once, not once per direction.
            Assert.Equal(new[] { "2 GBG 3 GBG POLYGON ((20 0, 19 0, 19 10, 20 10, 20 0))",
                "2 GBG 3 GBG LINESTRING (19 10, 19 0) / 2 GBG 3 GBG LINESTRING (20 0, 20 10)", "" }, Errors(g));
            // The line error table also carries the TPC columns, which Errors does not print.
            Assert.Equal(new[] { "IDN1", "ENT1", "TPC1", "IDN2", "ENT2", "TPC2" }, g.GetTopologyErrors().Tables["LineError"].Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void GrbTestTillMatchReportsEachFeatureWithoutAMatchingNeighbourOnce()
        {
            var g = new GRBFeatureDataTable(G.Table("GBG 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", "GBG 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))",
                "GBG 1|POLYGON ((50 0, 60 0, 60 10, 50 10, 50 0))", "GBG 2|POLYGON ((-10 0, 0 0, 0 10, -10 10, -10 0))"));
            // The square at 0 to 10 overlaps WBN 1 from x 5 instead of touching it, so it has no
            // match. The one at 50 to 60 meets nothing.
            g.GrbTestTillMatch(G.Table("WBN 1|POLYGON ((5 0, 15 0, 15 10, 5 10, 5 0))", "WBN 2|POLYGON ((-20 0, -10 0, -10 10, -20 10, -20 0))"), new[] { Touch });

            // the twice-delivered feature gets one row, its other part a second one; GBG 2 touches WBN 2
            Assert.Equal(new[] { "1 GBG   POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0)) / 1 GBG   POLYGON ((50 0, 60 0, 60 10, 50 10, 50 0))", "", "" }, Errors(g));
        }

        [Fact]
        public void GrbTestAllDissolveTestsAgainstTheUnionOfTheNeighbours()
        {
            GRBFeatureDataTable g = Gbg();
            g.GrbTestAll(Halves(), new[] { Within });
            // Neither half contains the square on its own, so each pair fails Within.
            Assert.Equal(2, g.GetTopologyErrors().Tables["PolygonError"].Rows.Count);

            g.GrbTestAllDissolve(Halves(), new[] { Within });
            // The union of the halves is exactly the square, so Within holds, and the two earlier
            // errors are gone.
            Assert.Equal(new[] { "", "", "" }, Errors(g));
            // Against the union the square overlaps rather than touches, so exactly one row is
            // recorded, with an area of 100.
            g.GrbTestAllDissolve(Halves(), new[] { Touch });
            var error = (FeatureDataRow)g.GetTopologyErrors().Tables["PolygonError"].Rows.Cast<FeatureDataRow>().Single();
            Assert.Equal(("W", 100.0), ((string)error["ENT2"], G.Area(error.Geometry))); // ENT2 lists the neighbours' distinct ENTs
        }

        [Fact]
        public void GrbTestTillMatchDissolveReportsTheFeatureAloneWhenTheUnionFails()
        {
            GRBFeatureDataTable g = Gbg();
            g.GrbTestTillMatch(Halves(), new[] { Within });
            // Neither half alone contains the square, so it finds no match.
            Assert.Equal("1 GBG   POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", Errors(g)[0]);

            g.GrbTestTillMatchDissolve(Halves(), new[] { Within });
            Assert.Equal(new[] { "", "", "" }, Errors(g));
            g.GrbTestTillMatchDissolve(Halves(), new[] { Touch });
            Assert.Equal("1 GBG   POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", Errors(g)[0]);

            // against its own layer a feature is left out of its neighbours' union: GBG 1 touches GBG 2
            var row = new GRBFeatureDataTable(Row());
            // GBG 1 meets the union of 2 and 3 only along x 10, so it matches. The unions used for
            // 2 and for 3 each overlap the feature, so both are reported.
            row.GrbTestTillMatchDissolve(Row(), new[] { Touch });
            Assert.Equal("2 GBG   POLYGON ((10 0, 20 0, 20 10, 10 10, 10 0)) / 3 GBG   POLYGON ((19 0, 30 0, 30 10, 19 10, 19 0))", Errors(row)[0]);
        }

        [Fact]
        public void GrbTestAllWithExceptionLetsALinePassOnItsEndSegments()
        {
            var g = new GRBFeatureDataTable(G.Table("WVB 1|LINESTRING (-5 0, 10 0, 25 0)"));
            FeatureDataTable wbn = G.Table("WBN 1|POLYGON ((0 -1, 20 -1, 20 1, 0 1, 0 -1))");
            string[] inside = { "1FF0FF2**" }, crossing = { "1*1******" };

            g.GrbTestAllWithException(wbn, inside, crossing);
            // The line leaves the rectangle at x 0 and x 20, so it fails the inside pattern; the
            // crossing pattern given as exception lets it pass.
            Assert.Equal(new[] { "", "", "" }, Errors(g));
            g.GrbTestAllWithException(wbn, inside, inside);
            // When the exception is the failing pattern itself, the end pieces -5 to 0 and 20 to
            // 25 outside the rectangle are reported, and so is the whole line.
            Assert.Equal("1 WVB 1 WBN LINESTRING (-5 0, 0 0) / 1 WVB 1 WBN LINESTRING (20 0, 25 0) / 1 WVB 1 WBN LINESTRING (-5 0, 10 0, 25 0)", Errors(g)[1]);
        }

        [Theory]
        [InlineData("1", "3")]
        [InlineData("0..2", "")]
        [InlineData(">0", "3")]
        [InlineData("<1", "1,2")]
        [InlineData("0,1", "")]
        public void GrbTestAllCountReportsFeaturesWhoseMatchCountIsOutOfRange(string ranges, string reported)
        {
            var g = new GRBFeatureDataTable(Row());
            // Under Touch, GBG 1 and GBG 2 each have one match and GBG 3 has none, so the counts
            // are 1, 1, 0. Range 1 reports 3, and <1 reports 1 and 2. The range 0..2 and the list
            // 0,1 take in all three counts.
            g.GrbTestAllCount(Row(), new[] { Touch }, ranges);

            Assert.Equal(reported, string.Join(",", g.GetTopologyErrors().Tables["PolygonError"].Rows.Cast<FeatureDataRow>().Select(r => r["IDN1"])));
        }

        [Fact]
        public void GrbTestAllCountWithoutOtherTableRecordsNothing()
        {
            var g = new GRBFeatureDataTable(Row());
            // A null other table records no errors.
            g.GrbTestAllCount(null, new[] { Touch }, "1");

            Assert.Equal(new[] { "", "", "" }, Errors(g));
        }

        [Fact]
        public void SelectByTopologySplitsTheTableByMatchWithOrWithoutAWorkingDirectory()
        {
            var g = new GRBFeatureDataTable(Row());
            var work = new DirectoryInfo(G.Folder());

            Assert.Equal("1,2", G.Ids(g.SelectByTopology(Row(), new[] { Touch })));
            Assert.Equal("3", G.Ids(g.SelectInverseByTopology(Row(), new[] { Touch })));
            Assert.Equal("1,2", G.Ids(g.SelectByTopology(work, Row(), new[] { Touch })));
            Assert.Equal("3", G.Ids(g.SelectInverseByTopology(work, Row(), new[] { Touch })));
            // A null working directory gives the same result as the overload without one.
            Assert.Equal("3", G.Ids(g.SelectInverseByTopology(null, Row(), new[] { Touch })));
            // No files are left in the working directory after these calls.
            Assert.Empty(work.GetFiles());
        }

        // Topology patterns: features within the snap distance (0.00283) are snapped together before Relate.
        [Theory]
        [InlineData("POLYGON ((10.002 0, 20 0, 20 10, 10.002 10, 10.002 0))", Touch, true)]   // 2 mm gap: snapped shut
        [InlineData("POLYGON ((10.01 0, 20 0, 20 10, 10.01 10, 10.01 0))", Touch, false)]      // 1 cm gap
        [InlineData("POLYGON ((9.998 0, 20 0, 20 10, 9.998 10, 9.998 0))", Touch, true)]       // 2 mm overlap
        [InlineData("POLYGON ((9 0, 20 0, 20 10, 9 10, 9 0))", "2********", true)]             // interiors overlap
        [InlineData("POLYGON ((2 2, 4 2, 4 4, 2 4, 2 2))", "212FF1FF2", true)]                 // contains
        [InlineData("LINESTRING (10 0, 10 10)", "FF*1*****", true)]                            // line on the boundary
        [InlineData("POINT (5 5)", "0********", true)]                                         // point inside
        [InlineData("POINT (10.002 5)", "F**0*****", true)]                                    // point snapped onto the edge
        public void RelatePatternsMatchAfterSnapping(string other, string pattern, bool match)
        {
            // Each case relates this 10 by 10 square to one other feature.
            var g = new GRBFeatureDataTable(G.Table("GBG 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))"));

            Assert.Equal(match ? "1" : "", G.Ids(g.SelectByTopology(G.Table("X 1|" + other), new[] { pattern })));
        }
    }
}
