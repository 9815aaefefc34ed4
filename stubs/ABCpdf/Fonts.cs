// Stand-in for WebSupergoo ABCpdf's font handling (not served): font names as the reports give them
// ("Arial", "Arial Bold", ...) become numbered faces of Debian's Liberation fonts (fonts-liberation:
// Liberation Sans is the metric twin of Arial, Serif of Times New Roman, Mono of Courier New), handed
// on to PDFsharp through its IFontResolver.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace WebSupergoo.ABCpdf5
{
    internal sealed class LiberationFonts : IFontResolver
    {
        private static readonly string[] Dirs = { "/usr/share/fonts/truetype/liberation", "/usr/share/fonts/truetype/liberation2" };
        private static readonly LiberationFonts Instance = new LiberationFonts();
        private static readonly List<Tuple<string, XFontStyleEx>> Faces = new List<Tuple<string, XFontStyleEx>>();
        private static readonly object Gate = new object();

        /// <summary>Makes this the font resolver of PDFsharp, once, before any font is used.</summary>
        internal static void Install()
        {
            lock (Gate)
                if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = Instance;
        }

        /// <summary>The id (from 1) of the face a font name asks for.</summary>
        internal static int Id(string name)
        {
            string n = (name ?? "").ToLowerInvariant();
            var style = (n.Contains("bold") ? XFontStyleEx.Bold : 0) | (n.Contains("italic") || n.Contains("oblique") ? XFontStyleEx.Italic : 0);
            var face = Tuple.Create(Family(n), style);
            lock (Gate)
            {
                int i = Faces.IndexOf(face);
                if (i < 0) { Faces.Add(face); i = Faces.Count - 1; }
                return i + 1;
            }
        }

        internal static XFont Font(int id, double size)
        {
            Tuple<string, XFontStyleEx> face;
            lock (Gate) face = id >= 1 && id <= Faces.Count ? Faces[id - 1] : null;
            if (face == null) throw new ArgumentException("No font with id " + id + ": take one from EmbedFont.");
            return new XFont(face.Item1, size, face.Item2, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }

        private static string Family(string n) =>
            n.Contains("courier") || n.Contains("mono") ? "Liberation Mono"
            : (n.Contains("times") || n.Contains("serif")) && !n.Contains("sans") ? "Liberation Serif"
            : "Liberation Sans";

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string style = isBold && isItalic ? "BoldItalic" : isBold ? "Bold" : isItalic ? "Italic" : "Regular";
            return new FontResolverInfo(Family(familyName.ToLowerInvariant()).Replace(" ", "") + "-" + style);
        }

        public byte[] GetFont(string faceName)
        {
            string file = Dirs.Select(d => Path.Combine(d, faceName + ".ttf")).FirstOrDefault(File.Exists);
            if (file == null) throw new FileNotFoundException(faceName + ".ttf not found in " + string.Join(" or ", Dirs) + ": install Debian's fonts-liberation.");
            return File.ReadAllBytes(file);
        }
    }
}
