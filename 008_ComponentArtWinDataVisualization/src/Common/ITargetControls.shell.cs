#pragma warning disable 1591
using System.Windows;
using System.Windows.Media;

namespace ComponentArt.Win.DataVisualization.Common
{
    /// <summary>
    /// Represents a control, which describes the difference between a Value and a Target.
    /// </summary>
    public interface ITargetValueControl
    {
        double Value { get; set; }

        double Target { get; set; }

        ValueOrientation ValueOrientation { get; set; }
    }


    /// <summary>
    /// Represents a control, which describes the difference between a Value and a Target.
    /// </summary>
    public interface ITargetValueRangeControl : ITargetValueControl
    {
        /// <summary>
        /// The mapping mode is a TargetValueRangeMappingMode whose default, value 0, is
        /// PercentageOfTarget.
        /// </summary>
        TargetValueRangeMappingMode MappingMode { get; set; }

        double Minimum { get; set; }

        double Maximum { get; set; }

        double NeutralStart { get; set; }

        double NeutralEnd { get; set; }

        Color LowRangeColor { get; set; }
        
        Color NeutralRangeColor { get; set; }

        Color HighRangeColor { get; set; }
    }

}
