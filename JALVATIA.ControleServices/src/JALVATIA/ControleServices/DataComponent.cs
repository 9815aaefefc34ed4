/*
 * Runs a single configured test on a feature data set and caches the outcome, so the same test
 * with the same counting flags is not computed twice. DataComponent wraps a Test and writes its
 * counting flags and first entity into the test's Parameters. In ExecuteTest it either reuses a
 * matching ExecutedTest from the shared list or invokes the test method by name through
 * reflection. Kwaliteitsklasse groups such components under one quality type and test, together
 * with their sampling figures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using SharpMap.Data;

namespace JALVATIA.ControleServices
{
  /// <summary>
  /// A cache entry keyed by test id plus both counting flags; it keeps the resulting feature table
  /// and the lot size the test returned.
  /// </summary>
  public class ExecutedTest
  {
    private int testId;
    private int lotGrootte;
    private FeatureDataTable fdt;
    private bool telEnkelInTelzone;
    private bool telEnkelInSanobuf;

    public ExecutedTest(int TestId, FeatureDataTable Fdt, int LotGrootte, bool TelEnkelInTelzone, bool TelEnkelInSanobuf)
    {
      this.testId = TestId;
      this.fdt = Fdt;
      this.lotGrootte = LotGrootte;
      this.telEnkelInTelzone = TelEnkelInTelzone;
      this.telEnkelInSanobuf = TelEnkelInSanobuf;
    }

    public int LotGrootte
    {
      get { return this.lotGrootte; }
    }

    public int TestId
    {
      get { return this.testId; }
    }

    public FeatureDataTable Fdt
    {
      get { return this.fdt; }
    }

    public bool TelEnkelInTelzone
    {
      get { return this.telEnkelInTelzone; }
    }

    public bool TelEnkelInSanobuf
    {
      get { return this.telEnkelInSanobuf; }
    }
  }

  public class DataComponent
  {
    private Test test;
    private bool telEnkelInTelzone;
    private bool telEnkelInSanobuf;
    private int lotSize;

    public DataComponent(Test Test, bool TelEnkelInTelzone, bool TelEnkelInSanobuf)
    {
      this.test = Test;
      this.telEnkelInTelzone = TelEnkelInTelzone;
      this.telEnkelInSanobuf = TelEnkelInSanobuf;

      // Parameters is created if it is null. Values already stored under these keys take
      // precedence over the constructor arguments, so the stored flags can differ from the fields
      // used to match the cache. Ent1 defaults to the name of the first entity, so Entiteiten must
      // hold at least one element.
      if (this.test.Parameters == null)
      {
        this.test.Parameters = new Dictionary<string, string>();
      }
      if (!this.test.Parameters.ContainsKey("TelEnkelInTelzone"))
      {
        this.test.Parameters.Add("TelEnkelInTelzone", TelEnkelInTelzone.ToString());
      }
      if (!this.test.Parameters.ContainsKey("TelEnkelInSanobuf"))
      {
        this.test.Parameters.Add("TelEnkelInSanobuf", TelEnkelInSanobuf.ToString());
      }
      if (!this.test.Parameters.ContainsKey("Ent1"))
      {
        this.test.Parameters.Add("Ent1", this.test.Entiteiten[0].Name);
      }
    }

    public void ExecuteTest(SharpMap.Data.FeatureDataSet fds, string KwaliteitsklasseNaam, Type genericTests, List<ExecutedTest> executedTests)
    {
      // A cached run matches only when the test id and both flags are equal; the same test with
      // different flags runs again.
      if (executedTests.Exists(
        delegate(ExecutedTest e) { return e.TestId == this.test.TestID && e.TelEnkelInTelzone == this.telEnkelInTelzone && e.TelEnkelInSanobuf == this.telEnkelInSanobuf; }
      ))
      {
        ExecutedTest et = executedTests.Find(
          delegate(ExecutedTest e) { return e.TestId == this.test.TestID && e.TelEnkelInTelzone == this.telEnkelInTelzone && e.TelEnkelInSanobuf == this.telEnkelInSanobuf; });
        // On a cache hit, the static ProcessSelection method of genericTests receives the cached
        // table, the data set, the class name and the entity name, and the cached lot size is
        // reused.
        MethodInfo mi = genericTests.GetMethod("ProcessSelection");
        object[] parameters = new object[] { et.Fdt, fds, KwaliteitsklasseNaam, this.test.Entiteiten[0].Name };
        mi.Invoke(null, parameters);
        this.lotSize = et.LotGrootte;
      }
      else
      {
        // On a cache miss, the static method named by MethodeNaam must accept (Test,
        // FeatureDataSet, string) and return a boxed int lot size. It must also leave a table
        // named after the quality class in fds.
        MethodInfo mi = genericTests.GetMethod(this.test.MethodeNaam);
        object[] parameters = new object[] { this.test, fds, KwaliteitsklasseNaam };
        this.lotSize = (int)mi.Invoke(null, parameters);
        ExecutedTest et = new ExecutedTest(this.test.TestID, fds.Tables[KwaliteitsklasseNaam], this.lotSize, this.telEnkelInTelzone, this.telEnkelInSanobuf);
        // That table is moved out of fds into the cache, so later runs of the same test get it
        // through ProcessSelection instead.
        fds.Tables.Remove(fds.Tables[KwaliteitsklasseNaam]);
        executedTests.Add(et);
      }
    }

    public int LotSize {
      get { return this.lotSize; }
      set { this.lotSize = value; }
    }

    public string Entiteit
    {
      get {
        return this.test.Entiteiten[0].Name;
      }
    }
  }

  public class Kwaliteitsklasse
  {
    /// <summary>
    /// Holds DataComponent objects in an untyped list, so readers must cast each element.
    /// </summary>
    public ArrayList DataComponents = new ArrayList();
    public KwaliteitsTypes Kwaliteitstype;
    public KwaliteitsToetsen Kwaliteitstoets;
    public KeuringsNiveaus KeuringsNiveau;
    public AfwerkingsStatus AfwerkingsStatus;
    public string Naam;
    public double AQL;
    public double GoedkeurCriterium;
    public bool TelEnkelInTelzone;
    public bool TelEnkelInSanobuf;
    public int LotSize;
    public int SampleSize;
    public int AcceptanceNumber;
    public int LotSizeMeasured;
    public int SampleSizeMeetzone;
    public int SampleSizeMeasured;
    public int AcceptanceNumberRecalculated;
    public KwaliteitsKlasseType type;

    public Kwaliteitsklasse(string KwaliteitsklasseNaam, KwaliteitsTypes Kwaliteitstype, KwaliteitsToetsen Kwaliteitstoets, KwaliteitsKlasseType type)
    {
      this.Naam = KwaliteitsklasseNaam;
      this.Kwaliteitstype = Kwaliteitstype;
      this.Kwaliteitstoets = Kwaliteitstoets;
      this.type = type;
      this.AfwerkingsStatus = AfwerkingsStatus.NietAfgewerkt;
      // AQL, GoedkeurCriterium and AcceptanceNumberRecalculated start at -999999 instead of 0,
      // while the other counts keep 0, and KeuringsNiveau starts at Normaal.
      this.AQL = -999999;
      this.GoedkeurCriterium = -999999;
      this.AcceptanceNumberRecalculated = -999999;
      this.KeuringsNiveau = KeuringsNiveaus.Normaal;
    }

    public string DisplayName
    {
      get
      {
        // Joins the StringEnum text of the type and of the test with a single space.
        return StringEnum.GetStringValue(this.Kwaliteitstype) + " " + StringEnum.GetStringValue(this.Kwaliteitstoets);
      }
    }
  }
}
