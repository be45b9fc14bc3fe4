/*
 * Parses one Cell element of an MDDataSet's CellData: the CellOrdinal attribute, which places the
 * cell among the axis positions, and its Value and FmtValue children as Property objects, left
 * null when absent.
 */
using System;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class Cell : PropertyContainer
	{
		public const string ElementName = "Cell";

		/// <summary>
		/// Initializes a new instance of the <see cref="Cell"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Cell(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Cell"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="Cell.ElementName"/></exception>
		public Cell(XElement xmlElement) : base(xmlElement)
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
					case "CellOrdinal":
						CellOrdinal = Int32.Parse(attribute.Value);
						break;
				}
			}

			Value = GetProperty("Value");
			FormattedValue = GetProperty("FmtValue");
		}

		/// <summary>
		/// Gets the cell ordinal.
		/// </summary>
		public int CellOrdinal { get; private set; }

		/// <summary>
		/// Gets the value.
		/// </summary>
		public Property Value { get; private set; }

		/// <summary>
		/// Gets the formatted value.
		/// </summary>
		public Property FormattedValue { get; private set; }
	}
}
