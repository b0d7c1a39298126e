using System.Xml.Serialization;

namespace pelbenor.edag.xml
{
    /// <summary>
    /// The Altinn form that carries the A-melding attachment: who sends it, and which message and month it holds.
    /// </summary>
    [XmlRoot("AmeldingKonvolutt")]
    public class CEnvelope
    {
        [XmlElement("Innsenderinfo")] public Innsenderinfo m_info = new Innsenderinfo();
        [XmlElement("Innsendingsinfo")] public Innsendingsinfo m_inns = new Innsendingsinfo();
    }

    public class Innsenderinfo { public Innsender innsender = new Innsender(); }
    public class Innsender { public string norskIdentifikator; }
    public class Innsendingsinfo { public Innsending innsending = new Innsending(); }
    public class Innsending { public string meldingsId; public string kalendermaaned; }

    /// <summary>
    /// The A06 order for reconciliation data ("avstemming") for a span of months, sent as a single Altinn form. The
    /// form's data format and the service it goes to are attributes of the form, not content.
    /// </summary>
    [XmlRoot("A06Bestilling")]
    public class Reconciliation
    {
        public const string FormatId = "3358", ServiceCode = "3359";
        public const int FormatVersion = 36230, ServiceEdition = 130530;

        [XmlAttribute] public string dataFormatProvider = "SERES";
        [XmlAttribute] public string dataFormatId = FormatId;
        [XmlAttribute] public string dataFormatVersion = FormatVersion.ToString();
        [XmlIgnore] public string ExternalServiceCode = ServiceCode;
        [XmlIgnore] public int ExternalServiceEditionCode = ServiceEdition;

        public string norskIdentifikator;
        public string fraOgMedKalendermaaned;
        public string tilOgMedKalendermaaned;
        public string spraakForTilbakemelding;
    }
}
