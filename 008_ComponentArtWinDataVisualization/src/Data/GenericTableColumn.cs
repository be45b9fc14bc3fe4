/*
 * Represents one column of a GenericTable with a cleaned-up name, an optional label, a value type
 * and a GenericPropertyInfo that reads and writes the column's value on any row object. GetValue
 * and SetValue pass straight through to PropertyInfo, so it must be assigned before either is
 * called. Label falls back to Name until a label is set, and ToString returns that label.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using System.Collections.Generic;
	using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// Represents a column in a GenericTable object.
    /// </summary>
    public class GenericTableColumn
    {
		string name;
		string label;

        /// <summary>
        /// Creates an instance of the GenericTableColumn class. 
        /// </summary>
        public GenericTableColumn()
        {
            // Attributes starts as an empty dictionary, so callers can add entries without a null
            // check, but the setter can still replace it.
            Attributes = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the name of this column.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // Commas and dots become underscores, so "Sales.Total,EU" is stored as
                // "Sales_Total_EU"; a null value throws here because Replace is called on it.
                name = value.Replace(',', '_').Replace('.', '_');
            }
        }

        /// <summary>
        /// Gets or sets the type of values in this column.
        /// <seealso cref="GenericTableColumn.PropertyInfo"/>.
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        /// Gets or sets the PropertyInfo object to use when querying the value of 
        /// rows at this column. 
        /// </summary>
        public GenericPropertyInfo PropertyInfo { get; set; }

        /// <summary>
        /// Returns true, if values in this column are not determined by data rows. Returns false, otherwise.
        /// </summary>
        public bool IsParameter
        {
            // Only a ParameterGenericPropertyInfo makes this true; any other property info, or
            // none at all, gives false.
            get { return PropertyInfo is ParameterGenericPropertyInfo; }
        }
		
        /// <summary>
        /// Returns the value in this column for a given data row.
        /// </summary>
        public object GetValue(object rowObject) 
        {
            // With PropertyInfo unassigned this call throws, as does SetValue below.
            return PropertyInfo.GetValue(rowObject);
        }

        /// <summary>
        /// Sets the value in this column for a given data row. 
        /// </summary>
        /// <param name="rowObject"></param>
        public void SetValue(object rowObject, object valueObject) 
        {
            PropertyInfo.SetValue(rowObject, valueObject);
        }

        /// <summary>
        /// Gets or sets an optional, human-readable caption for a column. 
        /// If a caption has not been assigned, the column's label defaults to its Name. 
        /// </summary>
        public string Label
        {
            get
            {
                // Only null counts as unset: an empty string is returned as is, and assigning null
                // brings back the fallback to Name.
                if (label == null)
                {
                    return Name;
                }
                else
                {
                    return label;
                }
            }
            set
            {
                label = value;
            }

        }

        /// <summary>
        /// Returns an informal representation of the column. 
        /// </summary>
        /// <returns> A string representation of the column. </returns>
        public override string ToString()
        {
            return Label;
        }

        /// <summary>
        /// Miscallaneous attributes of a column.
        /// </summary>
        public Dictionary<string,object> Attributes { get; set; }


    }
}
