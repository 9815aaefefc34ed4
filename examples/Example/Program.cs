// The library's example: a caller (the business application) runs the quality control of one delivery
// and writes its report. Usage: Example.exe <workdir>. Needs the database of the README (PostgreSQL).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using ControleServices;
using JALVATIA.ControleServices;
using JALVATIA.MIRO.Business;
using SharpMap.Data;
using SharpMap.Geometries;
using Controle = JALVATIA.ControleServices.Controle;
using KwaliteitsKlasse = JALVATIA.MIRO.Business.KwaliteitsKlasse;
using Test = JALVATIA.ControleServices.Test;

namespace Example
{
    /// <summary>The caller's generic tests: Configuratie runs the method a test names in LotGroottes.xml.</summary>
    public static class Telling
    {
        /// <summary>Reads the entity's features (one WKT a line, file in Parameters["Bestand"]); the count is the lot.</summary>
        public static int TelFeatures(Test test, FeatureDataSet fds, string klasse)
        {
            // fds must not already hold a table with this name, because DataSet table names must
            // be unique.
            FeatureDataTable selectie = new FeatureDataTable { TableName = klasse };
            // Blank lines are skipped; each other line of the file named by the Bestand parameter
            // must be one WKT geometry.
            foreach (string wkt in File.ReadAllLines(test.Parameters["Bestand"]).Where(l => l.Length > 0))
            {
                FeatureDataRow row = selectie.NewRow();
                row.Geometry = Geometry.GeomFromText(wkt);
                selectie.AddRow(row);
            }
            fds.Tables.Add(selectie);
            // Uses the first entity of the test, so the test must list at least one.
            ProcessSelection(selectie, fds, klasse, test.Entiteiten[0].Name);
            // The row count is the lot; for the example's gbg.wkt that is 200.
            return selectie.Rows.Count;
        }

        /// <summary>Puts the selected features in the sample table of their geometry kind.</summary>
        public static void ProcessSelection(FeatureDataTable selectie, FeatureDataSet fds, string klasse, string entiteit)
        {
            foreach (FeatureDataRow f in selectie)
            {
                // Polygons go to PolygonSample and line strings to LineSample; every other
                // geometry goes to PointSample. fds must already hold all three tables with
                // KwalKlasse and Entiteit columns.
                FeatureDataTable sample = fds.Tables[f.Geometry is Polygon ? "PolygonSample" : f.Geometry is LineString ? "LineSample" : "PointSample"];
                FeatureDataRow row = sample.NewRow();
                row["KwalKlasse"] = klasse;
                row["Entiteit"] = entiteit;
                row.Geometry = f.Geometry;
                sample.AddRow(row);
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument is needed; otherwise the usage is printed and the exit code is
            // 1.
            if (args.Length != 1) { Console.Error.WriteLine("Usage: Example.exe <workdir>"); return 1; }
            // A full path keeps the Bestand path written into LotGroottes.xml absolute, whatever
            // the current directory is later.
            string work = Path.GetFullPath(args[0]), folder = Path.Combine(work, "levering");
            // The report templates are looked up under config/rapport next to the executable.
            string exe = AppDomain.CurrentDomain.BaseDirectory;
            // Creates both folders when missing. The next statement writes 200 rectangles 10 wide,
            // 8 high and 20 apart; i = 3 gives POLYGON((60 0,70 0,70 8,60 8,60 0)).
            Directory.CreateDirectory(folder);

            // 1. The delivery folder: its data (200 buildings), a picture of an error, the quality class, an empty control file.
            File.WriteAllLines(Path.Combine(folder, "gbg.wkt"), Enumerable.Range(0, 200).Select(i =>
                string.Format("POLYGON(({0} 0,{1} 0,{1} 8,{0} 8,{0} 0))", 20 * i, 20 * i + 10)));
            // A 240 by 120 white JPEG with a red rectangle, attached later to the error as its
            // illustration.
            string picture = Path.Combine(folder, "fout1.jpg");
            using (Bitmap bmp = new Bitmap(240, 120))
            {
                using (Graphics g = Graphics.FromImage(bmp)) { g.Clear(Color.White); g.DrawRectangle(Pens.Red, 60, 30, 120, 60); }
                bmp.Save(picture, ImageFormat.Jpeg);
            }
            // One quality class, GSL Ligging, with AQL 4.0 and level Normaal. Its test 1 names the
            // method TelFeatures, which must be a public static method of Telling, the type given
            // to Configuratie.
            File.WriteAllText(Path.Combine(folder, "LotGroottes.xml"), "<Kwaliteitsklasses>" +
                "<Kwaliteitsklasse KwaliteitsType='GSL' KwaliteitsToets='Ligging' Type='Klasse met aql'><AQL>4.0</AQL><KeuringsNiveau>Normaal</KeuringsNiveau>" +
                "<Entiteiten><Test MethodeNaam='TelFeatures' TestId='1'><Entiteiten><Entiteit Naam='Gbg' /></Entiteiten>" +
                "<Parameters><Parameter Naam='Bestand'>" + Path.Combine(folder, "gbg.wkt") + "</Parameter></Parameters></Test></Entiteiten>" +
                "</Kwaliteitsklasse></Kwaliteitsklasses>");
            string controleFile = Path.Combine(folder, "ControleDeellevering.xml");
            // The control file starts with no controls; WriteToControleDeelleveringXml and
            // AddOrUpdateFout fill it.
            File.WriteAllText(controleFile, "<ControleDeellevering><Controles /></ControleDeellevering>");

            // 2. Lot and sample sizes, written to the control file.
            Configuratie configuratie = new Configuratie(folder, ControleType.GIS, typeof(Telling));
            // The lot sizes come from the test methods, here TelFeatures counting 200 polygons.
            // The sample sizes are computed after the ISO standard is read, and everything is then
            // written to the control file.
            configuratie.ReadLotConfiguratieFromXml();
            configuratie.CalculateLotSizes();
            configuratie.ReadISOStandaardXml();
            configuratie.CalculateSampleSizes();
            configuratie.InitializeerHerberekendAanvaardingsgetal();
            configuratie.WriteToControleDeelleveringXml();
            foreach (Kwaliteitsklasse k in configuratie.Kwaliteitsklassen)
                Console.WriteLine("{0}: lot {1}, sample {2}, acceptance number {3}", k.DisplayName, k.LotSize, k.SampleSize, k.AcceptanceNumber);
            Console.WriteLine("Control file: " + controleFile);

            // 3. The delivery in the database, with its control of the quality class GSL Ligging.
            Levering levering = new Levering { Description = "Deellevering 7 - Gent", fk_LeveringResultaat = (int)LeveringResultaat.Afgekeurd, fk_LeveringValidatieStatus = 1 };
            // Put inserts because Id is 0 and sets Id. Parents are stored first, since each
            // child's fk_ needs its parent's new Id.
            levering.Put();
            Data data = new Data { fk_Levering = levering.Id };
            data.Put();
            JALVATIA.MIRO.Business.Controle controle = new JALVATIA.MIRO.Business.Controle { fk_Data = data.Id, fk_ControleType = (int)ControleTypes.Geocode, fk_ControleResultaat = (int)ControleResultaat.Afgekeurd, fk_ControleValidatieStatus = 1 };
            controle.Put();
            KwaliteitsKlasse klasse = new KwaliteitsKlasse { fk_KwaliteitsType = (int)KwaliteitsTypes.GSL, fk_KwaliteitsToets = (int)KwaliteitsToetsen.Ligging };
            // The two lookup ids come from the enums, so the lookup tables must hold rows with
            // those ids.
            klasse.Put();
            // This link row is not kept in a variable; the control reaches it through
            // ListControleKwaliteitsKlasseByControle.
            new ControleKwaliteitsKlasse { fk_Controle = controle.Id, fk_KwaliteitsKlasse = klasse.Id, fk_ControleKeuringsniveau = (int)KeuringsNiveaus.Normaal, fk_ControleResultaat = (int)ControleResultaat.Afgekeurd }.Put();
            GTest gtest = new GTest { IsAutomatisch = true };
            gtest.Put();
            JALVATIA.MIRO.Business.Test miroTest = new JALVATIA.MIRO.Business.Test { fk_KwaliteitsKlasse = klasse.Id, fk_GTest = gtest.Id, Bestek = "GSL1" };
            miroTest.Put();
            configuratie.SaveSampleSizeToMIRO(controle.Id, 1);

            // 4. An error found by the test, recorded with Fouten in the control file and stored as a result.
            Resultaat resultaat = new Resultaat { fk_Test = miroTest.Id, fk_ResultaatControleStatus = (int)ResultaatControleStatus.Fout, Commentaar = "Gebouw ligt 3 m naast de meting" };
            // Stored first so that resultaat.Id exists; it becomes the error's id in the control
            // file.
            resultaat.Put();
            // TestID 1 matches TestId='1' in LotGroottes.xml.
            Test test = new Test { TestID = 1, TestType = TestTypes.TestOpExemplaar, Omschrijving = "Gebouw ligt buiten de toegelaten marge" };
            Fout fout = Fouten.NewAutomatischeFout(test, resultaat.Commentaar, "Gbg", "17", "GBG1", resultaat.Id, 1);
            fout.Illustratie = picture;
            // Writes the error into the control file, under a control for GSL Ligging.
            Fouten.AddOrUpdateFout(controleFile, fout, new Controle { KwaliteitsType = KwaliteitsTypes.GSL, KwaliteitsToets = KwaliteitsToetsen.Ligging, Fouten = new Collection<Fout> { fout } });
            XmlDocument file = new XmlDocument();
            file.Load(controleFile);
            // The XPath matches the Fout whose FoutID equals the result's Id; if none matches,
            // SelectSingleNode returns null and OuterXml throws. The second Put updates the row,
            // because Id is no longer 0.
            resultaat.Body = file.SelectSingleNode("//Fout[FoutID=" + resultaat.Id + "]").OuterXml;
            resultaat.Put();
            Console.WriteLine("Error {0} recorded: {1}", resultaat.Id, fout.OmschrijvingTest);

            // 5. The delivery's report, from the database, written as PDF, RTF and DOCX.
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            QualityReport report = Report.CreateReport(levering, null, new List<Resultaat> { resultaat }, false, 1, ref worker);
            report.Bemerkingen = "Herlevering gevraagd voor de gebouwen buiten de marge.";
            // Fonts and sizes for the PDF writer; the sizes are given as strings.
            Dictionary<string, string> rapportConfiguration = new Dictionary<string, string>
            {
                { "font", "Arial" }, { "fontBold", "Arial Bold" }, { "fontSizeTitle", "18" }, { "fontSizeSubTitle1", "14" },
                { "fontSizeSubTitle2", "11" }, { "fontSizeLine", "10" }, { "lineSpacing", "4" }, { "fontSizeReport", "7" }
            };
            string rapport = Path.Combine(work, "Kwaliteitsrapport");
            // Each writer creates its file in its constructor, so the objects are not kept.
            new pdfKwaliteitsRapport(report, rapport + ".pdf", rapportConfiguration, Path.Combine(exe, "config", "rapport", "template.pdf"));
            new RapportWord(report, rapport + ".rtf");
            // This writer gets the template folder with a trailing separator.
            new RapportWord2(report, rapport + ".docx", Path.Combine(exe, "config", "rapport") + Path.DirectorySeparatorChar);
            // FileInfo.Length throws if a writer did not create its file.
            foreach (string ext in new[] { ".pdf", ".rtf", ".docx" })
                Console.WriteLine("Report written: {0} ({1} bytes)", rapport + ext, new FileInfo(rapport + ext).Length);
            // Exit code 0 means all three reports were written.
            return 0;
        }
    }
}
