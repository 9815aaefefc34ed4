/*
 * Builds the rows a report test needs in the MIRO business store: one Levering per instance, then
 * controls, quality classes with optional statistics, tests and their errors. Each row is saved
 * through Put, so later rows can refer to its Id. Report hands these to
 * ControleServices.Report.CreateReport together with the instance's BackgroundWorker, whose
 * progress events collect in Voortgang.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ControleServices;
using JALVATIA.ControleServices;
using JALVATIA.MIRO.Business;
using MControle = JALVATIA.MIRO.Business.Controle;
using MKlasse = JALVATIA.MIRO.Business.KwaliteitsKlasse;
using MTest = JALVATIA.MIRO.Business.Test;

// One test at a time: Debian's Mono 6.8 crashed once loading assemblies on parallel test threads.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Reports.Tests
{
    /// <summary>
    /// The rows one test puts in the MIRO database for itself (ids from Put()), and the
    /// BackgroundWorker whose progress the report calls record.
    /// </summary>
    public class Miro
    {
        /// <summary>
        /// Every control made through this instance hangs from this Levering through its own Data
        /// row.
        /// </summary>
        public readonly Levering Levering;
        /// <summary>
        /// Progress percentages in the order they were reported.
        /// </summary>
        public readonly List<int> Voortgang = new List<int>();
        /// <summary>
        /// WorkerReportsProgress must be true, or ReportProgress throws. The field is not readonly
        /// because Report passes it by ref.
        /// </summary>
        public BackgroundWorker Worker = new BackgroundWorker { WorkerReportsProgress = true };

        public Miro(string naam = "Levering")
        {
            Levering = Put(new Levering { Description = naam, fk_LeveringResultaat = 1, fk_LeveringValidatieStatus = 1 });
            Worker.ProgressChanged += (s, e) => Voortgang.Add(e.ProgressPercentage);
        }

        /// <summary>
        /// Saves the object and returns it, so it can be created, saved and its Id used in one
        /// expression.
        /// </summary>
        public static T Put<T>(T o) where T : BusinessObject
        {
            o.Put();
            return o;
        }

        public MControle Controle(ControleTypes type = ControleTypes.Geocode, int resultaat = 2)
        {
            Data data = Put(new Data { fk_Levering = Levering.Id });
            return Put(new MControle { fk_Data = data.Id, fk_ControleType = (int)type, fk_ControleResultaat = resultaat, fk_ControleValidatieStatus = 1 });
        }

        /// <summary>A quality class checked by the control, with its stored statistics when given.</summary>
        public static MKlasse Klasse(MControle c, KwaliteitsTypes type, KwaliteitsToetsen toets, string stats = null)
        {
            MKlasse k = Put(new MKlasse { fk_KwaliteitsType = (int)type, fk_KwaliteitsToets = (int)toets });
            // With no control, only the class row is stored.
            if (c != null)
            {
                // Links the class to the control with level Normaal and result Goedgekeurd.
                ControleKwaliteitsKlasse ckk = Put(new ControleKwaliteitsKlasse { fk_Controle = c.Id, fk_KwaliteitsKlasse = k.Id,
                    fk_ControleKeuringsniveau = (int)KeuringsNiveaus.Normaal, fk_ControleResultaat = (int)ControleResultaat.Goedgekeurd });
                if (stats != null)
                    Put(new ControleStatistiek { fk_ControleKwaliteitsKlasse = ckk.Id, fk_Contact_Operator = 7, Body = stats });
            }
            return k;
        }

        /// <summary>A statistics body as Configuratie.SaveSampleSizeToMIRO stores it; null leaves a node out.</summary>
        public static string Stats(string lot, string items, string aanv, string herberekend, string aql, string gk)
        {
            // The nodes are concatenated with no root element. For example, Stats("100", "20",
            // "1", null, "1.5", "0.9") writes every node except HerberekendAanvaardingsGetal, and
            // SteekproefGrootte is always 13.
            string body = "";
            foreach (var n in new[] { ("AQL", aql), ("GoedkeurCriterium", gk), ("LotGrootte", lot), ("SteekproefGrootte", "13"),
                ("AanvaardingsGetal", aanv), ("AantalTeControlerenItems", items), ("HerberekendAanvaardingsGetal", herberekend) })
                if (n.Item2 != null)
                    body += "<" + n.Item1 + ">" + n.Item2 + "</" + n.Item1 + ">";
            return body;
        }

        public static MTest Test(MKlasse k, bool automatisch = true, string bestek = null)
        {
            // Each test gets its own GTest row, which holds the automatic flag.
            return Put(new MTest { fk_KwaliteitsKlasse = k.Id, fk_GTest = Put(new GTest { IsAutomatisch = automatisch }).Id, Bestek = bestek });
        }

        /// <summary>An error of the test; inhoud is the Fout XML's feature part.</summary>
        public static Resultaat Fout(MTest t, ResultaatControleStatus status, string inhoud)
        {
            // The body ends with an OmschrijvingTest of "test <id>", so each error names its test.
            return Put(new Resultaat { fk_Test = t.Id, fk_ResultaatControleStatus = (int)status,
                Body = "<Fout>" + inhoud + "<OmschrijvingTest>test " + t.Id + "</OmschrijvingTest></Fout>" });
        }

        public static string G(string idn)
        {
            // Feature part for a Gbg entity with the given IDN, meant as inhoud for Fout.
            return "<Entiteit>Gbg</Entiteit><IDN>" + idn + "</IDN>";
        }

        public QualityReport Report(MControle c, List<Resultaat> fouten, List<JALVATIA.ControleServices.Controle> controles = null)
        {
            // Passes the worker by ref, together with the optional list of ControleServices
            // controls.
            return ControleServices.Report.CreateReport(Levering, c, fouten, true, 7, ref Worker, controles);
        }
    }
}
