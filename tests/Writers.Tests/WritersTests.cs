/*
 * Runs each report writer (PDF on a template, RTF and DOCX) on reports of the shared Delivery and
 * reads the files back to check content, order, page layout and draft differences. One last test
 * drives PDFTable directly on an ABCpdf document. The helpers write into the delivery's temp
 * folder under a name per test, and each writer produces its file in its constructor.
 * Delivery.PdfPages and DocxParagraphs turn the files into text for the checks.
 */
using System.IO;
using System.Linq;
using ControleServices;
using DocumentFormat.OpenXml.Packaging;
using MiroServices.Rapport;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using WebSupergoo.ABCpdf5;
using Xunit;

namespace Writers.Tests
{
    /// <summary>
    /// xUnit creates one Delivery for all tests of this class and disposes it after the last one,
    /// so the database rows are put once.
    /// </summary>
    public class WritersTests : IClassFixture<Delivery>
    {
        readonly Delivery delivery;

        public WritersTests(Delivery delivery)
        {
            this.delivery = delivery;
        }

        string Pdf(QualityReport report, string name)
        {
            string path = delivery.File(name + ".pdf");
            new pdfKwaliteitsRapport(report, path, Delivery.PdfSettings, Path.Combine(Delivery.Config, "template.pdf"));
            return path;
        }

        string Rtf(QualityReport report, string name)
        {
            string path = delivery.File(name + ".rtf");
            new RapportWord(report, path);
            // The RTF is returned as text, since the checks search the raw markup.
            return File.ReadAllText(path);
        }

        string Docx(QualityReport report, string name)
        {
            string path = delivery.File(name + ".docx");
            // The config folder is passed with a trailing separator.
            new RapportWord2(report, path, Delivery.Config + Path.DirectorySeparatorChar);
            return path;
        }

        /// <summary>What every writer shows of the final report: title, tables of sections 1 to 3, statistics, remarks, verdict.</summary>
        static readonly string[] Shown =
        {
            Delivery.Title, "Bestand wbn.dbf ontbreekt", "Overlappende gebouwen", "Totaal aantal gecontroleerde items: 32", "Aantal foutieve items: 1",
            "Aanvaardingsgetal: 2", "Gebouw buiten de marge", "toelichting gebouw buiten de marge", "Meting twijfelachtig", "(geen controle)", "Herlevering gevraagd.", "Afgekeurd"
        };

        [Fact]
        public void PdfHoldsTheReportOnTemplatePagesWithFooters()
        {
            QualityReport report = delivery.Normal(false);
            string path = Pdf(report, "normal");

            var pages = Delivery.PdfPages(path);
            string all = string.Join("", pages);
            Assert.All(Shown, t => Assert.Contains(t, all));
            // Section numbers follow the order of the quality types: GSL is 3.1 and WBI is 3.2.
            Assert.All(new[] { "Kwaliteitsrapport\n", "1 Ontvangstnazicht", "3.1 GSL", "3.1.1 Ligging", "3.2 WBI", "3.2.1 Volledigheid", "Illustratie voor #" + report.Illustraties.Keys.Single() },
                t => Assert.Contains(t, all));
            // Every page ends with "Pagina i van n", where n is the final page count.
            for (int i = 0; i < pages.Count; i++)
                Assert.EndsWith("Pagina " + (i + 1) + " van " + pages.Count + "\n", pages[i]);
            using (PdfDocument doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
            {
                // Every page measures 612 by 792 points, and exactly one XObject appears over all
                // pages.
                Assert.All(doc.Pages.Cast<PdfPage>(), p => Assert.Equal((612.0, 792.0), (p.Width.Point, p.Height.Point)));
                Assert.Equal(1, doc.Pages.Cast<PdfPage>().Sum(p => p.Resources.Elements.GetDictionary("/XObject")?.Elements.Count ?? 0));
            }
        }

        [Fact]
        public void RtfHoldsTheReportWithTablesAndPicture()
        {
            QualityReport report = delivery.Normal(false);
            string rtf = Rtf(report, "normal");

            Assert.StartsWith(@"{\rtf1", rtf);
            Assert.All(Shown, t => Assert.Contains(t, rtf));
            Assert.All(new[] { "3.1 GSL", "3.1.1 Ligging", "3.2.1 Volledigheid", "Illustratie voor #" + report.Illustraties.Keys.Single(), @"\jpegblip" }, t => Assert.Contains(t, rtf));
            // Intake, not-admitted errors, GSL errors and GSL remarks: four tables of a header and one row.
            Assert.Equal(8, rtf.Split(new[] { @"\row" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void DocxHoldsTheReportWithHeadingsFootersAndImages()
        {
            QualityReport report = delivery.Normal(false);
            string path = Docx(report, "normal");

            var paragraphs = Delivery.DocxParagraphs(path);
            string all = string.Join("\n", paragraphs);
            Assert.All(Shown, t => Assert.Contains(t, all));
            Assert.Contains("documenttype|Rapport " + Delivery.Title, paragraphs);
            Assert.Equal(new[] { "Ontvangstnazicht", "Niet toegelaten fouten", "Kwaliteitstypes", "GSL", "Ligging", "WBI", "Volledigheid", "Bemerkingen", "Beoordeling" },
                paragraphs.Where(p => p.StartsWith("Kop")).Select(p => p.Split('|')[1]));
            using (WordprocessingDocument doc = WordprocessingDocument.Open(path, false))
            {
                MainDocumentPart main = doc.MainDocumentPart;
                // Two image parts and two header parts are expected, and the Kop1 style must carry
                // numbering properties.
                Assert.Equal(2, main.ImageParts.Count());
                Assert.Equal(2, main.HeaderParts.Count());
                Assert.Contains(main.FooterParts, f => f.Footer.InnerText.Contains("Project " + Delivery.Title) && f.Footer.InnerText.Contains("normal.docx"));
                Assert.Contains(main.StyleDefinitionsPart.Styles.Descendants<DocumentFormat.OpenXml.Wordprocessing.Style>(), s => s.StyleId == "Kop1" && s.StyleParagraphProperties.NumberingProperties != null);
                Assert.Equal(4, main.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().Count());
            }
        }

        [Fact]
        public void EveryWriterPutsTheSectionsOfA100PercentReportInOrder()
        {
            QualityReport report = delivery.Full();
            // The texts expected in this order in each writer: the Commentaar result "Zone
            // nagekeken" falls under section 4, after the 100% checks.
            string[] order = { "1 Ontvangstnazicht", "2 Niet toegelaten fouten", "3 Controles (100%)", "3.1 Zone van deellevering 90", "Zone niet gesloten", "3.5 Er mogen geen",
                "4 Bemerkingen", "Zone nagekeken", "Zones opnieuw samenvoegen.", "5 Beoordeling", "Afgekeurd" };

            int[] pdf = Delivery.Positions(string.Join("", Delivery.PdfPages(Pdf(report, "full"))), order);
            int[] rtf = Delivery.Positions(Rtf(report, "full"), order);
            // The positions must rise in the given order; a missing text gives -1, which fails the
            // comparison.
            Assert.All(new[] { pdf, rtf }, p => Assert.Equal(p.OrderBy(x => x), p.Where(x => x >= 0)));
            var docx = Delivery.DocxParagraphs(Docx(report, "full"));
            Assert.Equal(new[] { "Ontvangstnazicht", "Niet toegelaten fouten", "Controles (100%)", "Bemerkingen", "Beoordeling" },
                docx.Where(p => p.StartsWith("Kop1|")).Select(p => p.Substring(5)));
            // DOCX is checked by paragraph index: the heading with ControlesA's title comes before
            // its error, and the remarks heading comes before the Commentaar result.
            Assert.True(docx.IndexOf("Kop2|" + report.Controles["ControlesA"].Title) < docx.FindIndex(p => p.Contains("Zone niet gesloten")));
            Assert.True(docx.IndexOf("Kop1|Bemerkingen") < docx.FindIndex(p => p.Contains("Zone nagekeken")));
        }

        [Fact]
        public void DraftShowsLevelAndVerdictPerTestAndStopsAfterTheQualityTypes()
        {
            QualityReport report = delivery.Normal(true);
            string pdf = string.Join("", Delivery.PdfPages(Pdf(report, "draft")));
            string rtf = Rtf(report, "draft");
            string docx = string.Join("\n", Delivery.DocxParagraphs(Docx(report, "draft")));

            // A draft shows the DRAFT title and the level and verdict per test, and leaves out
            // sections 4 and 5.
            Assert.All(new[] { pdf, rtf }, text =>
            {
                Assert.Contains("Kwaliteitsrapport - DRAFT", text);
                Assert.Contains("Keuringsniveau: Normaal", text);
                Assert.Contains("Uitspraak: Afgekeurd", text);
                Assert.DoesNotContain("4 Bemerkingen", text);
                Assert.DoesNotContain("5 Beoordeling", text);
            });
            Assert.Contains("Rapport " + Delivery.Title + " - DRAFT", docx);
            Assert.Contains("Uitspraak: Afgekeurd", docx);
            Assert.DoesNotContain("Kop1|Beoordeling", docx);
        }

        [Fact]
        public void PdfTableRowsGoOnTemplatePagesInOrder()
        {
            // Sixty extra GSL errors make the error table run over several pages.
            string path = Pdf(delivery.Normal(false, 60), "long");

            var pages = Delivery.PdfPages(path);
            string all = string.Join("", pages);
            int[] rows = Delivery.Positions(all, Enumerable.Range(0, 60).Select(i => "Rij " + i.ToString("D3") + "\n").ToArray());
            Assert.DoesNotContain(-1, rows);
            // Every row is found, in creation order, and the table needs at least three pages.
            Assert.Equal(rows.OrderBy(x => x), rows);
            Assert.True(pages.Count >= 3);
            Assert.All(pages, p => Assert.Matches(@"Pagina \d+ van " + pages.Count + "\n$", p));
        }

        [Fact]
        public void PdfTableRepeatsItsHeaderOnTheNextPageAndLeavesPosBelowTheTable()
        {
            // One page; the rect starts at x 100, y 100 and is 400 wide and 600 high, so its top
            // lies at 700.
            Doc doc = new Doc();
            doc.AddPage();
            doc.Rect.SetRect(100, 100, 400, 600);
            // Two columns, 2 point padding, and the header row repeated on each new page.
            PDFTable table = new PDFTable(doc, 2) { CellPadding = 2, RepeatHeader = true };
            table.SetColumnWidths(new double[] { 1, 3 });
            for (int i = 0; i < 50; i++)
            {
                table.NextRow();
                // Row 0 is the header; rows 1 to 49 hold a number and a text.
                table.AddHtml(i == 0 ? new object[] { "Kolom A", "Kolom B" } : new object[] { i, "rij " + i });
            }
            string path = delivery.File("table.pdf");
            doc.Save(path);

            // Rows of one 10 pt line and 2 pt padding are 14 high: 42 of them fill the 600 high rect.
            var pages = Delivery.PdfPages(path);
            Assert.Equal(2, pages.Count);
            // Page 1 holds the header and rows 1 to 41, 42 rows in all.
            Assert.EndsWith("41\nrij 41\n", pages[0]);
            // Page 2 starts with the repeated header, then rows 42 to 49: 9 rows, so the last
            // row's bottom is 700 - 9 × 14 = 574.
            Assert.StartsWith("Kolom A\nKolom B\n42\nrij 42\n", pages[1]);
            Assert.Equal((2, 700 - 9 * 14.0), (table.RowBottom.PageNr, table.RowBottom.PosY));
            // The document position is left at the rect's left edge, just below the table.
            Assert.Equal((100.0, table.RowBottom.PosY), (doc.Pos.X, doc.Pos.Y));
        }
    }
}
