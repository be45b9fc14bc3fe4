/*
 * Decides whether a component identified by a Guid may run, with GetLicense returning 0, 1 or 2.
 * Tokens are read once from a license resource embedded in the running application's assembly and
 * cached in a static field. Each check then looks, in turn, for a full license, a current trial
 * token and a current trial date range.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Reflection;
using System.Xml.Linq;

namespace ComponentArt.Silverlight.UI
{
    public class LicenseProvider
    {
        private static DateRangeToken _dates;
        private static LicenseTokens _tokens;

        private static LicenseTokens GetTokens()
        {
            // The cache fills on first call. GetFileTokens returns an empty list even when loading
            // fails, so the resource is read at most once.
            if (_tokens == null)
            {
                _tokens = GetFileTokens();
            }
            return _tokens;
        }

        private static DateRangeToken GetTrialDateRange()
        {
            var ignore=_dates;
            return _dates;
        }

        /// <summary>
        /// 0: no valid license
        /// 1: license key
        /// 2: trial
        /// </summary>
        public static int GetLicense(Guid guid)
        {
            try
            {
                // A full license returns 1 even if the same Guid also has a trial token.
                if (GetTokens() != null && GetTokens().HasLicense(guid))
                {
                    return 1;
                }

                if (GetTokens() != null && GetTokens().HasTrial(guid))
                {
                    return 2;
                }

                if (GetTrialDateRange() != null && GetTrialDateRange().IsCurrent)
                {
                    return 2;
                }
            }
            catch (Exception ex)
            {

                //ignore
            }
            // Reached when no check matches or when any check throws, since the exception is
            // swallowed.
            return 0;
        }

        private static LicenseTokens GetFileTokens()
        {
            var tokens = new LicenseTokens();
            try
            {
                Assembly assembly = Application.Current.GetType().Assembly;
                string[] sl = assembly.GetManifestResourceNames();
                // The substring match also finds a resource name with a namespace prefix. Only the
                // first matching resource is loaded.
                string resourceName = sl.FirstOrDefault(x => x.Contains("ComponentArt.UIFramework.lic"));
                if (resourceName != null)
                    using (System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        XDocument xdoc = XDocument.Load(stream);
                        Array.ForEach(xdoc.Root.Elements("token").ToArray(), x => tokens.Add(new LicenseToken(x.Value)));
                    }
            }
            catch (Exception ex)
            {
            }
            return tokens;
        }


    }
}
