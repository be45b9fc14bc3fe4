/*
 * Reports whether code is running inside a designer, so that controls can tell design-time use
 * apart from normal runtime.
 */
using System.ComponentModel;
using System.Windows;

namespace ComponentArt.Win.DataVisualization.Utils
{
    using System;
    using System.Diagnostics;

    public static class DesignMode
    {
        private static bool? designTime;

        public static bool Active
        {
            get
            {
                var dp = DesignerProperties.IsInDesignModeProperty;

                bool rv = false;
                // Reads the default value registered for the design-mode property on
                // FrameworkElement, so no element instance is needed. Both this and the ordinal,
                // case-sensitive process-name check below are recomputed on every read.
                rv = (bool)DependencyPropertyDescriptor.FromProperty(dp, typeof(FrameworkElement)).Metadata.DefaultValue;

                // Also treat running inside the Visual Studio process as design time.
                if (!rv && Process.GetCurrentProcess().ProcessName.StartsWith("devenv", StringComparison.Ordinal))
                {
                    rv = true;
                }

                return rv;
            }
        }
    }
}
