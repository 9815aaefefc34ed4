/*
 * Implements the report for partial delivery 90, with five fixed check sections, ControlesA to
 * ControlesE, whose titles the constructor sets. LoadXml and Save move the section remarks and the
 * general remarks to and from a flat XML document. That document lives on the first
 * ControleRapport of the control when ControleID is positive, and otherwise on the first
 * LeveringRapport of the delivery. Save also marks the delivery's controls that already have a
 * result as finished, and writes the verdict and an overall status onto the Levering record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Xml;
using JALVATIA.ControleServices;

namespace ControleServices
{
  public class Report90 : QualityReport
  {
    public DataTable BemerkingenLijst { get; set; }
    public Report90()
      : base()
    {
      // The keys also serve as XML element names in LoadXml and Save, so renaming a key changes
      // the stored format.
      this.Controles = new Dictionary<string, ReportSection>();
      this.Controles.Add("ControlesA", new ReportSection());
      this.Controles.Add("ControlesB", new ReportSection());
      this.Controles.Add("ControlesC", new ReportSection());
      this.Controles.Add("ControlesD", new ReportSection());
      this.Controles.Add("ControlesE", new ReportSection());

      this.Controles["ControlesA"].Title = "Zone van deellevering 90 is niet de unie van deellevering 1 e.v.";
      this.Controles["ControlesB"].Title = "GRZ is niet conform de specificaties";
      this.Controles["ControlesC"].Title = "Er komen nog GRP types 10, 11 en 12 voor";
      this.Controles["ControlesD"].Title = "Het samenvoegen van de deelleveringen is niet correct gebeurd";
      this.Controles["ControlesE"].Title = "Er mogen geen verschillen meer optreden tussen deellevering 90 en eerder goedgekeurde leveringen";
      // Uses the same nine-column layout as every other error table.
      this.BemerkingenLijst = ReportSection.NewFoutenTable();
    }

    public override void LoadXml()
    {
      string xml = "";

      // A positive ControleID selects the control-level report; any other value, including -1 for
      // a delivery-level assessment, uses the delivery report instead.
      if (this.ControleID > 0)
      {
        List<JALVATIA.MIRO.Business.ControleRapport> controleRapports = JALVATIA.MIRO.Business.Lists.ListControleRapportByControle(this.ControleID);
        if (controleRapports.Count > 0)
        {
          // Only the first report in the list is used, and Get is called with its own Id before
          // Rapport is read.
          controleRapports[0].Get(controleRapports[0].Id);
          xml = controleRapports[0].Rapport;
        }
      }
      else
      {
        List<JALVATIA.MIRO.Business.LeveringRapport> leveringRapports = JALVATIA.MIRO.Business.Lists.ListLeveringRapportByLevering(this.LeveringID);
        if (leveringRapports.Count > 0)
        {
          leveringRapports[0].Get(leveringRapports[0].Id);
          xml = leveringRapports[0].Rapport;
        }
      }

      // An empty string means no stored report was found, so the remarks keep their constructor
      // values.
      if (xml.Length > 0)
      {
        XmlDocument xDoc = Utilities.String2Xml(xml);

        this.OntvankelijkheidscontroleBemerking = xDoc.SelectSingleNode("/rapport/OntvankelijkheidscontroleBemerking").InnerText;
        this.NietToegelatenFoutenBemerking = xDoc.SelectSingleNode("/rapport/NietToegelatenFoutenBemerking").InnerText;

        foreach (string toets in this.Controles.Keys)
        {
          // Each Controles key must exist as an element under rapport; if one is missing,
          // SelectSingleNode returns null and reading InnerText throws.
          this.Controles[toets].Opmerking = xDoc.SelectSingleNode("/rapport/" + toets).InnerText;
        }

        this.Bemerkingen = xDoc.SelectSingleNode("/rapport/Bemerkingen").InnerText;
      }

      // The verdict always comes from the Levering record, whether or not XML was found; the
      // Beoordeling element that Save writes is never read back.
      JALVATIA.MIRO.Business.Levering levering = new JALVATIA.MIRO.Business.Levering();
      levering.Get(this.LeveringID);
      this.Beoordeling = (LeveringResultaat)levering.fk_LeveringResultaat;
    }

    public override void Save()
    {
      // The XML is built by string concatenation. Every free-text value passes through
      // SecurityElement.Escape, so characters such as < or & cannot break the document. The
      // element names come from the Controles keys unchanged.
      string xml = "<rapport>";
      xml += "<OntvankelijkheidscontroleBemerking>" + System.Security.SecurityElement.Escape(this.OntvankelijkheidscontroleBemerking) + "</OntvankelijkheidscontroleBemerking>";
      xml += "<NietToegelatenFoutenBemerking>" + System.Security.SecurityElement.Escape(this.NietToegelatenFoutenBemerking) + "</NietToegelatenFoutenBemerking>";

      foreach (string toets in this.Controles.Keys)
      {
        xml += "<" + toets + ">" + System.Security.SecurityElement.Escape(this.Controles[toets].Opmerking) + "</" + toets + ">";
      }

      xml += "<Bemerkingen>" + System.Security.SecurityElement.Escape(this.Bemerkingen) + "</Bemerkingen>";
      xml += "<Beoordeling>" + StringEnum.GetStringValue(this.Beoordeling) + "</Beoordeling>";
      xml += "</rapport>";

      if (this.ControleID > 0)
      {
        // de conclusie en opmerking opslaan in ControleRapport
        List<JALVATIA.MIRO.Business.ControleRapport> controleRapports = JALVATIA.MIRO.Business.Lists.ListControleRapportByControle(this.ControleID);
        // When no report exists yet, a new ControleRapport is filled in; otherwise the first
        // existing one is reused and its Rapport is overwritten.
        JALVATIA.MIRO.Business.ControleRapport controleRapport = new JALVATIA.MIRO.Business.ControleRapport();
        if (controleRapports.Count > 0)
        {
          controleRapport = controleRapports[0];
        }
        controleRapport.fk_Contact_Operator = this.MiroContactOperator;
        controleRapport.fk_Controle = this.ControleID;
        controleRapport.Rapport = xml;
        controleRapport.Put();
      }
      else
      {
        // de conclusie en opmerking opslaan in LeveringRapport
        List<JALVATIA.MIRO.Business.LeveringRapport> leveringRapports = JALVATIA.MIRO.Business.Lists.ListLeveringRapportByLevering(this.LeveringID);
        JALVATIA.MIRO.Business.LeveringRapport leveringRapport = new JALVATIA.MIRO.Business.LeveringRapport();
        if (leveringRapports.Count > 0)
        {
          leveringRapport = leveringRapports[0];
        }
        leveringRapport.fk_Contact_Operator = this.MiroContactOperator;
        leveringRapport.fk_Levering = this.LeveringID;
        leveringRapport.Rapport = xml;
        leveringRapport.Put();
      }

      // Collects every control of every data set in the delivery, because the delivery's status
      // depends on all of them, not only on the one being reported.
      List<JALVATIA.MIRO.Business.Controle> controles = new List<JALVATIA.MIRO.Business.Controle>();
      foreach (JALVATIA.MIRO.Business.Data data in JALVATIA.MIRO.Business.Lists.ListDataByLevering(this.LeveringID))
      {
        controles.AddRange(JALVATIA.MIRO.Business.Lists.ListControleByData(data.Id)); 
      }
      // The status starts as Afgewerkt and stays NietAfgewerkt once any control still has
      // NogGeenResultaat; for example, three controls with a result and one without give
      // NietAfgewerkt. A control that has a result but is still marked NietAfgewerkt is switched
      // to Afgewerkt and stored on its own.
      AfwerkingsStatus status = AfwerkingsStatus.Afgewerkt;
      foreach (JALVATIA.MIRO.Business.Controle controle in controles)
      {
        if (controle.fk_ControleResultaat == (int)ControleResultaat.NogGeenResultaat)
        {
          status = AfwerkingsStatus.NietAfgewerkt;
        }
        else
        {
          if (controle.fk_ControleValidatieStatus == (int)AfwerkingsStatus.NietAfgewerkt)
          {
            controle.fk_ControleValidatieStatus = (int)AfwerkingsStatus.Afgewerkt;
            controle.Put();
          }
        }
      }

      // The Levering is loaded fresh, and only its verdict and validation status are changed
      // before Put.
      JALVATIA.MIRO.Business.Levering levering = new JALVATIA.MIRO.Business.Levering();
      levering.Get(this.LeveringID);
      levering.fk_LeveringResultaat = (int)this.Beoordeling;
      levering.fk_LeveringValidatieStatus = (int)status;
      levering.Put();
    }
  }
}
