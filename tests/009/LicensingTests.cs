using System;
using System.Reflection;
using ComponentArt.Silverlight.UI;
using Xunit;

namespace Tests.P009
{
    // Part 009's licence check: no token can be had, so every control runs unlicensed.
    public class LicensingTests
    {
        [Fact]
        public void A_control_with_no_token_is_unlicensed()
        {
            // The Layout product's guid, as Licensing looks it up for the Splitter and HtmlPanel.
            Assert.Equal(0, LicenseProvider.GetLicense(new Guid("a23dc2b7-5f98-44bd-aede-ddcd6379bb50")));
        }

        [Fact]
        public void A_token_that_is_not_base64_fails_to_parse()
        {
            Assert.IsType<FormatException>(ParseToken("not a token!"));
        }

        [Fact]
        public void A_token_that_does_not_decrypt_under_the_passphrase_fails()
        {
            // 32 bytes of ciphertext and a 16-byte trailer: well formed, but no key decrypts it.
            string token = Convert.ToBase64String(new byte[48]);
            Assert.IsAssignableFrom<System.Security.Cryptography.CryptographicException>(ParseToken(token));
        }

        // LicenseToken is internal. It is reached by reflection: under Mono, direct access checks the
        // part's assembly attributes, and its ThemeInfo (PresentationFramework) cannot load there.
        static Exception ParseToken(string token)
        {
            Type type = typeof(LicenseProvider).Assembly.GetType("ComponentArt.Silverlight.UI.LicenseToken");
            var error = Assert.Throws<TargetInvocationException>(() => Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { token }, null));
            return error.InnerException;
        }
    }
}
