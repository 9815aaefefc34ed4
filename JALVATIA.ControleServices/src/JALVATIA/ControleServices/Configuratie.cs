/*
 * Holds the quality classes of one control run and takes their sampling figures from configuration
 * to output. ReadLotConfiguratieFromXml builds the classes and their DataComponents from
 * LotGroottes.xml, and the lot-size methods run each component's test against shared sample
 * tables. CalculateSampleSizes uses the ISO table loaded by ReadISOStandaardXml, and
 * HerberekenAanvaardingsgetal uses the Baillie.xml table. ReadControleDeelleveringXml and
 * WriteToControleDeelleveringXml move figures between the classes and ControleDeellevering.xml,
 * whose loaded document SaveSampleSizeToMIRO then reads, and the WriteToShape methods export the
 * sample tables. ControleType.TOPO decides which counts are used and which elements are written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using SharpMap.Data.Providers;
using SharpMap.Data;
using SharpMap.Geometries;
using System.IO;
using System.Data.OleDb;
using NetTopologySuite.IO;
using JALVATIA.MIRO.DataAccess;
using JALVATIA.MIRO.Business;
using System.Xml.Linq;
using System.Linq;
using System.Xml.Xsl;

namespace JALVATIA.ControleServices
{
	/// <summary>
	/// All state belongs to the instance. Classes in Kwaliteitsklassen are found either by
	/// DisplayName (the public setters and CalculateLotSize) or by their quality type and test pair
	/// (the ControleDeellevering methods), and in both cases the first match in list order wins.
	/// </summary>
	public class Configuratie
	{
		/// <summary>
		/// Folder that holds LotGroottes.xml and ControleDeellevering.xml and that receives the
		/// shapefiles. Paths are built by appending a backslash and a file name, so a value without
		/// a trailing separator gives a single backslash between folder and file.
		/// </summary>
		string filePath;
		/// <summary>
		/// Untyped list whose items are cast to Kwaliteitsklasse in every loop here.
		/// ReadLotConfiguratieFromXml only appends to it, so reading the configuration twice lists
		/// each class twice, and the DisplayName lookups then reach only the first copy.
		/// </summary>
		public ArrayList Kwaliteitsklassen = new ArrayList();

        //Maak de featuretables aan
        private FeatureDataTable PolygonSample;
        private FeatureDataTable LineSample;
        private FeatureDataTable PointSample;

        //Maak de featuredataset aan
        private FeatureDataSet SampleFds;

        //Het controletype
        private ControleType controleType;

        //het type van de gebruikte generische testen
        private Type genericTests;

        //ISO standaard xml
        private XDocument ISOStandard;

        //Xml met aanvaardingscriterium herberekend
        private XDocument Baillie;

        //Update output xml
        private XmlDocument controleDeellevering;

        //Lijst met uitgevoerde testen
        private List<ExecutedTest> executedTests = new List<ExecutedTest>();

        /// <summary>
        /// Only stores the arguments and builds the empty sample tables; no file is read here.
        /// ReadLotConfiguratieFromXml must run before the lot and sample calculations have any
        /// classes to work on.
        /// </summary>
        public Configuratie(string filePath, ControleType ControleType, Type GenericTests)
        {
            this.filePath = filePath;
            controleType = ControleType;
            this.genericTests = GenericTests;
            prepareOutputShapeFiles();
        }

        /// <summary>
        /// Stelt de totale aantal items per kwaliteitsklasse vast
        /// </summary>
        public void CalculateLotSize(string kwaliteitsKlasseNaam, KeuringsNiveaus keuringsNiveau)
        {
           
            // Finds the first class whose DisplayName equals the given name with ordinary
            // case-sensitive string equality. When no class matches, the method returns without
            // changing anything.
            Kwaliteitsklasse currentKwaliteitsklasse = null;
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.DisplayName == kwaliteitsKlasseNaam)
                {
                    currentKwaliteitsklasse = k;
                    break;
                }
            }
            if (currentKwaliteitsklasse != null)
            {
                // Runs every component test of this class again and replaces LotSize with the new
                // sum. The executedTests list, shared by all lot calculations on this instance, is
                // passed along.
                currentKwaliteitsklasse.LotSize = calculateLotSize(currentKwaliteitsklasse.DataComponents, currentKwaliteitsklasse.Naam, executedTests);
                currentKwaliteitsklasse.KeuringsNiveau = keuringsNiveau;
                // Resets the recalculated acceptance number to -999999, the value
                // InitializeerHerberekendAanvaardingsgetal checks before it copies
                // AcceptanceNumber into it. An older value left here would not be replaced by that
                // method.
                currentKwaliteitsklasse.AcceptanceNumberRecalculated = -999999;
            }
        }

        /// <summary>
        /// Stelt de totale aantal items per kwaliteitsklasse vast
        /// </summary>
        public void CalculateLotSizes()
        {
            // Does the same as the single-class overload for every class, except that
            // KeuringsNiveau is left unchanged.
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                k.LotSize = calculateLotSize(k.DataComponents, k.Naam, executedTests);
                //het aanvaardingsgetal moet op basis van de nieuwe lotsize opnieuw bepaald worden
                k.AcceptanceNumberRecalculated = -999999;
            }
        }

        /// <summary>
        /// Leeg de steekproef
        /// </summary>
        public void Reset()
        {
            // Clears only the rows. The three tables stay registered in SampleFds with their
            // columns, so the next lot calculation reuses the same table objects.
            PolygonSample.Clear();
            LineSample.Clear();
            PointSample.Clear();
        }

        /// <summary>
        /// Hierin worden de feature die gevalideerd worden weggeschreven als deze niet bestaat worden ze aangemaakt.
        /// </summary>
        private void prepareOutputShapeFiles()
        {
            //Aanmaken tabellen
            PolygonSample = new FeatureDataTable();
            // Builds three in-memory tables, one per geometry kind, each with the columns
            // KwalKlasse and Entiteit; nothing is written to disk here. The same table objects are
            // later written by the WriteToShape methods.
            LineSample = new FeatureDataTable();
            PointSample = new FeatureDataTable();

            //Kaart de kolommen van de tabellen aan
            PolygonSample.Columns.Add("KwalKlasse");
            PolygonSample.Columns.Add("Entiteit");
            PolygonSample.TableName = "PolygonSample";

            LineSample.Columns.Add("KwalKlasse");
            LineSample.Columns.Add("Entiteit");
            LineSample.TableName = "LineSample";

            PointSample.Columns.Add("KwalKlasse");
            PointSample.Columns.Add("Entiteit");
            PointSample.TableName = "PointSample";

            //Maak featuretables aan
            SampleFds = new FeatureDataSet();
            // SampleFds groups the three tables under their TableName values. It is the object
            // handed to each DataComponent.ExecuteTest call in calculateLotSize.
            SampleFds.Tables.Add(PolygonSample);
            SampleFds.Tables.Add(LineSample);
            SampleFds.Tables.Add(PointSample);
        }

        /// <summary>
        /// Vanuit de xml-file LotGroottes.xml wordt de configuratie van de kwaliteitsklassen opgebouwd.
        /// </summary>
        public void ReadLotConfiguratieFromXml()
        {
            //Lees het xml-bestand in.
            XmlDocument konfiguratieXml = new XmlDocument();
            // With no resolver set, XmlDocument does not fetch external DTDs or entities that the
            // file refers to.
            konfiguratieXml.XmlResolver = null;

            // A missing LotGroottes.xml is not treated as an error: the method returns and
            // Kwaliteitsklassen keeps whatever it already held. A file that exists but is not
            // well-formed makes Load throw to the caller.
            if (File.Exists(filePath + "\\LotGroottes.xml"))
            {
                konfiguratieXml.Load(filePath + "\\LotGroottes.xml");
            }
            else
            {
                return;
            }

            //Maak een gegevenslaag voor de datacomponenten aan.
            string kwaliteitsTypeString;
            string kwaliteitsToetsString;
            KwaliteitsToetsen kwaliteitsToets;
            KwaliteitsTypes kwaliteitsType;
            XmlNode entiteitenNode;
            XmlNode aqlNode;
            XmlNode goedkeurCriteriumNode;
            XmlNode keuringsNiveauNode;
            Kwaliteitsklasse kwaliteitsklasse;
            KwaliteitsKlasseType type;
             XmlNode kwaliteitsklasseNode;
            string entiteitNaam;
            string entiteitAttributes;
            string entiteitTopology;
            string entiteitLocation;
            string parameterNaam;
            string parameterWaarde;
            XmlNode entiteitNode;
            Test test;
            XmlNode parametersNode;
            XmlNode parameterNode;
            DataComponent dataComponent;
            bool telEnkelInTerreinControleZone;
            

            //Loop doorheen elk item in het xml-bestand en vorm een "DataComponent" op basis hiervan.
            foreach (XmlNode kwaliteitsklasseXmlNode in konfiguratieXml.SelectSingleNode("/Kwaliteitsklasses").ChildNodes)
            {
                // The root element must be Kwaliteitsklasses; otherwise SelectSingleNode returns
                // null and reading ChildNodes throws. Each child element becomes at most one
                // Kwaliteitsklasse.
                kwaliteitsklasseNode = kwaliteitsklasseXmlNode;

                /* Haal het kwaliteitstype en de kwaliteitstoets op, hou hierbij rekening met de waarden die
                                          * correct mogen zijn, als deze niet erin staan verlaat dan de methode*/
                kwaliteitsTypeString = kwaliteitsklasseNode.Attributes["KwaliteitsType"].Value.ToString();
                kwaliteitsToetsString = kwaliteitsklasseNode.Attributes["KwaliteitsToets"].Value.ToString();
                
                // If any of the three values is not a defined StringEnum string, the catch skips
                // this element and no class is created for it.
                try
                {
                    kwaliteitsType = (KwaliteitsTypes)StringEnum.Parse
                                                        (typeof(KwaliteitsTypes), kwaliteitsTypeString);

                    kwaliteitsToets = (KwaliteitsToetsen)StringEnum.Parse
                                                        (typeof(KwaliteitsToetsen), kwaliteitsToetsString);

                    type = (KwaliteitsKlasseType)StringEnum.Parse(typeof(KwaliteitsKlasseType),
                                                 kwaliteitsklasseNode.Attributes["Type"].Value.ToString());
                }
                catch{continue;}
                
                // The first argument is the concatenation of the two enum member names, not of
                // their StringEnum strings.
                kwaliteitsklasse = new Kwaliteitsklasse(kwaliteitsType.ToString()+kwaliteitsToets.ToString(), kwaliteitsType, kwaliteitsToets, type);

                // Missing count flags default to true for the count zone and the sanobuf zone.
                // Boolean.Parse accepts True or False in any letter case and throws on any other
                // text, and that exception is not caught here.
                if (kwaliteitsklasseNode.Attributes["TelEnkelInTelzone"] != null)
                {
                    kwaliteitsklasse.TelEnkelInTelzone = Boolean.Parse(kwaliteitsklasseNode.Attributes["TelEnkelInTelzone"].Value);
                }
                else
                {
                    kwaliteitsklasse.TelEnkelInTelzone = true;
                }
                
                if (kwaliteitsklasseNode.Attributes["TelEnkelInSanobuf"] != null)
                {
                    kwaliteitsklasse.TelEnkelInSanobuf = Boolean.Parse(kwaliteitsklasseNode.Attributes["TelEnkelInSanobuf"].Value);
                }
                else
                {
                     kwaliteitsklasse.TelEnkelInSanobuf = true;
                }

                // This flag defaults to false and, unlike the two above, is not stored on the
                // class. It is only copied as a parameter into every test of this class further
                // down.
                if (kwaliteitsklasseNode.Attributes["TelEnkelInTerreinControleZone"] != null)
                {
                    telEnkelInTerreinControleZone = Boolean.Parse(kwaliteitsklasseNode.Attributes["TelEnkelInTerreinControleZone"].Value);
                }
                else
                {
                    telEnkelInTerreinControleZone = false;
                }

                aqlNode = kwaliteitsklasseNode.SelectSingleNode("AQL");
                goedkeurCriteriumNode = kwaliteitsklasseNode.SelectSingleNode("GoedkeurCriterium");
                // AQL and GoedkeurCriterium are parsed with the invariant culture, so a value such
                // as 2.5 must use a point as its decimal separator. An absent element leaves the
                // class default in place.
                if (aqlNode != null)
                {
                    kwaliteitsklasse.AQL = Double.Parse(aqlNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (goedkeurCriteriumNode != null)
                {
                   kwaliteitsklasse.GoedkeurCriterium =  Double.Parse(goedkeurCriteriumNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                   // This value is provisional, because the KeuringsNiveau block below always
                   // assigns KeuringsNiveau again, either with the parsed element text or with
                   // NietVanToepassing.
                   kwaliteitsklasse.KeuringsNiveau = KeuringsNiveaus.NietVanToepassing;
                }
                keuringsNiveauNode = kwaliteitsklasseNode.SelectSingleNode("KeuringsNiveau");
                // When the KeuringsNiveau element is absent, reading InnerText on the null node
                // throws. The catch turns that case, and any unknown level string, into
                // NietVanToepassing.
                try
                {
                    kwaliteitsklasse.KeuringsNiveau = (KeuringsNiveaus)StringEnum.Parse(typeof(KeuringsNiveaus), keuringsNiveauNode.InnerText);
                }
                catch
                {
                    kwaliteitsklasse.KeuringsNiveau = KeuringsNiveaus.NietVanToepassing;
                }
                
                /********************************************************************************************************/
                /* Start het inlezen van de bijhorende(genericTests XmlNode)*/
                entiteitenNode = kwaliteitsklasseNode.SelectSingleNode("./Entiteiten");
                // A class is added to Kwaliteitsklassen only when it has an Entiteiten child.
                // Without one the element is read but then dropped.
                if (entiteitenNode != null)
                {
                    // Each child describes one test. Its MethodeNaam and TestId attributes are
                    // required, and TestId must parse as an integer; a missing attribute or a bad
                    // number throws out of the method.
                    foreach (XmlNode entiteitXmlNode in entiteitenNode.ChildNodes)
                    {
                        entiteitNode = entiteitXmlNode;
                        test = new Test();
                        test.MethodeNaam = entiteitNode.Attributes["MethodeNaam"].Value.ToString();
                        test.TestID = int.Parse(entiteitNode.Attributes["TestId"].Value.ToString());
                        test.Entiteiten = new List<EntiteitOfTabel>();
                        //Lees de entiteit in.
                        entiteitenNode = entiteitNode.SelectSingleNode("./Entiteiten");
                        // A test without a nested Entiteiten element yields no DataComponent,
                        // because parameter reading and component creation both sit inside this
                        // check.
                        if (entiteitenNode != null)
                        {
                            // An empty nested Entiteiten element still produces a DataComponent,
                            // only with an empty entity list.
                            if (entiteitenNode.ChildNodes.Count != 0)
                            {
                                foreach (XmlNode entiteitenXmlNode in entiteitenNode)
                                {                                    
                                    // All spaces are removed from the entity name, so 'a b'
                                    // becomes 'ab'. Attributes, Location and Topology fall back to
                                    // empty strings when absent.
                                    entiteitNaam = entiteitenXmlNode.Attributes["Naam"].Value.ToString().Replace(" ", "");
                                    if (entiteitenXmlNode.Attributes["Attributes"] == null) {
                                        entiteitAttributes = "";
                                    } else {
                                        entiteitAttributes = entiteitenXmlNode.Attributes["Attributes"].Value.ToString();
                                    }
                                    if (entiteitenXmlNode.Attributes["Location"] == null) {
                                        entiteitLocation = "";
                                    } else {
                                        entiteitLocation = entiteitenXmlNode.Attributes["Location"].Value.ToString();
                                    }
                                    if (entiteitenXmlNode.Attributes["Topology"] == null) {
                                        entiteitTopology = "";
                                    } else {
                                        entiteitTopology = entiteitenXmlNode.Attributes["Topology"].Value.ToString();
                                    }
                                    test.Entiteiten.Add(new EntiteitOfTabel(entiteitNaam, entiteitAttributes, entiteitLocation, entiteitTopology));
                                }
                            }
                            //Lees de parametersin     
                            test.Parameters = new Dictionary<string, string>();           
                            // The terrain-zone flag is passed only when true, as the string True
                            // produced by bool.ToString. When it is false no key is added, so a
                            // test then finds no such key rather than the value False.
                            if (telEnkelInTerreinControleZone)
                            {
                               test.Parameters.Add("TelEnkelInTerreinControleZone",telEnkelInTerreinControleZone.ToString());
                            }
                            parametersNode = entiteitNode.SelectSingleNode("./Parameters");
                            if (parametersNode != null)
                            {
                                foreach (XmlNode parameterXmlNode in parametersNode)
                                {
                                    parameterNode = parameterXmlNode;
                                    // Parameter names lose their spaces and values are trimmed.
                                    // Dictionary.Add throws on a repeated name, including a
                                    // Parameters entry called TelEnkelInTerreinControleZone when
                                    // the flag above has already been added.
                                    parameterNaam = parameterNode.Attributes["Naam"].Value.ToString().Replace(" ", "");
                                    parameterWaarde = parameterNode.InnerText.Trim();
                                    test.Parameters.Add(parameterNaam, parameterWaarde);
                                }

                            }
                           
                            //Zet de DataComponent samen
                            dataComponent = new DataComponent(test,kwaliteitsklasse.TelEnkelInTelzone,kwaliteitsklasse.TelEnkelInSanobuf);
                            // The two count-zone flags are passed as bool values, so later changes
                            // to these flags on the class do not reach this component through
                            // these arguments.
                            kwaliteitsklasse.DataComponents.Add(dataComponent);
                        }   
                    }
                                    
                    Kwaliteitsklassen.Add(kwaliteitsklasse);
                }
            }
        }

        /// <summary>
        /// Berekenen van de lotgrootte
        /// </summary>
        private int calculateLotSize(ArrayList DataComponents, string KwaliteitsklasseNaam, List<ExecutedTest> executedTests)
        {
            // For each component in list order, runs its test with the shared sample set, the
            // class name and executedTests, then adds its LotSize. LotSize is read after
            // ExecuteTest returns, so whatever value the test sets is the one summed. For example,
            // components with 12 and 30 give 42, and an empty list gives 0.
            int somLotSize = 0;

            foreach (DataComponent dataComponent in DataComponents)
            {
                dataComponent.ExecuteTest(SampleFds, KwaliteitsklasseNaam, genericTests, executedTests);
                somLotSize += dataComponent.LotSize;
            }
            return somLotSize;
        }

        /// <summary>
        /// Maakt de aanvaardingsshapefiles aan.
        /// </summary>
        public string WriteToShape()
        {
            // The returned text collects one line per table that failed to write. An empty string
            // means all three writes returned without an exception.
            string returnString = "";
            
            // KwalKlasse values are upper-cased in place before writing. The lowercase column name
            // still finds the column because DataRow lookup by name falls back to a
            // case-insensitive match. An empty (DBNull) cell ends up as an empty string.
            for (int i = 0; i < PolygonSample.Count; i++)
            {
                PolygonSample[i]["kwalklasse"] = PolygonSample[i]["kwalklasse"].ToString().ToUpper();

            }

            for (int i = 0; i < LineSample.Count; i++)
            {
                LineSample[i]["kwalklasse"] = LineSample[i]["kwalklasse"].ToString().ToUpper();
            }

            for (int i = 0; i < PointSample.Count; i++)
            {
                PointSample[i]["kwalklasse"] = PointSample[i]["kwalklasse"].ToString().ToUpper();
            }

            // Each table is written in its own try block, so a failure on one file does not stop
            // the other two. The exception itself is discarded and only the path is reported.
            try
            {
                FDTFunctions.WriteFeatureDataTableToShape(filePath, "PolygonLot", PolygonSample,
                                      NetTopologySuite.IO.ShapeGeometryTypes.Polygon);
            }
            catch
            {
                returnString += ("Problemen bij wegschrijven " + filePath + "\\PolygonLot" + Environment.NewLine);
            }

            try
            {
                FDTFunctions.WriteFeatureDataTableToShape(filePath, "LineLot", LineSample,
                                          NetTopologySuite.IO.ShapeGeometryTypes.LineString);
            }
            catch
            {
                returnString += ("Problemen bij wegschrijven " + filePath + "\\LineLot" + Environment.NewLine);
            }
            try
            {
                FDTFunctions.WriteFeatureDataTableToShape(filePath, "PointLot", PointSample,
                                          NetTopologySuite.IO.ShapeGeometryTypes.Point);
            }
            catch
            {
                returnString += ("Problemen bij wegschrijven " + filePath + "\\PointLot" + Environment.NewLine);
            }
            return returnString;
        }
        /// <summary>
        /// Writes only the polygon table, under the caller's file name, using the EasyGIS writer.
        /// Unlike the other writers, it returns a single message without a trailing newline.
        /// </summary>
        public string WritePolygonLotToShape(string FileName)
        {
            string returnString = "";
            
            for (int i = 0; i < PolygonSample.Count; i++)
            {
                PolygonSample[i]["kwalklasse"] = PolygonSample[i]["kwalklasse"].ToString().ToUpper();

            }


            try
            {
                FDTFunctions.WriteFdtToShapeUsingEasyGis(filePath, FileName, PolygonSample,
                                      EGIS.ShapeFileLib.ShapeType.Polygon);
            }
            catch
            {
                returnString = "Problemen bij wegschrijven " + filePath + "\\" + FileName;
            }           
            return returnString;
        }

        /// <summary>
        /// Follows the same steps as WriteToShape, but uses the EasyGIS writer and PolyLine instead
        /// of LineString for the line table. Both methods upper-case KwalKlasse in place, so
        /// calling one after the other writes the same data.
        /// </summary>
        public string WriteToShapeUsingEasyGis()
        {
            string returnString = "";
            
            for (int i = 0; i < PolygonSample.Count; i++)
            {
                PolygonSample[i]["kwalklasse"] = PolygonSample[i]["kwalklasse"].ToString().ToUpper();

            }

            for (int i = 0; i < LineSample.Count; i++)
            {
                LineSample[i]["kwalklasse"] = LineSample[i]["kwalklasse"].ToString().ToUpper();
            }

            for (int i = 0; i < PointSample.Count; i++)
            {
                PointSample[i]["kwalklasse"] = PointSample[i]["kwalklasse"].ToString().ToUpper();
            }

            try
            {
                FDTFunctions.WriteFdtToShapeUsingEasyGis(filePath, "PolygonLot", PolygonSample,
                                      EGIS.ShapeFileLib.ShapeType.Polygon);
            }
            catch
            {
                returnString += ("Problemen bij wegschrijven " + filePath + "\\PolygonLot" + Environment.NewLine);
            }

            try
            {
                FDTFunctions.WriteFdtToShapeUsingEasyGis(filePath, "LineLot", LineSample,
                                          EGIS.ShapeFileLib.ShapeType.PolyLine);
            }
            catch
            {
                returnString += ("Problemen bij wegschrijven " + filePath + "\\LineLot" + Environment.NewLine);
            }
            try
            {
                FDTFunctions.WriteFdtToShapeUsingEasyGis(filePath, "PointLot", PointSample,
                                          EGIS.ShapeFileLib.ShapeType.Point);
            }
            catch
            {
                returnString += ("Problemen bij wegschrijven " + filePath + "\\PointLot" + Environment.NewLine);
            }
            return returnString;
        }
        /// <summary>
        /// Hier wordt de ISO standaard ingelezen
        /// </summary>
        public void ReadISOStandaardXml()
        {
            // Looks only in the config folder under the application's startup folder. When the
            // file is missing, ISOStandard stays as it was, and while it is null every
            // getSampleSize call falls into its catch and returns 0 and -1.
            if (File.Exists(Application.StartupPath + "\\config\\ISOStandard.xml"))
            {
                //Haal de steekproefgrootte op uit ISO-norm
                this.ISOStandard = XDocument.Load(Application.StartupPath + "\\config\\ISOStandard.xml");
            }
        }
        /// <summary>
        /// Walks the ISO table in three levels. First it takes the KeuringsNiveau element whose
        /// Naam equals the level string, then inside it the LotGrootteBereik whose Min and Max
        /// include the lot size (both ends inclusive), and inside that the Steekproef with exactly
        /// this AQL. For example, lot size 500 matches a range with Min 100 and Max 500 but not one
        /// with Min 501.
        /// </summary>
        private void getSampleSize(string KeuringsNiveau,int LotGrootte, double AQL, ref int SteekproefGrootte, ref int AanvaardingsGetal)
        {
            IEnumerable<IEnumerable<IEnumerable<XElement>>> steekproefElementen;
            // The query is lazy and only runs at the First calls. An unknown level, a lot size
            // outside every range, an unlisted AQL, a missing attribute or a null ISOStandard all
            // throw inside this try and end in the catch.
            try
            {
                //We beginnen in de linq-modus op de ISO-xml.
                steekproefElementen = (from keuringsNiveau in ISOStandard.Descendants("KeuringsNiveau")
                                   where keuringsNiveau.Attribute("Naam").Value.ToString() == KeuringsNiveau
                                   select from lotGrootteBereik in keuringsNiveau.Elements("LotGrootteBereik")
                                          where (int)lotGrootteBereik.Attribute("Min") <= LotGrootte &&
                                                (int)lotGrootteBereik.Attribute("Max") >= LotGrootte
                                          select from steekproef in lotGrootteBereik.Elements("Steekproef")
                                                 where (double)steekproef.Attribute("AQL") == AQL
                                                 select steekproef);
                //Er mag maar 1 resultaat zijn, dus pakken we het eerste item in de XElement.
                SteekproefGrootte = int.Parse(steekproefElementen.First().First().First().Attribute("Steekproefgrootte").Value.ToString());
                // The AQL comparison uses exact double equality, so the configured AQL must equal
                // the attribute value as parsed: 0.65 matches 0.65 but not 0.650001. Only the
                // first match at each level is used.
                AanvaardingsGetal = int.Parse(steekproefElementen.First().First().First().Attribute("Aanvaardingsgetal").Value.ToString());
            }
            catch {
                // Failure is reported as sample size 0 and acceptance number -1 rather than as an
                // exception, and the callers store these values unchanged.
                SteekproefGrootte = 0;
                AanvaardingsGetal = -1;
            }
        }
        private void readBaillieXml()
        {
            // Baillie.xml is loaded on first need and then reused. A missing file leaves Baillie
            // null, so HerberekenAanvaardingsgetal tries to read it again on its next call.
            if (File.Exists(Application.StartupPath + "\\config\\Baillie.xml"))
            {
                //Haal de gewijzigde aanvaardingsgetallen op uit Baillie.xml
                this.Baillie = XDocument.Load(Application.StartupPath + "\\config\\Baillie.xml");
            }
        }
        /// <summary>
        /// Prepares AcceptanceNumberRecalculated. AQL and sample-criterion classes that are already
        /// approved are forced to -999999 and skipped. Any other class still holding -999999 gets
        /// AcceptanceNumber copied in when SampleSize equals SampleSizeMeetzone: SampleSize 80,
        /// SampleSizeMeetzone 80 and AcceptanceNumber 5 give 5, while with SampleSizeMeetzone 60
        /// the value stays -999999.
        /// </summary>
        public void InitializeerHerberekendAanvaardingsgetal()
        {
            foreach (Kwaliteitsklasse c in Kwaliteitsklassen)
            {
                if (c.type == KwaliteitsKlasseType.KlasseMetAql || c.type == KwaliteitsKlasseType.KlasseMetGoedkeurcriteriumSteekproef)
                {
                    if (c.AfwerkingsStatus == AfwerkingsStatus.ReedsGoedgekeurd)
                    {
                        c.AcceptanceNumberRecalculated = -999999;
                        continue;
                    }
                }
                // A value other than -999999, such as one read from ControleDeellevering.xml or
                // set through SetValues, is never overwritten here.
                if (c.AcceptanceNumberRecalculated == -999999 && c.SampleSize == c.SampleSizeMeetzone)
                {
                    c.AcceptanceNumberRecalculated = c.AcceptanceNumber;
                }
            }
        }
        /// <summary>
        /// Recomputes AcceptanceNumberRecalculated for every class not yet approved; approved
        /// classes keep their value. Without Baillie.xml the method does nothing at all, not even
        /// for the 100% classes that do not use it.
        /// </summary>
        public void HerberekenAanvaardingsgetal()
        {
            //STAP 2; HERBEREKENEN AANVAARDINGSGETAL
            if (Baillie == null)
            {
                readBaillieXml();
            }

            if (Baillie == null)
            {
                return;
            }

            //Loop door de kwaliteitsklasses om de te herberekenen aanvaardingsgetallen op te halen
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.AfwerkingsStatus != AfwerkingsStatus.ReedsGoedgekeurd)
                {
                    if (k.type == KwaliteitsKlasseType.KlasseMetAql)
                    {
                        // TOPO controls use SampleSizeMeasured and other controls use
                        // SampleSizeMeetzone, so CalculateSampleSizeMeasured or
                        // ReadControleDeelleveringXml must have filled that count first. The
                        // Baillie lookup returns -1 when no row matches.
                        if (controleType == ControleType.TOPO)
                        {
                            k.AcceptanceNumberRecalculated = getAanvaardingsgetalHerberekend(k.AQL, k.SampleSize, k.AcceptanceNumber, k.SampleSizeMeasured);
                        }
                        else
                        {
                            k.AcceptanceNumberRecalculated = getAanvaardingsgetalHerberekend(k.AQL, k.SampleSize, k.AcceptanceNumber, k.SampleSizeMeetzone);
                        }
                    }
                    else
                            if (k.type == KwaliteitsKlasseType.KlasseMetGoedkeurcriterium100pct )
                            {
                                //Het aanvaardingsgetal is niet afhankelijk van de meetzone, nl 100%
                                k.AcceptanceNumberRecalculated = k.AcceptanceNumber;
                            }
                            else
                                if (k.type == KwaliteitsKlasseType.KlasseMetGoedkeurcriteriumSteekproef)
                                {
                                    if (controleType == ControleType.TOPO)
                                    {
                                        // For sample-criterion classes, the recalculated number is
                                        // the criterion percentage of the count, rounded as in
                                        // calculateAcceptanceNumber; Baillie.xml is not consulted.
                                        // Passing the member by ref writes the result straight
                                        // onto k, which the language allows only because it is a
                                        // field.
                                        calculateAcceptanceNumber(k.SampleSizeMeasured, k.GoedkeurCriterium, ref k.AcceptanceNumberRecalculated);
                                    }
                                    else
                                    {
                                        calculateAcceptanceNumber(k.SampleSizeMeetzone, k.GoedkeurCriterium, ref k.AcceptanceNumberRecalculated);
                                    }
                                }
                }
            }
        }
        /// <summary>
        /// Selects the Steekproef in Baillie.xml whose AQL, sample size and acceptance number all
        /// equal the given ISO values. Within it, it takes the Result whose
        /// SteekproefgrootteMeetzonesMin and Max include the zone count and returns its
        /// AanvaardingsgetalHerberekend. For example, a count of 65 picks a Result with Min 60 and
        /// Max 70.
        /// </summary>
        private int getAanvaardingsgetalHerberekend(Double AQL, int steekproefgrootte, int aanvaardingsgetal, int steekproefgrootteMeetzones)
        {
            int AanvaardingsgetalHerberekend;
            IEnumerable<IEnumerable<string>> aanvaardingsgetalWaarden;
            //We beginnen in de linq-modus op de Baillie-xml.
            try
            {
                // Only the first matching Steekproef and, within it, the first matching Result are
                // used. No match, a missing attribute or non-numeric text yields -1 through the
                // catch.
                aanvaardingsgetalWaarden = (from steekproef in Baillie.Descendants("Steekproef")
                                          where (double)steekproef.Attribute("AQL") == AQL &&
                                                (int)steekproef.Attribute("Steekproefgrootte") == steekproefgrootte &&
                                                (int)steekproef.Attribute("Aanvaardingsgetal") == aanvaardingsgetal
                                          select from result in steekproef.Elements("Result")
                                                 where (int)result.Attribute("SteekproefgrootteMeetzonesMin") <= steekproefgrootteMeetzones &&
                                                       (int)result.Attribute("SteekproefgrootteMeetzonesMax") >= steekproefgrootteMeetzones
                                                 select result.Attribute("AanvaardingsgetalHerberekend").Value);
                //Er mag maar 1 resultaat zijn, dus pakken we het eerste item in de XElement.

                AanvaardingsgetalHerberekend = int.Parse(aanvaardingsgetalWaarden.First().First());
            }
            catch
            {
                AanvaardingsgetalHerberekend = -1;
            }
            return AanvaardingsgetalHerberekend;
        }

        /// <summary>
        /// Berekenen van de steekproefgrooten
        /// </summary>
        public void CalculateSampleSizes()
        {
            // Fills SampleSize and AcceptanceNumber for each class according to its type; a class
            // of any other type is left unchanged. LotSize must already be set, by
            // CalculateLotSizes or ReadControleDeelleveringXml, and the ISO table must be loaded
            // for the two types that use it.
            int ongebruiktAanvaardingsgetal;

             foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                //Uitvoeren van AQL
                
                if (k.type == KwaliteitsKlasseType.KlasseMetAql )
                {
                    // AQL classes take both figures straight from the ISO table. The 100% class
                    // gets no sample size here, and its acceptance number is the criterion
                    // percentage of the whole lot: criterion 2 on lot 130 gives round(2.6) = 3.
                    getSampleSize(StringEnum.GetStringValue(k.KeuringsNiveau), k.LotSize, k.AQL, ref k.SampleSize, ref k.AcceptanceNumber);
                }else
                    if (k.type == KwaliteitsKlasseType.KlasseMetGoedkeurcriterium100pct)
                    {
                        //het aanvaardingsgetal wordt bepaald op basis van de lotgrootte
                        calculateAcceptanceNumber(k.LotSize, k.GoedkeurCriterium, ref k.AcceptanceNumber);
                    }else
                        if (k.type == KwaliteitsKlasseType.KlasseMetGoedkeurcriteriumSteekproef )
                        {
                            //Eerst wordt de steekproefgrootte bepaald zijnde de AQL = 4
                            ongebruiktAanvaardingsgetal = 0;
                            // The sample size for a class with an approval criterion on a sample
                            // is always taken from the ISO table at AQL 4. The acceptance number
                            // returned by that lookup is thrown away through
                            // ongebruiktAanvaardingsgetal and replaced by the percentage below.
                            getSampleSize(StringEnum.GetStringValue(k.KeuringsNiveau), k.LotSize, 4, ref k.SampleSize, ref ongebruiktAanvaardingsgetal);
                            //Het aanvaardingsgetal wordt bepaald ahv het steekproefgrootte.
                            calculateAcceptanceNumber(k.SampleSize, k.GoedkeurCriterium, ref k.AcceptanceNumber);
                        }
                        
            }
        }
        /// <summary>
        /// Takes the criterion percentage of the count and rounds it with Math.Round's default
        /// banker's rounding, so halves go to the even integer: 5 percent of 50 is 2.5 and gives 2,
        /// while 5 percent of 70 is 3.5 and gives 4. The parameter named LotGrootte receives any
        /// count, whether a lot size or a sample size.
        /// </summary>
        private void calculateAcceptanceNumber(int LotGrootte, double GoedkeurCriterium, ref int AanvaardingsGetal)
        {
            AanvaardingsGetal = (int)Math.Round((GoedkeurCriterium * LotGrootte) / 100);
        }
        /// <summary>
        /// Public entry to the ISO lookup, with the same 0 and -1 failure values. It does not touch
        /// any class in Kwaliteitsklassen.
        /// </summary>
        public void CalculateSampleSize(string KeuringsNiveau, int LotGrootte, Double AQL, ref int SteekproefGrootte, ref int AanvaardingsGetal)
        {
            getSampleSize(KeuringsNiveau, LotGrootte, AQL, ref SteekproefGrootte, ref AanvaardingsGetal);
        }
        /// <summary>
        /// Fills SampleSizeMeasured only for classes where it is still 0, so counts read from XML
        /// or set through SetValues are kept. For TOPO, the class whose Naam is gslligging in any
        /// letter case is counted geometrically from the two arguments; every other class copies
        /// SampleSizeMeetzone.
        /// </summary>
        public void CalculateSampleSizeMeasured(string ControleMeting, string Meetzones)
        {
            //STAP 1; BEPALEN AANTAL GEMETEN ITEMS
           
            //We halen nu nog het aantal gemeten items op
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.SampleSizeMeasured == 0)
                {
                    if ((controleType == ControleType.TOPO) && (k.Naam.ToLower() == "gslligging"))
                    {
                        k.SampleSizeMeasured = calculateGemetenSteekproefgrootteGslLigging(ControleMeting, Meetzones);
                    }
                    else
                    {
                        k.SampleSizeMeasured = k.SampleSizeMeetzone;
                    }
                }
            }
        }
        /// <summary>
        /// Copies LotSize into LotSizeMeasured for every class, so the measured lot size equals the
        /// full lot.
        /// </summary>
        public void CalculateLotSizeMeasured()
        {
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                k.LotSizeMeasured = k.LotSize;
            }
        }
        /// <summary>
        /// Returns 0 without calling FDTFunctions when either argument is null or empty. Otherwise
        /// the count is the number of rows in the table GslLiggingIntersectMeetzones returns, and a
        /// null table also counts as 0.
        /// </summary>
        private int calculateGemetenSteekproefgrootteGslLigging(string ControleMeting, string Meetzones)
        {
            if (string.IsNullOrEmpty(ControleMeting) || string.IsNullOrEmpty(Meetzones))
                return 0;
            FeatureDataTable goedGemeten = FDTFunctions.GslLiggingIntersectMeetzones(ControleMeting, Meetzones);
            return goedGemeten == null ? 0 : goedGemeten.Count;
        }
        /// <summary>
        /// All SetValues overloads and the two setters after them change only the first class with
        /// exactly this DisplayName, and an unknown name is silently ignored. Here the status is
        /// assigned before the level string is parsed, so a bad level string throws after the
        /// status has already changed.
        /// </summary>
        public void SetValues(string KwaliteitsKlasseNaam, string Afwerkingsstatus, string KeuringsNiveau, int SampleSize, int AcceptanceNumber)
        {
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.DisplayName == KwaliteitsKlasseNaam)
                {
                    k.AfwerkingsStatus = (AfwerkingsStatus)StringEnum.Parse(
                                                    typeof(AfwerkingsStatus), Afwerkingsstatus);
                    k.KeuringsNiveau = (KeuringsNiveaus)StringEnum.Parse(
                                                    typeof(KeuringsNiveaus), KeuringsNiveau);
                    k.SampleSize = SampleSize;
                    k.AcceptanceNumber = AcceptanceNumber;
                    break;
                }
            }
        }

        /// <summary>
        /// Stores the three values as given. Any value other than -999999 is afterwards kept by
        /// InitializeerHerberekendAanvaardingsgetal.
        /// </summary>
        public void SetValues(string KwaliteitsKlasseNaam, int LotSizeMeasured, int SampleSizeMeasured, int AcceptanceNumberRecalculated)
        {
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.DisplayName == KwaliteitsKlasseNaam)
                {
                    k.LotSizeMeasured = LotSizeMeasured;
                    k.SampleSizeMeasured = SampleSizeMeasured;
                    k.AcceptanceNumberRecalculated = AcceptanceNumberRecalculated;
                    break;
                }
            }
        }

        /// <summary>
        /// Changes only the completion status, parsed from its StringEnum string in the same way
        /// ReadControleDeelleveringXml does.
        /// </summary>
        public void SetStatusControle(string KwaliteitsKlasseNaam, string StatusControle)
        {
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.DisplayName == KwaliteitsKlasseNaam)
                {
                    k.AfwerkingsStatus = (AfwerkingsStatus)StringEnum.Parse(
                                                    typeof(AfwerkingsStatus), StatusControle);
                    break;
                }
            }
        }

         /// <summary>
         /// Does the same as the five-argument overload, but leaves AfwerkingsStatus untouched.
         /// </summary>
         public void SetValues(string KwaliteitsKlasseNaam, string KeuringsNiveau, int SampleSize, int AcceptanceNumber)
        {
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.DisplayName == KwaliteitsKlasseNaam)
                {
                    k.KeuringsNiveau = (KeuringsNiveaus)StringEnum.Parse(
                                                    typeof(KeuringsNiveaus), KeuringsNiveau);
                    k.SampleSize = SampleSize;
                    k.AcceptanceNumber = AcceptanceNumber;
                    break;
                }
            }
        }

        /// <summary>
        /// Setting -999999 here lets InitializeerHerberekendAanvaardingsgetal fill the value in
        /// again. Any other number stays until HerberekenAanvaardingsgetal or a lot calculation
        /// replaces it.
        /// </summary>
        public void SetValues(string KwaliteitsKlasseNaam, int AcceptanceNumberRecalculated)
        {
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.DisplayName == KwaliteitsKlasseNaam)
                {
                    k.AcceptanceNumberRecalculated = AcceptanceNumberRecalculated;
                    break;
                }
            }
        }

        /// <summary>
        /// Changes only KeuringsNiveau. SampleSize and AcceptanceNumber are not recomputed, so
        /// CalculateSampleSizes has to run again before the new level has any effect on them.
        /// </summary>
        public void SetKeuringsNiveau(string KwaliteitsKlasseNaam, string KeuringsNiveau)
        {
            foreach (Kwaliteitsklasse k in Kwaliteitsklassen)
            {
                if (k.DisplayName == KwaliteitsKlasseNaam)
                {
                    k.KeuringsNiveau = (KeuringsNiveaus)StringEnum.Parse(
                                                    typeof(KeuringsNiveaus), KeuringsNiveau);
                    break;
                }
            }
        }
        /// <summary>
        /// Merges the current class figures into ControleDeellevering.xml and saves it over the
        /// same file; the file must already exist, or Load throws. The loaded document stays in
        /// controleDeellevering, which newControlNode, the insert helpers and SaveSampleSizeToMIRO
        /// all use.
        /// </summary>
        public void WriteToControleDeelleveringXml()
        {
            XmlNodeList controleNodeList;

            //currentControleNode==het huidige control "Node" uit de xml van de deelleveringscontrole
            XmlNode currentControleNode;

            //node van de datacomponent
            XmlNode currentNode;

            //rootNode van alle controles
            XmlNode rootNode;

            //nieuw aangemaakte controle node
            XmlNode currentControleDeelleveringNode;

            //De path van de datacompenten een node
            string[] dataComponenentPathSegments = { "Entiteit", "Grootte" };

            //De waarden van de datacomponenten in een node
            string[] dataComponentValuesSegments = new string[2];

            //Laadt het xml-bestand.
            controleDeellevering = new XmlDocument();
            controleDeellevering.XmlResolver = null;
            controleDeellevering.Load(filePath + "\\ControleDeellevering.xml");

            /*Natuurlijk moet er een node zijn voor elk Controle Kwaliteitsklasse uitkomst. Eerst wordt van
             * het hierboven geladen Xml-bestand de huidige dom afgelezen om de bestaande nodes te zoeken.*/
            controleNodeList = controleDeellevering.SelectNodes("/ControleDeellevering/Controles/Controle"); 
            
            // When a class has no Controle element yet and the Controles element is missing,
            // rootNode is null and AppendChild throws.
            rootNode = controleDeellevering.SelectSingleNode("/ControleDeellevering/Controles");

            foreach (Kwaliteitsklasse kwaliteitKlasse in this.Kwaliteitsklassen)
            {
                /*zoek de node met dezelfde kwaliteitsklasse waarden in het reeds aangemaakte xml-file.
                 * (=de controlenode)*/
                currentControleNode = getCurrentControleNode(kwaliteitKlasse, controleNodeList);

                /* Als deze node niet bestaat moet de hele node geschreven worden; vermits als er wel een node 
                 * bestaat zou deze node hele controle node hierboven zijn meogegeven via de controleNodeList,
                 * waarvan elke node overlopen wordt.*/
                if (currentControleNode == null)
                {
                    //de hele node moet worden toegevoegd.
                    currentControleNode =newControlNode(kwaliteitKlasse);
                    // newControlNode only creates the element; it becomes part of the document
                    // once it is appended here.
                    rootNode.AppendChild(currentControleNode);
                }

                /* Hernoem alle sub-nodes die eventueel al aanwezig zijn met
                 * de class-variabelen van het huidige controleobject.*/
                
                //***De datacompenten node***//
                currentNode = currentControleNode.SelectSingleNode("./DataComponenten");
                //verwijder eerst alle datacomponent nodes
                if (currentNode != null)
                {
                    // DataComponenten is removed and rebuilt so that it lists exactly the current
                    // components. The other children below are updated in place and are created
                    // only when missing.
                    currentControleNode.RemoveChild(currentNode);
                }
                //maak de datacomponenten aan
                currentNode = insertXmlNode(currentControleNode, "DataComponenten");
               
                //De individuele datacomponenten opnieuw aanmaken
                foreach (DataComponent dataComponent in kwaliteitKlasse.DataComponents)
                {
                    if (dataComponent.Entiteit != null)
                    {
                        // Entity names are written in lower case; getCurrentDataComponent
                        // compares them ignoring case when reading back.
                        dataComponentValuesSegments[0] = dataComponent.Entiteit.ToString().ToLower();
                    }
                    else { dataComponentValuesSegments[0] = null; }
                    dataComponentValuesSegments[1] = dataComponent.LotSize.ToString();
                    
                    // A single-segment path makes the helper append a new DataComponent element on
                    // every pass. The Entiteit and Grootte attributes are taken pairwise from the
                    // two arrays, and the values are set on the attributes before the array is
                    // refilled for the next component.
                    insertXmlNodeWithAttributes(currentNode, "DataComponent", dataComponenentPathSegments, dataComponentValuesSegments);
                }

                //AQL
                currentNode = currentControleNode.SelectSingleNode("./AQL");
                //Als hij nog niet bestaat maak hem dan aan
                if (currentNode == null)
                {
                    // Each scalar child follows the same pattern: select it, create it at the end
                    // of the Controle element when absent, then overwrite its text with the class
                    // value.
                    currentNode = insertXmlNode(currentControleNode, "AQL");
                    
                }
                //geef hem de juiste waarde
                currentNode.InnerText = kwaliteitKlasse.AQL.ToString();

                //Aanvaardingscriterium
                currentNode = currentControleNode.SelectSingleNode("./GoedkeurCriterium");

                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "GoedkeurCriterium");
                }
                currentNode.InnerText = kwaliteitKlasse.GoedkeurCriterium.ToString();
                //Afwerkingsstatus

                currentNode = currentControleNode.SelectSingleNode("./AfwerkingsStatus");
                //Als hij nog niet bestaat maak hem dan aan
                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "AfwerkingsStatus");
                }
             
                // Status and level are written as their StringEnum strings, the same form
                // ReadControleDeelleveringXml parses back.
                currentNode.InnerText = StringEnum.GetStringValue(kwaliteitKlasse.AfwerkingsStatus);

                //KeuringsNiveau
                currentNode = currentControleNode.SelectSingleNode("./KeuringsNiveau");
                //Als hij nog niet bestaat maak hem dan aan
                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "KeuringsNiveau");
                }
               
                currentNode.InnerText = StringEnum.GetStringValue(kwaliteitKlasse.KeuringsNiveau);
                //LotGrootte
                currentNode = currentControleNode.SelectSingleNode("./LotGrootte");
                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "LotGrootte");
                }
                currentNode.InnerText = kwaliteitKlasse.LotSize.ToString();

                //SteekproefGrootte(Steekproefgrootte uit ISO-norm)
                currentNode = currentControleNode.SelectSingleNode("./SteekproefGrootte");
                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "SteekproefGrootte");
                }
                currentNode.InnerText = kwaliteitKlasse.SampleSize.ToString();
                //AanvaardingsGetal  (Aanvaardingsgetal uit ISO-norm)
                currentNode = currentControleNode.SelectSingleNode("./AanvaardingsGetal");
                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "AanvaardingsGetal");
                }
                currentNode.InnerText = kwaliteitKlasse.AcceptanceNumber.ToString();

                 //Herberekende LotGrootte	
                if (controleType == ControleType.TOPO)
                {
                    // HerberekendeLotGrootte and AantalGecontroleerdeItems are written only for
                    // TOPO, matching the TOPO-only reads in ReadControleDeelleveringXml. For other
                    // types, existing elements with these names are left untouched.
                    currentNode = currentControleNode.SelectSingleNode("./HerberekendeLotGrootte");
                    if (currentNode == null)
                    {
                        currentNode = insertXmlNode(currentControleNode, "HerberekendeLotGrootte");
                    }
                    currentNode.InnerText = kwaliteitKlasse.LotSizeMeasured.ToString();
                }
                //AantalTeControlerenItems	
                currentNode = currentControleNode.SelectSingleNode("./AantalTeControlerenItems");
                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "AantalTeControlerenItems");
                }
                // AantalTeControlerenItems is written for every control type, taken from
                // SampleSizeMeetzone.
                currentNode.InnerText = kwaliteitKlasse.SampleSizeMeetzone.ToString();

                //AantalGecontroleerdeItems	
                if (controleType == ControleType.TOPO)
                {
                    currentNode = currentControleNode.SelectSingleNode("./AantalGecontroleerdeItems");
                    if (currentNode == null)
                    {
                        currentNode = insertXmlNode(currentControleNode, "AantalGecontroleerdeItems");
                    }
                    currentNode.InnerText = kwaliteitKlasse.SampleSizeMeasured.ToString();
                }
                //HerberekendAanvaardingsGetal
                currentNode = currentControleNode.SelectSingleNode("./HerberekendAanvaardingsGetal");
                if (currentNode == null)
                {
                    currentNode = insertXmlNode(currentControleNode, "HerberekendAanvaardingsGetal");
                }
                // When no recalculation has happened, -999999 is written out as it is and read
                // back as that number.
                currentNode.InnerText = kwaliteitKlasse.AcceptanceNumberRecalculated.ToString();
            }
            {
                /* Voor de GRB-controles (Ligging, Codering en Juistheid) wordt,
                 * indien ze nog niet bestaan, apart een controle node aangemaakt*/
                if (controleType == ControleType.TOPO)
                {
                    //Aanmaken  GRB Ligging, naar de "Controle" - node dus.
                    if (getCurrentControleNode("GRB", "Ligging", controleNodeList) == null)
                    {
                        // For TOPO, a Controle element with only the two attributes and no
                        // children is added for GRB with Ligging, Codering or Juistheid whenever
                        // the list read at the start has no element with those exact attribute
                        // strings.
                        currentControleDeelleveringNode = controleDeellevering.CreateElement("Controle");
                        currentControleDeelleveringNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsType"));
                        currentControleDeelleveringNode.Attributes["KwaliteitsType"].Value = "GRB";
                        currentControleDeelleveringNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsToets"));
                        currentControleDeelleveringNode.Attributes["KwaliteitsToets"].Value = "Ligging";
                        rootNode.AppendChild(currentControleDeelleveringNode);
                    }
                    //Aanmaken  GRB Codering
                    if (getCurrentControleNode("GRB", "Codering", controleNodeList) == null)
                    {
                        currentControleDeelleveringNode = controleDeellevering.CreateElement("Controle");
                        currentControleDeelleveringNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsType"));
                        currentControleDeelleveringNode.Attributes["KwaliteitsType"].Value = "GRB";
                        currentControleDeelleveringNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsToets"));
                        currentControleDeelleveringNode.Attributes["KwaliteitsToets"].Value = "Codering";
                        rootNode.AppendChild(currentControleDeelleveringNode);
                    }

                    //Aanmaken  GRB Juistheid
                    if (getCurrentControleNode("GRB", "Juistheid", controleNodeList) == null)
                    {
                        currentControleDeelleveringNode = controleDeellevering.CreateElement("Controle");
                        currentControleDeelleveringNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsType"));
                        currentControleDeelleveringNode.Attributes["KwaliteitsType"].Value = "GRB";
                        currentControleDeelleveringNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsToets"));
                        currentControleDeelleveringNode.Attributes["KwaliteitsToets"].Value = "Juistheid";
                        rootNode.AppendChild(currentControleDeelleveringNode);
                    }
                }

                //Opslaan en dom afsluiten.
                controleDeellevering.Save(filePath + "\\ControleDeellevering.xml");
            }
        }
        /// <summary>
        /// Reads the ControleDeellevering document held in memory, so
        /// WriteToControleDeelleveringXml or ReadControleDeelleveringXml must have loaded
        /// controleDeellevering first; otherwise SelectNodes is called on null.
        /// </summary>
        public void SaveSampleSizeToMIRO(int MIROControleID, int MiroContactOperator)
        {
            XmlNodeList controleNodeList;
            List<ControleKwaliteitsKlasse> miroControleKwaliteitsklasseList;
            List<ControleStatistiek> miroControleStatistiekList;
            ControleKwaliteitsKlasse miroControleKwaliteitsklasse;
            ControleStatistiek miroControleStatistiek;
            ControleStatistiek currentControleStatistiek;
            XmlNode currentNode;
            string strOuterXml;
            string strKwaliteitsType;
            string strKwaliteitsToets;
            KwaliteitsTypes kwaliteitsType;
            KwaliteitsToetsen kwaliteitsToets;



            //Laad de Controle node
            controleNodeList = controleDeellevering.SelectNodes("/ControleDeellevering/Controles/Controle");
            // Fetches all MIRO quality-class records of this control once; each Controle element
            // is then matched against this list.
            miroControleKwaliteitsklasseList = Lists.ListControleKwaliteitsKlasseByControle(MIROControleID);
            // One new ControleStatistiek carries the operator and is reused for every matched
            // class that has no statistic yet. Its Id is set to 0 and its class key replaced
            // before each use.
            miroControleStatistiek = new ControleStatistiek();
            miroControleStatistiek.fk_Contact_Operator = MiroContactOperator;
            foreach (XmlNode controleNode in controleNodeList)
            {
                strKwaliteitsType = controleNode.Attributes["KwaliteitsType"].Value.ToString();
                strKwaliteitsToets = controleNode.Attributes["KwaliteitsToets"].Value.ToString();
                kwaliteitsType = (KwaliteitsTypes)StringEnum.Parse(typeof(KwaliteitsTypes), strKwaliteitsType);
                kwaliteitsToets = (KwaliteitsToetsen)StringEnum.Parse(typeof(KwaliteitsToetsen), strKwaliteitsToets);
                // Compares the Id of the record's type and test lookups with the integer values of
                // the parsed enums, so those enum numbers must equal the MIRO lookup ids. Find
                // returns the first match or null, and null skips the element.
                miroControleKwaliteitsklasse = miroControleKwaliteitsklasseList.Find(
                                                        c => ((LookupTable)c.KwaliteitsKlasse.KwaliteitsType).Id == (int)kwaliteitsType 
                                                        && ((LookupTable)c.KwaliteitsKlasse.KwaliteitsToets).Id == (int)kwaliteitsToets);
                if (miroControleKwaliteitsklasse != null)
                {
                    miroControleStatistiekList = Lists.ListControleStatistiekByControleKwaliteitsKlasse(miroControleKwaliteitsklasse.Id);
                    if (miroControleStatistiekList.Count == 0)
                    {
                        miroControleStatistiek.Id = 0;
                        miroControleStatistiek.fk_ControleKwaliteitsKlasse = miroControleKwaliteitsklasse.Id;
                        currentControleStatistiek = miroControleStatistiek;
                    }
                    else
                    {
                        // When statistics already exist, only the first one in the returned list
                        // is updated.
                        currentControleStatistiek = miroControleStatistiekList[0];
                    }
                    // The body is the concatenated outer XML of up to ten child elements in a
                    // fixed order; HerberekendeLotGrootte and AantalGecontroleerdeItems are not
                    // included. An element with none of these children, such as a GRB node, leads
                    // to no Put call.
                    strOuterXml = "";
                    currentNode = controleNode.SelectSingleNode("./DataComponenten");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./AQL");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./GoedkeurCriterium");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./AfwerkingsStatus");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./KeuringsNiveau");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./LotGrootte");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./SteekproefGrootte");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./AanvaardingsGetal");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }

                    currentNode = controleNode.SelectSingleNode("./AantalTeControlerenItems");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }
                    currentNode = controleNode.SelectSingleNode("./HerberekendAanvaardingsGetal");
                    if (currentNode != null)
                    {
                        strOuterXml = strOuterXml + currentNode.OuterXml;
                    }
                    if (strOuterXml != "")
                    {
                        currentControleStatistiek.Body = strOuterXml;
                        currentControleStatistiek.Put();
                    }
                }
            }
        }

        /// <summary>
        /// Creates a detached Controle element that carries the StringEnum strings of the class's
        /// type and test; the caller appends it.
        /// </summary>
        private XmlNode newControlNode(Kwaliteitsklasse k)
        {
            string strKwaliteitsType = "";
            string strKwaliteitsToets = "";

            //bepaal string waarden van het kwaliteitstype en de kwaliteitstoets
            strKwaliteitsType = StringEnum.GetStringValue(k.Kwaliteitstype);
            strKwaliteitsToets = StringEnum.GetStringValue(k.Kwaliteitstoets);

            XmlNode newNode = controleDeellevering.CreateElement("Controle");
            newNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsType"));
            newNode.Attributes["KwaliteitsType"].Value = strKwaliteitsType;
            newNode.Attributes.Append(controleDeellevering.CreateAttribute("KwaliteitsToets"));
            newNode.Attributes["KwaliteitsToets"].Value = strKwaliteitsToets;
            
            return newNode;
        }
        /// <summary>
        /// zoek de node met het opgegeven kwaliteitstype en kwaliteitstoets.
        /// </summary>
        private XmlNode getCurrentControleNode(string kwaliteitsType, string kwaliteitsToets,
                                           XmlNodeList controleNodeList)
        {

            //haal de kwaliteitstype en kwaliteitstoets op uit de nodes
            string tempKwaliteitsType;
            string tempKwaliteitsToets;

            // Compares the raw attribute strings exactly and case-sensitively and returns the
            // first match, or null. It is used for the GRB elements, whose values are given as
            // literal strings.
            foreach (XmlNode controleNode in controleNodeList)
            {
                tempKwaliteitsType = controleNode.Attributes["KwaliteitsType"].Value.ToString();
                tempKwaliteitsToets = controleNode.Attributes["KwaliteitsToets"].Value.ToString();
                if (tempKwaliteitsType == kwaliteitsType && tempKwaliteitsToets == kwaliteitsToets)
                {
                    return controleNode;
                }
            }
            return null;
        }

         /// <summary>
        /// zoek de node met de opgegeven kwaliteitsklasse
        /// </summary>
        private XmlNode getCurrentControleNode(Kwaliteitsklasse k,XmlNodeList controleNodeList)
        {
            //haal de kwaliteitstype en kwaliteitstoets op uit de nodes
            string tempKwaliteitsType;
            string tempKwaliteitsToets;
            // These starting values only give the variables an initial assignment; every loop pass
            // overwrites them.
            KwaliteitsTypes tempKwaliteitsType_enum = KwaliteitsTypes.ADK;
            KwaliteitsToetsen tempKwaliteitsToets_enum = KwaliteitsToetsen.Juistheid;

            foreach (XmlNode controleNode in controleNodeList)
            {
                tempKwaliteitsType = controleNode.Attributes["KwaliteitsType"].Value.ToString();
                tempKwaliteitsToets = controleNode.Attributes["KwaliteitsToets"].Value.ToString();

                // Matching uses the parsed enum values rather than the text, and each Controle
                // element in the list, GRB ones included, is parsed until a match is found.
                tempKwaliteitsType_enum = (KwaliteitsTypes)StringEnum.Parse(typeof(KwaliteitsTypes), tempKwaliteitsType);
                tempKwaliteitsToets_enum = (KwaliteitsToetsen)StringEnum.Parse(typeof(KwaliteitsToetsen), tempKwaliteitsToets);
                if (k.Kwaliteitstype == tempKwaliteitsType_enum && k.Kwaliteitstoets == tempKwaliteitsToets_enum)
                {
                    return controleNode;
                }
            }
            return null;
            }

        //Hulpmethode voor het invoegen van nodes die ook het path wordt gepasseerd.
        private XmlNode insertXmlNode(XmlNode parentNode,string path)
        {
            // Splits the path on '/' and walks it from parentNode; insertNode decides which
            // segments are reused and which are created.
            if (path == null)
                throw new ArgumentNullException("path cannot be null.");

            string[] nodeNames = path.Split('/');

            return insertNode(parentNode, nodeNames, 0);

        }

        //Hulpmethode voor het invoegen van nodes die ook het path wordt gepasseerd. Als een node niet bestaat wordt ze aangemaakt.
        private XmlNode insertXmlNodeWithAttributes(XmlNode parentNode, string path, string[] attributes, string[] values)
        {
            // attributes and values are parallel arrays. Every element the walk creates receives
            // all the attributes, so values needs at least as many entries as attributes.
            if (path == null)
                throw new ArgumentNullException("path cannot be null.");

            string[] nodeNames = path.Split('/');

            return insertNodeWithAttributes(parentNode, nodeNames, 0, attributes, values);

        }

        private XmlNode insertNodeWithAttributes(XmlNode node, string[] segments, int idx, string[] attributes, string[] values)
        {
            XmlNode result = null;
            int valuesIdx = 0;
            // if we are at the end of the set then we are done..

            if (idx == segments.Length)
            {
                return node;
            }

            // Only intermediate segments look for an existing child with the same name; the last
            // segment is always created anew. For a path A/B under a node that already has A and
            // B, A is reused and a second B is appended, and a single-segment path always appends.
            if (idx + 1 < segments.Length)
            {
                // find a suitable sub node
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == segments[idx])
                    {
                        return insertNodeWithAttributes(childNode, segments, idx + 1, attributes, values);
                    }
                }
            }

            // if we are here then there is no suitable sub-node, create one.
            result = controleDeellevering.CreateElement(segments[idx]);

            //insert the attributes////
            foreach (string attrib in attributes)
            {
                // Attribute i gets values[i]: with attributes {Entiteit, Grootte} and values {x,
                // 12}, the new element gets Entiteit=x and Grootte=12.
                result.Attributes.Append(controleDeellevering.CreateAttribute(attrib));
                result.Attributes[attrib].Value = values[valuesIdx];
                valuesIdx++;
            }

            node.AppendChild(result);

            // now call recursively...
            return insertNodeWithAttributes(result, segments, idx + 1, attributes, values);
        }

        /// <summary>
        /// Uses the same recursive rule as insertNodeWithAttributes, without attributes. It returns
        /// the deepest node of the path, found or created, and returns node itself once idx equals
        /// the number of segments.
        /// </summary>
        private XmlNode insertNode(XmlNode node, string[] segments, int idx)
        {
            XmlNode result = null;
            

            // if we are at the end of the set then we are done..
            if (idx == segments.Length)
            {
                return node;
            }

            if (idx + 1 < segments.Length)
            {
                // find a suitable sub node
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == segments[idx])
                    {
                        return insertNode(childNode, segments, idx + 1);
                    }
                }
            }

            // if we are here then there is no suitable sub-node, create one.
            result = controleDeellevering.CreateElement(segments[idx]);
            // New elements are appended after the existing children, so a newly created scalar
            // ends up last in its Controle element.
            node.AppendChild(result);

            // now call recursively...
            return insertNode(result, segments, idx + 1);
        }

        /// <summary>
        /// Op basis van het controle_deelleveringsObject dat in het xml moet worden
       /// weggeschreven wordt op basis van deze en de Kwaliteitsklasses - klasse -variable
     /// een controle kwaliteitsklasse object aangemaakt van wat uit het bijbehorende xml-bestand wordt uitgelezen.
    /// </summary>
        public void ReadControleDeelleveringXml()
        {
            //Eerst wordt het xml-bestand zelf ingeladen in this.Controle_Deelleveringxml
            controleDeellevering = new XmlDocument();
            // Replaces any previously held document and copies the stored figures back into the
            // matching classes. Kwaliteitsklassen must already hold the classes from
            // ReadLotConfiguratieFromXml, because Controle elements with no matching class are
            // ignored.
            controleDeellevering.XmlResolver = null;
            controleDeellevering.Load(filePath + "\\ControleDeellevering.xml");
               
            //De huidige controles ophalen.
            XmlNodeList controleNodeList = controleDeellevering.SelectNodes("/ControleDeellevering/Controles/Controle");

            /*De kwaliteitsToets, kwaliteitsType en KwaliteitsKlasse uitlezen uit deze. Hiermee wordt dan 
             * de zoekterm gemaakt om in deze Controle_Deellevering - klasse, te zoeken.*/
            XmlNode currentControleNode;
            Kwaliteitsklasse currentKwaliteitsklasse;
            DataComponent currentDataComponent;

            XmlNode aNode;
  
            string tempKwaliteitsType;
            string tempKwaliteitsToets;

            //Loop door alle reeds bestaande node van Controles-node
            foreach (XmlNode controle in controleNodeList)
            {
                currentControleNode = controle;

                tempKwaliteitsType=currentControleNode.Attributes["KwaliteitsType"].Value.ToString();
                tempKwaliteitsToets = currentControleNode.Attributes["KwaliteitsToets"].Value.ToString();

                //De kwaliteitklasse met deze kwaliteitstype en toets uit de Kwaliteitsklassen 
                //variabele-klasse opzoeken.
                currentKwaliteitsklasse = getCurrentKwaliteitsklasse(tempKwaliteitsType, tempKwaliteitsToets);

                // Within a matched class, a missing element resets its field to 0 or
                // NietAfgewerkt, while KeuringsNiveau keeps its configured value when absent.
                if (currentKwaliteitsklasse != null)
                {
                    /*Eerst uitlezen Grootte-node: dit is de lotgrootte die
                   * tijdens vorige controleacties door de software is bepaald.*/
                    aNode = currentControleNode.SelectSingleNode("./DataComponenten");
                    if (aNode != null)
                    {
                        foreach (XmlNode dataComponentNode in aNode)
                        {
                            // Each DataComponent element needs an Entiteit attribute. Its Grootte
                            // is stored on the component whose entity matches ignoring case,
                            // entries for unknown entities are skipped, and the class LotSize is
                            // read separately below rather than summed from these.
                            currentDataComponent = getCurrentDataComponent(currentKwaliteitsklasse, dataComponentNode.Attributes["Entiteit"].Value);
                            if (currentDataComponent != null)
                            {
                                currentDataComponent.LotSize =
                                                            int.Parse(dataComponentNode.Attributes["Grootte"].Value);
                            }
                        }
                    }//End of datacomponent section

                    //Lotgrootte
                    aNode = currentControleNode.SelectSingleNode("./LotGrootte");
                    if (aNode != null)
                    {
                        currentKwaliteitsklasse.LotSize = int.Parse(aNode.InnerText);
                    }
                    else
                    {
                        currentKwaliteitsklasse.LotSize = 0;
                    }

                    //HerberekendeLotgrootte
                    if (controleType == ControleType.TOPO)
                    {
                        // The measured lot size and measured sample size are read only for TOPO,
                        // so for other control types they keep their current values.
                        aNode = currentControleNode.SelectSingleNode("./HerberekendeLotGrootte");
                        if (aNode != null)
                        {
                        currentKwaliteitsklasse.LotSizeMeasured = int.Parse(aNode.InnerText);
                        }
                        else
                        {
                            currentKwaliteitsklasse.LotSizeMeasured = 0;
                        }
                    }


                    //Uitlezen steekproefGrootte
                    aNode = currentControleNode.SelectSingleNode("./SteekproefGrootte");
                    if (aNode != null)
                    {
                         currentKwaliteitsklasse.SampleSize = int.Parse(aNode.InnerText);
                    }
                    else
                    {
                         currentKwaliteitsklasse.SampleSize = 0;
                    }

                    //Uitlezen aantal te controleren items
                    aNode = currentControleNode.SelectSingleNode("./AantalTeControlerenItems");
                    if (aNode != null)
                    {
                        currentKwaliteitsklasse.SampleSizeMeetzone = int.Parse(aNode.InnerText);
                    }
                    else
                    {
                        currentKwaliteitsklasse.SampleSizeMeetzone = 0;
                    }

                    //Uitlezen gecontroleerde steekproefgrootte GSL ligging
                    if (controleType == ControleType.TOPO)
                    {

                        aNode = currentControleNode.SelectSingleNode("./AantalGecontroleerdeItems");
                        if (aNode != null)
                        {
                            currentKwaliteitsklasse.SampleSizeMeasured = int.Parse(aNode.InnerText);
                        }
                        else
                        {
                            currentKwaliteitsklasse.SampleSizeMeasured = 0;
                        }
                            
                    }

                    //AanvaardingsGetal uitlezen.
                    aNode = currentControleNode.SelectSingleNode("./AanvaardingsGetal");
                    if (aNode != null)
                    {
                        currentKwaliteitsklasse.AcceptanceNumber = int.Parse(aNode.InnerText);
                    }
                    else
                    {
                        currentKwaliteitsklasse.AcceptanceNumber = 0;
                    }

                    //Uitlezen afwerkingsstatus
                    aNode = currentControleNode.SelectSingleNode("./AfwerkingsStatus");
                    if (aNode != null)
                    {
                        // A missing status element means NietAfgewerkt. This matters to
                        // InitializeerHerberekendAanvaardingsgetal and
                        // HerberekenAanvaardingsgetal, which both treat ReedsGoedgekeurd classes
                        // differently.
                        currentKwaliteitsklasse.AfwerkingsStatus = (AfwerkingsStatus)StringEnum.Parse(typeof(AfwerkingsStatus), aNode.InnerText);
                    }
                    else
                    {
                        currentKwaliteitsklasse.AfwerkingsStatus = AfwerkingsStatus.NietAfgewerkt;
                    }


                    //keuringsniveau uitlezen

                    aNode = currentControleNode.SelectSingleNode("./KeuringsNiveau");
                    if (aNode != null)
                    {
                        currentKwaliteitsklasse.KeuringsNiveau = (KeuringsNiveaus)StringEnum.Parse(typeof(KeuringsNiveaus), aNode.InnerText);
                    }

                    //AantalTeControlerenItems uitlezen
                    if (controleType == ControleType.TOPO)
                    {
                        aNode = currentControleNode.SelectSingleNode("./AantalTeControlerenItems");
                        if (aNode != null)
                        {
                            currentKwaliteitsklasse.SampleSizeMeetzone = int.Parse(aNode.InnerText);
                        }
                        else
                        {
                            currentKwaliteitsklasse.SampleSizeMeetzone = 0;
                        }
                    }

                    //AantalGecontroleerdeItems uitlezen
                    if (controleType == ControleType.TOPO)
                    {
                        aNode = currentControleNode.SelectSingleNode("./AantalGecontroleerdeItems");
                        if (aNode != null)
                        {
                            currentKwaliteitsklasse.SampleSizeMeasured = int.Parse(aNode.InnerText);
                        }
                        else
                        {
                            currentKwaliteitsklasse.SampleSizeMeasured = 0;
                        }
                    }
                    //Herberekend aanvaardingsgetal
                   aNode = currentControleNode.SelectSingleNode("./HerberekendAanvaardingsGetal");
                   if (aNode != null)
                   {
                       // A missing element gives 0, not -999999, so
                       // InitializeerHerberekendAanvaardingsgetal will not fill it in afterwards.
                       currentKwaliteitsklasse.AcceptanceNumberRecalculated = int.Parse(aNode.InnerText);
                   }
                   else
                   {
                       currentKwaliteitsklasse.AcceptanceNumberRecalculated = 0;
                   }
                }//if (currentKwaliteitsklasse != null)
            }//**********\\foreach controle
        }
       

        /// <summary>
        /// Haal het correcte datacomponent uit het xml-bestand mbv onderstaande argumenten:
        /// </summary>
       private DataComponent getCurrentDataComponent(Kwaliteitsklasse currentKwaliteitsklasse, string entiteit)
        {
            // Returns the first component whose Entiteit equals the name under ordinal
            // case-insensitive comparison, or null if there is none.
            foreach(DataComponent dataComponent in currentKwaliteitsklasse.DataComponents)
            {
                if (string.Equals(dataComponent.Entiteit, entiteit, StringComparison.OrdinalIgnoreCase))
                { return dataComponent; }
            }
            return null;
        }
        /// <summary>
        /// Haal de correct kwaliteitsklasse uit de Kwaliteitklassen klasse op die het kwaliteitstype en de kwaliteitstoets bevat
        /// die hier als argumenten worden opgegeven.
        /// </summary>
        private Kwaliteitsklasse getCurrentKwaliteitsklasse(string kwaliteitsTypeString, string kwaliteitsToetsString)
        {
            // The type must be a StringEnum string. The test is accepted as its StringEnum string
            // or, failing that, as the enum member name, which Enum.Parse matches case-sensitively
            // and throws on when unknown.
            KwaliteitsTypes kwaliteitsType = (KwaliteitsTypes)StringEnum.Parse(typeof(KwaliteitsTypes), kwaliteitsTypeString);

            KwaliteitsToetsen kwaliteitsToets;

            if (StringEnum.IsStringDefined(typeof(KwaliteitsToetsen), kwaliteitsToetsString))
            {
                kwaliteitsToets = (KwaliteitsToetsen)StringEnum.Parse(typeof(KwaliteitsToetsen), kwaliteitsToetsString);
            }
            else
            {
                kwaliteitsToets = (KwaliteitsToetsen)Enum.Parse(typeof(KwaliteitsToetsen), kwaliteitsToetsString);
            }
            foreach (Kwaliteitsklasse kwaliteitsklasse in Kwaliteitsklassen)
            {
                // Returns the first class whose type and test both match, or null, in which case
                // the caller skips the Controle element.
                if (kwaliteitsklasse.Kwaliteitstype == kwaliteitsType && kwaliteitsklasse.Kwaliteitstoets == kwaliteitsToets)
                {
                    return kwaliteitsklasse;
                }
            }
            //Bij falen returnen we null.
            return null;
        }
	}
}
