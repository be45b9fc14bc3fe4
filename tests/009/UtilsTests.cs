/*
 * Exercises part 009's helpers on plain objects: Hashtable.ToObject builds a runtime type with one
 * property per key, NodeMap keeps its argument order, and the date and collection type converters
 * are checked under fixed and switched cultures. The WcfServiceDataProvider case builds an
 * uninitialized provider and fills by reflection the two private ObjectDataProvider fields its
 * query reads. It then calls the non-public BeginQuery twice against a fake proxy. Tests that
 * switch Thread.CurrentCulture restore it in a finally block, so later tests on the same thread
 * see the original culture.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ComponentArt.Silverlight.Data;
using ComponentArt.Silverlight.UI.Utils;
using Xunit;

namespace Tests.P009
{
    // Part 009's binding helpers and type converters that run without PresentationCore.
    public class UtilsTests
    {
        [Fact]
        public void DictionaryToObject_builds_an_object_with_a_property_per_key()
        {
            // A string, a double and a null: the null value must still get a property of its own.
            var values = new Hashtable { { "Name", "North" }, { "Sales", 42.5 }, { "Note", null } };

            object row = values.ToObject("row");

            Assert.Equal("North", row.GetType().GetProperty("Name").GetValue(row, null));
            Assert.Equal(42.5, row.GetType().GetProperty("Sales").GetValue(row, null));
            // The property takes its type from the value, so 42.5 gives a double property rather
            // than an object one.
            Assert.Equal(typeof(double), row.GetType().GetProperty("Sales").PropertyType);
            Assert.Null(row.GetType().GetProperty("Note").GetValue(row, null));
        }

        [Fact]
        public void DictionaryToObject_reuses_the_type_for_the_same_keys()
        {
            // Both dictionaries have the key Name and the name item, so the second call gets the
            // type built by the first; only the values differ.
            object first = new Hashtable { { "Name", "North" } }.ToObject("item");
            object second = new Hashtable { { "Name", "South" } }.ToObject("item");

            Assert.Same(first.GetType(), second.GetType());
            // The shared type does not share data: the second instance reads back its own value,
            // South.
            Assert.Equal("South", second.GetType().GetProperty("Name").GetValue(second, null));
        }

        [Fact]
        public void DictionaryToObject_rejects_a_key_that_is_not_a_name()
        {
            // "2nd" starts with a digit and cannot be a property name, so ToObject throws
            // ArgumentException instead of building a type.
            Assert.Throws<ArgumentException>(() => new Hashtable { { "2nd", 1 } }.ToObject("bad"));
        }

        [Fact]
        public void NodeMap_constructor_takes_To_before_From()
        {
            // The first argument becomes To and the second From.
            var map = new NodeMap("Text", "title");

            Assert.Equal("Text", map.To);
            Assert.Equal("title", map.From);
        }

        [Fact]
        public void DateTimeTypeConverter_reads_US_dates_and_writes_the_callers_culture()
        {
            var converter = new DateTimeTypeConverter();

            // The text is read as month/day/year whatever culture is passed, and the surrounding
            // spaces are trimmed, so this is 4 March 2010 at 13:30 even under de-DE.
            var date = (DateTime)converter.ConvertFrom(null, new CultureInfo("de-DE"), " 3/4/2010 1:30 PM ");

            Assert.Equal(new DateTime(2010, 3, 4, 13, 30, 0), date);
            // Writing does use the passed culture: de-DE gives day.month.year and a 24-hour time
            // without seconds.
            Assert.Equal("04.03.2010 13:30", converter.ConvertTo(null, new CultureInfo("de-DE"), date, typeof(string)));
            // Read as month/day, 31/12/2010 has month 31, so it fails with ArgumentException.
            Assert.Throws<ArgumentException>(() => converter.ConvertFrom(null, CultureInfo.InvariantCulture, "31/12/2010"));
        }

        [Fact]
        public void Collection_converters_split_on_spaces_and_commas_and_join_with_spaces()
        {
            // Commas and spaces both separate members, so "1.5, -2 3" gives three doubles.
            var doubles = (ObservableCollection<double>)new DoubleCollectionTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "1.5, -2 3");
            var objects = new ObjectCollectionTypeConverter();

            Assert.Equal(new[] { 1.5, -2, 3 }, doubles.ToArray());
            // A round trip: "a,b" reads as two objects, which are written back joined by a single
            // space.
            Assert.Equal("a b", objects.ConvertTo(null, CultureInfo.InvariantCulture, objects.ConvertFrom(null, CultureInfo.InvariantCulture, "a,b"), typeof(string)));
            Assert.Equal("", objects.ConvertTo(null, CultureInfo.InvariantCulture, new ObservableCollection<object>(), typeof(string)));
        }

        [Fact]
        public void DoubleCollectionTypeConverter_reads_and_writes_points_where_the_culture_uses_commas()
        {
            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal separator; with the thread culture set to it,
                // "0.5 1.5" must still read as two doubles.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var doubles = (ObservableCollection<double>)new DoubleCollectionTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "0.5 1.5");

                Assert.Equal(new[] { 0.5, 1.5 }, doubles.ToArray());

                // What ConvertTo writes there reads back as the same doubles.
                var converter = new DoubleCollectionTypeConverter();
                // Whatever separator ConvertTo writes under this culture, ConvertFrom must split
                // on it and parse 1.5 and -2.25 back.
                object text = converter.ConvertTo(null, CultureInfo.InvariantCulture, new ObservableCollection<double> { 1.5, -2.25 }, typeof(string));
                Assert.Equal(new[] { 1.5, -2.25 }, ((ObservableCollection<double>)converter.ConvertFrom(null, CultureInfo.InvariantCulture, text)).ToArray());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void DoubleCollectionTypeConverter_names_the_member_it_cannot_read()
        {
            // Assert.Throws matches the exact type, so the bad member "x" must come out as a plain
            // Exception. That exception quotes 'x' in its message and wraps the parser's
            // FormatException.
            var error = Assert.Throws<Exception>(() => new DoubleCollectionTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, "1 x"));
            Assert.Contains("'x'", error.Message);
            Assert.IsType<FormatException>(error.InnerException);
        }

        public class FakeProxy
        {
            public event EventHandler<EventArgs> GetDataCompleted;
            public void GetDataAsync() { }
            /// <summary>
            /// GetInvocationList on an event with no handlers throws NullReferenceException, so
            /// reading this also proves that a handler was attached.
            /// </summary>
            public int Listeners { get { return GetDataCompleted.GetInvocationList().Length; } }
        }

        [Fact]
        public void WcfServiceDataProvider_listens_once_for_the_replies_of_several_queries()
        {
            // The provider's base constructor needs WPF, which Mono lacks: it is left unconstructed
            // and given only the fields its query reads.
            var provider = (WcfServiceDataProvider)FormatterServices.GetUninitializedObject(typeof(WcfServiceDataProvider));
            // On an uninitialized object both fields are null; BeginQuery reads them, so each gets
            // an empty value here.
            typeof(ObjectDataProvider).GetField("instanceLock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(provider, new object());
            typeof(ObjectDataProvider).GetField("methodParams", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(provider, new ObservableCollection<object>());
            var proxy = new FakeProxy();
            provider.ObjectInstance = proxy;
            provider.MethodName = "GetData";
            MethodInfo beginQuery = typeof(WcfServiceDataProvider).GetMethod("BeginQuery", BindingFlags.NonPublic | BindingFlags.Instance);

            // Two queries in a row; the single listener asserted below shows the second query does
            // not attach another handler, which would deliver each reply twice.
            beginQuery.Invoke(provider, null);
            beginQuery.Invoke(provider, null);

            Assert.Equal(1, proxy.Listeners);
        }
    }
}
