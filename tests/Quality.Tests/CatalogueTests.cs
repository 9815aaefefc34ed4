/*
 * Tests reading the quality test catalogue. Testen.Read either looks in a folder for the class of
 * one given type and check, or reads every class from one file. It turns the entries into
 * KwaliteitsKlasse objects with their tests, entities and parameters. The last test covers the
 * string values that link enum members to the texts used in the catalogue.
 */
using System;
using System.IO;
using System.Linq;
using JALVATIA.ControleServices;
using Xunit;

namespace Quality.Tests
{
    public class CatalogueTests
    {
        /// <summary>
        /// Entities are flattened as Name,Attributes,Location,Topology,UniqueName, so empty members
        /// show as adjacent commas.
        /// </summary>
        static string Ents(Test t) => string.Join(";", t.Entiteiten.Select(e => $"{e.Name},{e.Attributes},{e.Location},{e.Topology},{e.UniqueName}"));
        static string Pars(Test t) => string.Join(";", t.Parameters.Select(p => p.Key + "=" + p.Value));

        [Fact]
        public void ReadFromFolderKeepsTheClassOfTheGivenMemberNamesAndItsAutomaticTests()
        {
            string dir = QualityFiles.NewFolder();
            QualityFiles.Catalogue(Path.Combine(dir, "GRBKwaliteitsklasse.xml"), "GRB", "GrafischeConsistentie100pct", "GRB", "Ligging");

            // In the folder form, the type and check given select the one matching class.
            var klassen = Testen.Read(dir, true, KwaliteitsTypes.GRB, KwaliteitsToetsen.GrafischeConsistentie100pct);

            KwaliteitsKlasse k = Assert.Single(klassen);
            // A class prints as the string values of its type and its check.
            Assert.Equal("GRB Grafische consistentie 100%", k.ToString());
            Test t = Assert.Single(k.Testen);
            Assert.Equal((12, "Overlap", TestTypes.TestOpExemplaar, TestCategorie.AutomatischeControle, "ADP", true, "Gebouwen overlappen"),
                (t.TestID, t.MethodeNaam, t.TestType, t.Categorie, t.Groep, t.Automatisch, t.Omschrijving));
            Assert.Equal("Gebouwaanzijde,TYPE,L,T,Gbg1;Wbn,,,,Wbn", Ents(t));
            Assert.Equal("Bufferafstand=0.5;Max=3", Pars(t));
            // A folder without the catalogue file yields null.
            Assert.Null(Testen.Read(QualityFiles.NewFolder(), true, KwaliteitsTypes.GRB, KwaliteitsToetsen.Ligging));
        }

        [Fact]
        public void ReadFromFileTakesEveryClassByItsStringValues()
        {
            string file = QualityFiles.Catalogue(Path.Combine(QualityFiles.NewFolder(), "klassen.xml"),
                "Niet toegelaten fout", "Volledigheid/Typologie", "GRB", "Grafische consistentie 100%");

            // In the file form, every class in the file is read and matched to enum members by
            // their string values.
            var klassen = Testen.Read(file, false);

            Assert.Equal(new[] { "Niet toegelaten fout Volledigheid/Typologie", "GRB Grafische consistentie 100%" }, klassen.Select(k => k.ToString()));
            Assert.Equal((KwaliteitsTypes.NietToegelatenFout, KwaliteitsToetsen.VolledigheidTypologie, true), (klassen[0].KwaliteitsType, klassen[0].KwaliteitsToets, klassen[0].TelEnkelInTelzone));
            Assert.False(klassen[1].TelEnkelInTelzone);
            Test t = klassen[0].Testen[1];
            Assert.Equal((13, "Leeg", TestTypes.TestOpTabel, TestCategorie.Topo, "GIS", false, "Lege tabel"),
                (t.TestID, t.MethodeNaam, t.TestType, t.Categorie, t.Groep, t.Automatisch, t.Omschrijving));
            Assert.Equal("GBG,,,,GBG", Ents(t));
            Assert.Empty(t.Parameters);
            // A test prints as its description, followed by its test type in parentheses.
            Assert.Equal("Lege tabel (TestOpTabel)", t.ToString());
            // A missing file yields null, not an empty list.
            Assert.Null(Testen.Read(file + ".ontbreekt", false));
        }

        [Theory]
        [InlineData(true, "12|20")]
        [InlineData(false, "12,13|20")]
        public void OnlyAutomaticDropsManualTestsAndTestsWithoutAutomatischAreAlwaysDropped(bool onlyAutomatic, string ids)
        {
            string file = QualityFiles.Catalogue(Path.Combine(QualityFiles.NewFolder(), "klassen.xml"), "GSL", "Ligging", "SKR", "Codering");

            // With the flag set, the manual test 13 is dropped from the first class; the second
            // class keeps 20 either way.
            var klassen = Testen.Read(file, onlyAutomatic);

            Assert.Equal(ids, string.Join("|", klassen.Select(k => string.Join(",", k.Testen.Select(t => t.TestID)))));
        }

        [Theory]
        [InlineData(typeof(KwaliteitsToetsen), KwaliteitsToetsen.GrafischeConsistentie100pct, "Grafische consistentie 100%", true)]
        [InlineData(typeof(KwaliteitsToetsen), KwaliteitsToetsen.None, "", true)]
        [InlineData(typeof(KwaliteitsTypes), (KwaliteitsTypes)0, "", false)]
        [InlineData(typeof(DeelleveringsTypes), DeelleveringsTypes.Adp, "", false)]
        public void StringValueMapsMembersToTheirTextAndBack(Type type, object value, string text, bool roundTrips)
        {
            Assert.Equal(text, ((Enum)value).GetStringValue());
            // Parse is tried only when the text is defined, so back stays null otherwise.
            object back = StringEnum.IsStringDefined(type, text) ? StringEnum.Parse(type, text) : null;
            // The empty text maps back to None for KwaliteitsToetsen, but for the other two enums
            // it does not give back the same member.
            Assert.Equal(roundTrips, value.Equals(back));
            // Unknown text throws rather than returning a default member.
            Assert.Throws<ArgumentException>(() => StringEnum.Parse(type, "Onbekend"));
        }
    }
}
