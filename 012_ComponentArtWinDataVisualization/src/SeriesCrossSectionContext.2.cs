using System.Collections.Generic;
using ComponentArt.Win.DataVisualization.CalcEngine;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// A dictionary of DataPointContext objects indexed by series name
    /// This object is returned by SeriesGroup.CrossSectionAtXCoordinate() 
    /// when series have matching X coordinates.
    /// This object serves for applying the "series-to-marks rendering" 
    /// in cross-section tool tips. It implements the IPropertyProvider interface
    /// thus it provides properties for specialized "bindings" in property formatting
    /// expressions.
    /// </summary>
    public class SeriesCrossSectionContext : Dictionary<string, DataPointContext>, IPropertyProvider
    {
        #region IPropertyProvider Members
        /// <summary>
        /// IPropertyProvider implementation. This object supports properties of type DataPointContext
        /// (internally used) indexed by name of series to which the data point belongs
        /// </summary>
        /// <param name="propertyName">Series name</param>
        /// <returns>DataPointContext</returns>
        public object GetProperty(string propertyName)
        {
            DataPointContext result;
            // An unknown series name gives null rather than an exception, so a formatting
            // expression can name a series missing at this X.
            if (this.TryGetValue(propertyName, out result))
            {
                return result;
            }
            return null;
        }
        #endregion IPropertyProvider Members

    }
}
