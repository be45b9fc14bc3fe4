/*
 * Parses one AxisInfo element of an MDDataSet's OlapInfo: the axis name and, in order, the
 * hierarchies whose members make up the axis tuples.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class AxisInfo
	{
		public const string ElementName = "AxisInfo";

		private List<HierarchyInfo> hierarchies;

		/// <summary>
		/// Prevents a default instance of the <see cref="AxisInfo"/> class from being created.
		/// </summary>
		private AxisInfo()
		{
			hierarchies = new List<HierarchyInfo>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisInfo"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AxisInfo(String xmlElement) : this(XElement.Parse(xmlElement))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisInfo"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="System.ArgumentNullException">if <paramref name="xmlElement"/> is null</exception>
		/// <exception cref="ComponentArt.Win.DataVisualization.Common.ElementNameMismatchException">if <paramref name="xmlElement.Name.LocalName"/> is not <see cref="AxisInfo.ElementName"/></exception>
		public AxisInfo(XElement xmlElement) : this()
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
					case HierarchyInfo.ElementName:
						hierarchies.Add(new HierarchyInfo(element));
						break;
				}
			}
		}

		/// <summary>
		/// Gets the name, such as Axis0 or SlicerAxis.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the hierarchies of the axis.
		/// </summary>
		public IEnumerable<HierarchyInfo> Hierarchies {
			get {
				return hierarchies;
			}
		}
	}
}
