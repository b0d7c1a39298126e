/*
 * Turns stored XML back into objects with XmlSerializer; A-melding text first has two older
 * namespace URIs replaced by CXmlEdag.NS, so messages saved under any of them read as the current
 * type.
 */
using System.IO;
using System.Xml.Serialization;
using pelbenor.edag.retur;
using pelbenor.edag.xml;

namespace pelbenor.edag.lps
{
    /// <summary>Reads a stored A-melding (in any of the namespace versions Generator.Serialize writes) and Altinn feedback files.</summary>
    public static class DeserializationHelper
    {
        public static CXmlEdag deSerializeAmelding(string xml)
        {
            foreach (string old in new[] { "urn:ske:fastsetting:innsamling:a-meldingen:v2_0", "urn:ske:fastsetting:innsamling:a-meldingen:v2_1" })
                xml = xml.Replace(old, CXmlEdag.NS);
            return (CXmlEdag)new XmlSerializer(typeof(CXmlEdag)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// Feedback files are read as they are, with no namespace rewriting.
        /// </summary>
        public static EDAGTilbakemelding_M deSerializeReturn(string xml)
            => (EDAGTilbakemelding_M)new XmlSerializer(typeof(EDAGTilbakemelding_M)).Deserialize(new StringReader(xml));
    }
}
