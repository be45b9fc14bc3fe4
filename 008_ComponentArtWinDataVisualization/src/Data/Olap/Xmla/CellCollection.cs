/*
 * Builds the list of cells from the CellData element of an MDDataSet result. Empty cells are not
 * sent, so the list holds only the cells that have data, each with its CellOrdinal.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class CellCollection : List<Cell>
	{
		public const string ElementName = "CellData";

		/// <summary>
		/// Initializes a new instance of the <see cref="CellCollection"/> class.
		/// </summary>
		public CellCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CellCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public CellCollection(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CellCollection"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="CellCollection.ElementName"/></exception>
		public CellCollection(XElement xmlElement) : this()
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
				Add(new Cell(element));
			}
		}
	}
}
