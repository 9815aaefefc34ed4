/*
 * Defines the fixed value sets for states, results, types and categories in this namespace, as
 * enums whose members all have explicit integer values. Most members carry a StringValue attribute
 * with a Dutch text. DeelleveringsTypes and ItemType carry none, so for those only the member name
 * is available as text, through ToString. Several enums reuse the same words at different numbers,
 * so a cast between two enums keeps the number, not the meaning. Enums numbered from 1 have no
 * member for 0, which is the value a field of that type holds until it is assigned.
 */
namespace JALVATIA.ControleServices
{
    /// <summary>
    /// Numbered 1 to 3 with no member for 0. A default-initialised field therefore holds 0, which
    /// Enum.IsDefined reports as undefined and ToString prints as "0".
    /// </summary>
    public enum AfwerkingsStatus
    {
        [StringValue("Niet afgewerkt")]
        NietAfgewerkt = 1,
        [StringValue("Afgewerkt")]
        Afgewerkt = 2,
        [StringValue("Reeds goedgekeurd")]
        ReedsGoedgekeurd = 3,
    }

    /// <summary>
    /// Starts at 0 with NietVanToepassing, so an unassigned value reads as that member rather than
    /// as an undefined number.
    /// </summary>
    public enum Bemerking
    {
        [StringValue("Niet van toepassing")]
        NietVanToepassing = 0,
        [StringValue("Niet verbeterd")]
        NietVerbeterd = 1,
        [StringValue("Verbeterd")]
        Verbeterd = 2,
        [StringValue("Nieuwe fout")]
        NieuweFout = 3
    }

    /// <summary>
    /// Goedgekeurd is 1 here but 2 in ControleResultaat. Casting ControleResultaat.Goedgekeurd (2)
    /// to Beslissingen yields Afgekeurd (2), so results carry over only by member, not by number.
    /// </summary>
    public enum Beslissingen
    {
        [StringValue("Nog geen beslissing")]
        NogGeenBeslissing = 0,
        [StringValue("Goedgekeurd")]
        Goedgekeurd = 1,
        [StringValue("Afgekeurd")]
        Afgekeurd = 2
    }

    /// <summary>
    /// Has a single member, Bestek = 1. A value of 0 means nothing was assigned, not a contract
    /// type.
    /// </summary>
    public enum ContractType
    {
        [StringValue("Bestek")]
        Bestek = 1
    }

    /// <summary>
    /// NietVanToepassing is 4 here, while the same text is 0 in Bemerking, InvoeringsStatus and
    /// OplossingsStatus and 1 in ControleStatus, KeuringsNiveaus and PreValidatieStatus. The same
    /// text never implies the same number.
    /// </summary>
    public enum ControleResultaat
    {
        [StringValue("Nog geen resultaat")]
        NogGeenResultaat = 1,
        [StringValue("Goedgekeurd")]
        Goedgekeurd = 2,
        [StringValue("Afgekeurd")]
        Afgekeurd = 3,
        [StringValue("Niet van toepassing")]
        NietVanToepassing = 4,
        [StringValue("Eerder goedgekeurd")]
        EerderGoedgekeurd = 5,
    }

    /// <summary>
    /// Uses the same numbers 1 to 4 as PreValidatieStatus, with matching texts for 1, 2 and 4. Only
    /// the text of 3 differs, so a cast between the two enums lands on the corresponding member.
    /// </summary>
    public enum ControleStatus
    {
        [StringValue("Niet van toepassing")]
        NietVanToepassing = 1,
        [StringValue("Ingevoerd")]
        Ingevoerd = 2,
        [StringValue("Gestart / Niet klaar voor validatie")]
        GestartNietKlaarVoorValidatie = 3,
        [StringValue("Klaar voor validatie")]
        KlaarVoorValidatie = 4
    }

    /// <summary>
    /// Contiguous from 1 to 6. Each text except the last is the member name followed by
    /// "-controle".
    /// </summary>
    public enum ControleType
    {
        [StringValue("TOPO-controle")]
        TOPO = 1,
        [StringValue("GIS-controle")]
        GIS = 2,
        [StringValue("ADP-controle")]
        ADP = 3,
        [StringValue("FTC-controle")]
        FTC = 4,
        [StringValue("AT-controle")]
        AT = 5,
        [StringValue("Ontvangstnazicht GIS")]
        OntvangstnazichtGIS = 6
    }

    /// <summary>
    /// Geen is 0, so a default-initialised value reads as Geen.
    /// </summary>
    public enum DataType
    {
        [StringValue("Geen")]
        Geen = 0,
        [StringValue("Controle met weinig recuperatie")]
        WeinigRecuperatie = 1,
        [StringValue("Controle met veel recuperatie")]
        VeelRecuperatie = 2
    }

    /// <summary>
    /// No member carries a StringValue. ToString gives the bare name, such as "Deellevering90".
    /// That member is 2 here and in ProjectType, but 5 in TestCategorie, so an equal name does not
    /// guarantee an equal number.
    /// </summary>
    public enum DeelleveringsTypes
    {
        Adp = 0,
        Projectkartering = 1,
        Deellevering90 = 2,
        Deellevering91 = 3
    }

    /// <summary>
    /// None is 0 and is the default, and the remaining members run from 1 to 15 without gaps.
    /// </summary>
    public enum GisControles
    {
        [StringValue("")]
        None = 0,
        [StringValue("Administratieve koppeling")]
        AdministratieveKoppeling = 1,
        [StringValue("Kruispuntzones")]
        Kruispuntzones = 2,
        [StringValue("Langsliggende wegbaan")]
        LangsliggendeWegbaan = 3,
        [StringValue("Wta - bwta")]
        WtaBwta = 4,
        [StringValue("Overige manuele controles")]
        OverigeManueleControles = 5,
        [StringValue("ADK relatieve positie")]
        AdkRelatievePositie = 6,
        [StringValue("GRB ligging")]
        GrbLigging = 7,
        [StringValue("GRB steekproef")]
        GrbSteekproef = 8,
        [StringValue("Integratiecontrole")]
        IntegratieControle = 9,
        [StringValue("Manuele controles deellevering 90")]
        ManueleControles90 = 10,
        [StringValue("Digitaliseerzin wvb")]
        DigitaliseerzinWvb = 11,
        [StringValue("Automatische controles")]
        AutomatischeControles = 12,
        [StringValue("Vergelijk aantallen")]
        VergelijkAantallen = 13,
        [StringValue("NTF niet verbeterd")]
        NtfNietVerbeterd = 14,
        [StringValue("Ano - fac")]
        AnoFac = 15
    }

    /// <summary>
    /// NietVanToepassing is 0, Ingevoerd is 1 and NietIngevoerd is 2. A test such as value !=
    /// Ingevoerd also matches the default NietVanToepassing, not only NietIngevoerd.
    /// </summary>
    public enum InvoeringsStatus
    {
        [StringValue("Niet van toepassing")]
        NietVanToepassing = 0,
        [StringValue("Ingevoerd")]
        Ingevoerd = 1,
        [StringValue("Niet ingevoerd")]
        NietIngevoerd = 2
    }

    /// <summary>
    /// Carries no StringValue and is contiguous from 0 to 10. The default 0 is Shape, so an
    /// unassigned field cannot be told apart from a real Shape item by value alone.
    /// </summary>
    public enum ItemType
    {
        Shape = 0,
        DBF = 1,
        Raster = 2,
        DXF = 3,
        Controlezone = 4,
        FoutenXML = 5,
        Meetzone = 6,
        ControleMeting = 7,
        BackgroundLayer = 8,
        Telzone = 9,
        LabelLayer = 10
    }

    /// <summary>
    /// Declaration order differs from numeric order, because Versoepeld = 4 is listed second.
    /// Enum.GetValues returns members sorted by value: NietVanToepassing (1), Normaal (2),
    /// Verstrengd (3), Versoepeld (4). Relational comparisons also use the numbers, so Versoepeld
    /// &gt; Verstrengd holds.
    /// </summary>
    public enum KeuringsNiveaus
    {
        [StringValue("Niet van toepassing")]
        NietVanToepassing = 1,
        [StringValue("Versoepeld")]
        Versoepeld = 4,
        [StringValue("Normaal")]
        Normaal = 2,
        [StringValue("Verstrengd")]
        Verstrengd = 3
    }

    /// <summary>
    /// LotgrootteTest is 1 and BufferTest is 2. The matching TestCategorie members, LotGrootte and
    /// Buffers, are 17 and 18, so the two enums do not share numbers.
    /// </summary>
    public enum KwaliteitsKlasseTestType
    {
        [StringValue("Lotgrootte test")]
        LotgrootteTest = 1,
        [StringValue("Buffer test")]
        BufferTest = 2
    }

    /// <summary>
    /// Numbered 1 to 4 in declaration order. The two members with a goedkeurcriterium are 2 and 4,
    /// so selecting both takes two comparisons rather than one numeric range.
    /// </summary>
    public enum KwaliteitsKlasseType
    {
        [StringValue("Klasse met aql")]
        KlasseMetAql = 1,
        [StringValue("Klasse met goedkeurcriterium 100% controle")]
        KlasseMetGoedkeurcriterium100pct = 2,
        [StringValue("Klasse zonder criterium")]
        KlasseZonderCriterium = 3,
        [StringValue("Klasse met goedkeurcriterium steekproefcontrole")]
        KlasseMetGoedkeurcriteriumSteekproef = 4
    }

    /// <summary>
    /// Numbers skip 10 and 11. Casting 10 to this enum gives a value with no member and no
    /// StringValue, and Enum.IsDefined returns false for it.
    /// </summary>
    public enum KwaliteitsToetsen
    {
        [StringValue("")]
        None = 0,
        [StringValue("Ligging")]
        Ligging = 1,
        [StringValue("Typologie")]
        Typologie = 2,
        [StringValue("Volledigheid")]
        Volledigheid = 3,
        [StringValue("Conformiteit")]
        Conformiteit = 4,
        [StringValue("Juistheid")]
        Juistheid = 5,
        [StringValue("Relatieve positie")]
        RelatievePositie = 6,
        [StringValue("Codering")]
        Codering = 7,
        [StringValue("Grafische consistentie 100%")]
        GrafischeConsistentie100pct = 8,
        [StringValue("Grafische consistentie steekproef")]
        GrafischeConsistentieSteekproef = 9,
        [StringValue("Recuperatie topo")]
        RecuperatieTopo = 12,
        [StringValue("Integratiecontrole")]
        IntegratieControle = 13,
        [StringValue("Positionele nauwkeurigheid")]
        PositioneleNauwkeurigheid = 14,
        [StringValue("Volledigheid/Typologie")]
        VolledigheidTypologie = 15,
        [StringValue("Ligging gdf")]
        LiggingGdf = 16
    }

    /// <summary>
    /// Numbers skip 6, 7, 11 and 12. Ontvangstnazicht (14) is declared before NietToegelatenFout
    /// (13), so Enum.GetValues lists NietToegelatenFout first. Most texts equal the member name.
    /// </summary>
    public enum KwaliteitsTypes
    {
        [StringValue("GSL")]
        GSL = 1,
        [StringValue("SKR")]
        SKR = 2,
        [StringValue("WBI")]
        WBI = 3,
        [StringValue("RKR")]
        RKR = 4,
        [StringValue("ADK")]
        ADK = 5,
        [StringValue("FTC")]
        FTC = 8,
        [StringValue("GRB")]
        GRB = 9,
        [StringValue("VGP")]
        VGP = 10,
        [StringValue("Ontvangstnazicht")]
        Ontvangstnazicht = 14,
        [StringValue("Niet toegelaten fout")]
        NietToegelatenFout = 13,
        [StringValue("POS")]
        POS = 15,
        [StringValue("VT")]
        VT = 16,
        [StringValue("Afwerkingsfase")]
        Afwerkingsfase = 17,
        [StringValue("Filecompare")]
        Filecompare =18,
        [StringValue("Recupcompare")]
        Recupcompare = 19
    }

    /// <summary>
    /// Values 1 to 3 match ControleResultaat by number and text, but 4 does not. Casting
    /// ControleResultaat.NietVanToepassing (4) to this enum yields GoedgekeurdMetOpmerkingen.
    /// </summary>
    public enum LeveringResultaat
    {
        [StringValue("Nog geen resultaat")]
        NogGeenResultaat = 1,
        [StringValue("Goedgekeurd")]
        Goedgekeurd = 2,
        [StringValue("Afgekeurd")]
        Afgekeurd = 3,
        [StringValue("Goedgekeurd met opmerkingen")]
        GoedgekeurdMetOpmerkingen = 4
    }

    /// <summary>
    /// Has only two states, 1 and 2. A value of 0 means the status was never set.
    /// </summary>
    public enum LeveringStatus
    {
        [StringValue("Gepland")]
        Gepland = 1,
        [StringValue("Geleverd")]
        Geleverd = 2
    }

    /// <summary>
    /// Number 5 is unused, so values run from 1 to 4 and then 6 to 13. Declaration order does not
    /// follow the delivery numbers in the texts: delivery 1 has value 6, and delivery 40 has value
    /// 7.
    /// </summary>
    public enum LeveringsType
    {
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 4")]
        GRBKarteringsdeellevering4 = 1,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 5+")]
        GRBKarteringsdeellevering5Plus = 2,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 90")]
        GRBKarteringsdeellevering90 = 3,
        [StringValue("GRB-bijhouding terrein: centraal, lokaal, discontinu-karteringsdeellevering")]
        GRBBijhoudingterreinKarteringsdeelleveringCentraalLokaalDiscontinu = 4,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 1")]
        GRBKarteringsdeellevering1 = 6,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 40")]
        GRBKarteringsdeellevering40 = 7,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 91")]
        GRBKarteringsdeellevering91 = 8,
        [StringValue("GRB-bijhouding ADP: centraal, lokaal, discontinu-karteringsdeellevering")]
        GRBBijhoudingADPdeelleveringCentraalLokaalDiscontinu = 9,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 91 (incl 41+)")]
        GRBKarteringsdeellevering91Inc41Plus = 10,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 91 (incl 40+)")]
        GRBKarteringsdeellevering91Inc40Plus = 11,
        [StringValue("GRB-initiële aanmaak-karteringsdeellevering 41+")]
        GRBkarteringsdeellevering41Plus = 12,
        [StringValue("GRB-bijhouding terrein: centraal, lokaal, discontinu-extract")]
        GRBBijhoudingterreinExtractCentraalLokaalDiscontinu = 13
    }

    /// <summary>
    /// Each text is an XML file name rather than a label. Code that needs the file reads the
    /// StringValue, while the member name differs from it in case and suffix.
    /// </summary>
    public enum OntvangstnazichtConfiguratieType
    {
        [StringValue("Deellevering.xml")]
        Deellevering = 1,
        [StringValue("Attributen.xml")]
        Attributen = 2,
        [StringValue("graverduidEnt.xml")]
        graverduidEnt = 3,
        [StringValue("graverduidAttt.xml")]
        graverduidAtt = 4,
        [StringValue("recupselfase.xml")]
        recupselfase = 5
    }

    /// <summary>
    /// Numbered 1 to 4, and the same names and numbers reappear in OntvangstnazichtVersieType.
    /// </summary>
    public enum OntvangstnazichtType
    {
        [StringValue("Geen")]
        Geen = 1,
        [StringValue("GRB initiële aanmaak terrein")]
        InitieleAanmaakTerrein = 2,
        [StringValue("GRB bijhouding terrein centraal, lokaal, discontinu")]
        BijhoudingTerreinCentraalLokaalDiscontinu = 3,
        [StringValue("GRB bijhouding terrein extract: lokaal, centraal, discontinu")]
        BijhoudingExtract = 4
    }

    /// <summary>
    /// Values 1 to 4 mirror OntvangstnazichtType by name and number, so casting
    /// OntvangstnazichtType.BijhoudingExtract (4) gives the 2.x member. Values 5 to 7 add the 3.0
    /// variants, and casting them back to OntvangstnazichtType gives undefined values.
    /// </summary>
    public enum OntvangstnazichtVersieType
    {
        [StringValue("Geen")]
        Geen = 1,
        [StringValue("GRB initiële aanmaak terrein 2.x")]
        InitieleAanmaakTerrein = 2,
        [StringValue("GRB bijhouding terrein centraal, lokaal, discontinu 2.x")]
        BijhoudingTerreinCentraalLokaalDiscontinu = 3,
        [StringValue("GRB bijhouding terrein extract: lokaal, centraal, discontinu 2.x")]
        BijhoudingExtract = 4,
        [StringValue("GRB initiële aanmaak terrein 3.0")]
        InitieleAanmaakTerrein3 = 5,
        [StringValue("GRB bijhouding terrein centraal, lokaal, discontinu 3.0")]
        BijhoudingTerreinCentraalLokaalDiscontinu3 = 6,
        [StringValue("GRB bijhouding terrein extract: lokaal, centraal, discontinu 3.0")]
        BijhoudingExtract3 = 7
    }

    /// <summary>
    /// Every state except Gepland (1) has a text starting with "In uitvoering", so value &gt;
    /// Gepland covers all running, waiting, finished and stopped assignments.
    /// </summary>
    public enum OpdrachtStatus
    {
        [StringValue("Gepland")]
        Gepland = 1,
        [StringValue("In uitvoering - gestart")]
        InUitvoeringGestart = 2,
        [StringValue("In uitvoering - wachten")]
        InUitvoeringWachten = 3,
        [StringValue("In uitvoering - afgerond")]
        InUitvoeringAfgerond = 4,
        [StringValue("In uitvoering - verbroken/stopgezet")]
        InUitvoeringVerbrokenStopgezet = 5
    }

    public enum OpdrachtType
    {
        [StringValue("Initiële aanmaak")]
        InitieleAanmaak = 1,
        [StringValue("GRB-bijhouding terrein")]
        Bijhouding = 2
    }

    /// <summary>
    /// Uses the same 0, 1, 2 layout as InvoeringsStatus, with NietVanToepassing as the default.
    /// </summary>
    public enum OplossingsStatus
    {
        [StringValue("Niet van toepassing")]
        NietVanToepassing = 0,
        [StringValue("Opgelost")]
        Opgelost = 1,
        [StringValue("Niet opgelost")]
        NietOpgelost = 2
    }

    /// <summary>
    /// None is 0 and is the default, and the validation outcomes run from 1 to 7 without gaps.
    /// </summary>
    public enum PostValidatieStatus
    {
        [StringValue("")]
        None = 0,
        [StringValue("Niet gevalideerd")]
        NietGevalideerd = 1,
        [StringValue("Dubbele niet-weerhouden fout")]
        DubbeleNietWeerhoudenFout = 2,
        [StringValue("Weerhouden fout")]
        WeerhoudenFout = 3,
        [StringValue("Gevalideerd")]
        Gevalideerd = 4,
        [StringValue("Gevalideerd met wijziging")]
        GevalideerdMetWijziging = 5,
        [StringValue("Onterecht")]
        Onterecht = 6,
        [StringValue("Ingevoerd door TV")]
        IngevoerdDoorTV = 7
    }

    /// <summary>
    /// Mirrors ControleStatus number for number. Only member 3 has a different text.
    /// </summary>
    public enum PreValidatieStatus
    {
        [StringValue("Niet van toepassing")]
        NietVanToepassing = 1,
        [StringValue("Ingevoerd")]
        Ingevoerd = 2,
        [StringValue("Niet klaar voor validatie")]
        NietKlaarVoorValidatie = 3,
        [StringValue("Klaar voor validatie")]
        KlaarVoorValidatie = 4
    }

    /// <summary>
    /// Starts at 0 with Initieel, so an unassigned ProjectType reads as an initial delivery rather
    /// than as an undefined value.
    /// </summary>
    public enum ProjectType
    {
        [StringValue("Initiële levering")]
        Initieel = 0,
        [StringValue("Herlevering")]
        Herlevering = 1,
        [StringValue("Deellevering 90")]
        Deellevering90 = 2,
        [StringValue("Bijhouding terrein")]
        BijhoudingTerrein = 3,
        [StringValue("Bijhouding terrein herlevering")]
        BijhoudingTerreinHerlevering = 4,
        [StringValue("Bijhouding extract")]
        BijhoudingExtract= 5
    }

    /// <summary>
    /// Values 1 to 8 line up with TestTypes by name, as "Fout op X" against "Test op X".
    /// TestTypes.SpecialeTest (9) has no counterpart, and casting it here gives an undefined 9.
    /// </summary>
    public enum ResultaatType
    {
        [StringValue("Fout op deellevering")]
        FoutOpDeellevering = 1,
        [StringValue("Fout op entiteit")]
        FoutOpEntiteit = 2,
        [StringValue("Fout op tabel")]
        FoutOpTabel = 3,
        [StringValue("Fout op attribuut")]
        FoutOpAttribuut = 4,
        [StringValue("Fout op exemplaar")]
        FoutOpExemplaar = 5,
        [StringValue("Fout op record")]
        FoutOpRecord = 6,
        [StringValue("Fout op ruimtelijke relatie")]
        FoutOpRuimtelijkeRelatie = 7,
        [StringValue("Fout op logische relatie")]
        FoutOpLogischeRelatie = 8
    }

    /// <summary>
    /// Zero-based, unlike ControleResultaat. Resultaten.Goedgekeurd (1) has the same number as
    /// ControleResultaat.NogGeenResultaat (1), so casting between them changes the meaning.
    /// </summary>
    public enum Resultaten
    {
        [StringValue("Nog geen resultaat")]
        NogGeenResultaat = 0,
        [StringValue("Goedgekeurd")]
        Goedgekeurd = 1,
        [StringValue("Afgekeurd")]
        Afgekeurd =2
    }

    /// <summary>
    /// Contiguous from 1 to 7, with no member for 0.
    /// </summary>
    public enum SpecificatieType
    {
        [StringValue("Gegevens")]
        Gegevens = 1,
        [StringValue("Basisbestand")]
        Basisbestand = 2,
        [StringValue("Aanmaak")]
        Aanmaak = 3,
        [StringValue("Beheer")]
        Beheer = 4,
        [StringValue("Product")]
        Product = 5,
        [StringValue("Artikel")]
        Artikel = 6,
        [StringValue("Bijhouding")]
        Bijhouding = 7
    }

    /// <summary>
    /// None is 0. The member name FoutmeldingNietGeëvalueerd contains an ë, so Enum.Parse by name
    /// matches only with that exact character.
    /// </summary>
    public enum StatusControle
    {
        [StringValue("")]
        None = 0,
        [StringValue("Foutmelding niet geëvalueerd")]
        FoutmeldingNietGeëvalueerd = 1,
        [StringValue("Foutmelding onterecht")]
        FoutmeldingOnterecht = 2,
        [StringValue("Fout ingevoerd")]
        FoutIngevoerd = 3,
        [StringValue("Fout ingevoerd met naverkenning")]
        FoutIngevoerdMetNaverkenning = 4,
        [StringValue("Fout ingevoerd buiten steekproef")]
        FoutIngevoerdBuitenSteekproef = 5,
        [StringValue("Bemerking")]
        Bemerking = 6,
        [StringValue("Archief")]
        Archief = 7,
        [StringValue("Andere")]
        Andere = 8,
        [StringValue("Fout ingevoerd buiten sano")]
        FoutIngevoerdBuitenSano = 9,
    }

    /// <summary>
    /// Andere (9) is declared after SchermWtaBwta (10), so Enum.GetValues lists Andere first. The
    /// values cover 1 to 19 without gaps.
    /// </summary>
    public enum TestCategorie
    {
        [StringValue("Ontvangstnazicht")]
        Ontvangstnazicht = 1,
        [StringValue("Integratiecontrole")]
        Integratiecontrole = 2,
        [StringValue("Controle herlevering")]
        ControleHerlevering = 3,
        [StringValue("Automatische controle")]
        AutomatischeControle = 4,
        [StringValue("Deellevering 90")]
        Deellevering90 = 5,
        [StringValue("Schermcontroles - ADK")]
        SchermADK = 6,
        [StringValue("Schermcontroles - Kruispuntzones en KNW")]
        SchermKNW = 7,
        [StringValue("Schermcontroles - Manuele controles")]
        SchermManueel = 8,
        [StringValue("Schermcontroles - wta bwta")]
        SchermWtaBwta = 10,
        [StringValue("Andere testen")]
        Andere = 9,
        [StringValue("Topo")]
        Topo = 11,
        [StringValue("Overal")]
        Overal = 12,
        [StringValue("Schermcontroles - Langsliggende wegbaan")]
        SchermLangsliggendeWbn = 13,
        [StringValue("Steekproefcontroles - GRB Steekproef")]
        SteekGrbSteekproef = 14,
        [StringValue("Steekproefcontroles - GRB Ligging Gdf")]
        SteekGrbLiggingGdf = 15,
        [StringValue("Steekproefcontroles - ADK Relatieve Positie")]
        SteekAdkRelPos = 16,
        [StringValue("LotGrootte")]
        LotGrootte = 17,
        [StringValue("Buffers")]
        Buffers = 18,
        [StringValue("Schermcontroles - ano fac")]
        SchermAnoFac = 19
    }

    /// <summary>
    /// Shares numbers 1 to 8 with ResultaatType and adds SpecialeTest as 9, which has no matching
    /// result type.
    /// </summary>
    public enum TestTypes
    {
        [StringValue("Test op deellevering")]
        TestOpDeellevering = 1,
        [StringValue("Test op entiteit")]
        TestOpEntiteit = 2,
        [StringValue("Test op tabel")]
        TestOpTabel = 3,
        [StringValue("Test op attribuut")]
        TestOpAttribuut = 4,
        [StringValue("Test op exemplaar")]
        TestOpExemplaar = 5,
        [StringValue("Test op record")]
        TestOpRecord = 6,
        [StringValue("Test op ruimtelijke relatie")]
        TestOpRuimtelijkeRelatie = 7,
        [StringValue("Test op logische relatie")]
        TestOpLogischeRelatie = 8,
        [StringValue("Speciale test")]
        SpecialeTest = 9
    }
}
