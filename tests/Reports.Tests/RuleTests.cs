/*
 * Pins down, case by case, the rules the report builders rest on. It covers which table an error
 * lands in by quality type and status, and the order of the sections. It also covers which errors
 * the GRB Ligging section takes in, how stored statistics become section numbers, when
 * BepaalUniekeFoutenForHlb treats two errors as the same, and what LoadXml reads back. Each theory
 * row builds its own delivery through Miro's helpers, so rows share no data.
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
using S = JALVATIA.MIRO.Business.ResultaatControleStatus;

namespace Reports.Tests
{
    /// <summary>The rules the report jobs rest on, each case on rows of its own.</summary>
    public class RuleTests
    {
        /// <summary>
        /// The last argument names the one table expected to hold a row, or is empty when the error
        /// lands in none of them.
        /// </summary>
        [Theory]
        [InlineData(KwaliteitsTypes.Ontvangstnazicht, S.Fout, "Ontvankelijkheidscontrole")]
        [InlineData(KwaliteitsTypes.Ontvangstnazicht, S.Gecorrigeerd, "Ontvankelijkheidscontrole")]
        [InlineData(KwaliteitsTypes.Ontvangstnazicht, S.Opheffing, "")]
        [InlineData(KwaliteitsTypes.NietToegelatenFout, S.Fout, "NietToegelatenFouten")]
        [InlineData(KwaliteitsTypes.NietToegelatenFout, S.Commentaar, "NietToegelatenFoutenBemerkingen")]
        [InlineData(KwaliteitsTypes.NietToegelatenFout, S.Nagekeken, "")]
        [InlineData(KwaliteitsTypes.GSL, S.Fout, "Fouten")]
        [InlineData(KwaliteitsTypes.GSL, S.Nagekeken, "Bemerkingen")]
        [InlineData(KwaliteitsTypes.GSL, S.Gecorrigeerd, "")]
        [InlineData(KwaliteitsTypes.GSL, S.Naverkenning, "")]
        public void Errors_are_grouped_by_class_and_status(KwaliteitsTypes type, S status, string tabel)
        {
            Miro m = new Miro();
            MControle c = m.Controle();
            // A GSL Ligging class is always made, so the section exists for the Fouten and
            // Bemerkingen checks even when the error's class is of another type.
            Klasse(c, KwaliteitsTypes.GSL, KwaliteitsToetsen.Ligging);
            MKlasse k = Klasse(c, type, KwaliteitsToetsen.Ligging);
            List<Resultaat> fouten = new List<Resultaat> { Fout(Test(k), status, G("1")) };

            QualityReport r = m.Report(c, fouten);

            ReportSection s = r.KwaliteitsTypes[KwaliteitsTypes.GSL][KwaliteitsToetsen.Ligging];
            var tabellen = new Dictionary<string, DataTable> { { "Ontvankelijkheidscontrole", r.Ontvankelijkheidscontrole }, { "NietToegelatenFouten", r.NietToegelatenFouten },
                { "NietToegelatenFoutenBemerkingen", r.NietToegelatenFoutenBemerkingen }, { "Fouten", s.Fouten }, { "Bemerkingen", s.Bemerkingen } };
            // Joins the names of the non-empty tables in the dictionary's order; at most one name
            // is expected.
            Assert.Equal(tabel, string.Join(",", tabellen.Where(t => t.Value.Rows.Count > 0).Select(t => t.Key)));
            // Only a Naverkenning result sets the flag, even though it adds no row to any table.
            Assert.Equal(status == S.Naverkenning, r.hasFoutenMetNaverkenning);
            // The list is emptied in every row, including the statuses that produce no table row.
            Assert.Empty(fouten);
        }

        [Theory]
        [InlineData(ControleTypes.Geocode, "1,2", "3", 0)]
        [InlineData(ControleTypes.Terrein, "1,3", "2", 1)]
        public void Sections_follow_type_then_test_and_GRB_Ligging_takes_in_recuperation_or_GDF_errors(ControleTypes type, string grbLigging, string blijft, int gdfFouten)
        {
            Miro m = new Miro();
            MControle c = m.Controle(type);
            MKlasse grb = Klasse(c, KwaliteitsTypes.GRB, KwaliteitsToetsen.Ligging, Stats("100", "20", "2", "-999999", "4", "-999999"));
            MKlasse recup = Klasse(c, KwaliteitsTypes.GRB, KwaliteitsToetsen.RecuperatieTopo);
            // GDF statistics with a null recalculated value: lot 40, 9 items, acceptance number 1,
            // AQL 6. The LiggingGDF section expects exactly these, with criterion -1.0.
            MKlasse gdf = Klasse(c, KwaliteitsTypes.GRB, KwaliteitsToetsen.LiggingGdf, Stats("40", "9", "1", null, "6", "-999999"));
            MKlasse typologie = Klasse(c, KwaliteitsTypes.GSL, KwaliteitsToetsen.Typologie);
            MKlasse ligging = Klasse(c, KwaliteitsTypes.GSL, KwaliteitsToetsen.Ligging);
            Klasse(c, KwaliteitsTypes.Afwerkingsfase, KwaliteitsToetsen.Volledigheid);
            List<Resultaat> fouten = new List<Resultaat> { Fout(Test(grb), S.Fout, G("1")), Fout(Test(recup), S.Fout, G("2")),
                Fout(Test(gdf), S.Fout, G("3")), Fout(Test(typologie), S.Fout, G("4")), Fout(Test(ligging), S.Fout, G("5")) };

            QualityReport r = m.Report(c, fouten);

            // Sections come GSL before GRB and Ligging before Typologie, whatever order the
            // classes were created in. RecuperatieTopo, LiggingGdf and Afwerkingsfase get no
            // section of their own.
            Assert.Equal(new[] { "GSL.Ligging", "GSL.Typologie", "GRB.Ligging" }, r.KwaliteitsTypes.SelectMany(t => t.Value.Keys.Select(k => t.Key + "." + k)));
            Assert.Equal(grbLigging, string.Join(",", r.KwaliteitsTypes[KwaliteitsTypes.GRB][KwaliteitsToetsen.Ligging].Fouten.Rows.Cast<DataRow>().Select(x => x["IDN1"])));
            // The one error left to the caller is the one that GRB Ligging did not take.
            Assert.Contains("<IDN>" + blijft + "</IDN>", fouten.Single().Body);
            ReportSection g = r.LiggingGDF;
            Assert.Equal((9, 1, 40, 6.0, -1.0, gdfFouten), (g.AantalGecontroleerdeItems, g.Aanvaardingsgetal, g.LotGrootte, g.AQL, g.GoedkeurCriterium, g.FoutenCount));
        }

        [Theory]
        [InlineData("32", "-999999", "-999999", "-999999", 32, 3, -1.0, -1.0)]
        [InlineData("0", "", "4", "5", 200, 3, 4.0, 5.0)]
        [InlineData("32", null, "4", "5", 32, 3, 4.0, 5.0)]
        public void The_stored_statistics_give_the_section_numbers(string items, string herberekend, string aql, string gk, int eItems, int eAanv, double eAql, double eGk)
        {
            Miro m = new Miro();
            MControle c = m.Controle();
            Klasse(c, KwaliteitsTypes.GSL, KwaliteitsToetsen.Ligging, Stats("200", items, "3", herberekend, aql, gk));

            ReportSection s = m.Report(c, new List<Resultaat>()).KwaliteitsTypes[KwaliteitsTypes.GSL][KwaliteitsToetsen.Ligging];

            Assert.Equal((200, eItems, eAanv, eAql, eGk), (s.LotGrootte, s.AantalGecontroleerdeItems, s.Aanvaardingsgetal, s.AQL, s.GoedkeurCriterium));
        }

        [Theory]
        [InlineData(false, "<Entiteit>Gbg</Entiteit><IDN>1</IDN>", "<Entiteit>Gbg</Entiteit><IDN>1</IDN>", 2, 2)]
        [InlineData(true, "<Tabel>T</Tabel><IDN>1</IDN>", "<Tabel>T</Tabel><IDN>1</IDN>", 1, 0)]
        [InlineData(true, "<Entiteit>Gbg</Entiteit>", "<Entiteit>Gbg</Entiteit>", 2, 0)]
        [InlineData(true, "<Entiteit>Gbg</Entiteit><IDN1>1</IDN1>", "<Entiteit>Gbg</Entiteit><IDN1>1</IDN1>", 1, 0)]
        [InlineData(true, "<Entiteit1>A</Entiteit1><IDN1>1</IDN1><Entiteit2>B</Entiteit2><IDN2>2</IDN2>",
            "<Entiteit1>B</Entiteit1><IDN1>2</IDN1><Entiteit2>A</Entiteit2><IDN2>1</IDN2>", 1, 0)]
        [InlineData(true, "<Tabel1>A</Tabel1><IDN1>1</IDN1><Tabel2>B</Tabel2><IDN2>2</IDN2>", "<Tabel1>A</Tabel1><IDN1>1</IDN1>", 2, 2)]
        public void Duplicates_are_judged_on_the_feature_key_within_an_automatic_test(bool automatisch, string eerste, string tweede, int uniek, int dubbel)
        {
            MKlasse k = Klasse(null, KwaliteitsTypes.GRB, KwaliteitsToetsen.Codering);
            JALVATIA.MIRO.Business.Test t = Test(k, automatisch);
            List<Resultaat> fouten = new List<Resultaat> { Fout(t, S.Fout, eerste), Fout(t, S.Fout, tweede) };
            List<int> uniekeFouten = new List<int>();
            DataTable dubbeleFouten = new DataTable { Columns = { { "fout", typeof(int) }, { "exemplaar", typeof(string) } } };

            Report.BepaalUniekeFoutenForHlb(fouten, ref uniekeFouten, ref dubbeleFouten);

            // The unique ids expected are the first "uniek" errors, in list order.
            Assert.Equal(fouten.Take(uniek).Select(f => f.Id), uniekeFouten);
            Assert.Equal(dubbel, dubbeleFouten.Rows.Count);
        }

        [Fact]
        public void LoadXml_reads_the_remarks_of_the_sections_it_has_and_the_verdict_from_the_delivery()
        {
            Miro m = new Miro();
            // The delivery's own result differs from the Beoordeling stored in the report, and the
            // delivery's result is expected to win.
            m.Levering.fk_LeveringResultaat = (int)LeveringResultaat.GoedgekeurdMetOpmerkingen;
            m.Levering.Put();
            Put(new LeveringRapport { fk_Levering = m.Levering.Id, Rapport = "<rapport><OntvankelijkheidscontroleBemerking>o</OntvankelijkheidscontroleBemerking>"
                + "<NietToegelatenFoutenBemerking>n</NietToegelatenFoutenBemerking><GSL><Ligging>l</Ligging><Codering>c</Codering></GSL>"
                + "<Bemerkingen>b</Bemerkingen><Beoordeling>Afgekeurd</Beoordeling></rapport>" });
            // Only the Ligging and Typologie sections exist. Ligging gets "l", Typologie has no
            // stored element and stays empty, and the stored Codering remark has no section to go
            // to.
            ReportNormal r = new ReportNormal { LeveringID = m.Levering.Id, KwaliteitsTypes = { { KwaliteitsTypes.GSL, new Dictionary<KwaliteitsToetsen, ReportSection> {
                { KwaliteitsToetsen.Ligging, new ReportSection() }, { KwaliteitsToetsen.Typologie, new ReportSection() } } } } };

            r.LoadXml();

            Assert.Equal(("o", "n", "l", "", "b", LeveringResultaat.GoedgekeurdMetOpmerkingen), (r.OntvankelijkheidscontroleBemerking, r.NietToegelatenFoutenBemerking,
                r.KwaliteitsTypes[KwaliteitsTypes.GSL][KwaliteitsToetsen.Ligging].Opmerking, r.KwaliteitsTypes[KwaliteitsTypes.GSL][KwaliteitsToetsen.Typologie].Opmerking, r.Bemerkingen, r.Beoordeling));
        }
    }
}
