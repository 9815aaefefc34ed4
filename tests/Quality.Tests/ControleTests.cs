/*
 * Unit tests for Controle and DataComponent. They cover how Controle filters and sorts its errors,
 * how it clones itself without its errors, how its default comparer orders by SortOrder, and how
 * it renders itself with ToString. They also check how DataComponent.ExecuteTest calls a test
 * method named on the test, on the type it is given, and replays an earlier selection.
 * GeneriekeTesten is the type handed to ExecuteTest. It records every call in a static Calls list
 * that the ExecuteTest test compares as a whole, so that list only holds the expected entries
 * while no other test calls into GeneriekeTesten.
 */
using System.Collections.Generic;
using System.Linq;
using JALVATIA.ControleServices;
using SharpMap.Data;
using Xunit;

namespace Quality.Tests
{
    public class ControleTests
    {
        [Fact]
        public void NietOnterechteFoutenLeaveOutWrongReportsAndSortByDescription()
        {
            Controle c = new Controle();
            // Two errors share the description "Appel" but have different statuses. This checks
            // that the FoutmeldingOnterecht one is dropped while its namesake is kept.
            foreach (var (tekst, status) in new[] { ("Zebrapad", StatusControle.FoutIngevoerd), ("Appel", StatusControle.FoutmeldingOnterecht),
                ("Beuk", StatusControle.None), ("Appel", StatusControle.FoutmeldingNietGeëvalueerd) })
                c.Fouten.Add(new FoutOpTabel { OmschrijvingTest = tekst, StatusControle = status });

            List<Fout> fouten = c.GetNietOnterechteFouten();

            // The order is alphabetical by OmschrijvingTest and does not follow insertion order,
            // since Zebrapad was added first.
            Assert.Equal(new[] { "Appel", "Beuk", "Zebrapad" }, fouten.Select(f => f.OmschrijvingTest));
            Assert.DoesNotContain(fouten, f => f.StatusControle == StatusControle.FoutmeldingOnterecht);
            // The count matches the filtered list (3), while c.Fouten still holds all 4 errors, so
            // filtering must not remove anything from the source collection.
            Assert.Equal(3, c.GetNietOnterechteFoutenCount());
            Assert.Equal(4, c.Fouten.Count);
        }

        [Fact]
        public void CloneWithoutFoutenCopiesTheControlButNotItsErrorsCriterionOrSortOrder()
        {
            // Every copied field gets a value other than its default, so a field the clone does
            // not carry over would fail the tuple comparison below.
            Controle c = new Controle { KwaliteitsType = KwaliteitsTypes.WBI, KwaliteitsToets = KwaliteitsToetsen.Juistheid, LotGrootte = 120,
                AantalGecontroleerdeItems = 32, Aanvaardingsgetal = 2, HerberekendAanvaardingsgetal = 3, KeuringsNiveau = KeuringsNiveaus.Verstrengd,
                AfwerkingsStatus = AfwerkingsStatus.Afgewerkt, Resultaat = ControleResultaat.Afgekeurd, Beslissing = Beslissingen.Afgekeurd,
                AQL = 1.5, GoedkeurCriterium = 0.9, SortOrder = "3" };
            // One error is added so that an empty Fouten on the clone shows errors are not copied.
            c.Fouten.Add(new FoutOpDeellevering());

            Controle k = c.CloneWithoutFouten();

            Assert.Equal((KwaliteitsTypes.WBI, KwaliteitsToetsen.Juistheid, 120, 32, 2, 3, KeuringsNiveaus.Verstrengd, AfwerkingsStatus.Afgewerkt, ControleResultaat.Afgekeurd, Beslissingen.Afgekeurd, 1.5),
                (k.KwaliteitsType, k.KwaliteitsToets, k.LotGrootte, k.AantalGecontroleerdeItems, k.Aanvaardingsgetal, k.HerberekendAanvaardingsgetal, k.KeuringsNiveau, k.AfwerkingsStatus, k.Resultaat, k.Beslissing, k.AQL));
            Assert.Empty(k.Fouten);
            // The clone resets GoedkeurCriterium to 0.0 and SortOrder to the text "0" instead of
            // copying 0.9 and "3".
            Assert.Equal((0.0, "0"), (k.GoedkeurCriterium, k.SortOrder));
        }

        [Fact]
        public void DefaultsortOrdersBySortOrderAsText()
        {
            // The duplicate "2" checks that equal keys sort side by side, and "10" shows whether
            // the order is by text or by number.
            List<Controle> controles = new[] { "2", "10", "1", "2" }.Select(s => new Controle { SortOrder = s }).ToList();

            controles.Sort(Controle.Defaultsort);

            // SortOrder is compared as text, so "10" comes before "2" because '1' sorts before
            // '2'. A numeric sort would give 1, 2, 2, 10.
            Assert.Equal(new[] { "1", "10", "2", "2" }, controles.Select(c => c.SortOrder));
        }

        [Theory]
        [InlineData(KwaliteitsTypes.GRB, KwaliteitsToetsen.GrafischeConsistentieSteekproef, "GRB Grafische consistentie steekproef")]
        [InlineData(KwaliteitsTypes.Ontvangstnazicht, KwaliteitsToetsen.None, "Ontvangstnazicht")]
        public void ToStringShowsTypeAndToetsByTheirStringValues(KwaliteitsTypes type, KwaliteitsToetsen toets, string expected)
        {
            // Each enum is shown by its string value joined with a space, for example
            // GrafischeConsistentieSteekproef becomes "Grafische consistentie steekproef". A None
            // toets leaves only the type.
            Assert.Equal(expected, new Controle { KwaliteitsType = type, KwaliteitsToets = toets }.ToString());
        }

        /// <summary>The caller's generic tests: a test method that builds the class's selection, and ProcessSelection.</summary>
        public static class GeneriekeTesten
        {
            /// <summary>
            /// This list is static and shared by every ExecuteTest call. Each entry holds the
            /// method name and its arguments, so the test can assert the order of the calls.
            /// </summary>
            public static readonly List<string> Calls = new List<string>();

            /// <summary>
            /// Adds an empty selection table named after the class to fds and returns 17 as the lot
            /// size. The expected output shows ExecuteTest has filled Ent1 with "Gbg" and
            /// TelEnkelInTelzone with True.
            /// </summary>
            public static int TelGebouwen(Test test, FeatureDataSet fds, string klasse)
            {
                FeatureDataTable selectie = new FeatureDataTable { TableName = klasse };
                fds.Tables.Add(selectie);
                Calls.Add($"TelGebouwen {test.Parameters["Ent1"]} {test.Parameters["TelEnkelInTelzone"]} {klasse}");
                return 17;
            }

            /// <summary>
            /// Records a replay: the name of the selection table from the earlier run, the current
            /// klasse, and the entity.
            /// </summary>
            public static void ProcessSelection(FeatureDataTable selectie, FeatureDataSet fds, string klasse, string entiteit)
            {
                Calls.Add($"ProcessSelection {selectie.TableName} {klasse} {entiteit}");
            }
        }

        [Fact]
        public void ExecuteTestRunsTheNamedMethodOnceAndThenReplaysItsSelection()
        {
            // The single entity "Gbg" is expected back both as Ent1 and as the entiteit passed to
            // ProcessSelection.
            Test test = new Test { TestID = 12, MethodeNaam = "TelGebouwen", Entiteiten = new List<EntiteitOfTabel> { new EntiteitOfTabel("Gbg", "", "", "") } };
            FeatureDataSet fds = new FeatureDataSet();
            List<ExecutedTest> executed = new List<ExecutedTest>();
            // All three components share one test; ander differs from the other two only in its
            // second constructor flag.
            DataComponent eerste = new DataComponent(test, true, false), tweede = new DataComponent(test, true, false), ander = new DataComponent(test, false, false);

            // The order matters. eerste runs TelGebouwen for "GRB Ligging". tweede then replays
            // that selection for "GRB Typologie" instead of calling TelGebouwen. ander calls
            // TelGebouwen anew.
            eerste.ExecuteTest(fds, "GRB Ligging", typeof(GeneriekeTesten), executed);
            tweede.ExecuteTest(fds, "GRB Typologie", typeof(GeneriekeTesten), executed);
            ander.ExecuteTest(fds, "GRB Ligging", typeof(GeneriekeTesten), executed);

            Assert.Equal(new[] { "TelGebouwen Gbg True GRB Ligging", "ProcessSelection GRB Ligging GRB Typologie Gbg", "TelGebouwen Gbg True GRB Ligging" }, GeneriekeTesten.Calls);
            // The replaying component also gets LotSize 17, the value returned by the earlier run.
            Assert.Equal(new[] { 17, 17, 17 }, new[] { eerste.LotSize, tweede.LotSize, ander.LotSize });
            // Three components give only two entries, as many as the TelGebouwen runs.
            Assert.Equal(2, executed.Count);
            // The selection table that TelGebouwen added to fds is gone afterwards. The count goes
            // through the System.Data.DataSet view of fds.
            Assert.Equal(0, ((System.Data.DataSet)fds).Tables.Count);
        }
    }
}
