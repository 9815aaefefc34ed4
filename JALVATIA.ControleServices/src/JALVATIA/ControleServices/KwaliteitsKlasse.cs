/*
 * Holds one quality class: its type and toets values, the tests read for it, and the
 * TelEnkelInTelzone flag; Testen creates and fills these objects from XML.
 */
using System.Collections.Generic;
using JALVATIA.ControleServices;

namespace JALVATIA.ControleServices
{
    public class KwaliteitsKlasse
    {
        private KwaliteitsTypes kwaliteitstype;
        private KwaliteitsToetsen kwaliteitstoets;
        private List<Test> testen;

        public List<Test> Testen
        {
            get { return testen; }
            set { testen = value; }
        }

        public KwaliteitsToetsen KwaliteitsToets
        {
            get { return kwaliteitstoets; }
            set { kwaliteitstoets = value; }
        }

        public KwaliteitsTypes KwaliteitsType
        {
            get { return kwaliteitstype; }
            set { kwaliteitstype = value; }
        }

        public override string ToString()
        {
            // The label is the StringEnum value of the type, one space, then the StringEnum value
            // of the toets.
            return StringEnum.GetStringValue(kwaliteitstype) + " " + StringEnum.GetStringValue(kwaliteitstoets);
        }

        /// <summary>
        /// Parameter telzone geeft aan of enkel punten in de telzone journaliseren (indien true)
        /// </summary>
        public bool TelEnkelInTelzone
        {
            get;
            set;
        }
    }
}
