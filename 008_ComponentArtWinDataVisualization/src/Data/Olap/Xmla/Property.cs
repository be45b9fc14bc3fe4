/*
 * Turns one XML element into a name and value pair: the element's local name, its name and type
 * attributes, a decoded text value from its first node, and the text of an optional Default child.
 * Member and the rowsets receive these objects from their property container's GetProperty.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Net;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class Property
	{
		/// <summary>
		/// Prevents a default instance of the <see cref="Property"/> class from being created.
		/// </summary>
		private Property()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Property"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Property(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Property"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if <paramref name="xmlElement"/> is null</exception>
		public Property(XElement xmlElement) : this()
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			this.ElementName = xmlElement.Name.LocalName;

			// Only the first child node is used. For a text node, XText.ToString escapes markup
			// again, so "a & b" comes back as "a &amp; b" and the HtmlDecode below restores "a &
			// b". If the first node is an element, Value becomes that element's decoded markup.
			var value = xmlElement.FirstNode;
			if (value != null)
			{
				//Value is HTML encoded, so decode it.
				this.Value = WebUtility.HtmlDecode(value.ToString());
			}

			foreach (var attribute in xmlElement.Attributes())
			{
				switch (attribute.Name.LocalName)
				{
					// Attributes are matched by local name and letter case; any attribute other
					// than name and type is ignored.
					case "name":
						Name = attribute.Value;
						break;

					case "type":
						Type = attribute.Value;
						break;
				}
			}

			foreach (var element in xmlElement.Elements())
			{
				switch (element.Name.LocalName)
				{
					case "Default":
						value = element.FirstNode;
						if (value != null)
						{
							// Unlike Value, the Default text is stored without decoding. If
							// Default appears more than once, the last one wins.
							this.Default = value.ToString();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Gets the name of the element.
		/// </summary>
		public string ElementName { get; private set; }

		/// <summary>
		/// Gets the name.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		public string Type { get; private set; }

		/// <summary>
		/// Gets the default.
		/// </summary>
		public string Default { get; private set; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		public string Value { get; private set; }
	}
}
