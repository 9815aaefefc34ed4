using System;
using System.Xml;
using SharpMap.Geometries;
using System.Collections.ObjectModel;

namespace JALVATIA.ControleServices
{
    /// <summary>
    /// de klasse die het concept fout representeert
    /// met dezelfde eigenschappen als wat in de xml schema structuur overeenkomt
    /// </summary>    
    public abstract class Fout
    {
        // Verplichte eigenschappen

        /// <summary>
        /// geeft de status.
        /// </summary>
        private StatusControle statuscontrole;

        /// <summary>
        /// Het attribuut StatusValidatie, geeft aan in welke status de fouttest zit (null => niet gevalideerd)
        /// </summary>
        private PostValidatieStatus statusvalidatie;

        /// <summary>
        /// Het attribuut StatusVolgensHerleveringsbestand, dit bestand wordt gebruikt voor de evaluatie van de fouten.
        /// (null => geen status)
        /// </summary>
        private OplossingsStatus statusvolgensherleveringsbestand;

        /// <summary>
        /// Het attribuut Geometrie geeft het Geometrie object als shape.
        /// </summary>
        private Geometry geometrie;

        /// <summary>
        /// bepaalt of de fout automatisch (automatisch=true) of manueel (automatisch=false) gegenereerd is.
        /// </summary>
        private bool automatisch;

        /// <summary>
        /// de te gebruiken versie van de test.
        /// </summary>
        private int versie;

        /// <summary>
        /// toont wie de automatisch of manuele invoer van de fout heeft uitgevoerd.
        /// </summary>
        private string contributor;

        /// <summary>
        /// geeft de Bemerking weer van de fout.
        /// </summary>
        private Bemerking bemerking;

        /// <summary>
        /// Attribuut hlb_gvco, wordt gekoppeld aan het niet_opgerapporteerd attribuut uit het herleveringsbestand.
        /// </summary>
        public int? hlb_gvco { get; set; }

        /// <summary>
        /// Attribuut hlb_opmerking, dit is de opmerking zoals ze uit het herleveringsbestand komt.
        /// </summary>
        public string hlb_opmerking { get; set; }


        // Optionele eigenschappen 

        /// <summary>
        /// het FoutID uniek per fout per testresultaat
        /// </summary>
        private int id = -1 ;
        ///<summary>
        ///het attribuut verduidelijking geeft aan waar de fout plaats vindt.
        ///</summary> 
        private string verduidelijking = "";
        /// <summary>
        /// het attribuut illustratie bevat gebruikersdata en is een bestandsnaam of locatie.
        /// </summary>
        private string illustratie = "";
        /// <summary>
        /// het attribuut OpmerkingHerleveringsbestand is de opmerking die in het herleveringsbestand werd vermeld per fout
        /// </summary>
        private string opmerkingherleveringsbestand = "";
        /// <summary>
        /// het attribuut ExtraInformatie is plaats voor gebruikersdata.
        /// </summary>
        private string extrainformatie = "";
        /// <summary>
        /// Omschrijving van de uitgevoerde test.
        /// </summary>
        private string omschrijvingtest = "";
        /// <summary>
        /// het TestID geeft de identificatie van de testuitgevoerd.
        /// </summary>
        private int testid = -1;

        /// <summary>
        /// constructor
        /// </summary>
        public Fout()
        {
            // The ID starts at -1, which stands for "not yet assigned". NewAutomatischeFout
            // overwrites it with the foutid it is given.
            id = -1;
            statuscontrole = StatusControle.None;
            // The contributor defaults to the Windows account of the running process.
            // NewAutomatischeFout sets it again in the same way.
            contributor = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            statusvalidatie = PostValidatieStatus.NietGevalideerd;
            statusvolgensherleveringsbestand = OplossingsStatus.NietVanToepassing;
        }

        /// <summary>
        /// getter setter
        /// </summary>
        public string Contributor
        {
            get { return contributor; }
            set { contributor = value; }
        }

        /// <summary>
        /// getter setter
        /// </summary>
        public int Versie
        {
            get { return versie; }
            set { versie = value; }
        }
        /// <summary>
        /// getter setter
        /// </summary>
        public bool Automatisch
        {
            get { return automatisch; }
            set { automatisch = value; }
        }
        /// <summary>
        /// Getter Setter
        /// </summary>
        public string OmschrijvingTest
        {
            get { return omschrijvingtest; }
            set { omschrijvingtest = value; }
        }
        /// <summary>
        /// getter setter
        /// </summary>
        public string ExtraInformatie
        {
            get { return extrainformatie; }
            set { extrainformatie = value; }
        }
        /// <summary>
        /// getter setter
        /// </summary>
        public string OpmerkingHerleveringsbestand
        {
            get { return opmerkingherleveringsbestand; }
            set { opmerkingherleveringsbestand = value; }
        }
        /// <summary>
        /// Het attribuut StatusVolgensHerleveringsbestand, dit bestand wordt gebruikt voor de evaluatie van de fouten.
        /// </summary>
        public OplossingsStatus StatusVolgensHerleveringsbestand
        {
            get { return statusvolgensherleveringsbestand; }
            set { statusvolgensherleveringsbestand = value; }
        }

        /// <summary>
        /// Getter Setter
        /// </summary>
        public Geometry Geometrie
        {
            get { return geometrie; }
            set { geometrie = value; }
        }
        /// <summary>
        /// Getter Setter
        /// </summary>
        public string Illustratie
        {
            get { return illustratie; }
            set { illustratie = value; }
        }
        /// <summary>
        /// Getter Setter
        /// </summary>
        public string Verduidelijking
        {
            get { return verduidelijking; }
            set { verduidelijking = value; }
        }

        /// <summary>
        /// Het attribuut StatusValidatie, geeft aan in welke status de feature zit (null => niet gevalideerd)
        /// </summary>
        public PostValidatieStatus StatusValidatie
        {
            get { return statusvalidatie; }
            set { statusvalidatie = value; }
        }

        /// <summary>
        /// Het attribuut StatusControle, geeft aan in welke status het controledeel zit.
        /// </summary>
        public StatusControle StatusControle
        {
            get { return statuscontrole; }
            set { statuscontrole = value; }
        }

        /// <summary>
        /// Het attribuut id, een auto increment voor de fouten
        /// </summary>
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Het attribuut testid, geeft aan van welke test deze fout afkomstig is.
        /// </summary>
        public int TestID
        {
            get { return testid; }
            set { testid = value; }
        }

        /// <summary>
        /// tekstweergave van de fout
        /// </summary>
        public override string ToString()
        {
            return "Fout #" + id;
        }

        /// <summary>
        /// Het attribuut Bemerking, geeft de bemerking bij de fout.
        /// </summary>
        public Bemerking Bemerking {
            get { return bemerking; }
            set { bemerking = value; }
        }
    }

    /// <summary>
    /// klasse FoutOpExemplaar
    /// Deze klasse hangt af van het type controle ExemplaarTest 
    /// en steunt op identificaties van een feature: entiteit:idn:TPC
    /// </summary>
    public class FoutOpExemplaar : Fout
    {
        /// <summary>
        /// Het attribuut ObjectType geeft weer op welke exemplaar de bewerking uitgevoerd wordt.
        /// dit kan een tabel zijn, een entiteit, een attribuut van de logische datastructuur of een attribuut van het TPC.
        /// </summary>
        private string entiteit = "";
        /// <summary>
        /// Het attribuut Idn geeft het objectid van de locatie.
        /// </summary>
        private string idn = "";
        /// <summary>
        /// het attribuut TPC geeft aan in welke bestand de fout gelogenstraft wordt.
        /// </summary>
        private string tpc = "";

        /// <summary>
        /// getter setter
        /// </summary>
        public string Entiteit { get { return entiteit; } set { entiteit = value; } }
        ///<summary>
        ///getter setter
        ///</summary>
        public string IDN { get { return idn; } set { idn = value; } }
        ///<summary>
        ///getter setter
        ///</summary>
        public string TPC { get { return tpc; } set { tpc = value; } }
    }
    /// <summary>
    /// klasse FoutOpEntiteit
    /// Deze klasse hangt af van het type controle EntiteitTest dat betrekking heeft op tabellen en attributen
    /// </summary>
    public class FoutOpEntiteit : Fout
    {
        /// <summary>
        /// de locatie waar de fout is opgetreden op het scherm.
        /// </summary>
        private Locatie? locatie;
        /// <summary>
        /// het attribuut Locatie ,is de locatie waar de fout is opgetreden op het scherm.
        /// </summary>
        public Locatie? Locatie { get { return locatie; } set { locatie = value; } }

        /// <summary>
        /// Het attribuut ObjectType geeft weer op welke exemplaar de bewerking uitgevoerd wordt.
        /// dit kan een tabel zijn, een entiteit, een attribuut van de logische datastructuur of een attribuut van het TPC.
        /// </summary>
        private string entiteit = "";
        /// <summary>
        /// het attribuut TPC geeft aan in welke bestand de fout gelogenstraft wordt.
        /// </summary>
        private string tpc = "";

        /// <summary>
        /// getter setter
        /// </summary>
        public string Entiteit { get { return entiteit; } set { entiteit = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string TPC { get { return tpc; } set { tpc = value; } }
    }

    /// <summary>
    /// klasse foutOpTabel
    /// deze klasse hangt af van het type controle TabelTest
    /// </summary>
    public class FoutOpTabel : Fout
    {
        /// <summary>
        /// Het attribuut tabel, geeft aan welke tabel gerefeerd wordt, behalve bij controle UVL4C:
        /// hierbij wordt standaard kolom = ’TABELLEN’ ingevuld = gebruikt om tabellenfit te bepalen.
        /// </summary>
        private string tabel = "";

        /// <summary>
        /// getter setter
        /// </summary>
        public string Tabel { get { return tabel; } set { tabel = value; } }
    }
    /// <summary>
    /// klasse foutOpAttribuut
    /// deze klasse hangt af van het type controle AttribuutTest
    /// </summary>
    public class FoutOpAttribuut : Fout
    {
        /// <summary>
        /// Het attribuut tabel, geeft aan welke tabel gerefeerd wordt, behalve bij controle UVL4C:
        /// hierbij wordt standaard tabel = ’TABELLEN’ ingevuld = gebruikt om tabellenfit te bepalen.
        /// </summary>
        private string tabel = "";

        /// <summary>
        /// Het attribuut kolom, geeft aan welke kolom gerefeerd wordt.
        /// </summary>
        private string attribuut = "";


        /// <summary>
        /// getter setter
        /// </summary>
        public string Attribuut { get { return attribuut; } set { attribuut = value; } }

        /// <summary>
        /// getter setter
        /// </summary>
        public string Tabel { get { return tabel; } set { tabel = value; } }
    }
    /// <summary>
    /// klasse foutOpRecord
    /// deze klasse hangt af van het type controle RecordTest
    /// Een record wordt beschrijven als een tabel met extensie _G met data die gekoppeld zijn aan een geometrie.
    /// </summary>
    public class FoutOpRecord : Fout
    {
        /// <summary>
        /// Het attribuut idn geeft aan waar de fout plaats vindt (record)
        /// </summary>
        private string idn = "";
        /// <summary>
        /// Het attribuut tpc geeft aan welk tpc bestand de fout bevat (record)
        /// </summary>
        private string tpc = "";
        /// <summary>
        /// Het attribuut tabel geeft aan waar de fout plaats vindt (tabel)
        /// </summary>
        private string tabel = "";

        /// <summary>
        /// getter setter
        /// </summary>
        public string Tabel { get { return tabel; } set { tabel = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string TPC { get { return tpc; } set { tpc = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string IDN { get { return idn; } set { idn = value; } }
    }
    /// <summary>
    /// klasse foutOpDeellevering
    /// deze klasse hangt af van het type controle DeelleveringTest
    /// </summary>
    public class FoutOpDeellevering : Fout
    {
    }
    /// <summary>
    /// klasse foutOpLogischeRelatie
    /// deze klasse hangt af van het type controle LogischeRelatieTest
    /// </summary>
    public class FoutOpLogischeRelatie : Fout
    {
        /// <summary>
        /// Het attribuut Entiteit1 geeft aan welke relatie de fout betreft.
        /// </summary>
        private string entiteit1 = "";
        /// <summary>
        /// Het attribuut Attribuut geeft aan welke relatie de fout betreft.
        /// </summary>
        private string attribuut = "";
        /// <summary>
        /// Het attribuut IDN geeft aan waar de fout plaats vindt
        /// </summary>
        private string idn = "";
        /// <summary>
        /// Het attribuut Entiteit2 geeft aan wat de relatie van de fout is.
        /// </summary>
        private string entiteit2 = "";

        /// <summary>
        /// getter setter
        /// </summary>
        public string Entiteit2 { get { return entiteit2; } set { entiteit2 = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string IDN { get { return idn; } set { idn = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string Attribuut { get { return attribuut; } set { attribuut = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string Entiteit1 { get { return entiteit1; } set { entiteit1 = value; } }
    }
    /// <summary>
    /// klasse foutOpRuimtelijkeRelatie
    /// deze klasse hangt af van het type controle RuimtelijkeRelatieTest
    /// </summary>
    public class FoutOpRuimtelijkeRelatie : Fout
    {
        /// <summary>
        /// Het attribuut Entiteit geeft aan welke relatie de fout betreft.
        /// </summary>
        private string entiteit1 = "";
        /// <summary>
        /// Het attribuut IDN geeft aan waar de fout plaats vindt.
        /// </summary>
        private string idn1 = "";
        /// <summary>
        /// Het attribuut Relatie geeft aan wat de relatie van de fout is.
        /// </summary>
        private string entiteit2 = "";
        private string idn2 = "";

        /// <summary>
        /// getter setter
        /// </summary>
        public string IDN2 { get { return idn2; } set { idn2 = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string Entiteit2 { get { return entiteit2; } set { entiteit2 = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string IDN1 { get { return idn1; } set { idn1 = value; } }
        /// <summary>
        /// getter setter
        /// </summary>
        public string Entiteit1 { get { return entiteit1; } set { entiteit1 = value; } }
    }

    /// <summary>
    /// Plain coordinate pair. FoutOpEntiteit wraps it in Nullable so that "no location" can be told
    /// apart from (0,0).
    /// </summary>
    public struct Locatie
    {
        public double X;
        public double Y;

        public Locatie(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// klasse Fouten
    /// </summary>
    public class Fouten
    {

        #region fout types
        /// <summary>
        /// method NewFout 
        /// new fout object based on test type.
        /// </summary>
        /// <param name="test"></param>
        /// <param name="verduidelijking"></param>
        /// <param name="foutid"></param>
        /// <returns></returns>
        public static Fout NewAutomatischeFout(Test test, string verduidelijking, int foutid, int versie)
        {
            // Forwards with empty entity, IDN and TPC values, so only errors of the kind that
            // needs no location fields (for example FoutOpDeellevering) are complete when created
            // this way.
            return NewAutomatischeFout(test, verduidelijking, "", "", "", foutid, versie);
        }
        /// <summary>
        /// method NewFout 
        /// new fout object based on test type.
        /// </summary>
        /// <param name="test"></param>
        /// <param name="verduidelijking"></param>
        /// <param name="foutid"></param>
        /// <returns></returns>
        /// <param name="entiteitoftabel"></param>
        /// <param name="idn"></param>
        /// <param name="tpcofattribuut"></param>
        public static Fout NewAutomatischeFout(Test test, string verduidelijking, string entiteitoftabel, string idn, string tpcofattribuut, int foutid, int versie)
        {
            // Each case fills only the subclass fields that match its test type: entiteitoftabel
            // becomes Entiteit or Tabel, and tpcofattribuut becomes TPC or Attribuut. The two
            // relation types get none of the three location arguments.
            Fout newFout = null;
            switch (test.TestType)
            {
                case TestTypes.TestOpAttribuut:
                    newFout = new FoutOpAttribuut();
                    ((FoutOpAttribuut)newFout).Attribuut = tpcofattribuut;
                    ((FoutOpAttribuut)newFout).Tabel = entiteitoftabel;
                    break;
                case TestTypes.TestOpDeellevering:
                    newFout = new FoutOpDeellevering();
                    break;
                case TestTypes.TestOpEntiteit:
                    newFout = new FoutOpEntiteit();
                    ((FoutOpEntiteit)newFout).Entiteit = entiteitoftabel;
                    ((FoutOpEntiteit)newFout).TPC = tpcofattribuut;
                    break;
                case TestTypes.TestOpTabel:
                    newFout = new FoutOpTabel();
                    ((FoutOpTabel)newFout).Tabel = entiteitoftabel;
                    break;
                case TestTypes.TestOpExemplaar:
                    newFout = new FoutOpExemplaar();
                    ((FoutOpExemplaar)newFout).Entiteit = entiteitoftabel;
                    ((FoutOpExemplaar)newFout).IDN = idn;
                    ((FoutOpExemplaar)newFout).TPC = tpcofattribuut;
                    break;
                case TestTypes.TestOpLogischeRelatie:
                    newFout = new FoutOpLogischeRelatie();
                    break;
                case TestTypes.TestOpRecord:
                    newFout = new FoutOpRecord();
                    ((FoutOpRecord)newFout).Tabel = entiteitoftabel;
                    ((FoutOpRecord)newFout).IDN = idn;
                    ((FoutOpRecord)newFout).TPC = tpcofattribuut;
                    break;
                case TestTypes.TestOpRuimtelijkeRelatie:
                    newFout = new FoutOpRuimtelijkeRelatie();
                    break;
                default:
                    // An unknown TestType returns null rather than throwing, so callers must
                    // handle a null Fout.
                    return null;
            }
            // These fields are set after the switch so that every automatic error, whatever its
            // subclass, starts out unevaluated, with the test's ID and description and the
            // caller's foutid and version.
            newFout.StatusControle = StatusControle.FoutmeldingNietGeëvalueerd;
            newFout.Automatisch = true;
            newFout.ID = foutid;
            newFout.TestID = test.TestID;
            newFout.OmschrijvingTest = test.Omschrijving;
            newFout.Verduidelijking = verduidelijking;
            newFout.Contributor = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            newFout.Versie = versie;
            return newFout;
        }
        #endregion

        #region xml storage and parsing

        /// <summary>
        /// storage method.
        /// wordt gebruikt bij de verwerking van de automatische fouten.
        /// eerst verwijderd men foutmeldingen waarvan het id in de controlelijstInvoegen bestaat
        /// dan invoegen de gevonden fouten, deze meegeeft bij het id 
        /// </summary>
        /// <param name="xmlPath"></param>
        /// <param name="controle"></param>
        public static void AddOrUpdateFouten(string xmlPath, Controle controle)
        {
            // *id1*id2*id3*id4*
            string focuscontroleslijst = "*";
            // The list looks like "*3*7*12*", with a star on both sides of every ID. Matching on
            // "*id*" in the loop below means ID 1 does not match inside 12 or 21.
            foreach (Fout fout in controle.Fouten)
            { focuscontroleslijst += fout.ID + @"*"; }

            // XML code - initialisatie
            XmlNode newFouten = null;
            XmlNode oldFouten = null;
            XmlNode parent;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlPath);
            // The Controle node is looked up by KwaliteitsType plus KwaliteitsToets. Both values
            // are inserted into the XPath between single quotes, so a value containing a quote
            // breaks the query.
            XmlNode controleNode = doc.SelectSingleNode("/ControleDeellevering/Controles/Controle[@KwaliteitsType='" + controle.KwaliteitsType.GetStringValue() + "' and @KwaliteitsToets='" + controle.KwaliteitsToets.GetStringValue() + "']");

            // Eerst alle gefocusseerde (= waaraan fouten zijn gekoppeld en optioneel erbij zijn gevoegd) manuele controles in het xml bestand verwijderen:
            // voor elke gefocusseerde controle (controlenode) alle fouten verwijderen, die dezelfde fout hebben als deze.
            foreach (XmlNode currentcontrole in doc.SelectSingleNode("/ControleDeellevering/Controles").ChildNodes)
            {
                oldFouten = currentcontrole.SelectSingleNode("Fouten");
                if (oldFouten != null)
                {
                    // Matches are first collected and only removed afterwards, because removing
                    // children while iterating ChildNodes would change the live list during the
                    // loop.
                    Collection<XmlNode> removeFouten = new Collection<XmlNode>();
                    foreach (XmlNode foutNode in oldFouten.ChildNodes)
                    {
                        // Every Fout child must have a FoutID element. If it is missing,
                        // SelectSingleNode returns null and InnerText throws.
                        if (focuscontroleslijst.Contains(@"*" + foutNode.SelectSingleNode("FoutID").InnerText + "*"))
                        {
                            removeFouten.Add(foutNode);
                        }
                    }
                    foreach (XmlNode verwijderFout in removeFouten)
                    {
                        oldFouten.RemoveChild(verwijderFout);
                    }
                }
            }

            // Nu is de controlenode (controleNode) vrij van fouten.

            // Nieuwe fouten samenstellen en toevoegen aan de controlenode (controleNode)
            if (controleNode == null) // Huidige kwaliteitsType+Toets in het xml-schema bestaat nog niet, dus wel toevoegen.
            {
                parent = doc.SelectSingleNode("/ControleDeellevering/Controles");
                controleNode = doc.CreateElement("Controle");
                controleNode.Attributes.Append(doc.CreateAttribute("KwaliteitsType"));
                controleNode.Attributes["KwaliteitsType"].Value = controle.KwaliteitsType.GetStringValue();
                controleNode.Attributes.Append(doc.CreateAttribute("KwaliteitsToets"));
                controleNode.Attributes["KwaliteitsToets"].Value = controle.KwaliteitsToets.GetStringValue();
                parent.AppendChild(controleNode);
            }
            // An existing Fouten element keeps the errors that were not removed above, and the new
            // ones are appended after them.
            newFouten = controleNode.SelectSingleNode("Fouten");
            if (newFouten == null)
            {
                newFouten = doc.CreateElement("Fouten");
            }
            foreach (Fout fout in controle.Fouten)
            {
                newFouten.AppendChild(CreateFoutNode(ref doc, fout));
            }
            // The child count equals the number of new errors only for a freshly created Fouten
            // element, or one that became empty, so that is when it is attached. An existing
            // element with remaining children is already in the tree. If an existing element is
            // empty and gets reattached, AppendChild only moves it to the end of controleNode.
            if (newFouten.ChildNodes.Count == controle.Fouten.Count)
            {
                controleNode.AppendChild(newFouten);
            }
            // The whole document is written back to the same path, so any edits made to the file
            // between Load and Save are overwritten.
            doc.Save(xmlPath);
        }
        /// <summary>
        /// method toevoegen of updaten van een fout.
        /// gebruikt bij de manuele invoer van fouten.
        /// </summary>
        /// <param name="xmlPath"> path naar bestand met alle controle resultaten </param>
        /// <param name="fout"> fout object dat moet toegevoegd of geupdate worden </param>
        public static void AddOrUpdateFout(string xmlPath, Fout fout, Controle controle)
        {
            // XML code - initialisatie
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlPath);
            XmlNode oldFouten = null;
            XmlNode newFouten = null;
            XmlNode parent;
            // This uses the same type and toets lookup as AddOrUpdateFouten, and the same quote
            // restriction applies to both values.
            XmlNode controleNode = doc.SelectSingleNode("/ControleDeellevering/Controles/Controle[@KwaliteitsType='" + controle.KwaliteitsType.GetStringValue() + "' and @KwaliteitsToets='" + controle.KwaliteitsToets.GetStringValue() + "']");

            // eerst oude fout verwijderen als die bestaat
            foreach (XmlNode currentcontrole in doc.SelectSingleNode("/ControleDeellevering/Controles").ChildNodes)
            {
                oldFouten = currentcontrole.SelectSingleNode("Fouten");
                if (oldFouten != null)
                {
                    // The descendant axis with a numeric FoutID predicate finds the first Fout
                    // whose FoutID text equals fout.ID as a number.
                    XmlNode removeFout = oldFouten.SelectSingleNode("descendant::Fout[FoutID=" + fout.ID + "]");
                    if (removeFout != null)
                    {
                        oldFouten.RemoveChild(removeFout);
                        // Only the first match in the whole file is removed. A second Fout with
                        // the same ID under another Controle stays.
                        break;
                    }
                }
            }
            // nieuwe node aanmaken als hij nog niet bestaat
            if (controleNode == null) // Huidige kwaliteitsType+Toets in het xml-schema bestaat nog niet, dus wel toevoegen.
            {
                parent = doc.SelectSingleNode("/ControleDeellevering/Controles");
                controleNode = doc.CreateElement("Controle");
                controleNode.Attributes.Append(doc.CreateAttribute("KwaliteitsType"));
                controleNode.Attributes["KwaliteitsType"].Value = controle.KwaliteitsType.GetStringValue();
                controleNode.Attributes.Append(doc.CreateAttribute("KwaliteitsToets"));
                controleNode.Attributes["KwaliteitsToets"].Value = controle.KwaliteitsToets.GetStringValue();
                parent.AppendChild(controleNode);
            }
            newFouten = controleNode.SelectSingleNode("Fouten");
            if (newFouten == null)
            {
                // A newly created Fouten element is not yet in the tree, so the null check below
                // is what decides whether to attach it.
                newFouten = doc.CreateElement("Fouten");
            }
            newFouten.AppendChild(CreateFoutNode(ref doc, fout));
            // node toevoegen als hij er nog niet in bestond
            if (controleNode.SelectSingleNode("Fouten") == null)
            {
                controleNode.AppendChild(newFouten);
            }
            doc.Save(xmlPath);
        }

        /// <summary>
        /// Rewrites only StatusControle and Bemerking of errors that already exist under the
        /// matching Controle. All other fields stay as they are in the file. Nothing is saved when
        /// the Controle node or its Fouten element is absent.
        /// </summary>
        public static void UpdatePreviousFouten(string xmlPath, Controle controle)
        {
            // XML code - initialisatie
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(xmlPath);
            XmlNode controleNode = doc.SelectSingleNode("/ControleDeellevering/Controles/Controle[@KwaliteitsType='" + controle.KwaliteitsType.GetStringValue() + "' and @KwaliteitsToets='" + controle.KwaliteitsToets.GetStringValue() + "']");
            if (controleNode == null)
            {   // Huidige kwaliteitsType+Toets in het xml-schema bestaat nog niet.
                return;
            }
            XmlNode foutenNode = controleNode.SelectSingleNode("Fouten");

            if (foutenNode == null)
            {   // De gezochte controle heeft niet eerder dergelijke fouten gekend.
                return;
            }

            foreach (Fout fout in controle.Fouten)
            {
                // Every fout in controle.Fouten must already exist under this Fouten element. An
                // unknown ID gives null here, and the next line then throws before anything is
                // saved.
                XmlNode current = foutenNode.SelectSingleNode("descendant::Fout[FoutID=" + fout.ID + "]");
                current.SelectSingleNode("StatusControle").InnerText = fout.StatusControle.GetStringValue();
                // The stored Fout node must have a Bemerking element.
                current.SelectSingleNode("Bemerking").InnerText = fout.Bemerking.GetStringValue();
            }
            doc.Save(xmlPath);
        }

        /// <summary>
        /// method storage methods
        /// aanmaan van tijdelijk xml object ten behoeve van toevoegen/updaten van een element aan het controle resultaat bestand
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fout"></param>
        /// <returns></returns>
        private static XmlNode CreateFoutNode(ref XmlDocument doc, Fout fout)
        {
            // Builds one Fout element whose children sit at fixed positions: 0 to 16 are common to
            // every error type and 17 onward depend on the subclass. Every ChildNodes[n] index
            // below assumes the element was appended directly before it, so inserting, removing or
            // reordering an element shifts every later index and writes values into the wrong
            // element.
            XmlNode newFout = doc.CreateElement("Fout");
            // The attribute is created with prefix "xsi", local name "type" and namespace URI
            // "xsi", so it is serialized as xsi:type and can be read back through
            // Attributes["xsi:type"]. The literal "xsi" is used as the namespace URI.
            newFout.Attributes.Append(doc.CreateAttribute("xsi", "type", "xsi"));
            // The xsi:type value is the runtime class name, for example "FoutOpRecord", so
            // renaming a Fout subclass changes the type name written to the file.
            newFout.Attributes["xsi:type"].Value = fout.GetType().Name;

            newFout.AppendChild(doc.CreateElement("FoutID"));
            newFout.ChildNodes[0].InnerText = fout.ID.ToString();
            newFout.AppendChild(doc.CreateElement("TestID"));
            newFout.ChildNodes[1].InnerText = fout.TestID.ToString();
            newFout.AppendChild(doc.CreateElement("Verduidelijking"));
            newFout.ChildNodes[2].InnerText = fout.Verduidelijking.ToString();
            newFout.AppendChild(doc.CreateElement("OmschrijvingTest"));
            newFout.ChildNodes[3].InnerText = fout.OmschrijvingTest;
            newFout.AppendChild(doc.CreateElement("StatusControle"));
            newFout.ChildNodes[4].InnerText = fout.StatusControle.GetStringValue();
            newFout.AppendChild(doc.CreateElement("StatusValidatie"));
            newFout.ChildNodes[5].InnerText = fout.StatusValidatie.GetStringValue();
            newFout.AppendChild(doc.CreateElement("StatusVolgensHerleveringsbestand"));
            newFout.ChildNodes[6].InnerText = fout.StatusVolgensHerleveringsbestand.GetStringValue();
            newFout.AppendChild(doc.CreateElement("OpmerkingHerleveringsbestand"));
            newFout.ChildNodes[7].InnerText = fout.OpmerkingHerleveringsbestand;
            newFout.AppendChild(doc.CreateElement("ExtraInformatie"));
            newFout.ChildNodes[8].InnerText = fout.ExtraInformatie;
            newFout.AppendChild(doc.CreateElement("Geometrie"));
            // A null Geometrie is written as an empty element rather than skipped, which keeps the
            // position-based indexes of the following children unchanged.
            if (fout.Geometrie == null)
                newFout.ChildNodes[9].InnerText = "";
            else
                newFout.ChildNodes[9].InnerText = fout.Geometrie.AsText();
            newFout.AppendChild(doc.CreateElement("Illustratie"));
            newFout.ChildNodes[10].InnerText = fout.Illustratie;
            newFout.AppendChild(doc.CreateElement("Automatisch"));
            newFout.ChildNodes[11].InnerText = fout.Automatisch.ToString();
            newFout.AppendChild(doc.CreateElement("Versie"));
            newFout.ChildNodes[12].InnerText = fout.Versie.ToString();
            newFout.AppendChild(doc.CreateElement("Invoerder"));
            newFout.ChildNodes[13].InnerText = fout.Contributor;
            newFout.AppendChild(doc.CreateElement("hlb_gvco"));
            // For a null hlb_gvco, ToString on the nullable int gives an empty string, so the
            // element is always present and is empty when there is no value.
            newFout.ChildNodes[14].InnerText = fout.hlb_gvco.ToString();
            newFout.AppendChild(doc.CreateElement("hlb_opmerking"));
            // The element is appended even when hlb_opmerking is null, so that Bemerking stays at
            // index 16.
            if (fout.hlb_opmerking != null)
                newFout.ChildNodes[15].InnerText = fout.hlb_opmerking;
            newFout.AppendChild(doc.CreateElement("Bemerking"));
            newFout.ChildNodes[16].InnerText = fout.Bemerking.GetStringValue();
  

            // The order of these type tests matters only if one Fout subclass derives from
            // another. As shown, they all derive from Fout directly, so exactly one branch
            // applies, and FoutOpDeellevering gets no extra children.
            if (fout is FoutOpExemplaar)
            {
                newFout.AppendChild(doc.CreateElement("Entiteit"));
                newFout.ChildNodes[17].InnerText = ((FoutOpExemplaar)fout).Entiteit;
                newFout.AppendChild(doc.CreateElement("IDN"));
                newFout.ChildNodes[18].InnerText = ((FoutOpExemplaar)fout).IDN;
                newFout.AppendChild(doc.CreateElement("TPC"));
                newFout.ChildNodes[19].InnerText = ((FoutOpExemplaar)fout).TPC;
            }
            else if (fout is FoutOpEntiteit)
            {
                newFout.AppendChild(doc.CreateElement("Entiteit"));
                newFout.ChildNodes[17].InnerText = ((FoutOpEntiteit)fout).Entiteit;
                newFout.AppendChild(doc.CreateElement("TPC"));
                newFout.ChildNodes[18].InnerText = ((FoutOpEntiteit)fout).TPC;
                newFout.AppendChild(doc.CreateElement("Locatie"));
                
                // Locatie is a nullable struct. When it is null the Locatie element is still
                // written, but it is left without X and Y children.
                if (((FoutOpEntiteit)fout).Locatie != null) {
                    newFout.ChildNodes[19].AppendChild(doc.CreateElement("X"));
                    newFout.ChildNodes[19].AppendChild(doc.CreateElement("Y"));
                    newFout.ChildNodes[19].ChildNodes[0].InnerText = ((FoutOpEntiteit)fout).Locatie.Value.X.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                    newFout.ChildNodes[19].ChildNodes[1].InnerText = ((FoutOpEntiteit)fout).Locatie.Value.Y.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            else if (fout is FoutOpTabel)
            {
                newFout.AppendChild(doc.CreateElement("Tabel"));
                newFout.ChildNodes[17].InnerText = ((FoutOpTabel)fout).Tabel;
            }
            else if (fout is FoutOpRecord)
            {
                newFout.AppendChild(doc.CreateElement("Tabel"));
                newFout.ChildNodes[17].InnerText = ((FoutOpRecord)fout).Tabel;
                newFout.AppendChild(doc.CreateElement("IDN"));
                newFout.ChildNodes[18].InnerText = ((FoutOpRecord)fout).IDN;
                newFout.AppendChild(doc.CreateElement("TPC"));
                newFout.ChildNodes[19].InnerText = ((FoutOpRecord)fout).TPC;
            }
            else if (fout is FoutOpAttribuut)
            {
                newFout.AppendChild(doc.CreateElement("Tabel"));
                newFout.ChildNodes[17].InnerText = ((FoutOpAttribuut)fout).Tabel;
                newFout.AppendChild(doc.CreateElement("Attribuut"));
                newFout.ChildNodes[18].InnerText = ((FoutOpAttribuut)fout).Attribuut;
            }
            else if (fout is FoutOpLogischeRelatie)
            {
                // The extra children are written in the order Entiteit1, Entiteit2, IDN,
                // Attribuut, which does not match the property order. Indexes 17 to 20 follow this
                // append order.
                newFout.AppendChild(doc.CreateElement("Entiteit1"));
                newFout.ChildNodes[17].InnerText = ((FoutOpLogischeRelatie)fout).Entiteit1;
                newFout.AppendChild(doc.CreateElement("Entiteit2"));
                newFout.ChildNodes[18].InnerText = ((FoutOpLogischeRelatie)fout).Entiteit2;
                newFout.AppendChild(doc.CreateElement("IDN"));
                newFout.ChildNodes[19].InnerText = ((FoutOpLogischeRelatie)fout).IDN;
                newFout.AppendChild(doc.CreateElement("Attribuut"));
                newFout.ChildNodes[20].InnerText = ((FoutOpLogischeRelatie)fout).Attribuut;
            }
            else if (fout is FoutOpRuimtelijkeRelatie)
            {
                newFout.AppendChild(doc.CreateElement("Entiteit1"));
                newFout.ChildNodes[17].InnerText = ((FoutOpRuimtelijkeRelatie)fout).Entiteit1;
                newFout.AppendChild(doc.CreateElement("Entiteit2"));
                newFout.ChildNodes[18].InnerText = ((FoutOpRuimtelijkeRelatie)fout).Entiteit2;
                newFout.AppendChild(doc.CreateElement("IDN1"));
                newFout.ChildNodes[19].InnerText = ((FoutOpRuimtelijkeRelatie)fout).IDN1;
                newFout.AppendChild(doc.CreateElement("IDN2"));
                newFout.ChildNodes[20].InnerText = ((FoutOpRuimtelijkeRelatie)fout).IDN2;
            }
            return newFout;
        }
        #endregion
    }
}
