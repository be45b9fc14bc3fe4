/*
 * Builds an ordered list of Tuple objects from a Tuples element and exposes it as an ISetType
 * alongside MemberCollection. The string constructor parses the text first and then follows the
 * same path.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class TupleCollection : List<Tuple>, ISetType
	{
		/// <summary>
		/// The element name
		/// </summary>
		public const string ElementName = "Tuples";


		/// <summary>
		/// Initializes a new instance of the <see cref="TupleCollection"/> class.
		/// </summary>
		public TupleCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TupleCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public TupleCollection(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TupleCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="TupleCollection.ElementName"/></exception>
		public TupleCollection(XElement xmlElement) : this()
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			// The root name is checked before any child is read, so a misnamed root produces no
			// tuples.
			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}
			else
			{
				// Every child goes through the Tuple constructor, which throws on a wrong name or
				// on a member without a hierarchy, so one bad child aborts the list. An empty
				// Tuples element gives an empty list.
				foreach (var element in xmlElement.Elements())
				{
					this.Add(new Tuple(element));
				}
			}
		}
	}
}
