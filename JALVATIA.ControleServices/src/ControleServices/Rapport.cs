/*
 * Lays out a paginated PDF from a template. The constructor reads font sizes, fonts and a licence
 * from a configuration dictionary and loads the template file's bytes once; each addPage then
 * appends a fresh copy of that template to one growing document. The text methods write at the
 * document's current position and call calcY, which either moves the position down one line or
 * starts a new page when the step would reach bottomMargin; tables and images apply the same lower
 * bound. addPage is what adds pages and sets the body rectangle, so it comes before any writing,
 * and save comes last, stamping page numbers and writing the file.
 */
using System;
using System.IO;
using WebSupergoo.ABCpdf5;
using System.Drawing;
using MiroServices.Rapport;
using System.Data;
using System.Collections.Generic;

namespace ControleServices
{
    /// <summary>
    /// Subclasses build a report by calling the add methods in reading order; they all share
    /// theFinalDoc's position, font and rectangle, so each call depends on where the previous one
    /// left the cursor.
    /// </summary>
    public abstract class rapport
    {
        /// <summary>
        /// Holds every page of the report; all add methods draw into it and save writes it out.
        /// </summary>
        private WebSupergoo.ABCpdf5.Doc theFinalDoc;
        /// <summary>
        /// Scratch document that holds one template copy during addPage before that copy is
        /// appended.
        /// </summary>
        private WebSupergoo.ABCpdf5.Doc theDoc;

        /// <summary>
        /// Template PDF bytes are read once in the constructor, so each addPage parses from memory
        /// instead of reopening the file.
        /// </summary>
        private byte[] sjabloonData;

        private int fontSizeTitle;
        private int fontSizeSubTitle1;
        private int fontSizeSubTitle2;
        private int fontSizeLine;
        private int fontSizeReport;
        /// <summary>
        /// Extra gap added to the font size each time calcY steps down a line.
        /// </summary>
        private int lineSpacing;

        private string font;
        private string fontBold;

        public Dictionary<string, string> RapportConfiguration { get; set; }
        public string VeltenorPdfTemplate { get; set; }

        /// <summary>
        /// xPos is the left edge that text returns to after each line; yPos mirrors the last
        /// vertical position and is where addTable(DataTable) starts its table.
        /// </summary>
        public double xPos = 110;
        public double yPos = 110;
        /// <summary>
        /// Lowest Pos.Y allowed for content; below it calcY, addTable and addImage start a new
        /// page.
        /// </summary>
        private int bottomMargin = 180;
        protected string fileName;
        protected string footer = ""; 

        public rapport(Dictionary<string, string> RapportConfiguration, string VeltenorPdfTemplate)
        {
           this.RapportConfiguration = RapportConfiguration;
           this.VeltenorPdfTemplate = VeltenorPdfTemplate; 
	   
            string value = "";
            // A missing font key leaves the field null, and that null is what later reaches
            // EmbedFont.
            RapportConfiguration.TryGetValue("font", out font);
            RapportConfiguration.TryGetValue("fontBold", out fontBold);
            // This out argument overwrites value each time. A missing key gives null, and
            // int.TryParse(null) gives 0.
            RapportConfiguration.TryGetValue("fontSizeTitle", out value);
            int.TryParse(value, out fontSizeTitle);
            RapportConfiguration.TryGetValue("fontSizeSubTitle1", out value);
            int.TryParse(value, out fontSizeSubTitle1);
            RapportConfiguration.TryGetValue("fontSizeSubTitle2", out value);
            int.TryParse(value, out fontSizeSubTitle2);
            RapportConfiguration.TryGetValue("fontSizeLine", out value);
            int.TryParse(value, out fontSizeLine);
            RapportConfiguration.TryGetValue("lineSpacing", out value);
            int.TryParse(value, out lineSpacing);
            RapportConfiguration.TryGetValue("fontSizeReport", out value);
            int.TryParse(value, out fontSizeReport);


            theFinalDoc = new WebSupergoo.ABCpdf5.Doc();

            string license = "";
            RapportConfiguration.TryGetValue("License", out license);
            theFinalDoc.SetInfo(0, "License", license);

            // The whole template is read into memory; a missing path throws here from
            // FileInfo.Length.
            FileInfo file = new FileInfo(VeltenorPdfTemplate);
            long numBytes = file.Length;

            FileStream fs = new FileStream(VeltenorPdfTemplate, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            sjabloonData = br.ReadBytes((int)numBytes);
            br.Close();
        }

        public void save(string fileName)
        {
            //Footer
            theFinalDoc.Rect.SetRect(110, 130, 490, 10);
            // The footer box ends at y 140, just below the body rectangle that addPage sets, and
            // HPos 1 right-aligns the text inside it.
            theFinalDoc.FontSize = 10;
            theFinalDoc.Font = theFinalDoc.EmbedFont(font);
            theFinalDoc.HPos = 1;
            // This runs after all content, so PageCount is final; with three pages, each page gets
            // 'Pagina n van 3'.
            for (int page = 1; page <= theFinalDoc.PageCount; page++)
            {
                theFinalDoc.PageNumber = page;
                theFinalDoc.AddText("Pagina " + page + " van " + theFinalDoc.PageCount);
            }

            // Flatten merges the added content into each page before Save; Clear then discards the
            // assembled pages, so calling save again would not reproduce the report.
            theFinalDoc.Flatten();
            theFinalDoc.Save(fileName);
            theFinalDoc.Clear();
        }

        public void addPage()
        {
            // A new scratch document is made for each page and cleared once its content is
            // appended.
            theDoc = new WebSupergoo.ABCpdf5.Doc();

            string license = "";
            RapportConfiguration.TryGetValue("License", out license);
            theFinalDoc.SetInfo(0, "License", license);

            // Every page starts from the same template bytes.
            theDoc.Read(sjabloonData);

            theDoc.Flatten();
            theFinalDoc.Append(theDoc);
            theDoc.Clear();
            // Makes the appended page current so that the following text lands on it.
            theFinalDoc.PageNumber = theFinalDoc.PageCount;

            // Only the first page gets the horizontal rule.
            if (theFinalDoc.PageNumber == 1)
            {
                theFinalDoc.AddLine(100, 710, 600, 710);
            }

            // Body rectangle: on every page, content runs from y 140 up to 770.
            theFinalDoc.Rect.SetRect(110, 140, 490, 630);
        }

        /// <summary>
        /// Writes one line at the title size and then advances; the three title methods and addLine
        /// differ only in which configured size they use.
        /// </summary>
        public void addTitel(string titel, bool bold)
        {
            theFinalDoc.FontSize = fontSizeTitle;
            if (!bold)
                theFinalDoc.Font = theFinalDoc.EmbedFont(font);
            else
                theFinalDoc.Font = theFinalDoc.EmbedFont(fontBold);

            theFinalDoc.AddText(titel);

            calcY();

            // AddText leaves the cursor after the text, so X is reset to the left edge for the
            // next line.
            theFinalDoc.Pos.X = xPos;
        }

        public void addSubTitel1(string titel, bool bold)
        {
            theFinalDoc.FontSize = fontSizeSubTitle1;
            if (!bold)
                theFinalDoc.Font = theFinalDoc.EmbedFont(font);
            else
                theFinalDoc.Font = theFinalDoc.EmbedFont(fontBold);

            theFinalDoc.AddText(titel);

            calcY();

            theFinalDoc.Pos.X = xPos;
        }

        public void addSubTitel2(string titel, bool bold)
        {
            theFinalDoc.FontSize = fontSizeSubTitle2;
            if (!bold)
                theFinalDoc.Font = theFinalDoc.EmbedFont(font);
            else
                theFinalDoc.Font = theFinalDoc.EmbedFont(fontBold);

            theFinalDoc.AddText(titel);

            calcY();

            theFinalDoc.Pos.X = xPos;
        }

        public void addLine(string line, bool bold)
        {
            theFinalDoc.FontSize = fontSizeLine;
            if (!bold)
                theFinalDoc.Font = theFinalDoc.EmbedFont(font);
            else
                theFinalDoc.Font = theFinalDoc.EmbedFont(fontBold);

            theFinalDoc.AddText(line);

            calcY();

            theFinalDoc.Pos.X = xPos;
        }

        /// <summary>
        /// Adds a nine-column table with relative widths and one AddHtml row per array entry;
        /// unlike the DataTable overload, it does not compare against bottomMargin or add pages
        /// itself.
        /// </summary>
        public void addTable(string[][] values)
        {
            PDFTable table = new PDFTable(theFinalDoc, 9);
            table.SetColumnWidths(new double[] { 1, 1, 1, 1, 4, 3, 2, 1, 1 });
            table.CellPadding = 5;
            table.RepeatHeader = true;

            for (int i = 0; i < values.Length; i++)
            {
                table.NextRow();
                string[] row = values[i];
                table.AddHtml(row);
            }
        }

        public void addTable(DataTable dt)
        {
            // Limits the table to the space between the body bottom and the current yPos; if yPos
            // is 400, the rect is 260 high.
            theFinalDoc.Rect.SetRect(110, 140, 490, yPos - 140);
            PDFTable table = new PDFTable(theFinalDoc, 8);
            theFinalDoc.FontSize = fontSizeReport;

            table.SetColumnWidths(new double[] { 1, 1, 1.3, 1, 1, 1.3, 4.5, 4 });
            table.CellPadding = 5;
            table.RepeatHeader = false;

            // Works on a copy so that dropping a column leaves the caller's table intact.
            DataTable tableCopy = dt.Copy();

            // Only the ninth column is dropped; the header loop below needs at least eight
            // columns, or Columns[i] throws.
            if (tableCopy.Columns.Count > 8)
            {
                tableCopy.Columns.RemoveAt(8);
            }

            string[] columnArray = new string[8];
            for (int i = 0; i < 8; i++)
            {
                columnArray[i] = tableCopy.Columns[i].ColumnName;
            }

            // The first row holds the column names as headers; RepeatHeader is off, so they appear
            // only once.
            table.NextRow();
            table.AddHtml(columnArray);


            foreach (DataRow dr in tableCopy.Rows)
            {
                table.NextRow();
                table.AddHtml(dr.ItemArray);

                // After each row, a bottom below bottomMargin (say 172 < 180) appends a template
                // page and moves the table's next row to the new page's cursor.
                if (table.RowBottom.PosY < bottomMargin)
                {
                    addPage();
                    table.RowBottom.PageNr = theFinalDoc.PageNumber;
                    table.RowBottom.PosY = theFinalDoc.Pos.Y;

                }

            }
        }

        public void addImage(string path)
        {
            // The extension test is case-sensitive: 'photo.JPG' or a .png file gets the text
            // placeholder instead of an image.
            if (!path.EndsWith("jpg") && !path.EndsWith("bmp") && !path.EndsWith("tiff"))
            {
                addLine("(zie bijlage)", false);
                return;
            }

            if (!File.Exists(path))
            {
                addLine("(zie bijlage)", false);
                return;
            }

            // The Bitmap only sizes the layout; XImage below loads the PDF image from the file
            // again.
            Bitmap img = new Bitmap(path);

            double maxWidthHeight = 480;

            // Scales to fit a 480 square while keeping proportions: a 960x640 image gives ratio
            // 0.5 and becomes 480x320, while images already within 480 keep their size.
            if (img.Width > maxWidthHeight || img.Height > maxWidthHeight)
            {
                double ratio = 1;

                if (img.Width > img.Height)
                {
                    ratio = maxWidthHeight / img.Width;
                }
                else
                {
                    ratio = maxWidthHeight / img.Height;
                }


                Bitmap original = img;
                img = (Bitmap)img.GetThumbnailImage((int)Math.Round(img.Width * ratio), (int)Math.Round(img.Height * ratio), null, IntPtr.Zero);
                original.Dispose();
            }


            // The rect is saved and restored so that the image's rect does not constrain later
            // text.
            string orgRect = theFinalDoc.Rect.String;

            // If the image would reach bottomMargin, it goes on a new page instead.
            if (theFinalDoc.Pos.Y - img.Height <= bottomMargin)
            {
                addPage();
            }

            // The image is placed with its top at the cursor, and its pixel dimensions are used
            // directly as page units.
            yPos = theFinalDoc.Pos.Y - img.Height;
            theFinalDoc.Rect.SetRect(110, yPos, img.Width, img.Height);

            XImage theImage = new XImage();
            theImage.SetFile(path);

            theFinalDoc.AddImageObject(theImage, true);

            // The cursor moves below the image and back to the left edge.
            theFinalDoc.Pos.Y -= img.Height;
            theFinalDoc.Pos.X = xPos;

            yPos = theFinalDoc.Pos.Y;

            theFinalDoc.Rect.String = orgRect;
            img.Dispose();
        }

        private void calcY()
        {
            // Example: Pos.Y 300 with font 12 and spacing 4 gives 284, still above 180, so the
            // cursor steps down; at Pos.Y 190 the step would reach 174, so a new page is added
            // instead.
            if (theFinalDoc.Pos.Y - (theFinalDoc.FontSize + lineSpacing) > bottomMargin)
            {
                theFinalDoc.Pos.Y -= theFinalDoc.FontSize + lineSpacing;
            }
            else
            {
                addPage();
            }
            yPos = theFinalDoc.Pos.Y;
        }

        public void Show()
        {
            // Opens the saved file with the shell; the subclass must have set fileName first.
            System.Diagnostics.Process.Start(fileName);
        }
    }
}
