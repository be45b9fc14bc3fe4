/*
 * Holds the parsed license tokens and answers, per Guid, whether any token grants a full license
 * or a trial that is still current.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ComponentArt.Silverlight.UI
{
    internal class LicenseTokens : List<LicenseToken>
    {
        internal bool HasLicense(Guid guid)
        {
            return this.Any(x => x.LicenseGuid == guid && !x.IsTrial);
        }

        internal bool HasTrial(Guid guid)
        {
            return this.Any(x => x.LicenseGuid == guid && x.IsCurrentTrial);
        }
    }

}
