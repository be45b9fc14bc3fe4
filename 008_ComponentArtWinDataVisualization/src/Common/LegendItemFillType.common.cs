/*
 * Fill styles for legend item symbols; None is 0 and the default.
 */
using System;

namespace ComponentArt.Win.DataVisualization.Common
{
    public enum LegendItemFillType
    {
        None,
        Full,
        FullSemiTransparent,
        Half,
        CenterLine,
        Shape,
    }
}
