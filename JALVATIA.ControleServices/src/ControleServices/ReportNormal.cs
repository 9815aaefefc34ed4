/*
 * Implements the standard quality report, whose sections are grouped first by quality type and
 * then by quality test in KwaliteitsTypes. The constructor creates that dictionary empty, and a
 * caller must fill it before LoadXml or Save can do anything with the sections. The remarks are
 * stored as XML with one element per type, each holding one element per test. That XML lives on
 * the control's ControleRapport when ControleID is positive, and on the delivery's LeveringRapport
 * otherwise. At control level, Save also marks that control as finished; it then completes the
 * finished controls across the delivery and writes the verdict and overall status to the Levering.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JALVATIA.ControleServices;

namespace ControleServices
{
  public class ReportNormal : QualityReport
  {
    public ReportNormal() : base() 
    {
      // Starts empty, so LoadXml fills remarks only for type and test pairs already added here,
      // and Save writes only those pairs.
      this.KwaliteitsTypes = new Dictionary<KwaliteitsTypes, Dictionary<KwaliteitsToetsen, ReportSection>>();
    }

    public override void LoadXml()
    {
      string xml = "";
      
      // A positive ControleID reads the control report; zero or a negative value such as -1 reads
      // the delivery-level report.
      if (this.ControleID > 0)
      {
        List<JALVATIA.MIRO.Business.ControleRapport> controleRapports = JALVATIA.MIRO.Business.Lists.ListControleRapportByControle(this.ControleID);
        if (controleRapports.Count > 0)
        {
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

      // Without stored XML, every remark keeps its current value and only the verdict below is
      // loaded.
      if (xml.Length > 0)
      {
        XmlDocument xDoc = Utilities.String2Xml(xml);

        // These two elements and Bemerkingen must be present; a missing one makes SelectSingleNode
        // return null and InnerText throw.
        this.OntvankelijkheidscontroleBemerking = xDoc.SelectSingleNode("/rapport/OntvankelijkheidscontroleBemerking").InnerText;
        this.NietToegelatenFoutenBemerking = xDoc.SelectSingleNode("/rapport/NietToegelatenFoutenBemerking").InnerText;

        XmlNode node = null;
        foreach (KwaliteitsTypes kwType in this.KwaliteitsTypes.Keys)
        {
          foreach (KwaliteitsToetsen toets in this.KwaliteitsTypes[kwType].Keys)
          {
            // The path is built from the enum names, for example /rapport/X/Y for type X and test
            // Y. A pair that is absent from the stored XML is skipped and keeps its current
            // Opmerking.
            node = xDoc.SelectSingleNode("/rapport/" + kwType.ToString() + "/" + toets.ToString());
            if (node != null)
            {
              this.KwaliteitsTypes[kwType][toets].Opmerking = node.InnerText;
            }
          }
        }
        this.Bemerkingen = xDoc.SelectSingleNode("/rapport/Bemerkingen").InnerText;
      }

      // The verdict is taken from the Levering record, not from the Beoordeling element in the
      // XML.
      JALVATIA.MIRO.Business.Levering levering = new JALVATIA.MIRO.Business.Levering();
      levering.Get(this.LeveringID);
      this.Beoordeling = (LeveringResultaat)levering.fk_LeveringResultaat;
    }

    public override void Save()
    {
      string xml = "<rapport>";
      xml += "<OntvankelijkheidscontroleBemerking>" + System.Security.SecurityElement.Escape(this.OntvankelijkheidscontroleBemerking) + "</OntvankelijkheidscontroleBemerking>";
      xml += "<NietToegelatenFoutenBemerking>" + System.Security.SecurityElement.Escape(this.NietToegelatenFoutenBemerking) + "</NietToegelatenFoutenBemerking>";
      foreach (KwaliteitsTypes kwType in this.KwaliteitsTypes.Keys)
      {
        // Each type becomes a wrapper element named after its enum value, with one child per test;
        // LoadXml reads exactly this two-level layout back.
        xml += "<" + kwType.ToString() + ">";
        foreach (KwaliteitsToetsen toets in this.KwaliteitsTypes[kwType].Keys)
        {
          xml += "<" + toets.ToString() + ">" + System.Security.SecurityElement.Escape(this.KwaliteitsTypes[kwType][toets].Opmerking) + "</" + toets.ToString() + ">";
        }
        xml += "</" + kwType.ToString() + ">";
      }
      xml += "<Bemerkingen>" + System.Security.SecurityElement.Escape(this.Bemerkingen) + "</Bemerkingen>";
      xml += "<Beoordeling>" + StringEnum.GetStringValue(this.Beoordeling) + "</Beoordeling>";
      xml += "</rapport>";

      if (this.ControleID > 0)
      {
        // de conclusie en opmerking opslaan in ControleRapport
        List<JALVATIA.MIRO.Business.ControleRapport> controleRapports = JALVATIA.MIRO.Business.Lists.ListControleRapportByControle(this.ControleID);
        // Reuses the first existing control report when there is one, otherwise fills in a new
        // one; either way its Rapport is replaced by the new XML.
        JALVATIA.MIRO.Business.ControleRapport controleRapport = new JALVATIA.MIRO.Business.ControleRapport();
        if (controleRapports.Count > 0)
        {
          controleRapport = controleRapports[0];
        }
        controleRapport.fk_Contact_Operator = this.MiroContactOperator;
        controleRapport.fk_Controle = this.ControleID;
        controleRapport.Rapport = xml;
        controleRapport.Put();

        // At control level, the reported control is marked Afgewerkt right away, whatever its
        // result. The loop below still counts the delivery as unfinished if that control has
        // NogGeenResultaat.
        JALVATIA.MIRO.Business.Controle controle = new JALVATIA.MIRO.Business.Controle();
        controle.Get(this.ControleID);
        controle.fk_ControleValidatieStatus = (int)AfwerkingsStatus.Afgewerkt;
        controle.Put();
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

      // Gathers the controls of all data sets in the delivery, so the overall status reflects
      // every control and not only this one.
      List<JALVATIA.MIRO.Business.Controle> controles = new List<JALVATIA.MIRO.Business.Controle>();
      foreach (JALVATIA.MIRO.Business.Data data in JALVATIA.MIRO.Business.Lists.ListDataByLevering(this.LeveringID))
      {
        controles.AddRange(JALVATIA.MIRO.Business.Lists.ListControleByData(data.Id));
      }
      // A single control still at NogGeenResultaat makes the whole delivery NietAfgewerkt.
      // Controls that have a result but are marked NietAfgewerkt are set to Afgewerkt and saved.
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

      // Writes the verdict and the computed status onto a freshly loaded Levering.
      JALVATIA.MIRO.Business.Levering levering = new JALVATIA.MIRO.Business.Levering();
      levering.Get(this.LeveringID);
      levering.fk_LeveringResultaat = (int)this.Beoordeling;
      levering.fk_LeveringValidatieStatus = (int)status;
      levering.Put();
    }
  }
}
