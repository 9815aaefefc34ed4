/*
 * Builds a QualityReport (a ReportNormal or a Report90) from a delivery, an optional control and
 * its list of result records by sorting each result into report sections. Before any section is
 * filled, the Bepaal helpers scan the whole list and work out which result ids count as unique for
 * each purpose and which results share an entity key. The sections later admit only results found
 * in those id lists. The sections then run in a fixed order, and each one takes its results out of
 * the caller's list with RemoveAll, so later sections no longer see them and the caller's list is
 * changed in place. AddRow turns one result's XML body into a report row, and progress is sent to
 * the supplied BackgroundWorker at fixed percentages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JALVATIA.MIRO.Business;
using System.Xml;
using JALVATIA.ControleServices;
using System.ComponentModel;
using System.Data;
using Test = JALVATIA.MIRO.Business.Test;

namespace ControleServices
{
    /// <summary>
    /// Has no fields of its own: every call creates a new report, keeps its working lists in locals
    /// and shares only the caller's result list, which the report builders shrink as they go.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Passes null for the controls list, so the longer overload reads the control quality
        /// classes from the data layer and calls LoadXml on the report at the end.
        /// </summary>
        public static QualityReport CreateReport(Levering levering, JALVATIA.MIRO.Business.Controle controle, List<Resultaat> fouten, bool draft, int mirocontact, ref BackgroundWorker bgWorker)
        {
            return CreateReport(levering, controle, fouten, draft, mirocontact, ref bgWorker, null);
        }
        /// <summary>
        /// Preconditions: levering is read at once, so it must not be null; bgWorker must have
        /// progress reporting enabled, because BackgroundWorker.ReportProgress throws
        /// InvalidOperationException otherwise; each result needs Test.KwaliteitsKlasse, because
        /// every filter reads it. controle may be null, and controles switches between the
        /// data-layer path and the prebuilt-statistics path.
        /// </summary>
        public static QualityReport CreateReport(Levering levering, JALVATIA.MIRO.Business.Controle controle, List<Resultaat> fouten, bool draft, int mirocontact, ref BackgroundWorker bgWorker, List<JALVATIA.ControleServices.Controle> controles)
        {
            QualityReport report = new ReportNormal();
            report.isDraft = draft;
            report.Title = levering.Description;
            report.LeveringID = levering.Id;
            report.MiroContactOperator = mirocontact;
            // With a null controle, ControleID keeps its default, and on the data-layer path the
            // classes are then gathered for every control of every data set of the delivery.
            if (controle != null) 
            {
                report.ControleID = controle.Id;
            }
            bgWorker.ReportProgress(10);

            // The three id lists are built from the full result list before any section removes
            // entries, so uniqueness is judged across all sections, not per section.
            List<int> uniqueFouten = new List<int>();
            DataTable duplicateFouten = new DataTable();
            duplicateFouten.Columns.Add("fout", typeof(int));
            duplicateFouten.Columns.Add("exemplaar", typeof(string));
            BepaalUniekeFouten(fouten, ref uniqueFouten, ref duplicateFouten);
            report.UniekeFouten = uniqueFouten;
            report.DubbeleFouten = duplicateFouten;

            // This wider list later decides which Commentaar and Nagekeken results may appear as
            // remarks in the quality sections.
            List<int> editeerFouten = new List<int>();
            DataTable editeerFoutenDubbels = new DataTable();
            editeerFoutenDubbels.Columns.Add("fout", typeof(int));
            editeerFoutenDubbels.Columns.Add("exemplaar", typeof(string));
            BepaalEditeerFouten(fouten, ref editeerFouten, ref editeerFoutenDubbels);
            report.EditeerFouten = editeerFouten;
            report.EditeerFoutenDubbels = editeerFoutenDubbels;

            // This list decides which Commentaar results under not-allowed errors reach the
            // remarks table.
            List<int> ntfbemerkingenFouten = new List<int>();
            DataTable ntfBemerkingenFoutenDubbels = new DataTable();
            ntfBemerkingenFoutenDubbels.Columns.Add("fout", typeof(int));
            ntfBemerkingenFoutenDubbels.Columns.Add("exemplaar", typeof(string));
            BepaalNTFBemerkingenFouten(fouten, ref ntfbemerkingenFouten, ref ntfBemerkingenFoutenDubbels);
            report.NTFBemerkingenFouten = ntfbemerkingenFouten;
            report.NTFBemerkingenFoutenDubbels = ntfBemerkingenFoutenDubbels;

            // Scans the full list before any removal and stops at the first result with status
            // Naverkenning.
            report.hasFoutenMetNaverkenning = false;
            foreach (Resultaat f in fouten)
            {
                if (f.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Naverkenning)
                {
                    report.hasFoutenMetNaverkenning = true;
                    break;
                }
            }
            bgWorker.ReportProgress(15);

            #region Ontvankelijkheidscontrole


            List<Resultaat> foutenOntvankelijk = fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsType == (int)KwaliteitsTypes.Ontvangstnazicht; });
            foreach (Resultaat fout in foutenOntvankelijk)
            {
                // A Fout result is shown only if it is in the unique list; any other status passes
                // this test, and the inner check then drops Opheffing. Example: a unique Fout is
                // shown, a duplicate Fout is dropped, a Commentaar is shown and an Opheffing is
                // dropped.
                if (fout.fk_ResultaatControleStatus != (int)ResultaatControleStatus.Fout || uniqueFouten.Contains(fout.Id))
                {
                    if (fout.fk_ResultaatControleStatus != (int)ResultaatControleStatus.Opheffing)
                    {
                        // The uniqueness scan has already fetched every empty body, and this check
                        // only guards AddRow against a result whose body was never loaded.
                        if (string.IsNullOrEmpty(fout.Body))
                        {
                            fout.Get(fout.Id);
                        }
                        report.Ontvankelijkheidscontrole.Rows.Add(AddRow(report.Ontvankelijkheidscontrole.NewRow(), fout, ref report));
                    }
                }
            }
            // Removes every intake result, including the ones that failed the filter, so none of
            // them reaches a later section.
            fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsType == (int)KwaliteitsTypes.Ontvangstnazicht; });
            bgWorker.ReportProgress(25);

            #endregion

            #region Niet toegelaten fouten

            List<Resultaat> foutenNietToegelaten = fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsType == (int)KwaliteitsTypes.NietToegelatenFout; });
            foreach (Resultaat fout in foutenNietToegelaten)
            {
                // Unique Fout results go to the error table, and Commentaar results go to the
                // remarks table only if they are in the NTF list; any other status is dropped
                // without a row.
                if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Fout && uniqueFouten.Contains(fout.Id))
                {
                    if (string.IsNullOrEmpty(fout.Body))
                    {
                        fout.Get(fout.Id);
                    }
                    report.NietToegelatenFouten.Rows.Add(AddRow(report.NietToegelatenFouten.NewRow(), fout, ref report));
                }
                else if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Commentaar && ntfbemerkingenFouten.Contains(fout.Id))
                {
                    if (string.IsNullOrEmpty(fout.Body))
                    {
                        fout.Get(fout.Id);
                    }
                    report.NietToegelatenFoutenBemerkingen.Rows.Add(AddRow(report.NietToegelatenFoutenBemerkingen.NewRow(), fout, ref report));
                }
            }
            // As with intake, every not-allowed result leaves the list here, whether it was shown
            // or not.
            fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsType == (int)KwaliteitsTypes.NietToegelatenFout; });
            bgWorker.ReportProgress(35);

            #endregion

            #region Gecontroleerde kwaliteitsklassen
            // On this path each quality class of the control becomes a section; statistics come
            // from ControleStatistiek bodies in XML.
            List<ControleKwaliteitsKlasse> lckk = new List<ControleKwaliteitsKlasse>();
            if (controles == null)
            {
                if (controle == null)
                {
                    // Walks delivery, then data set, then control, and collects the quality
                    // classes of all of them into one list.
                    foreach (Data d in Lists.ListDataByLevering(levering.Id))
                    {
                        foreach (JALVATIA.MIRO.Business.Controle c in Lists.ListControleByData(d.Id))
                        {
                            lckk.AddRange(Lists.ListControleKwaliteitsKlasseByControle(c.Id));
                        }
                    }
                }
                else
                {
                    lckk = Lists.ListControleKwaliteitsKlasseByControle(controle.Id);
                }

                // Sorting with ControleKwaliteitsKlasse.Reportsort fixes the order in which
                // sections are filled and results are consumed.
                lckk.Sort(ControleKwaliteitsKlasse.Reportsort);
                foreach (ControleKwaliteitsKlasse ckk in lckk)
                {
                    // The type and test are taken from the LookupTable ids of the class and cast
                    // straight to the enums, so the ids must match the enum values.
                    KwaliteitsTypes kwT = (KwaliteitsTypes)((LookupTable)ckk.KwaliteitsKlasse.KwaliteitsType).Id;
                    KwaliteitsToetsen kwToets = (KwaliteitsToetsen)((LookupTable)ckk.KwaliteitsKlasse.KwaliteitsToets).Id;
                    if (kwToets == KwaliteitsToetsen.RecuperatieTopo || kwToets == KwaliteitsToetsen.LiggingGdf)//grb.ligging wordt incl. recup en liggging gdf berekend; hier niet apart tonen
                    {
                        // Only LiggingGdf fills the separate LiggingGDF block; a RecuperatieTopo
                        // entry adds nothing here, and its results can only be shown through the
                        // GRB Ligging section below.
                        if (kwToets == KwaliteitsToetsen.LiggingGdf)
                        {
                            // aanvaardingsgetal, AQL enz zijn er
                            List<ControleStatistiek> statistieken = Lists.ListControleStatistiekByControleKwaliteitsKlasse(ckk.Id);
                            // Only the first statistic is used, and Get reloads it so that its
                            // Body is filled.
                            if (statistieken.Count > 0)
                            {
                                statistieken[0].Get(statistieken[0].Id);
                                // A missing node or an unparsable number throws, and the empty
                                // catch ends the reading quietly; values assigned before the
                                // failure stay on LiggingGDF. Example: without an AQL node, the
                                // item count, acceptance number and lot size are set but AQL and
                                // GoedkeurCriterium are not.
                                try
                                {
                                    // Wrapping the body in a Stats element lets a body made of
                                    // sibling elements parse as one document; the XPath then
                                    // selects that root.
                                    XmlNode xmlStats = Utilities.String2Xml("<Stats>" + statistieken[0].Body + "</Stats>").SelectSingleNode("/Stats");
                                    // Reads AantalGecontroleerdeItems first and
                                    // AantalTeControlerenItems only if the first node is absent;
                                    // if neither is present, the count keeps its previous value.
                                    if (xmlStats.SelectSingleNode("AantalGecontroleerdeItems") != null)
                                    {
                                        report.LiggingGDF.AantalGecontroleerdeItems = Int32.Parse(xmlStats.SelectSingleNode("AantalGecontroleerdeItems").InnerText);
                                    }
                                    else if (xmlStats.SelectSingleNode("AantalTeControlerenItems") != null)//DBOW versie 15.12
                                    {
                                        report.LiggingGDF.AantalGecontroleerdeItems = Int32.Parse(xmlStats.SelectSingleNode("AantalTeControlerenItems").InnerText);
                                    }
                                    report.LiggingGDF.Aanvaardingsgetal = Int32.Parse(xmlStats.SelectSingleNode("AanvaardingsGetal").InnerText);
                                    report.LiggingGDF.LotGrootte = Int32.Parse(xmlStats.SelectSingleNode("LotGrootte").InnerText);
                                    string aql = xmlStats.SelectSingleNode("AQL").InnerText;
                                    // This is a plain string comparison, so only the exact text
                                    // -999999 is stored as -1; any other text goes to
                                    // Double.Parse.
                                    if (aql == "-999999")
                                    {
                                        report.LiggingGDF.AQL = -1;
                                    }
                                    else
                                    {
                                        // Double.Parse uses the current culture, so the decimal
                                        // separator in the stored text has to match the culture of
                                        // the thread.
                                        report.LiggingGDF.AQL = Double.Parse(aql);
                                    }
                                    string goedkeurcriterium = xmlStats.SelectSingleNode("GoedkeurCriterium").InnerText;
                                    if (goedkeurcriterium == "-999999")
                                    {
                                        report.LiggingGDF.GoedkeurCriterium = -1;
                                    }
                                    else
                                    {
                                        report.LiggingGDF.GoedkeurCriterium = Double.Parse(goedkeurcriterium);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else if (kwT != KwaliteitsTypes.Ontvangstnazicht && kwT != KwaliteitsTypes.NietToegelatenFout && kwT != KwaliteitsTypes.Afwerkingsfase)
                    {
                        // The nested dictionaries are created on first use, so a second class with
                        // the same type and test reuses that section and overwrites its level,
                        // verdict and statistics.
                        if (!report.KwaliteitsTypes.ContainsKey(kwT))
                        {
                            report.KwaliteitsTypes.Add(kwT, new Dictionary<KwaliteitsToetsen, ReportSection>());
                        }
                        if (!report.KwaliteitsTypes[kwT].ContainsKey(kwToets))
                        {
                            report.KwaliteitsTypes[kwT].Add(kwToets, new ReportSection());
                        }
                        // The foreign keys are cast straight to KeuringsNiveaus and
                        // ControleResultaat, so they must match those enum values.
                        report.KwaliteitsTypes[kwT][kwToets].KeuringsNiveau = (KeuringsNiveaus)ckk.fk_ControleKeuringsniveau;
                        report.KwaliteitsTypes[kwT][kwToets].Uitspraak = (ControleResultaat)ckk.fk_ControleResultaat;

                        // As in the LiggingGdf block, only the first statistic is read and its
                        // body is reloaded before parsing.
                        List<ControleStatistiek> statistieken = Lists.ListControleStatistiekByControleKwaliteitsKlasse(ckk.Id);
                        if (statistieken.Count > 0)
                        {
                            statistieken[0].Get(statistieken[0].Id);
                            try
                            {
                                //  aanvaardingsgetal, AQL enz zijn er
                                XmlNode xmlStats = Utilities.String2Xml("<Stats>" + statistieken[0].Body + "</Stats>").SelectSingleNode("/Stats");
                                // LotGrootte is read before the item count so that the zero-count
                                // fallback below can use it; if this node is missing, nothing
                                // further in this block is set.
                                report.KwaliteitsTypes[kwT][kwToets].LotGrootte = Int32.Parse(xmlStats.SelectSingleNode("LotGrootte").InnerText);
                                if (xmlStats.SelectSingleNode("AantalGecontroleerdeItems") != null)
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].AantalGecontroleerdeItems = Int32.Parse(xmlStats.SelectSingleNode("AantalGecontroleerdeItems").InnerText);
                                }
                                else if (xmlStats.SelectSingleNode("AantalTeControlerenItems") != null) //DBOW versie 15.12
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].AantalGecontroleerdeItems = Int32.Parse(xmlStats.SelectSingleNode("AantalTeControlerenItems").InnerText);
                                }
                                // Example: LotGrootte 120 with neither count node present leaves
                                // the count at 0, so it becomes 120.
                                if (report.KwaliteitsTypes[kwT][kwToets].AantalGecontroleerdeItems == 0)
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].AantalGecontroleerdeItems = report.KwaliteitsTypes[kwT][kwToets].LotGrootte;
                                }
                                string herberekendAanvaardingsgetal = xmlStats.SelectSingleNode("HerberekendAanvaardingsGetal") == null ? "" : xmlStats.SelectSingleNode("HerberekendAanvaardingsGetal").InnerText;
                                // A recalculated acceptance number takes precedence. The original
                                // is used only when the recalculated one is missing, empty or -999999.
                                if (string.IsNullOrEmpty(herberekendAanvaardingsgetal) || herberekendAanvaardingsgetal == "-999999")
                                {
                                    // Example: HerberekendAanvaardingsGetal -999999 with
                                    // AanvaardingsGetal 5 gives 5, and
                                    // HerberekendAanvaardingsGetal 3 gives 3. A missing
                                    // AanvaardingsGetal on this branch throws into the catch.
                                    report.KwaliteitsTypes[kwT][kwToets].Aanvaardingsgetal = Int32.Parse(xmlStats.SelectSingleNode("AanvaardingsGetal").InnerText);
                                }
                                else
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].Aanvaardingsgetal = Int32.Parse(herberekendAanvaardingsgetal);
                                }
                                // Same -999999 to -1 mapping as in the LiggingGdf block, applied
                                // to this section.
                                string aql = xmlStats.SelectSingleNode("AQL").InnerText;
                                if (aql == "-999999")
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].AQL = -1;
                                }
                                else
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].AQL = Double.Parse(aql);
                                }
                                string goedkeurcriterium = xmlStats.SelectSingleNode("GoedkeurCriterium").InnerText;
                                if (goedkeurcriterium == "-999999")
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].GoedkeurCriterium = -1;
                                }
                                else
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].GoedkeurCriterium = Double.Parse(goedkeurcriterium);
                                }
                            }
                            catch
                            {
                            }
                        }

                        // Matches on the quality class id; the prebuilt-statistics path matches on
                        // type and test instead.
                        List<Resultaat> foutenKwaliteitsklasse = fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.Id == ckk.KwaliteitsKlasse.Id; });
                        //gecorrigeerd 24/4/2012
                        if (kwT == KwaliteitsTypes.GRB && kwToets == KwaliteitsToetsen.Ligging)//bij grb.ligging ook de rup recup en liggging gdf errors mee moeten worden verwerkt
                        {
                            // A Geocode control also takes in the RecuperatieTopo results, a
                            // Terrein control the LiggingGdf results, and any other control type
                            // neither; the partner class is the first entry in lckk with that
                            // test.
                            if (ckk.Controle.fk_ControleType == (int)ControleTypes.Geocode)
                            {
                                ControleKwaliteitsKlasse kRecuperatieTopo = lckk.Find(delegate(ControleKwaliteitsKlasse ck) { return ck.KwaliteitsKlasse.fk_KwaliteitsToets == (int)KwaliteitsToetsen.RecuperatieTopo; });
                                if (kRecuperatieTopo != null)
                                {
                                    // The partner results must be removed here, because the
                                    // partner's own entry is skipped above and would never remove
                                    // them.
                                    foutenKwaliteitsklasse.AddRange(fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.Id == kRecuperatieTopo.KwaliteitsKlasse.Id; }));
                                    fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.Id == kRecuperatieTopo.KwaliteitsKlasse.Id; });
                                }
                            }
                            else if (ckk.Controle.fk_ControleType == (int)ControleTypes.Terrein)
                            {
                                ControleKwaliteitsKlasse kLiggingGdf = lckk.Find(delegate(ControleKwaliteitsKlasse ck) { return ck.KwaliteitsKlasse.fk_KwaliteitsToets == (int)KwaliteitsToetsen.LiggingGdf; });
                                if (kLiggingGdf != null)
                                {
                                    List<Resultaat> fLiggingGdf = fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.Id == kLiggingGdf.KwaliteitsKlasse.Id; });
                                    // FoutenCount counts every LiggingGdf result, whatever its
                                    // status or uniqueness, while the rows below still apply those
                                    // filters.
                                    report.LiggingGDF.FoutenCount = fLiggingGdf.Count;
                                    foutenKwaliteitsklasse.AddRange(fLiggingGdf);
                                    fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.Id == kLiggingGdf.KwaliteitsKlasse.Id; });
                                }
                            }
                        }
                        foreach (Resultaat fout in foutenKwaliteitsklasse)
                        {
                            if (string.IsNullOrEmpty(fout.Body))
                            {
                                fout.Get(fout.Id);
                            }
                            // Unique Fout results become error rows. Commentaar and Nagekeken
                            // results become remark rows only if they are in the edit list.
                            // Example: a duplicate Fout and a Gecorrigeerd result both give no
                            // row.
                            if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Fout && uniqueFouten.Contains(fout.Id))
                            {
                                report.KwaliteitsTypes[kwT][kwToets].Fouten.Rows.Add(AddRow(report.KwaliteitsTypes[kwT][kwToets].Fouten.NewRow(), fout, ref report));
                            }
                            else if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Commentaar || fout.fk_ResultaatControleStatus== (int)ResultaatControleStatus.Nagekeken)
                            {
                                if (editeerFouten.Contains(fout.Id))
                                {
                                    report.KwaliteitsTypes[kwT][kwToets].Bemerkingen.Rows.Add(AddRow(report.KwaliteitsTypes[kwT][kwToets].Bemerkingen.NewRow(), fout, ref report));
                                }
                            }
                        }

                        // Removing by class id stops a later entry with the same class from
                        // showing these results again; results that failed the filters are dropped
                        // too.
                        fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.Id == ckk.KwaliteitsKlasse.Id; });
                    }
                }
            }
            else
            {
                // On this path each entry already carries its type, test, level, verdict and
                // statistics, so nothing is read from the data layer.
                foreach (JALVATIA.ControleServices.Controle ckk in controles)
                {
                    KwaliteitsTypes kwT = ckk.KwaliteitsType;
                    KwaliteitsToetsen kwToets = ckk.KwaliteitsToets;

                    // Only these three types are skipped. RecuperatieTopo and LiggingGdf entries
                    // get their own section here, so if one comes before GRB Ligging in the list
                    // it takes its results first.
                    if (kwT == KwaliteitsTypes.Ontvangstnazicht || kwT == KwaliteitsTypes.NietToegelatenFout || kwT == KwaliteitsTypes.Afwerkingsfase)
                    {
                        continue;
                    }

                    if (!report.KwaliteitsTypes.ContainsKey(kwT))
                    {
                        report.KwaliteitsTypes.Add(kwT, new Dictionary<KwaliteitsToetsen, ReportSection>());
                    }
                    if (!report.KwaliteitsTypes[kwT].ContainsKey(kwToets))
                    {
                        report.KwaliteitsTypes[kwT].Add(kwToets, new ReportSection());
                    }
                    report.KwaliteitsTypes[kwT][kwToets].KeuringsNiveau = ckk.KeuringsNiveau;
                    report.KwaliteitsTypes[kwT][kwToets].Uitspraak = ckk.Resultaat;

                    // Find returns the first entry with this type and test, which may be an
                    // earlier entry than ckk; because ckk itself matches, a match is always found.
                    JALVATIA.ControleServices.Controle stat = controles.Find(delegate(JALVATIA.ControleServices.Controle ct) { return ct.KwaliteitsType == kwT && ct.KwaliteitsToets == kwToets; });
                    if (stat != null)
                    {
                        report.KwaliteitsTypes[kwT][kwToets].AantalGecontroleerdeItems = stat.AantalGecontroleerdeItems;
                        // Example: a recalculated value of -999999 uses Aanvaardingsgetal, while a
                        // recalculated value of -1 or 4 is used as it is.
                        report.KwaliteitsTypes[kwT][kwToets].Aanvaardingsgetal = stat.HerberekendAanvaardingsgetal < -1 ? stat.Aanvaardingsgetal : stat.HerberekendAanvaardingsgetal;
                        report.KwaliteitsTypes[kwT][kwToets].LotGrootte = stat.LotGrootte;
                        if (report.KwaliteitsTypes[kwT][kwToets].AantalGecontroleerdeItems == 0)
                        {
                            report.KwaliteitsTypes[kwT][kwToets].AantalGecontroleerdeItems = report.KwaliteitsTypes[kwT][kwToets].LotGrootte;
                        }
                        // These are numeric comparisons on the already parsed values, with the
                        // same -999999 to -1 mapping as on the XML path.
                        if (stat.AQL == -999999)
                        {
                            report.KwaliteitsTypes[kwT][kwToets].AQL = -1;
                        }
                        else
                        {
                            report.KwaliteitsTypes[kwT][kwToets].AQL = stat.AQL;
                        }
                        if (stat.GoedkeurCriterium == -999999)
                        {
                            report.KwaliteitsTypes[kwT][kwToets].GoedkeurCriterium = -1;
                        }
                        else
                        {
                            report.KwaliteitsTypes[kwT][kwToets].GoedkeurCriterium = stat.GoedkeurCriterium;
                        }
                    }

                    // Matches on type and test foreign keys, so results from several classes that
                    // share the same pair all land in this section.
                    List<Resultaat> foutenKwaliteitsklasse = fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsType == (int)ckk.KwaliteitsType && r.Test.KwaliteitsKlasse.fk_KwaliteitsToets == (int)ckk.KwaliteitsToets; });
                    //gecorrigeerd 24/4/2012
                    if (kwT == KwaliteitsTypes.GRB && kwToets == KwaliteitsToetsen.Ligging)//bij grb.ligging ook de rup recup en liggging gdf errors mee moeten worden verwerkt
                    {
                        // Both partners are taken in whatever the control type; they are matched
                        // on the test alone across all types, and all remaining results with that
                        // test are pulled in.
                        JALVATIA.ControleServices.Controle recuperatieTopo = controles.Find(delegate(JALVATIA.ControleServices.Controle ct) { return ct.KwaliteitsToets == KwaliteitsToetsen.RecuperatieTopo; });
                        if (recuperatieTopo != null)
                        {
                            foutenKwaliteitsklasse.AddRange(fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsToets == (int)KwaliteitsToetsen.RecuperatieTopo; }));
                            fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsToets == (int)KwaliteitsToetsen.RecuperatieTopo; });
                        }

                        JALVATIA.ControleServices.Controle liggingGdf = controles.Find(delegate(JALVATIA.ControleServices.Controle ct) { return ct.KwaliteitsToets == KwaliteitsToetsen.LiggingGdf; });
                        if (liggingGdf != null)
                        {
                            List<Resultaat> fLiggingGdf = fouten.FindAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsToets == (int)KwaliteitsToetsen.LiggingGdf; });
                            // As on the other path, the count covers every LiggingGdf result
                            // before filtering.
                            report.LiggingGDF.FoutenCount = fLiggingGdf.Count;
                            foutenKwaliteitsklasse.AddRange(fLiggingGdf);
                            fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsToets == (int)KwaliteitsToetsen.LiggingGdf; });
                        }
                    }

                    foreach (Resultaat fout in foutenKwaliteitsklasse)
                    {
                        if (string.IsNullOrEmpty(fout.Body))
                        {
                            fout.Get(fout.Id);
                        }
                        // Same admission rules as on the data-layer path: unique Fout results
                        // become errors, and Commentaar or Nagekeken results in the edit list
                        // become remarks.
                        if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Fout && uniqueFouten.Contains(fout.Id))
                        {
                            report.KwaliteitsTypes[kwT][kwToets].Fouten.Rows.Add(AddRow(report.KwaliteitsTypes[kwT][kwToets].Fouten.NewRow(), fout, ref report));
                        }
                        else if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Commentaar || fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Nagekeken)
                        {
                            if (editeerFouten.Contains(fout.Id))
                            {
                                report.KwaliteitsTypes[kwT][kwToets].Bemerkingen.Rows.Add(AddRow(report.KwaliteitsTypes[kwT][kwToets].Bemerkingen.NewRow(), fout, ref report));
                            }
                        }
                    }

                    // Removes by the same type and test filter used to select the results, so
                    // results that failed the filters are dropped as well.
                    fouten.RemoveAll(delegate(Resultaat r) { return r.Test.KwaliteitsKlasse.fk_KwaliteitsType == (int)ckk.KwaliteitsType && r.Test.KwaliteitsKlasse.fk_KwaliteitsToets == (int)ckk.KwaliteitsToets; });
                }
            }
            bgWorker.ReportProgress(90);


            #endregion

            // LoadXml is called only on the data-layer path; with prebuilt statistics the report
            // is returned without it.
            if (controles == null) 
            {
                report.LoadXml();
            }
            bgWorker.ReportProgress(95);
            return report;
        }

        /// <summary>
        /// Builds a Report90 in which general remarks are collected in one list and errors are
        /// sorted into the named folders of report.Controles by the Bestek code of their test.
        /// </summary>
        public static QualityReport CreateReport90(Levering levering, JALVATIA.MIRO.Business.Controle controle, List<Resultaat> fouten, bool draft, int mirocontact, ref BackgroundWorker bgWorker)
        {
            // The later casts to Report90 depend on this concrete type.
            QualityReport report = new Report90();
            report.isDraft = draft;
            report.Title = levering.Description;
            report.LeveringID = levering.Id;
            report.MiroContactOperator = mirocontact;
            if (controle != null) 
            {
                report.ControleID = controle.Id;
            }
            bgWorker.ReportProgress(15);

            List<int> uniqueFouten = new List<int>();
            DataTable duplicateFouten = new DataTable();
            duplicateFouten.Columns.Add("fout", typeof(int));
            duplicateFouten.Columns.Add("exemplaar", typeof(string));
            BepaalUniekeFouten(fouten, ref uniqueFouten, ref duplicateFouten);
            report.UniekeFouten = uniqueFouten;
            report.DubbeleFouten = duplicateFouten;

            List<int> editeerFouten = new List<int>();
            DataTable editeerFoutenDubbels = new DataTable();
            editeerFoutenDubbels.Columns.Add("fout", typeof(int));
            editeerFoutenDubbels.Columns.Add("exemplaar", typeof(string));
            BepaalEditeerFouten(fouten, ref editeerFouten, ref editeerFoutenDubbels);
            report.EditeerFouten = editeerFouten;
            report.EditeerFoutenDubbels = editeerFoutenDubbels;

            List<int> ntfbemerkingenFouten = new List<int>();
            DataTable ntfBemerkingenFoutenDubbels = new DataTable();
            ntfBemerkingenFoutenDubbels.Columns.Add("fout", typeof(int));
            ntfBemerkingenFoutenDubbels.Columns.Add("exemplaar", typeof(string));
            BepaalNTFBemerkingenFouten(fouten, ref ntfbemerkingenFouten, ref ntfBemerkingenFoutenDubbels);
            report.NTFBemerkingenFouten = ntfbemerkingenFouten;
            report.NTFBemerkingenFoutenDubbels = ntfBemerkingenFoutenDubbels;

            // As in CreateReport, the flag is set from the full list before any section removes
            // results.
            report.hasFoutenMetNaverkenning = false;
            foreach (Resultaat f in fouten)
            {
                if (f.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Naverkenning)
                {
                    report.hasFoutenMetNaverkenning = true;
                    break;
                }
            }

            #region Ontvankelijkheidscontrole


            // Reads the type through the LookupTable id instead of the foreign key; the two must
            // agree for both builders to sort results alike.
            List<Resultaat> foutenOntvankelijk = fouten.FindAll(delegate(Resultaat r) { return ((LookupTable)r.Test.KwaliteitsKlasse.KwaliteitsType).Id == (int)KwaliteitsTypes.Ontvangstnazicht; });
            foreach (Resultaat fout in foutenOntvankelijk)
            {
                if (fout.fk_ResultaatControleStatus != (int)ResultaatControleStatus.Fout || uniqueFouten.Contains(fout.Id))
                {
                    if (fout.fk_ResultaatControleStatus != (int)ResultaatControleStatus.Opheffing)
                    {
                        // Unlike CreateReport, the body is always reloaded before AddRow, even if
                        // it is already filled.
                        fout.Get(fout.Id);
                        report.Ontvankelijkheidscontrole.Rows.Add(AddRow(report.Ontvankelijkheidscontrole.NewRow(), fout, ref report));
                    }
                }
            }
            fouten.RemoveAll(delegate(Resultaat r) { return ((LookupTable)r.Test.KwaliteitsKlasse.KwaliteitsType).Id == (int)KwaliteitsTypes.Ontvangstnazicht; });
            bgWorker.ReportProgress(25);

            #endregion

            #region Niet toegelaten fouten

            List<Resultaat> foutenNietToegelaten = fouten.FindAll(delegate(Resultaat r) { return ((LookupTable)r.Test.KwaliteitsKlasse.KwaliteitsType).Id == (int)KwaliteitsTypes.NietToegelatenFout; });
            foreach (Resultaat fout in foutenNietToegelaten)
            {
                if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Fout && uniqueFouten.Contains(fout.Id))
                {
                    fout.Get(fout.Id);
                    report.NietToegelatenFouten.Rows.Add(AddRow(report.NietToegelatenFouten.NewRow(), fout, ref report));
                }
                else if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Commentaar && ntfbemerkingenFouten.Contains(fout.Id))
                {
                    fout.Get(fout.Id);
                    report.NietToegelatenFoutenBemerkingen.Rows.Add(AddRow(report.NietToegelatenFoutenBemerkingen.NewRow(), fout, ref report));
                }
            }
            fouten.RemoveAll(delegate(Resultaat r) { return ((LookupTable)r.Test.KwaliteitsKlasse.KwaliteitsType).Id == (int)KwaliteitsTypes.NietToegelatenFout; });
            bgWorker.ReportProgress(35);

            #endregion
            #region Algemene Eisen

            // Every remaining Commentaar result goes to BemerkingenLijst without checking the edit
            // list, and is then removed, so in the folder loop below only Nagekeken results can
            // reach the remarks branch.
            List<Resultaat> foutenBemerkingen = fouten.FindAll(delegate(Resultaat r) { return r.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Commentaar; });
            foreach (Resultaat fout in foutenBemerkingen)
            {
                fout.Get(fout.Id);
                ((Report90)report).BemerkingenLijst.Rows.Add(AddRow(((Report90)report).BemerkingenLijst.NewRow(), fout, ref report));
            }
            fouten.RemoveAll(delegate(Resultaat r) { return r.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Commentaar; });

            bgWorker.ReportProgress(40);

            // The full test list is read once and reused for every folder.
            List<Test> tests = Lists.ListTest();
            // Each folder name is mapped to a set of Bestek codes; a key the switch does not name,
            // ControlesD included, keeps an empty id set.
            foreach (string ctrlFolder in report.Controles.Keys)
            {
                Collection<int> testids = new Collection<int>();
                switch (ctrlFolder)
                {
                    case "ControlesA":
                        foreach (Test t in tests.FindAll(delegate(Test t) { return t.Bestek == "AF1"; }))
                        {
                            testids.Add(t.Id);
                        }   
                        break;
                    case "ControlesB":
                        foreach (Test t in tests.FindAll(delegate(Test t) { return t.Bestek == "AF3" || t.Bestek == "AF10"; }))
                        {
                            testids.Add(t.Id);
                        }   
                        break;
                    case "ControlesC":
                        foreach (Test t in tests.FindAll(delegate(Test t) { return t.Bestek == "AF4"; }))
                        {
                            testids.Add(t.Id);
                        }  
                        break;
                    case "ControlesE":
                        foreach (Test t in tests.FindAll(delegate(Test t) { return t.Bestek == "AF6" || t.Bestek == "AF9"||t.Bestek=="ADK5"; }))
                        {
                            testids.Add(t.Id);
                        }
                        break;
                }
                List<Resultaat> foutenInTests = new List<Resultaat>();
                // For ControlesD, every remaining result is reloaded. A result is taken when it
                // has status Fout, its body contains the exact Bemerking element holding the
                // NieuweFout string value, and its test's Bestek is empty, or does not start with
                // AF and is not ADK5.
                if (ctrlFolder == "ControlesD")
                {
                    foreach (Resultaat f in fouten)
                    {
                        f.Get(f.Id);
                        if (f.Body.Contains("<Bemerking>" + StringEnum.GetStringValue(Bemerking.NieuweFout) + "</Bemerking>") && f.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Fout)
                        {
                            if (string.IsNullOrEmpty(f.Test.Bestek) || (!f.Test.Bestek.StartsWith("AF") && f.Test.Bestek != "ADK5"))
                            {
                                foutenInTests.Add(f);
                            }
                        }
                    }
                }
                else
                {
                    // Other folders take the results whose test id is in the set built above.
                    foutenInTests = fouten.FindAll(delegate(Resultaat r) { return testids.Contains(r.Test.Id); });
                }
                foreach (Resultaat fout in foutenInTests)
                {
                    fout.Get(fout.Id);
                    // Unique Fout results are listed under the folder; edit-list Nagekeken results
                    // go to the shared BemerkingenLijst, not to the folder.
                    if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Fout && uniqueFouten.Contains(fout.Id))
                    {
                        report.Controles[ctrlFolder].Fouten.Rows.Add(AddRow(report.Controles[ctrlFolder].Fouten.NewRow(), fout, ref report));
                    }
                    else if (fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Commentaar || fout.fk_ResultaatControleStatus == (int)ResultaatControleStatus.Nagekeken)
                    {
                        if (editeerFouten.Contains(fout.Id))
                        {
                            ((Report90)report).BemerkingenLijst.Rows.Add(AddRow(((Report90)report).BemerkingenLijst.NewRow(), fout, ref report));
                        }
                    }
                }

                // For ControlesD the id set is empty, so its results stay in the list after being
                // shown.
                fouten.RemoveAll(delegate(Resultaat r) { return testids.Contains(r.Test.Id); });
            }
            bgWorker.ReportProgress(90);

            // Unlike CreateReport, this builder always loads the report XML.
            report.LoadXml();
            bgWorker.ReportProgress(95);
            return report;

            #endregion
        }

        /// <summary>
        /// Fills newRow and returns it; the caller adds it to its table. The table must have the
        /// columns ID, Entiteit1, IDN1, TPC, Entiteit2, IDN2, Omschrijving test, Verduidelijking
        /// and UniqueID. The body must parse as XML with a Fout root and must hold an
        /// OmschrijvingTest node, because that node is read without a null check.
        /// </summary>
        public static DataRow AddRow(DataRow newRow, Resultaat fout, ref QualityReport report)
        {
            XmlDocument errorDoc = Utilities.String2Xml(fout.Body);
            string entiteit1 = "";
            // Tries Entiteit, then Tabel, then Entiteit1, then Tabel1; if none is present, the
            // column gets an empty string.
            if (errorDoc.SelectSingleNode("/Fout/Entiteit") != null)
            {
                entiteit1 = errorDoc.SelectSingleNode("/Fout/Entiteit").InnerText;
            }
            else if (errorDoc.SelectSingleNode("/Fout/Tabel") != null)
            {
                entiteit1 = errorDoc.SelectSingleNode("/Fout/Tabel").InnerText;
            }
            else if (errorDoc.SelectSingleNode("/Fout/Entiteit1") != null)
            {
                entiteit1 = errorDoc.SelectSingleNode("/Fout/Entiteit1").InnerText;
            }
            else if (errorDoc.SelectSingleNode("/Fout/Tabel1") != null)
            {
                entiteit1 = errorDoc.SelectSingleNode("/Fout/Tabel1").InnerText;
            }
            string idn1 = "";
            // IDN takes precedence over IDN1, and TPC over TPC1 below.
            if (errorDoc.SelectSingleNode("/Fout/IDN") != null)
            {
                idn1 = errorDoc.SelectSingleNode("/Fout/IDN").InnerText;
            }
            else if (errorDoc.SelectSingleNode("/Fout/IDN1") != null)
            {
                idn1 = errorDoc.SelectSingleNode("/Fout/IDN1").InnerText;
            }
            string tpc = "";
            if (errorDoc.SelectSingleNode("/Fout/TPC") != null)
            {
                tpc = errorDoc.SelectSingleNode("/Fout/TPC").InnerText;
            }
            else if (errorDoc.SelectSingleNode("/Fout/TPC1") != null)
            {
                tpc = errorDoc.SelectSingleNode("/Fout/TPC1").InnerText;
            }
            // The second entity reads only the numbered names Entiteit2 and Tabel2, and the second
            // id only IDN2.
            string entiteit2 = "";
            if (errorDoc.SelectSingleNode("/Fout/Entiteit2") != null)
            {
                entiteit2 = errorDoc.SelectSingleNode("/Fout/Entiteit2").InnerText;
            }
            else if (errorDoc.SelectSingleNode("/Fout/Tabel2") != null)
            {
                entiteit2 = errorDoc.SelectSingleNode("/Fout/Tabel2").InnerText;
            }
            string idn2 = "";
            if (errorDoc.SelectSingleNode("/Fout/IDN2") != null)
            {
                idn2 = errorDoc.SelectSingleNode("/Fout/IDN2").InnerText;
            }

            // A null report is allowed and skips this step; a non-empty Illustratie is stored in
            // report.Illustraties with the result id as key.
            if (report != null && errorDoc.SelectSingleNode("/Fout/Illustratie") != null && errorDoc.SelectSingleNode("/Fout/Illustratie").InnerText.Length > 0)
            {
                report.Illustraties.Add(fout.Id, errorDoc.SelectSingleNode("/Fout/Illustratie").InnerText);
            }

            // Example: A,B becomes A, B. The change to Commentaar is made on the Resultaat itself,
            // so it stays on the object after the call.
            if (!string.IsNullOrEmpty(entiteit1)) { entiteit1 = entiteit1.Replace(",", ", "); }
            if (!string.IsNullOrEmpty(entiteit2)) { entiteit2 = entiteit2.Replace(",", ", "); }
            //Geocodes "komma en spatie"
            if (!string.IsNullOrEmpty(fout.Commentaar)) { fout.Commentaar = fout.Commentaar.Replace(",", ", "); }

            // ID holds the id as a string, while UniqueID gets the raw value.
            newRow["ID"] = fout.Id.ToString();
            newRow["Entiteit1"] = entiteit1;
            newRow["IDN1"] = idn1;
            newRow["TPC"] = tpc;
            newRow["Entiteit2"] = entiteit2;
            newRow["IDN2"] = idn2;
            newRow["Omschrijving test"] = errorDoc.SelectSingleNode("/Fout/OmschrijvingTest").InnerText;
            newRow["Verduidelijking"] = fout.Commentaar;
            newRow["UniqueID"] = fout.Id;
            return newRow;
        }

        /// <summary>
        /// Public entry point to the Fout-only uniqueness check for callers outside this class; it
        /// fills the same two outputs.
        /// </summary>
        public static void BepaalUniekeFoutenForHlb(List<Resultaat> fouten, ref List<int> uniekefouten, ref System.Data.DataTable dubbeleFouten)
        {
            BepaalUniekeFouten(fouten, ref uniekefouten, ref dubbeleFouten);
        }
        /// <summary>
        /// Only Fout results count, which gives the list used to admit error rows.
        /// </summary>
        private static void BepaalUniekeFouten(List<Resultaat> fouten, ref List<int> uniekefouten, ref System.Data.DataTable dubbeleFouten)
        {
            List<int> statussen = new List<int>();
            statussen.Add((int)ResultaatControleStatus.Fout);
            BepaalUniekeFoutenGeneriek(fouten, ref uniekefouten, ref dubbeleFouten, statussen);
        }
        /// <summary>
        /// Covers Fout, Gecorrigeerd, Nagekeken, Naverkenning and Commentaar, so remarks are
        /// deduplicated against every one of these results.
        /// </summary>
        private static void BepaalEditeerFouten(List<Resultaat> fouten, ref List<int> editeerfouten, ref System.Data.DataTable editeerFoutenDubbels)
        {
            List<int> statussen = new List<int>();
            statussen.Add((int)ResultaatControleStatus.Fout);
            statussen.Add((int)ResultaatControleStatus.Gecorrigeerd);
            statussen.Add((int)ResultaatControleStatus.Nagekeken);
            statussen.Add((int)ResultaatControleStatus.Naverkenning);
            statussen.Add((int)ResultaatControleStatus.Commentaar);
            BepaalUniekeFoutenGeneriek(fouten, ref editeerfouten, ref editeerFoutenDubbels, statussen);
        }
        /// <summary>
        /// Covers Fout and Commentaar, for the not-allowed error sections.
        /// </summary>
        private static void BepaalNTFBemerkingenFouten(List<Resultaat> fouten, ref List<int> uniekefouten, ref System.Data.DataTable dubbeleFouten)
        {
            List<int> statussen = new List<int>();
            statussen.Add((int)ResultaatControleStatus.Fout);
            statussen.Add((int)ResultaatControleStatus.Commentaar);
            BepaalUniekeFoutenGeneriek(fouten, ref uniekefouten, ref dubbeleFouten, statussen);
        }
        /// <summary>
        /// Appends ids to uniekefouten and rows to dubbeleFouten without clearing either. For every
        /// test, each result whose status is listed is checked: without an IDN or IDN1 it is always
        /// unique; otherwise one or two entity|id keys are built. A result of an automatic test is
        /// dropped when its key was already seen for that test, and every admitted keyed result is
        /// recorded per key so that shared keys can be reported.
        /// </summary>
        private static void BepaalUniekeFoutenGeneriek(List<Resultaat> fouten, ref List<int> uniekefouten, ref System.Data.DataTable dubbeleFouten, List<int> statussen)
        {
            // Distinct test ids in order of first appearance, so results are processed test by
            // test.
            List<int> tests = new List<int>();
            foreach (Resultaat r in fouten)
            {
                if (!tests.Contains(r.fk_Test))
                {
                    tests.Add(r.fk_Test);
                }
            }
            //Fouten per type
            Dictionary<string, List<int>> dubbels = new Dictionary<string, List<int>>();
            // checkedGeocodes is reset for each test, but dubbels is shared across tests, so one
            // key can collect ids from different tests.
            foreach (int testid in tests)
            {
                List<string> checkedGeocodes = new List<string>();
                List<Resultaat> foutenType = fouten.FindAll(delegate(Resultaat r) { return r.fk_Test == testid; });
                foreach (Resultaat fout in foutenType)
                {
                    // Loads any missing body here; later builders rely on bodies being filled by
                    // this scan.
                    if (string.IsNullOrEmpty(fout.Body))
                    {
                        fout.Get(fout.Id);
                    }
                    // Results with other statuses are neither marked unique nor recorded under a
                    // key.
                    if (statussen.Contains(fout.fk_ResultaatControleStatus))
                    {
                        XmlNode errorDoc = Utilities.String2Xml(fout.Body);
                        string idn1 = "";
                        string idn2 = "";
                        // With no non-empty IDN or IDN1, the result is unique and gets no key.
                        if ((errorDoc.SelectSingleNode("/Fout/IDN") == null || errorDoc.SelectSingleNode("/Fout/IDN").InnerText.Length == 0)
                            && (errorDoc.SelectSingleNode("/Fout/IDN1") == null || errorDoc.SelectSingleNode("/Fout/IDN1").InnerText.Length == 0))
                        {
                            uniekefouten.Add(fout.Id);
                            continue;
                        }
                        // Example: Entiteit A with IDN 12 gives the key A|12; IDN is read first
                        // and IDN1 only if the IDN node is absent.
                        if (errorDoc.SelectSingleNode("/Fout/Entiteit") != null && errorDoc.SelectSingleNode("/Fout/Entiteit").InnerText.Length > 0)
                        {
                            idn1 = errorDoc.SelectSingleNode("/Fout/Entiteit").InnerText + "|" + (errorDoc.SelectSingleNode("/Fout/IDN") ?? errorDoc.SelectSingleNode("/Fout/IDN1")).InnerText;
                        }
                        else if (errorDoc.SelectSingleNode("/Fout/Entiteit1") != null && errorDoc.SelectSingleNode("/Fout/Entiteit1").InnerText.Length > 0)
                        {
                            // Entiteit1 prefers IDN1 over IDN; a second key is built only when
                            // both Entiteit2 and IDN2 are non-empty.
                            if (errorDoc.SelectSingleNode("/Fout/IDN1") != null && errorDoc.SelectSingleNode("/Fout/IDN1").InnerText.Length > 0)
                            {
                                idn1 = errorDoc.SelectSingleNode("/Fout/Entiteit1").InnerText + "|" + errorDoc.SelectSingleNode("/Fout/IDN1").InnerText;
                            }
                            else if (errorDoc.SelectSingleNode("/Fout/IDN") != null && errorDoc.SelectSingleNode("/Fout/IDN").InnerText.Length > 0)
                            {
                                idn1 = errorDoc.SelectSingleNode("/Fout/Entiteit1").InnerText + "|" + errorDoc.SelectSingleNode("/Fout/IDN").InnerText;
                            }
                            if (errorDoc.SelectSingleNode("/Fout/Entiteit2") != null && errorDoc.SelectSingleNode("/Fout/Entiteit2").InnerText.Length > 0 && errorDoc.SelectSingleNode("/Fout/IDN2") != null && errorDoc.SelectSingleNode("/Fout/IDN2").InnerText.Length > 0)
                            {
                                idn2 = errorDoc.SelectSingleNode("/Fout/Entiteit2").InnerText + "|" + errorDoc.SelectSingleNode("/Fout/IDN2").InnerText;
                            }
                        }
                        else if (errorDoc.SelectSingleNode("/Fout/Tabel") != null && errorDoc.SelectSingleNode("/Fout/Tabel").InnerText.Length > 0)
                        {
                            idn1 = errorDoc.SelectSingleNode("/Fout/Tabel").InnerText + "|" + (errorDoc.SelectSingleNode("/Fout/IDN") ?? errorDoc.SelectSingleNode("/Fout/IDN1")).InnerText;
                        }
                        else if (errorDoc.SelectSingleNode("/Fout/Tabel1") != null && errorDoc.SelectSingleNode("/Fout/Tabel1").InnerText.Length > 0)
                        {
                            // Tabel1 prefers IDN1 over IDN, and Tabel2 with IDN2 gives the second
                            // key, in the same way as Entiteit2.
                            idn1 = errorDoc.SelectSingleNode("/Fout/Tabel1").InnerText + "|" + (errorDoc.SelectSingleNode("/Fout/IDN1") ?? errorDoc.SelectSingleNode("/Fout/IDN")).InnerText;

                            if (errorDoc.SelectSingleNode("/Fout/Tabel2") != null && errorDoc.SelectSingleNode("/Fout/Tabel2").InnerText.Length > 0 && errorDoc.SelectSingleNode("/Fout/IDN2") != null && errorDoc.SelectSingleNode("/Fout/IDN2").InnerText.Length > 0)
                            {
                                idn2 = errorDoc.SelectSingleNode("/Fout/Tabel2").InnerText + "|" + errorDoc.SelectSingleNode("/Fout/IDN2").InnerText;
                            }
                        }
                        // && binds tighter than ||, so a non-automatic test always admits the
                        // result. An automatic test admits it only if the pair key, in either
                        // order, is new when both keys exist, and the single key is new when only
                        // idn1 exists. Example: two results with only A|12 in one automatic test
                        // give one unique id; the second is neither unique nor recorded.
                        if (!fout.Test.GTest.IsAutomatisch || (idn1.Length <= 0 || idn2.Length <= 0 || (!checkedGeocodes.Contains(idn1 + "$" + idn2) && !checkedGeocodes.Contains(idn2 + "$" + idn1))) && (idn1.Length <= 0 || idn2.Length != 0 || (!checkedGeocodes.Contains(idn1))))
                        {
                            uniekefouten.Add(fout.Id);
                            if (idn1.Length > 0)
                            {
                                if (!dubbels.ContainsKey(idn1))
                                {
                                    dubbels.Add(idn1, new List<int>());
                                }
                                dubbels[idn1].Add(fout.Id);
                            }
                            if (idn2.Length > 0)
                            {
                                if (!dubbels.ContainsKey(idn2))
                                {
                                    dubbels.Add(idn2, new List<int>());
                                }
                                dubbels[idn2].Add(fout.Id);
                            }
                            // A pair is remembered as idn1$idn2, a single key as idn1 alone, so a
                            // single A|12 is not blocked by an earlier pair that contains A|12.
                            if (idn2.Length > 0)
                            {
                                checkedGeocodes.Add(idn1 + "$" + idn2);
                            }
                            else if (idn1.Length > 0)
                            {
                                checkedGeocodes.Add(idn1);
                            }
                        }
                    }
                }
            }
            //fouten per geocode duplicaat fouten tonen
            foreach (string key in dubbels.Keys)
            {
                // Example: key A|12 with ids 101 and 205 gives two rows, (101, A|12) and (205,
                // A|12). Keys with a single id give no row.
                if (dubbels[key].Count > 1)
                {
                    foreach (int foutid in dubbels[key])
                    {
                        System.Data.DataRow row = dubbeleFouten.NewRow();
                        row["fout"] = foutid;
                        row["exemplaar"] = key;
                        dubbeleFouten.Rows.Add(row);
                    }
                } 
            }
        }
    }
}
