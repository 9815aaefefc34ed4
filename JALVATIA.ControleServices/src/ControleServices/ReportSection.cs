/*
 * Holds one section of a quality report: sampling figures, a verdict, error and remark tables, and
 * text notes. The constructor zeroes the counts, sets KeuringsNiveau to NietVanToepassing and
 * Uitspraak to NogGeenResultaat, and creates both tables with NewFoutenTable. GoedkeurCriterium,
 * Title and FoutenCount keep their type defaults: 0, null and 0.
 */
using System.Data;
using JALVATIA.ControleServices;

namespace ControleServices
{
  /// <summary>
  /// Deze klasse beschrijft een stuk van het kwaliteitsrapport die een van de zes mogelijke kwaliteitstoetsen bevat.
  /// </summary>
  public class ReportSection
  {
    public int AantalGecontroleerdeItems { get; set; }
    public int Aanvaardingsgetal { get; set; }
    public int LotGrootte { get; set; }
    public double AQL { get; set; }
    public double GoedkeurCriterium { get; set; }
    public KeuringsNiveaus KeuringsNiveau { get; set; }
    public ControleResultaat Uitspraak { get; set; }
    public DataTable Fouten { get; set; }
    public DataTable Bemerkingen { get; set; }
    public System.Collections.ObjectModel.Collection<string> Illustraties { get; set; }
    public string Opmerking { get; set; }
    public string Title { get; set; }
    public int FoutenCount { get; set; }
    /// <summary>
    /// Counts the rows of Fouten, so the value changes as rows are added; it is separate from
    /// FoutenCount, which is set independently.
    /// </summary>
    public int AantalFoutieveItems
    {
      get { return this.Fouten.Rows.Count; }
    }

    public ReportSection()
    {
      this.AantalGecontroleerdeItems = 0;
      this.Aanvaardingsgetal = 0;
      this.LotGrootte = 0;
      this.AQL = 0;
      this.KeuringsNiveau = KeuringsNiveaus.NietVanToepassing;
      this.Uitspraak = ControleResultaat.NogGeenResultaat;
      this.Fouten = ReportSection.NewFoutenTable();
      this.Bemerkingen = ReportSection.NewFoutenTable();
      this.Illustraties = new System.Collections.ObjectModel.Collection<string>();
      this.Opmerking = "";
    }
    
    /// <summary>
    /// Each call returns a new, empty table with nine columns, where ID and UniqueID are int and
    /// the rest are string. Because no two callers share a table, rows added to one never appear in
    /// another.
    /// </summary>
    public static DataTable NewFoutenTable()
    {
      return new DataTable()
      {
        Columns = {
            {"ID", typeof(int)},
            {"Entiteit1", typeof(string)},
            {"IDN1", typeof(string)},
            {"TPC", typeof(string)},
            {"Entiteit2", typeof(string)},
            {"IDN2", typeof(string)},
            {"Omschrijving test", typeof(string)},
            {"Verduidelijking", typeof(string)},
            {"UniqueID", typeof(int)}
			  }
      };
    }
  }
}
