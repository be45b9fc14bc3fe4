/*
 * Works out each themable control's effective theme name and variant and loads the matching XAML
 * resource dictionary into it. UpdateTheme resolves the control's own Theme and ThemeVariant,
 * falling back first to the nearest themable ancestor and then to defaults. It stores the result
 * in EffectiveTheme and EffectiveThemeVariant, pushes it down the visual tree through
 * UpdateThemeChildren when it changed, and finally calls ApplyTheme. ApplyTheme loads either an
 * external dictionary named by a path or an embedded one found by naming convention, and
 * LoadDictionary swaps it in unless a dictionary with the same source is already merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BCL = System.Windows;

namespace ComponentArt.Win.DataVisualization
{
    /// <summary>
    /// Defines extensions for themeable objects.
    /// </summary>
    public static class IThemableExtensions
    {
        /// <summary>
        /// Updates the theme of a themeable object.
        /// </summary>
        /// <param name="control">Themeable control to receive the theme update.</param>
        public static void UpdateTheme(this IThemable control)
        {
            Theming.UpdateTheme(control);
        }
    }

    /// <summary>
    /// Provides theming utilities.
    /// </summary>
    public static class Theming
    {
        /// <summary>
        /// Used only for the root of a themed tree. This name is not in ThemeNames, so a control
        /// whose Theme is set to it explicitly is treated as unset and inherits its parent's theme.
        /// </summary>
        private const string DefaultTheme = "Default";
        private const ThemeVariant DefaultThemeVariant = ThemeVariant.Standard;

        /// <summary>
        /// Gets the list of built-in theme names.
        /// </summary>
        /// <returns>String array.</returns>
        public static string[] GetThemeNames()
        {
            int count = ThemeNames.Length;
            string[] names = new string[count];

            // Returns a copy so callers cannot alter the private list used for validation.
            Array.Copy(ThemeNames, names, count);

            return names;        
        }

        /// <summary>
        /// Updates the theme.
        /// </summary>
        /// <param name="control">Control to get the updated theme type.</param>
        public static void UpdateTheme(IThemable control)
        {
            bool isExternalTheme = false;
            string themeName = control.Theme;
            // A name is kept if it is built in or contains a slash, which marks an external theme;
            // any other name counts as unset. The flag is assigned only when the name is not built
            // in, so Metro leaves it false, a path sets it true, and an unknown name such as
            // Custom is discarded.
            if (string.IsNullOrEmpty(themeName) || (!ThemeNames.Contains(themeName) && !(isExternalTheme = themeName.Contains("/"))))
            {
                themeName = null;
            }
            ThemeVariant themeVariant = control.ThemeVariant;

            // Walk up visual tree and determine theme from nearest themable parent - if one exists
            IThemable parentControl = null;
            // The ancestor walk happens only when a name or variant still needs inheriting.
            if (string.IsNullOrEmpty(themeName) || themeVariant == ThemeVariant.Auto)
            {
                parentControl = GetThemableParent(control);
                if (parentControl != null)
                {
                    if (string.IsNullOrEmpty(themeName))
                    {
                        themeName = parentControl.EffectiveTheme;
                    }

                    if (themeVariant == ThemeVariant.Auto)
                    {
                        themeVariant = parentControl.EffectiveThemeVariant;
                    }
                }
            }

            // If no theme was specified on this control OR parent control then use theme default
            if (string.IsNullOrEmpty(themeName))
            {
                // If there is a parent then we don't want to do anything - the only way we'd get here is if
                // the parent did not have a theme set, in which case something somewhere went wrong, but it's
                // not fatal. Use default just in case and don't cascade the theme since the parent will take care 
                // of that when the theme is set on it later.
                if (parentControl != null)
                    return;

                themeName = DefaultTheme;
            }

            // If no theme variant was specified on this control OR parent control then use variant default
            if (themeVariant == ThemeVariant.Auto)
            {
                // If there is a parent then we don't want to do anything - the only way we'd get here is if
                // the parent did not have a theme set, in which case something somewhere went wrong, but it's
                // not fatal. Use default just in case and don't cascade the theme since the parent will take care 
                // of that when the theme is set on it later.
                if (parentControl != null)
                    return;

                themeVariant = Theming.DefaultThemeVariant;
            }

            // Update the control if theme has changed
            bool themeChanged = false;
            // Effective values are written only when they differ, and that change decides whether
            // the children are revisited. ApplyTheme below still runs every time and relies on
            // LoadDictionary to skip an identical dictionary.
            if (control.EffectiveTheme != themeName)
            {
                control.EffectiveTheme = themeName;
                themeChanged = true;
            }

            if (control.EffectiveThemeVariant != themeVariant)
            {
                control.EffectiveThemeVariant = themeVariant;
                themeChanged = true;
            }

            // Walk child controls and set their effective theme(s)
            if (themeChanged && !isExternalTheme)
            {
                // Children are revisited only when something changed and the theme is built in;
                // under an external theme, nested controls resolve their own themes when they are
                // updated.
                UpdateThemeChildren((DependencyObject)control, themeName, themeVariant);
            }
            ApplyTheme(control, themeName, themeVariant);
        }

		private static void UpdateThemeChildren(DependencyObject control, string theme, ThemeVariant variant)
		{
            int count = VisualTreeHelper.GetChildrenCount(control);
            // There is no guarantee that all control children have been poperly initialized and thus
            // VisualTreeHelper might return 0 even if children do exist. In this case, calling UpdateLayout
            // will generally fix it
            if (count == 0 && control is UIElement)
            {
                ((UIElement)control).UpdateLayout();
                count = VisualTreeHelper.GetChildrenCount(control);
            }

            for (int i = 0; i < count; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(control, i);
                if (child is IThemable)
                {
                    IThemable themable = (IThemable)child;

                    bool isExternalTheme = false;
                    string childTheme = themable.Theme;
                    // Same classification as in UpdateTheme: the child's own valid theme wins,
                    // otherwise it inherits theme. Example: under Metro with Accent, a child with
                    // an empty Theme and an Auto variant becomes Metro Accent. A child set to
                    // Glass with Standard keeps Glass Standard and passes Glass on to its own
                    // descendants.
                    if (string.IsNullOrEmpty(childTheme) || (!ThemeNames.Contains(childTheme) && !(isExternalTheme = childTheme.Contains("/"))))
                    {
                        // Don't set the effective theme if the external theme (theme loaded from external file specified by path) is specified because
                        // each such control can potentially set its own theme and only that theme gets passed on to children instead of automatically
                        // being set to the same as the parent here.
                        childTheme = theme;    
                    }

                    ThemeVariant childThemeVariant = themable.ThemeVariant == ThemeVariant.Auto ? variant : themable.ThemeVariant;


                    // Only update the child effective theme and variant if they're different from the current ones
                    bool themeChanged = false;
                    if (themable.EffectiveTheme != childTheme)
                    {
                        themable.EffectiveTheme = childTheme;
                        themeChanged = true;
                    }

                    if (themable.EffectiveThemeVariant != childThemeVariant)
                    {
                        themable.EffectiveThemeVariant = childThemeVariant;
                        themeChanged = true;
                    }

                    // Don't set the effective theme if the external theme (theme loaded from external file specified by path) is specified because
                    // each such control can potentially set its own theme and only that theme gets passed on to children instead of automatically
                    // being set to the same as the parent here.
                    if (themeChanged && !isExternalTheme)
                    {
                        // Recursion stops at a themable child whose effective values were already
                        // current, so its subtree is not walked again.
                        UpdateThemeChildren(child, childTheme, childThemeVariant);
                    }

                    // Apply theme changes to the child
                    ApplyTheme(themable, childTheme, childThemeVariant);
                }
                else
                {
                    // Non-themable elements are passed through: the walk continues below them with
                    // the parent's values unchanged.
                    UpdateThemeChildren(child, theme, variant);
                }
            }
		}

        private static void ApplyTheme(IThemable control, string theme, ThemeVariant variant)
        {
            // A direct cast, so a themable object that is not a FrameworkElement throws here.
            FrameworkElement fe = (FrameworkElement)control;
            BCL.ResourceDictionary themeDict = null;
			bool dictUpdated = false;

            // Theme may be specified as a path. This is used to load an external XAML theme
            // In this case, load the dictionary from the URI specified.
            if (theme.Contains("/"))
            {
                // Setting Source loads the dictionary at once, and any failure is swallowed,
                // leaving the current resources as they were.
                try
                {
                    themeDict = new BCL.ResourceDictionary();
                    themeDict.Source = new System.Uri(theme);
					dictUpdated = LoadDictionary(fe, themeDict);
                }
                catch
                {

                }
            }
            else
            {
                // A control implementing ISharesTheme borrows another type's dictionaries, because
                // both the resource name and the assembly are taken from this type.
                Type type = control.GetType();
                if (control is ISharesTheme)
                {
                    type = ((ISharesTheme)control).SharedThemeType;
                }

                // Lookup falls back from most to least specific. Example: for a type named Gauge
                // with Metro and Accent, it tries Gauge_Metro_Accent.xaml, then Gauge_Metro.xaml,
                // then Gauge_Default.xaml.
                if (variant == ThemeVariant.Accent)
                {
                    string resourceName = type.Name + "_" + theme + "_Accent.xaml";
                    themeDict = GetStandardThemeResourceDictionary(type, resourceName);
                }

                if (themeDict == null)
                {
                    string resourceName = type.Name + "_" + theme + ".xaml";
                    themeDict = GetStandardThemeResourceDictionary(type, resourceName);
                }

                if (themeDict == null)
                {
                    string resourceName = type.Name + "_Default.xaml";
                    themeDict = GetStandardThemeResourceDictionary(type, resourceName);
                }

                if (themeDict == null)
                {
                    // If there was nothing to load in and one is currently loaded, clear it out for now
                    if (fe.Resources.MergedDictionaries.Count > 0)
                    {
                        fe.Resources.MergedDictionaries.Clear();
						dictUpdated = true;
                    }
                }
                else
                {
                    dictUpdated = LoadDictionary(fe, themeDict);
                }
            }

            // Let the control define any special behavior it needs to do when a theme is applied.
            // One example of this is the ButtonTreeNode setting the button height/width on themes which
            // include button visuals in the theme file, but not normal tree nodes
			if (dictUpdated)
			{
				if (control is Control)
				{
					(control as Control).ApplyTemplate();
				}
				if (control is IThemeUpdatable)
				{
					(control as IThemeUpdatable).OnThemeUpdated();
				}
			}
        }

        private static IThemable GetThemableParent(IThemable control)
        {
            // Returns the nearest visual ancestor implementing IThemable, skipping any other
            // elements, or null at the root.
            DependencyObject parent = VisualTreeHelper.GetParent((DependencyObject)control);
            while (parent != null)
            {
                if (parent is IThemable)
                {
                    return (IThemable)parent;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }

        /// <summary>
        /// Built-in names accepted as a control's Theme; any other name without a slash is ignored.
        /// </summary>
        private static readonly string[] ThemeNames = new string[] { 
                                                            "BlackIce", 
                                                            "Glass", 
                                                            "SharePoint", 
                                                            "Metro" 
                                                          };

        /// <summary>
        /// Static and never cleared, so a resource that failed to load once is not tried again
        /// while the process runs. The key is the namespace joined directly to the resource name.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, bool> resourcesNotFound = new Dictionary<string, bool>();

        private static BCL.ResourceDictionary GetStandardThemeResourceDictionary(Type controlType, string resourceName)
        {
            BCL.ResourceDictionary allTheme = new BCL.ResourceDictionary();

            // Don't load resources that aren't there
            string nmSpace = controlType.Namespace;
            if (resourcesNotFound.ContainsKey(nmSpace + resourceName)) return null;

            try
            {
                // The type's namespace doubles as the assembly name in the pack URI, and the file
                // is looked up under Themes/.
                Uri resourceUri = new Uri("pack://application:,,,/" + nmSpace + ";component/Themes/" + resourceName);
                // Assigning Source loads the dictionary immediately, so a missing resource throws
                // here and is recorded as not found.
                allTheme.Source = resourceUri;
            }
            catch (Exception)
            {
                resourcesNotFound.Add(nmSpace + resourceName, true);
                return null; 
            }

            return allTheme;
        }

		private static bool LoadDictionary(FrameworkElement control, BCL.ResourceDictionary dict)
		{
			// Resource dictionaries may in fact be the same, but setting the source on the same resource dictionary will still
			// recreate it, the equivalent of setting the theme to the parent significantly slows down the visual tree due to 
			// unnecessary new resources.

			ResourceDictionary curDict = control.Resources;
			// Follows only the first merged dictionary at each nesting level and returns false if
			// any of them has the same Source as the new one.
			while (curDict.MergedDictionaries.Count != 0)
			{
				curDict = curDict.MergedDictionaries[0];
				Uri source = curDict.Source;
				if (source != null && source.Equals(dict.Source))
				{
					// Dictionaries are the same, don't need to update resources
					return false;
				}
			}

			// Otherwise every merged dictionary is replaced by the new one alone, and true tells
			// ApplyTheme to re-apply the template and notify the control.
			control.Resources.MergedDictionaries.Clear();
			control.Resources.MergedDictionaries.Add(dict);
			return true;
		}
    }
}
