/*
 * Builds one delivery in the database as a shared fixture for the writer tests, hands out reports
 * of it, and reads the written PDF and DOCX files back as text. The constructor writes a JPEG into
 * a new temp folder. It then puts the delivery, its data row, a Geocode control, one automatic
 * GTest, and quality classes with statistics and errors. The result ids go into two lists, one for
 * the normal report and one for the 100% report. Normal and Full load those results as new objects
 * on each call, so each test gets a report of its own; Dispose deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ControleServices;
using DocumentFormat.OpenXml.Packaging;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using JALVATIA.ControleServices;
using JALVATIA.MIRO.Business;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Controle = JALVATIA.MIRO.Business.Controle;
using KwaliteitsKlasse = JALVATIA.MIRO.Business.KwaliteitsKlasse;
using Test = JALVATIA.MIRO.Business.Test;

namespace Writers.Tests
{
    /// <summary>
    /// A delivery in the database (the one .ci/run starts), as the business application leaves it after
    /// a control: statistics of two quality classes, errors of the intake, not-admitted, GSL Ligging and
    /// 100% controls, one with a picture. Reports come from Report.CreateReport(90), as a caller makes them.
    /// </summary>
    public sealed class Delivery : IDisposable
    {
        public const string Title = "Deellevering W";
        /// <summary>
        /// A new GUID per instance keeps repeated or parallel runs out of each other's folders.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "writers" + Guid.NewGuid().ToString("N"));
        public readonly string Picture;
        readonly Levering levering;
        readonly GTest gtest = new GTest { IsAutomatisch = true };
        readonly Controle controle;
        /// <summary>
        /// Result ids of the normal report and of the 100% report; only the ids are kept, and the
        /// rows are loaded again for each report.
        /// </summary>
        readonly List<int> normal = new List<int>(), full = new List<int>();

        public static string Config => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "rapport");

        /// <summary>
        /// Each access builds a new dictionary, with the sizes given as strings.
        /// </summary>
        public static Dictionary<string, string> PdfSettings => new Dictionary<string, string>
        {
            { "font", "Arial" }, { "fontBold", "Arial Bold" }, { "fontSizeTitle", "18" }, { "fontSizeSubTitle1", "14" },
            { "fontSizeSubTitle2", "11" }, { "fontSizeLine", "10" }, { "lineSpacing", "4" }, { "fontSizeReport", "7" }
        };

        public Delivery()
        {
            Directory.CreateDirectory(Folder);
            Picture = Path.Combine(Folder, "fout.jpg");
            // A 200 by 100 white image with a red ellipse serves as the error picture; the bitmap
            // and graphics are disposed after saving.
            using (Bitmap bmp = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(bmp)) { g.Clear(Color.White); g.DrawEllipse(Pens.Red, 50, 20, 100, 60); }
                bmp.Save(Picture, ImageFormat.Jpeg);
            }
            // The delivery's result is Afgekeurd, which the final reports show as the verdict.
            levering = Put(new Levering { Description = Title, fk_LeveringResultaat = (int)LeveringResultaat.Afgekeurd, fk_LeveringValidatieStatus = 1 });
            Data data = Put(new Data { fk_Levering = levering.Id });
            controle = Put(new Controle { fk_Data = data.Id, fk_ControleType = (int)ControleTypes.Geocode, fk_ControleResultaat = 3, fk_ControleValidatieStatus = 1 });
            Put(gtest);

            int intake = Klasse(KwaliteitsTypes.Ontvangstnazicht, KwaliteitsToetsen.Volledigheid, null, null);
            int ntf = Klasse(KwaliteitsTypes.NietToegelatenFout, KwaliteitsToetsen.Juistheid, null, null);
            int gsl = Klasse(KwaliteitsTypes.GSL, KwaliteitsToetsen.Ligging, null, Stats(200, 32, 3, 2));
            Klasse(KwaliteitsTypes.WBI, KwaliteitsToetsen.Volledigheid, null, Stats(40, 0, -1, -999999));
            // Intake remark, not-admitted error, GSL error with the picture and GSL remark: one
            // row for each of the four tables the writers show.
            normal.Add(Fout(intake, ResultaatControleStatus.Commentaar, "Bestand wbn.dbf ontbreekt", "Wbn", "", null));
            normal.Add(Fout(ntf, ResultaatControleStatus.Fout, "Overlappende gebouwen", "Gbg", "5", null));
            normal.Add(Fout(gsl, ResultaatControleStatus.Fout, "Gebouw buiten de marge", "Gbg", "17", Picture));
            normal.Add(Fout(gsl, ResultaatControleStatus.Commentaar, "Meting twijfelachtig", "Gbg", "18", null));

            // A class with Bestek AF1 is linked only through its test, with no
            // ControleKwaliteitsKlasse, and its errors go to the 100% list.
            int af1 = Klasse(KwaliteitsTypes.GRB, KwaliteitsToetsen.IntegratieControle, "AF1", null);
            full.Add(Fout(af1, ResultaatControleStatus.Fout, "Zone niet gesloten", "Zone", "90", null));
            full.Add(Fout(af1, ResultaatControleStatus.Commentaar, "Zone nagekeken", "Zone", "91", null));
        }

        /// <summary>One row of each, like the business application writes them.</summary>
        static T Put<T>(T row) where T : BusinessObject
        {
            row.Put();
            return row;
        }

        /// <summary>
        /// Builds the statistics body with AQL fixed at 4 and criterion fixed at -999999.
        /// </summary>
        static string Stats(int lot, int gecontroleerd, int aanvaardingsgetal, int herberekend) =>
            "<LotGrootte>" + lot + "</LotGrootte><AantalGecontroleerdeItems>" + gecontroleerd + "</AantalGecontroleerdeItems><AanvaardingsGetal>" + aanvaardingsgetal +
            "</AanvaardingsGetal><HerberekendAanvaardingsGetal>" + herberekend + "</HerberekendAanvaardingsGetal><AQL>4</AQL><GoedkeurCriterium>-999999</GoedkeurCriterium>";

        /// <summary>A quality class of the control (with its statistics) and its test; returns the test's id.</summary>
        int Klasse(KwaliteitsTypes type, KwaliteitsToetsen toets, string bestek, string stats)
        {
            KwaliteitsKlasse klasse = Put(new KwaliteitsKlasse { fk_KwaliteitsType = (int)type, fk_KwaliteitsToets = (int)toets });
            // The 100% controls (a Bestek) are found through their tests; the other classes belong to the control.
            if (bestek == null)
            {
                ControleKwaliteitsKlasse ckk = Put(new ControleKwaliteitsKlasse { fk_Controle = controle.Id, fk_KwaliteitsKlasse = klasse.Id, fk_ControleKeuringsniveau = 2, fk_ControleResultaat = 3 });
                if (stats != null)
                    Put(new ControleStatistiek { fk_ControleKwaliteitsKlasse = ckk.Id, fk_Contact_Operator = 1, Body = stats });
            }
            return Put(new Test { fk_KwaliteitsKlasse = klasse.Id, fk_GTest = gtest.Id, Bestek = bestek }).Id;
        }

        /// <summary>
        /// Puts a result whose body holds the description, entity, IDN and picture path. The remark
        /// is "toelichting" plus the lowered description, for example "toelichting gebouw buiten de
        /// marge".
        /// </summary>
        int Fout(int test, ResultaatControleStatus status, string omschrijving, string entiteit, string idn, string illustratie) =>
            Put(new Resultaat
            {
                fk_Test = test, fk_ResultaatControleStatus = (int)status, Commentaar = "toelichting " + omschrijving.ToLower(),
                Body = "<Fout><OmschrijvingTest>" + omschrijving + "</OmschrijvingTest><Entiteit>" + entiteit + "</Entiteit><IDN>" + idn +
                    "</IDN><TPC>T1</TPC><Illustratie>" + illustratie + "</Illustratie></Fout>"
            }).Id;

        /// <summary>
        /// Each id is read into a new Resultaat, so a builder that removes handled errors from its
        /// list never changes the id lists.
        /// </summary>
        static List<Resultaat> Load(IEnumerable<int> ids) => ids.Select(id => { Resultaat r = new Resultaat(); r.Get(id); return r; }).ToList();

        public QualityReport Normal(bool draft, int extraFouten = 0)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            List<Resultaat> fouten = Load(normal);
            // Extra errors reuse the test of fouten[2], the GSL Ligging error, with descriptions
            // "Rij 000", "Rij 001" and so on and IDNs from 100. They are not added to normal.
            for (int i = 0; i < extraFouten; i++)
                fouten.Add(Load(new[] { Fout(fouten[2].fk_Test, ResultaatControleStatus.Fout, "Rij " + i.ToString("D3"), "Gbg", (100 + i).ToString(), null) })[0]);
            // Passes no single control and operator 1; the remarks are set afterwards, before any
            // writer runs.
            QualityReport report = Report.CreateReport(levering, null, fouten, draft, 1, ref worker);
            report.Bemerkingen = "Herlevering gevraagd.";
            return report;
        }

        public QualityReport Full()
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            QualityReport report = Report.CreateReport90(levering, null, Load(full), false, 1, ref worker);
            report.Bemerkingen = "Zones opnieuw samenvoegen.";
            return report;
        }

        public string File(string name) => Path.Combine(Folder, name);

        public void Dispose() => Directory.Delete(Folder, true);

        /// <summary>The text of each page of a PDF, one line per text run, decoded through the fonts' ToUnicode maps.</summary>
        public static List<string> PdfPages(string path)
        {
            List<string> pages = new List<string>();
            using (PdfDocument doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                foreach (PdfPage page in doc.Pages)
                {
                    // Per page, a map from each font's resource name to its glyph codes and
                    // characters, read from the font's ToUnicode CMap.
                    Dictionary<string, Dictionary<int, char>> maps = new Dictionary<string, Dictionary<int, char>>();
                    PdfDictionary fonts = page.Resources.Elements.GetDictionary("/Font");
                    foreach (string name in fonts?.Elements.Keys ?? Enumerable.Empty<string>())
                    {
                        Dictionary<int, char> map = maps[name] = new Dictionary<int, char>();
                        string cmap = Encoding.ASCII.GetString(fonts.Elements.GetDictionary(name).Elements.GetDictionary("/ToUnicode").Stream.UnfilteredValue);
                        // Three hex groups are a range line and two a single-code line, and the
                        // three-group form is tried first. For example, <0003> <0005> <0041> maps
                        // 3, 4 and 5 to 'A', 'B' and 'C'.
                        foreach (Match m in Regex.Matches(cmap, @"<(\w+)>\s*<(\w+)>\s*<(\w+)>|<(\w+)>\s*<(\w+)>"))
                            if (m.Groups[1].Success)
                                for (int g = Hex(m.Groups[1]); g <= Hex(m.Groups[2]); g++) map[g] = (char)(Hex(m.Groups[3]) + g - Hex(m.Groups[1]));
                            else
                                map[Hex(m.Groups[4])] = (char)Hex(m.Groups[5]);
                    }
                    StringBuilder text = new StringBuilder();
                    string font = null;
                    // Walks the content stream in order: Tf sets the current font name, and each
                    // Tj or TJ appends its decoded text and a line break.
                    void Walk(CObject o)
                    {
                        if (o is CSequence sequence)
                            foreach (CObject c in sequence) Walk(c);
                        else if (o is COperator op && op.OpCode.OpCodeName == OpCodeName.Tf)
                            font = ((CName)op.Operands[0]).Name;
                        else if (o is COperator show && (show.OpCode.OpCodeName == OpCodeName.Tj || show.OpCode.OpCodeName == OpCodeName.TJ))
                        {
                            // Strings are read as two bytes per glyph, high byte first, and looked
                            // up in the current font's map; an odd trailing byte is skipped.
                            foreach (CString s in show.Operands.OfType<CString>().Concat(show.Operands.OfType<CArray>().SelectMany(a => a.OfType<CString>())))
                                for (int i = 0; i + 1 < s.Value.Length; i += 2)
                                    text.Append(maps[font][s.Value[i] * 256 + s.Value[i + 1]]);
                            text.Append('\n');
                        }
                    }
                    Walk(ContentReader.ReadContent(page));
                    pages.Add(text.ToString());
                }
            return pages;
        }

        /// <summary>
        /// Parses a hex group; for example, "0041" gives 65.
        /// </summary>
        static int Hex(Group g) => Convert.ToInt32(g.Value, 16);

        /// <summary>The paragraphs of a DOCX body, as "style|text" (tables' cells included).</summary>
        public static List<string> DocxParagraphs(string path)
        {
            // Only the body is walked, so headers and footers are left out; a paragraph without a
            // style gets an empty style part.
            using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
                return doc.MainDocumentPart.Document.Body.Descendants<Paragraph>()
                    .Select(p => (p.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? "") + "|" + string.Concat(p.Descendants<Text>().Select(t => t.Text))).ToList();
        }

        /// <summary>Where each text first stands in the whole, in the order given (-1 when missing).</summary>
        public static int[] Positions(string whole, params string[] texts) => texts.Select(t => whole.IndexOf(t, StringComparison.Ordinal)).ToArray();
    }
}
