/*
 * Observable list of request parameters; its change notifications are what let XmlaExecuteMethod
 * report edits to its Properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ComponentArt.Win.DataVisualization.Data.Olap.Xmla.Client
{
    public class XmlaMethodParameterCollection : ObservableCollection<XmlaMethodParameter>
	{
		public XmlaMethodParameterCollection()
		{
		}

		public XmlaMethodParameterCollection(IEnumerable<XmlaMethodParameter> collection) : base(collection)
		{
		}
	}
}
