/*
 * Builds the ordered list of axis descriptions from the AxesInfo element of an MDDataSet's
 * OlapInfo, one AxisInfo per child, in the same order as the result's axes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class AxisInfoCollection : List<AxisInfo>
	{
		public const string ElementName = "AxesInfo";

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisInfoCollection"/> class.
		/// </summary>
		public AxisInfoCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisInfoCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AxisInfoCollection(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisInfoCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="AxisInfoCollection.ElementName"/></exception>
		public AxisInfoCollection(XElement xmlElement) : this()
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
				Add(new AxisInfo(element));
			}
		}
	}
}
