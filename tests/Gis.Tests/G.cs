using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using SharpMap.Data;
using NG = NetTopologySuite.Geometries;
using SG = SharpMap.Geometries;

// One test at a time: Debian's Mono 6.8 crashed once loading assemblies on parallel test threads.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gis.Tests
{
    /// <summary>Small hand-made geometry, feature tables and files (shapefile, DXF, error XML) for the tests.</summary>
    static class G
    {
        public static string Folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gis-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static NG.Geometry Nts(string wkt) => new WKTReader().Read(wkt);

        public static NG.Geometry Nts(SG.Geometry g) => SharpMap.Converters.NTS.GeometryConverter.ToNTSGeometry(g, NG.GeometryFactory.Default);

        public static SG.Geometry Sm(string wkt) => SG.Geometry.GeomFromText(wkt);

        /// <summary>A table with the GRB columns ENT, IDN, TPC; each row is "ENT IDN|WKT" (TPC is 1).</summary>
        public static FeatureDataTable Table(params string[] rows)
        {
            var t = new FeatureDataTable();
            foreach (string c in new[] { "ENT", "IDN", "TPC" }) t.Columns.Add(c);
            foreach (string r in rows)
            {
                string[] p = r.Split('|'), k = p[0].Split(' ');
                FeatureDataRow row = t.NewRow();
                row["ENT"] = k[0]; row["IDN"] = k[1]; row["TPC"] = "1";
                row.Geometry = Sm(p[1]);
                t.AddRow(row);
            }
            return t;
        }

        public static FeatureDataRow Row(string row) => Table(row)[0];

        /// <summary>The IDN values of the rows, comma-separated, in row order.</summary>
        public static string Ids(FeatureDataTable t) => t == null ? "null" : string.Join(",", t.Rows.Cast<FeatureDataRow>().Select(r => r["IDN"]));

        public static double Area(SG.Geometry g) => Math.Round(Nts(g).Area, 1);

        /// <summary>Writes folder\name.shp (.shx, .dbf); each row is "IDN=1;NAAM=a|WKT" (whole numbers become integer fields).</summary>
        public static string Shp(string folder, string name, params string[] rows)
        {
            var features = new List<IFeature>();
            foreach (string r in rows)
            {
                string[] p = r.Split('|');
                var at = new AttributesTable();
                foreach (string[] kv in p[0].Split(';').Select(x => x.Split('=')))
                    at.Add(kv[0], int.TryParse(kv[1], out int i) ? (object)i : kv[1]);
                features.Add(new Feature(Nts(p[1]), at));
            }
            string path = Path.Combine(folder, name);
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(features, path + ".shp");
            return path;
        }

        /// <summary>
        /// An ASCII DXF with header extents 0,0-100,50 and, in order: a LINE on WRI1 (layer colour 1),
        /// a POINT on GVP1, an INSERT on MKV at height 12.5 with attribute NR = 7, a POLYLINE on GBG
        /// and a TEXT.
        /// </summary>
        public static string Dxf(string folder)
        {
            string[] g = {
                "0","SECTION","2","HEADER","9","$EXTMIN","10","0","20","0","9","$EXTMAX","10","100","20","50","0","ENDSEC",
                "0","SECTION","2","TABLES","0","TABLE","2","LAYER","0","LAYER","2","WRI1","62","1","0","ENDTAB","0","ENDSEC",
                "0","SECTION","2","ENTITIES",
                "0","LINE","8","WRI1","10","0","20","0","11","10","21","0",
                "0","POINT","8","GVP1","10","50","20","5",
                "0","INSERT","8","MKV","66","1","2","BLK","10","80","20","40","30","12.5","0","ATTRIB","8","MKV","2","NR","1","7","0","SEQEND",
                "0","POLYLINE","8","GBG","66","1","70","0","0","VERTEX","8","GBG","10","60","20","0",
                "0","VERTEX","8","GBG","10","70","20","0","0","VERTEX","8","GBG","10","70","20","10","0","SEQEND",
                "0","TEXT","8","TXT","10","1","20","1","1","tekst",
                "0","ENDSEC","0","EOF" };
            string path = Path.Combine(folder, "meting.dxf");
            File.WriteAllText(path, string.Join("\r\n", g) + "\r\n");
            return path;
        }

        static string Fout(string type, int id, string status, string geometry, string entity) =>
            "<Fout xsi:type=\"" + type + "\"><FoutID>" + id + "</FoutID><TestID>3</TestID><Verduidelijking>v" + id +
            "</Verduidelijking><OmschrijvingTest>test</OmschrijvingTest><StatusControle>" + status +
            "</StatusControle><Geometrie>" + geometry + "</Geometrie><Automatisch>True</Automatisch><Versie>2</Versie>" +
            "<Bemerking>b</Bemerking>" + entity + "</Fout>";

        /// <summary>A ControleDeellevering.xml in the layout Fouten writes: errors 1 to 4, of which 2 is removed.</summary>
        public static string FoutenXml(string folder)
        {
            string xml = "<?xml version=\"1.0\"?><ControleDeellevering xmlns:xsi=\"xsi\"><Controles>" +
                "<Controle KwaliteitsType=\"Geometrie\" KwaliteitsToets=\"T1\"><Fouten>" +
                Fout("FoutOpExemplaar", 1, "Open", "POLYGON ((0 0, 4 0, 4 4, 0 4, 0 0))", "<Entiteit>GBG</Entiteit><IDN>11</IDN><TPC>2</TPC>") +
                Fout("FoutOpRelatie", 2, "Verwijderd door controleur", "POINT (1 2)", "<Entiteit1>WBN</Entiteit1><IDN1>12</IDN1>") +
                Fout("FoutOpRelatie", 3, "Open", "LINESTRING (5 6, 7 8)", "<Entiteit1>WBN</Entiteit1><IDN1>13</IDN1>") +
                Fout("FoutOpTabel", 4, "Open", "", "<Tabel>TAB</Tabel>") +
                "</Fouten></Controle><Controle KwaliteitsType=\"Attribuut\" KwaliteitsToets=\"T2\"/></Controles></ControleDeellevering>";
            string path = Path.Combine(folder, "ControleDeellevering.xml");
            File.WriteAllText(path, xml);
            return path;
        }
    }
}
