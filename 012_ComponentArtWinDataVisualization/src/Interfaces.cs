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
}
