/*
 * Turns the SOAP reply of a Discover request into a RowsetCollection. The SOAP wrapper is unpacked
 * with SoapMethodResponse, and the first child of its return element is taken as the rowset root.
 * Every row element below that root becomes an instance of the rowset class matched to the request
 * type.
 */
using System;
using System.Xml.Linq;
using ComponentArt.Win.DataVisualization.Data.Soap;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaDiscoverResponse
	{
		#region Constructors (1) 

		public XmlaDiscoverResponse(XElement xmlElement, RequestType requestType)
		{
			SoapMethodResponse response = new SoapMethodResponse(xmlElement);

			XElement rowsetElement = response.ReturnValue as XElement;
			// If the return value is not an element, ReturnValue stays null.
			if (rowsetElement != null)
			{
				ReturnValue = ParseRowsets(rowsetElement.FirstNode as XElement, requestType);
			}
		}

		#endregion Constructors 

		#region Properties (1) 

		public object ReturnValue { get; set; }

		#endregion Properties 


		#region Methods (2) 

		// Private Methods (2) 

		RowsetCollection ParseRowsets(XElement rowsetsElement, RequestType requestType)
		{
			RowsetCollection rowsets = new RowsetCollection();

			// A request type with no case in ResolveRowsetType gives an empty collection rather
			// than an error.
			Type rowsetType = ResolveRowsetType(requestType);
			if (rowsetType != null)
			{
				foreach (XElement rowElement in rowsetsElement.Elements())
				{
					// Only elements whose local name is row are read, whatever their namespace,
					// and any other children of the rowset root are skipped. Each row is passed to
					// the rowset type's constructor, so every mapped type needs a constructor that
					// takes one XElement.
					if (rowElement.Name.LocalName == "row")
						rowsets.Add(Activator.CreateInstance(rowsetType, rowElement) as IRowset);
				}
			}

			return rowsets;
		}

		Type ResolveRowsetType(RequestType requestType)
		{
			Type type = null;
			// RequestType.MDSCHEMA_CUBES, for example, makes each row a CubeRowset, which is the
			// type XmlaCubeContext casts the first row to.
			switch (requestType)
			{
				case RequestType.DBSCHEMA_CATALOGS:
					type = typeof(CatalogRowset);
					break;

				case RequestType.MDSCHEMA_CUBES:
					type = typeof(CubeRowset);
					break;

				case RequestType.MDSCHEMA_DIMENSIONS:
					type = typeof(DimensionRowset);
					break;

				case RequestType.MDSCHEMA_MEASUREGROUPS:
					type = typeof(MeasureGroupRowset);
					break;

				case RequestType.MDSCHEMA_MEASUREGROUP_DIMENSIONS:
					type = typeof(MeasureGroupDimensionRowset);
					break;

				case RequestType.MDSCHEMA_MEASURES:
					type = typeof(MeasureRowset);
					break;

				case RequestType.MDSCHEMA_HIERARCHIES:
					type = typeof(HierarchyRowset);
					break;

				case RequestType.MDSCHEMA_LEVELS:
					type = typeof(LevelRowset);
					break;

				case RequestType.MDSCHEMA_MEMBERS:
					type = typeof(MemberRowset);
					break;
			}

			return type;
		}

		#endregion Methods 
	}
}
