/*
 * Parses a Tuple element into the ordered list of Member objects it contains. The private
 * constructor creates the list first, so Members is never null. The XElement constructor then
 * checks the root name and accepts only Member children, each of which must name its hierarchy.
 * Members are kept in document order and exposed as an IEnumerable over the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class Tuple
	{
		public const string ElementName = "Tuple";

		private List<Member> members;

		/// <summary>
		/// Prevents a default instance of the <see cref="Tuple"/> class from being created.
		/// </summary>
		private Tuple()
		{
			members = new List<Member>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Tuple"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Tuple(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Tuple"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">Thrown if <paramref name="xmlElement.Name"/> is not equal to <see cref="Tuple.ElementName"/></exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.UnexpectedElementException">Thrown if a child of <paramref name="xmlElement"/> is not a <see cref="Member"/> element</exception>
		/// <exception cref="System.Exception">Thrown if <paramref name="xmlElement"/> contains a <see cref="Member"/> that lacks a hierarchy name</exception>
		public Tuple(XElement xmlElement) : this()
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}

			foreach (var element in xmlElement.Elements())
			{
				switch (element.Name.LocalName)
				{
					// Matching uses Member.ElementName, so the accepted child name follows that
					// constant.
					case Member.ElementName:
						var member = new Member(element);
						// IsNullOrEmpty treats an empty Hierarchy attribute the same as a missing
						// one. Either case throws a plain Exception, and no tuple is produced.
						if (String.IsNullOrEmpty(member.Hierarchy))
						{
							throw new Exception("Member must have Hierarchy attribute set when child of Tuple.");
						}
						else
						{
							this.members.Add(member);
						}
						break;
					default:
						throw new Common.UnexpectedElementException(element.Name.LocalName);
				}
			}
		}

		/// <summary>
		/// Returns the backing list itself, so it shows every member added during construction.
		/// </summary>
		public IEnumerable<Member> Members {
			get {
				return members;
			}
		}
	}
}
