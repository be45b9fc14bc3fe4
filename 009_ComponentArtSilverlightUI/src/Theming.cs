/*
 * Loads a theme's resources: it reads the base XAML from the application package, splices in
 * ResourceDictionary references for the theme's further resource Uris, parses the result and
 * caches the merged dictionary in a static map. The cache key is a hash of the theme's Uri list.
 * GetResource is the entry point: it checks the cache, calls LoadResourceDictionary on a miss, and
 * looks up the requested key in the resulting dictionary. A failed load returns null and is not
 * cached, so it is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Text.RegularExpressions;
using System.Windows.Markup;

namespace ComponentArt.Silverlight.UI
{
    public class ThemeResource
    {
        public System.Uri Uri { get; set; }
    }

    public class Theming
    {
        /// <summary>
        /// Merged dictionaries keyed by the Uri-list hash computed in GetResource. The map is
        /// static, so all callers share it, and it is created on first access.
        /// </summary>
        private static Dictionary<int, ResourceDictionary> _mergedDictionaries;
        private static Dictionary<int, ResourceDictionary> MergedDictionaries
        {
            get
            {
                if (_mergedDictionaries == null)
                {
                    _mergedDictionaries = new Dictionary<int, ResourceDictionary>();
                }

                return _mergedDictionaries;
            }
        }

        private static Dictionary<string, ResourceDictionary> _loadedDictionaries;
        private static Dictionary<string, ResourceDictionary> LoadedDictionaries
        {
            get
            {
                if (_loadedDictionaries == null)
                {
                    _loadedDictionaries = new Dictionary<string, ResourceDictionary>();
                }

                return _loadedDictionaries;
            }
        }

        public static object GetResource(Theme oTheme, object sResourceKey)
        {           
            // A theme with no base (only Source set) has nothing to load.
            if (oTheme.BaseSource == null) return null;
            // The cache key is the string hash of every resource Uri in order (the base, Source and
            // any later ones, all merged below), so two themes whose combined strings hash alike
            // share one cached dictionary.
            int iResourceHash = string.Join("\n", oTheme.Resources.Select(r => r?.Uri)).GetHashCode();

            if (MergedDictionaries.ContainsKey(iResourceHash))
            {
                // A cache hit skips all stream reading and XAML parsing and only looks up the
                // caller's key in the stored dictionary.
                return MergedDictionaries[iResourceHash][sResourceKey];
            }
            else
            {
                ResourceDictionary mergedrd = LoadResourceDictionary(oTheme.BaseSource, oTheme);
                if (mergedrd == null)
                {
                    return null;
                }
                // Add runs only after the ContainsKey miss above, so the key cannot already be
                // present on this path.
                MergedDictionaries.Add(iResourceHash, mergedrd);
                return MergedDictionaries[iResourceHash][sResourceKey];
            }
        }

        /// <summary>
        /// Matches a self-closing ResourceDictionary element whose Source is the ThemeHolder.xaml
        /// placeholder, with one whitespace character before "/&gt;".
        /// </summary>
        private static Regex emptyRD = new Regex("<ResourceDictionary Source=\"/ComponentArt\\.Silverlight\\.UI\\.Common;component/Themes/ThemeHolder\\.xaml\"\\s/>", RegexOptions.Singleline);
        
        private static ResourceDictionary LoadResourceDictionary(Uri oSource, Theme oTheme)
        {
            StreamResourceInfo info = Application.GetResourceStream(oSource);

            if (info == null)
            {
                return null;
            }

            if (info.Stream == null)
            {
                return null;
            }

            string sourceXamlString;
            using (StreamReader reader = new StreamReader(info.Stream))
            {
                sourceXamlString = reader.ReadToEnd();
            }
                
            string extraRDs = "";
            // The loop starts at index 1, so the first Resources entry is not spliced in. With
            // three resources it emits two elements, one per line.
            for (int i = 1; i < oTheme.Resources.Count; i++)
            {
                extraRDs += "<ResourceDictionary Source=\"" + oTheme.Resources[i].Uri.ToString() + "\"/>\n";
            }

            // Every placeholder match is replaced. If the base XAML lacks the placeholder, the
            // string is unchanged and no extra dictionaries are merged.
            sourceXamlString = emptyRD.Replace(sourceXamlString, extraRDs);

            object firstXaml = System.Windows.Markup.XamlReader.Load(sourceXamlString);
            // A parsed root that is not a ResourceDictionary yields null, which GetResource
            // returns without caching.
            return firstXaml as ResourceDictionary;
        }
    }
}
