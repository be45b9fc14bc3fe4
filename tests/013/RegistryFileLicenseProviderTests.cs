/*
 * Checks RegistryFileLicenseProvider in the shared ASP.NET application. A design-time context gets
 * a licence with an empty key, while a run-time lookup in an application without a licence file
 * gets none. An application whose bin licence file holds a token that does not decrypt makes
 * GetLicense throw.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Security.Cryptography;
using ComponentArt.Licensing.Providers;
using ComponentArt.Web.UI;
using Xunit;

namespace Tests.P013
{
    /// <summary>
    /// Shares one AspNetApp with SchedulerGridViewTests through the collection fixture; the
    /// garbage-token case makes its own.
    /// </summary>
    [Collection("P013 app")]
    public class RegistryFileLicenseProviderTests
    {
        private readonly AspNetApp app;

        public RegistryFileLicenseProviderTests(AspNetApp app) { this.app = app; }

        [Fact]
        public void DesignerIsLicensedAndARunWithNoTokenIsNot()
        {
            System.ComponentModel.License designer = new RegistryFileLicenseProvider()
                .GetLicense(new DesigntimeLicenseContext(), typeof(SchedulerGridView), null, false);
            Assert.IsType<ComponentArt.Licensing.Providers.License>(designer);
            Assert.Equal("", designer.LicenseKey);

            // No registry tokens here and no licence file in the application's bin.
            Assert.Null(app.Runner.LicenseKeyInRequest(typeof(SchedulerGridView)));
        }

        [Fact]
        public void AGarbageTokenInTheLicenceFileThrowsOutOfGetLicense()
        {
            // 48 bytes decode, but they are no token of the licence's cipher.
            using (AspNetApp withFile = new AspNetApp("<tokens><token>" + Convert.ToBase64String(new byte[48]) + "</token></tokens>"))
                Assert.Throws<CryptographicException>(() => withFile.Runner.LicenseKeyInRequest(typeof(SchedulerGridView)));
        }
    }
}
