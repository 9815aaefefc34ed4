/*
 * Models one configured test and the entities or tables it runs on. Testen.readKwaliteitsKlasse
 * creates these objects from XML test nodes and sets every property before adding a test, so the
 * values here come straight from that file.
 */
using System.Collections.Generic;

namespace JALVATIA.ControleServices
{
    /// <summary>
    /// A value type, so a copy taken from a Test's Entiteiten list is separate from the stored
    /// element, and setting its fields leaves the list unchanged.
    /// </summary>
    public struct EntiteitOfTabel
    {
        public string Name;
        public string Attributes;
        public string Location;
        public string Topology;
        public string UniqueName;

        /// <summary>
        /// Without an explicit unique name, UniqueName takes the name, e.g. name "X" gives
        /// UniqueName "X".
        /// </summary>
        public EntiteitOfTabel(string name, string attributes, string location, string topology)
        {
            Name = name;
            Attributes = attributes;
            Location = location;
            Topology = topology;
            UniqueName = name;
        }

        public EntiteitOfTabel(string name, string attributes, string location, string topology, string uniqueName)
        {
            Name = name;
            Attributes = attributes;
            Location = location;
            Topology = topology;
            UniqueName = uniqueName;
        }
    }

    public class Test
    {
        /// <summary>
        /// Stays -1 until a TestID is assigned.
        /// </summary>
        private int testid = -1;
        private TestTypes testtype;
        private string omschrijving;
        private bool automatisch;
        private List<EntiteitOfTabel> entiteiten;
        private Dictionary<string, string> parameters;
        private string methodenaam;
        private TestCategorie categorie;
        private string groep;

        public string Groep
        {
            get { return groep; }
            set { groep = value; }
        }

        public string MethodeNaam
        {
            get { return methodenaam; }
            set { methodenaam = value; }
        }

        public int TestID
        {
            get { return testid; }
            set { testid = value; }
        }

        public Dictionary<string, string> Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }

        public List<EntiteitOfTabel> Entiteiten
        {
            get { return entiteiten; }
            set { entiteiten = value; }
        }

        public bool Automatisch
        {
            get { return automatisch; }
            set { automatisch = value; }
        }

        public TestCategorie Categorie
        {
            get { return categorie; }
            set { categorie = value; }
        }
        public string Omschrijving
        {
            get { return omschrijving; }
            set { omschrijving = value; }
        }

        public TestTypes TestType
        {
            get { return testtype; }
            set { testtype = value; }
        }

        /// <summary>
        /// Yields the description followed by the TestTypes member name in brackets, e.g.
        /// description "Controle" and type member Foo give "Controle (Foo)".
        /// </summary>
        public override string ToString()
        {
            return omschrijving + " (" + testtype + ")";
        }

    }
}
