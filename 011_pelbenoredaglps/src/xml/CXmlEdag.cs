/*
 * Models the A-melding as an object tree that XmlSerializer writes out. CXmlEdag holds one
 * Leveranse, whose Oppgave lists the organisations (virksomhet). Each organisation lists its
 * income receivers, and each receiver holds employments, income, deductions and withholdings. The
 * lookup methods on Oppgave, Virksomhet and InntektsMottaker walk that tree by organisation
 * number, employee number or employment id, and return null instead of throwing when a list is
 * missing. The static Get... methods turn payroll numbers into the schema's code strings through
 * InternasjonalIdentifikator.Code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace pelbenor.edag.xml
{
    // The A-melding (urn:ske:fastsetting:innsamling:a-meldingen:v2_2) as XmlSerializer writes it, with the
    // elements this program fills. Members marked [XmlIgnore] are working state, not part of the message.
    // A date is written only once it is set: its ...Specified flag follows the date.

    [XmlRoot("melding", Namespace = NS)]
    public class CXmlEdag
    {
        /// <summary>
        /// XMLValidator replaces this exact string in the shipped a-meldingen.xsd with the
        /// namespace of the message being checked, so it must match the namespace written in that
        /// schema.
        /// </summary>
        public const string NS = "urn:ske:fastsetting:innsamling:a-meldingen:v2_2";
        /// <summary>
        /// Created together with the root, so callers can fill m_lev at once; it is written as the
        /// single Leveranse element.
        /// </summary>
        [XmlElement("Leveranse")] public Leveranse m_lev = new Leveranse();
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Leveranse
    {
        /// <summary>
        /// No DataType is given, so this is written as a full date and time. It is a value type
        /// with no Specified flag, so it is always written, as the minimum DateTime if never set.
        /// </summary>
        public DateTime leveringstidspunkt;
        public string kalendermaaned;
        public string kildesystem;
        /// <summary>
        /// A null string member such as this is left out of the XML, while an empty string still
        /// writes an empty element.
        /// </summary>
        public string erstatterMeldingsId;
        public string meldingsId;
        /// <summary>
        /// Both children are created with the Leveranse, so fill code can set norskIdentifikator
        /// and add organisations without null checks.
        /// </summary>
        public Opplysningspliktig opplysningspliktig = new Opplysningspliktig();
        public Oppgave oppgave = new Oppgave();
        public string spraakForTilbakemelding;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Opplysningspliktig { public string norskIdentifikator; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Oppgave
    {
        /// <summary>
        /// Stays null until the caller creates it, and a null reference member is not written, so
        /// the payment sums appear only once this node exists.
        /// </summary>
        public Betalingsinformasjon betalingsinformasjon;
        /// <summary>
        /// With [XmlElement], each entry is written as its own virksomhet element directly under
        /// oppgave, with no wrapping list element; an empty list writes nothing.
        /// </summary>
        [XmlElement("virksomhet")] public List<Virksomhet> virksomhet = new List<Virksomhet>();
        [XmlElement("pensjonsinnretning")] public List<Pensjonsinnretning> pensjonsinnretning = new List<Pensjonsinnretning>();
        /// <summary>
        /// A decimal with no Specified flag, so it is always written, as 0 when nothing is set.
        /// </summary>
        public decimal annenBagatellmessigStoette;
        [XmlIgnore] public string m_errorstring;

        /// <summary>
        /// Exact, case-sensitive match on the organisation number; null when none matches or the
        /// list is null. Example: with organisations "123" and "999", asking for "999" returns the
        /// second one.
        /// </summary>
        public Virksomhet GetVirksomhet(string orgno) => virksomhet?.FirstOrDefault(v => v.norskIdentifikator == orgno);

        /// <summary>
        /// Counts the organisations on which GetInntektsMottaker finds the employee number. An
        /// employee on two of three organisations gives 2, and a null list gives 0.
        /// </summary>
        public int GetNumbeOfOrganisationsForEmployee(string ansattnummer)
            => virksomhet?.Count(v => v.GetInntektsMottaker(ansattnummer) != null) ?? 0;

        /// <summary>The employee's node on the first organisation that has the employee.</summary>
        public InntektsMottaker GetFirstArbeidsforhold(string ansattnummer)
            => virksomhet?.Select(v => v.GetInntektsMottaker(ansattnummer)).FirstOrDefault(m => m != null);

        /// <summary>The employee's standard employment (bIsDefaultpos) on any organisation.</summary>
        public Arbeidsforhold GetStandardArbeidsforhold(string ansattnummer)
            => virksomhet?.Select(v => v.GetInntektsMottaker(ansattnummer)).Where(m => m?.arbeidsforhold != null)
                .SelectMany(m => m.arbeidsforhold).FirstOrDefault(a => a.bIsDefaultpos);
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Betalingsinformasjon
    {
        public int sumForskuddstrekk;
        public int sumArbeidsgiveravgift;
        public int sumFinansskattLoenn;
        public int sumUtleggstrekk;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Pensjonsinnretning { public string identifikator; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Virksomhet
    {
        public string norskIdentifikator;
        /// <summary>
        /// Not created by the constructor, so it stays null until filled; GetInntektsMottaker and
        /// the Oppgave lookups allow for that.
        /// </summary>
        [XmlElement("inntektsmottaker")] public List<InntektsMottaker> inntektsmottaker;
        public ArbeidsGiverAvgift arbeidsgiveravgift;

        /// <summary>
        /// Matches on identifiserendeInformasjon.ansattnummer only. A receiver without that node
        /// compares as null, so it matches only when ansattnr itself is null.
        /// </summary>
        public InntektsMottaker GetInntektsMottaker(string ansattnr)
            => inntektsmottaker?.FirstOrDefault(m => m.identifiserendeInformasjon?.ansattnummer == ansattnr);
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class InntektsMottaker
    {
        public string norskIdentifikator;
        public InternasjonalIdentifikator internasjonalIdentifikator;
        public IdentifiserendeInformasjon identifiserendeInformasjon;
        [XmlElement("arbeidsforhold")] public List<Arbeidsforhold> arbeidsforhold;
        [XmlElement("inntekt")] public List<Inntekt> inntekt;
        [XmlElement("fradrag")] public List<Fradrag> fradrag;
        [XmlElement("forskuddstrekk")] public List<Forskuddstrekk> forskuddstrekk;
        [XmlElement("utleggstrekk")] public List<Utleggstrekk> utleggstrekk;
        public SjoefolkrelatertInformasjon sjoefolksrelatertInformasjon;
        [XmlElement("oppholdPaaSvalbardJanMayenOgBilandene")] public List<OppholdPaaSvalbardJanMayenOgBilandene> oppholdPaaSvalbardJanMayenOgBilandene;
        [XmlIgnore] public bool bIsSailor;
        [XmlIgnore] public string m_errorstring;

        /// <summary>
        /// Returns the first employment whose arbeidsforholdId matches exactly; null when none
        /// matches or the list is null.
        /// </summary>
        public Arbeidsforhold GetArbeidsforhold(string id) => arbeidsforhold?.FirstOrDefault(a => a.arbeidsforholdId == id);
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class InternasjonalIdentifikator
    {
        public string identifikator;
        public string identifikatortype;
        public string land;

        /// <summary>
        /// Example: 3 gives "skattemessigIdentifikasjonsnummer". Any number that maps to null
        /// leaves identifikatortype out of the XML.
        /// </summary>
        public static string GetInternationalIDType(int type) => Code(type, "passnummer", "europeiskIdentifikasjonsnummer",
            "skattemessigIdentifikasjonsnummer", "personidentifikasjonsnummer", "annet");

        /// <summary>The code for a stored number counted from 1; null for 0 or a number past the list.</summary>
        internal static string Code(int n, params string[] codes) => n >= 1 && n <= codes.Length ? codes[n - 1] : null;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class IdentifiserendeInformasjon
    {
        public string navn;
        /// <summary>
        /// Assigning DateTime.MinValue, or default, clears foedselsdatoSpecified again, so a date
        /// can be withdrawn after being set. DataType "date" writes only the date part and drops
        /// the time.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime foedselsdato { get { return d_foedselsdato; } set { d_foedselsdato = value; foedselsdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_foedselsdato; [XmlIgnore] public bool foedselsdatoSpecified;
        public string ansattnummer;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Arbeidsforhold
    {
        public string arbeidsforholdId;
        public string typeArbeidsforhold;
        /// <summary>
        /// Each date in this class pairs a private field with a public flag. The flag has to be
        /// public for XmlSerializer to read it, but any flag set by hand is overwritten by the next
        /// assignment to the date.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime startdato { get { return d_startdato; } set { d_startdato = value; startdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_startdato; [XmlIgnore] public bool startdatoSpecified;
        [XmlElement(DataType = "date")] public DateTime sluttdato { get { return d_sluttdato; } set { d_sluttdato = value; sluttdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_sluttdato; [XmlIgnore] public bool sluttdatoSpecified;
        public string aarsakTilSluttdato;
        public string formForAnsettelse;
        /// <summary>
        /// Value-type members without a Specified flag, such as this one and stillingsprosent, are
        /// always written, as 0 when unset.
        /// </summary>
        public decimal antallTimerPerUkeSomEnFullStillingTilsvarer;
        public string avloenningstype;
        public string yrke;
        public string arbeidstidsordning;
        public decimal stillingsprosent;
        [XmlElement(DataType = "date")] public DateTime sisteLoennsendringsdato { get { return d_sisteLoennsendringsdato; } set { d_sisteLoennsendringsdato = value; sisteLoennsendringsdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_sisteLoennsendringsdato; [XmlIgnore] public bool sisteLoennsendringsdatoSpecified;
        [XmlElement(DataType = "date")] public DateTime loennsansiennitet { get { return d_loennsansiennitet; } set { d_loennsansiennitet = value; loennsansiennitetSpecified = value > DateTime.MinValue; } }
        DateTime d_loennsansiennitet; [XmlIgnore] public bool loennsansiennitetSpecified;
        public string loennstrinn;
        [XmlElement(DataType = "date")] public DateTime sisteDatoForStillingsprosentendring { get { return d_sisteDatoForStillingsprosentendring; } set { d_sisteDatoForStillingsprosentendring = value; sisteDatoForStillingsprosentendringSpecified = value > DateTime.MinValue; } }
        DateTime d_sisteDatoForStillingsprosentendring; [XmlIgnore] public bool sisteDatoForStillingsprosentendringSpecified;
        /// <summary>
        /// Null leaves the vessel element out of the XML.
        /// </summary>
        public Fartoy fartoey;
        [XmlElement("permisjon")] public List<Permisjon> permisjon;
        /// <summary>
        /// Set by the fill code and read by GetStandardArbeidsforhold; it never reaches the XML.
        /// </summary>
        [XmlIgnore] public bool bIsDefaultpos;
        [XmlIgnore] public string m_errorstring;

        // The payroll tables store these codes as numbers counted from 1.
        public static string GetArbeidsforhold(int type) => InternasjonalIdentifikator.Code(type, "ordinaertArbeidsforhold",
            "maritimtArbeidsforhold", "frilanserOppdragstakerHonorarPersonerMm", "pensjonOgAndreTyperYtelserUtenAnsettelsesforhold");
        /// <summary>
        /// Example: 2 gives "boreplattform"; 0 or 4 give null.
        /// </summary>
        public static string GetShipType(int type) => InternasjonalIdentifikator.Code(type, "annet", "boreplattform", "turist");
        /// <summary>
        /// 1 gives "nis", 2 gives "nor" and 3 gives "utenlandskeSkipsregister".
        /// </summary>
        public static string GetShipReg(int reg) => InternasjonalIdentifikator.Code(reg, "nis", "nor", "utenlandskeSkipsregister");
        /// <summary>
        /// 1 gives "innenriks" and 2 gives "utenriks"; any other number gives null, which leaves
        /// fartsomraade out of the XML.
        /// </summary>
        public static string GetShipArea(int area) => InternasjonalIdentifikator.Code(area, "innenriks", "utenriks");
        /// <summary>"turnus" was split into 355 and 336 hour rotas from 2016; earlier years keep the old code.</summary>
        public static string GetArbeidstidsOrdning(int ordning, int year) => year < 2016 && ordning == 4 ? "doegnkontinuerligSkiftOgTurnus"
            : InternasjonalIdentifikator.Code(ordning, "ikkeSkift", "offshore336", "helkontinuerligSkiftOgAndreOrdninger336",
                "doegnkontinuerligSkiftOgTurnus355", "skift365");
        /// <summary>
        /// Example: 6 gives "fastloennOgTimeloenn"; 7 and above give null.
        /// </summary>
        public static string GetAvlonningsType(int type) => InternasjonalIdentifikator.Code(type, "fast", "time", "akkord",
            "provisjon", "honorar", "fastloennOgTimeloenn");
        /// <summary>
        /// Seven reasons, numbered 1 to 7, where 7 gives "annet".
        /// </summary>
        public static string GetAarsakSluttdato(int aarsak) => InternasjonalIdentifikator.Code(aarsak, "arbeidsgiverHarSagtOppArbeidstaker",
            "arbeidstakerHarSagtOppSelv", "kontraktenErUtloept", "endringIOrganisasjonsstrukturEllerByttetJobbInternt",
            "byttetLoenssystemEllerRegnskapsfoerer", "arbeidsforholdetSkulleAldriVaertRapportert", "annet");
        /// <summary>
        /// 1 gives "fast" and 2 gives "midlertidig".
        /// </summary>
        public static string GetFormForAnsettelse(int form) => InternasjonalIdentifikator.Code(form, "fast", "midlertidig");
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Fartoy
    {
        public string skipsregister;
        public string skipstype;
        public string fartsomraade;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Permisjon
    {
        /// <summary>
        /// Leave dates follow the same flag rule, so a leave whose sluttdato is never assigned
        /// writes only startdato.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime startdato { get { return d_startdato; } set { d_startdato = value; startdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_startdato; [XmlIgnore] public bool startdatoSpecified;
        [XmlElement(DataType = "date")] public DateTime sluttdato { get { return d_sluttdato; } set { d_sluttdato = value; sluttdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_sluttdato; [XmlIgnore] public bool sluttdatoSpecified;
        public double permisjonsprosent;
        public string permisjonId;
        public string beskrivelse;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Inntekt
    {
        /// <summary>
        /// When neither earning-period date is assigned, neither element is written.
        /// </summary>
        [XmlElement(DataType = "date")] public DateTime startdatoOpptjeningsperiode { get { return d_start; } set { d_start = value; startdatoOpptjeningsperiodeSpecified = value > DateTime.MinValue; } }
        DateTime d_start; [XmlIgnore] public bool startdatoOpptjeningsperiodeSpecified;
        [XmlElement(DataType = "date")] public DateTime sluttdatoOpptjeningsperiode { get { return d_slutt; } set { d_slutt = value; sluttdatoOpptjeningsperiodeSpecified = value > DateTime.MinValue; } }
        DateTime d_slutt; [XmlIgnore] public bool sluttdatoOpptjeningsperiodeSpecified;
        public string fordel;
        /// <summary>
        /// Bools without Specified flags are always written, as false when unset.
        /// </summary>
        public bool utloeserArbeidsgiveravgift;
        public bool inngaarIGrunnlagForTrekk;
        public decimal beloep;
        public string skatteOgAvgiftsregel;
        /// <summary>
        /// Each of these three income nodes that stays null is left out of the XML.
        /// </summary>
        public Loennsinntekt loennsinntekt;
        public Naeringsinntekt naeringsinntekt;
        public PensjonEllerTrygd pensjonEllerTrygd;

        /// <summary>The stored rule number: 2 net wage, 3 Svalbard, 4 Jan Mayen; 0 (not given) and others have no rule.</summary>
        public static string GetSkatteOgAvgiftsregel(int regel) => InternasjonalIdentifikator.Code(regel, null, "nettoloenn", "svalbard", "janMayenOgBilandene");
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Loennsinntekt
    {
        public string beskrivelse;
        public decimal antall;
        /// <summary>
        /// Not tied to antall: it stays false, and antall is not written, until the fill code sets
        /// it to true.
        /// </summary>
        [XmlIgnore] public bool antallSpecified;
        public Spesifikasjon spesifikasjon;
        public Tilleggsinformasjon tilleggsinformasjon;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Naeringsinntekt { public string beskrivelse; public Tilleggsinformasjon tilleggsinformasjon; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class PensjonEllerTrygd { public string beskrivelse; public Tilleggsinformasjon tilleggsinformasjon; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class YtelseFraOffentlige { public Tilleggsinformasjon tilleggsinformasjon; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Spesifikasjon
    {
        public string skattemessigBosattILand;
        public string opptjeningsland;
        public bool erOpptjentPaaKontinentalsokkel;
        public bool erOpptjentPaaHjelpefartoey;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Tilleggsinformasjon
    {
        public BonusFraForsvaret bonusFraForsvaret;
        public Etterbetalingsperiode etterbetalingsperiode;
        public string inntjeningsforhold;
        public BilOgBaat bilOgBaat;
        public DagmammaIEgenBolig dagmammaIEgenBolig;
        public InntektPaaNorskKontinentalsokkel inntektPaaNorskKontinentalsokkel;
        public Livrente livrente;
        public LottOgPart lottOgPart;
        public Nettoloenn nettoloenn;
        public Pensjon pensjon;
        public ReiseKostOgLosji reiseKostOgLosji;
        public UtenlandskArtist utenlandskArtist;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class BilOgBaat
    {
        public decimal antallKilometer;
        public int antallReiser;
        public bool erBilpool;
        public bool erAnnenBil;
        /// <summary>
        /// Like antallSpecified, this must be set to true by hand or erAnnenBil is left out;
        /// erBilpool above has no flag and is always written.
        /// </summary>
        [XmlIgnore] public bool erAnnenBilSpecified;
        public decimal heravAntallKilometerMellomHjemOgArbeid;
        public decimal listeprisForBil;
        public string personklassifiseringAvBilbruker;
        public string bilregistreringsnummer;
        public bool erBilUtenforStandardregelen;
        /// <summary>
        /// The same rule applies to erBilUtenforStandardregelen.
        /// </summary>
        [XmlIgnore] public bool erBilUtenforStandardregelenSpecified;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class DagmammaIEgenBolig { public int antallBarn; public int antallMaaneder; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Etterbetalingsperiode
    {
        [XmlElement(DataType = "date")] public DateTime startdato { get { return d_startdato; } set { d_startdato = value; startdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_startdato; [XmlIgnore] public bool startdatoSpecified;
        [XmlElement(DataType = "date")] public DateTime sluttdato { get { return d_sluttdato; } set { d_sluttdato = value; sluttdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_sluttdato; [XmlIgnore] public bool sluttdatoSpecified;
    }

    /// <summary>
    /// The shared period type used by InntektPaaNorskKontinentalsokkel and Pensjon; it writes each
    /// date only once it is set.
    /// </summary>
    [XmlType(Namespace = CXmlEdag.NS)]
    public class Tidsrom
    {
        [XmlElement(DataType = "date")] public DateTime startdato { get { return d_startdato; } set { d_startdato = value; startdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_startdato; [XmlIgnore] public bool startdatoSpecified;
        [XmlElement(DataType = "date")] public DateTime sluttdato { get { return d_sluttdato; } set { d_sluttdato = value; sluttdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_sluttdato; [XmlIgnore] public bool sluttdatoSpecified;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class InntektPaaNorskKontinentalsokkel { public bool gjelderLoennFoerste60Dager; public Tidsrom tidsrom; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Livrente { public decimal totalUtbetaltBeloep; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class LottOgPart { public int antallDager; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Nettoloenn
    {
        public int oppgrossingstabellnummer;
        public decimal betaltSkattebeloepIUtlandet;
        /// <summary>
        /// Reuses BilOgBaat, so car details under net wage are written with the same child elements
        /// and Specified rules.
        /// </summary>
        public BilOgBaat bilinformasjon;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Pensjon
    {
        public decimal grunnpensjonsbeloep;
        public decimal heravEtterlattepensjon;
        public int pensjonsgrad;
        public Tidsrom tidsrom;
        public int ufoeregrad;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class ReiseKostOgLosji { public int antallReiser; public string persontype; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class UtenlandskArtist { public int inntektsaar; public decimal oppgrossingsgrunnlag; public int trukketArtistskatt; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class BonusFraForsvaret { public int aaretUtbetalingenGjelderFor; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Fradrag { public string beskrivelse; public double beloep; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Forskuddstrekk { public string beskrivelse; public int beloep; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class Utleggstrekk { public string beskrivelse; public int beloep; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class SjoefolkrelatertInformasjon { public int antallDoegnOmbord; public int antallDoegnOmbordUtenDekkedeSmaautgifter; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class OppholdPaaSvalbardJanMayenOgBilandene
    {
        [XmlElement(DataType = "date")] public DateTime startdato { get { return d_startdato; } set { d_startdato = value; startdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_startdato; [XmlIgnore] public bool startdatoSpecified;
        [XmlElement(DataType = "date")] public DateTime sluttdato { get { return d_sluttdato; } set { d_sluttdato = value; sluttdatoSpecified = value > DateTime.MinValue; } }
        DateTime d_sluttdato; [XmlIgnore] public bool sluttdatoSpecified;
        public string beskrivelse;
        public string oppholdsId;

        /// <summary>
        /// 1 gives "svalbard" and 2 gives "janMayenOgBilandene".
        /// </summary>
        public static string GetBeskrivelse(int sted) => InternasjonalIdentifikator.Code(sted, "svalbard", "janMayenOgBilandene");
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class ArbeidsGiverAvgift
    {
        /// <summary>
        /// Both lists use ArbeidsgiveravgiftGrunnlag, so in the XML only the element name tells the
        /// two bases apart.
        /// </summary>
        [XmlElement("loennOgGodtgjoerelse")] public List<ArbeidsgiveravgiftGrunnlag> loennOgGodtgjoerelse;
        [XmlElement("tilskuddOgPremieTilPensjon")] public List<ArbeidsgiveravgiftGrunnlag> tilskuddOgPremieTilPensjon;
        [XmlElement("utenlandskeMedSaerskiltProsentsats")] public List<UtenlandskeMedSaerskiltProsentsats> utenlandskeMedSaerskiltProsentsats;
        [XmlElement("fradragIGrunnlagetForUtenlandsk")] public List<FradragIGrunnlagetForUtenlandsk> fradragIGrunnlagetForUtenlandsk;
        [XmlElement("utenlandskeMedFastAvgiftsbeloep")] public List<UtenlandskeMedFastAvgiftsbeloep> utenlandskeMedFastAvgiftsbeloep;
        [XmlElement("fradragIGrunnlagetForSone")] public List<FradragIGrunnlagetForSone> fradragIGrunnlagetForSone;
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class ArbeidsgiveravgiftGrunnlag
    {
        public string sone;
        public string beregningskodeForArbeidsgiveravgift;
        public decimal avgiftsgrunnlagBeloep;
        public decimal prosentsatsForAvgiftsberegning;

        /// <summary>
        /// Example: 5 gives "svalbard"; 0 or 6 give null, which leaves the code out of the XML.
        /// </summary>
        public static string GetBeregningskodeString(int kode) => InternasjonalIdentifikator.Code(kode, "generelleNaeringer",
            "sektorunntakOgNaeringerMedBegrensningerIRegionalStoette", "jordOgSkogbruk", "helseforetak", "svalbard");
    }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class UtenlandskeMedSaerskiltProsentsats { public decimal avgiftsgrunnlagBeloep; public decimal prosentsatsForAvgiftsberegning; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class FradragIGrunnlagetForUtenlandsk { public decimal avgiftsfradragBeloep; public decimal prosentsatsForAvgiftsberegning; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class UtenlandskeMedFastAvgiftsbeloep { public decimal beloepssatsForAvgiftsberegning; public int antallAvgiftsgrunnlagPersoner; }

    [XmlType(Namespace = CXmlEdag.NS)]
    public class FradragIGrunnlagetForSone
    {
        public string sone;
        public string beregningskodeForArbeidsgiveravgift;
        public decimal avgiftsfradragBeloep;
        public decimal prosentsatsForAvgiftsberegning;
    }
}
