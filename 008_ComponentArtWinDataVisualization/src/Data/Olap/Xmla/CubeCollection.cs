/*
 * Builds a list of cubes from a CubeInfo element by turning each direct child element into a Cube,
 * in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
    /// <summary>
    /// Collection of cubes
    /// </summary>
    public class CubeCollection : List<Cube>
    {
        /// <summary>
        /// Name of the collection element
        /// </summary>
        public const string ElementName = "CubeInfo";

        /// <summary>
        /// Creates an instance of <see cref="CubeCollection"/>.
        /// </summary>
        public CubeCollection()
            : base()
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="CubeCollection"/>.
        /// </summary>
        /// <param name="xmlElement">XML element used to initialize data.</param>
        /// <exception cref="ElementNameMismatchException">Thrown if <paramref name="xmlElement"/> does not have
        /// the expected name ('CubeInfo').</exception>
        public CubeCollection(string xmlElement)
            : this(XElement.Parse(xmlElement))
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="CubeCollection"/>.
        /// </summary>
        /// <param name="xmlElement">XML element used to initialize data.</param>
        /// <exception cref="ElementNameMismatchException">Thrown if <paramref name="xmlElement"/> does not have
        /// the expected name ('CubeInfo').</exception>
        public CubeCollection(XElement xmlElement)
            : this()
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }

            // Only the local name is compared, so the namespace is not checked.
            if (xmlElement.Name.LocalName != ElementName)
            {
                // check that it is a 'CubeInfo' element
                throw new Common.ElementNameMismatchException(ElementName);
            }

            // populate cubes
            foreach (XElement xmlCube in xmlElement.Elements())
            {
                // Every direct child is passed to Cube whatever its name, and Cube throws
                // ElementNameMismatchException for a child not named Cube, so one such child stops
                // the whole collection from being built. An element with no children yields an
                // empty collection.
                this.Add(new Cube(xmlCube));
            }
        }
    }
}
