using System;
using System.Windows;

namespace ComponentArt.Silverlight.UI.Input
{
    /// <summary>
    ///  Specifies the most appropriate DateTime interval object used to specify units for the given slider Axis.
    /// </summary>

    public enum SliderAxisDateTimeIntervals
    {
        /// <summary>
        /// Members are ordered from the largest unit to the smallest.
        /// </summary>
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second,
        Millisecond
    }

    /// <summary>
    /// Specifies where to position your tick marks on the slider
    /// </summary>
    public enum SliderAxisTickMarkPositions
    {
        /// <summary>
        /// None is the first member, so by default no tick marks are shown.
        /// </summary>
        None,
        TopLeft,
        BottomRight,
        BothSides
    }
}
