/*
 * Parses one Axis element of an MDDataSet result: its name attribute and its sets in document
 * order. A Tuples child becomes a TupleCollection and a Members child a MemberCollection; other
 * children are skipped.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class Axis
	{
		public const string ElementName = "Axis";

		private List<ISetType> sets;

		/// <summary>
		/// Prevents a default instance of the <see cref="Axis"/> class from being created.
		/// </summary>
		private Axis()
		{
			sets = new List<ISetType>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Axis"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Axis(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Axis"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="Axis.ElementName"/></exception>
		public Axis(XElement xmlElement) : this()
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}

			foreach (var attribute in xmlElement.Attributes())
			{
				switch (attribute.Name.LocalName)
				{
					case "name":
						Name = attribute.Value;
						break;
				}
			}

			foreach (var element in xmlElement.Elements())
			{
				switch (element.Name.LocalName)
				{
					case TupleCollection.ElementName:
						sets.Add(new TupleCollection(element));
						break;
					case MemberCollection.ElementName:
						sets.Add(new MemberCollection(element));
						break;
				}
			}
		}

		/// <summary>
		/// Gets the name, such as Axis0 or SlicerAxis.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the sets of the axis.
		/// </summary>
		public IEnumerable<ISetType> Sets {
			get {
				return sets;
			}
		}
	}
}
