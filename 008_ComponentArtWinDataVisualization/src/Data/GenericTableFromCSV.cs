/*
 * Turns CSV text into a table of DynamicType instances. Either Read overload wraps its input in a
 * reader, then ReadLocalCSV parses the header and rows and infers a type per column through
 * CSVServices. Create then defines one dynamic property per header field, fills one instance per
 * row and publishes the instances as Rows with matching Columns. The fields fieldNames, types and
 * rows carry the parsed state from the first step to the second, so Create must run after
 * ReadLocalCSV.
 */
namespace ComponentArt.Win.DataVisualization.Data
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using ComponentArt.Win.DataVisualization.Common;

    /// <summary>
    /// Represents a table in which the columns and rows are generated from a Comma-Separated-Value (CSV) stream.
    /// <para>
    /// This class can be created in two ways by means of its constructors: 
    /// 1) by giving a content string in the CSV format as the constructor's input, or
    /// 2) by giving a stream that streams from a CSV file.
    /// </para>
    /// </summary>
    public class GenericTableFromCSV : GenericTable
    {       
        /// <summary>
        /// Header names after cleanup; their count fixes the column count for types, rows and the
        /// dynamic type.
        /// </summary>
        string[] fieldNames;
        /// <summary>
        /// One detected type per column, in header order.
        /// </summary>
        Type[] types;
        // data rows are stored according to the detected types. 
        Collection<object[]> rows;

        /// <summary> 
        /// Creates an instance of the GenericTableFromCSV class.
        /// </summary>
        public GenericTableFromCSV()
        { }

        /// <summary>
        /// Reads CSV information in the form of a stream.
        /// </summary>
        /// <param name="stream">The CSV stream that provides CSV values.</param>
        public void Read(Stream stream)
        {
            // Disposing the StreamReader also closes the stream the caller passed in.
            using (var sr = new StreamReader(stream))
            {
                ReadLocalCSV(sr);
            }

            Create();
        }
        
        /// <summary>
        /// Reads CSV information in the form of a string.
        /// </summary>
        /// <param name="input">String with information in CSV format.</param>
        public void Read(string input)
        {
            using (var tr = new StringReader(input))            
            {
                ReadLocalCSV(tr);
            }

            Create();
        }

        private void ReadLocalCSV(TextReader reader)
        {
            var data = CSVServices.ReadRawCSVData(reader);
            fieldNames = data.Item1;
            var rawRows = data.Item2;

            // Types are settled over all rows before any conversion, so every value in a column is
            // converted to the same type.
            types = CSVServices.DetectTypesInCSV(rawRows, fieldNames.Length);
            rows = CSVServices.CreateTableRows(rawRows, types);            
        }

        private void Create() 
        {
            /*
             *  Create: fill the values inside table.
             */

            /* 1. Create a generic table. 
             */
            var table = new Collection<object>();

            var dt = new DynamicType();            
            for (int i = 0; i < fieldNames.Length; i++)
            {
                // An empty header cell gets a generated property name, e.g. an empty third header
                // becomes "Property2"; the column's Name and Label below still use the raw header
                // text.
                string fieldName = 
                    string.IsNullOrEmpty(fieldNames[i]) ? "Property" + i : fieldNames[i];

                // A missing type falls back to string, so every dynamic property has a type.
                Type type = 
                    types[i] == null ? typeof(string) : types[i];

                dt.AddProperty(fieldName,type);                
            }

            // Each converted row has exactly one value per header field, which is why indexing
            // rows[i][j] is bounded by the property count.
            int count = dt.NumberOfProperties;
            GenericPropertyInfo[] props = dt.GetProperties();
            for (int i = 0; i < rows.Count; i++)
            {
                object o = dt.CreateInstance();

                for ( int j = 0; j < count; j++)
                {                                        
                    // Values already have their column's type from CreateTableRows, so they are
                    // stored without further conversion.
                    props[j].SetValue(o, rows[i][j]);
                }

                table.Add(o);
            }
            
            /* 2. Copy the generic table to GenericTable 
             */
            this.Columns= new Collection<GenericTableColumn>();
            for (int i = 0; i < fieldNames.Length; i++)
            {
                // Columns reuse the dynamic type's property infos, so reading a column reads the
                // matching property of each row instance.
                this.Columns.Add(
                    new GenericTableColumn()
                    {
                        Name = fieldNames[i],
                        ValueType = props[i].PropertyType,
                        PropertyInfo = props[i],
                        Label = fieldNames[i],
                     });
            }

            this.Rows = table;
        }               
    }
}
