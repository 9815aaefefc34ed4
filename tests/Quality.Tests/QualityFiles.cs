using System;
using System.IO;
using System.Linq;
using System.Text;

// One test at a time: Debian's Mono 6.8 crashed once loading assemblies on parallel test threads.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Quality.Tests
{
    /// <summary>Hand-made inputs (tests catalogue, control file, dBase file) in a temporary folder.</summary>
    public static class QualityFiles
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qualitytest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A catalogue of two classes: the first (type1, toets1) holds an automatic test 12 with
        /// entities and parameters, a manual test 13 with tables, and a test without Automatisch;
        /// the second (type2, toets2) one automatic test 20 without Groep.
        /// </summary>
        public static string Catalogue(string path, string type1, string toets1, string type2, string toets2)
        {
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<Kwaliteitsklasses xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\n" +
                $" <Kwaliteitsklasse KwaliteitsType=\"{type1}\" KwaliteitsToets=\"{toets1}\" TelEnkelInTelzone=\"true\"><Testen>\n" +
                "  <Test xsi:type=\"TestOpExemplaar\" TestId=\"12\" MethodeNaam=\"Overlap\" Categorie=\"Automatische controle\" Groep=\"ADP\">" +
                "<Automatisch>true</Automatisch><Omschrijving>Gebouwen overlappen</Omschrijving>" +
                "<Entiteiten><Entiteit Naam=\"Gebouw aan zijde\" Attributes=\"TYPE\" Location=\"L\" Topology=\"T\" UniqueName=\"Gbg1\"/><Entiteit Naam=\"Wbn\"/></Entiteiten>" +
                "<Parameters><Parameter Naam=\"Buffer afstand\">0.5</Parameter><Parameter Name=\"Max\">3</Parameter></Parameters></Test>\n" +
                "  <Test xsi:type=\"TestOpTabel\" TestId=\"13\" MethodeNaam=\"Leeg\" Categorie=\"Topo\">" +
                "<Automatisch>false</Automatisch><Omschrijving>Lege tabel</Omschrijving><Tabellen><Tabel Naam=\"GBG\"/></Tabellen></Test>\n" +
                "  <Test xsi:type=\"TestOpTabel\" TestId=\"14\" MethodeNaam=\"Geen\" Categorie=\"Topo\"><Omschrijving>Zonder Automatisch</Omschrijving><Tabellen><Tabel Naam=\"GBG\"/></Tabellen></Test>\n" +
                " </Testen></Kwaliteitsklasse>\n" +
                $" <Kwaliteitsklasse KwaliteitsType=\"{type2}\" KwaliteitsToets=\"{toets2}\"><Testen>\n" +
                "  <Test xsi:type=\"TestOpDeellevering\" TestId=\"20\" MethodeNaam=\"Tel\" Categorie=\"Andere testen\">" +
                "<Automatisch>True</Automatisch><Omschrijving>Tellen</Omschrijving><Entiteiten><Entiteit Naam=\"Knw\"/></Entiteiten></Test>\n" +
                " </Testen></Kwaliteitsklasse>\n</Kwaliteitsklasses>\n");
            return path;
        }

        /// <summary>A delivery's control file whose root declares the XML Schema instance prefix, with one Controle per (type, toets) pair.</summary>
        public static string ControlFile(string dir, params string[] typeToets)
        {
            string path = Path.Combine(dir, "ControleDeellevering.xml");
            StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ControleDeellevering xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Controles>");
            for (int i = 0; i < typeToets.Length; i += 2)
                sb.Append($"<Controle KwaliteitsType=\"{typeToets[i]}\" KwaliteitsToets=\"{typeToets[i + 1]}\" />");
            File.WriteAllText(path, sb.Append("</Controles></ControleDeellevering>\n").ToString());
            return path;
        }

        /// <summary>
        /// A dBase III file with NAAM C(10), AANTAL N(5,0) and OPP N(10,2); each row is three
        /// texts written as they stand (blank for an empty field).
        /// </summary>
        public static string Dbf(string path, params string[][] rows)
        {
            var fields = new[] { ("NAAM", 'C', 10, 0), ("AANTAL", 'N', 5, 0), ("OPP", 'N', 10, 2) };
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(new byte[] { 3, 124, 1, 1 });
                w.Write(rows.Length);
                w.Write((short)(32 + 32 * fields.Length + 1));
                w.Write((short)(1 + fields.Sum(f => f.Item3)));
                w.Write(new byte[20]);
                foreach (var f in fields)
                {
                    byte[] name = new byte[11];
                    Encoding.ASCII.GetBytes(f.Item1).CopyTo(name, 0);
                    w.Write(name);
                    w.Write((byte)f.Item2);
                    w.Write(new byte[4]);
                    w.Write((byte)f.Item3);
                    w.Write((byte)f.Item4);
                    w.Write(new byte[14]);
                }
                w.Write((byte)0x0D);
                foreach (string[] row in rows)
                {
                    w.Write((byte)' ');
                    for (int i = 0; i < fields.Length; i++)
                        w.Write(Encoding.ASCII.GetBytes(fields[i].Item2 == 'C' ? row[i].PadRight(fields[i].Item3) : row[i].PadLeft(fields[i].Item3)));
                }
                w.Write((byte)0x1A);
            }
            return path;
        }
    }
}
