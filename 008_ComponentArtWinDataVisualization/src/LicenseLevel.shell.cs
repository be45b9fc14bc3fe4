/*
 * Flags enum of license states; InTrial's value 3 equals NonEnterprise combined with Enterprise.
 */
using System;

namespace ComponentArt.Win.DataVisualization
{
    [Flags]
    public enum LicenseLevel
    {
        Unlicensed = 0x0,
        NonEnterprise = 0x1,
        Enterprise = 0x2,
        InTrial = 0x3,
        ExpiredTrial = 0x4
    }
}
