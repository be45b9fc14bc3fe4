/*
 * Holds every data link for a single target object. RegisterLink adds one link for each property
 * and expression pair. SetDataSource pushes a new data source through all links in the order they
 * were registered. Links only accumulate, and registering the same property twice keeps both
 * links.
 */
using System.Linq;
using System.Collections.ObjectModel;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
	/// <summary>
	/// Maintains a collection of DataLink objects.
	/// </summary>
	internal class DataLinks
	{
		private object targetObject;
		private Collection<DataLink> dataLinks = new Collection<DataLink>();

		/// <summary>
		/// Constructs an instance of this class associated with a given target object.
		/// </summary>
		public DataLinks(object targetObject)
		{
			this.targetObject = targetObject;
		}

		/// <summary>
		/// Registers a mapping from a target object's property to a calc engine expression.
		/// </summary>
		/// <param name="targetProperty">Name of the target object's property to which the expression will be linked</param>
		/// <param name="expression">CalcEngine expression linked to the target property.</param>
		public void RegisterLink(string targetProperty, string expression)
		{
			// A null or empty name or expression is skipped silently, so no link and no error
			// result.
			if (!string.IsNullOrEmpty(targetProperty) && !string.IsNullOrEmpty(expression))
			{
				dataLinks.Add(new DataLink(targetObject, targetProperty, expression));
			}
		}

		/// <summary>
		/// Refreshes all links with the new data source.
		/// </summary>
		/// <param name="dataSource">The object to use as the source for data bound to the target</param>
		public void SetDataSource(object dataSource)
		{
			// Links run in registration order, so when one property has several links, the last
			// one registered sets its final value.
			foreach (DataLink link in dataLinks)
			{
				link.LinkToDataSource(dataSource);
			}
		}
	}
}
