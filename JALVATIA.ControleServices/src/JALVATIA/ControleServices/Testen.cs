/*
 * Loads quality classes and their tests from an XML configuration file. Both Read overloads return
 * null when the file is missing; otherwise they return a list with one KwaliteitsKlasse per child
 * of the Kwaliteitsklasses root, and the first overload keeps only children that match the given
 * type and toets. Each kept child goes to readKwaliteitsKlasse, which builds the Test objects with
 * their entities and parameters and can drop tests that are not marked automatic. Only the
 * path-based overload reads TelEnkelInTelzone; the folder-based one leaves it false. Missing
 * required attributes or unparsable values surface as exceptions from the parsing calls.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace JALVATIA.ControleServices
{
    public class Testen
    {
        /// <summary>
        /// Reads GRBKwaliteitsklasse.xml from the folder filePath and returns only the classes
        /// whose KwaliteitsType and KwaliteitsToets attributes parse to the given values; null
        /// means the file was not found, and an empty list means nothing matched.
        /// </summary>
        public static List<KwaliteitsKlasse> Read(string filePath, bool onlyAutomatic, KwaliteitsTypes kwaliteitsType, KwaliteitsToetsen kwaliteitsToets)
        {
            XmlDocument xdoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file
            // references.
            xdoc.XmlResolver = null;

            // filePath is a folder, and the file name is appended with a backslash, e.g. D:\data
            // becomes D:\data\GRBKwaliteitsklasse.xml.
            if (File.Exists(filePath + "\\GRBKwaliteitsklasse.xml"))
            {
                xdoc.Load(filePath + "\\GRBKwaliteitsklasse.xml");
            }
            else { return null; }

            // The root element must be Kwaliteitsklasses, and each of its children is treated as
            // one class element carrying KwaliteitsType and KwaliteitsToets attributes.
            XmlNode xnod = xdoc.SelectSingleNode("/Kwaliteitsklasses");

            string kwaltype;
            string kwaltoets;

            List<KwaliteitsKlasse> lijstKwalKlassen = new List<KwaliteitsKlasse>();
            KwaliteitsKlasse kwalKlasse;
            foreach (XmlNode xnKwalKlasse in xnod.ChildNodes)
            {
                kwaltype = xnKwalKlasse.Attributes["KwaliteitsType"].Value.ToString();
                kwaltoets = xnKwalKlasse.Attributes["KwaliteitsToets"].Value.ToString();
                // Enum.Parse matches member names case-sensitively and throws on an unknown value,
                // so one bad attribute stops the whole read instead of skipping that class.
                if ((KwaliteitsTypes)Enum.Parse(typeof(KwaliteitsTypes), kwaltype) == kwaliteitsType && (KwaliteitsToetsen)Enum.Parse(typeof(KwaliteitsToetsen), kwaltoets) == kwaliteitsToets)
                {
                    kwalKlasse = readKwaliteitsKlasse(xnKwalKlasse, kwaliteitsType, kwaliteitsToets, onlyAutomatic);
                    lijstKwalKlassen.Add(kwalKlasse);
                }
            }

            // TelEnkelInTelzone is not read on this path, so classes from this overload keep the
            // default false.
            return lijstKwalKlassen;
        }

        /// <summary>
        /// Builds one KwaliteitsKlasse from a class element, which must have a Testen child; type
        /// and toets come from the arguments, not from the node. A child of Testen becomes a Test
        /// only when it has an Automatisch element, when onlyAutomatic is false or Automatisch
        /// parses to true, and when it has an Entiteiten or Tabellen element; other tests are left
        /// out without notice.
        /// </summary>
        private static KwaliteitsKlasse readKwaliteitsKlasse(XmlNode kwalKlasseNode, KwaliteitsTypes kwaliteitsType, KwaliteitsToetsen kwaliteitsToets, bool onlyAutomatic)
        {
            string tableName, tableAttributes, tableLocation, tableTopology, uniqueName;
            KwaliteitsKlasse kwalKlasse = new KwaliteitsKlasse();
            kwalKlasse.KwaliteitsToets = kwaliteitsToets;
            kwalKlasse.KwaliteitsType = kwaliteitsType;
            kwalKlasse.Testen = new List<Test>();

            //testen
            foreach (XmlNode testNode in kwalKlasseNode.SelectSingleNode("./Testen").ChildNodes)
            {
                // Tests with no Automatisch element are skipped in both modes, even when
                // onlyAutomatic is false.
                XmlNode xmlAuto = testNode.SelectSingleNode("./Automatisch");
                if (xmlAuto != null)
                {
                    // The two cases fill a Test in the same way, so a change to how tests are read
                    // must be made in both; the true case first requires Automatisch to parse to
                    // true, and bool.Parse accepts True or False in any letter case and throws on
                    // other text.
                    switch (onlyAutomatic)
                    {
                        case true:
                            if (bool.Parse(xmlAuto.InnerText))
                            {
                                Test test = new Test();
                                // TestId must be an integer string, and MethodeNaam and Categorie
                                // must be present; a missing attribute makes Attributes[...] null
                                // and the Value access throws.
                                test.TestID = int.Parse(testNode.Attributes["TestId"].Value.ToString());
                                test.MethodeNaam = testNode.Attributes["MethodeNaam"].Value.ToString();
                                // Categorie is converted with StringEnum.Parse, while the xsi:type
                                // attribute is parsed by Enum.Parse against TestTypes.
                                test.Categorie = (TestCategorie)StringEnum.Parse(typeof(TestCategorie), testNode.Attributes["Categorie"].Value.ToString());
                                if (testNode.Attributes["Groep"] != null)
                                {
                                    test.Groep = testNode.Attributes["Groep"].Value.ToString();
                                }
                                else
                                {
                                    // Without a Groep attribute the test is put in group GIS.
                                    test.Groep = "GIS";
                                }
                                test.Automatisch = bool.Parse(xmlAuto.InnerText);
                                test.TestType = (TestTypes)Enum.Parse(typeof(TestTypes), testNode.Attributes["xsi:type"].Value.ToString());
                                test.Omschrijving = testNode.SelectSingleNode("./Omschrijving").InnerText;
                                test.Entiteiten = new List<EntiteitOfTabel>();
                                // Entities are listed under Entiteiten, or under Tabellen when
                                // Entiteiten is absent; Entiteiten is used if both exist.
                                XmlNode xmlEntiteiten = testNode.SelectSingleNode("./Entiteiten");
                                if (xmlEntiteiten == null)
                                {
                                    xmlEntiteiten = testNode.SelectSingleNode("./Tabellen");
                                }
                                if (xmlEntiteiten != null)
                                {
                                    if (xmlEntiteiten.ChildNodes.Count > 0)
                                    {
                                        foreach (XmlNode xmlTabel in xmlEntiteiten)
                                        {
                                            // Spaces are removed from Naam, e.g. "Wegen Lijn"
                                            // becomes "WegenLijn"; the optional Attributes,
                                            // Location and Topology become empty strings when
                                            // absent.
                                            tableName = xmlTabel.Attributes["Naam"].Value.ToString().Replace(" ", "");
                                            if (xmlTabel.Attributes["Attributes"] == null)
                                            {
                                                tableAttributes = "";
                                            }
                                            else
                                            {
                                                tableAttributes = xmlTabel.Attributes["Attributes"].Value.ToString();
                                            }
                                            if (xmlTabel.Attributes["Location"] == null)
                                            {
                                                tableLocation = "";
                                            }
                                            else
                                            {
                                                tableLocation = xmlTabel.Attributes["Location"].Value.ToString();
                                            }
                                            if (xmlTabel.Attributes["Topology"] == null)
                                            {
                                                tableTopology = "";
                                            }
                                            else
                                            {
                                                tableTopology = xmlTabel.Attributes["Topology"].Value.ToString();
                                            }

                                            // UniqueName keeps its spaces; when it is absent, the
                                            // four-argument constructor sets it to the name with
                                            // spaces removed.
                                            if (xmlTabel.Attributes["UniqueName"] == null)
                                            {
                                                test.Entiteiten.Add(new EntiteitOfTabel(tableName, tableAttributes, tableLocation, tableTopology));
                                            }
                                            else
                                            {
                                                uniqueName = xmlTabel.Attributes["UniqueName"].Value.ToString();
                                                test.Entiteiten.Add(new EntiteitOfTabel(tableName, tableAttributes, tableLocation, tableTopology, uniqueName));
                                            }
                                        }
                                    }
                                    // Parameters is created whenever the entity element exists, so
                                    // every added test has a dictionary, which may be empty.
                                    test.Parameters = new Dictionary<string, string>();

                                    if (testNode.SelectSingleNode("./Parameters") != null)
                                    {
                                        foreach (XmlNode xmlPar in testNode.SelectSingleNode("./Parameters").ChildNodes)
                                        {
                                            try
                                            {
                                                // The key is Naam with spaces removed; if this
                                                // throws, for instance because Naam is absent, the
                                                // Name attribute is used instead. Add also throws on
                                                // a duplicate key, which likewise sends control to
                                                // the Name attribute.
                                                test.Parameters.Add(xmlPar.Attributes["Naam"].Value.ToString().Replace(" ", ""), xmlPar.InnerText);
                                            }
                                            catch
                                            {
                                                test.Parameters.Add(xmlPar.Attributes["Name"].Value.ToString().Replace(" ", ""), xmlPar.InnerText);
                                            }
                                        }
                                    }

                                    kwalKlasse.Testen.Add(test);
                                }

                            }
                            break;
                        case false:
                            Test testx = new Test();
                            testx.TestID = int.Parse(testNode.Attributes["TestId"].Value.ToString());
                            testx.MethodeNaam = testNode.Attributes["MethodeNaam"].Value.ToString();
                            testx.Categorie = (TestCategorie)StringEnum.Parse(typeof(TestCategorie), testNode.Attributes["Categorie"].Value.ToString());
                            if (testNode.Attributes["Groep"] != null)
                            {
                                testx.Groep = testNode.Attributes["Groep"].Value.ToString();
                            }
                            else
                            {
                                testx.Groep = "GIS";
                            }
                            // Automatisch is stored as parsed, so in this mode the list can hold
                            // tests marked false.
                            testx.Automatisch = bool.Parse(xmlAuto.InnerText);
                            testx.TestType = (TestTypes)Enum.Parse(typeof(TestTypes), testNode.Attributes["xsi:type"].Value.ToString());
                            testx.Omschrijving = testNode.SelectSingleNode("./Omschrijving").InnerText;
                            testx.Entiteiten = new List<EntiteitOfTabel>();
                            XmlNode xmlEntitiesx = testNode.SelectSingleNode("./Entiteiten");
                            if (xmlEntitiesx == null)
                            {
                                xmlEntitiesx = testNode.SelectSingleNode("./Tabellen");
                            }

                            if (xmlEntitiesx != null)
                            {
                                if (xmlEntitiesx.ChildNodes.Count > 0)
                                {
                                    foreach (XmlNode xmlTabel in xmlEntitiesx)
                                    {
                                        tableName = xmlTabel.Attributes["Naam"].Value.ToString().Replace(" ", "");
                                        if (xmlTabel.Attributes["Attributes"] == null)
                                        {
                                            tableAttributes = "";
                                        }
                                        else
                                        {
                                            tableAttributes = xmlTabel.Attributes["Attributes"].Value.ToString();
                                        }
                                        if (xmlTabel.Attributes["Location"] == null)
                                        {
                                            tableLocation = "";
                                        }
                                        else
                                        {
                                            tableLocation = xmlTabel.Attributes["Location"].Value.ToString();
                                        }
                                        if (xmlTabel.Attributes["Topology"] == null)
                                        {
                                            tableTopology = "";
                                        }
                                        else
                                        {
                                            tableTopology = xmlTabel.Attributes["Topology"].Value.ToString();
                                        }

                                        if (xmlTabel.Attributes["UniqueName"] == null)
                                        {
                                            testx.Entiteiten.Add(new EntiteitOfTabel(tableName, tableAttributes, tableLocation, tableTopology));
                                        }
                                        else
                                        {
                                            uniqueName = xmlTabel.Attributes["UniqueName"].Value.ToString();
                                            testx.Entiteiten.Add(new EntiteitOfTabel(tableName, tableAttributes, tableLocation, tableTopology, uniqueName));
                                        }
                                    }
                                }
                                testx.Parameters = new Dictionary<string, string>();

                                if (testNode.SelectSingleNode("./Parameters") != null)
                                {
                                    foreach (XmlNode xmlPar in testNode.SelectSingleNode("./Parameters").ChildNodes)
                                    {
                                        try
                                        {
                                            testx.Parameters.Add(xmlPar.Attributes["Naam"].Value.ToString().Replace(" ", ""), xmlPar.InnerText);
                                        }
                                        catch
                                        {
                                            testx.Parameters.Add(xmlPar.Attributes["Name"].Value.ToString().Replace(" ", ""), xmlPar.InnerText);
                                        }
                                    }
                                }

                                kwalKlasse.Testen.Add(testx);
                            }

                            break;
                    }
                }
            }
            // Tests keep the order of their elements in the file.
            return kwalKlasse;
        }

        /// <summary>
        /// Reads every class element of the XML file at the full path filePath, with no filtering
        /// by type or toets, and returns null only when the file does not exist.
        /// </summary>
        public static List<KwaliteitsKlasse> Read(string filePath, bool onlyAutomatic)
        {
            if(!File.Exists(filePath)){return null;}

            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.Load(filePath);

            XmlNode xnod = xdoc.SelectSingleNode("/Kwaliteitsklasses");

            string kwaltype;
            string kwaltoets;

            List<KwaliteitsKlasse> lijstKwalKlassen = new List<KwaliteitsKlasse>();
            KwaliteitsKlasse kwalKlasse;
            foreach (XmlNode xnKwalKlasse in xnod.ChildNodes)
            {
                kwaltype = xnKwalKlasse.Attributes["KwaliteitsType"].Value;
                kwaltoets = xnKwalKlasse.Attributes["KwaliteitsToets"].Value;

                // Unlike the other overload, this one converts type and toets with
                // StringEnum.Parse instead of Enum.Parse.
                kwalKlasse = readKwaliteitsKlasse(xnKwalKlasse, (KwaliteitsTypes)StringEnum.Parse(typeof(KwaliteitsTypes), kwaltype), (KwaliteitsToetsen)StringEnum.Parse(typeof(KwaliteitsToetsen), kwaltoets), onlyAutomatic);
                // An absent TelEnkelInTelzone attribute means false; a present one goes through
                // bool.Parse, e.g. "True" gives true and "yes" throws.
                if (xnKwalKlasse.Attributes["TelEnkelInTelzone"] != null)
                {
                    kwalKlasse.TelEnkelInTelzone = bool.Parse(xnKwalKlasse.Attributes["TelEnkelInTelzone"].Value);
                }
                else { kwalKlasse.TelEnkelInTelzone = false; }

                lijstKwalKlassen.Add(kwalKlasse);
            }

            // The list follows document order and is empty when the root has no children.
            return lijstKwalKlassen;
        }

    }
}
