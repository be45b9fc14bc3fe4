using System;

namespace ComponentArt.Silverlight.Visualization.Charting
{
    /// <summary>
    /// Event arguments for the DrillDown event
    /// </summary>
    public class DrillDownEventArgs : EventArgs
    {
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="xCoord"></param>
        public DrillDownEventArgs(object xCoord)
        {
            xCoordinate = xCoord;
        }

        /// <summary>
        /// Kept as object because the axis value is not always a date.
        /// </summary>
        object xCoordinate;

        /// <summary>
        /// Gets the X coordinate to use in drill down operation
        /// </summary>
        public object XCoordinate
        {
            get
            {
                return xCoordinate;
            }
        }    
    }
}
