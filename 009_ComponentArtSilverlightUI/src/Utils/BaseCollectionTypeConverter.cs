/*
 * Converts between a text list and an ObservableCollection<T>, where a subclass supplies only the
 * per-member parse in StringToValueConvertor. ConvertFrom splits the string with memberRegex and
 * parses each member in order. ConvertTo writes each member with ValueToStringConvertor and joins
 * them with one space, so the output splits back the same way. For example, an int subclass reads
 * "1, 2 3" as 1, 2, 3 and writes it back as "1 2 3".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;


namespace ComponentArt.Silverlight.UI.Utils
{
    public abstract class BaseCollectionTypeConverter<T> : TypeConverter
    {
        protected abstract T StringToValueConvertor(string s);

        /// <summary>
        /// Only string sources are claimed here; every other source type is left to the base
        /// converter's answer.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType.Equals(typeof(String)))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(
          ITypeDescriptorContext context,
          Type destinationType)
        {
            if (destinationType.Equals(typeof(String)))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                ObservableCollection<T> collection = new ObservableCollection<T>();
                // Any run of spaces or commas separates members. For example, "1 2,3" gives
                // "1", "2", "3", and "1.5" stays one member.
                MatchCollection collectionMembers = memberRegex.Matches(value as string);

                foreach (Match collectionMemberMatch in collectionMembers)
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(collectionMemberMatch.Value))
                        {
                            // Members are parsed and added in the order they appear. The first
                            // failure stops the conversion, and no partial collection is returned.
                            collection.Add(StringToValueConvertor(collectionMemberMatch.Value));
                        }
                    }
                    catch (Exception e)
                    {
                        // The wrapper names both the failing member and the whole input, and keeps
                        // the subclass's exception as the inner exception.
                        throw new Exception(String.Format("TypeConverter: Error converting string '{0}' in the collection '{1}'.", collectionMemberMatch.Value, (value as string)), e);
                    }
                }
                return collection;
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType.Equals(typeof(String)))
            {
                // A null collection converts to null, not to an empty string.
                if (value == null)
                {
                    return null;
                }
                StringBuilder sb = new StringBuilder();
                IEnumerable collection = value as IEnumerable;
                foreach (T valueMember in collection)
                {
                    try
                    {
                        sb.Append(ValueToStringConvertor(valueMember)).Append(defaultSeparator);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(String.Format("TypeConverter: Error converting value '{0}' into string.", valueMember, value), e);
                    }
                }

                // Every member is followed by a separator, so the last one is removed: 1 and 2
                // build "1 2 " and return "1 2". An empty collection appends nothing, so its
                // length stays 0 and it returns an empty string.
                if (sb.Length >= defaultSeparator.Length)
                {
                    sb.Remove(sb.Length - defaultSeparator.Length, defaultSeparator.Length);
                }
                return sb.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        protected virtual string ValueToStringConvertor(T value)
        {
            // Writes the invariant form, so a double keeps its point in any culture. Override this
            // when that text contains spaces or commas, because ConvertFrom would split on them.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A member is each maximal run of characters that are neither whitespace nor commas, so
        /// repeated separators never yield empty members. Because the field is static in a generic
        /// type, there is one instance per T.
        /// </summary>
        protected readonly static Regex memberRegex = new Regex(@"[^\s,]+", RegexOptions.Singleline);
        protected readonly static string defaultSeparator = " ";
    }
}
