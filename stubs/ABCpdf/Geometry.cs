// Stand-in for WebSupergoo ABCpdf's drawing position and drawing rectangle (not served): the members
// the PDF reports and PDFTable call, in points with the origin at the bottom left of the page. Doc
// hands the drawing on to PDFsharp.
using System;
using System.Globalization;
using System.Linq;

namespace WebSupergoo.ABCpdf5
{
    /// <summary>Where the next AddText starts: X from the left, Y the top of the line.</summary>
    public class DocPos
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>The area that text and images go into.</summary>
    public class DocRect
    {
        private readonly DocPos pos;

        internal DocRect(DocPos pos) { this.pos = pos; }

        // Read by PDFTable, which lays its rows out inside the rect.
        public double Left { get; private set; }
        public double Bottom { get; private set; }
        public double Width { get; private set; }
        internal double Height { get; private set; }
        public double Right => Left + Width;
        public double Top => Bottom + Height;

        /// <summary>Sets the area and puts the position at its top left.</summary>
        public void SetRect(double x, double y, double width, double height)
        {
            Set(x, y, width, height);
            pos.X = Left;
            pos.Y = Top;
        }

        /// <summary>"x y width height", to save and restore the area; restoring leaves the position where it is.</summary>
        public string String
        {
            get => string.Join(" ", new[] { Left, Bottom, Width, Height }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
            set
            {
                double[] v = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                if (v.Length != 4) throw new FormatException("A rect string has four numbers: x y width height.");
                Set(v[0], v[1], v[2], v[3]);
            }
        }

        private void Set(double x, double y, double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("A rect has no negative width or height.");
            Left = x; Bottom = y; Width = width; Height = height;
        }
    }
}
