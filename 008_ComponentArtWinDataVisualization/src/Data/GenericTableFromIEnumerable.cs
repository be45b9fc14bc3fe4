/*
 * Builds a table whose rows are the given collection and whose columns come from the properties of
 * its first element. CreateFrom stores the source, builds the columns from it, and then assigns
 * the same sequence to Rows. A DynamicInstance supplies its own property list, while any other
 * object is inspected by reflection on its runtime type and each property is wrapped in a
 * GenericPropertyInfo by name. Every candidate property is read once from the first element and
 * becomes a column only if that read does not throw. Later rows are expected to expose the same
 * properties.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
	using System;
	using System.Reflection;
	using System.Windows;
	using System.Collections.Generic;
    using System.Collections.ObjectModel;
	using System.Collections;
	using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// Represents a table in which the columns and rows are generated from a coillection of objects (an IEnumerable object).
    /// <para> 
    /// This class's constructor or the CreateFrom(..) method receive an IEnumerable object as input. 
    /// Its columns are generated according to the properties of the first object that the given IEnumerable object includes; 
    /// the number of columns is the number of properties, and the names of the properties are the names of the columns. For example, if the input collection is of type 
    /// MyFruit, and this class has MyCountry and Qty properties, the two generated columns of the table will be named MyCountry and Qty respecrively. 
    /// </para> 
    /// </summary>
    public class GenericTableFromIEnumerable : GenericTable
    {
        IEnumerable source;
        /// <summary>
        /// Creates an instance of the GenericTableFromIEnumerable class.
        /// </summary>
        public GenericTableFromIEnumerable(){}

        /// <summary>
        /// Creates an instance of the GenericTableFromIEnumerable class, given a particular data source.
        /// </summary>
        /// <param name="source">The information source used to create the instance of the class.</param>
        public GenericTableFromIEnumerable(IEnumerable source)
        {
            CreateFrom(source);
        }

        /// <summary>
        /// Creates a generic table using the information from a given object that points to the data source. This method can be used when the 
        /// instance of this class has already been created by its default parameterless constructor.
        /// </summary>
        /// <param name="source">The information source used to create the instance of the class.</param>
        public void CreateFrom(IEnumerable source)
        {
            
            this.source = source;
            // CreateColumns reads the source field set just above, so the field must be assigned
            // before this call.
            CreateColumns();
            Rows = source;
        }

        private void CreateColumns()
        {
            // Columns are replaced on every call, so a second CreateFrom discards the columns of
            // the first.
            Columns = new Collection<GenericTableColumn>();

            var enumerator = source.GetEnumerator();
            
            // An empty source leaves Columns as an empty collection, and Rows is still assigned
            // the empty sequence.
            if(enumerator.MoveNext())
            {
                object o = enumerator.Current;
                // The runtime type of the first element decides the columns, not the element type
                // of the collection; a null first element throws here.
                Type type = o.GetType();
                GenericPropertyInfo[] props;

                if (o is DynamicInstance)
                {
                    DynamicInstance di = o as DynamicInstance;
                    props = di.DynamicType.GetProperties();          
                }
                else
                {
                    PropertyInfo[] subProps = type.GetProperties();

                    props = new GenericPropertyInfo[subProps.Length];
                    for (int i = 0; i < subProps.Length; i++)
                    {
                        // Only the name is passed, so both branches yield GenericPropertyInfo
                        // objects and the column loop below treats them the same way.
                        props[i] = new GenericPropertyInfo(subProps[i].Name);
                    }
                }

                for (int i = 0; i < props.Length; i++)
                {
                    try
                    {
                        // The value is thrown away; the read is a probe, and a property whose
                        // getter throws on the first element never becomes a column.
                        props[i].GetValue(o);
                        // Name goes through the column's Name setter, so dots and commas turn into
                        // underscores while PropertyInfo keeps the original property name.
                        Columns.Add(
                            new GenericTableColumn()
                            {
                                Name = props[i].PropertyName,
                                PropertyInfo = props[i],
                                ValueType = props[i].PropertyType
                            });
                    }
                    catch 
                    { 
                        //if it cannot be read, the column is not read.
                    }
                   
                }
              }
           }
        
    }
}
