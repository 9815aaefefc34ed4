/*
 * Renders a quality report object into a Word document and saves it to a file. All of the work
 * happens in the constructor. It writes a title, then numbered sections in a fixed order. Section
 * 3 branches on the runtime report type: ReportNormal gets quality types with nested tests, and
 * any other report is cast to Report90 and gets per-check results. addTable and addImage are
 * shared helpers that append DataTables and image files at the current position. Show opens the
 * saved file and is only meaningful after the constructor has finished saving it.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using Gios.Word;
using JALVATIA.ControleServices;

namespace ControleServices
{
    public class RapportWord
    {
        #region Members

        /// <summary>
        /// Document being built; it is created and saved entirely within the constructor, so later
        /// calls only reuse the saved file via fileName.
        /// </summary>
        private WordDocument doc;
        private string fileName;

        /// <summary>
        /// Each section switches between these fonts with SetFont before writing, so text keeps
        /// whatever font was set last until the next SetFont call.
        /// </summary>
        private Font fontTitle = new Font("Arial", 16, FontStyle.Bold);
        private Font fontHeading1 = new Font("Arial", 12, FontStyle.Bold);
        private Font fontHeading2 = new Font("Arial", 10, FontStyle.Bold);
        private Font fontHeading3 = new Font("Arial", 10, FontStyle.Italic);
        private Font fontNormal = new Font("Arial", 10, FontStyle.Regular);
        private Font fontNormalUnderline = new Font("Arial", 10, FontStyle.Underline);
        private Font fontTableBold = new Font("Arial", 7, FontStyle.Bold);
        private Font fontTableRegular = new Font("Arial", 7, FontStyle.Regular);

        #endregion

        /// <summary>
        /// Builds and saves the whole report in one pass, writing headings and content top to
        /// bottom. Any exception, such as a missing UniqueID column or a report that is neither
        /// ReportNormal nor Report90, aborts before SaveToFile, so no file is written.
        /// </summary>
        public RapportWord(QualityReport report, string path)
        {
            fileName = path;

            doc = new WordDocument(WordDocumentFormat.A4);
            doc.SetPageNumbering(1);
            doc.SetFont(fontTitle);
            doc.SetTextAlign(WordTextAlign.Left);
            // Draft status changes the title and, further down, adds extra lines per test and
            // suppresses sections 4 (for ReportNormal) and 5.
            if (report.isDraft)
            {
                doc.WriteLine("Kwaliteitsrapport - DRAFT");
            }
            else
            {
                doc.WriteLine("Kwaliteitsrapport");
            }
            doc.WriteLine(report.Title);
            doc.WriteLine();

            doc.SetFont(fontHeading1);
            doc.WriteLine("1 Ontvangstnazicht");
            doc.WriteLine();

            doc.SetFont(fontNormal);
            // An empty table is reported as the literal "ok" instead of an empty grid. The remark
            // text below is written in both cases, even when it is empty.
            if (report.Ontvankelijkheidscontrole.Rows.Count == 0)
            {
                doc.WriteLine("ok");
            }
            else
            {
                this.addTable(report.Ontvankelijkheidscontrole);
                doc.WriteLine(" ");
                doc.WriteLine(" ");
            }

            doc.WriteLine(report.OntvankelijkheidscontroleBemerking);

            doc.WriteLine(" ");
            doc.SetFont(fontHeading1);
            doc.WriteLine("2 Niet toegelaten fouten");
            doc.WriteLine();

            doc.SetFont(fontNormal);
            if (report.NietToegelatenFouten.Rows.Count == 0)
            {
                doc.WriteLine("ok");
            }
            else
            {
                this.addTable(report.NietToegelatenFouten);
                doc.WriteLine(" ");
                doc.WriteLine(" ");
            }

            doc.WriteLine(report.NietToegelatenFoutenBemerking);

            doc.WriteLine(" ");

            // Illustrations are matched to error rows by the integer UniqueID column, while the
            // caption shows the ID column. The (int) unboxing requires UniqueID to be stored as
            // Int32. Rows without an entry in Illustraties are skipped silently.
            foreach (DataRow row in report.NietToegelatenFouten.Rows)
            {
                if (report.Illustraties.ContainsKey((int)row["UniqueID"]))
                {
                    doc.WriteLine("Illustratie voor #" + row["ID"]);
                    this.addImage(report.Illustraties[(int)row["UniqueID"]]);
                    doc.WriteLine();
                }
            }

            // Any report that is not a ReportNormal is treated as a Report90; another subtype
            // would throw InvalidCastException at the cast below.
            if (report is ReportNormal)
            {
                doc.SetFont(fontHeading1);
                doc.WriteLine("3 Kwaliteitstypes");
                doc.WriteLine();

                // Hierarchical numbering: the first counter advances per quality type and the
                // second restarts per type. For example, the second test under the first type is
                // printed as "3.1.2".
                int i1 = 1;
                int i2 = 1;

                foreach (KwaliteitsTypes type in report.KwaliteitsTypes.Keys)
                {
                    doc.SetFont(fontHeading2);
                    doc.WriteLine("3." + i1 + " " + JALVATIA.ControleServices.StringEnum.GetStringValue(type));
                    doc.WriteLine();

                    i2 = 1;

                    foreach (KwaliteitsToetsen toets in report.KwaliteitsTypes[type].Keys)
                    {
                        doc.SetFont(fontHeading3);
                        // The post-increment uses the current value in the heading, so the first
                        // test of each type is numbered .1.
                        doc.WriteLine("3." + i1 + "." + i2++ + " " + JALVATIA.ControleServices.StringEnum.GetStringValue(toets));

                        doc.SetFont(fontNormal);
                        doc.WriteLine();

                        // An acceptance number of -1 marks a test that was not checked. Only
                        // "(geen controle)" is printed, and counts, tables, remarks and
                        // illustrations are skipped for it.
                        if (report.KwaliteitsTypes[type][toets].Aanvaardingsgetal == -1)
                        {
                            doc.WriteLine("(geen controle)");
                            doc.WriteLine();
                        }
                        else
                        {
                            // The inspection level and verdict lines are shown only in drafts; the
                            // final report keeps just the counts and the acceptance number.
                            if (report.isDraft)
                            {
                                doc.WriteLine("Keuringsniveau: " + StringEnum.GetStringValue(report.KwaliteitsTypes[type][toets].KeuringsNiveau));
                            }
                            doc.WriteLine("Totaal aantal gecontroleerde items: " + report.KwaliteitsTypes[type][toets].AantalGecontroleerdeItems);
                            doc.WriteLine("Aantal foutieve items: " + report.KwaliteitsTypes[type][toets].AantalFoutieveItems);
                            doc.WriteLine("Aanvaardingsgetal: " + report.KwaliteitsTypes[type][toets].Aanvaardingsgetal);
                            if (report.isDraft)
                            {
                                doc.WriteLine("Uitspraak: " + StringEnum.GetStringValue(report.KwaliteitsTypes[type][toets].Uitspraak));
                            }
                            doc.WriteLine();

                            if (report.KwaliteitsTypes[type][toets].Fouten.Rows.Count > 0)
                            {
                                doc.SetFont(fontNormalUnderline);
                                doc.WriteLine("Fouten");
                                doc.SetFont(fontNormal);

                                doc.WriteLine();
                                this.addTable(report.KwaliteitsTypes[type][toets].Fouten);
                                doc.WriteLine();
                                doc.WriteLine();
                                doc.WriteLine();
                            }

                            if (report.KwaliteitsTypes[type][toets].Bemerkingen.Rows.Count > 0)
                            {
                                doc.SetFont(fontNormalUnderline);
                                doc.WriteLine("Bemerkingen");
                                doc.SetFont(fontNormal);

                                doc.WriteLine();
                                this.addTable(report.KwaliteitsTypes[type][toets].Bemerkingen);
                                doc.WriteLine();
                                doc.WriteLine();
                                doc.WriteLine();
                            }

                            // Opmerking is read with .Length, so it is expected to be non-null; an
                            // empty string simply omits the paragraph.
                            if (report.KwaliteitsTypes[type][toets].Opmerking.Length > 0)
                            {
                                doc.WriteLine(report.KwaliteitsTypes[type][toets].Opmerking);
                            }

                            doc.WriteLine();

                            foreach (DataRow row in report.KwaliteitsTypes[type][toets].Fouten.Rows)
                            {
                                if (report.Illustraties.ContainsKey((int)row["UniqueID"]))
                                {
                                    doc.WriteLine("Illustratie voor #" + row["ID"]);
                                    this.addImage(report.Illustraties[(int)row["UniqueID"]]);
                                    doc.WriteLine();
                                }
                            }
                        }
                    }

                    i1++;
                }
            }
            else
            {
                // The Report90 branch writes its own section 4 for remarks below, so the later
                // non-draft section 4 applies only to ReportNormal. This keeps numbering
                // continuous for both types.
                doc.SetFont(fontHeading1);
                doc.WriteLine("3 Controles (100%)");

                int i2 = 1;

                // Keys come from the Report90 view, while lookups go through report.Controles, so
                // both must expose the same collection of checks.
                foreach (string check in ((Report90)report).Controles.Keys)
                {
                    doc.SetFont(fontHeading2);
                    doc.WriteLine("3." + i2 + " " + report.Controles[check].Title);
                    doc.WriteLine();

                    doc.SetFont(fontNormal);

                    if (report.Controles[check].Fouten.Rows.Count > 0)
                    {
                        doc.SetFont(fontNormalUnderline);
                        doc.WriteLine("Fouten");
                        doc.SetFont(fontNormal);

                        doc.WriteLine();
                        this.addTable(report.Controles[check].Fouten);
                        doc.WriteLine();
                        doc.WriteLine();
                        doc.WriteLine();
                    }

                    if (report.Controles[check].Bemerkingen.Rows.Count > 0)
                    {
                        doc.SetFont(fontNormalUnderline);
                        doc.WriteLine("Bemerkingen");
                        doc.SetFont(fontNormal);

                        doc.WriteLine();
                        this.addTable(report.Controles[check].Bemerkingen);
                        doc.WriteLine();
                        doc.WriteLine();
                        doc.WriteLine();
                    }

                    if (report.Controles[check].Opmerking.Length > 0)
                    {
                        doc.WriteLine(report.Controles[check].Opmerking);
                        doc.WriteLine();
                    }

                    foreach (DataRow row in report.Controles[check].Fouten.Rows)
                    {
                        if (report.Illustraties.ContainsKey((int)row["UniqueID"]))
                        {
                            doc.WriteLine("Illustratie voor #" + row["ID"]);
                            this.addImage(report.Illustraties[(int)row["UniqueID"]]);
                            doc.WriteLine();
                        }
                    }
                    
                    i2++;
                }
                
                doc.SetFont(fontHeading1);
                doc.WriteLine("4 Bemerkingen");
                doc.SetFont(fontNormal);

                doc.WriteLine();

                // The remark table and the free-text remarks can both appear, with the text after
                // the table. "geen" is written only when both are empty.
                if (((Report90)report).BemerkingenLijst.Rows.Count > 0)
                {
                    this.addTable(((Report90)report).BemerkingenLijst);
                    if (report.Bemerkingen.Length > 0)
                    {
                        doc.WriteLine();
                        doc.WriteLine(report.Bemerkingen);
                    }
                }
                else if (report.Bemerkingen.Length > 0)
                {
                    doc.WriteLine(report.Bemerkingen);
                }
                else
                {
                    doc.WriteLine("geen");
                }

                doc.WriteLine();
            }

            // Final reports get the general remarks (ReportNormal only) and the assessment as
            // sections 4 and 5. Drafts stop after section 3 for ReportNormal and after section 4
            // for Report90.
            if (!report.isDraft)
            {
                if (report is ReportNormal)
                {
                    doc.SetFont(fontHeading1);
                    doc.WriteLine("4 Bemerkingen");
                    doc.SetFont(fontNormal);

                    doc.WriteLine();

                    if (report.Bemerkingen.Length > 0)
                    {
                        doc.WriteLine(report.Bemerkingen);
                    }
                    else
                    {
                        doc.WriteLine("geen");
                    }

                    doc.WriteLine();
                }

                doc.SetFont(fontHeading1);
                doc.WriteLine("5 Beoordeling");
                doc.SetFont(fontNormal);

                doc.WriteLine();

                doc.WriteLine(StringEnum.GetStringValue(report.Beoordeling));

                doc.WriteLine();
            }

            // Saving last means a partially built document is never written. An existing file at
            // the path is handed to SaveToFile as is.
            doc.SaveToFile(fileName);
        }

        /// <summary>
        /// Appends a DataTable as a bordered grid with one header row from the column names plus
        /// one row per data row. The layout is fixed at 8 columns, so a table with fewer than 8
        /// columns throws on index access, and any columns past the eighth are not shown.
        /// </summary>
        private void addTable(DataTable dt)
        {
            WordTable table = doc.NewTable(this.fontTableRegular, Color.Black, dt.Rows.Count + 1, 8, 1);

            // These eight widths sum to 9500, with the last two wide columns taking most of the
            // space.
            table.SetColumnsWidth(new int[] { 450, 600, 700, 600, 600, 700, 3000, 2850 });
            table.SetContentAlignment(ContentAlignment.MiddleLeft);
            table.SetBorders(Color.Black, 1, true, true, true, true);

            // Row 0 is the header. It gets the bold table font and a fixed height, and data rows
            // are offset by one below it.
            table.Rows[0].SetFont(this.fontTableBold);
            table.Rows[0].SetContentAlignment(ContentAlignment.MiddleLeft);
            table.Rows[0].SetRowHeight(200);
            for (int i = 0; i < 8; i++)
            {
                table.Rows[0][i].SetBorders(Color.DarkGray, 1, true, true, true, true);
                table.Rows[0][i].SetCellPadding(20);
                table.Rows[0][i].Write(dt.Columns[i].ColumnName);
            }

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                table.Rows[i + 1].SetFont(this.fontTableRegular);
                for (int j = 0; j < 8; j++)
                {
                    table.Rows[i + 1][j].SetBorders(Color.DarkGray, 1, true, true, true, true);
                    table.Rows[i + 1][j].SetCellPadding(20);
                    // ToString turns DBNull values into empty cells rather than failing.
                    table.Rows[i + 1][j].Write(dt.Rows[i][j].ToString());
                }
            }

            table.SaveToDocument(9800, 0);
        }

        /// <summary>
        /// Inserts the image at path, or writes "(zie bijlage)" in its place when the file does not
        /// exist. The format passed to PutImage is chosen from the file extension.
        /// </summary>
        private void addImage(string path)
        {
            if (!File.Exists(path))
            {
                doc.WriteLine("(zie bijlage)");
                return;
            }

            Bitmap bmp = new Bitmap(path);

            ImageFormat format = ImageFormat.Png;
            // EndsWith here is case-sensitive, so ".JPG", ".jpeg" or ".tif" fall through to the
            // PNG default. For example, "scan.JPG" is passed as Png.
            if (path.EndsWith(".bmp"))
            {
                format = ImageFormat.Bmp;
            }
            else if (path.EndsWith(".gif"))
            {
                format = ImageFormat.Gif;
            }
            else if (path.EndsWith(".jpg"))
            {
                format = ImageFormat.Jpeg;
            }
            else if (path.EndsWith(".tiff"))
            {
                format = ImageFormat.Tiff;
            }

            doc.PutImage(bmp, format);
            // The bitmap is disposed after insertion, which releases its lock on the source file.
            bmp.Dispose();
        }

        /// <summary>
        /// Opens the saved file through the shell's default handler for its extension. It relies on
        /// the constructor having completed SaveToFile.
        /// </summary>
        public void Show()
        {
            Process.Start(this.fileName);
        }
    }
}
