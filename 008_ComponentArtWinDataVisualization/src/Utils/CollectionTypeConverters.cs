/*
 * Converts between space-separated text and observable collections, and between text and DateTime,
 * for use through the TypeConverter mechanism. The generic base splits the input into
 * word-character tokens and passes each one to the subclass's StringToValueConvertor. It gathers
 * the results in a new ObservableCollection<T>. Going the other way, it joins each item's
 * ValueToStringConvertor text with single spaces. The double and object subclasses differ only in
 * how they turn one token into a value. The date converter tries three cultures in turn, then
 * evaluates the text as an expression that can use named day, month and year boundaries computed
 * from today, and throws FormatException if neither step yields a date.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace ComponentArt.Win.DataVisualization.Utils
{
    /// <summary>
    /// A basic collection type convertor.
    /// </summary>
    public abstract class BaseCollectionTypeConverter<T> : TypeConverter
    {
        /// <summary>
        /// Each match is a run of letters, digits, underscores, points or signs, and every other character
        /// separates items. So "100 12" and "100,12" both yield the tokens "100" and "12".
        /// </summary>
        protected static readonly Regex memberRegex = new Regex(@"[\w.+\-]+", RegexOptions.Singleline);
        /// <summary>
        /// ConvertTo appends this after every item and trims it once from the end, so the output
        /// matches the space-separated input syntax.
        /// </summary>
        protected static readonly string defaultSeparator = " ";

        /// <summary>
        /// Converts a string to the model value.
        /// </summary>
        /// <param name="s">The String</param>
        /// <returns>The converted value.</returns>
        protected abstract T StringToValueConvertor(string s);

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="sourceType">A Type that represents the type you want to convert from.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Strings are the only source type accepted here; every other type is left to the base
            // TypeConverter rules.
            if (sourceType.Equals(typeof(string)))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="destinationType">A Type that represents the type you want to convert to.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType.Equals(typeof(string)))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts the given object to the type of this converter.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">The CultureInfo.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The converted object.
        /// </returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Non-string values, including null (since "is" fails on null), fall through to the
            // base class, which throws NotSupportedException.
            if (value is string)
            {
                // Each call builds a new collection, so callers never share instances. An empty or
                // separator-only string yields an empty collection rather than null.
                ObservableCollection<T> collection = new ObservableCollection<T>();
                MatchCollection matches = memberRegex.Matches(value as string);

                foreach (Match match in matches)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(match.Value))
                        {
                            collection.Add(this.StringToValueConvertor(match.Value));
                        }
                    }
                    catch (Exception e)
                    {
                        // The original exception is kept as InnerException, and the message
                        // carries both the bad token and the full source text.
                        throw new Exception(
                            string.Format(
                            "TypeConverter: Error converting string '{0}' in the collection '{1}'.",
                            match.Value,
                            value),
                            e);
                    }
                }
                return collection;
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to.</param>
        /// <returns>
        /// An Object that represents the converted value.
        /// </returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType.Equals(typeof(string)))
            {
                // A null collection converts to a null string, not an empty one.
                if (value == null)
                {
                    return null;
                }

                StringBuilder sb = new StringBuilder();


                // The foreach casts each element to T itself, before the try block below runs, so
                // the collection must hold only values of type T.
                IEnumerable collection = value as IEnumerable;
                foreach (T item in collection)
                {
                    try
                    {
                        sb.Append(this.ValueToStringConvertor(item))
                            .Append(defaultSeparator);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(
                            string.Format(
                            "TypeConverter: Error converting value '{0}' into string.",
                            item,
                            value),
                            e);
                    }
                }

                // Drops the single trailing separator: items 100 and 12 build "100 12 ", which is
                // trimmed to "100 12". An empty collection leaves the builder empty, so the result
                // is "".
                if (sb.Length >= defaultSeparator.Length)
                {
                    sb.Remove(sb.Length - defaultSeparator.Length, defaultSeparator.Length);
                }

                return sb.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Converts a model value to a string.
        /// </summary>
        /// <param name="value">The model value.</param>
        /// <returns>A String.</returns>
        protected virtual string ValueToStringConvertor(T value)
        {
            // Writes the invariant form, which ConvertFrom reads back in any culture.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Maps strings to a collection of double, and back.
    /// </summary>
    /// <example>
    /// Syntax: 
    /// <code xml:space="preserve">
    /// width="100 12"
    /// </code>
    /// </example>
    public class DoubleCollectionTypeConverter : BaseCollectionTypeConverter<double>
    {
        /// <summary>
        /// Converts a string to the model value.
        /// </summary>
        /// <param name="s">The String</param>
        /// <returns>The converted value.</returns>
        protected override double StringToValueConvertor(string s)
        {
            // double.Parse uses the invariant culture and throws FormatException or
            // OverflowException on a bad token, which ConvertFrom then wraps.
            return double.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Maps strings to a collection of objects, and back.
    /// </summary>
    /// <example>
    /// Syntax: 
    /// <code xml:space="preserve">
    /// width="100 12"
    /// </code>
    /// </example>
    public class ObjectCollectionTypeConverter : BaseCollectionTypeConverter<object>
    {
        /// <summary>
        /// Converts a string to the model value.
        /// </summary>
        /// <param name="s">The String</param>
        /// <returns>The converted value.</returns>
        protected override object StringToValueConvertor(string s)
        {
            // Tokens are kept as strings, so "100 12" yields two string items, not numbers;
            // ConvertTo writes them back through ToString.
            return s;
        }
    }
}


namespace ComponentArt.Win.DataVisualization.Utils
{
    /// <summary>
    /// For properties of type DateTime, convert to string and back. 
    /// Attempts to parse the string value as a date time or as an expression. 
    /// Any issue with the input value will result in a FormatException, which will abort the 
    /// affected property value assignment unless the application overrides the exception.
    /// 
    /// The date parsing is culture sensitive and first attempts to use the current culture info. 
    /// If that fails, the invariant culture info is used.
    /// </summary>
    public class DateTimeTypeConverter : TypeConverter
    {
        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="sourceType">A Type that represents the type you want to convert from.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given object to the type of this converter only if the value is a string.  
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">A CultureInfo.</param>
        /// <param name="value">The Object to convert.</param>
        /// <returns>
        /// An Object that represents the converted value.
        /// </returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="FormatException"></exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only null and exact string instances take this path; any other value goes to the base
            // converter.
            if (value == null || value.GetType() == typeof(string))
            {
                string s = value as string;
                if (s == null)
                    throw new ArgumentNullException("value");

                // Attempt to parse the date time object
                DateTime dt = DateTime.MinValue;
                // First pass: read the text as plain date text, trying up to three cultures (see
                // TryParse).
                bool success = TryParse(s, culture, out dt);
                if (!success)
                {
                    // Attempt to evaluate the string as an expression that yields a DateTime
                    object expressionResult = null;
                    // A new evaluator is created only when the plain parse fails. Its exceptions
                    // are swallowed, so any evaluation error ends in the same FormatException
                    // below.
                    ComponentArt.Win.DataVisualization.CalcEngine.ExpressionEvaluator e = new ComponentArt.Win.DataVisualization.CalcEngine.ExpressionEvaluator();
                    try
                    {
                        // The context supplies named dates such as StartOfMonth, so the text may
                        // refer to those names.
                        expressionResult = e.Evaluate(s, GetExpressionEvaluationContext());
                    }
                    catch { }

                    // If the expression result can be converted to a DateTime, we're OK with that,
                    // treating it as if the user simply entered a date time value.
                    if (expressionResult != null)
                    {
                        if (expressionResult is DateTime)
                        {
                            dt = (DateTime)expressionResult;
                            success = true;
                        }
                        else if (expressionResult is string)
                        {
                            // Evaluating a string expression might result in a date time in string form
                            success = TryParse(expressionResult as string, culture, out dt);
                        }
                    }

                    // Reached when neither the parse nor the expression produced a date, including
                    // when the evaluator threw or returned some other type, such as a number.
                    if (!success)
                        throw new FormatException("value");
                }

                // Returned boxed; a failed conversion never returns DateTime.MinValue, because it
                // throws first.
                return dt;
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Builds a new lookup of eighteen named DateTime values, all derived from DateTime.Today
        /// at call time, so the same text can convert to different dates on different days.
        /// </summary>
        private ComponentArt.Win.DataVisualization.CalcEngine.ExpressionEvaluationContext GetExpressionEvaluationContext()
        {
            ComponentArt.Win.DataVisualization.CalcEngine.ExpressionEvaluationContext ctx = new ComponentArt.Win.DataVisualization.CalcEngine.ExpressionEvaluationContext(null);

            // Today is read once, so every name comes from the same day even if the clock passes
            // midnight while the context is being built.
            DateTime today = DateTime.Today;

            ctx.Add("StartOfDay", today.StartOfDay());
            ctx.Add("EndOfDay", today.EndOfDay());
            ctx.Add("StartOfPreviousDay", today.StartOfPreviousDay());
            ctx.Add("EndOfPreviousDay", today.EndOfPreviousDay());
            ctx.Add("StartOfNextDay", today.StartOfNextDay());
            ctx.Add("EndOfNextDay", today.EndOfNextDay());

            ctx.Add("StartOfMonth", today.StartOfMonth());
            ctx.Add("EndOfMonth", today.EndOfMonth());
            ctx.Add("StartOfPreviousMonth", today.StartOfPreviousMonth());
            ctx.Add("EndOfPreviousMonth", today.EndOfPreviousMonth());
            ctx.Add("StartOfNextMonth", today.StartOfNextMonth());
            ctx.Add("EndOfNextMonth", today.EndOfNextMonth());

            ctx.Add("StartOfYear", today.StartOfYear());
            ctx.Add("EndOfYear", today.EndOfYear());
            ctx.Add("StartOfPreviousYear", today.StartOfPreviousYear());
            ctx.Add("EndOfPreviousYear", today.EndOfPreviousYear());
            ctx.Add("StartOfNextYear", today.StartOfNextYear());
            ctx.Add("EndOfNextYear", today.EndOfNextYear());

            return ctx;
        }

        /// <summary>
        /// Tries the supplied culture's date format, then the current culture, then the invariant
        /// culture, and stops at the first success. For example, a day-first string that fails
        /// under a month-first culture may still succeed in a later pass.
        /// </summary>
        private bool TryParse(string value, CultureInfo culture, out DateTime result)
        {
            result = DateTime.MinValue;
            bool success = false;
            // A null culture skips the first pass rather than throwing.
            if (culture != null)
            {
                success = DateTime.TryParse(value, (System.Globalization.DateTimeFormatInfo)culture.GetFormat(typeof(System.Globalization.DateTimeFormatInfo)), System.Globalization.DateTimeStyles.None, out result);
            }

            if (!success)
            {
                // This overload parses with the current culture.
                success = DateTime.TryParse(value, out result);
            }

            if (!success)
            {
                // The invariant culture is the last resort, so culture-independent text can still
                // parse.
                success = DateTime.TryParse(value, (System.Globalization.DateTimeFormatInfo)CultureInfo.InvariantCulture.GetFormat(typeof(System.Globalization.DateTimeFormatInfo)), System.Globalization.DateTimeStyles.None, out result);
            }
            // On failure, result is DateTime.MinValue, which ConvertFrom ignores because success
            // is false.
            return success;
        }

        /// <summary>
        /// Returns whether this converter can convert the object to the specified type, using the specified context.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="destinationType">A Type that represents the type you want to convert to.</param>
        /// <returns>
        /// true if this converter can perform the conversion; otherwise, false.
        /// </returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An ITypeDescriptorContext that provides a format context.</param>
        /// <param name="culture">A CultureInfo. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The Object to convert.</param>
        /// <param name="destinationType">The Type to convert the value parameter to.</param>
        /// <returns>
        /// An Object that represents the converted value.
        /// </returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Unboxes a DateTime; any other value, including null, gives an empty nullable,
                // which is rejected.
                DateTime? dt = value as DateTime?;
                if (!dt.HasValue)
                    throw new NotSupportedException();

                // The nullable's ToString gives the DateTime's default format in the current
                // culture, which the current-culture pass of ConvertFrom can read back.
                return dt.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
