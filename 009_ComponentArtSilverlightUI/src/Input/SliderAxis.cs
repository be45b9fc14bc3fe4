using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ComponentArt.Silverlight.UI.Input {
    /// <summary>
    /// Specifies an axis interface to be used with the <see cref="Slider" /> control.
    /// </summary>
    public interface ISliderAxis {
        /// <summary>
        /// A plain EventHandler carries no detail of what changed, so listeners must query the axis
        /// again.
        /// </summary>
        event EventHandler AxisChanged;
        /// <summary>
        /// Selects which pixel coordinate GetAxisValue(double) and GetPositionForAxisValue use: x
        /// when Horizontal, y when Vertical. TopLeft and BottomRight follow it. Pixel results taken
        /// before a change no longer apply after it.
        /// </summary>
        System.Windows.Controls.Orientation AxisOrientation { get; set; }
        /// <summary>
        /// Gets the axis value corresponding to a specified pixel.
        /// </summary>
        /// <param name="pixel">The pixel to be used to get the value. The pixel is in the horizontal axis if the AxisOrientation property of the object is Horizontal, and vertical if the AxisOrientation property is Vertical.</param>
        /// <returns>Null if no axis value mapping exists for the specified pixel; otherwise the data item in the axis to which the pixel is mapped.</returns>
        object GetAxisValue(double pixel);
        /// <summary>
        /// Retrieves the position of the range from the provided point in the data to the next depending on whether the edge is TopLeft, BottomRight, or Center.
        /// </summary>
        /// <param name="o">The start point in the data, whose position range is to be queried. You may specify null to retrieve the position range that starts at the minimum axis value for TopLeft and ends at the maximum axis value for BottomRight.</param>
        /// <param name="edge">The edge to retrieve in the position range. Options are SliderAxisValueRangeEdges.TopLeft, SliderAxisValueRangeEdges.BottomRight or SliderAxisValueRangeEdges.Center.</param>
        /// <returns>The edge position, in pixels, of the value range that ends at the <code>o</code> parameter.</returns>
        double GetPositionForAxisValue(object o, SliderAxisValueRangeEdges edge);
        /// <summary>
        /// Specifies the values for the tick marks in the axis.
        /// </summary>
        /// <param name="fromObj"></param>
        /// <param name="direction"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        object GetAxisValue(object fromObj, SliderTickMarkTraversalDirection direction, SliderTickMarkKind step);
        /// <summary>
        /// Returns the same object form as GetAxisValue. A null o in GetPositionForAxisValue stands
        /// for this end when the edge is TopLeft.
        /// </summary>
        object GetAxisMinimum();
        /// <summary>
        /// A null o in GetPositionForAxisValue stands for this end when the edge is BottomRight.
        /// Next traversal moves toward this value and Previous toward the minimum.
        /// </summary>
        object GetAxisMaximum();
    }
    /// <summary>
    /// Specifies a slider tick mark kind.
    /// </summary>
    public enum SliderTickMarkKind {
        /// <summary>
        /// A regular tick mark.
        /// </summary>
        Regular,
        /// <summary>
        /// A major tick mark. 
        /// </summary>
        Major
    }
    /// <summary>
    /// Specifies the direction in which to traverse each tick mark.
    /// </summary>
    public enum SliderTickMarkTraversalDirection {
        /// <summary>
        /// Specifies that the direction is from the smaller extent (such as left or top) to the larger extent (such as right or down).
        /// </summary>
        Next,
        /// <summary>
        /// Specifies that the direction is from the larger extent (such as right or down) to the smaller extent (such as left or top).
        /// </summary>
        Previous
    }
    /// <summary>
    /// Specifies a tick mark position relative to the edges of an axis value range.
    /// </summary>
    public enum SliderAxisValueRangeEdges {
        /// <summary>
        /// Specifies the smaller edge of the range. For the horizontal axis, it is the left side. For the vertical axis, it is the top side.
        /// </summary>
        TopLeft,
        /// <summary>
        /// Specifies the larger side of the range. For the horizontal axis, it is the right side. For the vertical axis, it is the bottom side.
        /// </summary>
        BottomRight,
        /// <summary>
        /// Specifies the center of the range.
        /// </summary>
        Center
    }
}
