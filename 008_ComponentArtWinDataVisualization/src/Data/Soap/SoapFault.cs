/*
 * Holds the four parts of a SOAP fault as strings and can fill them from a Fault element. Parsing
 * matches the element and its children by local name only and fails on any child other than
 * faultcode, faultstring, faultactor and detail.
 */
using System;
using System.Xml.Linq;
using ComponentArt.Win.DataVisualization.Common;

namespace ComponentArt.Win.DataVisualization.Data.Soap {
    public class SoapFault {
        public const string ElementName = "Fault";

        public SoapFault() {
        }

        /// <summary>
        /// The text is parsed with XElement.Parse first, so malformed XML throws before any checks.
        /// </summary>
        public SoapFault(string xmlElement)
            : this(XElement.Parse(xmlElement)) {
        }

        public SoapFault(XElement xmlElement)
            : this() {
            if (xmlElement == null) {
                throw new ArgumentNullException("xmlElement");
            }

            // Only the local name is compared, so a Fault element in any namespace is accepted.
            if (xmlElement.Name.LocalName != SoapFault.ElementName) {
                throw new ElementNameMismatchException("xmlElement");
            }

            foreach (XElement subelement in xmlElement.Elements()) {
                switch (subelement.Name.LocalName) {
                    case "faultcode":
                        this.FaultCode = subelement.Value;
                        break;

                    case "faultstring":
                        this.FaultString = subelement.Value;
                        break;

                    case "faultactor":
                        this.FaultActor = subelement.Value;
                        break;

                    case "detail":
                        this.Detail = subelement.ToString();
                        break;

                    default:
                        // One unknown child aborts the whole parse, even when the known fields
                        // were found.
                        throw new UnexpectedElementException(subelement.Name.LocalName);
                }
            }
        }

        public string FaultCode { get; set; }
        public string FaultString { get; set; }
        public string FaultActor { get; set; }
        public string Detail { get; set; }
    }
}
