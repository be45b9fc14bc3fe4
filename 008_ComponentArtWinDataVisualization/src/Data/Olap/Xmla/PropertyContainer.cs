/*
 * Base of the XMLA classes that read named values from the child elements of one element: a
 * schema row's columns, a member's UName, Caption and other properties, a hierarchy description.
 * Each child element becomes a Property keyed by its local name; when a name repeats, the last
 * child wins. GetProperty returns null for a name that is not present.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class PropertyContainer
	{
		private Dictionary<string, Property> properties;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyContainer"/> class with no properties.
		/// </summary>
		public PropertyContainer()
		{
			properties = new Dictionary<string, Property>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyContainer"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element; a null element gives no properties, and the
		/// subclass reports it.</param>
		public PropertyContainer(XElement xmlElement) : this()
		{
			if (xmlElement != null)
			{
				foreach (var element in xmlElement.Elements())
				{
					properties[element.Name.LocalName] = new Property(element);
				}
			}
		}

		/// <summary>
		/// Tells whether a child element with the given local name was read.
		/// </summary>
		public bool PropertyExists(string name)
		{
			return properties.ContainsKey(name);
		}

		/// <summary>
		/// Gets the property read from the child element with the given local name, or null.
		/// </summary>
		public Property GetProperty(string name)
		{
			Property property;
			return properties.TryGetValue(name, out property) ? property : null;
		}
	}
}
