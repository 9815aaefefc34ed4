/*
 * Builds and saves a quality report PDF entirely inside the constructor, using the layout methods
 * inherited from rapport. Data flows from a QualityReport into fixed numbered sections: the
 * receipt check, then disallowed errors with their remarks and illustrations, then a third section
 * that depends on the report type. For ReportNormal that section lists quality types and tests;
 * every other report gets per-check results plus a remarks section and is read as Report90. Drafts
 * add inspection level and verdict per test and omit the closing assessment. The file is written
 * to the given path at the end, and any failure is rethrown wrapped with the file name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MiroServices.Rapport;
using WebSupergoo.ABCpdf5;
using System.Windows.Forms;
using JALVATIA.ControleServices;

namespace ControleServices
{
    /// <summary>
    /// Holds no state of its own; constructing it produces the file, after which the inherited Show
    /// can open it.
    /// </summary>
    public class pdfKwaliteitsRapport: rapport
    {
        public pdfKwaliteitsRapport(QualityReport report, string path, Dictionary<string, string> RapportConfiguration, string VeltenorPdfTemplate):base(RapportConfiguration,VeltenorPdfTemplate)
        {

            // Any exception during the build, including the wrapped save error below, is caught
            // and wrapped again by the outer handler.
            try
            {
                footer = "xxx";
                // addPage comes first so that the template page and body rectangle exist before
                // any text is placed.
                addPage();

                // Only the heading marks a draft here; further down, isDraft also changes the test
                // details and the closing sections.
                if (report.isDraft)
                {
                    addTitel("Kwaliteitsrapport - DRAFT", false);
                }
                else
                {
                    addTitel("Kwaliteitsrapport", false);
                }
                addTitel(report.Title, false);
                // Blank lines act as vertical spacing: each addLine call advances one line through
                // calcY, whatever its text.
                addLine(" ", false);
                addLine(" ", false);

                addSubTitel1("1 Ontvangstnazicht", true);
                // An empty table is reported as 'ok'; otherwise the table is printed, followed by
                // three blank lines of spacing.
                if (report.Ontvankelijkheidscontrole.Rows.Count == 0)
                {
                    addLine("ok", false);
                }
                else
                {
                    addLine(" ", false);
                    addTable(report.Ontvankelijkheidscontrole);
                    addLine(" ", false);
                    addLine(" ", false);
                    addLine(" ", false);
                }

                addLine(report.OntvankelijkheidscontroleBemerking, false);
                addLine("", false);

                addSubTitel1("2 Niet toegelaten fouten", true);
                if (report.NietToegelatenFouten.Rows.Count == 0)
                {
                    addLine("ok", false);
                }
                else
                {
                    addLine("Fouten", true);
                    addLine(" ", false);
                    addTable(report.NietToegelatenFouten);
                    addLine(" ", false);
                    addLine(" ", false);
                    addLine(" ", false);
                }
                // Remarks get their own table only when present; an empty remarks table prints
                // nothing.
                if (report.NietToegelatenFoutenBemerkingen.Rows.Count > 0)
                {
                    addLine("Bemerkingen", true);
                    addLine(" ", false);
                    addTable(report.NietToegelatenFoutenBemerkingen);
                    addLine(" ", false);
                    addLine(" ", false);
                    addLine(" ", false);
                }
                addLine(report.NietToegelatenFoutenBemerking, false);
                addLine("", false);

                // Illustrations are looked up by the row's UniqueID, which must unbox as Int32 or
                // the cast throws, and are labelled with the row's ID. Rows without an entry are
                // skipped, and a path that is not a jpg, bmp or tiff file prints a placeholder
                // through addImage.
                foreach (DataRow dr in report.NietToegelatenFouten.Rows)
                {
                    if (report.Illustraties.ContainsKey((Int32)dr["UniqueID"]))
                    {
                        addLine("Illustratie voor #" + dr["ID"], true);
                        addImage(report.Illustraties[(Int32)dr["UniqueID"]]);
                        addLine("", false);
                    }
                }
                // The same lookup runs for the remarks rows, so their illustrations follow all the
                // error illustrations.
                foreach (DataRow dr in report.NietToegelatenFoutenBemerkingen.Rows)
                {
                    if (report.Illustraties.ContainsKey((Int32)dr["UniqueID"]))
                    {
                        addLine("Illustratie voor #" + dr["ID"], true);
                        addImage(report.Illustraties[(Int32)dr["UniqueID"]]);
                        addLine("", false);
                    }
                }
                // The report type picks section 3: ReportNormal lists quality types, and any other
                // report is treated as Report90 in the else branch.
                if (report is ReportNormal)
                {
                    addSubTitel1("3 Kwaliteitstypes", true);
                    // i counts types and j restarts at 1 for each type, so the third test of the
                    // second type is headed '3.2.3' followed by its string value.
                    Int32 i = 1;
                    foreach (KwaliteitsTypes kt in report.KwaliteitsTypes.Keys)
                    {
                        addSubTitel2("3." + i + " " + StringEnum.GetStringValue(kt), true);
                        Int32 j = 1;
                        foreach (KwaliteitsToetsen kto in report.KwaliteitsTypes[kt].Keys)
                        {
                            addSubTitel2("3." + i + "." + (j++) + " " + StringEnum.GetStringValue(kto), false);
                            // An acceptance number of -1 prints only '(geen controle)' and skips
                            // the counts, tables and illustrations for that test.
                            if (report.KwaliteitsTypes[kt][kto].Aanvaardingsgetal == -1)
                            {
                                addLine("(geen controle)", false);
                                addLine(" ", false);
                            }
                            else
                            {
                                // Inspection level and verdict appear only in drafts; the counts
                                // and acceptance number are always printed.
                                if (report.isDraft)
                                {
                                    addLine("Keuringsniveau: " + StringEnum.GetStringValue(report.KwaliteitsTypes[kt][kto].KeuringsNiveau), false);
                                }
                                addLine("Totaal aantal gecontroleerde items: " + report.KwaliteitsTypes[kt][kto].AantalGecontroleerdeItems, false);
                                addLine("Aantal foutieve items: " + report.KwaliteitsTypes[kt][kto].AantalFoutieveItems, false);
                                addLine("Aanvaardingsgetal: " + report.KwaliteitsTypes[kt][kto].Aanvaardingsgetal, false);
                                if (report.isDraft)
                                {
                                    addLine("Uitspraak: " + StringEnum.GetStringValue(report.KwaliteitsTypes[kt][kto].Uitspraak), false);
                                }
                                addLine(" ", false);
                                if (report.KwaliteitsTypes[kt][kto].Fouten.Rows.Count > 0)
                                {
                                    addLine("Fouten", true);
                                    addLine(" ", false);
                                    addTable(report.KwaliteitsTypes[kt][kto].Fouten);
                                    addLine(" ", false);
                                    addLine(" ", false);
                                    addLine(" ", false);
                                }
                                if (report.KwaliteitsTypes[kt][kto].Bemerkingen.Rows.Count > 0)
                                {
                                    addLine("Bemerkingen", true);
                                    addLine(" ", false);
                                    addTable(report.KwaliteitsTypes[kt][kto].Bemerkingen);
                                    addLine(" ", false);
                                    addLine(" ", false);
                                    addLine(" ", false);
                                }
                                if (report.KwaliteitsTypes[kt][kto].Opmerking.Length > 0)
                                {
                                    addLine(report.KwaliteitsTypes[kt][kto].Opmerking, false);
                                }
                                addLine("", false);

                                // Only a test's error rows are checked for illustrations here; its
                                // remarks rows are not.
                                foreach (DataRow dr in report.KwaliteitsTypes[kt][kto].Fouten.Rows)
                                {
                                    if (report.Illustraties.ContainsKey((Int32)dr["UniqueID"]))
                                    {
                                        addLine("Illustratie voor #" + dr["ID"], true);
                                        addImage(report.Illustraties[(Int32)dr["UniqueID"]]);
                                        addLine("", false);

                                    }
                                }
                            }
                        }
                        i++;
                    }

                }
                else
                {
                    addSubTitel1("3 Controles (100%)", true);
                    // Here i counts the checks in the key order of Controles, and each check is
                    // headed with its Title.
                    Int32 i = 1;
                    foreach (string check in report.Controles.Keys)
                    {
                        addSubTitel2("3." + i + " " + report.Controles[check].Title, true);

                        addLine(" ", false);
                        if (report.Controles[check].Fouten.Rows.Count > 0)
                        {
                            addLine("Fouten", true);
                            addLine(" ", false);
                            addTable(report.Controles[check].Fouten);
                            addLine(" ", false);
                            addLine(" ", false);
                            addLine(" ", false);
                        }
                        if (report.Controles[check].Bemerkingen.Rows.Count > 0)
                        {
                            addLine("Bemerkingen", true);
                            addLine(" ", false);
                            addTable(report.Controles[check].Bemerkingen);
                            addLine(" ", false);
                            addLine(" ", false);
                            addLine(" ", false);
                        }
                        if (report.Controles[check].Opmerking.Length > 0)
                        {
                            addLine(report.Controles[check].Opmerking, false);
                            addLine("", false);
                        }

                        // As in section 2, only the Fouten rows are checked for illustrations.
                        foreach (DataRow dr in report.Controles[check].Fouten.Rows)
                        {
                           
                                if (report.Illustraties.ContainsKey((Int32)dr["UniqueID"]))
                                {
                                    addLine("Illustratie voor #" + dr["ID"], true);
                                    addImage(report.Illustraties[(Int32)dr["UniqueID"]]);
                                    addLine("", false);
                                }
                           
                        }
                        i++;
                    }

                    addLine(" ", false);
                    addSubTitel1("4 Bemerkingen", true);
                    // Any report that is not ReportNormal must be a Report90 here, or the cast
                    // throws InvalidCastException. The remarks list table comes first, with the
                    // free-text remarks after it; when there is neither, 'geen' is printed.
                    if (((Report90)report).BemerkingenLijst.Rows.Count > 0)
                    {
                        addTable(((Report90)report).BemerkingenLijst);
                        if (report.Bemerkingen.Length > 0)
                        {
                            addLine(" ", false);
                            addLine(report.Bemerkingen, false);
                        }
                    }
                    else if (report.Bemerkingen.Length > 0)
                    {
                        addLine(report.Bemerkingen, false);
                    }
                    else
                    {
                        addLine("geen", false);
                    }

                }
                addLine(" ", false);

                // The final sections appear only for non-draft reports. ReportNormal gets its
                // remarks as section 4 here, while the other type already printed section 4 above,
                // so both end with section 5.
                if (!report.isDraft)
                {

                    if (report is ReportNormal)
                    {
                        addSubTitel1("4 Bemerkingen", true);
                        if (report.Bemerkingen.Length > 0)
                        {
                            addLine(report.Bemerkingen, false);
                        }
                        else
                        {
                            addLine("geen", false);
                        }
                        addLine(" ", false);

                    }
                    addSubTitel1("5 Beoordeling", true);
                    addLine(StringEnum.GetStringValue(report.Beoordeling), false);
                    addLine(" ", false);
                }

                try
                {
                    // fileName is set before save so that the inherited Show and the error
                    // messages refer to the output path.
                    fileName = path;
                    save(fileName);
                }
                catch (Exception ex)
                {
                    // A save failure is wrapped with 'Kan rapport niet opslaan' and then wrapped
                    // again by the outer catch, so callers see it as the inner exception of the
                    // creation error.
                    throw new Exception("Kan rapport niet opslaan:\n\n" + fileName, ex);
                }


            }
            catch (Exception ex)
            {
                throw new Exception("Kan rapport niet aanmaken:\n\n" + fileName, ex);
            }
        }
    }
}
