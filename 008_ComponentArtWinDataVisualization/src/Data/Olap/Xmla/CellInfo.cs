/*
 * Parses the CellInfo element of an MDDataSet's OlapInfo, which names the cell properties the
 * result carries (Value, FmtValue and so on); each child is kept as a Property.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class CellInfo : PropertyContainer
	{
		public const string ElementName = "CellInfo";

		/// <summary>
		/// Initializes a new instance of the <see cref="CellInfo"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public CellInfo(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CellInfo"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="CellInfo.ElementName"/></exception>
		public CellInfo(XElement xmlElement) : base(xmlElement)
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}
		}
	}
}
