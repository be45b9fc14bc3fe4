/*
 * Builds sample objects for charts shown in a designer. First it works out an element type from a
 * data source: a DomainDataSource query method's return type, a CollectionViewSource's source
 * type, or a Type object passed directly. Then it creates the requested number of records of that
 * type. Each record gets a number from the chosen algorithm (incremental, sine, random or a
 * fractal curve), and TypeToObject turns that number into a primitive or fills a new object's
 * writable properties with it.
 */
namespace ComponentArt.Win.DataVisualization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using ComponentArt.Win.DataVisualization;
    using System.Reflection;

    /// <summary>
    /// Utility class for generating Design Time Data for use in Cartesian Charts and Other charts showing
    /// in the Form Designer.
    /// </summary>
    public static class DesignTimeData
    {
        /// <summary>
        /// Enumeration to define different types of data generation.
        /// </summary>
        public enum DataGenerationAlgorithm
        {
            /// <summary>
            /// Use a Fractal function.
            /// </summary>
            Fractal,
            /// <summary>
            /// Use a Simple Incremental function.
            /// </summary>
            Incremental,
            /// <summary>
            /// Use a Sine function.
            /// </summary>
            Sine,
            /// <summary>
            /// Use a Random function.
            /// </summary>
            Random,
        }

        /// <summary>
        /// Generates a list of objects that are of the same type as what is specified 
        /// in the data source.
        /// </summary>
        /// <param name="DataSource">The Data Source.</param>
        /// <param name="Records">Number of Records.</param>
        /// <param name="alg">The algorithm to use for data generation.</param>
        /// <returns>IEnumerable list of objects that represent design time data.</returns>
        public static IEnumerable<object> GenerateDesignTimeData( object DataSource, int Records, DataGenerationAlgorithm alg)
        {
            List<object> data = new List<object>();
            Type ObjectType = null;

            // The source kind is detected by substring matches on the runtime type name, so the
            // branches are tried in order and the first match wins.
            if (DataSource.GetType().ToString().Contains("DomainDataSource"))
            {
                var ctx = DataSource.GetType().GetProperty("DomainContext").GetValue(DataSource, null);
                Type ctxType = ctx.GetType();
                var members = ctxType.GetMembers();
                // Reads QueryName from the data source and looks up a method of that name on the
                // DomainContext. Its return type, or that type's single generic argument when it
                // is generic, becomes the element type; for example, a query returning
                // IEnumerable<Order> yields Order.
                MethodInfo queryNameMethod = ctxType.GetMethod(DataSource.GetType().GetProperty("QueryName").GetValue(DataSource, null).ToString());
                ObjectType = queryNameMethod.ReturnType;
                if (ObjectType.IsGenericType && ObjectType.GetGenericArguments().Length == 1)
                    ObjectType = queryNameMethod.ReturnType.GetGenericArguments()[0];
            }
            else if (DataSource.GetType().ToString().Contains("CollectionViewSource"))
            {
                System.Windows.Data.CollectionViewSource source = (System.Windows.Data.CollectionViewSource)DataSource;
                object o = source.Source;
                // A generic source with one type argument, such as List<Order>, is reduced to its
                // element type Order; otherwise the source's own type is used.
                ObjectType = o.GetType();
                if (ObjectType.IsGenericType && ObjectType.GetGenericArguments().Length == 1)
                    ObjectType = o.GetType().GetGenericArguments()[0];

            }
            else if (DataSource.GetType().ToString().Contains("Type"))
            {
                // Matches a runtime Type object passed as the data source, whose type name
                // contains "Type".
                ObjectType = (Type)DataSource;
            }
            if (ObjectType == null)
            {
                // Any other data source produces an empty list rather than an error.
                return data;
            }
            else
            {
                Random random = new Random();
                for (int i = 0; i < Records; ++i)
                {
                    double value;

                    switch (alg)
                    {
                        case DataGenerationAlgorithm.Incremental:
                            // Incremental passes i as the value, so ten records get 0, 1, ..., 9.
                            data.Add(TypeToObject(ObjectType, i, i, Records));
                            break;
                        case DataGenerationAlgorithm.Sine:
                            // NextSine squared is never negative; its peak is 170 squared, which
                            // is 28900.
                            data.Add(TypeToObject(ObjectType, i, NextSine(i) * NextSine(i), Records));
                            break;
                        case DataGenerationAlgorithm.Random:
                            data.Add(TypeToObject(ObjectType, i, random.Next(1000), Records));
                            break;
                        case DataGenerationAlgorithm.Fractal:
                            value = (double)i / (double)Records;
                            // The fractal input runs from 0 toward 1 across the records, and the
                            // curve is shifted up by 100. At i = 0 NextY gives 25, so the first
                            // value is 125.
                            data.Add(TypeToObject(ObjectType, i, NextY(value, 25, 100) + 100, Records));
                            break;
                        default:
                            break;
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// count is the record index and drives booleans and dates, while adjustedcount is the
        /// generated value and drives strings and numbers. Primitive targets are returned directly.
        /// Any other type is instantiated and its writable properties are filled, recursing into
        /// nested property types other than those already being filled.
        /// </summary>
        internal static object TypeToObject(Type objType, double count, double adjustedcount, int total)
        {
            try
            {
                // The number is printed with two integer and two fraction digits, so 3 becomes
                // "Sample_03.00".
                if (objType == typeof(String) || objType == typeof(string)) return "Sample_" + adjustedcount.ToString("00.00");
                // For all listed numeric types the result is the ceiling as a boxed double, so 2.3
                // becomes 3.0.
                if (objType == typeof(int) || objType == typeof(short) || objType == typeof(int) || objType == typeof(short) || objType == typeof(long) || objType == typeof(double) || objType == typeof(float) || objType == typeof(uint)) return Math.Ceiling(adjustedcount);
                if (objType == typeof(decimal)) return Convert.ToDecimal(Math.Ceiling(adjustedcount));
                // count % 2 alternates 0 and 1, so booleans alternate false, true, false for
                // successive records.
                if (objType == typeof(bool)) return Convert.ToBoolean(count % 2);
                // jump = 80 / total uses integer division. With 10 records jump is 8, so record 0
                // falls 60 months before now and record 9 falls 72 − 60 = 12 months after. With
                // more than 80 records jump is 0, and every date is 60 months back.
                if (objType == typeof(DateTime)) { int jump = 80 / total; DateTime now = DateTime.Now; return now.AddMonths((Convert.ToInt16(count * jump) - 60)); }
            }
            catch { }
            // This requires a public parameterless constructor on the target type; there is no
            // fallback if one is missing.
            object obj = Activator.CreateInstance(objType);
            System.Reflection.PropertyInfo[] properties = objType.GetProperties();
            // The type stays in typesBeingFilled while its properties are filled, so a property of
            // the same type, or one that leads back to it, is left at its default instead of
            // recursing without end.
            if (typesBeingFilled == null) typesBeingFilled = new List<Type>();
            typesBeingFilled.Add(objType);
            for (int j = 0; j < properties.Length; j++)
            {
                if (!properties[j].CanWrite) continue; //to avoid non-writeable properties and null value exceptions
                objType = properties[j].PropertyType;
                // Each property is set inside its own try, so a value the property rejects leaves
                // that property at its default while the remaining properties are still filled.
                try
                {
                    if (objType == typeof(String) || objType == typeof(string)) properties[j].SetValue(obj, "Sample_" + adjustedcount.ToString("00.00"), null);
                    else if (objType == typeof(int) || objType == typeof(short) || objType == typeof(long) || objType == typeof(double) || objType == typeof(float) || objType == typeof(uint)) properties[j].SetValue(obj, Convert.ChangeType(Math.Ceiling(adjustedcount), objType), null);
                    else if (objType == typeof(short)) properties[j].SetValue(obj, Convert.ToInt16(Math.Ceiling(adjustedcount).ToString()), null);
                    else if (objType == typeof(int)) properties[j].SetValue(obj, Convert.ToInt32(Math.Ceiling(adjustedcount).ToString()), null);
                    else if (objType == typeof(long)) properties[j].SetValue(obj, Convert.ToInt64(Math.Ceiling(adjustedcount).ToString()), null);
                    else if (objType == typeof(decimal)) properties[j].SetValue(obj, Convert.ToDecimal(Math.Ceiling(adjustedcount)), null);
                    else if (objType == typeof(bool)) properties[j].SetValue(obj, Convert.ToBoolean(count % 2), null);
                    else if (objType == typeof(DateTime)) { int jump = 80 / total; DateTime now = DateTime.Now; properties[j].SetValue(obj, now.AddMonths((Convert.ToInt16(count * jump) - 60)), null); }
                    else if (!typesBeingFilled.Contains(objType)) properties[j].SetValue(obj, TypeToObject(objType, count, adjustedcount, total), null);
                }
                catch
                {
                }
            }
            typesBeingFilled.RemoveAt(typesBeingFilled.Count - 1);
            return obj;
        }

        /// <summary>
        /// The types TypeToObject is filling on this thread, outermost first.
        /// </summary>
        [ThreadStatic]
        private static List<Type> typesBeingFilled;

        /// <summary>
        /// Adds the base wave at four times the frequency and half the amplitude for each remaining
        /// degree. Degree 5 therefore sums six layers, which gives a jagged, self-similar curve.
        /// </summary>
        private static double f(double x, int degree)
        {
            double result = f0(x);
            if (degree > 0)
            {
                result += 0.5 * f(4 * x, degree - 1);
            }
            return result;
        }

        private static double f0(double x)
        {
            // IEEERemainder maps x into [-0.5, 0.5], and multiplying by 4 gives [-2, 2]. For
            // example, 0.1 becomes 0.4 and returns 0.4, while 0.3 becomes 1.2 and returns 2 − 1.2
            // = 0.8.
            x = Math.IEEERemainder(x, 1.0) * 4;
            if (x < 1)
            {
                return x;
            }
            else if (x < 3)
            {
                return 2 - x;
            }
            return x - 4;
        }

        private static double NextSine(double i)
        {
            // The value is 170 times sin(0.0048π·i): 0 at i = 0, reaching its peak of 170 near i ≈
            // 104.
            return 85 * 2 * Math.Sin(120 * Math.PI * i * 0.00004);
        }

        private static double NextY(double x, double startValue, double endValue)
        {
            // The line runs from startValue at x = 0 to endValue at x = 1. The fractal term is
            // scaled by half the range; for 25 and 100 that is 37.5.
            double dy = Math.Abs(startValue - endValue) * 0.5;
            double fractal = f(x, 5);
            return x * endValue + (1 - x) * startValue + dy * fractal;
        }
    }
}
