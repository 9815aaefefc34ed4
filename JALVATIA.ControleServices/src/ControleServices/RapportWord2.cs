/*
 * Builds a complete Word report from a QualityReport in one pass. The constructor creates the
 * .docx at the given path and fills its package parts from XML and image files in the
 * configuration folder. It then writes every report section into the body, saves, and closes the
 * package. Each private add method appends one block (title, paragraph, table or picture) to the
 * end of the shared mainPart body, so the order of calls in the constructor is the order of the
 * document. Pictures use the picCounter field for their drawing ids and pixelToEmuFactor for their
 * sizes, and Show uses only the stored file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using JALVATIA.ControleServices;
using BitmapImage = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using RunProperties = DocumentFormat.OpenXml.Wordprocessing.RunProperties;
using ParagraphProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using TableCellProperties = DocumentFormat.OpenXml.Wordprocessing.TableCellProperties;
using TableBorders = DocumentFormat.OpenXml.Wordprocessing.TableBorders;
using TopBorder = DocumentFormat.OpenXml.Wordprocessing.TopBorder;
using BottomBorder = DocumentFormat.OpenXml.Wordprocessing.BottomBorder;
using LeftBorder = DocumentFormat.OpenXml.Wordprocessing.LeftBorder;
using RightBorder = DocumentFormat.OpenXml.Wordprocessing.RightBorder;
using InsideHorizontalBorder = DocumentFormat.OpenXml.Wordprocessing.InsideHorizontalBorder;
using InsideVerticalBorder = DocumentFormat.OpenXml.Wordprocessing.InsideVerticalBorder;
using TabStop = DocumentFormat.OpenXml.Wordprocessing.TabStop;
using Outline = DocumentFormat.OpenXml.Drawing.Outline;
using NonVisualGraphicFrameDrawingProperties = DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties;

namespace ControleServices
{
    /// <summary>
    /// All document work happens inside the constructor, which ends by closing the package. An
    /// instance afterwards only keeps the output path for Show.
    /// </summary>
    public class RapportWord2
    {
        /// <summary>
        /// Paragraph styles the add methods can apply. addParagraph passes a member to
        /// StringEnum.GetStringValue and uses the result as the paragraph's style id, so the text
        /// attached to each member is what ends up in the document.
        /// </summary>
        private enum Style
        {
            [JALVATIA.ControleServices.StringValue("normal")]
            Normal,
            [JALVATIA.ControleServices.StringValue("Kop1")]
            Heading1,
            [JALVATIA.ControleServices.StringValue("Kop2")]
            Heading2,
            [JALVATIA.ControleServices.StringValue("Kop3")]
            Heading3
        }

        #region Variables

        /// <summary>
        /// English Metric Units per screen pixel: 914400 EMU per inch divided by 96 pixels per inch
        /// gives 9525. The picture builders multiply pixel sizes by it, so a picture 550 pixels
        /// wide becomes 5,238,750 EMU.
        /// </summary>
        private const double pixelToEmuFactor = 9525;

        /// <summary>
        /// Full output path. It is cut down to the bare file name for the default footer and reused
        /// by Show after the package is closed.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Open package and its main part. They are set at the start of the constructor and used by
        /// every add method until the constructor calls Close.
        /// </summary>
        private WordprocessingDocument wordDoc;
        private MainDocumentPart mainPart;
        /// <summary>
        /// Starts at 1 and is changed only by addImage. GetAnchorForRect and CreateImageForElement
        /// read its current value.
        /// </summary>
        private UInt32Value picCounter = 1;
        #endregion

        #region public RapportWord2(...)

        /// <summary>
        /// configpath is joined to file names by plain string concatenation, so it must end with a
        /// directory separator, for example "C:\\cfg\\" + "styles.xml". A missing configuration
        /// file makes the FileStream constructor throw, and the exception leaves this constructor.
        /// The relationship ids given to AddNewPart are fixed strings because the section
        /// properties and the title picture refer to them by those literal ids.
        /// </summary>
        public RapportWord2(QualityReport report, string path, string configpath)
        {
            fileName = path;

            // The package is opened for writing here and stays open until wordDoc.Close at the end
            // of the constructor.
            wordDoc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            mainPart = wordDoc.AddMainDocumentPart();
            mainPart.Document = new Document();
            // An empty Body must exist before any add method runs, because each one appends to
            // mainPart.Document.Body.
            mainPart.Document.Body = new Body();

            //document settings
            //styles
            //fonttable
            HeaderPart headerPart = mainPart.AddNewPart<HeaderPart>("rId8");
            // Every loaded part below follows the same pattern. The template file is opened
            // read-only and FeedData copies the stream into the part. The finally block frees the
            // file handle even if FeedData throws. Save on the part's root then writes that root
            // back into the part. This first header is the even-page header, registered as rId8.
            System.IO.FileStream tempStreamHeader0 = new System.IO.FileStream(configpath + "header1.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                headerPart.FeedData(tempStreamHeader0);
            }
            finally
            {
                if (tempStreamHeader0 != null)
                    tempStreamHeader0.Dispose();
            }
            // Reading headerPart.Header loads the root from the fed XML, so a header1.xml that is
            // not a valid header shows up at this point.
            headerPart.Header.Save();

            // Font table registered under rId13.
            FontTablePart FontTablePart1 = mainPart.AddNewPart<FontTablePart>("rId13");
            System.IO.FileStream tempStreamFonts = new System.IO.FileStream(configpath + "fontTable.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                FontTablePart1.FeedData(tempStreamFonts);
            }
            finally
            {
                if (tempStreamFonts != null)
                    tempStreamFonts.Dispose();
            }
            FontTablePart1.Fonts.Save();

            // Document settings registered under rId3.
            DocumentSettingsPart DocumentSettingsPart1 = mainPart.AddNewPart<DocumentSettingsPart>("rId3");
            System.IO.FileStream tempStreamSettings = new System.IO.FileStream(configpath + "settings.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                DocumentSettingsPart1.FeedData(tempStreamSettings);
            }
            finally
            {
                if (tempStreamSettings != null)
                    tempStreamSettings.Dispose();
            }
            DocumentSettingsPart1.Settings.Save();
            // The external relationship is added to the settings part, not the main part.
            // Relationship ids are scoped per part, so this rId1 does not clash with the numbering
            // part's rId1 on the main part.
            DocumentSettingsPart1.AddExternalRelationship("http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate", new Uri(@"file:///\\templates.example\admdfsroot\Sjablonen\GR-P\rxx060703av0_gp0xx_xx_xx.dot", UriKind.Absolute), "rId1");

            // addTitle's logo picture embeds this image by the literal id rId7, so changing the id
            // here means changing the Blip there as well. No Save follows, because an image part
            // has no XML root to write back.
            ImagePart imagePart1 = mainPart.AddNewPart<ImagePart>("image/jpeg", "rId7");
            System.IO.FileStream tempStream0 = new System.IO.FileStream(configpath + "image1.jpeg", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try { imagePart1.FeedData(tempStream0); }
            finally { if (tempStream0 != null) tempStream0.Dispose(); }

            // First-page footer, which the section properties reference as rId12.
            FooterPart footerPart = mainPart.AddNewPart<FooterPart>("rId12");
            System.IO.FileStream tempStreamFooter3 = new System.IO.FileStream(configpath + "footer3.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                footerPart.FeedData(tempStreamFooter3);
            }
            finally
            {
                if (tempStreamFooter3 != null)
                    tempStreamFooter3.Dispose();
            }
            footerPart.Footer.Save();

            // Style definitions. The style ids set by addParagraph, addTitle and the built default
            // footer resolve against this part.
            StyleDefinitionsPart styleDefinitionsPart1 = mainPart.AddNewPart<StyleDefinitionsPart>("rId2");
            System.IO.FileStream tempStreamStyles = new System.IO.FileStream(configpath + "styles.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                styleDefinitionsPart1.FeedData(tempStreamStyles);
            }
            finally
            {
                if (tempStreamStyles != null)
                    tempStreamStyles.Dispose();
            }
            styleDefinitionsPart1.Styles.Save();

            // Numbering definitions under rId1 of the main part.
            NumberingDefinitionsPart numberingPart1 = mainPart.AddNewPart<NumberingDefinitionsPart>("rId1");
            System.IO.FileStream tempStreamNumbering1 = new System.IO.FileStream(configpath + "numbering.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                numberingPart1.FeedData(tempStreamNumbering1);
            }
            finally
            {
                if (tempStreamNumbering1 != null)
                    tempStreamNumbering1.Dispose();
            }
            numberingPart1.Numbering.Save();

            // Endnotes under rId6.
            EndnotesPart tempEndNotesPart0 = mainPart.AddNewPart<EndnotesPart>("rId6");
            System.IO.FileStream tempStreamEndNotes0 = new System.IO.FileStream(configpath + "endnotes.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                tempEndNotesPart0.FeedData(tempStreamEndNotes0);
            }
            finally
            {
                if (tempStreamEndNotes0 != null)
                    tempStreamEndNotes0.Dispose();
            }
            tempEndNotesPart0.Endnotes.Save();


            // headerPart is reused here. The first header stays in the package under rId8,
            // and this second header is registered as rId11.
            headerPart = mainPart.AddNewPart<HeaderPart>("rId11");
            System.IO.FileStream tempStreamHeader1 = new System.IO.FileStream(configpath + "header2.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                headerPart.FeedData(tempStreamHeader1);
            }
            finally
            {
                if (tempStreamHeader1 != null)
                    tempStreamHeader1.Dispose();
            }
            headerPart.Header.Save();




            // This image part is added under headerPart, which now holds the first-page header.
            // Its rId1 therefore belongs to that header's own relationships and does not collide
            // with the main part's rId1.
            ImagePart imagePart2 = headerPart.AddNewPart<ImagePart>("image/jpeg", "rId1");
            System.IO.FileStream tempStream1 = new System.IO.FileStream(configpath + "image1.jpeg", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try { imagePart2.FeedData(tempStream1); }
            finally { if (tempStream1 != null) tempStream1.Dispose(); }




            // Footnotes under rId5.
            FootnotesPart tempFootNotesPart0 = mainPart.AddNewPart<FootnotesPart>("rId5");
            System.IO.FileStream tempStreamFootnotes0 = new System.IO.FileStream(configpath + "footnotes.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                tempFootNotesPart0.FeedData(tempStreamFootnotes0);
            }
            finally
            {
                if (tempStreamFootnotes0 != null)
                    tempStreamFootnotes0.Dispose();
            }
            tempFootNotesPart0.Footnotes.Save();


            // Used only in the default footer. The title line at the top of the body is built
            // separately in addTitle from report.Title.
            string title = "Project " + report.Title;

            // Keeps the text after the last backslash: "C:\\out\\r.docx" gives "r.docx". With no
            // backslash, LastIndexOf returns -1, the start index becomes 0 and the whole path is
            // kept.
            string shortFileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
            // The default footer (rId10) is built in code instead of loaded, because it needs the
            // report title and file name. Its first paragraph is a centred bold line. The second
            // holds the bold title, a bullet, a FILENAME field showing shortFileName, and two
            // tabs. It ends with a PAGE field and a NUMPAGES field, each written as begin, code,
            // separate, result and end runs. footerPart is reassigned, and the rId12 footer stays
            // in the package.
            footerPart = mainPart.AddNewPart<FooterPart>("rId10");
            footerPart.Footer = new DocumentFormat.OpenXml.Wordprocessing.Footer(
                new Paragraph(
                    new ParagraphProperties(
                        new ParagraphStyleId() { Val = "Koptekst" },
                        new Justification() { Val = JustificationValues.Center },
                        new ParagraphMarkRunProperties(new Bold())),
                    new Run(
                        new RunProperties(new Bold()),
                        new Text("Regional Mapping Bureau")) { RsidRunProperties = "004F1C51" })
                { RsidParagraphMarkRevision = "004F1C51", RsidParagraphAddition = "00B25718", RsidParagraphProperties = "00B25718", RsidRunAdditionDefault = "00B25718" },
                new Paragraph(
                    new ParagraphProperties(
                        new ParagraphStyleId() { Val = "Voettekst" },
                        new Tabs(new TabStop() { Val = TabStopValues.Left, Position = 2175 })),
                    new Run(
                        new RunProperties(new RunFonts() { Ascii = "Arial-BoldMT", HighAnsi = "Arial-BoldMT" }, new Bold(), new BoldComplexScript()),
                        new Text(title)) { RsidRunProperties = "00AE02D8" },
                    new Run(new Text(" • ") { Space = SpaceProcessingModeValues.Preserve }) { RsidRunProperties = "00AE02D8" },
                    new SimpleField(
                        new Run(new RunProperties(new NoProof()), new Text(shortFileName)) { RsidRunAddition = "001A63D3" }) { Instruction = " FILENAME  \\* MERGEFORMAT " },
                    new Run(new RunProperties(new NoProof()), new TabChar()) { RsidRunProperties = "008F6572", RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new NoProof()), new TabChar()) { RsidRunProperties = "008F6572", RsidRunAddition = "005F1221" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldChar() { FieldCharType = FieldCharValues.Begin }) { RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldCode(" PAGE ") { Space = SpaceProcessingModeValues.Preserve }) { RsidRunProperties = "008F6572", RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldChar() { FieldCharType = FieldCharValues.Separate }) { RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }, new NoProof()), new Text("4")) { RsidRunAddition = "001A63D3" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldChar() { FieldCharType = FieldCharValues.End }) { RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new Text(" / ") { Space = SpaceProcessingModeValues.Preserve }) { RsidRunProperties = "008F6572", RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldChar() { FieldCharType = FieldCharValues.Begin }) { RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldCode(" NUMPAGES ") { Space = SpaceProcessingModeValues.Preserve }) { RsidRunProperties = "008F6572", RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldChar() { FieldCharType = FieldCharValues.Separate }) { RsidRunAddition = "00196403" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }, new NoProof()), new Text("4")) { RsidRunAddition = "001A63D3" },
                    new Run(new RunProperties(new RunStyle() { Val = "Paginanummer" }), new FieldChar() { FieldCharType = FieldCharValues.End }) { RsidRunAddition = "00196403" })
                { RsidParagraphMarkRevision = "008F6572", RsidParagraphAddition = "00196403", RsidParagraphProperties = "005F1221", RsidRunAdditionDefault = "00606BE8" });
            // The footer was created from elements rather than fed data, so Save is what writes
            // its XML into the part.
            footerPart.Footer.Save();

            // Web settings under rId4.
            WebSettingsPart webSettingsPart1 = mainPart.AddNewPart<WebSettingsPart>("rId4");
            System.IO.FileStream tempStreamWebSettings = new System.IO.FileStream(configpath + "webSettings.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                webSettingsPart1.FeedData(tempStreamWebSettings);
            }
            finally
            {
                if (tempStreamWebSettings != null)
                    tempStreamWebSettings.Dispose();
            }
            webSettingsPart1.WebSettings.Save();

            // Even-page footer under rId9. footerPart is reassigned once more, and the earlier
            // footers stay registered under their own ids.
            footerPart = mainPart.AddNewPart<FooterPart>("rId9");
            System.IO.FileStream tempStreamFooter1 = new System.IO.FileStream(configpath + "footer1.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                footerPart.FeedData(tempStreamFooter1);
            }
            finally
            {
                if (tempStreamFooter1 != null)
                    tempStreamFooter1.Dispose();
            }
            footerPart.Footer.Save();

            // Theme under rId14.
            ThemePart themePart1 = mainPart.AddNewPart<ThemePart>("rId14");
            System.IO.FileStream tempStreamTheme1 = new System.IO.FileStream(configpath + "theme1.xml", System.IO.FileMode.Open, System.IO.FileAccess.Read);
            try
            {
                themePart1.FeedData(tempStreamTheme1);
            }
            finally
            {
                if (tempStreamTheme1 != null)
                    tempStreamTheme1.Dispose();
            }
            themePart1.Theme.Save();

            DocumentFormat.OpenXml.Wordprocessing.Body body1 = mainPart.Document.Body;

            // Section properties link the headers and footers by the ids registered above: even
            // header rId8, even footer rId9, default footer rId10, first-page header rId11 and
            // first-page footer rId12. No default header is set. Page size 11906 by 16838
            // twentieths of a point is A4 portrait, and the margins use the same unit. This
            // element goes into the empty body, so every later add call lands after it.
            body1.Append(new OpenXmlElement[]
            {new SectionProperties(new OpenXmlElement[] {   new HeaderReference(){ Type = HeaderFooterValues.Even, Id = "rId8" },   new FooterReference(){ Type = HeaderFooterValues.Even, Id = "rId9" },   new FooterReference(){ Type = HeaderFooterValues.Default, Id = "rId10" },   new HeaderReference(){ Type = HeaderFooterValues.First, Id = "rId11" },   new FooterReference(){ Type =  HeaderFooterValues.First, Id = "rId12" },   new PageSize(){ Width = (UInt32Value)11906U, Height = (UInt32Value)16838U, Code = (UInt16Value)9 },   new PageMargin(){ Top = 1525, Right = (UInt32Value)1418U, Bottom = 1701, Left = (UInt32Value)1701U, Header = (UInt32Value)737U, Footer = (UInt32Value)822U, Gutter = (UInt32Value)0U },   new Columns(){ Space = "720" },   new DocGrid(){ LinePitch = 360 }})    { RsidRPr = "00BF7D5E", RsidR = "004176B7", RsidSect = "00B25718" } });

            // The title is the first content after the section properties. addTitle adds " -
            // DRAFT" for draft reports.
            addTitle(report.isDraft, report.Title);

            // Ontvangstnazicht section: an empty table is reported as "OK", otherwise its rows
            // become a table. The free-text remark follows in either case when it is not null or
            // empty.
            addParagraph("Ontvangstnazicht", Style.Heading1);
            if (report.Ontvankelijkheidscontrole.Rows.Count == 0)
            {
                addParagraph("OK", Style.Normal);
            }
            else
            {
                addTable(report.Ontvankelijkheidscontrole);
            }
            if (!string.IsNullOrEmpty(report.OntvankelijkheidscontroleBemerking))
                addParagraph(report.OntvankelijkheidscontroleBemerking, Style.Normal);

            // Niet toegelaten fouten section: either "OK" or a "Fouten" label with its table. A
            // separate "Bemerkingen" table follows only when it has rows, then the remark text.
            addParagraph("Niet toegelaten fouten", Style.Heading1);
            if (report.NietToegelatenFouten.Rows.Count == 0)
            {
                addParagraph("OK", Style.Normal);
            }
            else
            {
                addParagraph("Fouten", Style.Normal);
                addTable(report.NietToegelatenFouten);
            }

            if (report.NietToegelatenFoutenBemerkingen.Rows.Count > 0)
            {
                addParagraph("Bemerkingen", Style.Normal);
                addTable(report.NietToegelatenFoutenBemerkingen);
            }

            if (!string.IsNullOrEmpty(report.NietToegelatenFoutenBemerking))
                addParagraph(report.NietToegelatenFoutenBemerking, Style.Normal);

            addLine();

            // Illustrations: each row's UniqueID, cast to int, is the key into
            // report.Illustraties, while the visible label uses the ID column. The cast throws if
            // UniqueID holds DBNull or a non-int value, and a table without that column throws on
            // the indexer. In these two loops the blank line comes after each picture.
            foreach (DataRow dr in report.NietToegelatenFouten.Rows)
            {
                if (report.Illustraties.ContainsKey((int)dr["UniqueID"]))
                {
                    addParagraph("Illustratie voor #" + dr["ID"], Style.Normal);
                    addImage(report.Illustraties[(int)dr["UniqueID"]]);
                    addLine();
                }
            }
            addLine();

            // Same lookup for the remark rows. Only the single blank line above separates the two
            // groups of pictures.
            foreach (DataRow dr in report.NietToegelatenFoutenBemerkingen.Rows)
            {
                if (report.Illustraties.ContainsKey((int)dr["UniqueID"]))
                {
                    addParagraph("Illustratie voor #" + dr["ID"], Style.Normal);
                    addImage(report.Illustraties[(int)dr["UniqueID"]]);
                    addLine();
                }
            }

            // KWALITEITSTYPES
            if (report is ReportNormal)
            {
                // ReportNormal layout: one Heading2 per quality type and one Heading3 per test
                // inside it, walking both dictionaries in their enumeration order.
                addParagraph("Kwaliteitstypes", Style.Heading1);
                foreach (KwaliteitsTypes ktype in report.KwaliteitsTypes.Keys)
                {
                    // Quality type and test names come from StringEnum.GetStringValue on the
                    // dictionary keys, not from the enum member names.
                    addParagraph(StringEnum.GetStringValue(ktype), Style.Heading2);
                    foreach (KwaliteitsToetsen toets in report.KwaliteitsTypes[ktype].Keys)
                    {
                        addParagraph(StringEnum.GetStringValue(toets), Style.Heading3);
                        // An Aanvaardingsgetal of -1 means no control for that test. It prints
                        // "(geen controle)" and continue skips the counts, tables and
                        // illustrations of that test.
                        if (report.KwaliteitsTypes[ktype][toets].Aanvaardingsgetal == -1)
                        {
                            addParagraph("(geen controle)", Style.Normal);
                            continue;
                        }
                        // The count lines use noSpacing so they sit directly under each other.
                        // Keuringsniveau and Uitspraak appear only in draft reports.
                        if (report.isDraft)
                            addParagraph("Keuringsniveau: " + StringEnum.GetStringValue(report.KwaliteitsTypes[ktype][toets].KeuringsNiveau), Style.Normal, true);
                        addParagraph("Totaal aantal gecontroleerde items: " + report.KwaliteitsTypes[ktype][toets].AantalGecontroleerdeItems, Style.Normal, true);
                        addParagraph("Aantal foutieve items: " + report.KwaliteitsTypes[ktype][toets].AantalFoutieveItems, Style.Normal, true);
                        addParagraph("Aanvaardingsgetal: " + report.KwaliteitsTypes[ktype][toets].Aanvaardingsgetal, Style.Normal, true);

                        if (report.isDraft)
                            addParagraph("Uitspraak: " + StringEnum.GetStringValue(report.KwaliteitsTypes[ktype][toets].Uitspraak), Style.Normal, true);
                        
                        // The Fouten table is introduced by a blank line and a label, and the
                        // Bemerkingen table below only by a label.
                        if (report.KwaliteitsTypes[ktype][toets].Fouten.Rows.Count > 0)
                        {
                            addLine();
                            addParagraph("Fouten", Style.Normal);
                            addTable(report.KwaliteitsTypes[ktype][toets].Fouten);
                        }

                        if (report.KwaliteitsTypes[ktype][toets].Bemerkingen.Rows.Count > 0)
                        {
                            addParagraph("Bemerkingen", Style.Normal);
                            addTable(report.KwaliteitsTypes[ktype][toets].Bemerkingen);
                        }

                        if (!string.IsNullOrEmpty(report.KwaliteitsTypes[ktype][toets].Opmerking))
                            addParagraph(report.KwaliteitsTypes[ktype][toets].Opmerking, Style.Normal);

                        // In this section the blank line comes before each illustration, unlike
                        // the two loops above, where it follows.
                        foreach (DataRow dr in report.KwaliteitsTypes[ktype][toets].Fouten.Rows)
                        {
                            if (report.Illustraties.ContainsKey((int)dr["UniqueID"]))
                            {
                                addLine();
                                addParagraph("Illustratie voor #" + dr["ID"], Style.Normal);
                                addImage(report.Illustraties[(int)dr["UniqueID"]]);
                            }
                        }

                        foreach (DataRow dr in report.KwaliteitsTypes[ktype][toets].Bemerkingen.Rows)
                        {
                            if (report.Illustraties.ContainsKey((int)dr["UniqueID"]))
                            {
                                addLine();
                                addParagraph("Illustratie voor #" + dr["ID"], Style.Normal);
                                addImage(report.Illustraties[(int)dr["UniqueID"]]);
                            }
                        }
                    }
                }
            }
            else
            {
                // Any report that is not a ReportNormal takes this branch and is cast to Report90
                // further down. A report of some other type throws InvalidCastException at that
                // cast, after its controls have already been appended.
                addParagraph("Controles (100%)", Style.Heading1);
                foreach (string key in report.Controles.Keys)
                {
                    addParagraph(report.Controles[key].Title, Style.Heading2);
                    // Fouten tables here get no label paragraph, while Bemerkingen tables do.
                    // Illustrations are looked up only for Fouten rows in this layout.
                    if (report.Controles[key].Fouten.Rows.Count > 0)
                    {
                        addTable(report.Controles[key].Fouten);
                    }
                    if (report.Controles[key].Bemerkingen.Rows.Count > 0)
                    {
                        addParagraph("Bemerkingen", Style.Normal);
                        addTable(report.Controles[key].Bemerkingen);
                    }
                    if (!string.IsNullOrEmpty(report.Controles[key].Opmerking))
                        addParagraph(report.Controles[key].Opmerking, Style.Normal);

                    foreach (DataRow dr in report.Controles[key].Fouten.Rows)
                    {
                        if (report.Illustraties.ContainsKey((int)dr["UniqueID"]))
                        {
                            addParagraph("Illustratie voor #" + dr["ID"], Style.Normal);
                            addImage(report.Illustraties[(int)dr["UniqueID"]]);
                            addLine();
                        }
                    }
                }

                addParagraph("Bemerkingen", Style.Heading1);
                // Bemerkingen for this layout: the list table first, then the free text if
                // present. "geen" is written only when both are empty.
                if (((Report90)report).BemerkingenLijst.Rows.Count > 0)
                {
                    addTable(((Report90)report).BemerkingenLijst);
                    if (!string.IsNullOrEmpty(report.Bemerkingen))
                        addParagraph(report.Bemerkingen, Style.Normal);
                }
                else if (!string.IsNullOrEmpty(report.Bemerkingen))
                    addParagraph(report.Bemerkingen, Style.Normal);
                else
                    addParagraph("geen", Style.Normal);
            }


            // Final (non-draft) reports end with a Beoordeling. The Bemerkingen heading is added
            // here only for ReportNormal, because the other layout already wrote it above.
            if (!report.isDraft)
            {

                if (report is ReportNormal)
                {
                    addParagraph("Bemerkingen", Style.Heading1);
                    if (!string.IsNullOrEmpty(report.Bemerkingen))
                        addParagraph(report.Bemerkingen, Style.Normal);
                    else
                        addParagraph("geen", Style.Normal);
                }
                addParagraph("Beoordeling", Style.Heading1);
                // Beoordeling is turned into text by StringEnum.GetStringValue, like the other
                // enum values in the report.
                addParagraph(StringEnum.GetStringValue(report.Beoordeling), Style.Normal);
            }



            // Save writes the body into the main part, and Close then finishes the package on
            // disk. The add methods rely on the open package, so none of them may run after this
            // point.
            mainPart.Document.Save();

            wordDoc.Close();
        }

        #endregion
        #region add elements

        /// <summary>
        /// Appends one paragraph with style id "documenttype" that holds two things. The first is
        /// the logo picture from the main part's rId7 image, anchored by fixed offsets relative to
        /// the column and the paragraph, with no text wrapping. The second is a DOCPROPERTY Title
        /// field whose displayed result is titleText. For example, reporttitle "X" with isDraft
        /// true shows "Rapport X - DRAFT".
        /// </summary>
        private void addTitle(bool isDraft, string reporttitle)
        {
            string titleText = "Rapport " + reporttitle;
            if (isDraft)
                titleText += " - DRAFT";
            #region title paragraph
            // The anchor's Extent and the Extents inside the shape properties carry the same size,
            // so the frame and the picture agree.
            Paragraph title = new Paragraph(new ParagraphProperties(new ParagraphStyleId() { Val = "documenttype" }), new Run(
                new Drawing(new DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor(new SimplePosition() { X = 0L, Y = 0L },
                                new HorizontalPosition(new PositionOffset("4314825")) { RelativeFrom = HorizontalRelativePositionValues.Column },
                                new VerticalPosition(new PositionOffset("-347980")) { RelativeFrom = VerticalRelativePositionValues.Paragraph },
                                new Extent() { Cx = 1285875L, Cy = 606425L },
                                new EffectExtent() { LeftEdge = 19050L, TopEdge = 0L, RightEdge = 9525L, BottomEdge = 0L },
                                new WrapNone(),
                                new DocProperties() { Id = (UInt32Value)1U, Name = "Afbeelding 42", Description = "VELTENOR_POS_RGB200" },
                                new NonVisualGraphicFrameDrawingProperties(
                                    new GraphicFrameLocks() { NoChangeAspect = true }),
                                new Graphic(
                                    new GraphicData(
                                        new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                                            new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties() { Id = (UInt32Value)0U, Name = "VELTENOR", Description = "VELTENOR_LOGO" },
                                                                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties(new PictureLocks() { NoChangeAspect = true, NoChangeArrowheads = true })),
                                            new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                                new Blip() { Embed = "rId7", CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print },
                                                new SourceRectangle(),
                                                new Stretch(new FillRectangle())),
                                            new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(new Transform2D(new Offset() { X = 0L, Y = 0L },
                                                                    new Extents() { Cx = 1285875L, Cy = 606425L }),
                                                                    new PresetGeometry(new DocumentFormat.OpenXml.Drawing.AdjustValueList()) { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle },
                                                                    new NoFill(),
                                                                    new Outline(new NoFill(), new Miter() { Limit = 800000 },
                                                                                            new HeadEnd(), new TailEnd()) { Width = 9525 }) { BlackWhiteMode = DocumentFormat.OpenXml.Drawing.BlackWhiteModeValues.Auto })) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" })) { DistanceFromTop = (UInt32Value)0U, DistanceFromBottom = (UInt32Value)0U, DistanceFromLeft = (UInt32Value)114300U, DistanceFromRight = (UInt32Value)114300U, SimplePos = false, RelativeHeight = (UInt32Value)251657728U, BehindDoc = false, Locked = false, LayoutInCell = true, AllowOverlap = true })),
                new SimpleField(
                        new Run(
                            new Text(titleText))) { Instruction = " DOCPROPERTY \"Title\"  \\* MERGEFORMAT " })
            { RsidParagraphAddition = "00285577", RsidRunAdditionDefault = "004176B7" };

            #endregion

            mainPart.Document.Body.Append(title);
        }

        /// <summary>
        /// Blank spacer paragraph in Normal style. It keeps the style's default spacing because
        /// noSpacing is false.
        /// </summary>
        private void addLine()
        {
            addParagraph("",Style.Normal);
        }
        /// <summary>
        /// Overload that keeps the style's normal paragraph spacing.
        /// </summary>
        private void addParagraph(string text, Style style)
        {
            addParagraph(text, style, false);
        }

        /// <summary>
        /// Builds a paragraph with one run of text and sets its style id. For noSpacing it adds
        /// spacing with no space after and single line height (240 with the Auto rule), which keeps
        /// the count lines and "(zie bijlage)" compact. An empty text still produces a paragraph,
        /// which addLine relies on.
        /// </summary>
        private void addParagraph(string text, Style style, bool noSpacing)
        {
            Text txt = new Text(text);
            Paragraph para = new Paragraph(new Run(txt));
            // A freshly built paragraph has no properties yet, so this always prepends one. It has
            // to be placed before the run, because paragraph properties must be the first child of
            // a paragraph.
            if (para.Elements<ParagraphProperties>().Count() == 0)
                para.PrependChild<ParagraphProperties>(new ParagraphProperties());
            para.Elements<ParagraphProperties>().First().ParagraphStyleId = new ParagraphStyleId() { Val = StringEnum.GetStringValue(style) };
            if (noSpacing)
            {
                para.Elements<ParagraphProperties>().First().AppendChild(
                    new SpacingBetweenLines()
                    {
                        After = "0",
                        Line = "240",
                        LineRule = LineSpacingRuleValues.Auto
                    });
            }

            mainPart.Document.Body.Append(para);
        }

        /// <summary>
        /// Renders any DataTable through a fixed set of eight columns rather than dt's own columns:
        /// a bold header row with the column names, then one row per DataRow using each value's
        /// ToString. Every table passed in must contain all eight column names, or the
        /// dr[headerfield] indexer throws; DBNull values print as empty text. Borders are single
        /// lines of size 2, a quarter point, since border sizes are in eighths of a point.
        /// </summary>
        private void addTable(DataTable dt)
        {
            Table table = new Table();
            TableProperties props = new TableProperties(
               new OpenXmlElement[]{
                new TableBorders(
                    new TopBorder()
                    {
                        Val = new EnumValue<BorderValues>(BorderValues.Single),
                        Size = 2
                    },
                    new BottomBorder()
                    {
                        Val = new EnumValue<BorderValues>(BorderValues.Single),
                        Size = 2
                    },
                    new LeftBorder()
                    {
                        Val = new EnumValue<BorderValues>(BorderValues.Single),
                        Size = 2
                    },
                    new RightBorder()
                    {
                        Val = new EnumValue<BorderValues>(BorderValues.Single),
                        Size = 2
                    },
                    new InsideHorizontalBorder()
                    {
                        Val = new EnumValue<BorderValues>(BorderValues.Single),
                        Size = 2
                    },
                    new InsideVerticalBorder()
                    {
                        Val = new EnumValue<BorderValues>(BorderValues.Single),
                        Size = 2
                    }
                )});
            table.AppendChild(props);

            //header
            Dictionary<string, int> headers = new Dictionary<string, int>();
            // Width values per column. The eight values add up to 100 (8+8+8+7+8+8+28+25).
            headers.Add("ID", 8);
            headers.Add("Entiteit1", 8);
            headers.Add("IDN1", 8);
            headers.Add("TPC", 7);
            headers.Add("Entiteit2", 8);
            headers.Add("IDN2", 8);
            headers.Add("Omschrijving test", 28);
            headers.Add("Verduidelijking", 25);

            TableRow headerrow = new TableRow();
            // FontSize is in half points, so "14" means 7 point Arial. Header runs are bold, and
            // the body runs built below are not.
            RunProperties headerrunprops = new RunProperties(
                new RunFonts()
                {
                    Ascii = "Arial"
                },
                new FontSize()
                {
                    Val = "14"
                },
                new Bold()
                );

            // The header loop and the body loop both enumerate headers.Keys of the same unchanged
            // dictionary, so each data cell lines up under its header.
            foreach (string headerfield in headers.Keys)
            {
                // Each cell gets a new RunProperties parsed from the template's OuterXml, because
                // an OpenXml element can have only one parent. Appending the single headerrunprops
                // instance to several runs would fail.
                TableCell headercell = new TableCell(
                    new TableCellProperties(
                        new TableCellWidth()
                        {
                            Type = TableWidthUnitValues.Pct,
                            Width = headers[headerfield].ToString()
                        }),
                    new Paragraph(
                        new ParagraphProperties(
                            new AutoSpaceDE()
                            {
                                Val = OnOffValue.FromBoolean(false)
                            },
                            new AutoSpaceDN()
                            {
                                Val = OnOffValue.FromBoolean(false)
                            },
                            new AdjustRightIndent()
                            {
                                Val = OnOffValue.FromBoolean(false)
                            },
                            new SpacingBetweenLines()
                            {
                                After = "0",
                                Line = "240",
                                LineRule = LineSpacingRuleValues.Auto
                            }),
                        new Run(
                            new OpenXmlElement[]{
                            new RunProperties(headerrunprops.OuterXml),
                            new Text(headerfield)})
                        ));
                headerrow.Append(headercell);
            }
            table.Append(headerrow);


            // Same approach for body cells: runprops is only a template that is copied into each
            // cell.
            RunProperties runprops = new RunProperties(
                new RunFonts()
                {
                    Ascii = "Arial"
                },
                new FontSize()
                {
                    Val = "14"
                });
           
            // An empty DataTable would still produce a table with just the header row. The
            // constructor checks Rows.Count before every call to addTable.
            foreach (DataRow dr in dt.Rows)
            {
                TableRow row = new TableRow();
                foreach (string headerfield in headers.Keys)
                {
                    TableCell cell = new TableCell(
                        new TableCellProperties(
                            new TableCellWidth()
                            {
                                Type = TableWidthUnitValues.Pct,
                                Width = headers[headerfield].ToString()
                            }),
                        new Paragraph(
                            new ParagraphProperties(
                                new AutoSpaceDE()
                                {
                                    Val = OnOffValue.FromBoolean(false)
                                },
                                new AutoSpaceDN()
                                {
                                    Val = OnOffValue.FromBoolean(false)
                                },
                                new AdjustRightIndent()
                                {
                                    Val = OnOffValue.FromBoolean(false)
                                },
                                new SpacingBetweenLines()
                                {
                                    After = "0",
                                    Line = "240",
                                    LineRule = LineSpacingRuleValues.Auto
                                }),
                            new Run(
                                new OpenXmlElement[]{
                                    new RunProperties(runprops.OuterXml),
                                    new Text(dr[headerfield].ToString())})));
                    row.Append(cell);
                }

                table.Append(row);
            }
            mainPart.Document.Body.Append(table);
        }
     
        /// <summary>
        /// Adds one picture paragraph for the file at path, or the compact "(zie bijlage)" line
        /// when the file does not exist. The file is read twice: once to copy its bytes into a new
        /// image part, and once through System.Drawing to learn its pixel size. The width is capped
        /// at 550 pixels, with the height scaled by the same ratio.
        /// </summary>
        private void addImage(string path)
        {
            // picCounter goes up before the file check, so a skipped image still uses up a number.
            // The value becomes the DocProperties Id and the picture name. The title logo uses Id
            // 1, which picCounter never gives an image.
            picCounter++;
            // The type comes from the last three characters of path, lower-cased, so "peg" matches
            // ".jpeg". Any other ending keeps Tiff. A path shorter than three characters makes
            // Substring throw ArgumentOutOfRangeException.
            ImagePartType pt = ImagePartType.Tiff;
            switch (path.Substring(path.Length - 3).ToLower())
            {
                case "bmp":
                    pt = ImagePartType.Bmp;
                    break;
                case "gif":
                    pt = ImagePartType.Gif;
                    break;
                case "png":
                    pt = ImagePartType.Png;
                    break;
                case "jpg":
                case "peg":
                    pt = ImagePartType.Jpeg;
                    break;
            }

            // The missing-file case returns before any image part is added, so nothing is left in
            // the package for it.
            if (!File.Exists(path)) //als maaaar niet werkt
            {
                addParagraph("(zie bijlage)", Style.Normal, true);
                return;
            }

            ImagePart imagePart = mainPart.AddImagePart(pt);
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                imagePart.FeedData(stream);
            }
            // GetIdOfPart returns the relationship id the main part gave the new image part.
            // CreateImageForElement puts this id into the Blip, which is what ties the drawing to
            // the bytes.
            string imageId = mainPart.GetIdOfPart(imagePart);
            Rectangle rect;
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // The bitmap is disposed right after its size is read, and only the rectangle is
                // kept.
                BitmapImage bitmap = new BitmapImage(stream);
                rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                bitmap.Dispose();
            }

            // Example: 1100 by 800 pixels gives h = 800 * (550.0 / 1100) = 400, so 550 by 400; the
            // cast to int truncates any fraction. Pictures 550 pixels wide or narrower keep their
            // size.
            if (rect.Width > 550)
            {
                double h = rect.Height * (550.0 / rect.Width);
                rect.Size = new Size(550, (int)h);
            }
            // The anchor comes back without a graphic. The graphic is appended afterwards because
            // it must be the last child of an anchor in the drawing schema.
            var element = GetAnchorForRect(rect);
            element.Append(CreateImageForElement(imageId, rect));

            var para = new Paragraph(new Run(new Drawing(element)));
            mainPart.Document.Body.Append(para);
        }

        /// <summary>
        /// Converts the rectangle from pixels to EMU, for example 400 pixels times 9525 gives
        /// 3,810,000 EMU. It builds a floating anchor with its horizontal offset from the column,
        /// its vertical offset from the line, and top-and-bottom wrapping so text stays above and
        /// below the picture. addImage passes X and Y of 0, so both offsets are 0. picCounter gives
        /// the DocProperties id and name, so the counter must be raised before this call.
        /// </summary>
        private DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor GetAnchorForRect(Rectangle rect)
        {
            Int64Value offsetX = (Int64Value)(pixelToEmuFactor * rect.X);
            Int64Value offsetY = (Int64Value)(pixelToEmuFactor * rect.Y);
            Int64Value w = (Int64Value)(pixelToEmuFactor * rect.Width);
            Int64Value h = (Int64Value)(pixelToEmuFactor * rect.Height);
            return new DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor(new SimplePosition() { X = 0L, Y = 0L },
                new HorizontalPosition(new PositionOffset(offsetX.ToString())) { RelativeFrom = HorizontalRelativePositionValues.Column },
                new VerticalPosition(new PositionOffset(offsetY.ToString())) { RelativeFrom = VerticalRelativePositionValues.Line },
                new Extent() { Cx = w, Cy = h },
                new EffectExtent() { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                new WrapTopBottom(),
                new DocProperties() { Id = picCounter, Name = "Picture " + picCounter },
                new NonVisualGraphicFrameDrawingProperties(
                    new GraphicFrameLocks() { NoChangeAspect = true }))
            { DistanceFromTop = (UInt32Value)0U, DistanceFromLeft = (UInt32Value)0U, DistanceFromBottom = (UInt32Value)0U, DistanceFromRight = (UInt32Value)0U, SimplePos = false, RelativeHeight = (UInt32Value)1U, BehindDoc = false, Locked = false, LayoutInCell = true, AllowOverlap = true };
        }

        /// <summary>
        /// Builds the picture graphic that fills the anchor. The Blip points at imageId and Stretch
        /// fills the frame. The shape's Extents repeat the anchor's size in EMU, so the two sizes
        /// agree. The name reads the same picCounter value as the anchor, so both calls must happen
        /// before the counter changes again.
        /// </summary>
        private Graphic CreateImageForElement(string imageId, Rectangle rect)
        {
            return new Graphic(
                        new GraphicData(
                            new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                    new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties() { Id = (UInt32Value)0U, Name = "Picture " + picCounter + ".png" },
                                        new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                                    new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                            new Blip() { Embed = imageId, CompressionState = DocumentFormat.OpenXml.Drawing.BlipCompressionValues.Print },
                                    new Stretch()),
                                    new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                                        new Transform2D(new Offset() { X = 0L, Y = 0L },
                                                                new Extents() { Cx = (Int64Value)(long)(rect.Width * pixelToEmuFactor), Cy = (Int64Value)(long)(rect.Height * pixelToEmuFactor) }),
                                                            new PresetGeometry() { Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle }))) { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" });
        }

        #endregion

        /// <summary>
        /// Passes the saved path to Process.Start. By the time an instance exists, the constructor
        /// has already written and closed the file.
        /// </summary>
        public void Show()
        {
            Process.Start(fileName);
        }
    }
}
