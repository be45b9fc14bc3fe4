/*
 * Provides shared helpers for WPF chart controls: reflection-based cloning of dependency objects,
 * lazy depth-first and breadth-first walks over tree-shaped data, an attached Tag value, and two
 * template exceptions. It also holds a sample chart data record whose Date can be set from a
 * slash-separated string, and a set of IValueConverter classes used by bindings. The helpers are
 * static and share no state. The converters keep no per-call state, so one instance can serve many
 * bindings. The Thickness and CornerRadius converters apply the same single, pair and quad pattern
 * logic to different target types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Threading;
using System.Globalization;

namespace ComponentArt.Win.DataVisualization.Utils
{
    public static class Tools
    {
        /// <summary>
        /// Copies each value into a new collection, so adding to or removing from the copy leaves
        /// the source untouched; a null source gives null and an empty source gives an empty
        /// collection.
        /// </summary>
        public static DoubleCollection duplicate(this DoubleCollection source)
        {
            if (source == null) return null;
            DoubleCollection d = new DoubleCollection();
            foreach (double i in source)
            {
                double c = i;
                d.Add(c);

            }
            return d;

        }

        /// <summary>
        /// First tries the image's string form as an absolute URI; if that fails, it falls back to
        /// the BitmapImage URI, and the cast there throws InvalidCastException for any other image
        /// type.
        /// </summary>
        public static Uri UriSource(this ImageSource img) 
        {
            if (img == null) return null;
            try
            {
                return new Uri(img.ToString(), UriKind.Absolute);
            }
            catch
            {
                return ((BitmapImage)img).UriSource;
            }
        }
        
        /// <summary>
        /// Returns the application's main window, so the result is null while no main window has
        /// been set.
        /// </summary>
        public static FrameworkElement GetRootVisual()
        {
            return Application.Current.MainWindow;
        }

        /// <summary>
        /// Outcomes: a null icon gives null, a null base gives the icon itself, and a non-null base
        /// with a non-empty icon URI string or no icon URI at all also gives the icon itself; a base
        /// with an empty icon string gives null.
        /// </summary>
        public static ImageSource GetEffectiveIconSource(this ImageSource iconSource, Uri baseIconSource)
        {
            if (iconSource == null)
                return null;
            ImageSource effectiveIconSource = null;
            if (baseIconSource != null) {
                String baseIconSourceString = baseIconSource.OriginalString;
                Uri iconSourceUri = iconSource.UriSource();
                if (iconSourceUri == null)
                    return iconSource;
                String iconSourceString = iconSourceUri.ToString();
                if (iconSourceString.Length > 0) {
                    if ((baseIconSourceString[baseIconSourceString.Length - 1] != '/') && (iconSourceString[0] != '/'))
                        baseIconSourceString += '/';
                    return iconSource;
                }
            }
            else {
                effectiveIconSource = iconSource;
            }
            return effectiveIconSource;
        }

        /// <summary>
        /// Creates the copy with Activator.CreateInstance, so the runtime type needs a public
        /// parameterless constructor. Dependency properties are found as public static fields on
        /// each class from the runtime type upward; the walk stops before the class that derives
        /// directly from DependencyObject, so fields declared there are not visited. With deep
        /// true, a value that is itself a DependencyObject is cloned recursively; otherwise the
        /// non-null value is assigned by reference, so both objects share it.
        /// </summary>
        public static T Clone<T>(this T source, bool deep) where T : DependencyObject
        {
            Type objectType = source.GetType();
            T clone = (T)Activator.CreateInstance(objectType);

            #region Copy dependency properties
            Type type = objectType;
            while (type.BaseType != typeof(DependencyObject))
            {
                FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
                for (int i = 0; i < fields.Length; ++i)
                {
                    DependencyProperty dp = fields[i].GetValue(source) as DependencyProperty;
                    // NameProperty is never copied, so the clone carries no name.
                    if (dp != null && fields[i].Name != "NameProperty")
                    {
                        DependencyObject childSource = source.GetValue(dp) as DependencyObject;
                        if (childSource != null && deep)
                        {
                            var childClone = childSource.Clone(true);
                            clone.SetValue(dp, childClone);
                        }
                        else if (fields[i].Name != "CountProperty" && fields[i].Name != "GeometryTransformProperty"
                            && fields[i].Name != "ActualWidthProperty" && fields[i].Name != "ActualHeightProperty"
                            && fields[i].Name != "MaxWidthProperty" && fields[i].Name != "MaxHeightProperty"
                            && fields[i].Name != "StyleProperty" && fields[i].Name != "PixelWidthProperty"
                            && fields[i].Name != "PixelHeightProperty"
                        && source.GetValue(dp) != null)
                        {
                            clone.SetValue(dp, source.GetValue(dp));
                        }
                    }
                }
                type = type.BaseType;
            }

            PropertyInfo[] infos = objectType.GetProperties();
            for (int i = 0; i < infos.Length; ++i)
            {
                if (infos[i].Name != "Name" &&
                    infos[i].Name != "Parent" &&
                    infos[i].CanRead &&
                    infos[i].CanWrite &&
                    !infos[i].PropertyType.IsArray &&
                    !infos[i].PropertyType.IsSubclassOf(typeof(DependencyObject)) &&
                    infos[i].GetIndexParameters().Length == 0 &&
                    infos[i].GetValue(source, null) != null &&
                    infos[i].GetValue(source, null) != (object)0 &&
                    infos[i].GetValue(source, null) != (object)0.0 &&
                    infos[i].GetValue(source, null) != (object)0f)
                {
                    if (infos[i].GetValue(source, null) != null)
                        infos[i].SetValue(clone, infos[i].GetValue(source, null), null);
                }
                else if (infos[i].PropertyType.GetInterface("IList", true) != null)
                {
                    int count = (int)infos[i].PropertyType.InvokeMember("get_Count",
                            BindingFlags.InvokeMethod,
                            null,
                              infos[i].GetValue(source, null),
                              null);
                    for (int n = 0; n < count; n++)
                    {
                        object v = infos[i].PropertyType.InvokeMember("get_Item",
                            BindingFlags.InvokeMethod,
                            null,
                            infos[i].GetValue(source, null),
                            new object[] { n });

                        object o = v;
                        DependencyObject childSource = v as DependencyObject;
                        if (childSource != null && deep)
                        {
                            o = childSource.Clone(true);
                        }

                        infos[i].PropertyType.InvokeMember("Add",
                           BindingFlags.InvokeMethod,
                           null,
                           infos[i].GetValue(clone, null),
                          new object[] { o });
                    }
                }
            }
            #endregion
            return clone;
        }

        /// <summary>
        /// Round-trips the object graph through BinaryFormatter in memory, giving a fully
        /// independent copy. Every object in the graph must be serializable, or Serialize throws.
        /// </summary>
        public static T DeepClone<T>(T from)
        {
            using (var stream = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(stream, from);
                stream.Position = 0;
                var to = binaryFormatter.Deserialize(stream);
                return (T)to;
            }
        }

        /// <summary>
        /// Scans pairs in dictionary enumeration order and counts matching values; skip says how
        /// many matches to pass first. For example, if values A, B, A appear in that order, skip 0
        /// returns the key of the first A and skip 1 returns the key of the second. Fewer matches
        /// than skip+1 gives default(T).
        /// </summary>
        public static T KeyFromValue<T,T1> (this Dictionary<T,T1> dict, T1 value, int skip)
        {
            foreach (KeyValuePair<T, T1> kPair in dict)
            {
                if (kPair.Value.Equals(value))
                {
                    skip--;
                    if (skip < 0)
                    { 
                        return kPair.Key;
                    }
                }
            }
            return default(T);

        }

        public static T KeyFromValue<T, T1>(this Dictionary<T, T1> dict, T1 value)
        {
            return dict.KeyFromValue<T, T1>(value, 0);
        }

        /// <summary>
        /// Returns the delegate unchanged; wrapping a lambda this way gives it the concrete Action
        /// type where a plain Delegate parameter would not accept a bare lambda.
        /// </summary>
        public static Action Action(Action d)
        {
            return d;
        }

        #region "CodeBase"
        /// <summary>
        /// Under browser hosting this is the deployment URI from BrowserInteropHelper; otherwise it
        /// is the entry assembly's CodeBase location as a URI.
        /// </summary>
        public static Uri ApplicationSource
        {
            get
            {
                if (BrowserInteropHelper.IsBrowserHosted)
                {
                    return BrowserInteropHelper.Source;
                }
                return new Uri(Assembly.GetEntryAssembly().GetName().CodeBase);
            }
        }
        #endregion
        #region "Tagging Utilities"

        /// <summary>
        /// Attached property registered with no metadata, so an unset or cleared Tag reads back as
        /// null.
        /// </summary>
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(Tools), null);

        /// <summary>
        /// Null clears the local value instead of storing null, which also lets styles or inherited
        /// values for Tag show through again.
        /// </summary>
        public static void SetTag(DependencyObject obj, object value)
        {
            if (value != null)
                obj.SetValue(TagProperty, value);
            else
                obj.ClearValue(TagProperty);
        }

        public static object GetTag(DependencyObject obj)
        {
            return obj.GetValue(TagProperty);
        }
        #endregion

        #region Debug Print to console
        /// <summary>
        /// Debug.WriteLine is conditional on DEBUG, so these calls produce output only in builds of
        /// this assembly that define DEBUG; the arguments fill the composite-format placeholders in
        /// format.
        /// </summary>
        public static void DebugPrint(string format, object arg0)
        {
            Debug.WriteLine(format, arg0);
        }

        public static void DebugPrint(string format, object arg0, object arg1)
        {
            Debug.WriteLine(format, arg0, arg1);
        }

        public static void DebugPrint(string format, object arg0, object arg1, object arg2)
        {
            Debug.WriteLine(format, arg0, arg1, arg2);
        }

        public static void DebugPrint(string format, object arg0, object arg1, object arg2, object arg3)
        {
            Debug.WriteLine(format, arg0, arg1, arg2, arg3);
        }

        public static void DebugPrint(string format, object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            Debug.WriteLine(format, arg0, arg1, arg2, arg3, arg4);
        }
        #endregion Debug Print to console

        #region Recursive visual enumerable
        /// <summary>
        /// Yields a pre-order walk without recursion. Each node's children are pushed in reverse so
        /// they pop in their original order. For example, roots A, B with A having A1, A2 yield A,
        /// A1, A2, B. The walk is lazy: collection is called on a node only after that node has
        /// been yielded. It must return a non-null sequence and the data must have no cycles, or
        /// the walk never ends.
        /// </summary>
        public static IEnumerable<T> WalkHierarchyDepthFirst<T>(this IEnumerable<T> root, Func<T, IEnumerable<T>> collection)
        {
            Stack<T> stack;
            // A null root yields an empty sequence; because this is an iterator, the check runs on
            // the first MoveNext, not at the call.
            if (root != null)
            {
                stack = new Stack<T>(root.Cast<T>().Reverse());

                while (stack.Count > 0)
                {
                    T node = stack.Pop();
                    yield return node;

                    foreach (T n in collection(node).Cast<T>().Reverse())
                    {
                        stack.Push(n);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Level-order counterpart of the depth-first walk using a queue: the same example yields
        /// A, B, A1, A2. The same non-null and no-cycle requirements on collection apply.
        /// </summary>
        public static IEnumerable<T> WalkHierarchyBreadthFirst<T>(this IEnumerable<T> root, Func<T, IEnumerable<T>> collection)
        {
            Queue<T> queue;
            if (root != null)
            {
                queue = new Queue<T>(root);

                while (queue.Count > 0)
                {
                    T node = queue.Dequeue();
                    yield return node;

                    foreach (T n in collection(node))
                    {
                        queue.Enqueue(n);
                    }
                }
            }

        }
    }

    public class MissingTemplateException : Exception
    {
        public MissingTemplateException () : base() {} 
        /// <summary>
        /// Wraps the given template child name in a fixed sentence.
        /// </summary>
        public MissingTemplateException (string templateChildName) :
            base(String.Format("Template '{0}' is missing from XAML.", templateChildName)) {} 

        /// <summary>
        /// With fullMessage true, the argument is used verbatim as the message instead of being
        /// treated as a template child name.
        /// </summary>
        public MissingTemplateException(string templateChildName, bool fullMessage) :
            base(fullMessage == false ? String.Format("Template '{0}' is missing from XAML.", templateChildName) : templateChildName) { } 
    }

    public class InvalidTemplateException : Exception
    {
        public InvalidTemplateException(string message) :
            base(message) { }
    }

    public class DemoDataValue
    {
        /// <summary>
        /// The type converter lets a XAML string attribute such as a slash-separated date set this
        /// DateTime.
        /// </summary>
        [TypeConverter(typeof (TestDTimeConverter))]
        public DateTime Date { get; set; }
        public string Label { get; set; }
        public string X { get; set; }
        public double Y { get; set; }
        public double Y2 { get; set; }
        public double Z { get; set; }
        public double From { get; set; }
        public double To { get; set; }

        public double Open { get; set; }
        public double Close { get; set; }
        public double High { get; set; }
        public double Low { get; set; }

        public int Volume { get; set; }

        /// <summary>
        /// Produces "X = Y" using the current culture for Y, e.g. X "A" and Y 2.5 give "A = 2.5".
        /// </summary>
        public override string ToString()
        {
            return X + " = " + Y.ToString();
        }
    }

    public class TestDTimeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Reads a string as month/day/year tokens in that order. Any parse failure gives null
        /// instead of an exception: a missing token, a non-numeric token, or a day or month out of
        /// range. Non-string input goes to the base converter.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(string))
            {
                string[] tokens = ((string)value).Split('/');
                object theDateTime;
                try
                {
                    int x = int.Parse(tokens[0]);
                    int y = int.Parse(tokens[1]);
                    int z = int.Parse(tokens[2]);
                    theDateTime = new DateTime(z, x, y);
                }
                catch
                {
                    theDateTime = null;
                }
                return theDateTime;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }


    public class DemoDataValues : Collection<DemoDataValue>
    {
        public DemoDataValues()
        { }
    }

    public class ConvertToThickness : IValueConverter
    {
        private static readonly Regex quadValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.Singleline);
        private static readonly Regex doubleValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.Singleline);
        private static readonly Regex singleValueRegex = new Regex(@"^(-?\d*\.?\d*)$", RegexOptions.Singleline);
        private static readonly Regex whitespaceRegex = new Regex(@"\s*", RegexOptions.Singleline);

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness t = new Thickness();
            MatchCollection m;
            string expression = value.ToString();
            // Remove the whitespace.
            expression = whitespaceRegex.Replace(expression, "");
            if (singleValueRegex.IsMatch(expression))
            {
                m = singleValueRegex.Matches(expression);
                t = new Thickness(System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value,culture));
            }
            else if (quadValueRegex.IsMatch(expression))
            {
                m = quadValueRegex.Matches(expression);
                t = new Thickness(System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value,culture),
                    System.Convert.ToDouble(m[0].Groups[2].Captures[0].Value,culture),
                    System.Convert.ToDouble(m[0].Groups[3].Captures[0].Value,culture),
                    System.Convert.ToDouble(m[0].Groups[4].Captures[0].Value,culture));
            }
            else if (doubleValueRegex.IsMatch(expression))
            {
                m = doubleValueRegex.Matches(expression);
                t = new Thickness(System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[2].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[2].Captures[0].Value, culture));
            }
            else
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + "\" to Thickness");
            }

            return t;
        }

        /// <summary>
        /// Returns only the Thickness string form; it does not rebuild the original comma
        /// expression.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }
    }

    public class ConvertToCornerRadius : IValueConverter
    {
        private static readonly Regex quadValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.Singleline);
        private static readonly Regex doubleValueRegex = new Regex(@"^(-?\d*\.?\d*),(-?\d*\.?\d*)$", RegexOptions.Singleline);
        private static readonly Regex singleValueRegex = new Regex(@"^(-?\d*\.?\d*)$", RegexOptions.Singleline);
        private static readonly Regex whitespaceRegex = new Regex(@"\s*", RegexOptions.Singleline);

        /// <summary>
        /// Same parsing as ConvertToThickness. A pair "1,2" becomes top-left 1, top-right 2,
        /// bottom-right 1, bottom-left 2, so diagonal corners match.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CornerRadius t = new CornerRadius();
            MatchCollection m;
            string expression = value.ToString();
            // Remove the whitespace.
            expression = whitespaceRegex.Replace(expression, "");
            if (singleValueRegex.IsMatch(expression))
            {
                m = singleValueRegex.Matches(expression);
                t = new CornerRadius(System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value, culture));
            }
            else if (quadValueRegex.IsMatch(expression))
            {
                m = quadValueRegex.Matches(expression);
                t = new CornerRadius(System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[2].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[3].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[4].Captures[0].Value, culture));
            }
            else if (doubleValueRegex.IsMatch(expression))
            {
                m = doubleValueRegex.Matches(expression);
                t = new CornerRadius(System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[2].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[1].Captures[0].Value, culture),
                    System.Convert.ToDouble(m[0].Groups[2].Captures[0].Value, culture));
            }
            else
            {
                throw new NotSupportedException("Cannot convert \"" + value.ToString() + "\" to CornerRadius");
            }

            return t;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }
    }

    public class ColorToSolidColorBrush : IValueConverter
    {
        /// <summary>
        /// Only a boxed Color is accepted; any other value throws NotSupportedException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Color)
            {
                return new SolidColorBrush((Color)value);
            }

            throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to SolidColorBrush because it is not a color.");
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((SolidColorBrush)value).Color;
        }
    }

    public class StringToColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                // ColorConverter accepts known colour names and # hex forms; any other string
                // throws FormatException.
                Color c = (Color)ColorConverter.ConvertFromString((string)value);
                return c;
            }
            throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to SolidColorBrush because it is not a color.");
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// Converts into   18.8k
    /// </summary>
    public class KMGTValueConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Defaults: the plain number for positives, a leading negative sign for negatives, and
        /// suffixes for thousands upward.
        /// </summary>
        public KMGTValueConverter()
        {
            PositivePattern = "n";
            NegativePattern = "-n";
            Suffix = "KMGTP";
        }

        public string PositivePattern { get; set; }
        public string NegativePattern { get; set; }
        /// <summary>
        /// Culture name used for formatting; left null or empty, the binding's culture is used.
        /// </summary>
        public string Culture { get; set; }
        /// <summary>
        /// Each character is one suffix step of 1000, in order.
        /// </summary>
        public string Suffix { get; set; }


        /// <summary>
        /// Divides by 1000 until the value is below 1000, or until it reaches the "T" step, where
        /// it stops regardless of size. For example, 18800 becomes 18.8 at "K" and formats as
        /// "18.800". Up to three trailing zeros are removed, then a trailing decimal separator,
        /// giving "18.8K". 100 gives "100.000", then "100." and finally "100", since only three
        /// zeros are removed. For -1500, the sign is dropped and NegativePattern is used, giving
        /// "-1.5K" with the culture's negative sign. Only string targets are supported.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(string)) 
                throw new NotImplementedException();
            decimal d = System.Convert.ToDecimal(value);
            String p = PositivePattern;
            if (d < 0) {
                d = -d; p = NegativePattern;
            }
            CultureInfo pculture = (String.IsNullOrEmpty(Culture)) ? culture : new CultureInfo(Culture);
            String dec = pculture.NumberFormat.NumberDecimalSeparator;
            // Slot 0 holds an empty suffix, so values under 1000 get no letter.
            String[] SUF = new String[Suffix.Length+1];
            SUF[0] = "";
            for(int i = 0; i < Suffix.Length; i++)
                SUF[i+1] = Suffix.Substring(i,1);
            String str = "";
            for (int i = 0; i < SUF.Length; i++) {
                if (d < 1000m || SUF[i] == "T") {
                    str = d.ToString("N3",pculture);
                    for (int n = 0; n < 3; n++) if (str.EndsWith("0")) str = str.Substring(0,str.Length - 1);
                    if (str.EndsWith(dec)) str = str.Substring(0,str.Length - dec.Length);
                    str += SUF[i]; break;
                }
                d = d / 1000;
            }
            // In the pattern, $ becomes the currency symbol, - becomes the culture's negative
            // sign, and n becomes the formatted number.
            p = p.Replace("$",pculture.NumberFormat.CurrencySymbol);
            p = p.Replace("-",pculture.NumberFormat.NegativeSign);
            p = p.Replace("n",str);
            return p;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    } 

    public class ConvertToVisibility : IValueConverter
    {
        /// <summary>
        /// For a string, only the exact text "Collapsed" collapses; every other string, including
        /// "Hidden", gives Visible. For a bool, true gives Visible and false gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                if (value.ToString() == "Collapsed")
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
            if (value is bool)
            {
                if ((bool)value == true)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            if (value is bool?)
            {
                bool? v = value as bool?;
                if (v.HasValue && v == true)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
            throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to Visibility because it is not a string.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((Visibility)value).ToString();
        }
    }

    public class ConvertToFontFamily : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The string is used as a font family name or a comma-separated fallback list; no
            // lookup happens here.
            if (value is string)
            {
                return new System.Windows.Media.FontFamily((string)value);
            }
            throw new NotSupportedException("Cannot convert \"" + value.ToString() + " to FontFamily because it is not a string.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((FontFamily)value).Source.ToString();
        }
    }

    public class DetachFromVisualTree : IValueConverter
    {
        /// <summary>
        /// Hands the value to Visual.DetachFromVisualTree as a FrameworkElement, so a value of
        /// another type is passed as null; the same value is then returned unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visual.DetachFromVisualTree(value as FrameworkElement);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class StringFormatConverter : IValueConverter
    {
        /// <summary>
        /// Null gives an empty string and a missing parameter gives ToString(). A parameter wrapped
        /// in braces, such as "{0:C}", is used as the whole format. Otherwise the parameter is
        /// treated as a format specifier: "N2" becomes "{0:N2}", so 3.14159 gives "3.14".
        /// string.Format runs without a provider, so the current thread culture applies, not the
        /// binding culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            if (parameter == null)
                return value.ToString();

            string strParam = parameter.ToString();
            if (strParam.StartsWith("{") && strParam.EndsWith("}"))
                return string.Format(strParam, value);

            return string.Format(string.Format("{{0:{0}}}", strParam), value);
        }

        /// <summary>
        /// Returns null, so two-way bindings push null back to the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
