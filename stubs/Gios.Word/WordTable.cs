// Stand-in for Gios Word's WordTable, WordRow and WordCell (an RTF document library, not served): the
// members ControleServices/RapportWord.cs calls. SaveToDocument writes the table as RTF rows into its
// WordDocument; widths, heights and padding are in twips (1/20 point), border widths in points.
using System;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Gios.Word
{
    public class WordTable
    {
        private readonly WordDocument doc;
        private int[] widths;

        internal WordTable(WordDocument doc, Font font, Color borderColor, int rows, int columns, int borderWidth)
        {
            this.doc = doc;
            Rows = Enumerable.Range(0, rows).Select(_ => new WordRow(font, columns)).ToArray();
            SetBorders(borderColor, borderWidth, true, true, true, true);
        }

        public WordRow[] Rows { get; }

        public void SetColumnsWidth(int[] widths) => this.widths = (int[])widths.Clone();

        public void SetContentAlignment(ContentAlignment alignment)
        {
            foreach (WordRow row in Rows) row.SetContentAlignment(alignment);
        }

        public void SetBorders(Color color, int width, bool left, bool top, bool right, bool bottom)
        {
            foreach (WordCell cell in Rows.SelectMany(r => r.Cells)) cell.SetBorders(color, width, left, top, right, bottom);
        }

        /// <summary>
        /// Writes the table into the document at this point, indented by left. Columns take the widths
        /// given to SetColumnsWidth, or else share width equally.
        /// </summary>
        public void SaveToDocument(int width, int left)
        {
            var rtf = new StringBuilder();
            foreach (WordRow row in Rows)
            {
                rtf.Append(@"\trowd\trgaph0\trleft").Append(left);
                if (row.Height > 0) rtf.Append(@"\trrh").Append(row.Height);
                int x = left;
                for (int i = 0; i < row.Cells.Length; i++)
                {
                    x += widths != null && i < widths.Length ? widths[i] : width / row.Cells.Length;
                    rtf.Append(row.Cells[i].Definition(doc)).Append(@"\cellx").Append(x);
                }
                rtf.Append("\r\n");
                foreach (WordCell cell in row.Cells)
                    rtf.Append(@"\pard\intbl\plain").Append(cell.Paragraph()).Append('{').Append(doc.CharFormat(row.Font, Color.Black))
                        .Append(' ').Append(WordDocument.Escape(cell.Text)).Append(@"}\cell").Append("\r\n");
                rtf.Append("\\row\r\n");
            }
            doc.Append(rtf.Append("\\pard\r\n").ToString());
        }
    }

    public class WordRow
    {
        internal WordRow(Font font, int columns)
        {
            Font = font;
            Cells = Enumerable.Range(0, columns).Select(_ => new WordCell()).ToArray();
        }

        internal Font Font { get; private set; }
        internal int Height { get; private set; }
        internal WordCell[] Cells { get; }

        public WordCell this[int column] => Cells[column];

        public void SetFont(Font font) => Font = font;

        public void SetContentAlignment(ContentAlignment alignment)
        {
            foreach (WordCell cell in Cells) cell.Alignment = alignment;
        }

        /// <summary>The least height of the row, in twips.</summary>
        public void SetRowHeight(int height) => Height = height;
    }

    public class WordCell
    {
        private Color borderColor;
        private int borderWidth, padding;
        private bool left, top, right, bottom;

        internal ContentAlignment Alignment { get; set; } = ContentAlignment.TopLeft;
        internal string Text { get; private set; } = "";

        /// <summary>Borders of the given colour and width (points) on the sides that are true.</summary>
        public void SetBorders(Color color, int width, bool left, bool top, bool right, bool bottom)
        {
            borderColor = color; borderWidth = width;
            this.left = left; this.top = top; this.right = right; this.bottom = bottom;
        }

        /// <summary>Room between the borders and the text on every side, in twips.</summary>
        public void SetCellPadding(int padding) => this.padding = padding;

        public void Write(string text) => Text += text;

        internal string Definition(WordDocument doc)
        {
            int a = (int)Alignment;
            var rtf = new StringBuilder(a >= 256 ? @"\clvertalb" : a >= 16 ? @"\clvertalc" : @"\clvertalt");
            foreach (var side in new[] { Tuple.Create(left, "l"), Tuple.Create(top, "t"), Tuple.Create(right, "r"), Tuple.Create(bottom, "b") })
            {
                if (side.Item1 && borderWidth > 0)
                    rtf.Append(@"\clbrdr").Append(side.Item2).Append(@"\brdrs\brdrw").Append(Math.Min(75, borderWidth * 20)).Append(@"\brdrcf").Append(doc.ColorIndex(borderColor));
                if (padding > 0) rtf.Append(@"\clpad").Append(side.Item2).Append(padding).Append(@"\clpadf").Append(side.Item2).Append('3');
            }
            return rtf.ToString();
        }

        /// <summary>Left, centre or right, from the content alignment.</summary>
        internal string Paragraph()
        {
            const ContentAlignment center = ContentAlignment.TopCenter | ContentAlignment.MiddleCenter | ContentAlignment.BottomCenter;
            const ContentAlignment right = ContentAlignment.TopRight | ContentAlignment.MiddleRight | ContentAlignment.BottomRight;
            return (Alignment & center) != 0 ? @"\qc" : (Alignment & right) != 0 ? @"\qr" : @"\ql";
        }
    }
}
