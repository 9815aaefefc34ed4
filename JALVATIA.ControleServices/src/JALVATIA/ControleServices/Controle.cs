using System;
using System.Collections.Generic;

using System.Collections.ObjectModel;




namespace JALVATIA.ControleServices
{
   /// <summary>
   /// Alle gegevens betreffende een controle.
   /// </summary>
   public class Controle
   {
      private int lotgrootte;
      private int aantalgecontroleerdeitems;
      private int aanvaardingsgetal;
      private int herberekendaanvaardingsgetal;
      private KeuringsNiveaus keuringsniveau;
      private AfwerkingsStatus afwerkingsstatus;
      private ControleResultaat resultaat;
      private Beslissingen beslissing;
      private KwaliteitsTypes kwaliteitstype;
      private KwaliteitsToetsen kwaliteitstoets;

      private double aql;
      public double GoedkeurCriterium { get; set; }

      public string SortOrder { get; set; }

      private Collection<Fout> fouten;

      /// <summary>
      /// KwaliteitsType and KwaliteitsToets are not set here and start at their enum's zero value.
      /// </summary>
      public Controle()
      {
         lotgrootte = 0;
         aantalgecontroleerdeitems = 0;
         aanvaardingsgetal = 0;
         herberekendaanvaardingsgetal = 0 ;
         keuringsniveau =KeuringsNiveaus.Normaal;
         fouten = new Collection<Fout>();
         afwerkingsstatus = AfwerkingsStatus.NietAfgewerkt;
         resultaat = ControleResultaat.NogGeenResultaat;
         beslissing = Beslissingen.NogGeenBeslissing;
         aql = 0;
         GoedkeurCriterium = 0;
         SortOrder = "0";

      }

      /// <summary>
      /// Het aql van deze controle.
      /// </summary>
      public double AQL
      {
         get
         {
            return aql;
         }
         set
         {
            aql = value;
         }
      }
    
      /// <summary>
      /// De KwaliteitsToets (B3, ...)
      /// </summary>
      public KwaliteitsToetsen KwaliteitsToets
      {
         get
         {
            return kwaliteitstoets;
         }
         set
         {
            kwaliteitstoets = value;
         }
      }
      /// <summary>
      /// Het KwaliteitsType (Wellingsproef, ....)
      /// </summary>
      public KwaliteitsTypes KwaliteitsType
      {
         get
         {
            return kwaliteitstype;
         }
         set
         {
            kwaliteitstype = value;
         }
      }

      /// <summary>
      /// De beslissing op basis van de foutmeldingen na controle van de testen in deze controle.
      /// </summary>
      public Beslissingen Beslissing
      {
         get
         {
            return beslissing;
         }
         set
         {
            beslissing = value;
         }
      }

      /// <summary>
      /// Het uiteindelijke resultaat van de controle.
      /// </summary>
      public ControleResultaat Resultaat
      {
         get
         {
            return resultaat;
         }
         set
         {
            resultaat = value;
         }
      }

      /// <summary>
      /// De afwerkingsstatus van de controle.
      /// </summary>
      public AfwerkingsStatus AfwerkingsStatus
      {
         get
         {
            return afwerkingsstatus;
         }
         set
         {
            afwerkingsstatus = value;
         }
      }

   /// <summary>
   /// De fouten (foutmeldingen) teruggekomen bij het uitvoeren van de controle, van het type Fout en opgenomen in een generieke lijst.
   /// </summary>
      public Collection<Fout> Fouten
      {
         get
         {
            return fouten;
         }
         // Replaces the whole collection; a null value makes AantalFouten and both filtering
         // methods throw.
         set
         {
            fouten = value;
         }
      }

     

      /// <summary>
      /// Het keuringsniveau waarop de controle is uitgevoerd.
      /// </summary>
      public KeuringsNiveaus KeuringsNiveau
      {
         get
         {
            return keuringsniveau;
         }
         set
         {
            keuringsniveau = value;
         }
      }

   /// <summary>
   /// Het aantal fouten horende bij deze controle.
   /// </summary>
      public int AantalFouten
      {
         // Counts every error, including those marked FoutmeldingOnterecht; use
         // GetNietOnterechteFoutenCount to leave those out.
         get
         {
            return fouten.Count;
         }
      }


  
      
      /// <summary>
      /// Het herberekend aanvaardingsgetal van deze controle.
      /// </summary>
      public int HerberekendAanvaardingsgetal
      {
         get
         {
            return herberekendaanvaardingsgetal;
         }
         set
         {
            herberekendaanvaardingsgetal = value;
         }
      }

      /// <summary>
      /// Het aanvaardingsgetal van deze controle.
      /// </summary>
      public int Aanvaardingsgetal
      {
         get
         {
            return aanvaardingsgetal;
         }
         set
         {
            aanvaardingsgetal = value;
         }
      }

   /// <summary>
   /// Het aantal gecontroleerde items.
   /// </summary>
      public int AantalGecontroleerdeItems
      {
         get
         {
            return aantalgecontroleerdeitems;
         }
         set
         {
            aantalgecontroleerdeitems = value;
         }
      }


      /// <summary>
      /// De lotgrootte waarop deze controle werd uitgevoerd.
      /// </summary>
      public int LotGrootte
      {
         get
         {
            return lotgrootte;
         }
         set
         {
            lotgrootte = value;
         }
      }

      public override string ToString()
      {
         // None means no quality test applies, so only the quality type is shown.
         if (kwaliteitstoets == KwaliteitsToetsen.None)
         {
            return kwaliteitstype.GetStringValue();
         }
         else
         {
            return kwaliteitstype.GetStringValue() + " " + kwaliteitstoets.GetStringValue();
         }

      }

      private static int CompareFoutByTestId(Fout f1, Fout f2)
      {
         return f1.TestID - f2.TestID;
      }

      private static int CompareFoutByOmschrijving(Fout f1, Fout f2)
      {
         return f1.OmschrijvingTest.CompareTo(f2.OmschrijvingTest);
      }

     /// <summary>
     /// The caller gets a new list, so adding to or removing from it leaves Fouten unchanged.
     /// </summary>
     public List<Fout> GetNietOnterechteFouten()
     {
        List<Fout> nietOnterechteFouten = new List<Fout>();
        foreach (Fout f in this.Fouten)
        {
           if (f.StatusControle != StatusControle.FoutmeldingOnterecht)
           {
              nietOnterechteFouten.Add(f);
           }
        }
        // Sorted by test description; a null OmschrijvingTest makes the sort throw, and errors
        // with equal descriptions may come back in any order.
        nietOnterechteFouten.Sort(CompareFoutByOmschrijving);
        return nietOnterechteFouten;
     }

     /// <summary>
     /// Uses the same filter as GetNietOnterechteFouten, so both must change together to keep the
     /// count equal to that list's length.
     /// </summary>
     public int GetNietOnterechteFoutenCount()
     {
        int count = 0;       
        foreach (Fout f in this.Fouten)
        {
           if (f.StatusControle != StatusControle.FoutmeldingOnterecht)
           {
              count++;
           }
        }
        
        return count;
     }

      /// <summary>
      /// The copy starts from the constructor, so it gets its own empty error collection, while
      /// GoedkeurCriterium and SortOrder keep the defaults 0 and "0" rather than this instance's
      /// values.
      /// </summary>
      public Controle CloneWithoutFouten() // Alle eigenschappen, zonder De fouten.
      {
         Controle c = new Controle ();


         c.kwaliteitstype = kwaliteitstype;
         c.kwaliteitstoets = kwaliteitstoets;
         c.lotgrootte = lotgrootte;
         c.aantalgecontroleerdeitems = aantalgecontroleerdeitems;
         c.aanvaardingsgetal = aanvaardingsgetal;
         c.herberekendaanvaardingsgetal = herberekendaanvaardingsgetal;
         c.keuringsniveau = keuringsniveau;
         c.afwerkingsstatus = afwerkingsstatus;
         c.resultaat = resultaat;
         c.beslissing = beslissing;
         c.aql = aql;


         return c;
      }

      /// <summary>
      /// SortOrder is compared as text with the current culture, so "10" sorts before "9"; a null
      /// SortOrder on c1 throws.
      /// </summary>
      public static int Defaultsort(Controle c1, Controle c2)
      {
         return c1.SortOrder.CompareTo(c2.SortOrder);
      }




   }
}
