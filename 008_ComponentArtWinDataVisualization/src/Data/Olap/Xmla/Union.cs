/*
 * Represents a Union element from an XMLA set, holding a list of ISetType sets such as
 * MemberCollection and TupleCollection. The private constructor creates the list so Sets is never
 * null. The XElement constructor checks that the root is present and correctly named before
 * returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class Union
	{
		public const string ElementName = "Union";

		private List<ISetType> sets;

		/// <summary>
		/// Prevents a default instance of the <see cref="Union"/> class from being created.
		/// </summary>
		private Union()
		{
			sets = new List<ISetType>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Union"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Union(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Union"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if <paramref name="xmlElement"/> is null.</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">Thrown if <paramref name="xmlElement.Name"/> is not equal to <see cref="Union.ElementName"/>.</exception>
		public Union(XElement xmlElement) : this()
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			// Only the local name is compared, so a Union element in any namespace is accepted.
			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}
		}

		/// <summary>
		/// Returns the backing list typed as an IEnumerable.
		/// </summary>
		public IEnumerable<ISetType> Sets {
			get {
				return sets;
			}
		}
	}
}
