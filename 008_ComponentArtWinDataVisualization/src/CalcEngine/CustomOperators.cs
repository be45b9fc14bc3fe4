/*
 * Implements the script query operators of the expression engine. Each public method takes the
 * calling ExpressionEvaluator, an input series and one or two script argument nodes, and returns a
 * reshaped series or a single value. Every operator wraps its work in EnterNewScope and ExitScope.
 * Where an expression must run once per element, the operator sets the evaluator context's Self to
 * the current element before each evaluation, so the same node yields a different result for each
 * item. Set and equality operators share GenericComparer. GroupCompute and Select parse their
 * argument lists into parallel name and code collections, evaluate those codes per element, and
 * then build result records through DynamicType and GenericPropertyInfo.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Reflection;
using ComponentArt.Win.DataVisualization.Utils;
using ComponentArt.Win.DataVisualization.Common;
using System.Collections;
using System.Xml.Serialization;

namespace ComponentArt.Win.DataVisualization.CalcEngine
{
    /// <summary>
    /// Holds the operator implementations as static members. The only state they share is the
    /// generatedTypes cache; all per-call state lives in locals and in the evaluator passed in.
    /// </summary>
    public static class CustomOperators
    {
        /// <summary>
        /// Maps a descriptor string built from key types and field names to a type emitted at
        /// runtime. Only GetGrouppingType reads or fills it, and being static, its entries live for
        /// the whole app domain.
        /// </summary>
        private static Dictionary<string, Type> generatedTypes = new Dictionary<string, Type>();
        /// <summary>
        /// Returns series of elements of the first series that match the given filter.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set">The series to operate on.</param>
        /// <param name="scriptObj">Expression applied on each element of the set to filter the set.</param>
        /// <returns>A GenericArray containing the resulted items.</returns>
        public static GenericArray Filter(ExpressionEvaluator evaluator, IEnumerable set, object scriptObj)
        {
            // The predicate is the first child of the argument node; the cast throws
            // InvalidCastException if scriptObj is not an ASNode.
            ASNode Expr = ((ASNode)scriptObj)[0];

            // The scope opened here is closed by the ExitScope after the loop, so every
            // per-element evaluation runs inside the same scope.
            evaluator.EnterNewScope(null);
            GenericArray result = new GenericArray();

            IEnumerator enu = set.GetEnumerator();
            int i = 0;
            while (enu.MoveNext())
            {
                // Self must be assigned before Evaluate, because the predicate is read against
                // whatever element Self currently holds.
                evaluator.Context.Self = enu.Current;

                evaluator.Evaluate(Expr);
                // The predicate must produce a bool: a non-bool result makes the unboxing cast
                // throw InvalidCastException, and a null result throws NullReferenceException.
                bool res = (bool)Expr.RValue;
                
                // Matching elements are kept in input order; an empty series yields an empty
                // GenericArray.
                if (res)
                    result.Add(enu.Current);

                i++;
            }

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Aggregates a set of numbers.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set">The series to operate on.</param>
        /// <returns>The value resulted.</returns>
        public static Aggregate Aggregate(ExpressionEvaluator evaluator, IEnumerable set)
        {
            // With no expression, each element is itself converted to a number and fed to the
            // accumulator.
            return Aggregate(evaluator, set, null);
        }

        /// <summary>
        /// One Aggregate instance receives every value through Process and is returned whole.
        /// GroupCompute reads Sum, Avg, Min, Max, Count, StdDev and Variance from the same type.
        /// </summary>
        public static Aggregate Aggregate(ExpressionEvaluator evaluator, IEnumerable set, object scriptObj)
        {
            // A null scriptObj, or an argument node whose first child is null, both fall back to
            // using the raw elements.
            ASNode Expr = scriptObj != null ? ((ASNode)scriptObj)[0] : null;

            evaluator.EnterNewScope(null);
            Aggregate result = new Aggregate();

            IEnumerator enu = set.GetEnumerator();
            while (enu.MoveNext())
            {
                double val;
                if (Expr != null)
                {
                    evaluator.Context.Self = enu.Current;

                    evaluator.Evaluate(Expr);
                    val = Convert.ToDouble(Expr.RValue);
                }
                else
                {
                    // For a raw series such as 1, "2.5" and null, the values processed are 1, 2.5
                    // (parsed with the current culture) and 0.
                    val = Convert.ToDouble(enu.Current);
                }

                // Every element reaches Process, including nulls that converted to 0, so they
                // count toward Count and pull down Avg.
                result.Process(val);
            }

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Returns true if all elements of the given series evaluates to true in the supplied filter expression.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">Expression applied on each element of the set to filter the set.</param>
        /// <returns>True if all elements of the given series evaluates to true in the supplied filter expression.</returns>
        public static bool All(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // Unlike Count or First, All requires a condition and rejects a missing one before any
            // scope is opened.
            ASNode filter = ((ASNode)scriptObj)[0];

            if (filter == null)
                throw new ArgumentException("All: Expression cannot be null.");

            evaluator.EnterNewScope(null);
            // Starting from true means an empty series returns true without any evaluation.
            bool result = true;

            IEnumerator enu = set1.GetEnumerator();
            while(enu.MoveNext())
            {
                evaluator.Context.Self = enu.Current;

                evaluator.Evaluate(filter);
                bool res = (bool)filter.RValue;

                // The loop stops at the first false, so elements after it are never evaluated.
                if (!res)
                {
                    result = false;
                    break;
                }
            }

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Returns true if at least one element of the given series evaluates to true in the supplied filter expression.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">Expression applied on each element of the set to filter the set.</param>
        /// <returns>True if at least one element of the given series evaluates to true in the supplied filter expression.</returns>
        public static bool Any(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The condition is optional here; when it is null, Any only tests whether the series
            // has at least one element.
            ASNode filter = ((ASNode)scriptObj)[0];

            if (set1 == null)
                return false;
            evaluator.EnterNewScope(null);

            // Starting from false means an empty series returns false, whether or not a condition
            // was given.
            bool result = false;
            IEnumerator enu = set1.GetEnumerator();
            while(enu.MoveNext())
            {
                // This test sits inside the loop, so with no condition the answer is true only
                // once an element has actually been read.
                if (filter == null)
                {
                    result = true;
                    break;
                }

                evaluator.Context.Self = enu.Current;

                evaluator.Evaluate(filter);
                bool res = (bool)filter.RValue;

                // The first element that evaluates to true ends the scan; the rest are skipped.
                if (res)
                {
                    result = true;
                    break;
                }
            }

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Concatenates two series together. Resulting series includes all rows from the input series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">Series to append to the first.</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> Concat(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The second series is whatever this argument evaluates to.
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("Concat: Concatenation argument not supplied.");

            evaluator.EnterNewScope(null);

            // The argument is evaluated once, before Self is set to any element, so it cannot
            // refer to items of set1.
            evaluator.Evaluate(Expr);

            // The argument must evaluate to an IEnumerable. Any other value throws
            // InvalidCastException, and a null value makes the Cast call below throw
            // ArgumentNullException.
            IEnumerable second = (IEnumerable)Expr.RValue;

            // Cast<object> lets a non-generic series take part in LINQ; value-type elements come
            // through boxed.
            IEnumerable<object> first = set1.Cast<object>();
            IEnumerable<object> secondAsFirstType = second.Cast<object>();

            // The query is deferred: neither series is read until the caller enumerates the
            // result, which happens after ExitScope. Changes made to either source before then are
            // visible in the result.
            IEnumerable<object> result = first.Select<object, object>(x => x).Concat(secondAsFirstType.Select<object, object>(x => x));

            evaluator.ExitScope();

            return result;
        }


        /// <summary>
        /// Determines whether the specified element is included in the series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The element under test.</param>
        /// <returns>True if the specified element is included in the series.</returns>
        public static bool ContainsElement(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The target value is evaluated from this expression for every element, not once for
            // the whole series.
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("ContainsElement: Expression cannot be null.");

            evaluator.EnterNewScope(null);


            bool result = false;
            IEnumerator enu = set1.GetEnumerator();
            while (enu.MoveNext())
            {
                // Because Self changes before each evaluation, an expression that reads the
                // current element can produce a different target for each item. A constant
                // expression produces the same target on every pass.
                evaluator.Context.Self = enu.Current;
                evaluator.Evaluate(Expr);

                // The element type's own Equals decides the match, so type matters: a boxed int 2
                // does not equal a double 2.0, and a series of ints tested against 2.0 returns
                // false.
                if (object.Equals(enu.Current, Expr.RValue))
                {
                    result = true;
                    break;
                }
            }
            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Returns the number of elements in a series. Optionally a predicate can be specified to use it on every element.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">Predicate to use on every element of the series.</param>
        /// <returns>The number of elements in the specified series.</returns>
        public static int Count(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // A null condition means every element is counted.
            ASNode filter = ((ASNode)scriptObj)[0];
            evaluator.EnterNewScope(null);
            
            IEnumerator enu = set1.GetEnumerator();
            int valueCount = 0;
            
            while(enu.MoveNext())
            {
                if (filter != null)
                {
                    evaluator.Context.Self = enu.Current;

                    evaluator.Evaluate(filter);
                    bool res = (bool)filter.RValue;
                    // Only a true result increments the count. For elements 3, 8 and 12 where the
                    // condition holds for 8 and 12, the result is 2.
                    if (res == true)
                        valueCount++;
                }
                else
                    valueCount++;
            }

            evaluator.ExitScope();

            return valueCount;
        }

        /// <summary>
        /// Returns the elements of the specified series or the specified value in a singleton collection if the series is empty.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">Value to return if the series is empty.</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> DefaultIfEmpty(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The optional value to produce when the series is empty.
            ASNode valueIfEmpty = ((ASNode)scriptObj)[0];
            evaluator.EnterNewScope(null);
            
            IEnumerable<object> first = set1.Cast<object>();
            // The default form yields a single null element when set1 is empty and otherwise
            // yields set1 unchanged.
            IEnumerable<object> result = first.Select(o => o).DefaultIfEmpty();
            if (valueIfEmpty != null)
            {
                // The fallback is evaluated once, without Self set, even when the series turns out
                // to be non-empty.
                evaluator.Evaluate(valueIfEmpty);
                object oIfEmpty = valueIfEmpty.RValue;
                // A fallback that evaluates to null keeps the default form. In every case an empty
                // series produces exactly one element.
                if (oIfEmpty != null)
                    result = first.Select(o => o).DefaultIfEmpty(oIfEmpty);
            }

            // The result is deferred, so emptiness is judged when the caller enumerates it, not
            // here.
            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Returns a series that contains no duplicate values.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">Not used.</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> Distinct(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The argument is ignored; the scope is opened and closed even though nothing is
            // evaluated.
            evaluator.EnterNewScope(null);
            IEnumerable<object> first = set1.Cast<object>();
            // GenericComparer decides which elements count as duplicates. The query is deferred
            // and reads set1 only when enumerated.
            IEnumerable<object> result = first.Select<object, object>(e => e).Distinct(new GenericComparer()); 
            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Supplies the equality used by Distinct, Except, Intersect, Union and SequenceEqual. The
        /// rules are tried in order, and the first that applies gives the answer.
        /// </summary>
        public class GenericComparer : IEqualityComparer<object>
        {
            #region IEqualityComparer<object> Members

            bool IEqualityComparer<object>.Equals(object first, object second)
            {
                // For an IComparable first value and a second value of the same type, equality
                // means CompareTo returns 0. Two separate string instances with the same text are
                // therefore equal. A null first value skips this branch.
                if (first != null && first is IComparable && second != null && first.GetType() == second.GetType())
                {
                    return ((IComparable)first).CompareTo(second) == 0;
                }
                else if (object.ReferenceEquals(first, second))
                {
                    // The same reference, including both values being null, is always equal.
                    return true;
                }
                else if (object.ReferenceEquals(first, null) || object.ReferenceEquals(second, null))
                {
                    // Exactly one null at this point means the values differ.
                    return false;
                }
                else if (object.Equals(first, second))
                {
                    // This falls back to the first value's virtual Equals.
                    return true;
                }
                else
                {
                    // This is reached only when Equals returned false; it compares references,
                    // which already differ here, so the result is false.
                    return (first == second);
                }
            }

            /// <summary>
            /// LINQ's hash-based set operators call Equals only for items whose hash codes match.
            /// Two values that CompareTo calls equal but that hash differently are therefore
            /// treated as distinct.
            /// </summary>
            int IEqualityComparer<object>.GetHashCode(object obj)
            {
                if (obj != null && obj is IComparable)
                {
                    // The cast does not change which override runs; GetHashCode is virtual, so
                    // this returns the same value as obj.GetHashCode().
                    return ((IComparable)obj).GetHashCode();
                }
                else
                {
                    return obj.GetHashCode();
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns the element at the specified position of the series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The index of the element to return.</param>
        /// <returns>The element at the specified index.</returns>
        public static object ElementAt(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The position is the first child of the argument node and is required.
            ASNode index = ((ASNode)scriptObj)[0];

            if (index == null)
                throw new ArgumentException("ElementAt: Invalid element index.");

            evaluator.EnterNewScope(null);
            
            // The index expression is evaluated once, without Self set.
            evaluator.Evaluate(index);

            // The index is parsed from the value's string form. An int 2 or a double 2.0, whose
            // string is "2", both give 2, while 2.5 or non-numeric text throw FormatException.
            int elem = int.Parse(index.RValue.ToString());

            IEnumerable<object> first = set1.Cast<object>();
            // This runs immediately rather than deferred. A negative index or one past the end
            // throws ArgumentOutOfRangeException.
            object result = first.Select(obj => obj).ElementAt(elem);
            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Uses the same index parsing as ElementAt but never throws for a bad position.
        /// </summary>
        public static object ElementAtOrDefault(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode index = ((ASNode)scriptObj)[0];

            if (index == null)
                throw new ArgumentException("ElementAtOrDefault: Invalid element index.");

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(index);

            int elem = int.Parse(index.RValue.ToString());

            IEnumerable<object> first = set1.Cast<object>();
            // A negative or past-the-end index returns null, the default for object, which looks
            // the same as a null element.
            object result = first.Select(obj => obj).ElementAtOrDefault(elem);
            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Produces the set difference of two series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to base set operation on.</param>
        /// <param name="scriptObj">The series to subtract from the first series.</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> Except(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The series to remove is the first child of the argument node.
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("Except: Except argument not supplied.");

            evaluator.EnterNewScope(null);

            // Evaluated once, before any element is read, as in Concat.
            evaluator.Evaluate(Expr);

            // Must evaluate to an IEnumerable; any other value throws InvalidCastException.
            IEnumerable second = (IEnumerable)Expr.RValue;

            IEnumerable<object> first = set1.Cast<object>();
            IEnumerable<object> secondAsFirstType = second.Cast<object>();

            // The result is deferred and also drops duplicates from the first series. For example,
            // 1, 2, 2, 3 except 3 gives 1, 2.
            IEnumerable<object> result = first.Select(obj => obj).Except(secondAsFirstType.Select(obj2 => obj2), new GenericComparer());

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Produces the set intersection of two series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to base set operation on.</param>
        /// <param name="scriptObj">Another series to intersect with the first series.</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> Intersect(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("Intersect: Intersect argument not supplied.");

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(Expr);

            IEnumerable second = (IEnumerable)Expr.RValue;

            IEnumerable<object> first = set1.Cast<object>();
            IEnumerable<object> secondAsFirstType = second.Cast<object>();

            // The result yields each distinct element of the first series that also occurs in the
            // second, in the first series' order. For example, 1, 2, 2, 3 intersected with 2, 3, 4
            // gives 2, 3.
            IEnumerable<object> result = first.Select(obj => obj).Intersect(secondAsFirstType.Select(obj2 => obj2), new GenericComparer());

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Returns the first element in a series that satisfies a specified condition. If condition isn't specified, returns the first element.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The condition to test the elements against.</param>
        /// <returns>The first element of the series.</returns>
        public static object First(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The condition is optional; a null child selects the unconditional branch below.
            ASNode Expr = ((ASNode)scriptObj)[0];
            evaluator.EnterNewScope(null);

            // Null is returned when nothing matches or the series is empty, and callers cannot
            // tell this apart from a null element.
            object result = null;

            IEnumerator enu = set1.GetEnumerator();
            if (Expr != null)
            {
                while(enu.MoveNext())
                {
                    evaluator.Context.Self = enu.Current;
                    
                    evaluator.Evaluate(Expr);
                    bool res = (bool)Expr.RValue;
                    
                    // The first element whose condition is true ends the scan.
                    if (res)
                    {
                        result = enu.Current;
                        break;
                    }
                }
            }
            else
            {
                // With no condition, the first element is returned, or null for an empty series;
                // no exception is thrown.
                if (enu.MoveNext())
                {
                    result = enu.Current;
                }
            }

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Returns the last element in a series that satisfies a specified condition. If condition isn't specified, returns the last element.        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The condition to test the elements against.</param>
        /// <returns>The last element of the series.</returns>
        public static object Last(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The condition is optional, as in First.
            ASNode Expr = ((ASNode)scriptObj)[0];
            evaluator.EnterNewScope(null);

            object result = null;

            if (Expr != null)
            {
                IEnumerator enu = set1.GetEnumerator();
                while(enu.MoveNext())
                {
                    evaluator.Context.Self = enu.Current;
                    
                    evaluator.Evaluate(Expr);
                    bool res = (bool)Expr.RValue;
                    
                    if (res)
                    {
                        // Every match overwrites the result, so the whole series is always scanned
                        // and the last match wins. If nothing matches, the result stays null.
                        result = enu.Current;
                    }
                }
            }
            else
            {
                // With no condition, LINQ Last is used, which throws InvalidOperationException on
                // an empty series, whereas the conditional branch returns null.
                IEnumerable<object> first = set1.Cast<object>();
                object last = first.Select(o => o).Last();
                result = last;
            }

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Inverts the order of the elements in a series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">Not used.</param>
        /// <returns>The same series with inverted order of elements.</returns>
        public static IEnumerable<object> Reverse(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The argument is ignored. The reversal is deferred and buffers the entire series when
            // the caller first enumerates it.
            evaluator.EnterNewScope(null);

            IEnumerable<object> first = set1.Cast<object>();
            IEnumerable<object> result = first.Select<object, object>(obj => obj).Reverse();
            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Determines whether tow series are equal.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to compare with.</param>
        /// <param name="scriptObj">The series to compare to.</param>
        /// <returns>Returns true iff all elements of both series are equal and in the same order, false otherwise.</returns>
        public static bool SequenceEqual(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The series to compare against is the first child of the argument node and is
            // required.
            ASNode Expr = ((ASNode)scriptObj)[0];
            
            if (Expr == null)
                throw new ArgumentException("SequenceEqual: Comparison target argument not supplied.");

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(Expr);
            IEnumerable second = (IEnumerable)Expr.RValue;

            IEnumerable<object> first = set1.Cast<object>();
            IEnumerable<object> secondAsFirstType = second.Cast<object>();

            // This runs immediately. It compares pairwise with GenericComparer and returns false
            // if the lengths differ; for example, 1, 2 against 1, 2, 3 gives false.
            bool output = first.Select(obj => obj).SequenceEqual(secondAsFirstType.Select(obj2 => obj2), new GenericComparer());
            evaluator.ExitScope();

            return output;
        }

        /// <summary>
        /// Returns the only element of a series, and throws an exception if there is not exactly one element in the series. Optionally can evaluate every element of the series against a given condition.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The condition to be evaluated for every element of the series.</param>
        /// <returns>The element of the series that satisfies the condition.</returns>
        public static object Single(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The condition is optional; with and without it, different exception types report a
            // bad count.
            ASNode Expr = ((ASNode)scriptObj)[0];
            evaluator.EnterNewScope(null);

            object result = null;
            bool found = false;
            if (Expr != null)
            {
                IEnumerator enu = set1.GetEnumerator();

                // The scan continues past the first match so that a second match can be detected;
                // every element is evaluated.
                while(enu.MoveNext())
                {
                    evaluator.Context.Self = enu.Current;
                    
                    evaluator.Evaluate(Expr);
                    bool res = (bool)Expr.RValue;
                    
                    if (res)
                    {
                        // A second match throws ArgumentException at once.
                        if (found)
                            throw new ArgumentException("Single: More than 1 element matching specified condition.");
                        found = true;
                        result = enu.Current;
                    }
                }
                // No match, including an empty series, also throws ArgumentException.
                if (!found)
                    throw new ArgumentException("Single: No elements matching specified condition.");
            }
            else
            {
                // With no condition, LINQ Single throws InvalidOperationException when the series
                // is empty or holds more than one element.
                IEnumerable<object> first = set1.Cast<object>();
                object single = first.Select(o => o).Single();
                result = single;
            }
            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Bypasses a specified number of elements in a series and then returns the remaining elements.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The number of elements of the series to skip(from the beginning of the series).</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> Skip(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // The count to skip is the first child of the argument node and is required.
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("Skip: Invalid skip count.");

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(Expr);

            IEnumerable<object> first = set1.Cast<object>();
            // The count is parsed like the ElementAt index. A count of zero or less returns the
            // whole series, and a count past the end gives an empty one; the result is deferred.
            int skip = int.Parse(Expr.RValue.ToString());
            IEnumerable<object> result = first.Select(obj => obj).Skip(skip);

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Bypasses elements at the start of an input series as long as a specified condition is true and then returns the remaining elements.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The condition to test the elements of the series against.</param>
        /// <returns>The resulting series.</returns>
        public static GenericArray SkipWhile(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            // Eagerly skips the leading elements while the condition holds and returns the rest.
            // For 1, 2, 5, 1 with a condition true below 3, the result is 5, 1.
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("SkipWhile: Condition argument cannot be null.");

            evaluator.EnterNewScope(null);

            GenericArray result = new GenericArray();

            bool res = true;
            IEnumerator enu = set1.GetEnumerator();
            while(enu.MoveNext())
            {
                // The first false ends the skipping, so that element and all later ones are
                // returned without evaluating the condition again, even if they would satisfy it.
                if (res)
                {
                    evaluator.Context.Self = enu.Current;

                    evaluator.Evaluate(Expr);

                    res = (bool)Expr.RValue;
                }

                if (!res)
                    result.Add(enu.Current);
            }

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Returns a specified number of contiguous elements from the start of a series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to operate on.</param>
        /// <param name="scriptObj">The number of elements to return.</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> Take(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("Take: Invalid take index.");

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(Expr);

            IEnumerable<object> first = set1.Cast<object>();
            // The count is parsed like the ElementAt index. Zero or less gives an empty series,
            // and a count above the length gives the whole series; the result is deferred.
            int top = int.Parse(Expr.RValue.ToString());
            IEnumerable<object> result = first.Select(obj => obj).Take(top);

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Produces the set union of two series.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set1">The series to base set operation on.</param>
        /// <param name="scriptObj">The other series to concatenate with the first.</param>
        /// <returns>The resulted series.</returns>
        public static IEnumerable<object> Union(ExpressionEvaluator evaluator, IEnumerable set1, object scriptObj)
        {
            ASNode Expr = ((ASNode)scriptObj)[0];

            if (Expr == null)
                throw new ArgumentException("Union: Target series argument not supplied.");

            evaluator.EnterNewScope(null);

            evaluator.Evaluate(Expr);

            IEnumerable second = (IEnumerable)Expr.RValue;

            IEnumerable<object> first = set1.Cast<object>();
            IEnumerable<object> secondAsFirstType = second.Cast<object>();

            // The result is deferred. It yields the distinct elements of the first series, then
            // the second series' elements not already seen. For example, 1, 1, 2 with 2, 3 gives
            // 1, 2, 3.
            IEnumerable<object> result = first.Select(obj => obj).Union(secondAsFirstType.Select(obj2 => obj2), new GenericComparer());

            evaluator.ExitScope();

            return result;
        }

        /// <summary>
        /// Groups the dimensions of the specified series using the keySelector passed as a parameter and then applies the aggregates passed in the second parameter for every group.
        /// </summary>
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="set">The series to operate on.</param>
        /// <param name="groupingScript">The script by which the dimension should be grouped.</param>
        /// <param name="computingScript">The script that is run on the groups resulted by grouping the dimension.</param>
        /// <returns>A table containing the grouped results.</returns>
        public static Collection<object> GroupCompute(ExpressionEvaluator evaluator, IEnumerable set, object groupingScript, object computingScript)
        {
            // Both arguments are read with as, so a value that is not an ASNode becomes null
            // before it is parsed.
            ASNode filter = groupingScript as ASNode;
            ASNode applyAggregation = computingScript as ASNode;

            Collection<object> result = new Collection<object>();
            Collection<string> groupingNames = new Collection<string>();
            Collection<ASNode> groupingCodes = new Collection<ASNode>();

            // Each grouping entry is either a bare name or name=expression, and groupingNames[i]
            // labels groupingCodes[i].
            PopulateNameAndCodeLists(filter, groupingNames, groupingCodes);

            int countGroupingItems = groupingNames.Count; 

            Collection<string> computingNames = new Collection<string>();
            Collection<string> computingAggregationType = new Collection<string>();
            Collection<ASNode> computingCodes = new Collection<ASNode>();

            // Each computing entry has the form aggregate(expression), optionally prefixed with
            // name=. This fills three parallel lists, and index j refers to the same output field
            // in all of them.
            PopulateNameAndCodeLists(applyAggregation, computingNames, computingAggregationType, computingCodes);

            int countComputingItems = computingNames.Count; 

            // Both buffers are reused for every element. ProcessGroupingItem clones the key array
            // when it creates a group, because this array is overwritten on the next element.
            object[] groupingValues = new object[countGroupingItems];

            object[] computingValues = new object[countComputingItems];

            // These are parallel lists: index i of distinctValuesOnKeys holds one group's object[]
            // key, and the same index in aggregateAllValuesOnKeys holds its Aggregate[] with one
            // accumulator per computed field.
            Collection<object> distinctValuesOnKeys = new Collection<object>();
            Collection<object> aggregateAllValuesOnKeys = new Collection<object>();
            evaluator.EnterNewScope(null);
            IEnumerator enu = set.GetEnumerator();

            while(enu.MoveNext())
            {
                // Self is set once per element, and then every key code and value code is
                // evaluated against that same element.
                evaluator.Context.Self = enu.Current;
                for (int i = 0; i < countGroupingItems; i++)
                {
                    groupingValues[i] = evaluator.Value(groupingCodes[i]);
                }

                for (int i = 0; i < countComputingItems; i++)
                {
                    computingValues[i] = evaluator.Value(computingCodes[i]);
                }

                // Take elements with region keys East, West, East and values 10, 5, 7. The result
                // is two groups: East has sum 17 and count 2, and West has sum 5 and count 1.
                ProcessGroupingItem(groupingValues, computingValues, distinctValuesOnKeys, aggregateAllValuesOnKeys);
            }

            // The scope closes here because building the result rows needs no further evaluation.
            evaluator.ExitScope();
            // An empty series has no groups and returns an empty table. The first group's key
            // values fix the property types for every row.
            if (distinctValuesOnKeys.Count == 0)
                return result;
            DynamicType itemFactory = GetGrouppingItemsFactory(groupingNames, distinctValuesOnKeys[0] as object[], computingNames);
            GenericPropertyInfo[] groupedProperies = new GenericPropertyInfo[groupingNames.Count];
            GenericPropertyInfo[] aggregateProperies = new GenericPropertyInfo[computingNames.Count];
            for (int i = 0; i < groupedProperies.Length; i++)
            {
                groupedProperies[i] = new GenericPropertyInfo(groupingNames[i]);
            }
            for (int i = 0; i < aggregateProperies.Length; i++)
            {
                aggregateProperies[i] = new GenericPropertyInfo(computingNames[i]);
            }
            // One buffer is reused for every group; each value is boxed into the row before the
            // next group overwrites it.
            double[] allAggregates = new double[countComputingItems];
            for (int i = 0; i < aggregateAllValuesOnKeys.Count; i++)
            {
                object[] aggregateGroups = aggregateAllValuesOnKeys[i] as object[];

                for (int j = 0; j < countComputingItems; j++)
                {
                    Aggregate aggr = aggregateGroups[j] as Aggregate;
                    // Aggregate names match case-insensitively, so Sum and SUM both select the
                    // sum. The same choice is made again for each group.
                    if (computingAggregationType[j].ToLower() == "sum")
                    {
                        allAggregates[j] = aggr.Sum;
                    }
                    else if (computingAggregationType[j].ToLower() == "avg")
                    {
                        allAggregates[j] = aggr.Avg;
                    }
                    else if (computingAggregationType[j].ToLower() == "min")
                    {
                        allAggregates[j] = aggr.Min;
                    }
                    else if (computingAggregationType[j].ToLower() == "max")
                    {
                        allAggregates[j] = aggr.Max;
                    }
                    else if (computingAggregationType[j].ToLower() == "count")
                    {
                        // Count is stored as a double, like every other computed field.
                        allAggregates[j] = aggr.Count;
                    }
                    else if (computingAggregationType[j].ToLower() == "stddev")
                    {
                        allAggregates[j] = aggr.StdDev;
                    }
                    else if (computingAggregationType[j].ToLower() == "variance")
                    {
                        allAggregates[j] = aggr.Variance;
                    }
                    else
                    {
                        // An unknown aggregate name aborts the whole operator, and no partial
                        // result is returned.
                        throw new Exception("Group()Compute operator: Invalid aggregation operator '" + computingAggregationType[j] + ".");
                    }
                }

                // Key properties are set first and then computed ones, both in the order the
                // script listed them.
                object resultItem = itemFactory.CreateInstance();

                for (int j = 0; j < groupedProperies.Length; j++)
                {
                    groupedProperies[j].SetValue(resultItem, (distinctValuesOnKeys[i] as object[])[j]);
                }
                for (int j = 0; j < aggregateProperies.Length; j++)
                {
                    aggregateProperies[j].SetValue(resultItem, allAggregates[j]);
                }

                // Rows come out in the order in which each distinct key first appeared in the
                // series.
                result.Add(resultItem);
            }
            
            return result;
        }

        /// <summary>
        /// Builds a row with the parameterless constructor. propertyInfos must list the key
        /// properties first, then the value properties, so with 2 keys, value 0 is written through
        /// propertyInfos[2].
        /// </summary>
        private static object CreateResultItem(object[] keys, double[] values, PropertyInfo[] propertyInfos, ConstructorInfo constructor)
        {
            object resultItem = constructor.Invoke(null);

            for (int i = 0; i < keys.Length; i++)
            {
                propertyInfos[i].SetValue(resultItem, keys[i], null);
            }
            for (int i = 0; i < values.Length; i++)
            {
                propertyInfos[keys.Length + i].SetValue(resultItem, values[i], null);
            }
            return resultItem;
        }

        /// <summary>
        /// Declares one property per key, typed by the runtime type of the sample key value,
        /// followed by one double property per computed name. keyValues must not be shorter than
        /// groupingNames; a null key value gives a property of type object.
        /// </summary>
        private static DynamicType GetGrouppingItemsFactory(Collection<string> groupingNames, object[] keyValues, Collection<string> computingNames)
        {
            DynamicType result = new DynamicType();

            for (int i = 0; i < keyValues.Length; i++)
            {
                result.AddProperty(groupingNames[i], keyValues[i] != null ? keyValues[i].GetType() : typeof(object));
            }
            for (int i = 0; i < computingNames.Count; i++)
            {
                result.AddProperty(computingNames[i], typeof(double));
            }
            return result;
        }

        /// <summary>
        /// Returns an emitted CLR type whose shape is identified by a descriptor string, so
        /// identical shapes reuse one type.
        /// </summary>
        private static Type GetGrouppingType(Collection<string> groupingNames, object[] keyValues, Collection<string> computingNames)
        {
            string uniqueTypeDescriptor = "";
            for (int i = 0; i < keyValues.Length; i++)
            {
                // For a String key named Region and a computed field Total, the descriptor becomes
                // "_String_Region_Total".
                uniqueTypeDescriptor = uniqueTypeDescriptor + "_" + keyValues[i].GetType().Name + "_" + groupingNames[i];
            }
            for (int i = 0; i < computingNames.Count; i++)
            {
                uniqueTypeDescriptor = uniqueTypeDescriptor + "_" + computingNames[i];
            }
            Type groupingsType;
            // A cache hit returns the type built earlier for the same key types and names.
            if (generatedTypes.TryGetValue("Generated_" + uniqueTypeDescriptor, out groupingsType))
            {
                return groupingsType;
            }

            // Every shape uses the same suffix, so assembly and type names repeat; each call
            // defines a separate dynamic assembly, so the names never meet in one module.
            TypeBuilder tb = GetTypeBuilder("_groupped");

            for (int i = 0; i < keyValues.Length; i++)
            {
                CreateProperty(tb, groupingNames[i], keyValues[i].GetType());
            }
            for (int i = 0; i < computingNames.Count; i++)
            {
                CreateProperty(tb, computingNames[i], typeof(double));
            }
            // CreateType finalizes the builder, and the finished type is cached under the same key
            // that the lookup above used.
            groupingsType = tb.CreateType();
            generatedTypes.Add("Generated_" + uniqueTypeDescriptor, groupingsType);
            return groupingsType;
        }
        /// <summary>
        /// The assembly is defined in the current app domain with Run access, so it can execute but
        /// cannot be saved, and it stays loaded with the domain.
        /// </summary>
        private static TypeBuilder GetTypeBuilder(string typeSigniture)
        {
            AssemblyName an = new AssemblyName("GeneratedAssembly" + typeSigniture);
            AssemblyBuilder assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule("TempDataModule");

            // The type is a public class deriving from object. Since no constructor is defined,
            // TypeBuilder supplies a default parameterless one when the type is created.
            TypeBuilder tb = moduleBuilder.DefineType("TempDataObjectType" + typeSigniture,
                                TypeAttributes.Public |
                                TypeAttributes.Class |
                                TypeAttributes.AutoClass |
                                TypeAttributes.AnsiClass |
                                TypeAttributes.BeforeFieldInit |
                                TypeAttributes.AutoLayout,
                                typeof(object));
            return tb;
        }
        private static void CreateProperty(TypeBuilder tb, string propertyName, Type propertyType)
        {
            // Each property is backed by a private field named with a leading underscore.
            FieldBuilder fieldBuilder = tb.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);

            PropertyBuilder propertyBuilder = tb.DefineProperty(propertyName, System.Reflection.PropertyAttributes.HasDefault, propertyType, null);
            // The FamANDAssem and Family bits together equal the Public access value. SpecialName
            // marks the method as an accessor, and the getter takes no parameters.
            MethodBuilder getPropMthdBldr = tb.DefineMethod("get_" + propertyName, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName, propertyType, TypeExt.EmptyTypes);

            ILGenerator getIL = getPropMthdBldr.GetILGenerator();

            // Getter body: load this, read the backing field, return it.
            getIL.Emit(OpCodes.Ldarg_0);
            getIL.Emit(OpCodes.Ldfld, fieldBuilder);
            getIL.Emit(OpCodes.Ret);

            MethodBuilder setPropMthdBldr =
                tb.DefineMethod("set_" + propertyName,
                  MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName,
                  null, new Type[] { propertyType });

            ILGenerator setIL = setPropMthdBldr.GetILGenerator();

            // Setter body: load this, load the incoming value, store it into the backing field.
            setIL.Emit(OpCodes.Ldarg_0);
            setIL.Emit(OpCodes.Ldarg_1);
            setIL.Emit(OpCodes.Stfld, fieldBuilder);
            setIL.Emit(OpCodes.Ret);
            // Attaching the accessors makes the pair visible to reflection as a single property.
            propertyBuilder.SetGetMethod(getPropMthdBldr);
            propertyBuilder.SetSetMethod(setPropMthdBldr);
        }
        /// <summary>
        /// Finds the group whose key matches by a linear search, so the cost grows with the number
        /// of groups times the number of elements.
        /// </summary>
        private static void ProcessGroupingItem(object[] keys, object[] values, Collection<object> allDistinctKeys, Collection<object> allAggregates)
        {
            Aggregate[] currentAggregate = null;

            for (int i = 0; i < allDistinctKeys.Count; i++)
            {
                object[] tempValues = allDistinctKeys[i] as object[];
                bool isMatch = true;

                for (int j = 0; j < keys.Length; j++)
                {
                    // Each key component is compared with object.Equals, so null matches null, but
                    // a boxed int 1 and a boxed long 1 are different keys.
                    if (!object.Equals(keys[j], tempValues[j]))
                    {
                        isMatch = false;
                        break;
                    }
                }

                if (isMatch)
                {
                    currentAggregate = allAggregates[i] as Aggregate[];
                    break;
                }
            }

            if (currentAggregate == null)
            {
                // Clone makes a shallow copy, so the stored key survives the caller reusing its
                // buffer for the next element.
                allDistinctKeys.Add(keys.Clone());

                // Creates one fresh accumulator per computed field for the new group.
                currentAggregate = new Aggregate[values.Length];

                for (int i = 0; i < values.Length; i++)
                {
                    currentAggregate[i] = new Aggregate();
                }


                allAggregates.Add(currentAggregate);
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Values are converted as they are processed, and null counts as 0.
                currentAggregate[i].Process(Convert.ToDouble(values[i]));
            }
        }

        /// <summary>
        /// Parses a grouping or projection list into a name per entry and the code that computes
        /// it.
        /// </summary>
        private static void PopulateNameAndCodeLists(ASNode code, Collection<string> names, Collection<ASNode> codes)
        {
            Collection<ASNode> subCodes;

            // An expression list contributes each child; any other node is treated as a one-entry
            // list.
            if (code.OpKind == OpKind.ExpressionList)
                subCodes = code.Children;
            else
            {
                subCodes = new Collection<ASNode>();
                subCodes.Add(code);
            }

            for (int i = 0; i < subCodes.Count; i++)
            {
                // For a bare name, the identifier becomes the field name and the name node itself
                // is evaluated per element.
                if (subCodes[i].OpKind == OpKind.Name)
                {
                    names.Add(((ASNodeName)subCodes[i]).Name);
                    codes.Add(subCodes[i]);
                }
                else if (subCodes[i].OpKind == OpKind.Assign)
                {
                    // For name=expression, the left side must be a name node, and the right side
                    // becomes the code.
                    ASNodeName name = subCodes[i][0] as ASNodeName;
                    if (name == null)
                        throw new Exception("Group()Compute operator: argument must be a name or in 'name=expression' form.");

                    names.Add(name.Name);
                    codes.Add(subCodes[i][1]);
                }
                else
                    throw new Exception("Group()Compute operator: argument must be a name or in 'name=expression' form.");
            }
        }

        /// <summary>
        /// Parses the Compute list into the field name, the aggregate name and the value expression
        /// for each entry.
        /// </summary>
        private static void PopulateNameAndCodeLists(ASNode code, Collection<string> names, Collection<string> aggregateType, Collection<ASNode> codes)
        {
            Collection<ASNode> subCodes;

            if (code.OpKind == OpKind.ExpressionList)
                subCodes = code.Children;
            else
            {
                subCodes = new Collection<ASNode>();
                subCodes.Add(code);
            }

            for (int i = 0; i < subCodes.Count; i++)
            {
                ASNode name = null;
                ASNode aggrCode;
                  ASNode subCode = subCodes[i];
                  // An assignment supplies an explicit field name on the left and the aggregate
                  // call on the right.
                  if (subCode.OpKind == OpKind.Assign)
                  {
                      name = subCode[0];
                      aggrCode = subCode[1];
                  }
                  else if (subCode.OpKind == OpKind.Function)
                  {
                      // A bare aggregate call has no explicit name, so the name is derived below.
                      aggrCode = subCode;
                  }
                  else
                      throw new Exception("Operator Group() Compute(): invalid argument " + (i + 1) + " in the '" +
                                          "Compute" + "' part.");

                // aggrCode[0] is the aggregate's name node, and the node reached through
                // aggrCode[1][0][0] is taken as the value expression.
                ASNode operatorName = aggrCode[0];
                ASNode computingCode = aggrCode[1][0][0];

                // Without an explicit name, the value expression provides it; sum(Sales) yields a
                // field named Sales with aggregate type sum.
                if (name == null)
                    name = computingCode;

                // An unnamed entry whose value expression is not a bare name, such as
                // avg(Price*Qty), throws.
                if (name is ASNodeName)
                    names.Add(((ASNodeName)name).Name);
                else
                    throw new Exception("Operator Group() Compute(): invalid argument " + (i + 1) + " in the '" +
                                            "Compute" + "' part.");
               

                // The aggregate name is recorded here as text and is only checked against the
                // known aggregates in GroupCompute.
                if (operatorName is ASNodeName)
                    aggregateType.Add(((ASNodeName)operatorName).Name);
                else
                    throw new Exception("Operator Group() Compute(): invalid argument " + (i + 1) + " in the '" +
                                            "Compute" + "' part.");

                codes.Add(computingCode);
            }
        }

        /// <summary> 
        /// Projects each element of the series into a new form; items are specified in a "name=expression" manner.
        /// </summary>
        /// <param name="set">The series to operate on.</param> 
        /// <param name="evaluator">Calling evaluator.</param>
        /// <param name="computingScript">
        ///             Defines the items computed for every element.
        /// </param>
        /// <returns>The resulted series.</returns>
        public static Collection<object> Select(ExpressionEvaluator evaluator, IEnumerable set, object computingScript)
        {
            // Produces one record per element, with fields defined by a list of names or
            // name=expression entries.
            ASNode applyAggregation = computingScript as ASNode;

            Collection<object> result = new Collection<object>();

            Collection<string> computingNames = new Collection<string>();
            Collection<ASNode> computingCodes = new Collection<ASNode>();

            // Entries are parsed like grouping keys, so no aggregate functions are involved.
            PopulateNameAndCodeLists(applyAggregation, computingNames, computingCodes);

            int countComputingItems = computingNames.Count;

            evaluator.EnterNewScope(null);

            IEnumerator enu = set.GetEnumerator();
            while (enu.MoveNext())
            {
                // A fresh array is needed for each element because it is stored directly in the
                // result.
                object[] values = new object[countComputingItems];

                evaluator.Context.Self = enu.Current;

                for (int i = 0; i < countComputingItems; i++)
                {
                    values[i] = evaluator.Value(computingCodes[i]);
                }

                // Raw value arrays are stored first, and the loop below replaces each one with a
                // record.
                result.Add(values);
            }

            evaluator.ExitScope();
            // Field types come from the first non-null value of each field across all rows.
            DynamicType itemFactory = GetGrouppingItemsFactory(computingNames, result);
            GenericPropertyInfo[] properies = new GenericPropertyInfo[computingNames.Count];

            for (int i = 0; i < properies.Length; i++)
            {
                properies[i] = new GenericPropertyInfo(computingNames[i]);
            }

            // Items are replaced in place, so the same collection is returned, now holding
            // records. For an element with Price 2 and Qty 3, Total=Price*Qty gives a record with
            // Total 6.
            for (int i = 0; i < result.Count; i++)
            {
                object[] item = result[i] as object[];

                object resultItem = itemFactory.CreateInstance();
                for (int j = 0; j < properies.Length; j++)
                {
                    properies[j].SetValue(resultItem, item[j]);
                }

                result[i] = resultItem;
            }

            return result;
        }
        /// <summary>
        /// For each field, scans the rows for the first non-null value and uses its runtime type. A
        /// field that is null in every row gets no property, and an empty result gives a type with
        /// no properties.
        /// </summary>
        private static DynamicType GetGrouppingItemsFactory(Collection<string> fieldNames, Collection<object> result)
        {
            DynamicType dynamicType = new DynamicType();

            for (int i = 0; i < fieldNames.Count; i++)
            {
                foreach (object o in result)
                {
                    object[] item = o as object[];
                    if (item[i] != null)
                    {
                        Type propType = item[i].GetType();

                        dynamicType.AddProperty(fieldNames[i], propType);
                        break;
                    }
                }
            }
            return dynamicType;
        }

        public static Collection<object> ValuesOf(ExpressionEvaluator evaluator, IEnumerable set, object expression)
        {
            // The value expression is taken from Children[0], while the other operators use the
            // node's indexer.
            ASNode code = ((ASNode)expression).Children[0];

            Collection<object> result = new Collection<object>();

            evaluator.EnterNewScope(null);

            IEnumerator enu = set.GetEnumerator();
            while (enu.MoveNext())
            {
                evaluator.Context.Self = enu.Current;
                // Values are collected as they are, with no conversion and with nulls kept, so the
                // result has one entry per element of the series.
                object computedValue = evaluator.Value(code);

                result.Add(computedValue);
            }

            evaluator.ExitScope();

            return result;
        }
    }
}
