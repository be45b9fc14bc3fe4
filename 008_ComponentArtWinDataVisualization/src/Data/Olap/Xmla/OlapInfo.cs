/*
 * Reads the OlapInfo section of an XMLA result, which describes the cubes, axes and cells of a
 * query result. The private constructor runs first and gives CubeInfo and AxesInfo empty
 * collections, so those two are never null even when their child element is missing. CellInfo has
 * no such default and stays null when there is no CellInfo element. Each recognised child is
 * handed to the XElement constructor of its own type.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class OlapInfo
	{
		/// <summary>
		/// The element name
		/// </summary>
		public const string ElementName = "OlapInfo";

		/// <summary>
		/// Prevents a default instance of the <see cref="OlapInfo"/> class from being created.
		/// </summary>
		private OlapInfo()
		{
			CubeInfo = new CubeCollection();
			AxesInfo = new AxisInfoCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OlapInfo"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public OlapInfo(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="OlapInfo"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="OlapInfo.ElementName"/></exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.UnexpectedElementException">if <paramref name="xmlElement.Name.LocalName"/> is unexpected</exception>
		public OlapInfo(XElement xmlElement) : this()
		{
			if (xmlElement == null)
			{
				throw new ArgumentNullException("xmlElement");
			}

			// This check runs before the children are read, so a misnamed element fails before any
			// parsing.
			if (xmlElement.Name.LocalName != ElementName)
			{
				throw new Common.ElementNameMismatchException(ElementName);
			}

			// Children are matched by local name. A repeated child replaces the earlier result,
			// and any other child name throws UnexpectedElementException, which rejects the whole
			// section.
			foreach (var element in xmlElement.Elements())
			{
				switch (element.Name.LocalName)
				{
					case "CubeInfo":
						CubeInfo = new CubeCollection(element);
						break;
					case "AxesInfo":
						AxesInfo = new AxisInfoCollection(element);
						break;
					case "CellInfo":
						CellInfo = new CellInfo(element);
						break;
					default:
						throw new Common.UnexpectedElementException(element.Name.LocalName);
				}
			}
		}

		/// <summary>
		/// Gets the cube info.
		/// </summary>
		public CubeCollection CubeInfo { get; private set; }

		/// <summary>
		/// Gets the axes info.
		/// </summary>
		public AxisInfoCollection AxesInfo { get; private set; }

		/// <summary>
		/// Gets the cell info.
		/// </summary>
		public CellInfo CellInfo { get; private set; }
	}
}
