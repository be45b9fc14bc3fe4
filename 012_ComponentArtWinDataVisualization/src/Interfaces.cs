using System;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Charting
{
    /// <summary>
    /// Read-only here, whereas ICoordinateSystemPalette brushes are settable, so implementers of
    /// that interface must accept assignment.
    /// </summary>
    public interface IAxisAnnotationPalette
    {
        Brush AxisAnnotationFontBrush { get; }
    }

    public interface ICoordinateSystemPalette
    {
        Brush HorizontalCoordinateLineBrush { get; set; }
        Brush HorizontalMinorCoordinateLineBrush { get; set; }
        Brush VerticalCoordinateLineBrush { get; set; }
        Brush VerticalMinorCoordinateLineBrush { get; set; }
        Brush XYPlaneBackgroundBrush { get; set; }
        Brush XZPlaneBackgroundBrush { get; set; }
        Brush CoordinatePlaneFrameBrush { get; set; }
        Brush PrimaryHorizontalStripeBrush { get; set; }
        Brush SecondaryHorizontalStripeBrush { get; set; }
        Brush PrimaryVerticalStripeBrush { get; set; }
        Brush SecondaryVerticalStripeBrush { get; set; }
    }

    public interface IDataSourceProvider
    {
        object Data { get; }
        event EventHandler DataChanged;
        bool IsInitialLoadEnabled { get; set; }
        void InitialLoad();
    }

    public interface IMainChartAreaMemberContext
    {
        ChartBase Chart { get; }
        ChartCoordinatesMapping CoordinatesMapping { get; }
        /// <summary>
        /// Looks up an axis by its name.
        /// </summary>
        Axis GetAxis(string axisName);
    }

    public interface INamedObject
    {
        string Id { get; set; }
    }

    /// <summary>
    /// Marks what an XYChart accepts as a member of its main chart area: series and the
    /// coordinate-system members (constant lines and ranges, coordinate lines, stripes...).
    /// </summary>
    public interface IXYMainChartAreaMember
    {
    }

    /// <summary>
    /// Marks what a RadarChart accepts as a member of its main chart area.
    /// </summary>
    public interface IRadarMainChartAreaMember
    {
    }

    /// <summary>
    /// Marks what a PieChart accepts as a member of its main chart area.
    /// </summary>
    public interface IPieMainChartAreaMember
    {
    }

    /// <summary>
    /// Told by the X axis mapping when the data range of the X axis changes.
    /// </summary>
    public interface IHandlesXRangeChange
    {
        void HandleXRangeChange(object xDataMinimum, object xDataMaximum, double xLogMinimum, double xLogMaximum);
    }

    /// <summary>
    /// Told by the Y axis mapping when the logical range of the Y axis changes.
    /// </summary>
    public interface IHandlesYRangeChange
    {
        void HandleYRangeChange(double yLogMinimum, double yLogMaximum);
    }
}
