/*
 * Tests for Fouten. NewAutomatischeFout picks a Fout subclass from the test's TestType and fills
 * in its fields. AddOrUpdateFout, AddOrUpdateFouten and UpdatePreviousFouten write errors into a
 * delivery control file, which FoutXmlProvider or XPath then read back. Each write test starts
 * from a fresh control file in a new temporary folder and compares rows flattened by ReadBack to
 * pipe-joined strings, so the column order in those strings must match ReadBack's.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Xml;
using JALVATIA.ControleServices;
using SharpMap.Data.Providers;
using Xunit;

namespace Quality.Tests
{
    public class FoutenTests
    {
        /// <summary>
        /// Test ID 7 and the description "Overlap" come back as TestID and OmschrijvingTest in
        /// every expected error.
        /// </summary>
        static Test NewTest(TestTypes type) => new Test { TestID = 7, TestType = type, Omschrijving = "Overlap" };

        /// <summary>
        /// Wraps exactly the given errors, so each call describes one type and toets pair with its
        /// own batch.
        /// </summary>
        static Controle NewControle(KwaliteitsTypes type, KwaliteitsToetsen toets, params Fout[] fouten) =>
            new Controle { KwaliteitsType = type, KwaliteitsToets = toets, Fouten = new Collection<Fout>(fouten.ToList()) };

        /// <summary>
        /// Entity "Gbg", TPC "T1" and Versie 2 are fixed. The id becomes the error ID, the IDN text
        /// and the Verduidelijking "fout &lt;id&gt;". The default TestOpExemplaar yields a
        /// FoutOpExemplaar.
        /// </summary>
        static Fout NewFout(int id, TestTypes type = TestTypes.TestOpExemplaar) =>
            Fouten.NewAutomatischeFout(NewTest(type), "fout " + id, "Gbg", id.ToString(), "T1", id, 2);

        /// <summary>Each error the provider reads from the file: its IDN, the Controle's type and toets, and its fields.</summary>
        static string[] ReadBack(string xml) =>
            new FoutXmlProvider(xml).Features.Rows.Cast<DataRow>().Select(r => string.Join("|", r["IDN"], r["KwaliteitsType"], r["KwaliteitsToets"], r["FoutType"],
                r["Automatisch"], r["StatusControle"], r["OmschrijvingTest"], r["Entiteit"], r["E_IDN"], r["E_TPC"], r["X"], r["Y"], r["Verduidelijking"], r["Bemerking"], r["Versie"])).ToArray();

        /// <summary>
        /// The fields column lists the string properties the full overload fills on that subclass.
        /// For example, TestOpAttribuut puts "T1" in Attribuut and "Gbg" in Tabel. SpecialeTest
        /// yields no error at all.
        /// </summary>
        [Theory]
        [InlineData(TestTypes.TestOpDeellevering, "FoutOpDeellevering", "")]
        [InlineData(TestTypes.TestOpEntiteit, "FoutOpEntiteit", "Entiteit=Gbg TPC=T1")]
        [InlineData(TestTypes.TestOpTabel, "FoutOpTabel", "Tabel=Gbg")]
        [InlineData(TestTypes.TestOpAttribuut, "FoutOpAttribuut", "Attribuut=T1 Tabel=Gbg")]
        [InlineData(TestTypes.TestOpExemplaar, "FoutOpExemplaar", "Entiteit=Gbg IDN=5 TPC=T1")]
        [InlineData(TestTypes.TestOpRecord, "FoutOpRecord", "IDN=5 Tabel=Gbg TPC=T1")]
        [InlineData(TestTypes.TestOpLogischeRelatie, "FoutOpLogischeRelatie", "")]
        [InlineData(TestTypes.TestOpRuimtelijkeRelatie, "FoutOpRuimtelijkeRelatie", "")]
        [InlineData(TestTypes.SpecialeTest, null, "")]
        public void NewAutomatischeFoutBuildsTheSubclassOfTheTestType(TestTypes type, string subclass, string fields)
        {
            Fout full = Fouten.NewAutomatischeFout(NewTest(type), "hier", "Gbg", "5", "T1", 42, 3);
            // The short overload has no entity, IDN or TPC, so the subclass's own string
            // properties stay empty.
            Fout bare = Fouten.NewAutomatischeFout(NewTest(type), "hier", 42, 3);

            Assert.Equal(subclass, full?.GetType().Name);
            Assert.Equal(subclass, bare?.GetType().Name);
            // SpecialeTest gives null from both overloads, so the field checks are skipped.
            if (subclass == null) return;
            // Reads only the string properties declared on the subclass itself, not those
            // inherited from Fout. It drops empty or null values and sorts the "Name=value" pairs,
            // so FoutOpRecord gives "IDN=5 Tabel=Gbg TPC=T1".
            string Fields(Fout f) => string.Join(" ", f.GetType().GetProperties().Where(p => p.DeclaringType == f.GetType() && p.PropertyType == typeof(string))
                .Select(p => p.Name + "=" + p.GetValue(f)).Where(s => !s.EndsWith("=")).OrderBy(s => s));
            Assert.Equal(fields, Fields(full));
            Assert.Equal("", Fields(bare));
            // These fields are common to all subclasses. ID and Versie come from the last two
            // arguments, TestID and OmschrijvingTest from the test, and Verduidelijking from the
            // text. Every new error is Automatisch and not yet evaluated.
            Assert.Equal((42, 7, "Overlap", "hier", 3, true, StatusControle.FoutmeldingNietGeëvalueerd),
                (full.ID, full.TestID, full.OmschrijvingTest, full.Verduidelijking, full.Versie, full.Automatisch, full.StatusControle));
            // Only checked to be non-empty.
            Assert.False(string.IsNullOrEmpty(full.Contributor));
        }

        [Fact]
        public void AddOrUpdateFoutenWritesABatchThatReadsBackWithTheSameFields()
        {
            // The file starts with one Controle for GRB/Ligging and none for ADK.
            string xml = QualityFiles.ControlFile(QualityFiles.NewFolder(), "GRB", "Ligging");
            Fout exemplaar = NewFout(1);
            // The point reads back as X and Y with two decimals, so 150000.5 becomes "150000.50".
            exemplaar.Geometrie = new SharpMap.Geometries.Point(150000.5, 200000.25);
            exemplaar.Bemerking = Bemerking.NieuweFout;
            Fout entiteit = NewFout(2, TestTypes.TestOpEntiteit);
            ((FoutOpEntiteit)entiteit).Locatie = new Locatie(1.5, 2.5);

            Fouten.AddOrUpdateFouten(xml, NewControle(KwaliteitsTypes.GRB, KwaliteitsToetsen.Ligging, exemplaar, entiteit));
            // The ADK batch has no matching Controle in the file, yet its error reads back under
            // ADK and "Relatieve positie", so writing a batch adds the Controle.
            Fouten.AddOrUpdateFouten(xml, NewControle(KwaliteitsTypes.ADK, KwaliteitsToetsen.RelatievePositie, NewFout(3, TestTypes.TestOpRuimtelijkeRelatie)));

            // Rows come in write order, and enums appear as display text; an unset Bemerking reads
            // as "Niet van toepassing". FoutOpEntiteit has no IDN, X or Y column.
            Assert.Equal(new[] {
                "1|GRB|Ligging|FoutOpExemplaar|True|Foutmelding niet geëvalueerd|Overlap|Gbg|1|T1|150000.50|200000.25|fout 1|Nieuwe fout|2",
                "2|GRB|Ligging|FoutOpEntiteit|True|Foutmelding niet geëvalueerd|Overlap|Gbg||T1|||fout 2|Niet van toepassing|2",
                "3|ADK|Relatieve positie|FoutOpRuimtelijkeRelatie|True|Foutmelding niet geëvalueerd|Overlap||||||fout 3|Niet van toepassing|2" }, ReadBack(xml));
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            // The Locatie of a FoutOpEntiteit is written as child nodes with two decimals, not as
            // X and Y.
            Assert.Equal("1.50,2.50", string.Join(",", doc.SelectNodes("//Fout[FoutID=2]/Locatie/*").Cast<XmlNode>().Select(n => n.InnerText)));
        }

        [Fact]
        public void AddOrUpdateFoutWritesOneErrorAndReplacesItsEarlierVersion()
        {
            // The file has no Controle, so the FTC/Codering one comes from AddOrUpdateFout.
            string xml = QualityFiles.ControlFile(QualityFiles.NewFolder());
            Controle controle = NewControle(KwaliteitsTypes.FTC, KwaliteitsToetsen.Codering);
            Fout fout = NewFout(5, TestTypes.TestOpAttribuut);

            Fouten.AddOrUpdateFout(xml, fout, controle);
            fout.StatusControle = StatusControle.FoutIngevoerd;
            fout.Verduidelijking = "nagekeken";
            // The second write of FoutID 5 replaces the first, leaving one row that carries the
            // new status and Verduidelijking.
            Fouten.AddOrUpdateFout(xml, fout, controle);
            // A different id is added after it.
            Fouten.AddOrUpdateFout(xml, NewFout(6, TestTypes.TestOpTabel), controle);

            Assert.Equal(new[] {
                "5|FTC|Codering|FoutOpAttribuut|True|Fout ingevoerd|Overlap|Gbg|||||nagekeken|Niet van toepassing|2",
                "6|FTC|Codering|FoutOpTabel|True|Foutmelding niet geëvalueerd|Overlap|Gbg|||||fout 6|Niet van toepassing|2" }, ReadBack(xml));
        }

        [Fact]
        public void UpdatePreviousFoutenRewritesOnlyStatusAndBemerking()
        {
            string xml = QualityFiles.ControlFile(QualityFiles.NewFolder());
            Fouten.AddOrUpdateFouten(xml, NewControle(KwaliteitsTypes.GRB, KwaliteitsToetsen.Ligging, NewFout(1), NewFout(2)));
            // Status, Bemerking and Verduidelijking all change, but the expected row keeps "fout
            // 2", so only status and Bemerking are rewritten.
            Fout changed = NewFout(2);
            changed.StatusControle = StatusControle.FoutmeldingOnterecht;
            changed.Bemerking = Bemerking.Verbeterd;
            changed.Verduidelijking = "niet geschreven";

            Fouten.UpdatePreviousFouten(xml, NewControle(KwaliteitsTypes.GRB, KwaliteitsToetsen.Ligging, changed));
            // SKR/Ligging has no Controle and error 9 was never written; the expected rows show
            // nothing is added in that case.
            Fouten.UpdatePreviousFouten(xml, NewControle(KwaliteitsTypes.SKR, KwaliteitsToetsen.Ligging, NewFout(9)));

            Assert.Equal(new[] {
                "1|GRB|Ligging|FoutOpExemplaar|True|Foutmelding niet geëvalueerd|Overlap|Gbg|1|T1|||fout 1|Niet van toepassing|2",
                "2|GRB|Ligging|FoutOpExemplaar|True|Foutmelding onterecht|Overlap|Gbg|2|T1|||fout 2|Verbeterd|2" }, ReadBack(xml));
        }

        /// <summary>
        /// Ids are first written under GRB/Ligging, then a batch follows under WBI/Juistheid. The
        /// expected text lists FoutIDs per Controle, separated by " | ". In the first case id 2
        /// moves from GRB into WBI.
        /// </summary>
        [Theory]
        [InlineData("1,2", "2,3", "1 | 2,3")]
        [InlineData("1,12,21", "1", "12,21 | 1")]
        public void AddOrUpdateFoutenReplacesErrorsWithTheSameFoutIdInAnyControle(string earlier, string batch, string expected)
        {
            // Turns a comma list into ints and skips empty parts.
            int[] Ids(string s) => s.Split(',').Where(x => x != "").Select(int.Parse).ToArray();
            string xml = QualityFiles.ControlFile(QualityFiles.NewFolder());
            Fouten.AddOrUpdateFouten(xml, NewControle(KwaliteitsTypes.GRB, KwaliteitsToetsen.Ligging, Ids(earlier).Select(i => NewFout(i)).ToArray()));

            Fouten.AddOrUpdateFouten(xml, NewControle(KwaliteitsTypes.WBI, KwaliteitsToetsen.Juistheid, Ids(batch).Select(i => NewFout(i)).ToArray()));

            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            // In the second case, 12 and 21 stay under GRB while 1 moves, so errors match on the
            // whole FoutID and not on a shared prefix.
            Assert.Equal(expected, string.Join(" | ", doc.SelectNodes("//Controle").Cast<XmlNode>()
                .Select(c => string.Join(",", c.SelectNodes("Fouten/Fout/FoutID").Cast<XmlNode>().Select(n => n.InnerText)))));
        }
    }
}
