/*
 * Static helpers for the chart code: colors parsed from palette references or hex strings,
 * automatic number formatting, property assignment and deep cloning through reflection, loading
 * XAML resource dictionaries, choosing and checking element sizes, evenly spaced value lists at
 * round 1-2-5 steps, a convex point-in-polygon test, and color lightening or inversion. Most error
 * paths report through the one-argument ExceptionHandler, whose body is empty, so the caller
 * carries on with a fallback result instead of an exception.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System;
using System.Reflection;
using System.Xaml;
using System.Collections.Generic;
using System.Linq;
namespace ComponentArt.Win.DataVisualization.Charting
{
    class Utils
    {
        #region Functions

        /// <summary>
        /// Lower-cased input that starts with "p" is read as "p&lt;series&gt;of&lt;index&gt;":
        /// "P2of5" gives GetColor(2, 5), "p3" gives GetColor(3, 0), and any part that fails to
        /// parse stays 0. Other input, or a null chart, returns the fixed ARGB value (0, 0, 0, 1).
        /// </summary>
        internal static Color PaletteColorFromString(string sColor, ChartBase chart)
        {
            string ss = sColor.ToString().Trim().ToLower();
            if (ss.StartsWith("p") && chart != null)
            {
                int seriesNum = 0;
                int perSeriesNum = 0;
                string[] sss = ss.Substring(1).Split(new string[] { "of" }, StringSplitOptions.RemoveEmptyEntries);
                if (sss.Length > 1)
                {
                    int.TryParse(sss[1], out perSeriesNum);
                }
                if (sss.Length > 0)
                {
                    int.TryParse(sss[0], out seriesNum);
                }
                return chart.ChartPalette.GetColor (seriesNum, perSeriesNum);
            }
            else
            {
                return Color.FromArgb(0, 0, 0, 1);
            }
        }

        /// <summary>
        /// Values of magnitude 1000 or more get "N0", which rounds to a whole number with group
        /// separators (1234.5 becomes 1,235 under a comma-grouping culture). Smaller values get
        /// "G", which keeps the shortest general form (12.5 stays 12.5).
        /// </summary>
        internal static string GetNumericFormatString(object val)
        {
            double v = Convert.ToDouble(val);
            if (Math.Abs(v) >= 1000.0)
            {
                return "N0";
            }
            else
            {
                return "G";
            }
        }
        internal static string FormatNumeric(object val, string formatString)
        {
            double v = Convert.ToDouble(val);
            // Only the empty string triggers automatic choice; a null format passes straight to
            // double.ToString, which formats it like "G".
            if (formatString == "")
            {
                formatString = GetNumericFormatString(val);
            }
            return v.ToString(formatString);
        }

        internal static string NowString()
        {
            DateTime d = DateTime.Now;
            // Produces minutes and fractional seconds with the hour left out: at 7 minutes, 5
            // seconds and 123 ms this is "07:05.123", where ":" is a literal in the numeric format
            // and the decimal separator follows the current culture.
            return d.Minute.ToString("00:") + (d.Second + d.Millisecond * 0.001).ToString("00.000");
        }


        internal static void ExceptionHandler(object sender, Exception ex)
        {
            // Rethrows only when the sender's runtime type is exactly DependencyObject, not a
            // subclass, and the designer is not active; in every other case the exception is
            // dropped.
            if (sender.GetType() == typeof(DependencyObject) && !DesignerProperties.GetIsInDesignMode(sender as DependencyObject))
            {
                throw ex;
            }
        }
        /// <summary>
        /// Empty body, so every error routed here is discarded and the calling method continues.
        /// </summary>
        internal static void ExceptionHandler(Exception ex)
        {
        }


        internal static void AssignValueToProperty(object targetObject, PropertyInfo targetProperty, object valueObject)
        {
            if (targetObject == null)
            {
                Utils.ExceptionHandler(new Exception("Cannot assign value to the property '" + targetProperty + "' of a null object."));
                return;
            }
            Type propType = targetProperty.PropertyType;
            // A null value goes straight in only for reference-typed properties, and any value
            // already of the property's type is assigned as is.
            if ((valueObject == null && !propType.IsValueType) || propType.IsInstanceOfType(valueObject))
            {
                targetProperty.SetValue(targetObject, valueObject, null);
            }
            else if (valueObject == null)
            {
                Utils.ExceptionHandler(new Exception(
                    "Cannot assign null value to '" + targetObject.GetType().Name + "." + targetProperty + "'."));
            }
            else
            {
                try
                {
                    // Mismatched values are converted with Convert.ChangeType, e.g. the string "3"
                    // becomes 3 for an int property. A failed conversion, like a null aimed at a
                    // value-typed property, goes to the no-op handler and leaves the property
                    // unchanged.
                    object v = Convert.ChangeType(valueObject, propType);
                    targetProperty.SetValue(targetObject, v, null);
                }
                catch
                {
                    Utils.ExceptionHandler(new Exception(
                        "Cannot assign null value '" + valueObject +  "'" + 
                        "to '" + targetObject.GetType().Name + "." + targetProperty + "'" +
                        ": incompatible types."));
                }
            }
        }
        #region Embeded Resources
        internal static object LoadFromEmbededResources(String resourceName)
        {
            return LoadFromEmbededResources(typeof(ChartBase), resourceName);
        }
        internal static object LoadFromEmbededResources(Type assemblySelectionType, String resourceName)
        {
            // The check is case-insensitive and needs no dot, so "Styles" becomes "Styles.xaml"
            // while "Styles.XAML" is left alone.
            if (!resourceName.ToLower().EndsWith("xaml"))
            {
                resourceName += ".xaml";
            }
            // Load a ResourceDictionary from the assembly
            // 
            try
            {
                // The pack URI always names the same fixed assembly, and resourceName is resolved
                // as a path inside that assembly.
                Uri uri = new System.Uri("pack://application:,,,/" + 
                    "ComponentArt.Win.DataVisualization.Charting" +
                    ";component/" + 
                    resourceName);

                // Setting Source loads the dictionary at once, so a missing or broken resource
                // fails here and is rethrown with the resource name in front of the original
                // message.
                ResourceDictionary rd = new ResourceDictionary() { Source = uri };
                return rd;
            }
            catch(Exception e)
            {
                throw new Exception("Resource dictionary '" + resourceName + "' cannot be loaded: " + e.Message);
            }
        }
        #endregion
        internal static Point Transform(FrameworkElement fromElement, FrameworkElement toElement, Point p)
        {
            GeneralTransform gt = fromElement.TransformToVisual(toElement);
            Point newP = gt.Transform(p);
            return newP;
        }

        #region Visual Tree Helpers
        internal static void Detach(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            // Only Panel parents are handled; an element held by any other kind of parent stays
            // attached.
            Panel parent = element.Parent as Panel;
            if (parent != null)
            {
                parent.Children.Remove(element);
            }
        }
        #endregion

        #region Size manipulation
        internal static bool IsSet(DependencyProperty property, DependencyObject targetObject)
        {
            // True only for a value set locally on the object; values coming from styles,
            // inheritance or the property default count as unset.
            return targetObject.ReadLocalValue(property) != DependencyProperty.UnsetValue;
        }

        public static int NumberOfApproximationPoints(double radius, double alphaDeg)
        {
            if (alphaDeg <= 0 || radius <= 0)
                return 0;
            double maxError = 0.2; // In pixels
            maxError = Math.Min(maxError, radius * 0.2);
            // A chord spanning angle alpha strays from its arc by about radius*alpha^2/8, so
            // solving for alpha gives the widest angle per segment that stays within maxError.
            // Example: radius 100 and 90 degrees give alpha = sqrt(1.6/100) ≈ 0.1265 rad,
            // 1.5708/0.1265 ≈ 12.4, truncated to 12, plus 2 makes 14.
            double alpha = Math.Sqrt((8 * maxError) / radius); // approximation error is <= 0.5*radius*alpha^2/8
            int n = (int)(alphaDeg * Math.PI / 180.0 / alpha) + 2;
            return n;
        }



        internal static bool IsValidSize(Size size)
        {
            // NaN, zero and negative sizes fail; positive infinity passes.
            return !double.IsNaN(size.Width) && !double.IsNaN(size.Height) && size.Width > 0 && size.Height > 0;
        }
        internal static bool IsValidSize(double w, double h)
        {
            return !double.IsNaN(w) && !double.IsNaN(h) && w > 0 && h > 0;
        }
        internal static bool IsValidActualSize(FrameworkElement e)
        {
            return IsValidSize(e.ActualWidth, e.ActualHeight);
        }
        internal static Size GetSize(FrameworkElement fe)
        {
            // Measuring against a near-unbounded constraint yields the element's natural size;
            // this call changes the element's measured layout state.
            fe.Measure(new Size(1e20, 1e20));
            return fe.DesiredSize;
        }
        internal static Size MeaningFulSize(FrameworkElement e)
        {
            // For each dimension the first finite positive value wins, in the order actual size,
            // explicit Width/Height, measured DesiredSize. An element not yet laid out with no
            // explicit Width falls back to DesiredSize, which may be 0.
            Size desiredSize = e.DesiredSize;
            double shapeWidth = ChooseFrom(e.ActualWidth, e.Width, desiredSize.Width);
            double shapeHeight = ChooseFrom(e.ActualHeight, e.Height, desiredSize.Height);
            return new Size(shapeWidth, shapeHeight);
        }
        private static double ChooseFrom(double v0, double v1, double v2)
        {
            if (!double.IsNaN(v0) && !double.IsInfinity(v0) && v0 > 0)
                return v0;
            if (!double.IsNaN(v1) && !double.IsInfinity(v1) && v1 > 0)
                return v1;
            return v2;
        }

        internal static Collection<double> GetEquidistantListExactLength(double minValue, double maxValue, int n)
        {
            Collection<double> list = new Collection<double>();
            // Equal bounds are widened to include 0, so (5, 5) becomes (0, 5) and (-5, -5) becomes
            // (-5, 0). When both are 0 the result is consecutive integers starting at n/2, so n =
            // 4 gives 2, 3, 4, 5.
            if (minValue == maxValue)
            {
                if(minValue > 0)
                {
                    minValue = 0;
                }
                else if(minValue < 0)
                {
                    maxValue = 0;
                }
                else // min == max == 0
                {
                    int h = n/2;
                    for(int i = 0; i < n; i++)
                    {
                        list.Add(h+i);
                    }
                    return list;
                }
            }

            double dist = maxValue - minValue;
            // The start step is a power of ten above the range. Dividing it in turn by 2, 2.5 and
            // 2 walks 100, 50, 20, 10, 5, 2, 1, and this repeats until the range covers at least n
            // steps.
            double step = Math.Pow(10, Math.Round( Math.Log10(dist) + 1 ));
            double[] steps = new double[]{2.0, 2.5, 2.0};

            int startIndex;
            int endIndex;
            int i0 = 0;
            double afterStep = step;
            while(true)
            {
                startIndex = (int)Math.Floor(minValue / step);
                endIndex = (int)Math.Ceiling(maxValue / step);
                if(endIndex-startIndex >= n)
                {
                    break;
                }
                afterStep = step;
                step = step / steps[i0];
                i0 = (i0+1) % 3;
            }
            // The step goes back to the last one that covered fewer than n steps, and exactly n
            // values are produced from the floor of minValue. Example: 0..10 with n = 5 stops at
            // step 2, falls back to 5, and returns 0, 5, 10, 15, 20.
            step = afterStep;
            startIndex = (int)Math.Floor(minValue / step);
            endIndex = (int)Math.Ceiling(maxValue / step);

            for (int i = startIndex; i < startIndex + n; i++)
            {
                list.Add(i * step);
            }
            return list;
        }

        internal static Collection<double> GetEquidistantList(double minValue, double maxValue, int minNumberOfValues)
        {
            Collection<double> list = new Collection<double>();
            double[] steps = new double[] { 2.0, 2.5, 2.0 };
            double step = 1.0;

            // Calculate lower and upper bounds, based on the step size
            int lowerBound = (int)Math.Floor(minValue / step);
            int upperBound = (int)Math.Ceiling(maxValue / step);

            // Equal bounds give the two values floor(min) and floor(min)+1 at step 1.
            if (minValue == maxValue)
            {
                list.Add(lowerBound * step);
                list.Add((lowerBound + 1) * step);
                return list;
            }

            double smallStep;
            double prevStep = step;

            int currentStep = 0;

            // Counting the values from floor to ceiling at step 1 decides the direction. If there
            // are more than requested, the step grows by x2, x2.5, x2 (1, 2, 5, 10, 20, 50...).
            // Otherwise it shrinks by the same factors (1, 0.5, 0.2, 0.1...).
            bool more = upperBound - lowerBound + 1 > minNumberOfValues;

            while ((more && upperBound - lowerBound + 1 >= minNumberOfValues) || // The range is not yet small enough
                    (!more && upperBound - lowerBound + 1 < minNumberOfValues))
            {
                prevStep = step;

                // Adjust step
                if (more)
                    step = step * steps[currentStep];
                else
                {
                    step = step / steps[currentStep];
                }
                currentStep = (currentStep + 1) % 3;

                // Recalculate bounds
                lowerBound = (int)Math.Floor(minValue / step);
                upperBound = (int)Math.Ceiling(maxValue / step);
            }

            // When the step grew, the last step that still gave at least minNumberOfValues values
            // is used. Example: 0..100 with a minimum of 5 reaches step 50 (3 values), falls back
            // to 20, and returns 0, 20, 40, 60, 80, 100. When the step shrank, the first step that
            // reached the minimum is kept.
            if (more)
            {
                lowerBound = (int)Math.Floor(minValue / prevStep);
                upperBound = (int)Math.Ceiling(maxValue / prevStep);
                smallStep = prevStep;
            }
            else
            {
                smallStep = step;
            }

            for (int i = lowerBound; i <= upperBound; i++)
            {
                list.Add(i * smallStep);
            }

            return list;
        }

        internal static Collection<double> GetEquidistantSecondaryList(double minValue, double maxValue, int minNumberOfPrimaryValues, int numberOfSecondarySubvalues)
        {
            Collection<double> primaryList = GetEquidistantList(minValue, maxValue, minNumberOfPrimaryValues);

            Collection<double> intList = new Collection<double>();

            for (int i = 1; i < primaryList.Count; i++)
            {
                // Each gap between neighbouring primary values gets its own list, and only
                // strictly interior values are kept so that primary values are not repeated.
                // Example: the gap 0..20 with 4 subvalues yields 0, 5, 10, 15, 20, of which 5, 10
                // and 15 are kept. Fewer than two primary values give an empty list.
                Collection<double> interList = GetEquidistantList(primaryList[i - 1], primaryList[i], numberOfSecondarySubvalues);

                for (int j = 0; j < interList.Count; j++)
                {
                    if (primaryList[i - 1] < interList[j] && interList[j] < primaryList[i])
                    {
                        intList.Add(interList[j]);

                    }
                }

            }

            return intList;

        }


        #endregion Size 

        internal static bool PointInConvexPolygon(Point p, Point[] pol)
        {
            // Assuming that the points are provided in counter-clockwise order
            for (int i = 0; i < pol.Length; i++)
            {
                int iNext = (i+1) % pol.Length;
                double expX = pol[iNext].X - pol[i].X;
                double expY = pol[iNext].Y - pol[i].Y;
                // (nX, nY) is the edge direction rotated a quarter turn. A point strictly on its
                // positive side fails at once, while a product of exactly 0 counts as inside, so
                // boundary points pass. Example: the edge (0,0)→(1,0) has normal (0,1), so any
                // point with y > 0 fails. An empty polygon returns true.
                double nX = -expY;
                double nY = expX;
                double relX = p.X - pol[i].X;
                double relY = p.Y - pol[i].Y;
                double mul = nX * relX + nY * relY;
                if(mul > 0)
                    return false;
            }
                
            return true;
        }
        #region Color Manipulation

        internal static Color ColorFromString(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                try
                {
                    byte a = 0;
                    byte r = 0;
                    byte g = 0;
                    byte b = 0;

                    // "#80FF0000" gives alpha 0x80 and red 0xFF. "#RRGGBB" gets full alpha. A "#"
                    // string of any other length returns transparent black from inside the try
                    // without reaching the error report.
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
                    // Do nothing
                }
            }
            // Reached for strings without "#" and for bad hex digits caught above; the report goes
            // to the no-op handler, so the caller receives transparent black.
            ExceptionHandler(new Exception("Cannot convert '" + s + "' to Color. Only formats #AARRGGBB and #RRGGBB are supported."));
            return Color.FromArgb(0, 0, 0, 0);
        }

        #endregion


        #region Deep Clone
        /// <summary>
        /// The first public constructor is invoked with no arguments, so it must be parameterless.
        /// Collection items are cloned recursively and added to the collection the new instance
        /// already exposes. Writable UIElement-valued properties get a clone of their value. Other
        /// writable properties are copied by reference, and read-only non-collection properties are
        /// skipped.
        /// </summary>
        internal static object Clone(object obj)
        {
            PropertyInfo[] properties = obj.GetType().GetProperties();

            object clone = obj.GetType().GetConstructors()[0].Invoke(null);

            foreach (PropertyInfo pi in properties)
            {
                object value = pi.GetValue(obj, null);

                if (value != null)
                {
                    // The collection test comes before the CanWrite checks, so read-only
                    // collection properties are still copied. Items are cloned in index order and
                    // added to the collection the new instance already exposes, which keeps their
                    // order.
                    if (IsPresentationFrameworkCollection(value.GetType()))
                    {
                        object col = pi.GetValue(obj, null);
                        int n = (int)(col.GetType().GetProperty("Count").GetValue(col, null));

                        for (int i = 0; i < n; i++)
                        {
                            // Items are read through the public "Item" indexer by position and
                            // cloned recursively.
                            object v = col.GetType().GetProperty("Item").GetValue(col, new object[] { i });
                            object cloneV = Clone(v);
                            object collectionClone = pi.GetValue(clone, null);
                            collectionClone.GetType().InvokeMember(
                                   "Add",
                                   BindingFlags.InvokeMethod,
                                   null,
                                   collectionClone,
                                   new object[] { cloneV });
                        }
                    }
                    else if (value is UIElement && pi.CanWrite)
                    {
                        object pClone = Clone(value);
                        pi.SetValue(clone, pClone, null);
                    }
                    else if (pi.CanWrite)
                    {
                        // Non-UIElement values are shared by reference with the source object.
                        pi.SetValue(clone, value, null);
                    }
                }

            }
            return clone;
        }
        internal static bool IsPresentationFrameworkCollection(Type type)
        {
            if (type == typeof(object))
                return false;
            // Walks up the base types comparing name prefixes, so generic types whose Name carries
            // a suffix such as "`1" still match; the walk stops at object.
            if (type.Name.StartsWith("PresentationFrameworkCollection"))
                return true;
            return IsPresentationFrameworkCollection(type.BaseType);
        }
        #endregion

        #region Static Methods

        public static Color Highlight(Color color)
        {
            double factor = 1.2;
            double shift = 25;
            return Highlight(color, factor, shift);
        }
        public static Color Highlight(Color color, double factor, double shift)
        {
            // Each channel becomes min(255, c*factor + shift) with alpha kept. With the defaults,
            // 100 becomes 145 and 200 (giving 265) is capped at 255.
            byte r = (byte)Math.Min(255, (int)(color.R * factor + shift));
            byte g = (byte)Math.Min(255, (int)(color.G * factor + shift));
            byte b = (byte)Math.Min(255, (int)(color.B * factor + shift));
            return Color.FromArgb(color.A, r, g, b);
        }

        internal static Color Invert(Color color)
        {
            // Each color channel is subtracted from 255 and alpha is kept, so (10, 200, 255)
            // becomes (245, 55, 0).
            byte r = (byte)(0xFF - color.R);
            byte g = (byte)(0xFF - color.G);
            byte b = (byte)(0xFF - color.B);

            return Color.FromArgb(color.A, r, g, b);
        }

        #endregion
        #endregion


    }

}
