/*
 * A radar area series for value ranges, where each point spans from a lower to an upper value
 * taken from two data paths. FromPath and ToPath are plain CLR properties that read and write the
 * inherited FromPathInternal and ToPathInternal directly. Because they are not dependency
 * properties, they cannot be targets of data binding and raise no change callback of their own.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ComponentArt.Win.DataVisualization;
using ComponentArt.Win.DataVisualization.Utils;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Radar Area Series Range
    /// </summary>
    public class RadarAreaSeriesRange : RadarAreaSeriesBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadarAreaSeriesRange"/> class.
        /// </summary>
        public RadarAreaSeriesRange()
            : base()
        {
        }

        /// <summary>
        /// Gets or sets a string specifying the path to use for measuring minima in value range series. 
        /// </summary>
        /// <value>
        /// Use the FromPath property to specify the path to values which are measured from the minimum points 
        /// (depressions) of the value range.
        /// </value>
        public string FromPath
        {
            // Setting this only stores the path; no update method is called here, unlike YPath in
            // the single-value radar series.
            get { return FromPathInternal; }
            set { FromPathInternal = value; }
        }

        /// <summary>
        /// Gets or sets a string specifying the path to use for measeuring maxima in value range series. 
        /// </summary>
        /// <value>
        /// Use the ToPath property to specify the path to the values which are measured down to the maximum points 
        /// (peaks) of the value range.
        /// </value>
        public string ToPath
        {
            // Same as FromPath: the value is stored in ToPathInternal and nothing else is
            // triggered here.
            get { return ToPathInternal; }
            set { ToPathInternal = value; }
        }



    } // class RadarAreaSeriesRange

} // namespace ComponentArt.Win.DataVisualization.Charting
