/*
 * Tests the report builders, the Save and LoadXml round trip of a QualityReport, and the duplicate
 * check BepaalUniekeFoutenForHlb, each against a delivery in the MIRO database. Each test first
 * sets up controls, quality classes with stored statistics, and error results through Miro's
 * helpers. It then builds a report and checks its tables, its sections, the progress values and
 * the errors left in the caller's list. The Save test reads the stored rows back afterwards, so a
 * report must be saved before a fresh report object calls LoadXml.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ControleServices;
using JALVATIA.ControleServices;
using JALVATIA.MIRO.Business;
using Xunit;
using static Reports.Tests.Miro;
using MControle = JALVATIA.MIRO.Business.Controle;
using MKlasse = JALVATIA.MIRO.Business.KwaliteitsKlasse;

namespace Reports.Tests
{
    /// <summary>The jobs of the report classes, each on a delivery of its own in the MIRO database.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Shorthand for the plain error status that most results below use; the other statuses are
        /// written out where a test depends on them.
        /// </summary>
        const ResultaatControleStatus F = ResultaatControleStatus.Fout;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CreateReport_builds_the_report_of_a_delivery_or_of_one_control(bool eenControle)
        {
            Miro m = new Miro("Levering 5");
            // c1 carries the GSL, intake and not-admitted classes and c2 carries only SKR, so a
            // report on c1 alone leaves SKR out and leaves its error in the list.
            MControle c1 = m.Controle(), c2 = m.Controle();
            // Stored statistics: lot 200, 32 items checked, acceptance number 3 recalculated to 2,
            // AQL 4 and a -999999 criterion. The assertion below expects acceptance number 2 and
            // criterion -1.0 from them.
            MKlasse gsl = Klasse(c1, KwaliteitsTypes.GSL, KwaliteitsToetsen.Ligging, Stats("200", "32", "3", "2", "4", "-999999"));
            // Here the recalculated value is -999999, so the section keeps the plain acceptance
            // number 1, while the criterion 2 comes through as 2.0.
            MKlasse skr = Klasse(c2, KwaliteitsTypes.SKR, KwaliteitsToetsen.Typologie, Stats("80", "20", "1", "-999999", "4", "2"));
            MKlasse intake = Klasse(c1, KwaliteitsTypes.Ontvangstnazicht, KwaliteitsToetsen.Volledigheid);
            MKlasse ntf = Klasse(c1, KwaliteitsTypes.NietToegelatenFout, KwaliteitsToetsen.Conformiteit);
            // The Illustratie element in the body is what puts this error's file name into the
            // report's Illustraties map.
            Resultaat fGsl = Fout(Test(gsl), F, G("3") + "<Illustratie>fout3.png</Illustratie>");
            Resultaat fSkr = Fout(Test(skr), F, G("4"));
            // Intake and not-admitted errors go to their own delivery-wide tables, not to a
            // quality-type section.
            List<Resultaat> fouten = new List<Resultaat> { Fout(Test(intake), F, G("1")), Fout(Test(ntf), F, G("2")), fGsl, fSkr };

            // Null reports on the whole delivery; c1 limits the sections to c1's classes and sets
            // ControleID.
            QualityReport r = m.Report(eenControle ? c1 : null, fouten);

            Assert.IsType<ReportNormal>(r);
            // Expected progress sequence of a normal report; Report90 expects 15, 25, 35, 40, 90,
            // 95 instead.
            Assert.Equal(new[] { 10, 15, 25, 35, 90, 95 }, m.Voortgang);
            Assert.Equal(("Levering 5", eenControle ? c1.Id : 0, m.Levering.Id, true), (r.Title, r.ControleID, r.LeveringID, r.isDraft));
            Assert.Equal("1", r.Ontvankelijkheidscontrole.Rows.Cast<DataRow>().Single()["IDN1"]);
            Assert.Equal("2", r.NietToegelatenFouten.Rows.Cast<DataRow>().Single()["IDN1"]);
            Assert.Equal(eenControle ? new[] { KwaliteitsTypes.GSL } : new[] { KwaliteitsTypes.GSL, KwaliteitsTypes.SKR }, r.KwaliteitsTypes.Keys.ToArray());
            ReportSection s = r.KwaliteitsTypes[KwaliteitsTypes.GSL][KwaliteitsToetsen.Ligging];
            // One error against acceptance number 2 on 32 items is expected to give Goedgekeurd at
            // level Normaal.
            Assert.Equal((200, 32, 2, 4.0, -1.0, KeuringsNiveaus.Normaal, ControleResultaat.Goedgekeurd),
                (s.LotGrootte, s.AantalGecontroleerdeItems, s.Aanvaardingsgetal, s.AQL, s.GoedkeurCriterium, s.KeuringsNiveau, s.Uitspraak));
            DataRow rij = s.Fouten.Rows.Cast<DataRow>().Single();
            // Each error row holds the result id twice (ID and UniqueID), the entity and IDN in
            // numbered columns, and the test description as "test " plus the test id.
            Assert.Equal(new object[] { fGsl.Id, "Gbg", "3", "test " + fGsl.Test.Id, fGsl.Id }, new[] { rij["ID"], rij["Entiteit1"], rij["IDN1"], rij["Omschrijving test"], rij["UniqueID"] });
            Assert.Equal("fout3.png", r.Illustraties[fGsl.Id]);
            if (!eenControle)
                Assert.Equal((80, 20, 1, 2.0), (r.KwaliteitsTypes[KwaliteitsTypes.SKR][KwaliteitsToetsen.Typologie].LotGrootte,
                    r.KwaliteitsTypes[KwaliteitsTypes.SKR][KwaliteitsToetsen.Typologie].AantalGecontroleerdeItems,
                    r.KwaliteitsTypes[KwaliteitsTypes.SKR][KwaliteitsToetsen.Typologie].Aanvaardingsgetal,
                    r.KwaliteitsTypes[KwaliteitsTypes.SKR][KwaliteitsToetsen.Typologie].GoedkeurCriterium));
            // Every error the report handled is taken out of the caller's list.
            Assert.Equal(eenControle ? new[] { fSkr } : new Resultaat[0], fouten);
        }

        [Fact]
        public void CreateReport_with_in_memory_controls_takes_their_statistics_and_reloads_nothing()
        {
            Miro m = new Miro();
            MControle c = m.Controle();
            MKlasse gsl = Klasse(c, KwaliteitsTypes.GSL, KwaliteitsToetsen.Ligging, Stats("200", "32", "3", "2", "4", "-999999"));
            // A stored report with remarks, and a rejected delivery, are put in place to show that
            // CreateReport with given controls reads neither back.
            Put(new LeveringRapport { fk_Levering = m.Levering.Id, Rapport = "<rapport><OntvankelijkheidscontroleBemerking>x</OntvankelijkheidscontroleBemerking>"
                + "<NietToegelatenFoutenBemerking>x</NietToegelatenFoutenBemerking><Bemerkingen>opgeslagen</Bemerkingen></rapport>" });
            m.Levering.fk_LeveringResultaat = (int)LeveringResultaat.Afgekeurd;
            m.Levering.Put();
            // The GSL control brings lot 50, acceptance number 1 and AQL 6; the Afwerkingsfase
            // control gets no section, so the report holds a single one.
            var controles = new List<JALVATIA.ControleServices.Controle> {
                new JALVATIA.ControleServices.Controle { KwaliteitsType = KwaliteitsTypes.GSL, KwaliteitsToets = KwaliteitsToetsen.Ligging, LotGrootte = 50,
                    Aanvaardingsgetal = 1, HerberekendAanvaardingsgetal = -999999, AQL = 6, GoedkeurCriterium = -999999,
                    KeuringsNiveau = KeuringsNiveaus.Verstrengd, Resultaat = ControleResultaat.Afgekeurd },
                new JALVATIA.ControleServices.Controle { KwaliteitsType = KwaliteitsTypes.Afwerkingsfase, KwaliteitsToets = KwaliteitsToetsen.Volledigheid } };

            QualityReport r = m.Report(null, new List<Resultaat> { Fout(Test(gsl), F, G("1")) }, controles);

            ReportSection s = r.KwaliteitsTypes.Single().Value.Single().Value;
            // The checked items equal the lot size 50. The -999999 values give acceptance number 1
            // and criterion -1.0. Level and verdict come from the control as given.
            Assert.Equal((50, 50, 1, 6.0, -1.0, KeuringsNiveaus.Verstrengd, ControleResultaat.Afgekeurd, 1),
                (s.LotGrootte, s.AantalGecontroleerdeItems, s.Aanvaardingsgetal, s.AQL, s.GoedkeurCriterium, s.KeuringsNiveau, s.Uitspraak, s.Fouten.Rows.Count));
            Assert.Equal(("", LeveringResultaat.NogGeenResultaat), (r.Bemerkingen, r.Beoordeling));
        }

        [Fact]
        public void CreateReport90_files_the_errors_under_the_five_checks_by_specification()
        {
            Miro m = new Miro("Deellevering 90");
            MKlasse grb = Klasse(null, KwaliteitsTypes.GRB, KwaliteitsToetsen.Ligging);
            Resultaat a = Fout(Test(grb, bestek: "AF1"), F, G("1")), b = Fout(Test(grb, bestek: "AF10"), F, G("2")),
                cc = Fout(Test(grb, bestek: "AF4"), F, G("3")), e = Fout(Test(grb, bestek: "ADK5"), F, G("5")),
                d = Fout(Test(grb, bestek: "X1"), F, G("4") + "<Bemerking>Nieuwe fout</Bemerking>"), oud = Fout(Test(grb), F, G("6")),
                commentaar = Fout(Test(grb), ResultaatControleStatus.Commentaar, G("7")), nagekeken = Fout(Test(grb, bestek: "AF1"), ResultaatControleStatus.Nagekeken, G("8"));
            List<Resultaat> fouten = new List<Resultaat> { a, b, cc, d, e, oud, commentaar, nagekeken };

            // After the errors come the draft flag (false), operator 7 and the worker that
            // receives the progress values.
            Report90 r = Assert.IsType<Report90>(Report.CreateReport90(m.Levering, null, fouten, false, 7, ref m.Worker));

            Assert.Equal(new[] { "ControlesA", "ControlesB", "ControlesC", "ControlesD", "ControlesE" }, r.Controles.Keys);
            // Bestek codes AF1, AF10, AF4, X1 and ADK5 end up in ControlesA to ControlesE in that
            // order, one error each.
            Assert.Equal(new[] { a.Id, b.Id, cc.Id, d.Id, e.Id }, r.Controles.Values.Select(s => (int)s.Fouten.Rows.Cast<DataRow>().Single()["ID"]));
            // Commentaar and Nagekeken results go to the remarks list whatever their Bestek, so
            // nagekeken with AF1 stays out of ControlesA.
            Assert.Equal(new[] { commentaar.Id, nagekeken.Id }, r.BemerkingenLijst.Rows.Cast<DataRow>().Select(x => (int)x["ID"]));
            // ControlesD takes its errors without removing them from the caller's list.
            Assert.Equal(new[] { d, oud }, fouten);
            Assert.Equal(new[] { 15, 25, 35, 40, 90, 95 }, m.Voortgang);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(false, false)]
        [InlineData(true, false)]
        public void Save_stores_remarks_and_verdict_and_LoadXml_brings_them_back(bool r90, bool perControle)
        {
            Miro m = new Miro();
            MControle open = m.Controle(resultaat: 1), klaar = m.Controle(resultaat: 2);
            Klasse(open, KwaliteitsTypes.GSL, KwaliteitsToetsen.Ligging);
            // Three cases: a per-control normal report, a delivery-wide normal report and a
            // delivery-wide 100% report. None has errors, so only the sections, remarks and
            // statuses matter.
            QualityReport r = r90 ? Report.CreateReport90(m.Levering, null, new List<Resultaat>(), true, 7, ref m.Worker)
                : m.Report(perControle ? open : null, new List<Resultaat>());
            // The remark goes on one section; for Report90 that is ControlesB, which exists even
            // without errors.
            ReportSection sectie = r90 ? r.Controles["ControlesB"] : r.KwaliteitsTypes[KwaliteitsTypes.GSL][KwaliteitsToetsen.Ligging];
            // The ampersand, the angle brackets and the quotes below must survive the round trip
            // through the stored XML.
            r.OntvankelijkheidscontroleBemerking = "tijdig & <volledig>";
            r.NietToegelatenFoutenBemerking = "geen";
            r.Bemerkingen = "eerste";
            r.Beoordeling = LeveringResultaat.Afgekeurd;
            sectie.Opmerking = "zie \"bijlage\"";
            r.Save();
            // A second Save must rewrite the stored row rather than add one, and LoadXml must
            // return the second value.
            r.Bemerkingen = "tweede";
            r.Save();

            // LoadXml only fills sections the report already has, so the fresh normal report gets
            // an empty GSL Ligging section first.
            QualityReport nieuw = r90 ? (QualityReport)new Report90() : new ReportNormal { KwaliteitsTypes = {
                { KwaliteitsTypes.GSL, new Dictionary<KwaliteitsToetsen, ReportSection> { { KwaliteitsToetsen.Ligging, new ReportSection() } } } } };
            nieuw.LeveringID = m.Levering.Id;
            // Copying ControleID lets LoadXml find the per-control row when the report was saved
            // per control.
            nieuw.ControleID = r.ControleID;
            nieuw.LoadXml();

            ReportSection terug = r90 ? nieuw.Controles["ControlesB"] : nieuw.KwaliteitsTypes[KwaliteitsTypes.GSL][KwaliteitsToetsen.Ligging];
            Assert.Equal(("tijdig & <volledig>", "geen", "tweede", "zie \"bijlage\"", LeveringResultaat.Afgekeurd),
                (nieuw.OntvankelijkheidscontroleBemerking, nieuw.NietToegelatenFoutenBemerking, nieuw.Bemerkingen, terug.Opmerking, nieuw.Beoordeling));
            // One stored report per control or delivery, rewritten by the second Save.
            Assert.Equal((perControle ? 1 : 0, perControle ? 0 : 1),
                (Lists.ListControleRapportByControle(open.Id).Count, Lists.ListLeveringRapportByLevering(m.Levering.Id).Count));
            // The stored row records the operator 7 that was passed to the builder.
            Assert.Equal(7, perControle ? Lists.ListControleRapportByControle(open.Id)[0].fk_Contact_Operator : Lists.ListLeveringRapportByLevering(m.Levering.Id)[0].fk_Contact_Operator);
            // A normal control report marks its control finished; any control without a result
            // keeps the delivery unfinished, and the others are marked finished.
            open.Get(open.Id);
            klaar.Get(klaar.Id);
            m.Levering.Get(m.Levering.Id);
            Assert.Equal((!r90 && perControle ? 2 : 1, 2, (int)LeveringResultaat.Afgekeurd, (int)AfwerkingsStatus.NietAfgewerkt),
                (open.fk_ControleValidatieStatus, klaar.fk_ControleValidatieStatus, m.Levering.fk_LeveringResultaat, m.Levering.fk_LeveringValidatieStatus));
        }

        [Fact]
        public void BepaalUniekeFoutenForHlb_keeps_one_error_per_feature_and_test_and_lists_the_duplicates()
        {
            MKlasse k = Klasse(null, KwaliteitsTypes.GRB, KwaliteitsToetsen.Codering);
            JALVATIA.MIRO.Business.Test t1 = Test(k), t2 = Test(k);
            // a1 and a2 share a test and a feature, b1 has the same feature under another test,
            // and the last result is Gecorrigeerd.
            Resultaat a1 = Fout(t1, F, G("1")), a2 = Fout(t1, F, G("1")), b1 = Fout(t2, F, G("1")), gecorrigeerd = Fout(t2, ResultaatControleStatus.Gecorrigeerd, G("2"));
            List<int> uniek = new List<int>();
            DataTable dubbel = new DataTable { Columns = { { "fout", typeof(int) }, { "exemplaar", typeof(string) } } };

            Report.BepaalUniekeFoutenForHlb(new List<Resultaat> { a1, a2, b1, gecorrigeerd }, ref uniek, ref dubbel);

            // a2 repeats a1 within one test and is dropped, b1 is kept because its test differs,
            // and the Gecorrigeerd result is not kept.
            Assert.Equal(new[] { a1.Id, b1.Id }, uniek);
            // Each kept error appears once in the duplicates table, with its feature key written
            // as entity and IDN joined by a bar.
            Assert.Equal(new[] { a1.Id + " Gbg|1", b1.Id + " Gbg|1" }, dubbel.Rows.Cast<DataRow>().Select(x => x["fout"] + " " + x["exemplaar"]));
        }
    }
}
