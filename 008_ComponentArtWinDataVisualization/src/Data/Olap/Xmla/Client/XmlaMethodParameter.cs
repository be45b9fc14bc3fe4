/*
 * Request parameter type used in discover and execute request bodies.
 */
using ComponentArt.Win.DataVisualization.Data.Soap;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaMethodParameter : SoapMethodParameter 
	{
		public XmlaMethodParameter() { } 
	}
}
