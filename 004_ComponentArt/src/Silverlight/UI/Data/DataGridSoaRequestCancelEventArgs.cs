using System;
using ComponentArt.SOA.UI;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Raised before a SOA.UI Request goes out.
	/// </summary>
	public class DataGridSoaRequestCancelEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets a value indicating whether the request should be cancelled.
		/// </summary>
		public bool Cancel;
		/// <summary>
		/// Gets or sets the request object sent to the server.
		/// </summary>
		public SoaDataGridRequest Request;

		/// <summary>
		/// Initializes a new instance of the DataGridSoaRequestCancelEventArgs.
		/// </summary>
		/// <param name="oRequest">The request object.</param>
		public DataGridSoaRequestCancelEventArgs(SoaDataGridRequest oRequest)
		{
			// A handler may replace or edit Request before it is sent.
			Request = oRequest;
		}
	}
}
