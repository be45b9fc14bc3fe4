/*
 * Contract exposing the Type whose theme an implementing control shares.
 */
using System;

namespace ComponentArt.Win.DataVisualization
{
    public interface ISharesTheme
    {
        Type SharedThemeType { get; }
    }
}
