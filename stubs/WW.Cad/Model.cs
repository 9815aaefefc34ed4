// Stand-in for WW.Cad (a commercial DXF library, not served anywhere): the model types that
// SharpMap.Providers/src/Data/Providers/DxfProvider.cs uses, filled by DxfReader, which reads ASCII DXF.
// Written from DxfProvider's calls only. Coordinates are as stored in the file: WCS for LINE,
// POINT and 3D polylines, the entity's OCS for ARC, CIRCLE, INSERT, TEXT and 2D polylines
// (which is the WCS for the usual extrusion 0,0,1). Arc angles are in radians.
using System;
using System.Collections.Generic;
using WW.Cad.Model.Tables;
using WW.Collections.Generic;

namespace WW.Collections.Generic
{
    /// <summary>An indexed, enumerable list of the model's items (entities, vertices, attributes).</summary>
    public class ItemList<T> : System.Collections.ObjectModel.Collection<T>
    {
    }
}

namespace WW.Cad.Model
{
    /// <summary>A point or vector of three coordinates.</summary>
    public struct Coord3D
    {
        public Coord3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    /// <summary>A DXF colour: an AutoCAD Color Index (group 62) or a true colour (group 420).</summary>
    public struct EntityColor
    {
        internal const short ByBlockIndex = 0, ByLayerIndex = 256;
        private readonly short index;
        private readonly int rgb; // 0x00RRGGBB when true colour, -1 otherwise

        internal EntityColor(short index, int rgb) { this.index = index; this.rgb = rgb; }
        internal static EntityColor FromIndex(short index) { return new EntityColor(index, -1); }
        internal static readonly EntityColor ByLayer = FromIndex(ByLayerIndex);
        internal bool IsByLayer { get { return rgb < 0 && index == ByLayerIndex; } }
        internal short Index { get { return index; } }

        /// <summary>The colour as 32-bit ARGB (alpha 255). BYBLOCK and BYLAYER that could not be
        /// resolved give colour 7 (white).</summary>
        public int ToArgb()
        {
            if (rgb >= 0) return unchecked((int)0xFF000000) | (rgb & 0xFFFFFF);
            int i = Math.Abs((int)index);
            return unchecked((int)0xFF000000) | AciToRgb(i >= 1 && i <= 255 ? i : 7);
        }

        // The standard AutoCAD Color Index palette.
        private static int AciToRgb(int i)
        {
            switch (i)
            {
                case 1: return 0xFF0000; case 2: return 0xFFFF00; case 3: return 0x00FF00;
                case 4: return 0x00FFFF; case 5: return 0x0000FF; case 6: return 0xFF00FF;
                case 7: return 0xFFFFFF; case 8: return 0x808080; case 9: return 0xC0C0C0;
            }
            if (i >= 250)
            {
                int g = new[] { 51, 80, 105, 130, 190, 255 }[i - 250];
                return (g << 16) | (g << 8) | g;
            }
            // 10..249: hue in steps of 15 degrees; in each group of ten, five brightness levels,
            // each full (even) or pale (odd).
            double hue = (i / 10 - 1) * 15.0;
            double v = new[] { 1.0, 0.65, 0.5, 0.3, 0.15 }[(i % 10) / 2];
            double s = (i % 2 == 0) ? 1.0 : 0.5;
            int sector = (int)(hue / 60) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);
            double p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            double r, gr, b;
            switch (sector)
            {
                case 0: r = v; gr = t; b = p; break;
                case 1: r = q; gr = v; b = p; break;
                case 2: r = p; gr = v; b = t; break;
                case 3: r = p; gr = q; b = v; break;
                case 4: r = t; gr = p; b = v; break;
                default: r = v; gr = p; b = q; break;
            }
            return ((int)(r * 255) << 16) | ((int)(gr * 255) << 8) | (int)(b * 255);
        }
    }

    /// <summary>The header variables that are read: $EXTMIN and $EXTMAX (computed from the
    /// entities when the file has none).</summary>
    public class DxfHeader
    {
        public Coord3D ExtMin { get; internal set; }
        public Coord3D ExtMax { get; internal set; }
        internal bool HasExtents;
    }

    /// <summary>A drawing read from a DXF file: its header and the entities of its ENTITIES section,
    /// in file order.</summary>
    public class DxfModel
    {
        private readonly DxfHeader header = new DxfHeader();
        private readonly ItemList<Entities.DxfEntity> entities = new ItemList<Entities.DxfEntity>();
        internal readonly Dictionary<string, DxfLayer> Layers =
            new Dictionary<string, DxfLayer>(StringComparer.OrdinalIgnoreCase);

        public DxfHeader Header { get { return header; } }
        public ItemList<Entities.DxfEntity> Entities { get { return entities; } }
    }
}

namespace WW.Cad.Model.Tables
{
    /// <summary>A layer of the LAYER table (or named by an entity only).</summary>
    public class DxfLayer
    {
        internal DxfLayer(string name, EntityColor color) { Name = name; Color = color; }
        public string Name { get; private set; }
        internal EntityColor Color;
    }
}

namespace WW.Cad.Model.Entities
{
    /// <summary>Base of all entities: DXF type name, layer and colour.</summary>
    public abstract class DxfEntity
    {
        private EntityColor color = EntityColor.ByLayer;

        /// <summary>The DXF type name, e.g. "LINE", "POLYLINE", "INSERT".</summary>
        public abstract string EntityType { get; }
        public DxfLayer Layer { get; internal set; }

        /// <summary>The colour the entity is drawn with: its own, or its layer's when BYLAYER.</summary>
        public EntityColor Color
        {
            get { return color.IsByLayer && Layer != null ? Layer.Color : color; }
            internal set { color = value; }
        }
    }

    public class DxfLine : DxfEntity
    {
        public override string EntityType { get { return "LINE"; } }
        public Coord3D Start { get; internal set; }
        public Coord3D End { get; internal set; }
    }

    public class DxfPoint : DxfEntity
    {
        public override string EntityType { get { return "POINT"; } }
        public Coord3D Position { get; internal set; }
    }

    public class DxfCircle : DxfEntity
    {
        public override string EntityType { get { return "CIRCLE"; } }
        public Coord3D Center { get; internal set; }
        public double Radius { get; internal set; }
    }

    public class DxfArc : DxfEntity
    {
        public override string EntityType { get { return "ARC"; } }
        public Coord3D Center { get; internal set; }
        public double Radius { get; internal set; }
        /// <summary>Start angle in radians, counter-clockwise from the X axis.</summary>
        public double StartAngle { get; internal set; }
        /// <summary>End angle in radians, counter-clockwise from the X axis.</summary>
        public double EndAngle { get; internal set; }
    }

    public class DxfText : DxfEntity
    {
        public override string EntityType { get { return "TEXT"; } }
        internal Coord3D Position;
    }

    /// <summary>An ATTRIB that follows an INSERT.</summary>
    public class DxfAttribute : DxfEntity
    {
        public override string EntityType { get { return "ATTRIB"; } }
        public string TagString { get; internal set; }
        public string Value { get; internal set; }
    }

    public class DxfInsert : DxfEntity
    {
        private readonly ItemList<DxfAttribute> attributes = new ItemList<DxfAttribute>();
        public override string EntityType { get { return "INSERT"; } }
        public Coord3D InsertionPoint { get; internal set; }
        public ItemList<DxfAttribute> Attributes { get { return attributes; } }
    }

    /// <summary>A vertex of a 2D polyline; Bulge is the tangent of a quarter of the included angle
    /// of the arc to the next vertex (0 for a straight segment, negative for clockwise).</summary>
    public class DxfVertex2D
    {
        public DxfVertex2D(double x, double y) { X = x; Y = y; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Bulge { get; internal set; }
    }

    public class DxfVertex3D
    {
        internal DxfVertex3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        internal readonly double Z;
    }

    /// <summary>Curve type of a spline-fit POLYLINE (group 75).</summary>
    public enum PolylineSplineType
    {
        None = 0,
        QuadraticBSpline = 5,
        CubicBSpline = 6,
        Bezier = 8,
    }

    /// <summary>A POLYLINE that is neither 3D nor a mesh.</summary>
    public class DxfPolyline2D : DxfEntity
    {
        private readonly ItemList<DxfVertex2D> vertices = new ItemList<DxfVertex2D>();
        public override string EntityType { get { return "POLYLINE"; } }
        /// <summary>The vertices (for a spline-fit polyline: its frame control points).</summary>
        public ItemList<DxfVertex2D> Vertices { get { return vertices; } }
        internal bool Closed;
    }

    /// <summary>A spline-fit 2D POLYLINE.</summary>
    public class DxfPolyline2DSpline : DxfPolyline2D
    {
        private readonly ItemList<DxfVertex2D> approximation = new ItemList<DxfVertex2D>();
        public PolylineSplineType SplineType { get; internal set; }
        /// <summary>The points of the fitted curve (the file's spline-fit vertices, or computed from
        /// the control points when the file has none).</summary>
        public ItemList<DxfVertex2D> ApproximationPoints { get { return approximation; } }
    }

    /// <summary>A 3D POLYLINE.</summary>
    public class DxfPolyline3D : DxfEntity
    {
        private readonly ItemList<DxfVertex3D> vertices = new ItemList<DxfVertex3D>();
        public override string EntityType { get { return "POLYLINE"; } }
        /// <summary>The vertices (for a spline-fit polyline: its frame control points).</summary>
        public ItemList<DxfVertex3D> Vertices { get { return vertices; } }
        internal bool Closed;
    }

    /// <summary>A spline-fit 3D POLYLINE.</summary>
    public class DxfPolyline3DSpline : DxfPolyline3D
    {
        private readonly ItemList<DxfVertex3D> approximation = new ItemList<DxfVertex3D>();
        public PolylineSplineType SplineType { get; internal set; }
        /// <summary>The points of the fitted curve (the file's spline-fit vertices, or computed from
        /// the control points when the file has none).</summary>
        public ItemList<DxfVertex3D> ApproximationPoints { get { return approximation; } }
    }
}
