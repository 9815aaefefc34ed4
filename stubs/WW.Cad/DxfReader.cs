// Stand-in for WW.Cad (a commercial DXF library, not served anywhere): DxfReader.ReadDxf, the one
// call DxfProvider makes to load a drawing. It reads ASCII DXF (group code / value pairs): the
// HEADER's $EXTMIN/$EXTMAX, the LAYER table, and from the ENTITIES section LINE, POINT, CIRCLE,
// ARC, TEXT, INSERT (with its ATTRIBs) and POLYLINE (with its VERTEXes and SEQEND: 2D with bulges,
// 3D, spline-fit 2D/3D). Other entities (LWPOLYLINE, MTEXT, meshes, ...) are not represented
// and are left out of the model. Binary DXF is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using WW.Cad.Model;
using WW.Cad.Model.Entities;
using WW.Cad.Model.Tables;

namespace WW.Cad.IO
{
    public static class DxfReader
    {
        private struct Pair
        {
            public int Code;
            public string Value;
            public Pair(int code, string value) { Code = code; Value = value; }
        }

        private sealed class Record
        {
            public string Type;
            public readonly List<Pair> Pairs = new List<Pair>();
        }

        /// <summary>Reads an ASCII DXF file into a model.</summary>
        public static DxfModel ReadDxf(string filename)
        {
            byte[] bytes = File.ReadAllBytes(filename);
            // Only ASCII DXF is parsed in this stub: a file that starts with the binary DXF
            // signature throws NotSupportedException here, whereas the library also reads binary
            // DXF.
            if (StartsWith(bytes, "AutoCAD Binary DXF"))
                throw new NotSupportedException("Binary DXF is not supported (ASCII DXF only): " + filename);
            List<Pair> pairs = Tokenize(Decode(bytes), filename);
            var model = new DxfModel();
            new Parser(model, pairs).Parse();
            return model;
        }

        private static bool StartsWith(byte[] bytes, string ascii)
        {
            if (bytes.Length < ascii.Length) return false;
            for (int i = 0; i < ascii.Length; i++)
                if (bytes[i] != ascii[i]) return false;
            return true;
        }

        // DXF from AutoCAD 2007 on is UTF-8; older files use the drawing's ANSI code page.
        private static string Decode(byte[] bytes)
        {
            string text;
            try { text = new UTF8Encoding(false, true).GetString(bytes); }
            catch (DecoderFallbackException)
            {
                Encoding ansi;
                try { ansi = Encoding.GetEncoding(1252); }
                catch (Exception) { ansi = Encoding.GetEncoding("iso-8859-1"); }
                text = ansi.GetString(bytes);
            }
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        private static List<Pair> Tokenize(string text, string filename)
        {
            string[] lines = text.Split('\n');
            var pairs = new List<Pair>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string codeText = lines[i].Trim();
                if (codeText.Length == 0 && i + 2 >= lines.Length) break;
                int code;
                if (!int.TryParse(codeText, NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
                    throw new FormatException(string.Format("{0}: line {1}: group code expected, found '{2}'",
                        filename, i + 1, codeText));
                string value = lines[i + 1].TrimEnd('\r');
                pairs.Add(new Pair(code, value));
                if (code == 0 && value.Trim() == "EOF") break;
            }
            return pairs;
        }

        private sealed class Parser
        {
            private readonly DxfModel model;
            private readonly List<Pair> pairs;
            private int pos;

            public Parser(DxfModel model, List<Pair> pairs) { this.model = model; this.pairs = pairs; }

            private bool AtEnd { get { return pos >= pairs.Count; } }

            private bool At(string type)
            {
                return !AtEnd && pairs[pos].Code == 0 && Is(pairs[pos].Value, type);
            }

            private static bool Is(string value, string name)
            {
                return string.Equals(value.Trim(), name, StringComparison.OrdinalIgnoreCase);
            }

            public void Parse()
            {
                while (!AtEnd && !At("EOF"))
                {
                    if (!At("SECTION")) { pos++; continue; }
                    pos++;
                    string name = !AtEnd && pairs[pos].Code == 2 ? pairs[pos++].Value.Trim().ToUpperInvariant() : "";
                    if (name == "HEADER") ReadHeader();
                    else if (name == "TABLES") ReadTables();
                    else if (name == "ENTITIES") ReadEntities();
                    else SkipSection();
                }
                if (!model.Header.HasExtents) ComputeExtents();
            }

            private void SkipSection()
            {
                while (!AtEnd && !At("ENDSEC")) pos++;
                pos++;
            }

            private void ReadHeader()
            {
                string variable = null;
                double[] min = new double[3], max = new double[3];
                bool hasMin = false, hasMax = false;
                for (; !AtEnd && !At("ENDSEC"); pos++)
                {
                    Pair p = pairs[pos];
                    if (p.Code == 9) { variable = p.Value.Trim().ToUpperInvariant(); continue; }
                    int axis = p.Code == 10 ? 0 : p.Code == 20 ? 1 : p.Code == 30 ? 2 : -1;
                    if (axis < 0) continue;
                    if (variable == "$EXTMIN") { min[axis] = Number(p); hasMin = true; }
                    else if (variable == "$EXTMAX") { max[axis] = Number(p); hasMax = true; }
                }
                pos++;
                // An empty drawing has EXTMIN > EXTMAX (1e20 / -1e20): then the entities decide.
                if (hasMin && hasMax && min[0] <= max[0] && min[1] <= max[1])
                {
                    model.Header.ExtMin = new Coord3D(min[0], min[1], min[2]);
                    model.Header.ExtMax = new Coord3D(max[0], max[1], max[2]);
                    model.Header.HasExtents = true;
                }
            }

            // The record that starts at the current code-0 pair, up to the next code-0 pair.
            // Application groups (102 "{..." to "}") are dropped; extended data (1001 on) and an
            // embedded object (101) end the record's own groups.
            private Record ReadRecord()
            {
                var r = new Record { Type = pairs[pos].Value.Trim().ToUpperInvariant() };
                pos++;
                bool inGroup = false, ended = false;
                for (; !AtEnd && pairs[pos].Code != 0; pos++)
                {
                    Pair p = pairs[pos];
                    if (ended) continue;
                    if (p.Code == 102) { inGroup = p.Value.Trim().StartsWith("{"); continue; }
                    if (inGroup) continue;
                    if (p.Code == 101 || p.Code >= 1000) { ended = true; continue; }
                    r.Pairs.Add(p);
                }
                return r;
            }

            private void ReadTables()
            {
                while (!AtEnd && !At("ENDSEC"))
                {
                    if (pairs[pos].Code != 0) { pos++; continue; }
                    Record r = ReadRecord();
                    if (r.Type != "LAYER") continue;
                    string name = Str(r, 2, null);
                    if (name == null) continue;
                    model.Layers[name] = new DxfLayer(name, ColorOf(r, 7));
                }
                pos++;
            }

            private DxfLayer Layer(string name)
            {
                DxfLayer layer;
                if (!model.Layers.TryGetValue(name, out layer))
                {
                    layer = new DxfLayer(name, EntityColor.FromIndex(7));
                    model.Layers[name] = layer;
                }
                return layer;
            }

            private void Common(DxfEntity e, Record r)
            {
                e.Layer = Layer(Str(r, 8, "0"));
                e.Color = ColorOf(r, EntityColor.ByLayerIndex);
            }

            private void ReadEntities()
            {
                while (!AtEnd && !At("ENDSEC"))
                {
                    if (pairs[pos].Code != 0) { pos++; continue; }
                    Record r = ReadRecord();
                    DxfEntity e = null;
                    switch (r.Type)
                    {
                        case "LINE":
                            e = new DxfLine { Start = Point(r, 10), End = Point(r, 11) };
                            break;
                        case "POINT":
                            e = new DxfPoint { Position = Point(r, 10) };
                            break;
                        case "CIRCLE":
                            e = new DxfCircle { Center = Point(r, 10), Radius = Num(r, 40, 0) };
                            break;
                        case "ARC":
                            e = new DxfArc
                            {
                                Center = Point(r, 10),
                                Radius = Num(r, 40, 0),
                                StartAngle = Num(r, 50, 0) * Math.PI / 180,
                                EndAngle = Num(r, 51, 360) * Math.PI / 180,
                            };
                            break;
                        case "TEXT":
                            // Only the insertion point of a TEXT is kept here: its string (group
                            // 1), height and rotation groups are read past and dropped, whereas
                            // the library's DxfText carries the text and its formatting.
                            e = new DxfText { Position = Point(r, 10) };
                            break;
                        case "INSERT":
                            e = ReadInsert(r);
                            break;
                        case "POLYLINE":
                            e = ReadPolyline(r);
                            break;
                    }
                    if (e == null) continue;
                    Common(e, r);
                    model.Entities.Add(e);
                }
                pos++;
            }

            private DxfInsert ReadInsert(Record r)
            {
                var insert = new DxfInsert { InsertionPoint = Point(r, 10) };
                bool follows = Int(r, 66, 0) == 1;
                while (At("ATTRIB"))
                {
                    Record a = ReadRecord();
                    var attribute = new DxfAttribute { TagString = Str(a, 2, ""), Value = Str(a, 1, "") };
                    Common(attribute, a);
                    insert.Attributes.Add(attribute);
                    follows = true;
                }
                if (follows && At("SEQEND")) ReadRecord();
                return insert;
            }

            private DxfEntity ReadPolyline(Record r)
            {
                int flags = Int(r, 70, 0);
                var vertices = new List<Record>();
                while (At("VERTEX")) vertices.Add(ReadRecord());
                if (At("SEQEND")) ReadRecord();
                // This stub drops polygon and polyface meshes entirely, after consuming their
                // VERTEX and SEQEND records so that parsing continues at the next entity, whereas
                // the library reads these as mesh entities of their own.
                if ((flags & (16 | 64)) != 0) return null; // polygon or polyface mesh: not represented

                bool closed = (flags & 1) != 0, spline = (flags & 4) != 0, is3D = (flags & 8) != 0;
                var splineType = (PolylineSplineType)Int(r, 75, 0);
                var frame = new List<Record>();
                var fitted = new List<Record>();
                foreach (Record v in vertices)
                {
                    int vf = Int(v, 70, 0);
                    if (spline && (vf & 8) != 0) fitted.Add(v);
                    else frame.Add(v);
                }
                if (!spline) fitted.Clear();
                List<double[]> approximation = null;
                if (spline)
                {
                    approximation = new List<double[]>();
                    foreach (Record v in fitted) approximation.Add(Coords(v));
                    if (approximation.Count == 0)
                        approximation = BSpline(frame.ConvertAll(Coords), splineType, closed);
                }

                if (is3D)
                {
                    DxfPolyline3D p = spline ? new DxfPolyline3DSpline { SplineType = splineType } : new DxfPolyline3D();
                    p.Closed = closed;
                    foreach (Record v in frame)
                    {
                        double[] c = Coords(v);
                        p.Vertices.Add(new DxfVertex3D(c[0], c[1], c[2]));
                    }
                    var s = p as DxfPolyline3DSpline;
                    if (s != null)
                        foreach (double[] c in approximation) s.ApproximationPoints.Add(new DxfVertex3D(c[0], c[1], c[2]));
                    return p;
                }
                else
                {
                    DxfPolyline2D p = spline ? new DxfPolyline2DSpline { SplineType = splineType } : new DxfPolyline2D();
                    p.Closed = closed;
                    foreach (Record v in frame)
                    {
                        double[] c = Coords(v);
                        p.Vertices.Add(new DxfVertex2D(c[0], c[1]) { Bulge = Num(v, 42, 0) });
                    }
                    var s = p as DxfPolyline2DSpline;
                    if (s != null)
                        foreach (double[] c in approximation) s.ApproximationPoints.Add(new DxfVertex2D(c[0], c[1]));
                    return p;
                }
            }

            // Points of a uniform B-spline through the frame (clamped when open, periodic when
            // closed); quadratic for type 5, cubic otherwise; 8 points per span.
            private static List<double[]> BSpline(List<double[]> ctrl, PolylineSplineType type, bool closed)
            {
                var result = new List<double[]>();
                int degree = Math.Min(type == PolylineSplineType.QuadraticBSpline ? 2 : 3, ctrl.Count - 1);
                if (degree < 1) { result.AddRange(ctrl); return result; }
                var pts = new List<double[]>(ctrl);
                double[] knots;
                double t0, t1;
                if (closed)
                {
                    for (int i = 0; i < degree; i++) pts.Add(ctrl[i]);
                    knots = new double[pts.Count + degree + 1];
                    for (int i = 0; i < knots.Length; i++) knots[i] = i;
                    t0 = degree; t1 = pts.Count;
                }
                else
                {
                    int n = pts.Count - 1;
                    knots = new double[n + degree + 2];
                    for (int i = 0; i < knots.Length; i++)
                        knots[i] = Math.Min(Math.Max(i - degree, 0), n - degree + 1);
                    t0 = 0; t1 = n - degree + 1;
                }
                int steps = (int)Math.Round((t1 - t0) * 8);
                for (int s = 0; s <= steps; s++)
                    result.Add(DeBoor(pts, knots, degree, t0 + (t1 - t0) * s / steps));
                return result;
            }

            private static double[] DeBoor(List<double[]> pts, double[] knots, int p, double t)
            {
                int k = p;
                while (k < pts.Count - 1 && t >= knots[k + 1]) k++;
                var d = new double[p + 1][];
                for (int j = 0; j <= p; j++) d[j] = (double[])pts[j + k - p].Clone();
                for (int r = 1; r <= p; r++)
                    for (int j = p; j >= r; j--)
                    {
                        double den = knots[j + 1 + k - r] - knots[j + k - p];
                        double alpha = den == 0 ? 0 : (t - knots[j + k - p]) / den;
                        for (int c = 0; c < 3; c++) d[j][c] = (1 - alpha) * d[j - 1][c] + alpha * d[j][c];
                    }
                return d[p];
            }

            // Extents from the entities' defining points, when the header gives none.
            private void ComputeExtents()
            {
                double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
                double[] max = { double.MinValue, double.MinValue, double.MinValue };
                Action<double, double, double, double> add = (x, y, z, r) =>
                {
                    double[] c = { x, y, z };
                    for (int i = 0; i < 3; i++)
                    {
                        double rr = i < 2 ? r : 0;
                        min[i] = Math.Min(min[i], c[i] - rr);
                        max[i] = Math.Max(max[i], c[i] + rr);
                    }
                };
                Action<Coord3D, double> addC = (c, r) => add(c.X, c.Y, c.Z, r);
                foreach (DxfEntity e in model.Entities)
                {
                    if (e is DxfLine) { addC(((DxfLine)e).Start, 0); addC(((DxfLine)e).End, 0); }
                    else if (e is DxfPoint) addC(((DxfPoint)e).Position, 0);
                    else if (e is DxfCircle) addC(((DxfCircle)e).Center, ((DxfCircle)e).Radius);
                    else if (e is DxfArc) addC(((DxfArc)e).Center, ((DxfArc)e).Radius);
                    else if (e is DxfText) addC(((DxfText)e).Position, 0);
                    else if (e is DxfInsert) addC(((DxfInsert)e).InsertionPoint, 0);
                    else if (e is DxfPolyline2D)
                    {
                        foreach (DxfVertex2D v in ((DxfPolyline2D)e).Vertices) add(v.X, v.Y, 0, 0);
                        var s = e as DxfPolyline2DSpline;
                        if (s != null) foreach (DxfVertex2D v in s.ApproximationPoints) add(v.X, v.Y, 0, 0);
                    }
                    else if (e is DxfPolyline3D)
                    {
                        foreach (DxfVertex3D v in ((DxfPolyline3D)e).Vertices) add(v.X, v.Y, v.Z, 0);
                        var s = e as DxfPolyline3DSpline;
                        if (s != null) foreach (DxfVertex3D v in s.ApproximationPoints) add(v.X, v.Y, v.Z, 0);
                    }
                }
                if (min[0] > max[0]) return; // nothing drawn: extents stay 0,0,0
                model.Header.ExtMin = new Coord3D(min[0], min[1], min[2]);
                model.Header.ExtMax = new Coord3D(max[0], max[1], max[2]);
            }

            private static EntityColor ColorOf(Record r, short absent)
            {
                short index = (short)Int(r, 62, absent);
                foreach (Pair p in r.Pairs)
                    if (p.Code == 420)
                    {
                        int rgb;
                        if (int.TryParse(p.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out rgb))
                            return new EntityColor(index, rgb & 0xFFFFFF);
                    }
                return EntityColor.FromIndex(index);
            }

            private static string Str(Record r, int code, string absent)
            {
                foreach (Pair p in r.Pairs) if (p.Code == code) return p.Value;
                return absent;
            }

            private static double Num(Record r, int code, double absent)
            {
                foreach (Pair p in r.Pairs) if (p.Code == code) return Number(p);
                return absent;
            }

            private static int Int(Record r, int code, int absent)
            {
                foreach (Pair p in r.Pairs)
                    if (p.Code == code) return (int)Math.Round(Number(p));
                return absent;
            }

            private static double Number(Pair p)
            {
                double d;
                if (!double.TryParse(p.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    throw new FormatException(string.Format("DXF group {0}: number expected, found '{1}'", p.Code, p.Value));
                return d;
            }

            // The point of groups code, code+10, code+20 (x, y, z).
            private static Coord3D Point(Record r, int code)
            {
                return new Coord3D(Num(r, code, 0), Num(r, code + 10, 0), Num(r, code + 20, 0));
            }

            private static double[] Coords(Record v)
            {
                return new[] { Num(v, 10, 0), Num(v, 20, 0), Num(v, 30, 0) };
            }
        }
    }
}
