/*
 * Checks how FDTFunctions narrows feature tables: by DataTable attribute expressions, by location
 * against a second layer with a buffer, by DE-9IM topology patterns, and through the intersection
 * finders for GRB data and measuring zones. Inputs are built with G, either as in-memory tables or
 * as shapefiles, DXF and error XML on disk. Results are compared as comma-separated IDN lists,
 * where "null" means the call returned no table and "" means an empty one. Several cases reach the
 * same selection through a table overload and through a path or a text expression.
 */
using System.IO;
using JALVATIA.ControleServices;
using SharpMap.Data;
using SharpMap.Data.Providers;
using SharpMap.Layers;
using Xunit;

namespace Gis.Tests
{
    /// <summary>Job 2: selections by attribute, location and topology, and the intersection finders.</summary>
    public class SelectionTests
    {
        /// <summary>
        /// The nine characters follow the DE-9IM order: interior, boundary and exterior of A, each
        /// against those of B.
        /// </summary>
        const string Touch = "FF*F1****"; // interiors apart, boundaries share a line

        [Fact]
        public void SelectFiltersAShapefileOrADxfLayer()
        {
            string dir = G.Folder();
            string shp = G.Shp(dir, "gbg", "IDN=1;NAAM=a|POINT (1 1)", "IDN=2;NAAM=b|POINT (2 2)");

            // The shapefile path has no extension, and the expression filters on its dBase
            // columns.
            Assert.Equal("2", G.Ids(FDTFunctions.Select(shp, ItemType.Shape, "NAAM = 'b'")));
            // For DXF the layer name is a column, and a row's IDN is its entity index: 1 for the
            // GVP1 point and 3 for the GBG polyline.
            FeatureDataTable dxf = FDTFunctions.Select(G.Dxf(dir), ItemType.DXF, "Layer = 'GVP1' OR Layer = 'GBG'");
            Assert.Equal("3,1", G.Ids(dxf)); // DataTable.Select gives them in Layer order
        }

        [Fact]
        public void SelectByAttributesReadsATableOrAFileOfEachType()
        {
            string dir = G.Folder(), xml = G.FoutenXml(dir);
            string shp = G.Shp(dir, "gbg", "IDN=1;NAAM=a|POINT (1 1)", "IDN=2;NAAM=b|POINT (2 2)");
            FeatureDataTable table = G.Table("A 1|POINT (0 0)", "A 2|POINT (1 1)");

            // IDN is a string column in G.Table, so the value is quoted.
            Assert.Equal("2", G.Ids(FDTFunctions.SelectByAttributes(table, "IDN = '2'")));
            // An empty expression returns the same table object, not a copy.
            Assert.Same(table, FDTFunctions.SelectByAttributes(table, ""));
            Assert.Equal("1", G.Ids(FDTFunctions.SelectByAttributes(shp, ItemType.Shape, "NAAM = 'a'")));
            Assert.Equal("0", G.Ids(FDTFunctions.SelectByAttributes(G.Dxf(dir), ItemType.DXF, "Layer = 'WRI1'")));
            // The error XML is found without its .xml extension too; of the kept errors, only 3
            // has the entity WBN.
            Assert.Equal("3", G.Ids(FDTFunctions.SelectByAttributes(Path.Combine(dir, "ControleDeellevering"), ItemType.FoutenXML, "Entiteit = 'WBN'")));
            Assert.Equal("1,3,4", G.Ids(FDTFunctions.SelectByAttributes(xml, ItemType.FoutenXML, "")));
            // A missing shapefile gives null, not an empty table.
            Assert.Null(FDTFunctions.SelectByAttributes(Path.Combine(dir, "geen"), ItemType.Shape, ""));
        }

        // Attribute filter: DataTable.Select syntax on the typed dBase columns; a bad expression gives null.
        [Theory]
        [InlineData("IDN >= 2", "2,3")]
        [InlineData("NAAM LIKE 'a*'", "1,3")]
        [InlineData("IDN IN (1, 3) AND NAAM = 'ab'", "3")]
        [InlineData("", "1,2,3")]
        [InlineData("ONBEKEND = 1", "null")]
        [InlineData("IDN = = 2", "null")]
        public void AttributeFiltersSelectOnTheFileColumns(string expression, string ids)
        {
            string shp = G.Shp(G.Folder(), "gbg", "IDN=1;NAAM=a|POINT (1 1)", "IDN=2;NAAM=b|POINT (2 2)", "IDN=3;NAAM=ab|POINT (3 3)");

            // In DataTable syntax, a trailing '*' in LIKE matches any tail, so 'a*' keeps both a
            // and ab. An unknown column or a broken expression gives null rather than an
            // exception.
            Assert.Equal(ids, G.Ids(FDTFunctions.SelectByAttributes(shp, ItemType.Shape, expression)));
        }

        // Location filter: "binnen" keeps the rows whose geometry, grown by the buffer, meets a B feature other
        // than its own twin; "buiten" keeps the others; any other word keeps nothing.
        [Theory]
        [InlineData("binnen", 1.5, "1,2")]
        [InlineData("BINNEN", 0.5, "")]
        [InlineData("buiten", 1.5, "3,4")]
        [InlineData("buiten", 0, "1,2,3,4")]
        [InlineData("elders", 1.5, "")]
        public void LocationFiltersTestTheBufferedRowAgainstTheOtherLayer(string relation, double buffer, string ids)
        {
            // Points 1 and 2 lie 1 from B's line, point 3 lies far away, and row 4 is the same
            // line as B.
            FeatureDataTable a = G.Table("A 1|POINT (0 0)", "A 2|POINT (10 0)", "A 3|POINT (100 100)", "A 4|LINESTRING (0 1, 10 1)");

            // With buffer 1.5 both near points reach the line, and with 0.5 none does. Row 4
            // coincides with B yet is never picked by binnen, and buiten keeps it. Under buiten,
            // buffer 0 keeps every row.
            Assert.Equal(ids, G.Ids(FDTFunctions.SelectByLocation(a, G.Table("B 9|LINESTRING (0 1, 10 1)"), relation, buffer)));
        }

        [Fact]
        public void SelectByLocationReadsBothLayersFromTheirPaths()
        {
            string dir = G.Folder();
            string a = G.Shp(dir, "a", "IDN=1;NAAM=x|POINT (0 0)", "IDN=2;NAAM=y|POINT (10 0)", "IDN=3;NAAM=y|POINT (100 100)");
            string b = G.Shp(dir, "b", "IDN=9;NAAM=z|LINESTRING (0 1, 10 1)");

            // The location text is the relation, B's path and the buffer, separated by semicolons.
            Assert.Equal("1,2", G.Ids(FDTFunctions.SelectByLocation(a, "binnen;" + b + ";1.5")));
            // The attribute filter leaves rows 2 and 3; of these, only 3 lies outside.
            Assert.Equal("3", G.Ids(FDTFunctions.SelectByAttributesAndByLocation(a, "NAAM = 'y'", "buiten;" + b + ";1.5")));
            // Without the buffer part the text gives null.
            Assert.Null(FDTFunctions.SelectByLocation(a, "binnen;" + b));
        }

        [Fact]
        public void SelectByTopologyOnTablesKeepsOrDropsTheMatchingRows()
        {
            FeatureDataTable a = G.Table("GBG 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", "GBG 2|POLYGON ((30 0, 40 0, 40 10, 30 10, 30 0))");
            FeatureDataTable b = G.Table("WBN 1|POLYGON ((10 0, 20 0, 20 10, 10 10, 10 0))");
            var work = new DirectoryInfo(G.Folder());

            // Square 1 shares its x = 10 edge with B, so relate with the touch pattern keeps it,
            // in lower case too, and inverse_relate keeps square 2.
            Assert.Equal("1", G.Ids(FDTFunctions.SelectByTopology(a, b, "relate", "ff*f1****")));
            Assert.Equal("2", G.Ids(FDTFunctions.SelectByTopology(a, b, "inverse_relate", Touch)));
            // The overload with a work folder gives the same results and must leave no files in
            // that folder.
            Assert.Equal("1", G.Ids(FDTFunctions.SelectByTopology(work, a, b, "relate", Touch)));
            Assert.Equal("2", G.Ids(FDTFunctions.SelectByTopology(work, a, b, "inverse_relate", Touch)));
            Assert.Empty(work.GetFiles());
        }

        [Fact]
        public void SelectByTopologyExpressionsReadTheLayersBesideEntityA()
        {
            string dir = G.Folder();
            G.Shp(dir, "gbg", "IDN=1;TYPE=1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", "IDN=2;TYPE=2|POLYGON ((30 0, 40 0, 40 10, 30 10, 30 0))",
                "IDN=3;TYPE=2|POLYGON ((20 0, 30 0, 30 10, 20 10, 20 0))", "IDN=4;TYPE=2|POLYGON ((60 0, 70 0, 70 10, 60 10, 60 0))");
            G.Shp(dir, "wbn", "IDN=1;TYPE=5|POLYGON ((10 0, 20 0, 20 10, 10 10, 10 0))", "IDN=2;TYPE=6|POLYGON ((40 0, 50 0, 50 10, 40 10, 40 0))");

            // Layer names in the expression are shapefiles in A's folder. With a comma list of
            // patterns, a row matching any pattern is kept: squares 1, 2 and 3 each share an edge
            // with a WBN square, while 4 touches none.
            Assert.Equal("1,2,3", G.Ids(FDTFunctions.SelectByTopology(Path.Combine(dir, "gbg"), "gbg.relate(wbn)'FF*F1****,T********'")));
            // NAME=COL.value filters a layer first: the GBG rows of TYPE 2 (2, 3 and 4) are tested
            // against the WBN row of TYPE 6, the 40–50 square. Row 2 touches it and is dropped.
            // The upper-case names still find the lower-case files.
            Assert.Equal("3,4", G.Ids(FDTFunctions.SelectByTopology(Path.Combine(dir, "GBG"), "GBG=TYPE.2.inverse_relate(WBN=TYPE.6)'FF*F1****'")));
            // Expressions joined by ';' add up: relate keeps 1, 2 and 3, and inverse_relate adds
            // 4.
            Assert.Equal("1,2,3,4", G.Ids(FDTFunctions.SelectByTopology(Path.Combine(dir, "gbg"), "gbg.relate(wbn)'FF*F1****';gbg.inverse_relate(wbn)'FF*F1****'")));
            // A layer with no file gives null.
            Assert.Null(FDTFunctions.SelectByTopology(Path.Combine(dir, "gbg"), "gbg.relate(geen)'FF*F1****'"));
        }

        [Fact]
        public void FindIntersectingFeaturesKeepsRowsOfTheFirstTableThatMeetTheSecond()
        {
            FeatureDataTable squares = G.Table("Q 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", "Q 2|POLYGON ((20 0, 30 0, 30 10, 20 10, 20 0))");

            // The vertical line at x = 25 crosses square 2 only. A null second table gives an
            // empty table, not null.
            Assert.Equal("2", G.Ids(FDTFunctions.FindIntersectingFeatures(squares, G.Table("L 1|LINESTRING (25 -5, 25 15)"))));
            Assert.Empty(FDTFunctions.FindIntersectingFeatures(squares, (FeatureDataTable)null).Rows);
        }

        [Theory]
        [InlineData("POINT (0 0.002)", "", "", false)]    // the feature itself never counts
        [InlineData("POINT (0 0.003)", "1", "", true)]    // 1 mm apart: within the tolerance only
        [InlineData("POINT (0 0.004)", "", "", false)]    // 2 mm apart
        [InlineData("LINESTRING (0 0, 0 1)", "1", "1", true)]
        public void IntersectionFindersAllowOneAndAHalfMillimetre(string wkt, string near, string exact, bool has)
        {
            FeatureDataTable t = G.Table("P 1|" + wkt);
            // Both rows carry IDN 1; only the table row's geometry changes between cases.
            FeatureDataRow row = G.Row("X 1|POINT (0 0.002)");

            // FindIntersectingFeatures allows the tolerance, FindExactIntersectingFeatures counts
            // only true contact, and HasIntersectingFeatures follows the tolerant one.
            Assert.Equal(near, G.Ids(FDTFunctions.FindIntersectingFeatures(t, row)));
            Assert.Equal(exact, G.Ids(FDTFunctions.FindExactIntersectingFeatures(t, row)));
            Assert.Equal(has, FDTFunctions.HasIntersectingFeatures(t, row));
        }

        [Fact]
        public void FindIntersectingGrbDataGivesTheFirstFeatureWithinTheBuffer()
        {
            var layer = new VectorLayer("grb", new FeatureDataTableProvider(G.Table("Q 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))")));
            FeatureDataRow meting = G.Row("M 1|POINT (11 5)");

            // The point lies 1 from the square's right edge: it is found within 1.5, and within
            // 0.5 null comes back.
            Assert.Equal("1", FDTFunctions.FindIntersectingGrbData(meting, layer, 1.5)["IDN"]);
            Assert.Null(FDTFunctions.FindIntersectingGrbData(meting, layer, 0.5));
        }

        [Fact]
        public void GbgCoversGvpKeepsTheBuildingsThatCoverAPoint()
        {
            FeatureDataTable gbg = G.Table("GBG 1|POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))", "GBG 2|POLYGON ((20 0, 30 0, 30 10, 20 10, 20 0))");

            // (30, 5) lies on the edge of building 2 and still counts as covered, while (31, 5)
            // lies outside both buildings.
            Assert.Equal("2", G.Ids(FDTFunctions.GbgCoversGvp(gbg, G.Table("GVP 1|POINT (30 5)", "GVP 2|POINT (31 5)"))));
        }

        [Fact]
        public void ClipToBufferedGrzKeepsTheRowsNearTheZone()
        {
            FeatureDataTable input = G.Table("P 1|POINT (11.5 5)", "P 2|POINT (12.5 5)");

            // The square is grown by 2. Point 1 lies 1.5 beyond its edge and is kept; point 2 lies
            // 2.5 beyond and is dropped.
            Assert.Equal("1", G.Ids(FDTFunctions.ClipToBufferedGrz(input, G.Nts("POLYGON ((0 0, 10 0, 10 10, 0 10, 0 0))"), 2)));
        }

        [Fact]
        public void GslLiggingIntersectMeetzonesKeepsCoreEntitiesInAZone()
        {
            string dir = G.Folder();
            string zones = G.Shp(dir, "zones", "IDN=1|POLYGON ((-1 -1, 5 -1, 5 1, -1 1, -1 -1))", "IDN=2|POLYGON ((79 39, 81 39, 81 41, 79 41, 79 39))",
                "IDN=3|POLYGON ((59 -1, 71 -1, 71 11, 59 11, 59 -1))");

            // The DXF's LINE (row 0) meets zone 1, and its INSERT (row 2) lies in zone 2. The GBG
            // polyline inside zone 3 and the GVP1 point outside every zone are not kept, and the
            // result lists 2 before 0.
            Assert.Equal("2,0", G.Ids(FDTFunctions.GslLiggingIntersectMeetzones(G.Dxf(dir), zones + ".shp")));
        }
    }
}
