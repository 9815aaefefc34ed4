/*
 * Runs the Configuratie class against a temporary folder. The folder holds a LotGroottes.xml with
 * three quality classes that have tests, a fourth class with an unknown type, and an empty
 * ControleDeellevering.xml. Each test builds a fresh Configuratie through Nieuw, which reads the
 * lot configuration and by default also counts the lots through Teller, reads the ISO table and
 * derives the sample sizes, in that order. While counting, Teller copies every counted geometry
 * into the point, line or polygon sample table, and ConfigBestanden puts the ISO and Baillie files
 * where Configuratie looks for them. The tests check sample sizes, recalculated acceptance
 * numbers, XML and shapefile round trips, and the statistics record stored in MIRO.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JALVATIA.ControleServices;
using JALVATIA.MIRO.Business;
using SharpMap.Data;
using SharpMap.Geometries;
using Xunit;
using Cfg = JALVATIA.ControleServices.Configuratie;

namespace Configuratie.Tests
{
    /// <summary>
    /// The generic-tests type the caller hands to Configuratie: each test adds Parameters["Aantal"]
    /// copies of the geometry Parameters["Wkt"] to the sample and returns that count as lot size.
    /// </summary>
    public static class Teller
    {
        /// <summary>
        /// Builds a selection table named after the class with Aantal rows. Each row gets a
        /// geometry parsed from the same WKT. The table is added to fds before ProcessSelection
        /// copies its rows into the sample tables. For the GSL test in the fixture this means 60
        /// copies of one triangle polygon and a lot size of 60. int.Parse throws if Aantal is not a
        /// whole number.
        /// </summary>
        public static int Tel(JALVATIA.ControleServices.Test test, FeatureDataSet fds, string klasse)
        {
            FeatureDataTable selectie = new FeatureDataTable { TableName = klasse };
            int aantal = int.Parse(test.Parameters["Aantal"]);
            for (int i = 0; i < aantal; i++)
            {
                FeatureDataRow row = selectie.NewRow();
                row.Geometry = Geometry.GeomFromText(test.Parameters["Wkt"]);
                selectie.AddRow(row);
            }
            fds.Tables.Add(selectie);
            // Only the first entity name of the test tags the sample rows; every test in the
            // fixture lists exactly one.
            ProcessSelection(selectie, fds, klasse, test.Entiteiten[0].Name);
            return aantal;
        }

        /// <summary>
        /// Picks the target sample table by the runtime type of each geometry and tags the new row
        /// with the class and entity names. The PolygonSample, LineSample and PointSample tables
        /// must already exist in fds with KwalKlasse and Entiteit columns.
        /// </summary>
        public static void ProcessSelection(FeatureDataTable selectie, FeatureDataSet fds, string klasse, string entiteit)
        {
            foreach (FeatureDataRow f in selectie)
            {
                // Anything that is neither a Polygon nor a LineString falls through to
                // PointSample.
                FeatureDataTable sample = fds.Tables[f.Geometry is Polygon ? "PolygonSample" : f.Geometry is LineString ? "LineSample" : "PointSample"];
                FeatureDataRow row = sample.NewRow();
                row["KwalKlasse"] = klasse;
                row["Entiteit"] = entiteit;
                row.Geometry = f.Geometry;
                sample.AddRow(row);
            }
        }
    }

    /// <summary>
    /// Configuratie reads config\ISOStandard.xml and config\Baillie.xml from Application.StartupPath.
    /// The build copies them into the tests' output folder; under dotnet test the program is the
    /// test host, elsewhere, so they are copied next to it for the tests and removed afterwards.
    /// </summary>
    public class ConfigBestanden : IDisposable
    {
        readonly string doel = Path.Combine(Application.StartupPath, "config");
        /// <summary>
        /// True only when this fixture created the config folder itself, so Dispose removes the
        /// folder only in that case.
        /// </summary>
        readonly bool nieuw;
        /// <summary>
        /// Full target paths of the files this fixture copied. Files that were already there are
        /// left out, so Dispose never deletes them.
        /// </summary>
        readonly string[] kopies;

        public ConfigBestanden()
        {
            string bron = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
            nieuw = !Directory.Exists(doel);
            // The list is built before the folder exists, which works because File.Exists is false
            // for any path inside a missing folder.
            kopies = Directory.GetFiles(bron).Select(f => Path.Combine(doel, Path.GetFileName(f))).Where(f => !File.Exists(f)).ToArray();
            Directory.CreateDirectory(doel);
            foreach (string kopie in kopies)
                File.Copy(Path.Combine(bron, Path.GetFileName(kopie)), kopie);
        }

        public void Dispose()
        {
            foreach (string kopie in kopies)
                File.Delete(kopie);
            if (nieuw)
                Directory.Delete(doel);
        }
    }

    /// <summary>
    /// xUnit makes one ConfigBestanden for the whole class. It makes a new instance of this class,
    /// with its own temp folder, for every test and disposes it afterwards.
    /// </summary>
    public class ConfiguratieTests : IDisposable, IClassFixture<ConfigBestanden>
    {
        /// <summary>
        /// Display names join KwaliteitsType and KwaliteitsToets with a space. Naam joins them
        /// without one, as Job1 checks.
        /// </summary>
        const string GSL = "GSL Ligging", WBI = "WBI Volledigheid", ADK = "ADK Juistheid";
        /// <summary>
        /// A GUID-named folder per instance keeps tests from sharing or overwriting each other's
        /// files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N"));

        public ConfiguratieTests()
        {
            // Invariant culture makes the fixture's decimals parse with a point. Job3 switches to
            // nl-BE to check the comma case.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(folder);
            // Each test names Tel, the counting method of the type passed in Nieuw, and carries
            // its count and WKT as parameters. GSL uses a polygon, WBI a line and ADK a point, so
            // each class fills a different sample table. The last class has an unknown type and no
            // body; Job1 shows it is not loaded.
            File.WriteAllText(Path.Combine(folder, "LotGroottes.xml"), @"<Kwaliteitsklasses>
  <Kwaliteitsklasse KwaliteitsType='GSL' KwaliteitsToets='Ligging' Type='Klasse met aql'>
    <AQL>4.0</AQL><KeuringsNiveau>Normaal</KeuringsNiveau>
    <Entiteiten><Test MethodeNaam='Tel' TestId='1'><Entiteiten><Entiteit Naam='Gbg' /></Entiteiten>
      <Parameters><Parameter Naam='Aantal'>60</Parameter><Parameter Naam='Wkt'>POLYGON((0 0,10 0,10 10,0 0))</Parameter></Parameters></Test></Entiteiten>
  </Kwaliteitsklasse>
  <Kwaliteitsklasse KwaliteitsType='WBI' KwaliteitsToets='Volledigheid' Type='Klasse met goedkeurcriterium 100% controle' TelEnkelInTelzone='false'>
    <GoedkeurCriterium>5</GoedkeurCriterium>
    <Entiteiten><Test MethodeNaam='Tel' TestId='2'><Entiteiten><Entiteit Naam='wbn' /></Entiteiten>
      <Parameters><Parameter Naam='Aantal'>30</Parameter><Parameter Naam='Wkt'>LINESTRING(0 0,5 5)</Parameter></Parameters></Test></Entiteiten>
  </Kwaliteitsklasse>
  <Kwaliteitsklasse KwaliteitsType='ADK' KwaliteitsToets='Juistheid' Type='Klasse met goedkeurcriterium steekproefcontrole' TelEnkelInTerreinControleZone='true'>
    <GoedkeurCriterium>10</GoedkeurCriterium><KeuringsNiveau>Normaal</KeuringsNiveau>
    <Entiteiten><Test MethodeNaam='Tel' TestId='3'><Entiteiten><Entiteit Naam='knw' /></Entiteiten>
      <Parameters><Parameter Naam='Aantal'>200</Parameter><Parameter Naam='Wkt'>POINT(3 4)</Parameter></Parameters></Test></Entiteiten>
  </Kwaliteitsklasse>
  <Kwaliteitsklasse KwaliteitsType='Onbekend' KwaliteitsToets='Ligging' Type='Klasse met aql' />
</Kwaliteitsklasses>");
            // Starts with an empty Controles list, which the write and read tests then overwrite
            // and reread.
            File.WriteAllText(Path.Combine(folder, "ControleDeellevering.xml"), "<ControleDeellevering><Controles /></ControleDeellevering>");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Sample sizes come from the counted lots and the ISO table, so both steps run before
        /// CalculateSampleSizes. With berekend false only the classes are read and every LotSize
        /// stays 0.
        /// </summary>
        Cfg Nieuw(ControleType type = ControleType.GIS, bool berekend = true)
        {
            Cfg c = new Cfg(folder, type, typeof(Teller));
            c.ReadLotConfiguratieFromXml();
            if (berekend)
            {
                c.CalculateLotSizes();
                c.ReadISOStandaardXml();
                c.CalculateSampleSizes();
            }
            return c;
        }

        static Kwaliteitsklasse Klasse(Cfg c, string naam)
        {
            // Single throws when no class, or more than one class, has that display name.
            return c.Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Single(k => k.DisplayName == naam);
        }

        /// <summary>
        /// n and ac start at 99 so the tests can see that the lookup wrote both of them. A miss
        /// must turn them into 0 and -1.
        /// </summary>
        static int Ac(Cfg c, string niveau, int lot, double aql, out int n)
        {
            int ac = 99;
            n = 99;
            c.CalculateSampleSize(niveau, lot, aql, ref n, ref ac);
            return ac;
        }

        [Fact]
        public void Job1_ReadsTheQualityClassesOfLotGroottes()
        {
            Cfg c = Nieuw(berekend: false);
            // Classes keep the order of the file, and the class with the unknown type is not among
            // them.
            Assert.Equal(new[] { GSL, WBI, ADK }, c.Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Select(k => k.DisplayName));
            Kwaliteitsklasse gsl = Klasse(c, GSL), wbi = Klasse(c, WBI), adk = Klasse(c, ADK);
            Assert.Equal("GSLLigging", gsl.Naam);
            Assert.Equal(4.0, gsl.AQL);
            Assert.Equal(KwaliteitsKlasseType.KlasseMetAql, gsl.type);
            Assert.Equal(5, wbi.GoedkeurCriterium);
            // WBI has no KeuringsNiveau element, so it reads as NietVanToepassing.
            // TelEnkelInSanobuf comes out true although the XML never sets it.
            Assert.Equal(KeuringsNiveaus.NietVanToepassing, wbi.KeuringsNiveau);
            Assert.False(wbi.TelEnkelInTelzone);
            Assert.True(wbi.TelEnkelInSanobuf);
            Assert.Equal(KeuringsNiveaus.Normaal, adk.KeuringsNiveau);
            // The entity keeps its case here, Gbg; the written XML in Job6 has it lower-case.
            Assert.Equal("Gbg", ((DataComponent)gsl.DataComponents[0]).Entiteit);
        }

        [Fact]
        public void Job2_CountsTheLotOfEachClassThroughTheGenericTests()
        {
            Cfg c = Nieuw(berekend: false);
            // Counting a single class by display name sets both its lot and its inspection level,
            // and leaves the other classes at 0.
            c.CalculateLotSize(WBI, KeuringsNiveaus.Verstrengd);
            Assert.Equal(30, Klasse(c, WBI).LotSize);
            Assert.Equal(KeuringsNiveaus.Verstrengd, Klasse(c, WBI).KeuringsNiveau);
            Assert.Equal(0, Klasse(c, GSL).LotSize);
            c.CalculateLotSizes();
            Assert.Equal(new[] { 60, 30, 200 }, c.Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Select(k => k.LotSize));
            // Counting leaves the recalculated acceptance number at its starting value of -999999.
            Assert.Equal(-999999, Klasse(c, GSL).AcceptanceNumberRecalculated);
        }

        [Fact]
        public void Job3_SampleSizesFromTheIsoTable()
        {
            Cfg c = Nieuw();
            // lot 60, AQL 4: code letter E, n 13, Ac 1; 100%: 5% of 30 = 1.5 -> 2; sample: n 32 (AQL 4, lot 200), 10% -> 3
            Assert.Equal(new[] { 13, 0, 32 }, c.Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Select(k => k.SampleSize));
            Assert.Equal(new[] { 1, 2, 3 }, c.Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Select(k => k.AcceptanceNumber));
            int n;
            // A direct lookup outside the fixture: lot 1000 at AQL 4 on the normal level.
            Assert.Equal(7, Ac(c, "Normaal", 1000, 4.0, out n));
            Assert.Equal(80, n);
            // the AQL 4.0 of LotGroottes.xml reads the same under a comma culture
            Thread.CurrentThread.CurrentCulture = new CultureInfo("nl-BE");
            // Nieuw makes a new Configuratie, so LotGroottes.xml is parsed again under nl-BE.
            Assert.Equal(new[] { 13, 0, 32 }, Nieuw().Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Select(k => k.SampleSize));
        }

        [Fact]
        public void Job4_MeasuredSampleOfGslLiggingIsTheControlMeasurementInTheMeasuringZones()
        {
            // A minimal DXF with extents 0 to 100 and four points on the layers WRI1, MKV, GVP1
            // and ANDER. Three of them lie inside the 0 to 10 zone square and GVP1 at 50,50 lies
            // outside. GSL is expected to count 2 of them.
            File.WriteAllText(Path.Combine(folder, "meting.dxf"), string.Join("\n", "0", "SECTION", "2", "HEADER",
                "9", "$EXTMIN", "10", "0", "20", "0", "9", "$EXTMAX", "10", "100", "20", "100", "0", "ENDSEC",
                "0", "SECTION", "2", "ENTITIES", "0", "POINT", "8", "WRI1", "10", "5", "20", "5",
                "0", "POINT", "8", "MKV", "10", "6", "20", "4", "0", "POINT", "8", "GVP1", "10", "50", "20", "50",
                "0", "POINT", "8", "ANDER", "10", "5", "20", "6", "0", "ENDSEC", "0", "EOF", ""));
            FeatureDataTable zones = new FeatureDataTable();
            zones.Columns.Add("Naam");
            FeatureDataRow zone = zones.NewRow();
            zone["Naam"] = "zone1";
            zone.Geometry = Geometry.GeomFromText("POLYGON((0 0,10 0,10 10,0 10,0 0))");
            zones.AddRow(zone);
            // The zone is written as meetzones.shp in the temp folder so that the method can open
            // it by path.
            FDTFunctions.WriteFeatureDataTableToShape(folder, "meetzones", zones, NetTopologySuite.IO.ShapeGeometryTypes.Polygon);

            Cfg c = Nieuw(ControleType.TOPO);
            // WBI's measured sample is expected to equal the meetzone value set here, 7, not a
            // count taken from the DXF.
            Klasse(c, WBI).SampleSizeMeetzone = 7;
            // The paths are joined with a backslash, so these calls are tied to Windows
            // separators, just like Application.StartupPath.
            c.CalculateSampleSizeMeasured(folder + "\\meting.dxf", folder + "\\meetzones.shp");
            c.CalculateLotSizeMeasured();
            Assert.Equal(2, Klasse(c, GSL).SampleSizeMeasured);
            Assert.Equal(7, Klasse(c, WBI).SampleSizeMeasured);
            // GSL's measured lot comes out as its full lot of 60.
            Assert.Equal(60, Klasse(c, GSL).LotSizeMeasured);
        }

        [Fact]
        public void Job5_AcceptanceNumbersRecalculatedForTheMeasuredSample()
        {
            Cfg c = Nieuw();
            foreach (Kwaliteitsklasse k in c.Kwaliteitsklassen)
                k.SampleSizeMeetzone = k.SampleSize;
            // ADK's sample size is 32, so a meetzone count of 20 gives the recalculation a
            // different base than the sample.
            Klasse(c, ADK).SampleSizeMeetzone = 20;
            // Initialising gives GSL and WBI their own acceptance numbers but leaves ADK at
            // -999999.
            c.InitializeerHerberekendAanvaardingsgetal();
            Assert.Equal(new[] { 1, 2, -999999 }, c.Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Select(k => k.AcceptanceNumberRecalculated));
            // GSL's meetzone count drops from 13 to 5 before recalculating.
            Klasse(c, GSL).SampleSizeMeetzone = 5;
            c.HerberekenAanvaardingsgetal();
            // Baillie: AQL 4, n 13, Ac 1 measured on 5 gives 1; 10% of 20 gives 2
            Assert.Equal(new[] { 1, 2, 2 }, c.Kwaliteitsklassen.Cast<Kwaliteitsklasse>().Select(k => k.AcceptanceNumberRecalculated));
        }

        [Fact]
        public void Job6_ControleDeelleveringWrittenReadsBack()
        {
            Cfg c = Nieuw(ControleType.TOPO);
            Klasse(c, GSL).SampleSizeMeetzone = 11;
            Klasse(c, GSL).SampleSizeMeasured = 9;
            Klasse(c, GSL).LotSizeMeasured = 58;
            Klasse(c, GSL).AcceptanceNumberRecalculated = 1;
            Klasse(c, WBI).AfwerkingsStatus = AfwerkingsStatus.Afgewerkt;
            // Overwrites ControleDeellevering.xml in the temp folder with the values set above.
            c.WriteToControleDeelleveringXml();
            string xml = File.ReadAllText(Path.Combine(folder, "ControleDeellevering.xml"));
            // The entity is written lower-case, gbg, although LotGroottes.xml has Gbg. The size is
            // the data component's lot of 60.
            Assert.Contains("<DataComponent Entiteit=\"gbg\" Grootte=\"60\" />", xml);
            // A Codering class appears in the written file although LotGroottes.xml has none.
            Assert.Contains("KwaliteitsToets=\"Codering\"", xml);

            // This copy only reads the classes without counting, so every value compared below has
            // to come back from the written XML.
            Cfg terug = Nieuw(ControleType.TOPO, false);
            terug.ReadControleDeelleveringXml();
            foreach (string naam in new[] { GSL, WBI, ADK })
            {
                Kwaliteitsklasse a = Klasse(c, naam), b = Klasse(terug, naam);
                Assert.Equal(new object[] { a.LotSize, a.SampleSize, a.AcceptanceNumber, a.SampleSizeMeetzone, a.SampleSizeMeasured, a.LotSizeMeasured, a.AcceptanceNumberRecalculated, a.AfwerkingsStatus, a.KeuringsNiveau, ((DataComponent)a.DataComponents[0]).LotSize },
                             new object[] { b.LotSize, b.SampleSize, b.AcceptanceNumber, b.SampleSizeMeetzone, b.SampleSizeMeasured, b.LotSizeMeasured, b.AcceptanceNumberRecalculated, b.AfwerkingsStatus, b.KeuringsNiveau, ((DataComponent)b.DataComponents[0]).LotSize });
            }
        }

        [Fact]
        public void Job7_SettersAndReset()
        {
            Cfg c = Nieuw(berekend: false);
            Kwaliteitsklasse k = Klasse(c, GSL);
            // The string overloads turn text into enum values; the ints are the sample size and
            // the acceptance number.
            c.SetValues(GSL, "Afgewerkt", "Verstrengd", 80, 2);
            Assert.Equal(new object[] { AfwerkingsStatus.Afgewerkt, KeuringsNiveaus.Verstrengd, 80, 2 }, new object[] { k.AfwerkingsStatus, k.KeuringsNiveau, k.SampleSize, k.AcceptanceNumber });
            // The three-int overload sets the measured lot, the measured sample and the
            // recalculated acceptance number.
            c.SetValues(GSL, 100, 20, 1);
            Assert.Equal(new[] { 100, 20, 1 }, new[] { k.LotSizeMeasured, k.SampleSizeMeasured, k.AcceptanceNumberRecalculated });
            // This overload changes the level, sample size and acceptance number but leaves the
            // status as it was.
            c.SetValues(GSL, "Normaal", 50, 3);
            Assert.Equal(new object[] { KeuringsNiveaus.Normaal, 50, 3 }, new object[] { k.KeuringsNiveau, k.SampleSize, k.AcceptanceNumber });
            // A single int sets only the recalculated acceptance number.
            c.SetValues(GSL, 4);
            Assert.Equal(4, k.AcceptanceNumberRecalculated);
            // The status text contains a space and still maps to ReedsGoedgekeurd.
            c.SetStatusControle(GSL, "Reeds goedgekeurd");
            Assert.Equal(AfwerkingsStatus.ReedsGoedgekeurd, k.AfwerkingsStatus);
            c.SetKeuringsNiveau(GSL, "Versoepeld");
            Assert.Equal(KeuringsNiveaus.Versoepeld, k.KeuringsNiveau);
            // An unknown class name changes nothing and throws nothing.
            c.SetValues("Geen klasse", 9);
            Assert.Equal(4, k.AcceptanceNumberRecalculated);

            c.CalculateLotSizes();
            // After Reset there is nothing left to write, although the lots were counted just
            // before. Select then finds no PolygonLot shape.
            c.Reset();
            Assert.Equal("", c.WriteToShape());
            Assert.Null(FDTFunctions.Select(folder + "\\PolygonLot", ItemType.Shape, ""));
        }

        [Fact]
        public void Job8_SampleWrittenAsShapefiles()
        {
            Cfg c = Nieuw();
            // WritePolygonLotToShape takes the file name. Its output, Polygonen, is checked below
            // for the same 60 polygons as PolygonLot.
            foreach (string uitvoer in new[] { c.WriteToShape(), c.WriteToShapeUsingEasyGis(), c.WritePolygonLotToShape("Polygonen") })
                Assert.Equal("", uitvoer);
            // Each geometry type lands in its own file, and KwalKlasse holds the class Naam in
            // upper case.
            foreach (var (bestand, aantal, klasse) in new[] { ("PolygonLot", 60, "GSLLIGGING"), ("LineLot", 30, "WBIVOLLEDIGHEID"), ("PointLot", 200, "ADKJUISTHEID"), ("Polygonen", 60, "GSLLIGGING") })
            {
                FeatureDataTable lot = FDTFunctions.Select(folder + "\\" + bestand, ItemType.Shape, "");
                Assert.Equal(aantal, lot.Count);
                Assert.Equal(klasse, lot[0]["KwalKlasse"]);
            }
        }

        [Fact]
        public void Job9_StatisticsSavedToMiroAndReadBackThroughLists()
        {
            // Builds the MIRO chain: delivery, data, control, GSL Ligging quality class and the
            // link between them. Each Put comes before the next record reads its Id.
            Levering levering = new Levering { Description = "Deellevering" };
            levering.Put();
            Data data = new Data { fk_Levering = levering.Id };
            data.Put();
            JALVATIA.MIRO.Business.Controle controle = new JALVATIA.MIRO.Business.Controle { fk_Data = data.Id, fk_ControleType = (int)ControleTypes.Geocode };
            controle.Put();
            JALVATIA.MIRO.Business.KwaliteitsKlasse klasse = new JALVATIA.MIRO.Business.KwaliteitsKlasse { fk_KwaliteitsType = (int)KwaliteitsTypes.GSL, fk_KwaliteitsToets = (int)KwaliteitsToetsen.Ligging };
            klasse.Put();
            ControleKwaliteitsKlasse ckk = new ControleKwaliteitsKlasse { fk_Controle = controle.Id, fk_KwaliteitsKlasse = klasse.Id };
            ckk.Put();

            Cfg c = Nieuw();
            c.WriteToControleDeelleveringXml();
            // Saves twice for the same control and operator 42, with the GSL sample changed to 20
            // in between. A single statistics record must remain, holding the second values.
            c.SaveSampleSizeToMIRO(controle.Id, 42);
            Klasse(c, GSL).SampleSize = 20;
            c.WriteToControleDeelleveringXml();
            c.SaveSampleSizeToMIRO(controle.Id, 42);

            ControleStatistiek stat = Lists.ListControleStatistiekByControleKwaliteitsKlasse(Lists.ListControleKwaliteitsKlasseByControle(controle.Id).Single().Id).Single();
            Assert.Equal(42, stat.fk_Contact_Operator);
            // The body starts with the data components and then the AQL, written as 4 rather than
            // 4.0.
            Assert.StartsWith("<DataComponenten><DataComponent Entiteit=\"gbg\" Grootte=\"60\" /></DataComponenten><AQL>4</AQL>", stat.Body);
            Assert.Contains("<LotGrootte>60</LotGrootte><SteekproefGrootte>20</SteekproefGrootte><AanvaardingsGetal>1</AanvaardingsGetal>", stat.Body);
        }

        /// <summary>
        /// The lots sit on the edges of the ISO lot ranges, and some AQL columns carry arrows
        /// pointing to another code letter's plan.
        /// </summary>
        [Theory]
        [InlineData(2, 4.0, 3, 0)]          // A, arrow down to B
        [InlineData(8, 6.5, 2, 0)]          // A
        [InlineData(9, 6.5, 2, 0)]          // B, arrow up to A
        [InlineData(150, 1.0, 13, 0)]       // F, arrow up to E
        [InlineData(151, 1.0, 50, 1)]       // G, arrow down to H
        [InlineData(3200, 2.5, 125, 7)]     // K
        [InlineData(3201, 0.65, 200, 3)]    // L
        [InlineData(600000, 6.5, 200, 21)]  // Q, arrow up to L
        public void IsoLookupByLotRangeAndAql(int lot, double aql, int n, int ac)
        {
            int sample;
            // Also reads the ISO table into the fresh Configuratie inside the expression, without
            // counting any lots.
            Assert.Equal(ac, Ac(Nieuw(berekend: false).Also(x => x.ReadISOStandaardXml()), "Normaal", lot, aql, out sample));
            Assert.Equal(n, sample);
        }

        [Theory]
        [InlineData("Normaal", 1, 4.0)]       // no lot range
        [InlineData("Normaal", 100, 3.0)]     // no such AQL
        [InlineData("Verstrengd", 100, 4.0)]  // no such inspection level in the file
        public void NothingMatchingGivesSampleSize0AndAcceptanceNumberMinus1(string niveau, int lot, double aql)
        {
            int n;
            Assert.Equal(-1, Ac(Nieuw(berekend: false).Also(x => x.ReadISOStandaardXml()), niveau, lot, aql, out n));
            Assert.Equal(0, n);
            Assert.Equal(-1, Ac(Nieuw(berekend: false), "Normaal", 100, 4.0, out n));  // ISO file not read
            Assert.Equal(0, n);
        }

        [Theory]
        [InlineData(ControleType.GIS, 8, 1, 1)]      // AQL class: Baillie on the measuring-zone count
        [InlineData(ControleType.GIS, 2, 0, 0)]
        [InlineData(ControleType.GIS, 14, -1, 1)]    // more than the sample: no Baillie row
        [InlineData(ControleType.TOPO, 0, 1, 0)]     // TOPO: on the measured count, 5 (10% of 5 rounds to 0)
        public void RecalculationPerClassType(ControleType type, int meetzone, int gsl, int adk)
        {
            // Every class gets the same meetzone count and a measured count of 5. Which count a
            // class uses depends on the control type.
            Cfg c = Nieuw(type);
            foreach (Kwaliteitsklasse k in c.Kwaliteitsklassen)
            {
                k.SampleSizeMeetzone = meetzone;
                k.SampleSizeMeasured = 5;
            }
            // The same Configuratie shows both outcomes of the status check: ADK is skipped while
            // approved and recalculated once it is set back.
            Klasse(c, ADK).AfwerkingsStatus = AfwerkingsStatus.ReedsGoedgekeurd;
            c.HerberekenAanvaardingsgetal();
            Assert.Equal(gsl, Klasse(c, GSL).AcceptanceNumberRecalculated);              // AQL 4, n 13, Ac 1
            Assert.Equal(2, Klasse(c, WBI).AcceptanceNumberRecalculated);                // 100%: its own number
            Assert.Equal(-999999, Klasse(c, ADK).AcceptanceNumberRecalculated);          // already approved: left alone
            Klasse(c, ADK).AfwerkingsStatus = AfwerkingsStatus.NietAfgewerkt;
            c.HerberekenAanvaardingsgetal();
            Assert.Equal(adk, Klasse(c, ADK).AcceptanceNumberRecalculated);              // 10% of the count
        }
    }

    static class Extensions
    {
        /// <summary>
        /// Runs the action on the value and returns that same value, so a setup call fits inside an
        /// expression.
        /// </summary>
        public static T Also<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }
}
