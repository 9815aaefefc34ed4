/*
 * Holds the shared state of a quality report for one delivery or one control. This state covers
 * the remarks, the error tables built by ReportSection.NewFoutenTable, the verdict and the
 * per-section data. The constructor sets the text fields to empty strings, the verdict to
 * NogGeenResultaat, and creates the three error tables, the illustration map and LiggingGDF.
 * Controles, KwaliteitsTypes and the unique and duplicate error lists stay null until a subclass
 * or caller sets them. LoadXml and Save do nothing here; subclasses override them to read and
 * store the report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using JALVATIA.ControleServices;

namespace ControleServices
{
  public abstract class QualityReport
  {
    /// <summary>
    /// Boolean die bepaalt of het rapport een concept is, of gewoon al online kan.
    /// </summary>
    public bool isDraft { get; set; }
    public string Title { get; set; }
    public DataTable Ontvankelijkheidscontrole { get; set; }
    public string OntvankelijkheidscontroleBemerking { get; set; }
    public DataTable NietToegelatenFoutenBemerkingen { get; set; }
    public DataTable NietToegelatenFouten { get; set; }
    public string NietToegelatenFoutenBemerking { get; set; }
    public string Bemerkingen { get; set; }
    public LeveringResultaat Beoordeling { get; set; }
    /// <summary>
    /// ControleID, als -1 dan gaat het om een beoordeling op levering niveau.
    /// </summary>
    public int ControleID { get; set; }
    public int LeveringID { get; set; }
    public Dictionary<int, string> Illustraties { get; set; }
    public Dictionary<KwaliteitsTypes, Dictionary<KwaliteitsToetsen, ReportSection>> KwaliteitsTypes { get; set; }
    /// <summary>
    /// Key is de benaming van de controle-sectie, value is de ReportSection
    /// </summary>
    public Dictionary<string, ReportSection> Controles { get; set; }
    public int MiroContactOperator { get; set; }
    public List<int> UniekeFouten { get; set; }
    public DataTable DubbeleFouten { get; set; }
    public List<int> EditeerFouten { get; set; }
    public DataTable EditeerFoutenDubbels { get; set; }
    public List<int> NTFBemerkingenFouten { get; set; }
    public DataTable NTFBemerkingenFoutenDubbels { get; set; }
    public bool hasFoutenMetNaverkenning { get; set; }
    public ReportSection LiggingGDF { get; set; }
    /// <summary>
    /// True only when DubbeleFouten is set and has at least one row, so a null table counts as
    /// having no duplicates instead of throwing.
    /// </summary>
    public bool hasDubbeleFouten {
      get {
        return DubbeleFouten != null && DubbeleFouten.Rows.Count > 0;
      }
    }

    public QualityReport()
    {
      this.isDraft = false;
      this.Title = "";
      this.OntvankelijkheidscontroleBemerking = "";
      this.NietToegelatenFoutenBemerking = "";
      this.Ontvankelijkheidscontrole = ReportSection.NewFoutenTable();
      this.NietToegelatenFouten = ReportSection.NewFoutenTable();
      this.NietToegelatenFoutenBemerkingen = ReportSection.NewFoutenTable();
      this.Bemerkingen = "";
      this.Beoordeling = LeveringResultaat.NogGeenResultaat;      
      this.Illustraties = new Dictionary<int, string>();
      this.LiggingGDF = new ReportSection();
    }

    /// <summary>
    /// The default is a no-op, so a plain QualityReport can be built without any storage; the
    /// subclasses load and persist the stored report through these two methods.
    /// </summary>
    public virtual void LoadXml() { }
    public virtual void Save() { }
  }
}
