using System;
using System.Xml.Serialization;

namespace pelbenor.edag.retur
{
    // The feedback Altinn returns for A-meldinger, as XmlSerializer reads it: per calendar month received (Mottak)
    // the deliveries with their status, the payment information and the received totals. Other elements of the
    // file (the deviations per employee etc.) are read by the feedback viewer, not here.

    [XmlRoot("melding", Namespace = NS)]
    public class EDAGTilbakemelding_M
    {
        public const string NS = "urn:ske:fastsetting:innsamling:a-meldingen:tilbakemelding:v2_2";
        [XmlElement("Mottak")] public Mottak[] Mottak;
    }

    [XmlType(Namespace = EDAGTilbakemelding_M.NS)]
    public class Mottak
    {
        public string kalendermaaned;
        public Innbetalingsinformasjon innbetalingsinformasjon;
        public MottattPeriode mottattPeriode;
        [XmlElement("mottattLeveranse")] public MottattLeveranse[] mottattLeveranse;
    }

    [XmlType(Namespace = EDAGTilbakemelding_M.NS)]
    public class Innbetalingsinformasjon
    {
        public string kidForArbeidsgiveravgift, kidForForskuddstrekk, kidForFinansskattLoenn, kidForUtleggstrekk, kontonummer;
        [XmlElement(DataType = "date")] public DateTime forfallsdato;
    }

    [XmlType(Namespace = EDAGTilbakemelding_M.NS)]
    public class MottattPeriode { public MottattAvgiftOgTrekkTotalt mottattAvgiftOgTrekkTotalt; }

    [XmlType(Namespace = EDAGTilbakemelding_M.NS)]
    public class MottattAvgiftOgTrekkTotalt { public decimal sumArbeidsgiveravgift, sumForskuddstrekk, sumFinansskattLoenn, sumUtleggstrekk; }

    [XmlType(Namespace = EDAGTilbakemelding_M.NS)]
    public class MottattLeveranse
    {
        public string meldingsId;
        public string erstatterMeldingsId;
        public Mottakstatus mottakstatus;
    }

    public enum Mottakstatus
    {
        [XmlEnum("avvist")] Avvist,
        [XmlEnum("mottatt")] Oppdatert,
        [XmlEnum("mottattMedAvvik")] OppdatertmedAvvik,
        [XmlEnum("erstattet")] Erstattet
    }
}
