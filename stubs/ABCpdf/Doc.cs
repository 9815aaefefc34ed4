// Stand-in for WebSupergoo ABCpdf's Doc (a commercial PDF library, not served): the members the PDF
// reports (ControleServices/Rapport.cs) and the project's PDFTable call, handed on to PDFsharp.
// Coordinates are points with the origin at the bottom left of the page. Drawing on a page stays open
// until Flatten, Append or Save fixes it into the page. SetInfo's "License" accepts no key and unlocks
// nothing.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace WebSupergoo.ABCpdf5
{
    public class Doc
    {
        private const double Slack = 0.01;
        private static readonly XGraphics Measure;

        private PdfDocument pdf = new PdfDocument();
        private readonly Dictionary<PdfPage, XGraphics> drawing = new Dictionary<PdfPage, XGraphics>();
        private int pageNumber;

        static Doc()
        {
            LiberationFonts.Install();
            Measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
        }

        /// <summary>An empty document (no page yet) whose Rect is an A4 page.</summary>
        public Doc()
        {
            Pos = new DocPos();
            Rect = new DocRect(Pos);
            Rect.SetRect(0, 0, 595, 842);
            Font = EmbedFont("Arial");
        }

        public DocPos Pos { get; }
        public DocRect Rect { get; }
        public double FontSize { get; set; } = 10;
        /// <summary>A font id from EmbedFont.</summary>
        public int Font { get; set; }
        /// <summary>Where each line sits across the room it has: 0 at the left, 0.5 in the middle, 1 at the right.</summary>
        public double HPos { get; set; }
        public int PageCount => pdf.PageCount;

        /// <summary>The page drawn on, from 1; choosing one puts Pos at the top left of Rect.</summary>
        public int PageNumber
        {
            get => pageNumber;
            set
            {
                if (value < 1 || value > PageCount) throw new ArgumentOutOfRangeException(nameof(value), "No page " + value + " in a document of " + PageCount + " pages.");
                pageNumber = value;
                Pos.X = Rect.Left;
                Pos.Y = Rect.Top;
            }
        }

        /// <summary>Only "License" is set by the reports; this stand-in takes no key and unlocks nothing.</summary>
        public void SetInfo(int id, string type, string info)
        {
            if (type != "License") throw new NotSupportedException("SetInfo(" + type + ") is not part of this stand-in.");
        }

        /// <summary>The id of the face a name asks for ("Arial", "Arial Bold", "Times Italic", ...).</summary>
        public int EmbedFont(string name) => LiberationFonts.Id(name);

        /// <summary>Adds a blank page, the size of the current one, after the last and draws on it.</summary>
        public void AddPage()
        {
            PdfPage current = pageNumber > 0 ? Page : null;
            PdfPage page = pdf.AddPage();
            if (current != null) { page.Width = current.Width; page.Height = current.Height; }
            PageNumber = PageCount;
        }

        /// <summary>
        /// Writes text from Pos, wrapped at the right of Rect (later lines start at its left), one line
        /// every FontSize, and stops at the bottom of Rect. Pos ends after the last line written, at its top.
        /// </summary>
        public void AddText(string text)
        {
            if (string.IsNullOrEmpty(text) || FontSize <= 0) return;
            XFont font = LiberationFonts.Font(Font, FontSize);
            XGraphics g = Graphics();
            double pageHeight = Page.Height.Point;
            double ascent = Math.Abs(font.Metrics.Ascent), descent = Math.Abs(font.Metrics.Descent);
            double baseline = FontSize * ascent / (ascent + descent);
            List<string> lines = Lines(text, font, Rect.Right - Pos.X, Rect.Width);
            for (int i = 0; i < lines.Count; i++)
            {
                double top = i == 0 ? Pos.Y : Pos.Y - FontSize;
                if (top - FontSize < Rect.Bottom - Slack) break;
                double left = i == 0 ? Pos.X : Rect.Left;
                double width = Measure.MeasureString(lines[i], font).Width;
                double x = left + HPos * Math.Max(0, Rect.Right - left - width);
                if (lines[i].Length > 0)
                    g.DrawString(lines[i], font, XBrushes.Black, x, pageHeight - (top - baseline), XStringFormats.BaseLineLeft);
                Pos.X = x + width;
                Pos.Y = top;
            }
        }

        /// <summary>The height AddText would fill with this text, in the current Font and FontSize, in a given width.</summary>
        public double TextHeight(string text, double width) =>
            string.IsNullOrEmpty(text) || FontSize <= 0 ? 0 : Lines(text, LiberationFonts.Font(Font, FontSize), width, width).Count * FontSize;

        public void AddLine(double x1, double y1, double x2, double y2)
        {
            double h = Page.Height.Point;
            Graphics().DrawLine(XPens.Black, x1, h - y1, x2, h - y2);
        }

        /// <summary>Draws the image filling Rect; the flag is taken as given and changes nothing here.</summary>
        public void AddImageObject(XImage image, bool transparent)
        {
            if (image?.Data == null) throw new ArgumentException("The image has no file: call SetFile first.");
            var picture = PdfSharp.Drawing.XImage.FromStream(new MemoryStream(image.Data));
            Graphics().DrawImage(picture, Rect.Left, Page.Height.Point - Rect.Top, Rect.Width, Rect.Height);
        }

        /// <summary>Replaces the document by the PDF in data; its first page becomes current and Rect its page.</summary>
        public void Read(byte[] data)
        {
            Finish();
            pdf = PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Modify);
            pageNumber = 0;
            if (PageCount == 0) return;
            pageNumber = 1;
            Rect.SetRect(0, 0, Page.Width.Point, Page.Height.Point);
        }

        /// <summary>Adds copies of all pages of another document after the last page.</summary>
        public void Append(Doc other)
        {
            if (other.PageCount == 0) return;
            using (PdfDocument source = PdfReader.Open(new MemoryStream(other.Bytes()), PdfDocumentOpenMode.Import))
                foreach (PdfPage page in source.Pages) pdf.AddPage(page);
            if (pageNumber == 0) pageNumber = 1;
        }

        /// <summary>Fixes everything drawn so far into its page.</summary>
        public void Flatten() => Finish();

        public void Save(string path) => File.WriteAllBytes(path, Bytes());

        /// <summary>Drops all pages; the document is empty again.</summary>
        public void Clear()
        {
            Finish();
            pdf = new PdfDocument();
            pageNumber = 0;
            Rect.SetRect(0, 0, 595, 842);
        }

        private PdfPage Page => pageNumber > 0 ? pdf.Pages[pageNumber - 1]
            : throw new InvalidOperationException("The document has no page yet: Read, Append or AddPage first.");

        private XGraphics Graphics()
        {
            PdfPage page = Page;
            if (!drawing.TryGetValue(page, out XGraphics g))
                drawing[page] = g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            return g;
        }

        private void Finish()
        {
            foreach (XGraphics g in drawing.Values) g.Dispose();
            drawing.Clear();
        }

        /// <summary>The document as a PDF file; it is read back so that drawing can go on.</summary>
        private byte[] Bytes()
        {
            if (PageCount == 0) throw new InvalidOperationException("A document without pages cannot be written.");
            Finish();
            byte[] data;
            using (var ms = new MemoryStream()) { pdf.Save(ms, false); data = ms.ToArray(); }
            pdf = PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Modify);
            return data;
        }

        /// <summary>Splits text into lines: the first as wide as first, the rest as wide as width.</summary>
        private static List<string> Lines(string text, XFont font, double first, double width)
        {
            var lines = new List<string>();
            bool Fits(string s) => Measure.MeasureString(s, font).Width <= (lines.Count == 0 ? first : width) + Slack;
            foreach (string paragraph in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (Fits(next)) { line = next; continue; }
                    // The word goes to a new line (a first line with little room may stay empty).
                    if (line.Length > 0 || (lines.Count == 0 && first < width - Slack)) lines.Add(line);
                    line = word;
                    // A word wider than a whole line is broken between characters.
                    while (line.Length > 1 && !Fits(line))
                    {
                        int n = line.Length - 1;
                        while (n > 1 && !Fits(line.Substring(0, n))) n--;
                        lines.Add(line.Substring(0, n));
                        line = line.Substring(n);
                    }
                }
                lines.Add(line);
            }
            return lines;
        }
    }
}
