// Stand-in for Gios Word's WordDocument (an RTF document library, not served): the members
// ControleServices/RapportWord.cs calls. It writes the RTF itself (text, tables, PNG and JPEG pictures,
// a page-number footer) and hands pictures to System.Drawing for encoding only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Gios.Word
{
    public enum WordDocumentFormat { A4 }

    public enum WordTextAlign { Left }

    public class WordDocument
    {
        // A4 in twips (1/20 point), with margins that leave 9906 twips across for text and tables.
        private const int PaperWidth = 11906, PaperHeight = 16838, MarginSide = 1000, MarginTopBottom = 1134;
        internal const int TextWidth = PaperWidth - 2 * MarginSide;

        private readonly StringBuilder body = new StringBuilder();
        private readonly List<string> fonts = new List<string>();
        private readonly List<Color> colors = new List<Color>();
        private Font font = new Font("Arial", 10);
        private WordTextAlign align = WordTextAlign.Left;
        private int firstPageNumber;

        /// <summary>A4 is the only format, so the page size is fixed.</summary>
        public WordDocument(WordDocumentFormat format) { }

        /// <summary>Puts the page number in the footer of every page, counting from the given number.</summary>
        public void SetPageNumbering(int firstPage) => firstPageNumber = firstPage;

        /// <summary>The font (family, size, bold, italic, underline) of the lines written after it.</summary>
        public void SetFont(Font font) => this.font = font;

        public void SetTextAlign(WordTextAlign align) => this.align = align;

        public void WriteLine() => WriteLine("");

        /// <summary>Writes the text as one paragraph.</summary>
        public void WriteLine(string text) =>
            body.Append(@"{\pard\plain").Append(Align(align)).Append(CharFormat(font, Color.Black)).Append(' ').Append(Escape(text)).Append("\\par}\r\n");

        /// <summary>A table of rows by columns in the given font, each cell with borders of the given colour and width (points).</summary>
        public WordTable NewTable(Font font, Color borderColor, int rows, int columns, int borderWidth) =>
            new WordTable(this, font, borderColor, rows, columns, borderWidth);

        /// <summary>Writes the picture as a paragraph of its own: JPEG as such, anything else as PNG; no wider than the text.</summary>
        public void PutImage(Image image, ImageFormat format)
        {
            bool jpeg = format != null && format.Guid == ImageFormat.Jpeg.Guid;
            byte[] data;
            using (var ms = new MemoryStream()) { image.Save(ms, jpeg ? ImageFormat.Jpeg : ImageFormat.Png); data = ms.ToArray(); }
            double dpi = image.HorizontalResolution > 0 ? image.HorizontalResolution : 96;
            double width = image.Width * 1440 / dpi, height = image.Height * 1440 / dpi, scale = Math.Min(1, TextWidth / width);
            body.Append(@"{\pard\plain\ql{\pict").Append(jpeg ? @"\jpegblip" : @"\pngblip")
                .Append(@"\picw").Append(image.Width).Append(@"\pich").Append(image.Height)
                .Append(@"\picwgoal").Append((int)(width * scale)).Append(@"\pichgoal").Append((int)(height * scale)).Append("\r\n");
            for (int i = 0; i < data.Length; i++)
            {
                body.Append(data[i].ToString("x2"));
                if (i % 64 == 63) body.Append("\r\n");
            }
            body.Append("}\\par}\r\n");
        }

        /// <summary>Writes the document as an RTF file, replacing any file there.</summary>
        public void SaveToFile(string path)
        {
            var rtf = new StringBuilder();
            int defaultFont = FontIndex("Arial");
            rtf.Append(@"{\rtf1\ansi\ansicpg1252\deff").Append(defaultFont).Append(@"\uc1").Append("\r\n{\\fonttbl");
            for (int i = 0; i < fonts.Count; i++) rtf.Append(@"{\f").Append(i).Append(@"\fnil\fcharset0 ").Append(Escape(fonts[i])).Append(";}");
            rtf.Append("}\r\n{\\colortbl;");
            foreach (Color c in colors) rtf.Append(@"\red").Append(c.R).Append(@"\green").Append(c.G).Append(@"\blue").Append(c.B).Append(';');
            rtf.Append("}\r\n\\paperw").Append(PaperWidth).Append(@"\paperh").Append(PaperHeight)
                .Append(@"\margl").Append(MarginSide).Append(@"\margr").Append(MarginSide)
                .Append(@"\margt").Append(MarginTopBottom).Append(@"\margb").Append(MarginTopBottom).Append("\r\n\\sectd");
            if (firstPageNumber > 0)
                rtf.Append(@"\pgnstarts").Append(firstPageNumber).Append(@"\pgnrestart{\footer\pard\plain\qc\f").Append(defaultFont)
                    .Append(@"\fs18{\field{\*\fldinst PAGE }{\fldrslt ").Append(firstPageNumber).Append("}}\\par}");
            rtf.Append("\r\n").Append(body).Append("}\r\n");
            File.WriteAllText(path, rtf.ToString(), Encoding.ASCII);
        }

        internal void Append(string rtf) => body.Append(rtf);

        /// <summary>RTF character formatting for a font and a text colour.</summary>
        internal string CharFormat(Font f, Color color) =>
            @"\f" + FontIndex(string.IsNullOrEmpty(f.OriginalFontName) ? f.Name : f.OriginalFontName) + @"\fs" + (int)Math.Round(f.SizeInPoints * 2) + @"\cf" + ColorIndex(color)
            + (f.Bold ? @"\b" : "") + (f.Italic ? @"\i" : "") + (f.Underline ? @"\ul" : "") + (f.Strikeout ? @"\strike" : "");

        internal int ColorIndex(Color color)
        {
            int i = colors.FindIndex(c => c.ToArgb() == color.ToArgb());
            if (i < 0) { colors.Add(color); i = colors.Count - 1; }
            return i + 1;
        }

        // Left is the only alignment there is.
        private static string Align(WordTextAlign align) => @"\ql";

        /// <summary>Text as RTF: control characters escaped, line breaks as \line, other than ASCII as \u.</summary>
        internal static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char ch in (text ?? "").Replace("\r\n", "\n"))
            {
                if (ch == '\\' || ch == '{' || ch == '}') sb.Append('\\').Append(ch);
                else if (ch == '\n' || ch == '\r') sb.Append(@"\line ");
                else if (ch == '\t') sb.Append(@"\tab ");
                else if (ch < 32) continue;
                else if (ch < 128) sb.Append(ch);
                else sb.Append(@"\u").Append((short)ch).Append('?');
            }
            return sb.ToString();
        }

        private int FontIndex(string family)
        {
            int i = fonts.FindIndex(f => string.Equals(f, family, StringComparison.OrdinalIgnoreCase));
            if (i < 0) { fonts.Add(family); i = fonts.Count - 1; }
            return i;
        }
    }
}
