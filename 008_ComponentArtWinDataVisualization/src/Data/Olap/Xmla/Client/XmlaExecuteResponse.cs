/*
 * Unpacks the SOAP reply of an Execute request and parses the first child of its return element as
 * an MdDataSet. ReturnValue stays null when there is no return element or when the parameterless
 * constructor is used.
 */
using System.Xml.Linq;
using ComponentArt.Win.DataVisualization.Data.Soap;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
	public class XmlaExecuteResponse
	{
		#region Constructors (2) 

		public XmlaExecuteResponse()
		{
		}

		public XmlaExecuteResponse(XElement xmlElement)
		{
			SoapMethodResponse response = new SoapMethodResponse(xmlElement);

			XElement rowsetElement = response.ReturnValue as XElement;
			if (rowsetElement != null)
			{
				ReturnValue = new MdDataSet(rowsetElement.FirstNode as XElement);
			}
		}

		#endregion Constructors 

		#region Properties (1) 

		public MdDataSet ReturnValue { get; set; }

		#endregion Properties 
	}
}
