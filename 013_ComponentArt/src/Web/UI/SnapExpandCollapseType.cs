/*
 * Declares an enum with two modes for expanding and collapsing: Animated and Instant.
 */
using System.ComponentModel.Design;
using System.Web.UI;

namespace ComponentArt.Web.UI
{
    public enum SnapExpandCollapseType
    {
        /// <summary>
        /// Animated is the first member and so equals zero, the default value of the enum.
        /// </summary>
        Animated,
        Instant
    }
}
