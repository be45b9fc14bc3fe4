/*
 * Builds an ordered list of Member objects from a Members element, one per child element in
 * document order, and exposes it as an ISetType. The string constructor parses the text with
 * XElement.Parse before the same checks run.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class MemberCollection : List<Member>, ISetType
	{
		/// <summary>
		/// The element name
		/// </summary>
		public const string ElementName = "Members";


		/// <summary>
		/// Initializes a new instance of the <see cref="MemberCollection"/> class.
		/// </summary>
		public MemberCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MemberCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public MemberCollection(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MemberCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="MemberCollection.ElementName"/></exception>
		public MemberCollection(XElement xmlElement) : this()
		{
			// The name check runs before any child is read, so a wrongly named root yields no
			// members at all.
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}
			else
			{
				// Each child goes through the Member constructor, which rejects any element not
				// named Member, so one stray child aborts the whole collection. An empty Members
				// element gives an empty list.
				foreach (var element in xmlElement.Elements())
				{
					Add(new Member(element));
				}
			}
		}
	}
}
