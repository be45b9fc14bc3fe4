/*
 * Reads one cube's name and optional update times from a Cube element through the property lookup
 * of PropertyContainer.
 */
using System;
using System.Xml.Linq;

using ComponentArt.Win.DataVisualization.Data.MD;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    /// <summary>
    /// Cube information
    /// </summary>
    public class Cube : PropertyContainer
    {
        /// <summary>
        /// Name of the element
        /// </summary>
        public const string ElementName = "Cube";

        /// <summary>
        /// Empty constructor
        /// </summary>
        private Cube() { }

        /// <summary>
        /// Creates an instance of <see cref="Cube"/>.
        /// </summary>
        /// <param name="xmlElement">XML element used to initialize data.</param>
        /// <exception cref="ElementNameMismatchException">Thrown if <paramref name="xmlElement"/> does not have
        /// the expected name ('Cube').</exception>
        public Cube(string xmlElement)
            : this(XElement.Parse(xmlElement))
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="Cube"/>.
        /// </summary>
        /// <param name="xmlElement">XML element used to initialize data.</param>
        /// <exception cref="ElementNameMismatchException">Thrown if <paramref name="xmlElement"/> does not have
        /// the expected name ('Cube').</exception>
        public Cube(XElement xmlElement)
            : base(xmlElement)
        {
            // These checks run after the base constructor has already been given the element.
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }

            if (xmlElement.Name.LocalName != ElementName)
            {
                // check that it is a 'Cube' element
                throw new Common.ElementNameMismatchException(ElementName);
            }

            // CubeName is read unconditionally, whereas each date is read only when present and
            // otherwise stays null.
            this.CubeName = GetProperty("CubeName").Value;

            if (PropertyExists("LastDataUpdate"))
            {
                // Convert.ToDateTime parses with the current culture and throws FormatException on
                // text it cannot read.
                this.LastDataUpdate = Convert.ToDateTime(GetProperty("LastDataUpdate").Value);
            }
            
            if (PropertyExists("LastSchemaUpdate"))
            {
                this.LastSchemaUpdate = Convert.ToDateTime(GetProperty("LastSchemaUpdate").Value);
            }
        }

        public string CubeName { get; private set; }
        public DateTime? LastDataUpdate { get; private set; }
        public DateTime? LastSchemaUpdate { get; private set; }
    }
}
