/*
 * Static helpers used across the chart. They parse culture, colour and palette strings, format
 * numbers and reflect-assign or shallow-clone objects by public properties. They also load XAML
 * resource dictionaries, work out element sizes, and generate evenly spaced tick values stepping
 * through a 1-2-5 series. Error reporting goes through ExceptionHandler instead of throwing
 * directly, and callers such as AssignValueToProperty and ColorFromString carry on with a fallback
 * result after reporting.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using ComponentArt.Win.DataVisualization.Utils;
using System.Text.RegularExpressions;

namespace ComponentArt.Win.DataVisualization.Charting
{
    internal class Utils
    {
        /// <summary>
        /// Returns the CultureInfo of a given language string
        /// </summary>
        /// <param name="lang">String containing a language code</param>
        /// <returns>CultureInfo for a given language string</returns>
        public static CultureInfo GetCulture(object lang)
        {
            // Null or anything other than an XmlLanguage gives en-US. An XmlLanguage uses its IETF
            // tag.
            if (lang == null)
            {
                return new CultureInfo("en-US");
            }
            if (lang is XmlLanguage)
            {
                return new CultureInfo(((XmlLanguage)lang).IetfLanguageTag);
            }
            return new CultureInfo("en-US");
        }

        /// <summary>
        /// Returns the Color defined by palette string
        /// </summary>
        /// <param name="sColor">String containing pNofM where N is the index of the color in the palette
        ///             and M is the index of the palette
        /// </param>
        internal static Color PaletteColorFromString(string sColor, ChartBase chart)
        {
            // Example: "p3of2" gives colour index 3 of palette 2. "p3" leaves the palette index at
            // 0, and an unparsable part also becomes 0, because TryParse writes 0 on failure.
            string s = sColor.ToString().Trim().ToLower();
            if (s.StartsWith("p") && chart != null)
            {
                int ci = 0;
                int pi = 0;
                string[] sa = s.Substring(1).Split(new string[] { "of" }, StringSplitOptions.RemoveEmptyEntries);
                if (sa.Length > 1)
                {
                    int.TryParse(sa[1], out pi);
                }
                if (sa.Length > 0)
                {
                    int.TryParse(sa[0], out ci);
                }
                // Strings that do not start with "p", or a null chart, fall through to a colour
                // with alpha 0.
                return chart.ChartPalette.GetColor(ci, pi);
            }
            // Return transparent color.
            return Color.FromArgb(0, 0, 0, 1);
        }

        /// <summary>
        /// Returns the proper numeric format string for for a given value.
        /// </summary>
        /// <param name="val">Numeric value to check.</param>
        /// <returns>Format string for <paramref name="val"/>.</returns>
        internal static string GetNumericFormatString(object val)
        {
            double d = Convert.ToDouble(val);
            // Magnitudes of 1000 or more get grouped integers, e.g. 12345.6 becomes "12,346" under
            // an English culture. Smaller values keep their general form, e.g. 12.5.
            if (Math.Abs(d) >= 1000)
            {
                return "N0";
            }
            else
            {
                return "G";
            }
        }

        /// <summary>
        /// Returns the formatted numeric value given a numeric objevt and a format string.
        /// </summary>
        /// <param name="val">Numeric value.</param>
        /// <param name="formatString">Specified format string. If string is empty, the dafault formatting
        /// is used, depending on the value.</param>
        /// <returns>Formatted value.</returns>
        internal static string FormatNumeric(object val, string formatString)
        {
            double d = Convert.ToDouble(val);
            if (String.IsNullOrEmpty(formatString))
            {
                formatString = GetNumericFormatString(val);
            }
            // Formats with the current culture. An empty or null format picks one by magnitude as
            // above.
            return d.ToString(formatString);
        }

        /// <summary>
        /// Returns the string representation of the current time.
        /// </summary>
        /// <returns>The string representation of the current time.</returns>
        internal static string NowString()
        {
            DateTime d = DateTime.Now;
            // Produces minutes and seconds with milliseconds, e.g. "07:05.123". The hour is not
            // included.
            return d.Minute.ToString("00:") + (d.Second + d.Millisecond * 0.001).ToString("00.000");
        }

        internal static void ExceptionHandler(object sender, Exception ex)
        {
            Exception exInner = ex.InnerException;
            if (sender.GetType() == typeof(DependencyObject))
            {
                if (!DesignerProperties.GetIsInDesignMode((DependencyObject)sender))
                {
                    throw ex;
                }
            }
        }

        internal static void ExceptionHandler(Exception ex)
        {
            Exception exInner = ex.InnerException;
        }

        /// <summary>
        /// Sets a value to specified property of an object.
        /// </summary>
        /// <param name="targetObject">The object containing the property to be set.</param>
        /// <param name="targetProperty">The property info for the property to be set.</param>
        /// <param name="valueObject">The value to assign to the property. The type can
        /// be different than the actual type of the property, as long as there is proper conversion
        /// between the types.</param>
        internal static void AssignValueToProperty(object targetObject, PropertyInfo targetProperty, object valueObject)
        {
            // Failures below are passed to ExceptionHandler instead of being thrown directly.
            if (targetObject == null)
            {
                ExceptionHandler(new Exception("Cannot assign value to the property '"
                    + targetProperty + "' of a null object."));
                return;
            }
            Type targetType = targetProperty.PropertyType;
            // A null value is assigned as is when TypeExt.IsValueType reports the target is not a
            // value type. A value already of the property's type is also assigned without
            // conversion.
            if ((valueObject == null && !TypeExt.IsValueType(targetType)) || targetType.IsInstanceOfType(valueObject))
            {
                targetProperty.SetValue(targetObject, valueObject, null);
            }
            else
            {
                if (valueObject == null)
                {
                    ExceptionHandler(new Exception("Cannot assign null value to '"
                          + targetObject.GetType().Name + "." + targetProperty + "'."));
                }
                else
                {
                    object tempValue;
                    try
                    {
                        // Other values go through Convert.ChangeType with no format provider, so
                        // the current culture applies; e.g. the string "12" fills an int property
                        // with 12. A failed conversion is reported and the property keeps its old
                        // value.
                        tempValue = Convert.ChangeType(valueObject, targetType, null);
                        targetProperty.SetValue(targetObject, tempValue, null);
                    }
                    catch
                    {
                        ExceptionHandler(new Exception("Cannot assign null value '"
                                   + valueObject + "'to '"
                                   + targetObject.GetType().Name + "." + targetProperty + "': incompatible types."));
                    }
                }
            }
        }

        internal static object LoadFromEmbededResources(String resourceName)
        {
            return LoadFromEmbededResources(typeof(ChartBase), resourceName);
        }

        internal static object LoadFromEmbededResources(Type assemblySelectionType, string resourceName)
        {
            // The ".xaml" extension is added unless the name already ends in "xaml", compared
            // case-insensitively.
            if (!resourceName.ToLower().EndsWith("xaml"))
            {
                resourceName += ".xaml";
            }
            Uri uri = null;
            try
            {
                // Loads from the DataTemplates folder of the charting assembly through a pack URI.
                // Setting Source loads the dictionary at once, so a missing resource fails here
                // and is rethrown with the resource name.
                uri = new Uri("pack://application:,,,/ComponentArt.Win.DataVisualization.Charting;component/DataTemplates/" + resourceName);
                if (uri == null) throw new Exception("LoadFromEmbededResources '" + resourceName + "' failed.");
                return new ResourceDictionary() { Source = uri };
            }
            catch (Exception e)
            {
                throw new Exception("Resource dictionary '" + resourceName + "' cannot be loaded: " + e.Message);
            }
        }

        internal static Point Transform(FrameworkElement fromElement,
          FrameworkElement toElement, Point p)
        {
            // TransformToVisual requires both elements to share a visual tree.
            GeneralTransform t = fromElement.TransformToVisual(toElement);
            return t.Transform(p);
        }

        // Detach an element from its visual tree
        internal static void Detach(FrameworkElement element)
        {
            global::ComponentArt.Win.DataVisualization.Utils.Visual.DetachFromVisualTree(element);
        }

        // Returns true if a property is explicitly set on a targetObject
        internal static bool IsSet(DependencyProperty property, DependencyObject targetObject)
        {
            // Only a locally set value counts, not one coming from a style, inheritance or the
            // default.
            return (targetObject.ReadLocalValue(property) != DependencyProperty.UnsetValue);
        }

        public static int NumberOfApproximationPoints(double radius, double alphaDeg)
        {
            // A non-positive radius or sweep gives no points.
            if (alphaDeg <= 0 || radius <= 0)
            {
                return 0;
            }
            // The allowed gap between the arc and its chords is 0.2 px, or a fifth of the radius
            // for very small circles.
            double maxApprError = 0.2; // 0.2 px
            maxApprError = Math.Min(maxApprError, radius * 0.2);
            // The distance between circle and edge:
            // Rmax - R = R / cos(alpha / 2) - R = R * (1 - cos(alpha / 2)) / cos(alpha / 2) ~ R * alpha * alpha / 8
            double alpha = Math.Sqrt(8 * maxApprError / radius);
            // The sweep in radians is divided by the largest chord angle within that error, plus 2
            // points. Example: radius 100 and 90° give alpha = sqrt(0.016) ≈ 0.1265 and 1.5708 /
            // 0.1265 ≈ 12.4, so 12 + 2 = 14 points.
            int res = (int)(alphaDeg * Math.PI / 180 / alpha) + 2;
            return res;
        }

        internal static bool IsValidSize(Size size)
        {
            // NaN and non-positive sizes are invalid. Infinite sizes pass this check.
            return
                !(double.IsNaN(size.Width)
                || double.IsNaN(size.Height)
                || size.Width <= 0
                || size.Height <= 0);
        }

        internal static bool IsValidSize(double w, double h)
        {
            return !(double.IsNaN(w) || double.IsNaN(h) || w <= 0 || h <= 0);
        }

        internal static bool IsValidActualSize(FrameworkElement e)
        {
            return IsValidSize(e.ActualWidth, e.ActualHeight);
        }

        internal static Size GetSize(FrameworkElement fe)
        {
            // Measuring against an effectively unbounded size makes DesiredSize the element's
            // natural size. It also updates the element's measure state.
            fe.Measure(new Size(1e20, 1e20));
            return fe.DesiredSize;
        }

        internal static Size GetDesiredSize(FrameworkElement fe)
        {
            fe.Measure(new Size(1e20, 1e20));
            return fe.DesiredSize;
        }

        internal static Size MeaningFulSize(FrameworkElement e)
        {
            // Prefers the laid-out ActualWidth/Height, then an explicit Width/Height, then
            // DesiredSize. Example: an element not yet arranged (Actual 0, Width NaN) reports its
            // DesiredSize.
            Size ds = e.DesiredSize;
            double x = ChooseFrom(e.ActualWidth, e.Width, ds.Width);
            double y = ChooseFrom(e.ActualHeight, e.Height, ds.Height);
            return new Size(x, y);
        }

        private static double ChooseFrom(double v0, double v1, double v2)
        {
            if (!double.IsNaN(v0) && !double.IsInfinity(v0) && v0 > 0)
            {
                return v0;
            }
            if (!double.IsNaN(v1) && !double.IsInfinity(v1) && v1 > 0)
            {
                return v1;
            }
            return v2;
        }

        internal static Collection<double> GetEquidistantListExactLength(double minValue, double maxValue, int n)
        {
            Collection<double> labelValues = new Collection<double>();
            // A zero-width range is stretched to include zero. If both ends are zero, n
            // consecutive integers starting at n/2 are returned instead, e.g. n = 4 gives 2, 3, 4,
            // 5.
            if (minValue == maxValue)
            {
                if (minValue > 0)
                {
                    minValue = 0;
                }
                else if (minValue < 0)
                {
                    maxValue = 0;
                }
                else
                {
                    int i0 = n / 2;
                    for (int i = 0; i < n; ++i)
                    {
                        labelValues.Add((i0 + i));
                    }
                    return labelValues;
                }
            }

            double d = maxValue - minValue;
            // The first step is a power of ten above the range. Dividing in turn by 2, 2.5 and 2
            // walks the series 100, 50, 20, 10, 5, 2, and so on.
            double x = System.Math.Pow(10, System.Math.Round(System.Math.Log10(d) + 1));
            double[] k = new double[] { 2.0, 2.5, 2.0 };

            int ind = 0;
            int xl = 0;
            int xr = 0;

            double prevX = x;
            // The step shrinks until it cuts the range into at least n cells, and then the step
            // before that is kept. Example: 0..10 with n = 5 stops at step 2, keeps 5, and returns
            // 0, 5, 10, 15, 20. That is always exactly n values from the floor of the minimum,
            // which may run past the maximum.
            while (true)
            {
                xl = (int)System.Math.Floor(minValue / x);
                xr = (int)System.Math.Ceiling(maxValue / x);
                if (xr - xl >= n)
                {
                    break;
                }
                prevX = x;
                x = x / k[ind];
                ind = (ind + 1) % 3;
            }
            x = prevX;
            xl = (int)System.Math.Floor(minValue / x);
            xr = (int)System.Math.Ceiling(maxValue / x);
            for (int i = xl; i < xl + n; ++i)
            {
                labelValues.Add(i * x);
            }
            return labelValues;
        }

        internal static Collection<double> GetEquidistantList(double minValue, double maxValue, int minNumberOfValues)
        {
            Collection<double> labelValues = new Collection<double>();

            // Starting from step 1, the step is multiplied (fDown) or divided by 2, 2.5 and 2 in
            // turn, staying on a 1-2-5 series. The result covers the range with whole steps and
            // has at least minNumberOfValues values.
            double[] k = new double[] { 2.0, 2.5, 2.0 };

            double x = 1;
            int xl = (int)System.Math.Floor(minValue / x);
            int xr = (int)System.Math.Ceiling(maxValue / x);
            // A zero-width range gives the two integers around it, e.g. 3.4 gives 3 and 4.
            if (minValue == maxValue)
            {
                labelValues.Add(xl * x);
                labelValues.Add((xl + 1) * x);
                return labelValues;
            }

            double nextX = x;
            double prevX = 0;
            int ind = 0;

            bool fDown = ((xr - xl + 1) > minNumberOfValues);

            // Example: 0..100 with a minimum of 5 starts at 101 values, so fDown grows the step
            // through 2, 5, 10, 20 and 50. At 50 the count drops to 3, so the loop ends and 20 is
            // kept, giving 0, 20, … 100. Example: 0..1 with a minimum of 5 starts at 2 values and
            // divides to 0.5 and then 0.2, giving 0, 0.2, … 1.
            while ((fDown && (xr - xl + 1 >= minNumberOfValues)) || (!fDown && (xr - xl + 1 < minNumberOfValues)))
            {
                prevX = nextX;
                nextX = (fDown ? nextX * k[ind] : nextX / k[ind]);
                ind = (ind + 1) % 3;
                xl = (int)System.Math.Floor(minValue / nextX);
                xr = (int)System.Math.Ceiling(maxValue / nextX);
            }

            if (fDown)
            {
                xl = (int)System.Math.Floor(minValue / prevX);
                xr = (int)System.Math.Ceiling(maxValue / prevX);
                x = prevX;
            }
            else
            {
                x = nextX;
            }

            for (int i = xl; i <= xr; ++i)
            {
                labelValues.Add(i * x);
            }
            return labelValues;
        }

        internal static Collection<double> GetEquidistantSecondaryList(double minValue, double maxValue,
            int minNumberOfPrimaryValues, int numberOfSecondarySubvalues)
        {
            // Minor ticks come from splitting each pair of major ticks separately. Only values
            // strictly between the two majors are kept, so no minor tick repeats a major one.
            Collection<double> major
                = GetEquidistantList(minValue, maxValue, minNumberOfPrimaryValues);
            Collection<double> result = new Collection<double>();
            for (int i = 1; i < major.Count; ++i)
            {
                Collection<double> subValues
                    = GetEquidistantList(major[i - 1], major[i], numberOfSecondarySubvalues);
                for (int j = 0; j < subValues.Count; ++j)
                {
                    if (major[i - 1] < subValues[j] && subValues[j] < major[i])
                        result.Add(subValues[j]);
                }
            }
            return result;
        }

        internal static bool PointInConvexPolygon(Point p, Point[] pol)
        {
            // Each edge normal (-sy, sx) points outward only when the vertices run
            // counter-clockwise on screen (y down), e.g. (0,0), (0,1), (1,1), (1,0). A point on an
            // edge counts as inside, because only a strictly positive dot product rejects it.
            for (int i = 0; i < pol.Length; ++i)
            {
                int j = (i + 1) % pol.Length;
                double sx = pol[j].X - pol[i].X; // side vector
                double sy = pol[j].Y - pol[i].Y;
                double nx = -sy; // outer normal vector
                double ny = sx;
                double px = p.X - pol[i].X; // vector from vertex to point
                double py = p.Y - pol[i].Y;
                double dotProduct = nx * px + ny * py;
                if (dotProduct > 0) // outer
                {
                    return false;
                }
            }
            return true;
        }

        internal static Color ColorFromString(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                try
                {
                    byte a = 0, r = 0, g = 0, b = 0;
                    // Only #AARRGGBB and #RRGGBB are decoded. Another length after "#" leaves all
                    // four bytes 0 and returns a fully transparent colour from here. Invalid hex
                    // digits drop to the error report below.
                    if (s.Length == 9)
                    {
                        a = Convert.ToByte(s.Substring(1, 2), 16);
                        r = Convert.ToByte(s.Substring(3, 2), 16);
                        g = Convert.ToByte(s.Substring(5, 2), 16);
                        b = Convert.ToByte(s.Substring(7, 2), 16);
                    }
                    else if (s.Length == 7)
                    {
                        a = 0xFF;
                        r = Convert.ToByte(s.Substring(1, 2), 16);
                        g = Convert.ToByte(s.Substring(3, 2), 16);
                        b = Convert.ToByte(s.Substring(5, 2), 16);
                    }
                    return Color.FromArgb(a, r, g, b);
                }
                catch
                {
                }
            }
            ExceptionHandler(new Exception("Cannot convert '" + s + "' to Color. "
                + "Only formats #AARRGGBB and #RRGGBB are supported."));
            return Color.FromArgb(0, 0, 0, 0);
        }

        internal static object Clone(Object obj)
        {
            // Makes a shallow copy through a public parameterless constructor. An object without
            // one is returned itself, not copied.
            PropertyInfo[] pis = obj.GetType().GetProperties();
            object copy = null;
            try
            {
                copy = obj.GetType().
                    GetConstructor(new Type[0]).Invoke(null);
            }
            catch (Exception)
            {
                return obj;
            }
            foreach (PropertyInfo pi in pis)
            {
                bool haveAccessors = (pi.GetSetMethod() != null) &&
                    pi.GetSetMethod().IsPublic && (pi.GetGetMethod() != null) &&
                    pi.GetGetMethod().IsPublic;
                // Only properties with public getters and setters are copied. An exception on any
                // one property is swallowed and that property keeps the copy's default.
                if (pi.CanWrite && pi.CanRead)
                {
                    if (haveAccessors)
                    {
                        try
                        {
                            object o = pi.GetValue(obj, null);
                            if (o != null)
                            {
                                // Collection items are cloned one by one and added to the copy's
                                // own collection. This assumes the copy's constructor already
                                // created that collection, because the property is read from the
                                // copy, not set.
                                if (IsPresentationFrameworkCollection(o.GetType()))
                                {
                                    object c = pi.GetValue(obj, null);
                                    int cnt = (int)c.GetType().GetProperty("Count").GetValue(c, null);
                                    for (int i = 0; i < cnt; ++i)
                                    {
                                        object oi = c.GetType().GetProperty("Item").GetValue(c, new object[] { i });
                                        object oic = Clone(oi);
                                        object cp = pi.GetValue(copy, null);
                                        MethodInfo add = c.GetType().GetMethod("Add");
                                        add.Invoke(cp, new object[] { oic });
                                    }
                                }
                                else if (o is UIElement)
                                {
                                    object oc = Clone(o);
                                    pi.SetValue(copy, oc, null);
                                }
                                else
                                {
                                    // Any other non-null value is shared by reference with the
                                    // original.
                                    pi.SetValue(copy, o, null);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return copy;
        }

        internal static bool IsPresentationFrameworkCollection(Type type)
        {
            // Walks base types through TypeExt.BaseType, matching by type name prefix, until
            // Object ends the search.
            if (type == typeof(Object))
            {
                return false;
            }
            if (type.Name.StartsWith("PresentationFrameworkCollection"))
            {
                return true;
            }
            return IsPresentationFrameworkCollection(TypeExt.BaseType(type));
        }

        /// <summary>
        /// Hightlights a color using factor 1.2 and shift 25 for each component
        /// </summary>
        /// <param name="color">Color to highlight</param>
        /// <returns>Highlighted color</returns>
        public static Color Highlight(Color color)
        {
            double factor = 1.2;
            double shift = 25;
            return Utils.Highlight(color, factor, shift);
        }

        /// <summary>
        /// Hightlights a color given full hightlight parameters
        /// </summary>
        /// <param name="color">Color to highlight</param>
        /// <param name="factor">Highlight factor</param>
        /// <param name="shift">Components shift</param>
        /// <returns>Highlighted color</returns>
        public static Color Highlight(Color color, double factor, double shift)
        {
            // Each channel is scaled, shifted and capped at 255, and alpha is kept. Example: (100,
            // 200, 50) becomes (145, 255, 85).
            byte r = (byte)Math.Min(255, (int)(color.R * factor + shift));
            byte g = (byte)Math.Min(255, (int)(color.G * factor + shift));
            byte b = (byte)Math.Min(255, (int)(color.B * factor + shift));
            return Color.FromArgb(color.A, r, g, b);
        }

        internal static Color Invert(Color color)
        {
            // Alpha is kept, so a half-transparent colour stays half-transparent.
            byte r = (byte)(255 - color.R);
            byte g = (byte)(255 - color.G);
            byte b = (byte)(255 - color.B);
            return Color.FromArgb(color.A, r, g, b);
        }

        /// <summary>
        /// Sanitizes an string so that it is a valid XML element name.
        /// </summary>
        /// <param name="name">String to sanitize.</param>
        /// <returns>Sanitized version of <paramref name="name"/>.</returns>
        internal static string SanitizeElementName(string name)
        {
            // Replace invalid chars
            name = InvalidNameChars.Replace(name, "_");
            // Add leading underbar for numeric starts
            name = InvalidNameStart.Replace(name, "_$1");
            // Example: "3d chart" becomes "3d_chart" after the character pass and "_3d_chart"
            // after the leading-digit pass.
            return name;
        }

        // Character sets
        static readonly Regex InvalidNameChars = new Regex(@"[^A-Za-z0-9_]", RegexOptions.Singleline);
        static readonly Regex InvalidNameStart = new Regex(@"^([0-9])", RegexOptions.Singleline);
    }
}
