/*
 * Parses a single Member element from an XMLA response. The base PropertyContainer receives the
 * element first. The constructor then checks the element name, takes the Hierarchy attribute, and
 * exposes the UName, Caption, LName, LNum and DisplayInfo entries as Property objects rather than
 * strings, so callers read their Value themselves. Entries that are not present leave the matching
 * property null.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class Member :PropertyContainer
	{
		/// <summary>
		/// The element name
		/// </summary>
		public const string ElementName = "Member";

		/// <summary>
		/// Prevents a default instance of the <see cref="Member"/> class from being created.
		/// </summary>
		private Member()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Member"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Member(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Member"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="Member.ElementName"/></exception>
		public Member(XElement xmlElement)
			: base(xmlElement)
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}

			// Only the Hierarchy attribute is recognised and other attributes are ignored.
			// Matching is on the local name, so a Hierarchy attribute in a namespace is still
			// taken.
			foreach (var attribute in xmlElement.Attributes())
			{
				switch (attribute.Name.LocalName)
				{
					case "Hierarchy":
						Hierarchy = attribute.Value;
						break;
				}
			}


			// The short XMLA names map to these properties. The tree node constructor reads
			// MemberUniqueName.Value and MemberCaption.Value directly, so a Member used that way
			// must carry both UName and Caption.
			if (PropertyExists("UName"))
			{
				MemberUniqueName = GetProperty("UName");
			}

			if (PropertyExists("Caption"))
			{
				MemberCaption = GetProperty("Caption");
			}

			if (PropertyExists("LName"))
			{
				LevelUniqueName = GetProperty("LName");
			}

			if (PropertyExists("LNum"))
			{
				// LNum is kept as a Property, so its Value is text; nothing here converts it to a
				// number.
				LevelNumber = GetProperty("LNum");
			}

			if (PropertyExists("DisplayInfo"))
			{
				DisplayInfo = GetProperty("DisplayInfo");
			}
		}


		/// <summary>
		/// Gets the hierarchy.
		/// </summary>
		public string Hierarchy { get; private set; }


		/// <summary>
		/// Gets the member unique name.
		/// </summary>
		public Property MemberUniqueName { get; private set; }

		/// <summary>
		/// Gets the member caption.
		/// </summary>
		public Property MemberCaption { get; private set; }

		/// <summary>
		/// Gets the level unique name.
		/// </summary>
		public Property LevelUniqueName { get; private set; }

		/// <summary>
		/// Gets the level number.
		/// </summary>
		public Property LevelNumber { get; private set; }

		/// <summary>
		/// Gets the display info.
		/// </summary>
		public Property DisplayInfo { get; private set; }

	}
}
