using System;
using ComponentArt.SOA.UI;

namespace ComponentArt.Silverlight.UI.Data
{
	/// <summary>
	/// Raised before a SOA.UI Response is processed.
	/// </summary>
	public class DataGridSoaResponseCancelEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets a value indicating whether the response should be discarded.
		/// </summary>
		public bool Cancel;
		/// <summary>
		/// Gets the response object received from the server.
		/// </summary>
		public SoaDataGridResponse Response;

		/// <summary>
		/// Initializes a new instance of the DataGridSoaResponseCancelEventArgs.
		/// </summary>
		/// <param name="oResponse">The response object.</param>
		public DataGridSoaResponseCancelEventArgs(SoaDataGridResponse oResponse)
		{
			// Setting Cancel discards this response before it is processed.
			Response = oResponse;
		}
	}
}
