/*
 * Checks that IsLicensed returns false for a freshly generated Guid, for every value of the
 * LicenseLevel enum.
 */
using System;
using ComponentArt.Win.DataVisualization;
using Xunit;

namespace Tests.P008
{
    public class LicensingTests
    {
        [Fact]
        public void WithoutATokenEveryLevelIsUnlicensed()
        {
            foreach (LicenseLevel level in Enum.GetValues(typeof(LicenseLevel)))
            {
                Assert.False(LicenseProvider.IsLicensed(Guid.NewGuid(), level));
            }
        }
    }
}
