/*
 * Builds the ordered list of axes from the Axes element of an MDDataSet result, one Axis per
 * child; the slicer axis, when present, comes last.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class AxisCollection : List<Axis>
	{
		public const string ElementName = "Axes";

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisCollection"/> class.
		/// </summary>
		public AxisCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AxisCollection(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="AxisCollection.ElementName"/></exception>
		public AxisCollection(XElement xmlElement) : this()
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
				Add(new Axis(element));
			}
		}
	}
}
