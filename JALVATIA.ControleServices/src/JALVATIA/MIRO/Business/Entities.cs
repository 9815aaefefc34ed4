/*
 * Declares the MIRO entity classes and the enums of lookup ids. Each class's public instance
 * fields are the columns that BusinessObject's Put and Load read and write by name. Each fk_ field
 * holds the id of another row. The typed properties call Reference to load the row that an fk_
 * field points at. Reference caches that row in a private field and reloads it only when the fk_
 * value no longer equals the cached Id. Lists wraps BusinessObject.List, filtering one table on
 * one lower-case fk_ column.
 */
using System;
using System.Collections.Generic;

namespace JALVATIA.MIRO.Business
{
    /// <summary>
    /// Base of the lookups: a row of a table whose ids are the values of an enum.
    /// </summary>
    public abstract class LookupTable : BusinessObject
    {
    }

    /// <summary>
    /// Ids are the values of JALVATIA.ControleServices.KwaliteitsTypes.
    /// </summary>
    public class KwaliteitsType : LookupTable
    {
    }

    /// <summary>
    /// Ids are the values of JALVATIA.ControleServices.KwaliteitsToetsen.
    /// </summary>
    public class KwaliteitsToets : LookupTable
    {
    }

    /// <summary>
    /// Description is a text column; the two fk_ fields point at a result and a validation status.
    /// </summary>
    public class Levering : BusinessObject
    {
        public string Description;
        public int fk_LeveringResultaat;
        public int fk_LeveringValidatieStatus;
    }

    /// <summary>
    /// Links data to a delivery; ListDataByLevering finds the data of one delivery through
    /// fk_levering.
    /// </summary>
    public class Data : BusinessObject
    {
        public int fk_Levering;
    }

    /// <summary>
    /// Shares its name with JALVATIA.ControleServices.Controle, so callers such as the example
    /// alias one of them or fully qualify it.
    /// </summary>
    public class Controle : BusinessObject
    {
        public int fk_Data;
        public int fk_ControleType;
        public int fk_ControleResultaat;
        public int fk_ControleValidatieStatus;
    }

    public class KwaliteitsKlasse : BusinessObject
    {
        public int fk_KwaliteitsType;
        public int fk_KwaliteitsToets;
        /// <summary>
        /// These caches are private, so Put and Load never treat them as columns, because both see
        /// only public instance fields.
        /// </summary>
        private KwaliteitsType kwaliteitsType;
        private KwaliteitsToets kwaliteitsToets;

        /// <summary>
        /// When no row has the fk_ id, Get leaves the new object blank, so the result is an entity
        /// with Id 0 rather than null.
        /// </summary>
        public KwaliteitsType KwaliteitsType
        {
            get { return Reference(ref kwaliteitsType, fk_KwaliteitsType); }
        }

        public KwaliteitsToets KwaliteitsToets
        {
            get { return Reference(ref kwaliteitsToets, fk_KwaliteitsToets); }
        }
    }

    /// <summary>
    /// Joins a control to a quality class, with the inspection level and the result of that pair.
    /// </summary>
    public class ControleKwaliteitsKlasse : BusinessObject
    {
        public int fk_Controle;
        public int fk_KwaliteitsKlasse;
        public int fk_ControleKeuringsniveau;
        public int fk_ControleResultaat;
        private Controle controle;
        private KwaliteitsKlasse kwaliteitsKlasse;

        public Controle Controle
        {
            get { return Reference(ref controle, fk_Controle); }
        }

        public KwaliteitsKlasse KwaliteitsKlasse
        {
            get { return Reference(ref kwaliteitsKlasse, fk_KwaliteitsKlasse); }
        }

        /// <summary>
        /// Report order: by quality type, then by quality test (the ids of both lookups).
        /// </summary>
        public static int Reportsort(ControleKwaliteitsKlasse x, ControleKwaliteitsKlasse y)
        {
            // This may load the KwaliteitsKlasse of x and y from the database on first use; later
            // calls reuse the cached class. Example: types 1 and 1 give 0, then tests 2 and 3 give
            // -1, so x comes first.
            int result = x.KwaliteitsKlasse.fk_KwaliteitsType.CompareTo(y.KwaliteitsKlasse.fk_KwaliteitsType);
            if (result == 0)
                result = x.KwaliteitsKlasse.fk_KwaliteitsToets.CompareTo(y.KwaliteitsKlasse.fk_KwaliteitsToets);
            return result;
        }
    }

    /// <summary>
    /// Body holds the statistics of one quality class of a control as XML fragments (LotGrootte,
    /// SteekproefGrootte, AanvaardingsGetal, ...).
    /// </summary>
    public class ControleStatistiek : BusinessObject
    {
        /// <summary>
        /// Put stores this under the lower-case column fk_controlekwaliteitsklasse, which the
        /// matching Lists method filters on.
        /// </summary>
        public int fk_ControleKwaliteitsKlasse;
        public int fk_Contact_Operator;
        public string Body;
    }

    public class ControleRapport : BusinessObject
    {
        public int fk_Controle;
        public int fk_Contact_Operator;
        public string Rapport;
    }

    public class LeveringRapport : BusinessObject
    {
        public int fk_Levering;
        public int fk_Contact_Operator;
        public string Rapport;
    }

    public class GTest : BusinessObject
    {
        /// <summary>
        /// A bool column, which Put stores as it is; the 0-to-NULL rule covers only fk_ fields.
        /// </summary>
        public bool IsAutomatisch;
    }

    /// <summary>
    /// Shares its name with JALVATIA.ControleServices.Test, which the example aliases as Test.
    /// </summary>
    public class Test : BusinessObject
    {
        public int fk_KwaliteitsKlasse;
        public int fk_GTest;
        public string Bestek;
        private KwaliteitsKlasse kwaliteitsKlasse;
        private GTest gTest;

        public KwaliteitsKlasse KwaliteitsKlasse
        {
            get { return Reference(ref kwaliteitsKlasse, fk_KwaliteitsKlasse); }
        }

        public GTest GTest
        {
            get { return Reference(ref gTest, fk_GTest); }
        }
    }

    /// <summary>
    /// One error found by a test; Body holds it as a Fout XML.
    /// </summary>
    public class Resultaat : BusinessObject
    {
        public int fk_Test;
        public int fk_ResultaatControleStatus;
        /// <summary>
        /// In the example, Body is filled after a first Put, because the Fout element it copies is
        /// found by this row's Id.
        /// </summary>
        public string Body;
        public string Commentaar;
        private Test test;

        public Test Test
        {
            get { return Reference(ref test, fk_Test); }
        }
    }

    /// <summary>
    /// Ids of the rows of the lookup table resultaatcontrolestatus.
    /// </summary>
    public enum ResultaatControleStatus
    {
        /// <summary>
        /// These values must equal the ids of the lookup rows; new results get Fout.
        /// </summary>
        Fout = 1,
        Gecorrigeerd = 2,
        Nagekeken = 3,
        Naverkenning = 4,
        Commentaar = 5,
        Opheffing = 6
    }

    /// <summary>
    /// Ids of the rows of the lookup table controletype.
    /// </summary>
    public enum ControleTypes
    {
        /// <summary>
        /// Geocode is the type that the example gives its control.
        /// </summary>
        Geocode = 1,
        Terrein = 2
    }

    /// <summary>
    /// All rows come back ordered by id, because Database.Select adds ORDER BY id.
    /// </summary>
    public static class Lists
    {
        public static List<ControleKwaliteitsKlasse> ListControleKwaliteitsKlasseByControle(int controleId)
        {
            return BusinessObject.List<ControleKwaliteitsKlasse>("fk_controle", controleId);
        }

        public static List<ControleStatistiek> ListControleStatistiekByControleKwaliteitsKlasse(int controleKwaliteitsKlasseId)
        {
            return BusinessObject.List<ControleStatistiek>("fk_controlekwaliteitsklasse", controleKwaliteitsKlasseId);
        }

        public static List<ControleRapport> ListControleRapportByControle(int controleId)
        {
            return BusinessObject.List<ControleRapport>("fk_controle", controleId);
        }

        public static List<LeveringRapport> ListLeveringRapportByLevering(int leveringId)
        {
            return BusinessObject.List<LeveringRapport>("fk_levering", leveringId);
        }

        public static List<Data> ListDataByLevering(int leveringId)
        {
            return BusinessObject.List<Data>("fk_levering", leveringId);
        }

        public static List<Controle> ListControleByData(int dataId)
        {
            return BusinessObject.List<Controle>("fk_data", dataId);
        }

        public static List<Test> ListTest()
        {
            // A null column drops the WHERE clause, so this returns every test row; the 0 is bound
            // as a parameter but never used.
            return BusinessObject.List<Test>(null, 0);
        }
    }
}
