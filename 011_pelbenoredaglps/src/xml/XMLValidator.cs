/*
 * Checks XML against a schema and collects the messages instead of throwing. Validate fills the
 * error list, which ValidationFailed and ValidationErrorText read, so they reflect only the latest
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace pelbenor.edag.xml
{
    /// <summary>
    /// Validates a message against an XSD: the one given, or, for "", the A-melding schema shipped in this
    /// assembly (a-meldingen.xsd), read in the A-melding namespace version the message is written in.
    /// </summary>
    public class XMLValidator
    {
        private readonly List<string> _errors = new List<string>();

        public void Validate(string xml, string xsd)
        {
            // Cleared first, so errors from an earlier message do not carry over.
            _errors.Clear();
            try
            {
                var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
                settings.Schemas.Add(null, XmlReader.Create(new StringReader(string.IsNullOrEmpty(xsd) ? ShippedSchema(xml) : xsd)));
                // Collects each schema error with its position, such as "(12,5) message"; without
                // this handler the reader would throw on the first one.
                settings.ValidationEventHandler += (s, e) => _errors.Add(string.Format("({0},{1}) {2}", e.Exception?.LineNumber, e.Exception?.LinePosition, e.Message));
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                    while (reader.Read()) { }
            }
            catch (Exception e) when (e is XmlException || e is XmlSchemaException)
            {
                // Malformed XML or a malformed schema stops the reading and is recorded as one
                // error.
                _errors.Add(e.Message);
            }
        }

        private static string ShippedSchema(string xml)
        {
            using (Stream s = typeof(XMLValidator).Assembly.GetManifestResourceStream("pelbenor.edag.xml.a-meldingen.xsd"))
            using (var r = new StreamReader(s))
            {
                string ns = XDocument.Parse(xml).Root?.Name.NamespaceName;
                string schema = r.ReadToEnd();
                // For a message in, say, a v2_3 namespace, every v2_2 namespace string in the
                // schema is replaced so the namespaces match; any other root keeps the schema as
                // shipped.
                return ns != null && ns.StartsWith("urn:ske:fastsetting:innsamling:a-meldingen:v") ? schema.Replace(CXmlEdag.NS, ns) : schema;
            }
        }

        public bool ValidationFailed() => _errors.Count > 0;

        public string ValidationErrorText() => string.Join(Environment.NewLine, _errors);
    }
}
