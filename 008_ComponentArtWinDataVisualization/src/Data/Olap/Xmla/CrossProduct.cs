/*
 * Holds a list of sets tied to an XML element that must be named CrossProduct. The string
 * constructor parses the text and passes the element to the XElement constructor, which first
 * chains to the private constructor that creates the list, then checks the element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    /// <summary>
    /// Cross product of sets
    /// </summary>
    public class CrossProduct
    {
        /// <summary>
        /// Name of the element
        /// </summary>
        public const string ElementName = "CrossProduct";

        /// <summary>
        /// Created by the private constructor, to which both public constructors chain, so it is
        /// never null.
        /// </summary>
        List<ISetType> sets = null;

        /// <summary>
        /// Private default constructor. This object is meant to be created only through the provider.
        /// </summary>
        private CrossProduct()
        {
            sets = new List<ISetType>();
        }

        /// <summary>
        /// Creates an instance of <see cref="CrossProduct"/>.
        /// </summary>
        /// <param name="xmlElement">XML element used to initialize data.</param>
        /// <exception cref="ElementNameMismatchException">Thrown if <paramref name="xmlElement"/> does not have
        /// the expected name ('CrossProduct').</exception>
        public CrossProduct(string xmlElement)
            : this(XElement.Parse(xmlElement))
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="CrossProduct"/>.
        /// </summary>
        /// <param name="xmlElement">XML element used to initialize data.</param>
        /// <exception cref="ElementNameMismatchException">Thrown if <paramref name="xmlElement"/> does not have
        /// the expected name ('CrossProduct').</exception>
        public CrossProduct(XElement xmlElement)
            : this()
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }

            // Only the local name is compared, so the element's namespace is not checked.
            if (xmlElement.Name.LocalName != ElementName)
            {
                // check that it is a 'CrossProduct' element
                throw new Common.ElementNameMismatchException(ElementName);
            }
        }

        /// <summary>
        /// Typed as IEnumerable, so callers get no Add method through this property.
        /// </summary>
        public IEnumerable<ISetType> Sets
        {
            get
            {
                return sets;
            }
        }
    }
}
