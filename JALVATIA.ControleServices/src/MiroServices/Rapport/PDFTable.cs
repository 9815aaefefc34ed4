using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using WebSupergoo.ABCpdf5;

namespace MiroServices.Rapport
{
    /// <summary>A place in a document: a page (from 1) and a height on it, in points from the bottom.</summary>
    public class TablePosition
    {
        public int PageNr { get; set; }
        public double PosY { get; set; }
    }

    /// <summary>
    /// A table for the PDF reports. Rows follow each other downward from where the document's Pos was
    /// when the table was made, across the width of the document's Rect, each as tall as its fullest
    /// cell. A row that does not fit above the bottom of Rect goes to the next page (a new blank one
    /// after the last), under the header (the first row) again when RepeatHeader is set. After each row
    /// Pos is at the left of Rect, just below the table.
    /// </summary>
    public class PDFTable
    {
        private const double Slack = 0.01;
        private readonly Doc doc;
        private readonly int columns;
        private double[] widths;
        private string[] header;
        private int rows;
        private bool written;

        public PDFTable(Doc doc, int columns)
        {
            if (columns < 1) throw new ArgumentOutOfRangeException(nameof(columns), "A table has at least one column.");
            this.doc = doc ?? throw new ArgumentNullException(nameof(doc));
            this.columns = columns;
            widths = Enumerable.Repeat(1.0, columns).ToArray();
            RowBottom = new TablePosition { PageNr = doc.PageNumber, PosY = doc.Pos.Y };
        }

        /// <summary>Room between a cell's border and its text, in points.</summary>
        public double CellPadding { get; set; }
        public bool RepeatHeader { get; set; }
        /// <summary>Where the last row ends and the next one begins; a caller may move it, say to a new page.</summary>
        public TablePosition RowBottom { get; }

        /// <summary>Relative widths, one a column; the table spans the width of Rect.</summary>
        public void SetColumnWidths(double[] relative)
        {
            if (relative == null || relative.Length != columns || relative.Any(w => !(w > 0)))
                throw new ArgumentException("Give " + columns + " widths above 0.", nameof(relative));
            widths = (double[])relative.Clone();
        }

        public void NextRow()
        {
            rows++;
            written = false;
        }

        /// <summary>
        /// Writes the cells of the row begun by NextRow, one a column; missing cells stay empty and extra
        /// ones are left out. A cell is its text (null and DBNull are empty), with &lt;br&gt; as a line
        /// break and HTML entities decoded.
        /// </summary>
        public void AddHtml(object[] cells)
        {
            if (rows == 0 || written) throw new InvalidOperationException("Begin each row with NextRow.");
            string[] texts = Enumerable.Range(0, columns).Select(i => cells != null && i < cells.Length ? Text(cells[i]) : "").ToArray();
            if (rows == 1) header = texts;
            doc.PageNumber = RowBottom.PageNr;
            double top = RowBottom.PosY, height = Height(texts);
            if (top - height < doc.Rect.Bottom - Slack && top < doc.Rect.Top - Slack)
            {
                if (doc.PageNumber < doc.PageCount) doc.PageNumber++;
                else doc.AddPage();
                top = doc.Rect.Top;
                if (RepeatHeader && rows > 1)
                {
                    double headerHeight = Height(header);
                    Draw(header, top, headerHeight);
                    top -= headerHeight;
                }
            }
            Draw(texts, top, height);
            written = true;
            RowBottom.PageNr = doc.PageNumber;
            RowBottom.PosY = top - height;
            doc.Pos.X = doc.Rect.Left;
            doc.Pos.Y = top - height;
        }

        private double Height(string[] texts) =>
            2 * CellPadding + texts.Select((t, i) => doc.TextHeight(t, Width(i) - 2 * CellPadding)).Concat(new[] { doc.FontSize }).Max();

        private double Width(int column) => doc.Rect.Width * widths[column] / widths.Sum();

        /// <summary>Draws one row with its borders, from top down by height, and puts Rect and HPos back.</summary>
        private void Draw(string[] texts, double top, double height)
        {
            string rect = doc.Rect.String;
            double hpos = doc.HPos, left = doc.Rect.Left, right = doc.Rect.Right, bottom = top - height, x = left;
            double[] w = Enumerable.Range(0, columns).Select(Width).ToArray();
            doc.HPos = 0;
            for (int i = 0; i < columns; i++)
            {
                doc.Rect.SetRect(x + CellPadding, bottom + CellPadding, Math.Max(0, w[i] - 2 * CellPadding), Math.Max(0, height - 2 * CellPadding));
                doc.AddText(texts[i]);
                doc.AddLine(x, top, x, bottom);
                x += w[i];
            }
            doc.AddLine(right, top, right, bottom);
            doc.AddLine(left, top, right, top);
            doc.AddLine(left, bottom, right, bottom);
            doc.Rect.String = rect;
            doc.HPos = hpos;
        }

        private static string Text(object cell)
        {
            if (cell == null || cell is DBNull) return "";
            string text = Convert.ToString(cell, CultureInfo.CurrentCulture);
            return WebUtility.HtmlDecode(Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase));
        }
    }
}
