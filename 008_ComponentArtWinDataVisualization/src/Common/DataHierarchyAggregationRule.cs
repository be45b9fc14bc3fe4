/*
 * Computes one aggregate per rule. It reads PropertyName from every input item and writes the
 * first, last, minimum, maximum, sum, average or a count into the ActualResultName property of a
 * result object, converted back to the source property's type. Read and write accessors are cached
 * and rebuilt only when the first item's type or the target's type changes.
 * DataHierarchy.Aggregate calls SetAggregate once per rule for each new result object.
 */
namespace ComponentArt.Win.DataVisualization.Common
{
    using System;
    using System.Collections;
    using System.Windows;

    /// <summary>
    /// Defines an aggregation rule that is used by DataHierarchy to aggregate
    /// specific input data properties.
    /// </summary>
    public class DataHierarchyAggregationRule : FrameworkElement
    {
        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataHierarchyAggregationRule"/> class.
        /// </summary>
        public DataHierarchyAggregationRule()
        {
            // Without an explicit Rule, values are summed.
            this.Rule = AggregationKind.Sum;
        }

        #endregion Public constructors

        #region Public properties (3)

        /// <summary>
        /// Gets or sets the type of the item.
        /// </summary>
        /// <value>The type of the item.</value>
        internal Type ItemType
        {
            // The type of the first item seen last time; readingPropertyInfo is rebuilt when it
            // changes.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the rule.
        /// </summary>
        /// <value>The rule.</value>
        public AggregationKind Rule
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the that needs to be aggregated.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the aggregation result property. If
        /// not set, PropertyName is used.
        /// </summary>
        /// <value>The name of the result property.</value>
        public string ResultName
        {
            // When left empty, the result is written to a property with the same name as the
            // source property.
            get;
            set;
        }

        #endregion Public properties

        #region Public methods (1)

        /// <summary>
        /// Sets the aggregate.
        /// </summary>
        /// <param name="targetObject">The target object.</param>
        /// <param name="collection">The collection.</param>
        public virtual void SetAggregate(object targetObject, IEnumerable collection)
        {
            // With null or empty input the method returns early and the target property keeps its
            // default value.
            if (collection == null)
            {
                return;
            }

            IEnumerator collectionEnumerator = collection.GetEnumerator();
            
            /* get the first item in input collection and find
             * the property to look for */
            object firstInputItem = null;

            if (!collectionEnumerator.MoveNext())
            {
                return;
            }

            firstInputItem = collectionEnumerator.Current;

            // The reader is cached per item type, so consecutive calls over items of the same type
            // reuse it.
            if (this.ItemType != firstInputItem.GetType())
            {
                this.ItemType = firstInputItem.GetType();
                this.readingPropertyInfo = new GenericPropertyInfo(this.PropertyName);
                this.readingPropertyInfo.GetValue(firstInputItem);
            }

            if (this.readingPropertyInfo == null)
            {
                return;
            }

            // The writer is cached per result type in the same way.
            if (targetObject.GetType() != this.targetItemType)
            {
                this.targetItemType = targetObject.GetType();
                this.writingPropertyInfo = new GenericPropertyInfo(this.ActualResultName);
            }

            #region Compute overall aggregate value

            object aggregateValue = null;

            if (this.Rule == AggregationKind.First)
            {
                // First uses the collection's enumeration order, which for tree nodes is insertion
                // order.
                aggregateValue = this.readingPropertyInfo.GetValue(firstInputItem);
            }
            else if (this.Rule == AggregationKind.Last)
            {
                object lastItem = null;

                // Last walks the whole collection to reach the final item.
                foreach (object item in collection)
                {
                    lastItem = item;
                }

                aggregateValue = this.readingPropertyInfo.GetValue(lastItem);
            }
            else if (this.Rule == AggregationKind.Min
                  || this.Rule == AggregationKind.Max)
            {
                // Both bounds start at the first item's value and are compared through
                // IComparable; for example, values 5, 3, 9 give a minimum of 3 and a maximum of 9.
                IComparable min = this.readingPropertyInfo.GetValue(firstInputItem) as IComparable;
                IComparable max = this.readingPropertyInfo.GetValue(firstInputItem) as IComparable;

                foreach (object item in collection)
                {
                    IComparable currentValue = this.readingPropertyInfo.GetValue(item) as IComparable;

                    if (currentValue == null)
                    {
                        continue;
                    }

                    if (min == null || currentValue.CompareTo(min) < 0)
                    {
                        min = currentValue;
                    }

                    if (max == null || currentValue.CompareTo(max) > 0)
                    {
                        max = currentValue;
                    }
                }

                if (this.Rule == AggregationKind.Min)
                {
                    aggregateValue = min;
                }
                else
                {
                    aggregateValue = max;
                }
            }
            else
            {
                try
                {
                    double sum = 0;
                    long count = 0;

                    foreach (object item in collection)
                    {
                        if (this.Rule == AggregationKind.Sum || this.Rule == AggregationKind.Avg)
                        {
                            double value = Convert.ToDouble(readingPropertyInfo.GetValue(item));

                            sum += value;
                        }

                        count++;
                    }

                    if (this.Rule == AggregationKind.Sum)
                    {
                        aggregateValue = sum;
                    }
                    else if (this.Rule == AggregationKind.Avg)
                    {
                        aggregateValue = sum / count;
                    }
                    else
                    {
                        aggregateValue = count;
                    }
                }
                catch
                {
                    // When any value cannot be converted to double, the aggregate becomes 0.
                    aggregateValue = 0d;
                }
            }
            
            #endregion

            try
            {
                // The result is converted to the source property's type using the current culture;
                // for example, the average of int values 2 and 3 is 2.5, which Convert.ChangeType
                // rounds to even, giving 2.
                object converted = Convert.ChangeType(
                    aggregateValue,
                    this.readingPropertyInfo.PropertyType,
                    System.Globalization.CultureInfo.CurrentCulture);
                // A failed conversion or write is swallowed, leaving the target property at its
                // default.
                this.writingPropertyInfo.SetValue(targetObject, converted);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Gets the name of the actual result property. If ResultName is
        /// undefined, PropertyName is returned.
        /// </summary>
        /// <value>Name of the actual result property.</value>
        internal string ActualResultName
        {
            get
            {
                // A non-empty ResultName wins; otherwise the source property name is reused, so
                // two rules on one property need distinct ResultNames to keep both results.
                if (!string.IsNullOrEmpty(this.ResultName))
                {
                    return this.ResultName;
                }

                return this.PropertyName;
            }
        }

        /// <summary>
        /// Property used for reading the source.
        /// </summary>
        private GenericPropertyInfo readingPropertyInfo;

        /// <summary>
        /// Property (provider) used for writing the result.
        /// </summary>
        private GenericPropertyInfo writingPropertyInfo;

        /// <summary>
        /// The type to aggregate into
        /// </summary>
        private Type targetItemType;

        #endregion Public methods
    }
}
