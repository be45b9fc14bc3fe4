/*
 * A plain List of Property objects with no behaviour beyond its empty constructor.
 */
using System.Collections.Generic;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla
{
	public class PropertyList : List<Property>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyList"/> class.
		/// </summary>
		public PropertyList()
		{
		}
	}
}
